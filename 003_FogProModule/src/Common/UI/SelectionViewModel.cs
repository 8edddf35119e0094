using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace FogProModule.Common.UI;

/// <summary>
/// Drives a dialog that offers a list of entries to pick one from. OK closes with DialogResult
/// true, cancel with false; the view closes itself through CloseAction.
/// </summary>
public abstract class SelectionViewModel<T> : INotifyPropertyChanged
{
    private List<UiHelper<T>> _itemList = new();
    private T _selectedItem;
    private string _dialogTitle;
    private string _labelText;

    public event PropertyChangedEventHandler PropertyChanged;

    public Action CloseAction { get; set; }

    public bool? DialogResult { get; set; }

    public string DialogTitle
    {
        get => _dialogTitle;
        set
        {
            _dialogTitle = value;
            OnPropertyChanged(nameof(DialogTitle));
        }
    }

    public string LabelText
    {
        get => _labelText;
        set
        {
            _labelText = value;
            OnPropertyChanged(nameof(LabelText));
        }
    }

    public List<UiHelper<T>> ItemList
    {
        get => _itemList;
        set
        {
            _itemList = value;
            OnPropertyChanged(nameof(ItemList));
        }
    }

    /// <summary>
    /// The value of the chosen entry, default when nothing (or the entry for none) is chosen.
    /// </summary>
    public T SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (EqualityComparer<T>.Default.Equals(_selectedItem, value))
            {
                return;
            }

            _selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
        }
    }

    public ICommand HelpCommand { get; set; }

    public ICommand OkCommand => new RelayCommand(_ => OnOk());

    public ICommand CancelCommand => new RelayCommand(_ => OnClose());

    protected virtual void OnOk()
    {
        DialogResult = true;
        CloseAction?.Invoke();
    }

    protected virtual void OnClose()
    {
        DialogResult = false;
        CloseAction?.Invoke();
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
