/*
 * Holds the settings of a dialog shared by two tools chosen through EGeneralizationType; the title
 * and the distance label come from resources picked by that type. Abstand holds the distance, 1 by
 * default. NurGewaehlteFeature starts equal to whether a selection exists. OK and Close store
 * DialogResult and then call Close, which the view must assign beforehand.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FogProModule.Properties;
using FogProModule.Common.UI;

namespace FogProModule.Tools.UI.ViewModels
{
    internal class GeneralizationModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
    {
        private readonly EGeneralizationType _generalizationType;
        private bool _nurGewaehlteFeature;
        private bool _selectionVorhanden;

        /// <summary>
        /// Starts false, so closing the window by any path other than OK reads as cancelled.
        /// </summary>
        public bool? DialogResult { get; set; } = false;
        private double _abstand = 1;

        public GeneralizationModel(bool selectionExists, EGeneralizationType generalizationType)
        {
            _generalizationType = generalizationType;
            // Both flags start from selectionExists; with no selection the only-selected option
            // starts off and SelectionVorhanden reports that no selection is available.
            NurGewaehlteFeature = SelectionVorhanden = selectionExists;
        }

        public string Title
        {
            get
            {
                switch (_generalizationType)
                {
                    case EGeneralizationType.AggregateBuildings: return Resources.AbflusshindAggregieren;
                    case EGeneralizationType.RepairBreaklineTopology: return Resources.BruchkantenTopologieBereinigen;
                    // Any other generalization type yields an empty title; ToleranceLabel below
                    // does the same.
                    default:
                        return string.Empty;
                }
            }
        }

        public string ToleranceLabel
        {
            get
            {
                switch (_generalizationType)
                {
                    case EGeneralizationType.AggregateBuildings: return Resources.EntfernungFuerAggregation;
                    case EGeneralizationType.RepairBreaklineTopology: return Resources.Toleranz;
                    default:
                        return string.Empty;
                }
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Property-Changed-Event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #endregion INotifyPropertyChanged

        public bool NurGewaehlteFeature
        {
            get { return _nurGewaehlteFeature; }
            set
            {
                if (value != _nurGewaehlteFeature)
                {
                    _nurGewaehlteFeature = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SelectionVorhanden
        {
            get { return _selectionVorhanden; }
            set
            {
                if (value != _selectionVorhanden)
                {
                    _selectionVorhanden = value;
                    OnPropertyChanged();
                }
            }
        }

        public double Abstand
        {
            get { return _abstand; }
            set
            {
                if (value != _abstand)
                {
                    _abstand = value;
                    OnPropertyChanged();
                }
            }
        }

        public RelayCommand OkCommand => new RelayCommand(param => { OnOkClick(); });

        public bool OkEnabled => true;

        private void OnOkClick()
        {
            DialogResult = true;
            // Close is dereferenced with !, so if the view has not assigned it a
            // NullReferenceException is thrown after DialogResult has already been set.
            Close!();
        }

        public RelayCommand CloseCommand => new RelayCommand(param => { OnClose(); });

        private void OnClose()
        {
            DialogResult = false;
            Close!();
        }

        public Action? Close { get; set; }
        /// <summary>
        /// Has no default and stays null until a caller assigns it.
        /// </summary>
        public ICommand HelpCommand { get; set; }
    }
}
