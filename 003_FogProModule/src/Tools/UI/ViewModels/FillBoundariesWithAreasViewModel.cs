/*
 * Collects the settings for filling boundaries with areas: the area type to fill, the area kind, a
 * minimal area, a comment, and whether only the selection is used. The constructor records whether
 * a boundary selection and a catchment area selection exist. Whenever the area type is set,
 * UpdateSelectionProperties copies the matching flag into SelectionExists and UseSelection.
 * GetParameters packs the current values into one FillBoundariesParameters for the caller.
 */
using Evdania.Extran.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FogProModule.Common.UI;

namespace FogProModule.Tools.UI.ViewModels
{
    public class FillBoundariesWithAreasViewModel : INotifyPropertyChanged, IHelpCommandViewModel
    {
        private EFlaechentyp _flaechentyp = EFlaechentyp.EZG_Ortsteil;
        private double _minimalArea = 1.0;
        private string _comment = FogProModule.Properties.Resources.AutomatischErzeugt;

        private readonly bool _boundarySelectionExists;
        private readonly bool _einzugsflaecheSelectionExists;

        private bool _useSelection;
        private bool _selectionExists;

        private EAreaTypeToFill _areaTypeToFill;

        public FillBoundariesWithAreasViewModel(EAreaTypeToFill areaTypeToFill, bool boundarySelectionExists, bool einzugsflaecheSelectionExists)
        {
            _boundarySelectionExists = boundarySelectionExists;
            _einzugsflaecheSelectionExists = einzugsflaecheSelectionExists;

            _areaTypeToFill = areaTypeToFill;

            // Called here so that SelectionExists and UseSelection match the initial area type
            // from the start.
            UpdateSelectionProperties();
        }

        public FillBoundariesParameters GetParameters()
        {
            return new FillBoundariesParameters(AreaTypeToFill, Flaechentyp, MinimalArea, Comment, UseSelection);
        }

        private void UpdateSelectionProperties()
        {
            // Switching the area type overwrites UseSelection with whether a selection exists for
            // that type, dropping any manual choice. For example, with only a boundary selection,
            // Modellgrenze sets both to true and Einzugsflaeche sets both to false. Any other enum
            // value leaves both unchanged.
            switch (AreaTypeToFill)
            {
                case EAreaTypeToFill.Einzugsflaeche:
                    SelectionExists = UseSelection = _einzugsflaecheSelectionExists;
                    break;
                case EAreaTypeToFill.Modellgrenze:
                    SelectionExists = UseSelection = _boundarySelectionExists;
                    break;
            }
        }

        public EAreaTypeToFill AreaTypeToFill
        {
            get => _areaTypeToFill;
            set
            {
                // The field is set before UpdateSelectionProperties runs, because that method
                // reads AreaTypeToFill.
                _areaTypeToFill = value;
                OnPropertyChanged();
                UpdateSelectionProperties();
            }
        }

        public EFlaechentyp Flaechentyp
        {
            get => _flaechentyp;
            set
            {
                _flaechentyp = value;
                OnPropertyChanged();
            }
        }

        public double MinimalArea
        {
            get => _minimalArea;
            set
            {
                _minimalArea = value;
                OnPropertyChanged();
            }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                _comment = value;
                OnPropertyChanged();
            }
        }

        public bool UseSelection
        {
            get => _useSelection;
            set
            {
                _useSelection = value;
                OnPropertyChanged();
            }
        }

        public bool SelectionExists
        {
            get => _selectionExists;
            set
            {
                _selectionExists = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only OnOkClick sets this, so it stays null when the dialog is closed through
        /// CloseCommand.
        /// </summary>
        public bool? DialogResult { get; private set; }

        public Action CloseAction { get; set; }

        public RelayCommand OkCommand => new RelayCommand(param => OnOkClick());
        public bool OkEnabled => true;

        private void OnOkClick()
        {
            DialogResult = true;
            // CloseAction is optional. When it is unset, the result is still recorded but nothing
            // closes.
            CloseAction?.Invoke();
        }

        public RelayCommand CloseCommand => new RelayCommand(param => OnClose());

        private void OnClose()
        {
            CloseAction?.Invoke();
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies only when the value differs by the default equality comparer, and
        /// returns whether it changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion

        #region IHelpCommandViewModel Members

        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.FlaechenAuffuellenMitEinzelflaechen);

        #endregion
    }
}
