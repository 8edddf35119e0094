/*
 * Collects the parent directory, name and spatial reference for a new project, enabling OK only
 * when all three are set. The constructor preloads the directory and WKID saved by the last OK,
 * and OnOkClick saves them again. OK and Cancel set DialogResult first and then call CloseAction,
 * so the owner reads the result after closing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using ArcGIS.Core.Geometry;
using FogProModule.Common.UI;
using FogProModule.Project.UI.Views;
using FogProModule.Properties;

namespace FogProModule.Project.UI.ViewModels
{
    /// <summary>
    /// Input of the dialog for a new FOG Pro project: the parent directory, the project name and
    /// the coordinate system. The directory and coordinate system of the last new project are
    /// offered again.
    /// </summary>
    internal class CreateNewProjectDialogViewModel : INotifyPropertyChanged, IHelpCommandViewModel
    {
        private string _projectParentDirectory;
        private string _projectName;
        private SpatialReference _spatialReference;

        public CreateNewProjectDialogViewModel()
        {
            _projectParentDirectory = Settings.Default.LastProjectParentDirectory;
            // With a saved WKID of 0 or less no reference is built, so it stays null and OK stays
            // disabled until one is chosen.
            if (Settings.Default.LastSpatialReferenceWkid > 0)
            {
                _spatialReference = SpatialReferenceBuilder.CreateSpatialReference(Settings.Default.LastSpatialReferenceWkid);
            }
        }

        public string ProjectParentDirectory
        {
            get => _projectParentDirectory;
            set
            {
                _projectParentDirectory = value;
                OnPropertyChanged();
                // Each input setter also raises OkEnabled, since that value is computed from the
                // three inputs and has no setter of its own.
                OnPropertyChanged(nameof(OkEnabled));
            }
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                _projectName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OkEnabled));
            }
        }

        public SpatialReference SpatialReference
        {
            get => _spatialReference;
            set
            {
                _spatialReference = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SpatialReferenceName));
                OnPropertyChanged(nameof(OkEnabled));
            }
        }

        public string SpatialReferenceName => _spatialReference?.Name;

        /// <summary>
        /// Null while the dialog is open or when it was closed without OK.
        /// </summary>
        public bool? DialogResult { get; private set; }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Whitespace counts as empty: directory "C:\Projekte" with name "  " gives false.
        /// </summary>
        public bool OkEnabled => !string.IsNullOrWhiteSpace(ProjectParentDirectory)
                                 && !string.IsNullOrWhiteSpace(ProjectName)
                                 && SpatialReference != null;

        /// <summary>
        /// Every read of these properties returns a new command instance.
        /// </summary>
        public RelayCommand SelectDirectoryCommand => new RelayCommand(param => SelectDirectory());

        public RelayCommand SelectSpatialReferenceCommand => new RelayCommand(param => SelectSpatialReference());

        /// <summary>
        /// The can-execute delegate ties the OK button's state to OkEnabled.
        /// </summary>
        public RelayCommand OkCommand => new RelayCommand(param => OnOkClick(), param => OkEnabled);

        public RelayCommand CancelCommand => new RelayCommand(param => OnCancel());

        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.NeuesProjektErstellen);

        private void SelectDirectory()
        {
            // The directory is null before any choice or saved value, so an empty path is passed
            // instead.
            using var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = ProjectParentDirectory ?? string.Empty
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProjectParentDirectory = dialog.SelectedPath;
            }
        }

        private void SelectSpatialReference()
        {
            var dialog = new CoordSysDialog(SpatialReference) { Owner = Application.Current?.MainWindow };
            // A cancelled dialog or a null reference leaves the previous choice as it was.
            if (dialog.ShowDialog() == true && dialog.SpatialReference != null)
            {
                SpatialReference = dialog.SpatialReference;
            }
        }

        private void OnOkClick()
        {
            // The choice is kept for the next new project.
            Settings.Default.LastProjectParentDirectory = ProjectParentDirectory;
            // SpatialReference is not null here when OK comes through OkCommand, whose can-execute
            // check needs it.
            Settings.Default.LastSpatialReferenceWkid = SpatialReference.Wkid;
            Settings.Default.Save();

            DialogResult = true;
            // With no CloseAction set, only DialogResult changes and the dialog stays open.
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
}
