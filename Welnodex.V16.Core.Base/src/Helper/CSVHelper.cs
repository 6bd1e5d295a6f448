using System;
using System.Globalization;
using System.IO;
using System.Text;
using Welnodex.V16.Core.Base.Astro;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base.Helper
{
    /// <summary>
    /// Writes CSV files (separator ';') for the user to share.
    /// </summary>
    public static class CSVHelper
    {
        public const string SEPARATOR = ";";

        /// <summary>
        /// Writes the sunrise and sunset of every day of the year at the timer's place: a header of the
        /// column names, then one line a day of date (yyyy-MM-dd), sunrise and sunset (HH:mm, local time
        /// with daylight saving). False when the file cannot be written.
        /// </summary>
        public static bool SaveAstro(string path, int year, string[] columnNames, ITimerSettings timerSettings)
        {
            return SaveAstro(path, year, columnNames, timerSettings.Gps, timerSettings.TimeZone, timerSettings.DaylightSavingTime);
        }

        /// <summary>
        /// As SaveAstro for a timer, at the LAN gateway's place.
        /// </summary>
        public static bool SaveAstro(string path, int year, string[] columnNames, ILanGatewaySettings lanGatewaySettings)
        {
            return SaveAstro(path, year, columnNames, lanGatewaySettings.Gps, lanGatewaySettings.TimeZone, lanGatewaySettings.DaylightSavingTime);
        }

        private static bool SaveAstro(string path, int year, string[] columnNames, GeoPoint gps, ITimeZone timeZone,
            DaylightSavingTime daylightSavingTime)
        {
            try
            {
                var astro = new AstroHelper(gps, timeZone);
                var csv = new StringBuilder();
                csv.Append(string.Join(SEPARATOR, columnNames)).Append('\n');
                for (var date = new DateTime(year, 1, 1); date.Year == year; date = date.AddDays(1))
                {
                    csv.Append(date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append(SEPARATOR)
                        .Append(ToClock(astro.CalculateSunrise(date, daylightSavingTime))).Append(SEPARATOR)
                        .Append(ToClock(astro.CalculateSunset(date, daylightSavingTime))).Append('\n');
                }
                File.WriteAllText(path, csv.ToString());
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, $"{nameof(CSVHelper)}->{nameof(SaveAstro)}: {ex}");
                return false;
            }
        }

        private static string ToClock(int minuteOfDay)
        {
            return $"{minuteOfDay / 60:d2}:{minuteOfDay % 60:d2}";
        }
    }
}
