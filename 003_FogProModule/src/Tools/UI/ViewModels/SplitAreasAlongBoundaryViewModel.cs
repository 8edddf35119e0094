/*
 * Holds the options of a dialog that splits areas along either a Modellgrenze or an
 * Einzugsflaeche; the choice is one bool exposed through two complementary properties. Whether a
 * selection exists is passed in per boundary kind, and SelectionExists picks the flag matching the
 * current choice, so UseSelection can only be true while that flag is. The Assing flags and
 * MinimalArea are plain options that raise a change on every set. OK sets DialogResult to true and
 * invokes CloseAction.
 */
using FogProModule.Common.UI;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace FogProModule.Tools.UI.ViewModels
{
    public class SplitAreasAlongBoundaryViewModel : INotifyPropertyChanged, IHelpCommandViewModel
    {
        private bool _selectionExistsModellgrenze;
        private bool _selectionExistsEinzugsflaeche;
        private bool _assignBuildings = true;
        private bool _assignGreenAreas = true;
        private bool _assignRoads = true;
        private bool _assignWaterBodies = true;
        private double _minimalArea = 1;
        private bool _useSelection = true;
        private bool _splitWithModellgrenze = true;

        public SplitAreasAlongBoundaryViewModel(bool selectionExistsModellgrenze, bool selectionExistsEinzugsflaeche, bool splitWithModellgrenze)
        {
            _selectionExistsEinzugsflaeche = selectionExistsEinzugsflaeche;
            _selectionExistsModellgrenze = selectionExistsModellgrenze;
            _splitWithModellgrenze = splitWithModellgrenze;

            // The three fields must be assigned before this line because the UseSelection setter
            // reads SelectionExists; e.g. splitWithModellgrenze true with no Modellgrenze
            // selection gives false.
            UseSelection = (_splitWithModellgrenze && _selectionExistsModellgrenze) || (!_splitWithModellgrenze && _selectionExistsEinzugsflaeche);
        }

        /// <summary>
        /// Get or set wether to split with Outline or with Einzugsgebiet
        /// </summary>
        public bool SplitWithModellgrenze
        {
            get { return _splitWithModellgrenze; }
            set
            {
                // There is no equality check, so every set raises all the listed notifications.
                _splitWithModellgrenze = value;
                OnPropertyChanged(nameof(SplitWithModellgrenze));

                // Switching to a boundary kind without a selection clears _useSelection; switching
                // back leaves it false, because the new value is ANDed with its own current value.
                UseSelection = _useSelection && SelectionExists;

                OnPropertyChanged(nameof(SelectionExists));
                OnPropertyChanged(nameof(SplitWithEinzugsflaeche));
            }
        }

        /// <summary>
        /// Get or set wether to split with Einzugsgebiet or with outline
        /// </summary>
        public bool SplitWithEinzugsflaeche
        {
            get { return !_splitWithModellgrenze; }
            set { SplitWithModellgrenze = !value; }
        }

        /// <summary>
        /// Should buildings be taken into account on splitting
        /// </summary>
        public bool AssingBuildings
        {
            get { return _assignBuildings; }
            set
            {
                _assignBuildings = value;
                OnPropertyChanged(nameof(AssingBuildings));
            }
        }

        /// <summary>
        /// Should greenareas be taken into account on splitting
        /// </summary>
        public bool AssingGreenAreas
        {
            get { return _assignGreenAreas; }
            set
            {
                _assignGreenAreas = value;
                OnPropertyChanged(nameof(AssingGreenAreas));
            }
        }

        /// <summary>
        /// Should roads be taken into account on splitting
        /// </summary>
        public bool AssingRoads
        {
            get { return _assignRoads; }
            set
            {
                _assignRoads = value;
                OnPropertyChanged(nameof(AssingRoads));
            }
        }

        /// <summary>
        /// Should water bodies be taken into account on splitting
        /// </summary>
        public bool AssingWaterBodies
        {
            get { return _assignWaterBodies; }
            set
            {
                _assignWaterBodies = value;
                OnPropertyChanged(nameof(AssingWaterBodies));
            }
        }

        /// <summary>
        /// Gets or sets the minimal area for splited areas.
        /// </summary>
        public double MinimalArea
        {
            get { return _minimalArea; }
            set
            {
                _minimalArea = value;
                OnPropertyChanged(nameof(MinimalArea));
            }
        }

        public bool SelectionExists => (_splitWithModellgrenze && _selectionExistsModellgrenze) || (!_splitWithModellgrenze && _selectionExistsEinzugsflaeche);

        /// <summary>
        /// Gets or sets wether to use only the selected areas
        /// </summary>
        public bool UseSelection
        {
            get { return _useSelection; }
            set
            {
                // Setting true stores false when the current boundary kind has no selection, and
                // the change is still raised so a bound checkbox shows the stored value.
                _useSelection = value && SelectionExists;
                OnPropertyChanged(nameof(UseSelection));
            }
        }

        public bool? DialogResult { get; private set; }
        public Action? CloseAction { get; set; }

        public RelayCommand OkCommand => new RelayCommand(param => { OnOkClick(); });

        public bool OkEnabled => true;
        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnOkClick()
        {
            DialogResult = true;
            CloseAction?.Invoke();
        }

        public RelayCommand CloseCommand => new RelayCommand(param => { OnClose(); });

        private void OnClose()
        {
            // DialogResult is not touched here, so after Close it stays null.
            CloseAction?.Invoke();
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns whether the value changed; equal values under the default comparer raise
        /// nothing.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.EinzelflaechenTeilen);
    }
}
