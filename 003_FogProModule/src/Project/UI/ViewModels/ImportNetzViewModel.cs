/*
 * Collects the input for importing a model database: the .idbm file, the merge option and one
 * selectable filter per element type. The constructor fills both lists and preselects the first
 * merge option; OK is enabled only while the chosen file exists and an option is selected. OK and
 * Cancel set DialogResult before calling CloseAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Evdania.Business.Framework;
using FogProModule.Common.UI;
using FogProModule.ImportExport;
using FogProModule.Properties;

namespace FogProModule.Project.UI.ViewModels
{
    /// <summary>
    /// Input of the import of a HYSTEM-EXTRAN model database: the file, how existing elements are
    /// treated and which element types are read.
    /// </summary>
    internal class ImportNetzViewModel : INotifyPropertyChanged, IHelpCommandViewModel
    {
        private string _netzDatei;
        private MergeOptionItem _selectedMergeOption;

        public ImportNetzViewModel()
        {
            MergeOptions =
            [
                new MergeOptionItem(EMergeOption.tmOnlyNew, Resources.ImportOptionNurNeu),
                new MergeOptionItem(EMergeOption.Overwrite, Resources.ImportOptionErsetzeVollstaendig)
            ];
            // The first entry, taking only new elements, is the default.
            _selectedMergeOption = MergeOptions[0];

            // One filter is made for each value of the element type enum, in enum order; each
            // starts selected.
            ElementFilters = Enum.GetValues<EImportElementType>()
                .Select(type => new ImportElementFilter(type))
                .ToList();
        }

        public string NetzDatei
        {
            get => _netzDatei;
            set
            {
                _netzDatei = value;
                OnPropertyChanged();
                // The file setter raises OkEnabled as well, since OK depends on the path.
                OnPropertyChanged(nameof(OkEnabled));
            }
        }

        public List<MergeOptionItem> MergeOptions { get; }

        public MergeOptionItem SelectedMergeOption
        {
            get => _selectedMergeOption;
            set
            {
                _selectedMergeOption = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OkEnabled));
            }
        }

        public List<ImportElementFilter> ElementFilters { get; }

        /// <summary>
        /// Null while the dialog is open or when it was closed without OK.
        /// </summary>
        public bool? DialogResult { get; private set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// File.Exists returns false for a null or empty path, so OK stays disabled until a file is
        /// picked, and the disk is checked again on each read.
        /// </summary>
        public bool OkEnabled => File.Exists(NetzDatei) && SelectedMergeOption != null;

        public RelayCommand SelectFileCommand => new RelayCommand(param => SelectFile());

        public RelayCommand OkCommand => new RelayCommand(param => OnOkClick(), param => OkEnabled);

        public RelayCommand CancelCommand => new RelayCommand(param => OnCancel());

        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.HEModellImportieren);

        private void SelectFile()
        {
            // The filter shows only .idbm files, and CheckFileExists stops the dialog from
            // returning a name that does not exist.
            using var dialog = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = "idbm",
                Filter = Resources.DateiHeIdbm + " (*.idbm)|*.idbm",
                CheckFileExists = true
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                NetzDatei = dialog.FileName;
            }
        }

        private void OnOkClick()
        {
            // DialogResult is set before closing so the owner sees true once the dialog is gone.
            DialogResult = true;
            CloseAction?.Invoke();
        }

        private void OnCancel()
        {
            DialogResult = false;
            CloseAction?.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One way of merging the imported elements into the project, with its display text.
    /// </summary>
    internal class MergeOptionItem(EMergeOption option, string displayName)
    {
        public EMergeOption Option { get; } = option;

        public string DisplayName { get; } = displayName;

        /// <summary>
        /// Controls that show the item without a template display its ToString, so this gives them
        /// the readable text.
        /// </summary>
        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// An element type of the model database that the import reads while it is selected.
    /// </summary>
    internal class ImportElementFilter(EImportElementType type) : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so every element type is read unless the user clears it.
        /// </summary>
        private bool _isSelected = true;

        public EImportElementType Type { get; } = type;

        /// <summary>
        /// Shows the enum member's name as it stands.
        /// </summary>
        public string DisplayName => Type.ToString();

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
