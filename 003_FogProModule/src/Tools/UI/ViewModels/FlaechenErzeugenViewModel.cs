/*
 * Backs a dialog whose choice lists come from enumerations of the current project's ExtranSystem.
 * The user picks a Bef and an Unbef AbflussParameterDO, a RegenschreiberDO, and global or
 * individual Befestigungsgrad options. Every setter changes its field only on a new value, then
 * raises its own name and OkEnabled, so the OK button is re-evaluated after any edit. OK and Close
 * set DialogResult to true or false before invoking Close, which the hosting view supplies.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Common.UI;
using FogProModule.Project;

namespace FogProModule.Tools.UI.ViewModels
{
    public class FlaechenErzeugenViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
    {
        #region INotifyPropertyChanged

        /// <summary>
        /// Property-Changed-Event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #endregion INotifyPropertyChanged

        private ExtranSystem _extranSystem;
        private bool _useBefestigungsgradGlobal;
        /// <summary>
        /// Individual is on by default, so at start OkEnabled depends only on the three selections.
        /// </summary>
        private bool _useBefestigungsgradIndividuell = true;
        private int _befestigungsgradGlobal;
        private AbflussParameterDO? _abflussParameterBef;
        private AbflussParameterDO? _abflussParameterUnbef;
        private RegenschreiberDO? _regenschreiber;
        private bool _vorhandeneEinzelflaechenEntfernen;

        public FlaechenErzeugenViewModel()
        {
            // Requires ProjectRepository.Instance.CurrentProject to be set when the dialog is
            // created; both lists are filled once here and are not refreshed later.
            _extranSystem = ProjectRepository.Instance.CurrentProject.ExtranSystem;
            Abflussparameter = new ObservableCollection<AbflussParameterDO>(_extranSystem.GetEnum<AbflussParameterDO>());
            Regenschreiber = new ObservableCollection<RegenschreiberDO>(_extranSystem.GetEnum<RegenschreiberDO>());
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand, and each one calls OnOkClick.
        /// </summary>
        public RelayCommand OkCommand => new RelayCommand(param => { OnOkClick(); });

        /// <summary>
        /// Gets the dialog result.
        /// </summary>
        public bool? DialogResult { get; set; }

        private void OnOkClick()
        {
            // Clicking ok means the user wants to apply the changes.
            // => Dialog should be closed with true flag.

            DialogResult = true;
            // Close is invoked with a null check, so without a handler DialogResult is stored but
            // nothing closes.
            Close?.Invoke();
        }

        public RelayCommand CloseCommand => new RelayCommand(param => { OnClose(); });

        private void OnClose()
        {
            DialogResult = false;
            Close?.Invoke();
        }

        public Action Close { get; set; }
        /// <summary>
        /// Example: all three selections made and UseBefestigungsgradIndividuell at its default
        /// true gives true; clearing both Use flags gives false even with every selection made.
        /// </summary>
        public bool OkEnabled => AusgewaehlterAbflussparameterBef != null && AusgewaehlterAbflussparameterUnbef != null && AusgewaehlterRegenschreiber != null && (UseBefestigungsgradGlobal || UseBefestigungsgradIndividuell);
        public ICommand HelpCommand => new HelpCommand("9709");

        public bool UseBefestigungsgradIndividuell
        {
            get { return _useBefestigungsgradIndividuell; }
            set
            {
                if (value != _useBefestigungsgradIndividuell)
                {
                    _useBefestigungsgradIndividuell = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OkEnabled));
                }
            }
        }

        public bool UseBefestigungsgradGlobal
        {
            get { return _useBefestigungsgradGlobal; }
            set
            {
                if (value != _useBefestigungsgradGlobal)
                {
                    _useBefestigungsgradGlobal = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OkEnabled));
                }
            }
        }

        /// <summary>
        /// No range check is made here, so any int is accepted and passed on.
        /// </summary>
        public int BefestigungsgradGlobal
        {
            get { return _befestigungsgradGlobal; }
            set
            {
                if (value != _befestigungsgradGlobal)
                {
                    _befestigungsgradGlobal = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OkEnabled));
                }
            }
        }

        public ObservableCollection<AbflussParameterDO> Abflussparameter { get; private set; }

        /// <summary>
        /// The comparison uses !=, so choosing the same entry again raises no notification.
        /// </summary>
        public AbflussParameterDO? AusgewaehlterAbflussparameterBef
        {
            get { return _abflussParameterBef; }
            set
            {
                if (value != _abflussParameterBef)
                {
                    _abflussParameterBef = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OkEnabled));
                }
            }
        }
        public AbflussParameterDO? AusgewaehlterAbflussparameterUnbef
        {
            get { return _abflussParameterUnbef; }
            set
            {
                if (value != _abflussParameterUnbef)
                {
                    _abflussParameterUnbef = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OkEnabled));
                }
            }
        }
        public ObservableCollection<RegenschreiberDO> Regenschreiber { get; private set; }
        public RegenschreiberDO? AusgewaehlterRegenschreiber
        {
            get { return _regenschreiber; }
            set
            {
                if (value != _regenschreiber)
                {
                    _regenschreiber = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OkEnabled));
                }
            }
        }

        public bool VorhandeneEinzelflaechenEntfernen
        {
            get { return _vorhandeneEinzelflaechenEntfernen; }
            set
            {
                if (value != _vorhandeneEinzelflaechenEntfernen)
                {
                    _vorhandeneEinzelflaechenEntfernen = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OkEnabled));
                }
            }
        }

    }
}
