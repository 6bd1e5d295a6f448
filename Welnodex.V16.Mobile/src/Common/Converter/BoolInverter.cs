/*
 * One-way binding converter that returns the logical negation of a boolean value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = (bool?)value;
            // Negating null yields null, so the coalesce turns a null input into true.
            return !boolValue ?? true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
