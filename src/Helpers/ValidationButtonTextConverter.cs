/*
 * Turns a bound value into a validation button label: only a boolean true gives "✓ Valide",
 * anything else "Invalide". ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PatientManager.Helpers
{
    public class ValidationButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isValide && isValide)
            {
                return "✓ Valide";
            }
            return "Invalide";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
