using System;
using System.Globalization;
using Xamarin.Forms;
using Welnodex.V16.Mobile.Definitions;

namespace Welnodex.V16.Mobile.Common.Converter
{
    /// <summary>
    /// True gives light grey and false the active text colour. The value must be a non-null bool.
    /// </summary>
    class LanTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = ((bool)value) ?  Color.LightGray : Design.TextColorActive;
            return color;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
