/*
 * Turns a bool binding into Visible or Collapsed, optionally inverted by the "Inverse" parameter,
 * and maps Visible back to true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PatientManager.Views
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any non-bool value counts as false, so it shows as Collapsed unless
            // inverted.
            bool isVisible = value is bool estVrai && estVrai;
            
            if (parameter?.ToString() == "Inverse")
            {
                isVisible = !isVisible;
            }

            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility visibilite && visibilite == Visibility.Visible;
        }
    }
}
