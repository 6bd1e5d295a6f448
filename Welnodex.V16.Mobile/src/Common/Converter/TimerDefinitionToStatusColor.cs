/*
 * Maps a TimerStatus to a background color from Design: the connected color for Available, the
 * template color for TimerTemplate.
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Mobile.Definitions;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class TimerDefinitionToStatusColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            Color backgroundColor;
            // The value must be a boxed TimerStatus; casting null throws.
            TimerStatus timerStatus = (TimerStatus) value;

            switch (timerStatus)
            {
                case TimerStatus.Available:
                    backgroundColor = Design.TimerBackgroundColorConnected;
                    break;
                case TimerStatus.TimerTemplate:
                    backgroundColor = Design.TimerBackgroundColorTemplate;
                    break;
                // Every other status value shows the disconnected color, so only Available and
                // TimerTemplate get colors of their own.
                default:
                    backgroundColor = Design.TimerBackgroundColorDisconnected;
                    break;
            }

            return backgroundColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
