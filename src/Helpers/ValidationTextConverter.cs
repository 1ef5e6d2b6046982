/*
 * Gives "Champ requis" when the bound value is null or its text is empty or whitespace, else "OK";
 * one-way only, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PatientManager.Helpers
{
    public class ValidationTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value?.ToString();
            return string.IsNullOrWhiteSpace(s) ? "Champ requis" : "OK";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
