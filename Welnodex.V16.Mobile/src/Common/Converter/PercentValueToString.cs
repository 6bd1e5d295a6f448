/*
 * Turns a bound share into a rounded whole-percent label for display; binding a label back to a
 * number is not supported.
 */
using Xamarin.Forms;
using System;

namespace Welnodex.V16.Mobile.Common.Converter
{
    /// <summary>
    /// Shows a share such as 0.25 as a whole percentage, "25 %".
    /// </summary>
    class PercentValueToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Math.Round rounds halves to even: 0.125 gives 12.5 and shows "12 %", while 0.135
            // shows "14 %".
            return $"{Math.Round(System.Convert.ToDouble(value) * 100)} %";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
