/*
 * Maps a TimerStatus to a localized status label by translating the key "available", "template" or
 * "offline".
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Mobile.Definitions;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class TimerDefinitionToStatusString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            string localStatus;
            // Null throws here, since null cannot be unboxed to an enum.
            TimerStatus timerStatus = (TimerStatus)value;

            switch (timerStatus)
            {
                case TimerStatus.Available:
                    localStatus = Localisation.Translate("available");
                    break;
                case TimerStatus.TimerTemplate:
                    localStatus = Localisation.Translate("template");
                    break;
                // Any status other than Available and TimerTemplate reads as offline, matching the
                // disconnected default of the color converter.
                default:
                    localStatus = Localisation.Translate("offline");
                    break;
            }

            return localStatus;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
