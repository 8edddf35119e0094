/*
 * Backs a dialog that picks a selection type and optionally a group, and reports whether the map
 * already holds a selection of given feature types. The view sets CloseAction. OK sets
 * DialogResult to true before closing, while a plain close leaves it null.
 */
using Evdania.Extran.Data.DataObjects;

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using FogProModule.Common;
using FogProModule.Common.UI;
using FogProModule.Project;

namespace FogProModule.SelectionTools.UI.ViewModels
{
    public class SelectAreasViewModel : INotifyPropertyChanged, IHelpCommandViewModel
    {
        private FogProSelectionType _selectionType;
        private List<GruppeDO> _gruppen;
        private GruppeDO _gruppe;

        public FogProSelectionType SelectionType
        {
            get => _selectionType;
            set
            {
                _selectionType = value;
                OnPropertyChanged();
                // GruppenEnabled depends on the selection type, so its binding is told to refresh
                // as well.
                OnPropertyChanged(nameof(GruppenEnabled));
            }
        }

        /// <summary>
        /// Queried from the current project's map on every read; Types comes from SetTypes, so
        /// SetTypes has to be called before this value is read.
        /// </summary>
        public bool Selection { get => ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForTypes(Types); }  

        private string[] Types { get; set; }

        public void SetTypes(params string[] types)
        {
            Types = types;            
        }
        
        public List<GruppeDO> Gruppen
        {
            get => _gruppen;            
            set
            {
                // Assigning a different list refreshes both enabled flags and preselects its first
                // group; an empty list keeps the previous Gruppe.
                if (_gruppen != value)
                {
                    _gruppen = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(GruppenEnabled));
                    OnPropertyChanged(nameof(GruppeEnabled));
                    if (_gruppen.Count > 0)
                        Gruppe = _gruppen[0];
                }                
            }
        }

        /// <summary>
        /// False for a null list as well as an empty one, because the lifted comparison of null
        /// with 0 is false.
        /// </summary>
        public bool GruppeEnabled { get => _gruppen?.Count > 0; }        

        public GruppeDO Gruppe
        {
            get => _gruppe;
            set
            {
                if (_gruppe != value)
                {
                    _gruppe = value;
                    OnPropertyChanged();                    
                }
            }
        }

        /// <summary>
        /// The group picker is active only when groups exist and the Group selection type is
        /// chosen.
        /// </summary>
        public bool GruppenEnabled { get => GruppeEnabled && SelectionType == FogProSelectionType.Group; }

        public bool? DialogResult { get; private set; }
        public Action CloseAction { get; set; }

        public RelayCommand OkCommand
        {
            get
            {
                // A new command object is created on each read; OK needs no check, since OkEnabled
                // is always true.
                return new RelayCommand((param) =>
                {
                    OnOkClick();
                });
            }
        }

        public bool OkEnabled => true;

        private void OnOkClick()
        {
            // DialogResult is set before closing so the caller can tell OK from cancel once the
            // window is gone; if CloseAction was never assigned, only the result is recorded.
            DialogResult = true;
            CloseAction?.Invoke();
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    OnClose();
                });
            }
        }

        private void OnClose()
        {
            CloseAction?.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        
        public ICommand HelpCommand
        {
            get
            {
                // Links the help button to the help topic for area size updates named by this ID.
                return new HelpCommand(FogProHelpIds.FlaechengroessenAktualisieren);
            }
        }
    }
}
