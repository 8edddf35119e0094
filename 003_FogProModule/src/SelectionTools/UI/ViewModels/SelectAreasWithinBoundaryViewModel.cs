/*
 * Holds the choices of a dialog for assigning areas inside a boundary: a restricting flag, plus
 * which of four area kinds are included. All four kinds start enabled and the restriction starts
 * off. The view supplies CloseAction. OK records DialogResult true and closes, while Close leaves
 * it null.
 */
using FogProModule.Common.UI;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Interfaces;
using FogProModule.Common;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace FogProModule.SelectionTools.UI.ViewModels
{
    public class SelectAreasWithinBoundaryViewModel : INotifyPropertyChanged, IHelpCommandViewModel
    {
        /// <summary>
        /// Shared by OnlyAssingAreasThatAreNotConnected and AssignAll, which always read as
        /// opposites.
        /// </summary>
        private bool _onlyAssingAreasThatAreNotConnected;
        private bool _assignBuildings = true;
        private bool _assignGreenAreas = true;
        private bool _assignRoads = true;
        private bool _assignWaterBodies = true;

        public bool OnlyAssingAreasThatAreNotConnected
        {
            get => _onlyAssingAreasThatAreNotConnected;
            set
            {
                _onlyAssingAreasThatAreNotConnected = value;
                OnPropertyChanged();
            }
        }

        public bool AssignAll
        {
            // An inverted view of the same field: setting AssignAll true turns the restriction
            // off, and false turns it on.
            get => !_onlyAssingAreasThatAreNotConnected;
            set
            {
                _onlyAssingAreasThatAreNotConnected = !value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The four area kind flags are independent of each other and of the restriction, and may
        /// all be false.
        /// </summary>
        public bool AssingBuildings
        {
            get => _assignBuildings;
            set
            {
                _assignBuildings = value;
                OnPropertyChanged();
            }
        }

        public bool AssingGreenAreas
        {
            get => _assignGreenAreas;
            set
            {
                _assignGreenAreas = value;
                OnPropertyChanged();
            }
        }

        public bool AssingRoads
        {
            get => _assignRoads;
            set
            {
                _assignRoads = value;
                OnPropertyChanged();
            }
        }

        public bool AssingWaterBodies
        {
            get => _assignWaterBodies;
            set
            {
                _assignWaterBodies = value;
                OnPropertyChanged();
            }
        }

        public bool? DialogResult { get; private set; }
        public Action CloseAction { get; set; }

        public RelayCommand OkCommand
        {
            get
            {
                // Returns a new command each time it is read; OK is never disabled, since
                // OkEnabled is constantly true.
                return new RelayCommand((param) =>
                {
                    OnOkClick();
                });
            }
        }

        public bool OkEnabled => true;

        private void OnOkClick()
        {
            // DialogResult is recorded before closing so the caller can read it after the window
            // is gone; with no CloseAction assigned, nothing closes.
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
            // Closing without OK leaves DialogResult null, which the caller sees as a cancel.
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
                // Links the help button to the help topic for selecting single areas.
                return new HelpCommand(FogProHelpIds.EinzelflaechenAuswaehlen);
            }
        }
    }
}
