using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FogProModule.Visualization2D.UI.Converters
{
    /// <summary>
    /// Turns a visibility into its opposite: Visible gives Collapsed, Hidden and Collapsed give
    /// Visible.
    /// </summary>
    public class EnumToInverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
