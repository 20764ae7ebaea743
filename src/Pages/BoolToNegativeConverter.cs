/*
 * Inverts a bound bool in both directions. Any value that is not a bool, null included, counts as
 * false and so becomes true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CarScannerXamarinForms.Pages
{
    /// <summary>
    /// Binds a bool as its opposite, both ways.
    /// </summary>
    public class BoolToNegativeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, true gives false, while null or a string gives true.
            return !(value as bool? ?? false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value as bool? ?? false);
        }
    }
}
