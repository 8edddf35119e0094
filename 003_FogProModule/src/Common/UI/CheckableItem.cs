/*
 * Adds a bindable IsChecked flag that raises PropertyChanged to a value and display name, both of
 * which are passed on to UiHelper.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FogProModule.Common.UI;

public class CheckableItem<T>(T value, string displayName) : UiHelper<T>(value, displayName), INotifyPropertyChanged
{
    private bool _isChecked;

    public bool IsChecked
    {
        get => _isChecked;
        // This setter notifies on every assignment, even when the value is unchanged; SetField
        // below is the variant that skips equal values.
        set
        {
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// When the default comparer finds the values equal, it returns false and raises nothing.
    /// Otherwise it stores the value and notifies with the caller's member name.
    /// </summary>
    protected bool SetField<TField>(ref TField field, TField value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<TField>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
