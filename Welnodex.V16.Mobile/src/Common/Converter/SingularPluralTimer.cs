using Xamarin.Forms;
using System;

namespace Welnodex.V16.Mobile.Common.Converter
{
    /// <summary>
    /// Gives the translated word "timer" for a count of one and "timers" for any other count.
    /// </summary>
    class SingularPluralTimer : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Localisation.Translate(System.Convert.ToInt32(value) == 1 ? "timer" : "timers");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
