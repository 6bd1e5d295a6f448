/*
 * Chooses a tab's text color from a bool: white for true, black for false.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class TabFontColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws at the unboxing cast.
            return ((bool) value) ? Color.White : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
