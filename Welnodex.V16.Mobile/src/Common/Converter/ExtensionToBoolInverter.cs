/*
 * Turns a bound timer into true when its timer settings hold at least one extension, and into
 * false when that list is null or empty; only the forward direction works.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using System;
using System.Globalization;
using System.Xml.Linq;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class ExtensionToBoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a non-null timer, because the cast and the property reads below
            // depend on it.
            ITimer timer = (ITimer)value;
            return (timer.TimerSettings.Extensions != null && timer.TimerSettings.Extensions.Count > 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
