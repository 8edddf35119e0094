/*
 * A WPF value converter. Convert tests value.HasFlag(parameter), so for a flags enum it is true
 * for each flag that is set. ConvertBack returns the parameter when the value is true, and
 * Binding.DoNothing otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FogProModule.Common.UI;

public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        return ((Enum)value).HasFlag((Enum)parameter);
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        return value.Equals(true) ? parameter : Binding.DoNothing;
    }
}
