/*
 * View model for an assignment dialog that binds the UseSelection and Overwrite options, reports
 * whether the source class has a selection, and closes through CloseAction. Only OkCommand sets
 * DialogResult to true; CloseCommand leaves it null.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using FogProModule.Common.UI;
using FogProModule.Project;
using FogProModule.Properties;
using System.Windows.Input;

namespace FogProModule.AssignmentTools.UI.ViewModels {
    public class AssignmentViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel {
        private readonly string _sourceClassName;
        public bool OkEnabled { get; } = true;
        /// <summary>
        /// Starts with an empty handler, so NotifyPropertyChanged can invoke the event without a
        /// null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };
        public AssignmentViewModel(string sourceClassName, string operationName) {
            _sourceClassName = sourceClassName;
            OperationName = operationName;
        }
        public bool? DialogResult { get; private set; }
        public string OperationName { get; private set; }
        public Action CloseAction { get; set; }
        /// <summary>
        /// Also raises a change for OkEnabled after every property. The setters below use
        /// NotifyPropertyChanged instead of this method.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OkEnabled)));
        }
        /// <summary>
        /// Queries the current project's map on every read, and no change notification is raised
        /// for it.
        /// </summary>
        public bool Selection => ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType(_sourceClassName);

        private bool _useSelection;
        public bool UseSelection {
            get => _useSelection;
            set {
                _useSelection = value;
                NotifyPropertyChanged(nameof(UseSelection));
            }
        }
        private bool _overwrite;
        public bool Overwrite {
            get => _overwrite;
            set {
                _overwrite = value;
                NotifyPropertyChanged(nameof(Overwrite));
            }
        }
        /// <summary>
        /// A new command object is created on every read.
        /// </summary>
        public RelayCommand OkCommand
          => new(param => OnOkClick());
        private void OnOkClick() {
            DialogResult = true;
            CloseAction?.Invoke();
        }
        public RelayCommand CloseCommand
          => new(param => OnClose());
        private void OnClose() { CloseAction?.Invoke(); }
        private void NotifyPropertyChanged([CallerMemberName] String propName = "") {
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public ICommand HelpCommand { get; set; }
    }
}
