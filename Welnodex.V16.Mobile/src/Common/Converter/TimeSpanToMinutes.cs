/*
 * Shows the minutes part of a TimeSpan as text and turns text back into a TimeSpan through
 * StringHelper.
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using Welnodex.V16.Mobile.Helper;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class TimeSpanToMinutes : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string timeSpanString = "0";
            TimeSpan timeSpan = (TimeSpan) value;
            

            // Only the parameter "min" yields minutes; with any other parameter or none, the
            // result stays "0". Minutes is the component, not the total: 1 h 30 min gives "30",
            // not "90".
            if((parameter != null) && (parameter.ToString() == "min"))
                timeSpanString = timeSpan.Minutes.ToString();

            return timeSpanString;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return StringHelper.ConvertStringToTimeSpan(value.ToString());
        }
    }
}
