using System;
using System.Windows.Input;

namespace FogProModule.Common.UI.ViewModels;

/// <summary>
/// A question with OK, cancel and help. DialogResult stays null until a button closes the dialog.
/// </summary>
public class OkCancelHelpViewModel : IHelpCommandViewModel
{
    public OkCancelHelpViewModel(string title, string message)
    {
        Title = title;
        Message = message;
    }

    public string Title { get; }

    public string Message { get; }

    public bool? DialogResult { get; private set; }

    public Action CloseAction { get; set; }

    public ICommand HelpCommand { get; set; }

    public ICommand OkCommand => new RelayCommand(_ => Close(true));

    public ICommand CancelCommand => new RelayCommand(_ => Close(false));

    private void Close(bool result)
    {
        DialogResult = result;
        CloseAction?.Invoke();
    }
}
