/*
 * Base for dialog view models whose OK command sets DialogResult to true and invokes CloseAction
 * if set. Listing INotifyPropertyChanged again maps the interface to the new PropertyChanged
 * event, so bindings hear OnPropertyChanged here, not ObservableObject's own notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FogProModule.Common.UI;
using System;
using System.ComponentModel;

namespace FogProModule.Tools.UI.ViewModels
{
    public class ViewModelBase : ObservableObject, INotifyPropertyChanged
    {
        public bool? DialogResult { get; set; } = null;

        public new event PropertyChangedEventHandler? PropertyChanged;

        protected new void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public RelayCommand OkCommand => new RelayCommand(param => { OnOkClick(); });

        protected virtual void OnOkClick()
        {
            DialogResult = true;
            CloseAction?.Invoke();
        }

        public Action? CloseAction { get; set; }
    }
}
