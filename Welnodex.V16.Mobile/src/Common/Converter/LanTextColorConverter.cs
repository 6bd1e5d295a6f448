/*
 * Maps a boolean binding to a text color: true gives light gray and false gives the active text
 * color from the design definitions; converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Welnodex.V16.Mobile.Definitions;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class LanTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value) ?  Color.LightGray : Design.TextColorActive;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
