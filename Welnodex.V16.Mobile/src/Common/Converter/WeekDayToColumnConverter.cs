/*
 * Turns a day index and a weekday passed as the converter parameter into a column number, one less
 * than what StringHelper.ConvertChannelDay returns.
 */
using System;
using System.Globalization;
using Welnodex.V16.Mobile.Helper;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class WeekDayToColumnConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int index = (int)value;
            
            // The parameter must be an integer string, cast to DayOfWeek with 0 as Sunday; a null
            // or non-numeric parameter throws. A helper result of 1 becomes 0.
            return StringHelper.ConvertChannelDay((DayOfWeek)int.Parse(parameter.ToString()),index) - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
