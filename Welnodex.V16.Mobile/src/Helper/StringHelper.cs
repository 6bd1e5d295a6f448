/*
 * Turns timer data into display strings and back: time spans, minute values, weekday and channel
 * masks, memory usage, detail texts, command labels and bootloader steps. Most texts go through
 * Localisation.Translate, so results depend on the translations it returns. The methods keep no
 * state. ConvertChannelDay feeds ConvertChannelDayToString, and GetDayOfWeekShort supplies the
 * letters for the weekday mask. Several methods catch exceptions and return empty or error text
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Mobile.Common;
using Xamarin.Forms;
using ITimer = Welnodex.V16.Core.Interfaces.Devices.ITimer;
using ITimeZone = Welnodex.V16.Core.Interfaces.Common.ITimeZone;

namespace Welnodex.V16.Mobile.Helper
{
    public static class StringHelper
    {
        #region public methods

        public static TimeSpan ConvertStringToTimeSpan(string input)
        {
            double min = 0;
            try
            {
                // double.Parse follows the current culture. A null, empty or unparsable input is
                // swallowed and counts as 0 minutes.
                min = double.Parse(input);
            }
            catch (Exception)
            {
                // ignored
            }

            min *= 60;

            // Minutes become whole seconds with the fraction cut off. With a dot as decimal sign,
            // "1.5" gives 90 seconds and "0.01" gives 0.
            return new TimeSpan(0, 0, 0, (int) min);
        }

        public static string ConvertTimeSpanToMinutes(TimeSpan timeSpan)
        {
            // Inverse of ConvertStringToTimeSpan: 90 seconds gives "1.5", formatted in the current
            // culture.
            return ((double) timeSpan.Ticks / TimeSpan.TicksPerMinute).ToString();
        }


        /// <summary>
        /// Prints from the first nonzero unit down to seconds and keeps zeros after it. One day and
        /// 5 minutes gives "1d0h5m0s", and 3 minutes gives "3m0s". Anything under one second,
        /// negative spans included, gives "0s"; milliseconds are dropped.
        /// </summary>
        public static string ConvertTimeSpanToString(TimeSpan timeSpan)
        {
            var result = "0s";
            if (timeSpan.Ticks >= TimeSpan.TicksPerSecond)
            {
                var sb = new StringBuilder();
                var significant = false;
                if (timeSpan.Days > 0)
                {
                    sb.Append($"{timeSpan.Days}d");
                    significant = true;
                }

                if (significant || timeSpan.Hours > 0)
                {
                    sb.Append($"{timeSpan.Hours}h");
                    significant = true;
                }

                if (significant || timeSpan.Minutes > 0)
                {
                    sb.Append($"{timeSpan.Minutes}m");
                    significant = true;
                }

                if (significant || timeSpan.Seconds > 0)
                {
                    sb.Append($"{timeSpan.Seconds}s");
                }

                result = sb.ToString();
            }

            return result;
        }

        public static string ConvertDateTimeToString(DateTime endTime)
        {
            // Gives minutes since midnight with the seconds as a fraction and ignores the date:
            // 01:30:30 gives "90.5".
            return (endTime.Hour * 60 + endTime.Minute + (double) endTime.Second / 60).ToString();
        }

        public static string ConvertTimeStampToStringWithLeadingZero(TimeSpan timeSpan)
        {
            // Days are dropped, so 1 day, 2 hours and 5 minutes gives "02:05".
            return $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}";
        }

        public static string ConvertTimeSpanByTimeTypeToString(TimeType timeType, TimeSpan timeSpan)
        {
            var hour = timeSpan.Hours.ToString("D2");
            var min = timeSpan.Minutes.ToString("D2");

            var sb = new StringBuilder();
            // Other time types show a translation looked up by the enum name in lower case.
            sb.Append(timeType == TimeType.TimeOfDay 
                ? hour + ":" + min 
                : Localisation.Translate(timeType.ToString().ToLower()));
           
            return sb.ToString();
        }

        /// <summary>
        /// Gives the timer's day number, 1 to 7. DayOfWeek counts Sunday as 0. With firstDayOfWeek
        /// 0, adding one gives Sunday 1, Monday 2 and Saturday 7. With any other value, Monday to
        /// Saturday keep 1 to 6 and Sunday becomes 7.
        /// </summary>
        public static int ConvertChannelDay(DayOfWeek weekday, int firstDayOfWeek)
        {
            // Weekday
            // Monday -> 0
            // Tuesday -> 1
            // Wednesday -> 2
            // Thursday -> 3
            // Friday -> 4
            // Satureday -> 5
            // Sunday -> 6

            // timer day of week  Mo, Tu, We, Th, Fri, Sat, Sun
            // index of date      1   2   3   4   5   6    7    <- MondayFirst
            // index of date      2   3   4   5   6   7    1    <- SundayFirst
            return firstDayOfWeek == 0 ? (int) weekday + 1 : (weekday == DayOfWeek.Sunday ? 7 : (int) weekday); 
        }

        public static string ConvertChannelDayToString(DayOfWeek weekday, int firstDayOfWeek)
        {
            return ConvertChannelDay(weekday, firstDayOfWeek).ToString();
        }


        /// <summary>
        /// Builds a mask with one slot per weekday: the first letter of the day's short name when
        /// selected, "_" otherwise.
        /// </summary>
        public static string ConvertListOfWeekdaysToString(ObservableCollection<DayOfWeek> selectedValues, int firstDayOfWeek)
        {
            var builder = new StringBuilder();
            var values = Enum.GetValues(typeof(DayOfWeek));
            // Enum.GetValues yields Sunday first. Starting at 1 writes Monday to Saturday and
            // leaves Sunday to be placed by firstDayOfWeek: in front for 0, at the end otherwise.
            for (var i = 1; i < values.Length; i++)
            {
                var item = (DayOfWeek) values.GetValue(i);
                var day = selectedValues.Contains(item) ? GetDayOfWeekSingleLetter(item) : "_";
                builder.Append(day);
            }

            var sunday = selectedValues.Contains(DayOfWeek.Sunday) ? GetDayOfWeekSingleLetter(DayOfWeek.Sunday) : "_";
            if (firstDayOfWeek == 0)
            {
                builder.Insert(0, sunday);
            }
            else
            {
                builder.Append(sunday);
            }

            return builder.ToString();
        }

        private static string GetDayOfWeekSingleLetter(DayOfWeek weekday)
        {
            // When there is no short name the result is null, and StringBuilder.Append adds
            // nothing for it.
            return GetDayOfWeekShort(weekday)?.Substring(0, 1);
        }

        public static string GetDayOfWeekShort(DayOfWeek weekday)
        {
            switch (weekday)
            {
                case DayOfWeek.Monday:
                    return Localisation.Translate("mondayShort");
                case DayOfWeek.Tuesday:
                    return Localisation.Translate("tuesdayShort");
                case DayOfWeek.Wednesday:
                    return Localisation.Translate("wednesdayShort");
                case DayOfWeek.Thursday:
                    return Localisation.Translate("thursdayShort");
                case DayOfWeek.Friday:
                    return Localisation.Translate("fridayShort");
                case DayOfWeek.Saturday:
                    return Localisation.Translate("saturdayShort");
                case DayOfWeek.Sunday:
                    return Localisation.Translate("sundayShort");
            }

            // Reached only for values outside the seven DayOfWeek members.
            return null;
        }

        public static string ConvertListOfChannelsToString(ObservableCollection<int> selectedValues, Array allChannels)
        {
            var builder = new StringBuilder();
            // Each element is cast to int. A selected channel shows its number plus one and any
            // other shows "_", so channels 0 to 3 with 1 selected give "_2__".
            foreach (int channel in allChannels)
            {
                var single = selectedValues.Contains(channel) ? (Convert.ToInt16(channel) + 1).ToString() : "_";
                builder.Append(single);
            }

            // Cuts the text to one character per channel. A two-digit label such as 10 pushes the
            // last characters past the cut.
            return builder.ToString().Substring(0, allChannels.Length);
        }


        public static string GetStorageSpaceInfo(ITimerProgram program, ITimer timer)
        {
            try
            {
                // Shows the program count against the maximum and used memory against memory
                // spaces, such as "P3/20 | Σ12/100". The result is empty when TimerProperties is
                // null or when any access throws.
                return timer.TimerProperties == null
                    ? string.Empty
                    : $"P{program.SwitchingPrograms.Count}/{timer.TimerProperties.MaxTotalNumberOfPrograms} | Σ{program.UsedMemory}/{timer.TimerProperties.MemorySpaces}";
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }


        /// <summary>
        /// Impulse gives the duration as mm:ss. Cycle gives the duration mm:ss, the pause mm:ss and
        /// the duration's days:hours, joined by "|": 1 minute 30 seconds with a 10-second pause
        /// gives "01:30|00:10|00:00". Every other type gives an empty string, and hours never
        /// appear in the mm:ss parts.
        /// </summary>
        public static string GetTimeCommandExtraValues(ITimeCommand timeCommand)
        {
            var sb = new StringBuilder();
            if (timeCommand.Type == CommandType.Impulse)
            {
                sb.Append(timeCommand.Duration.Minutes.ToString("D2"));
                sb.Append(":");
                sb.Append(timeCommand.Duration.Seconds.ToString("D2"));
            }
            else if (timeCommand.Type == CommandType.Cycle)
            {
                sb.Append(timeCommand.Duration.Minutes.ToString("D2"));
                sb.Append(":");
                sb.Append(timeCommand.Duration.Seconds.ToString("D2"));
                sb.Append("|");
                sb.Append(timeCommand.Pause.Minutes.ToString("D2"));
                sb.Append(":");
                sb.Append(timeCommand.Pause.Seconds.ToString("D2"));
                sb.Append("|");
                sb.Append(timeCommand.Duration.Days.ToString("D2"));
                sb.Append(":");
                sb.Append(timeCommand.Duration.Hours.ToString("D2"));
            }
            return sb.ToString();
        }

        public static string GetFormatedTimeString(ITimeCommand timeCommand)
        {
            var sb = new StringBuilder();
            if (timeCommand.TimeType == TimeType.TimeOfDay)
            {
                var hour = timeCommand.Time.Hours.ToString("D2");
                var min = timeCommand.Time.Minutes.ToString("D2");

                sb.Append(hour + ":" + min);
            }
            else
            {
                // Any time type other than TimeOfDay shows the offset through its own ToString.
                sb.Append(timeCommand.Offset.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null timer, or any exception while reading it, is caught. The result is then "error",
        /// a line break and the exception message instead of a throw.
        /// </summary>
        public static string TimerDetailText(this ITimer timer)
        {
            var sb = new StringBuilder();
            var newLine = "\r\n";

            try
            {
                if (timer == null)
                {
                    throw new NullReferenceException("timer must not be null");
                }

                if (timer.TimerSettings != null)
                {
                    var channels = timer.TimerProperties.ChannelCount;

                    var channelsColon = $"{Localisation.Translate("channelsColon")} {channels}";
                    sb.Append(channelsColon);
                }
                else
                {
                    var noSettings = Localisation.Translate("noTimerSettingsAvailable");
                    sb.Append(noSettings);
                }
            }
            catch (Exception ex)
            {
                sb.Append("error").Append(newLine);
                sb.Append(ex.Message);
            }

            return sb.ToString();
        }

        public static string LanGatewayDetailText(ILanGateway lanGateway)
        {
            var sb = new StringBuilder();
            var newLine = "\r\n";

            try
            {
                if (lanGateway == null)
                {
                    throw new NullReferenceException("timer must not be null");
                }

                var settings = lanGateway.LanGatewaySettings;
                if (settings != null)
                {
                    var connectedTimersCollection = settings.ConnectedTimers;
                    // A missing timer list shows the translated "unknown" in place of a count.
                    var timerCountString = connectedTimersCollection != null
                        ? connectedTimersCollection.Count.ToString()
                        : Localisation.Translate("unknown");
                    var connectedTimersColon = Localisation.Translate("connectedTimersColon") + " " + timerCountString;
                    sb.Append(connectedTimersColon);
                }
                else
                {
                    var noSettings = Localisation.Translate("noTimerSettingsAvailable");
                    sb.Append(noSettings);
                }
            }
            catch (Exception ex)
            {
                sb.Append("error").Append(newLine);
                sb.Append(ex.Message);
            }

            return sb.ToString();
        }

        public static string ConvertColorToRGB(Color c)
        {
            // Colour channels are doubles from 0 to 1, scaled and truncated: (1, 0.5, 0) gives
            // 255, 127, 0 and "#FF7F00". Alpha is dropped.
            var red = (int) (c.R * 255);
            var green = (int) (c.G * 255);
            var blue = (int) (c.B * 255);

            return $"#{red:X2}{green:X2}{blue:X2}";
        }


        public static string GetDayOfWeekToString(DayOfWeek day)
        {
            // Builds the key from the English enum name, so Monday reads "mondayShort", the same
            // key GetDayOfWeekShort uses.
            return Localisation.Translate($"{Enum.GetName(typeof(DayOfWeek), day).ToLower()}Short");
        }

        public static string GetFormatedWeekdayRange(List<DayOfWeek> days)
        {
            // Takes the first and last entries in list order without sorting; an empty list makes
            // First throw.
            return Helper.StringHelper.GetDayOfWeekToString(days.First()) + "-" + Helper.StringHelper.GetDayOfWeekToString(days.Last());
        }

        public static bool CheckTimerType(ITimer timer, TimerType type)
        {
            // Makes an ordinal, case-sensitive match of the type name against the enum member's
            // name.
            return timer.TimerProperties.TimerTypeName.Equals(type.ToString());
        }


        public static string ConvertTimeCommandTypeToString(CommandType timeCommandType)
        {
            switch (timeCommandType)
            {
                case CommandType.On:
                    return Localisation.Translate("on");
                case CommandType.Off:
                    return Localisation.Translate("off");
                case CommandType.Impulse:
                    return Localisation.Translate("impulse");
                case CommandType.Cycle:
                    return Localisation.Translate("cycle");
                case CommandType.RandomOn:
                    return Localisation.Translate("randomOn");
                case CommandType.RandomOff:
                    return Localisation.Translate("randomOff");
            }

            // Values outside the six handled command types give null.
            return null;
        }

        /// <summary>
        /// Builds five numbered steps, a blank line and a closing note. The B10 text shares steps
        /// 1, 3 and 4, swaps in the control-button steps and uses its own note. A missing note
        /// translation becomes empty.
        /// </summary>
        public static string GetBootloaderInstruction(bool isTimerTypeB10)
        {
            var newLine = "\r\n";
            var instruction = string.Empty;
            var pressReset = "1. " + Localisation.Translate("pressTheResetButton");
            var pressRightButton = "2. " + Localisation.Translate("pressTheRightMostButton");
            var hold2Sec = "3. " + Localisation.Translate("holdFor2Seconds");
            var releaseReset = "4. " + Localisation.Translate("releaseTheResetButton");
            var releaseRightButton = "5. " + Localisation.Translate("releaseTheRightMostButton");
            var statusLedFlash = Localisation.Translate("screenWillFlashToIndicateBootloaderMode") ?? "";
            var pressControl = "2. " + Localisation.Translate("pressTheControlButton");
            var releaseControl = "5. " + Localisation.Translate("releaseTheControlButton");
            var statusLedFlashB10 = Localisation.Translate("ledWillFlashBlueToIndicateBootloaderMode") ?? "";

            if (!isTimerTypeB10)
            {
                instruction = pressReset + newLine +
                              pressRightButton + newLine +
                              hold2Sec + newLine +
                              releaseReset + newLine +
                              releaseRightButton + newLine + newLine +
                              statusLedFlash;
            }
            else
            {
                instruction = pressReset + newLine +
                              pressControl + newLine +
                              hold2Sec + newLine +
                              releaseReset + newLine +
                              releaseControl + newLine + newLine +
                              statusLedFlashB10;
            }

            return instruction;
        }

        #endregion
    }
}
