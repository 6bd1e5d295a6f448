/*
 * Builds the multi-line detail text for a timer from its TimerDetailText plus two lines giving the
 * maximum program counts, without and with a date. When the timer has properties but a blank
 * manufacturer, two more lines with the manufacturer label and the OEM timer type are put in
 * front. Lines are joined with "\r\n".
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Mobile.Helper;


namespace Welnodex.V16.Mobile.Common.Converter
{
    /// <summary>
    /// TimerToDetailTextConverter
    /// </summary>
    class TimerToDetailTextConverter : IValueConverter
    {
        /// <inheritdoc />
        /// <summary>
        /// Returns the detail text from a timer
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string detailText = string.Empty;

            if (value == null)
                return detailText;

            ITimer timer = (ITimer) value;
            // True only when TimerProperties exists and Manufacturer is null, empty or whitespace;
            // a timer without properties never gets the extra leading lines.
            bool onlyNameAndDescription = timer.TimerProperties != null && string.IsNullOrWhiteSpace(timer.TimerProperties.Manufacturer);
            string br = "\r\n";
            string timerDetailData = timer.TimerDetailText();
            string maxNumberProgramsWithoutDate;
            string maxNumberProgramsWithDate;

            if (timer.TimerProperties != null)
            {
                maxNumberProgramsWithoutDate = string.Format("{0}", timer.TimerProperties.MaxTotalNumberOfPrograms);
                maxNumberProgramsWithDate = string.Format("{0}", timer.TimerProperties.MaxNumberProgramsWithDate);
            }
            else
            {
                // Without properties both counts show "-", so the two count lines still appear
                // with their labels.
                maxNumberProgramsWithoutDate = "-";
                maxNumberProgramsWithDate = "-";
            }

            string maxNumberProgramsWithoutDateText = Localisation.Translate("withoutDate") + ": " + maxNumberProgramsWithoutDate;
            string maxNumberProgramsWithDateText = Localisation.Translate("withDate") + ": " + maxNumberProgramsWithDate;

            detailText = timerDetailData + br + maxNumberProgramsWithoutDateText + br + maxNumberProgramsWithDateText;

            if(onlyNameAndDescription)
            {
                var manufacturer = string.Empty;
                var timerType = string.Empty;

                if (timer.TimerProperties != null)
                {
                    manufacturer = timer.TimerProperties.Manufacturer;
                    manufacturer = Localisation.Translate("manufacturer") + ": " + manufacturer;

                    var typeOfTimer = timer.TimerProperties.OemTimerType;
                    timerType = string.Format("{0}: {1}", Localisation.Translate("timer"), typeOfTimer);
                }
                // This branch runs only for a blank manufacturer, so the manufacturer line holds
                // just the label. Example for an FMD timer: the translated "manufacturer" and
                // "timer" keys give "<manufacturer>: " and "<timer>: FMD", followed by the detail
                // data and the two count lines.
                detailText = manufacturer + br + timerType + br + detailText;
            }        

            return detailText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
