/*
 * View model for the rain gauge assignment dialog, holding only the ShowThiessenPolygons choice.
 * OK sets DialogResult to true, both commands close through CloseAction, and the help command is
 * bound to its help id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using FogProModule.Common.UI;
using FogProModule.Properties;

namespace FogProModule.AssignmentTools.UI.ViewModels {
    internal class RaingaugeAssignmentViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel {
        private bool _showThiessenPolygons;
        public bool ShowThiessenPolygons {
            get => _showThiessenPolygons;
            set {
                // Setting an equal value raises no notification.
                if (value == _showThiessenPolygons) {
                    return;
                }
                _showThiessenPolygons = value;
                OnPropertyChanged(nameof(ShowThiessenPolygons));
            }
        }
        public string Title => Resources.RegenschreiberZuordnen;
        /// <summary>
        /// The event has no initial handler, so OnPropertyChanged uses ?. to cope with having no
        /// subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Assigns the value and notifies only when it differs, and returns whether a change
        /// happened.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        public Action CloseAction { get; set; }

        public bool? DialogResult { get; set; }

        public RelayCommand OkCommand
          => new(param => OnOkClick());

        private void OnOkClick() {
            DialogResult = true;
            CloseAction?.Invoke();
        }

        public RelayCommand CloseCommand
          => new(param => OnClose());

        private void OnClose() { CloseAction?.Invoke(); }

        public bool OkEnabled => true;

        /// <summary>
        /// Builds a new HelpCommand on each read.
        /// </summary>
        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.RegenschreiberZuordnen);
    }
}
