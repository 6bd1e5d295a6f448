using System;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Core.Base.Astro
{
    /// <summary>
    /// Works out sunrise and sunset at a place with the NOAA solar equations (Meeus), as minutes of
    /// the local day of the place's time zone. Sunrise and sunset are the moments the upper limb of the
    /// sun touches the horizon, with the standard refraction (zenith 90.833°).
    /// </summary>
    public class AstroHelper : IAstroHelper
    {
        private const double ZENITH = 90.833;
        private const int MINUTES_PER_DAY = 1440;

        private readonly double _latitude;
        private readonly double _longitude;
        private readonly int _zoneOffsetMinutes;

        /// <summary>
        /// A missing point counts as 0°/0°, a missing zone as UTC.
        /// </summary>
        public AstroHelper(GeoPoint gps, ITimeZone zone)
        {
            _latitude = gps?.Latitude ?? 0;
            _longitude = gps?.Longitude ?? 0;
            if (zone != null)
            {
                _zoneOffsetMinutes = zone.UTCOffsetInQuarterHours != 0 ? zone.UTCOffsetInQuarterHours * 15 : zone.UTCOffset * 60;
            }
        }

        /// <summary>
        /// Sunrise in minutes of the day in standard time (no daylight saving).
        /// </summary>
        public int CalculateSunrise(DateTime date)
        {
            return CalculateSunrise(date, null);
        }

        /// <summary>
        /// Sunset in minutes of the day in standard time (no daylight saving).
        /// </summary>
        public int CalculateSunset(DateTime date)
        {
            return CalculateSunset(date, null);
        }

        /// <summary>
        /// Sunrise in minutes of the local day, one hour later while the daylight saving rule is in
        /// force on that day. Where the sun does not rise it is solar noon, where it does not set 0.
        /// </summary>
        public int CalculateSunrise(DateTime date, DaylightSavingTime daylightSavingTime)
        {
            return ToLocalMinute(date, EventUtcMinutes(date, true), daylightSavingTime);
        }

        /// <summary>
        /// Sunset in minutes of the local day, as CalculateSunrise. Where the sun does not set it is 1439.
        /// </summary>
        public int CalculateSunset(DateTime date, DaylightSavingTime daylightSavingTime)
        {
            return ToLocalMinute(date, EventUtcMinutes(date, false), daylightSavingTime);
        }

        /// <summary>
        /// True while the rule's summer time is in force on the date: in Europe from the last Sunday in
        /// March to the day before the last Sunday in October, in the USA from the second Sunday in
        /// March to the day before the first Sunday in November, and in the manual modes from the
        /// summer date to the day before the winter date (day and month only).
        /// </summary>
        public static bool IsDaylightSavingTime(DateTime date, DaylightSavingTime daylightSavingTime)
        {
            if (daylightSavingTime == null)
            {
                return false;
            }
            var year = date.Year;
            DateTime start;
            DateTime end;
            switch (daylightSavingTime.Mode)
            {
                case DaylightSavingTimeMode.AutoEurope:
                    start = LastSunday(year, 3);
                    end = LastSunday(year, 10);
                    break;
                case DaylightSavingTimeMode.AutoUSA:
                    start = FirstSunday(year, 3).AddDays(7);
                    end = FirstSunday(year, 11);
                    break;
                case DaylightSavingTimeMode.ManualStart:
                case DaylightSavingTimeMode.ManualStartEnd:
                    start = SameDayIn(year, daylightSavingTime.FixedDateSummer);
                    end = SameDayIn(year, daylightSavingTime.FixedDateWinter);
                    break;
                default:
                    return false;
            }
            return date.Date >= start && date.Date < end;
        }

        private int ToLocalMinute(DateTime date, double utcMinutes, DaylightSavingTime daylightSavingTime)
        {
            var local = utcMinutes + _zoneOffsetMinutes + (IsDaylightSavingTime(date, daylightSavingTime) ? 60 : 0);
            return (int)Math.Max(0, Math.Min(MINUTES_PER_DAY - 1, Math.Round(local)));
        }

        /// <summary>
        /// Minutes after 0:00 UTC of the date. The sun's position is taken at the event itself, found
        /// by three rounds from noon.
        /// </summary>
        private double EventUtcMinutes(DateTime date, bool sunrise)
        {
            var minutes = 720 - 4 * _longitude;
            for (var i = 0; i < 3; i++)
            {
                var t = (date.Date - new DateTime(2000, 1, 1, 12, 0, 0)).TotalDays / 36525 + minutes / (MINUTES_PER_DAY * 36525.0);
                SunPosition(t, out var declination, out var equationOfTime);
                var cosHourAngle = Math.Cos(Rad(ZENITH)) / (Math.Cos(Rad(_latitude)) * Math.Cos(declination)) -
                                   Math.Tan(Rad(_latitude)) * Math.Tan(declination);
                // Polar night gives a day of no length at noon, midnight sun a day of 24 hours.
                var hourAngle = cosHourAngle >= 1 ? 0 : cosHourAngle <= -1 ? 180 : Deg(Math.Acos(cosHourAngle));
                minutes = 720 - 4 * (_longitude + (sunrise ? hourAngle : -hourAngle)) - equationOfTime;
            }
            return minutes;
        }

        /// <summary>
        /// The sun's declination (radians) and the equation of time (minutes) at t Julian centuries
        /// after J2000.
        /// </summary>
        private static void SunPosition(double t, out double declination, out double equationOfTime)
        {
            var meanLongitude = Rad((280.46646 + t * (36000.76983 + t * 0.0003032)) % 360);
            var meanAnomaly = Rad(357.52911 + t * (35999.05029 - 0.0001537 * t));
            var eccentricity = 0.016708634 - t * (0.000042037 + 0.0000001267 * t);
            var center = Math.Sin(meanAnomaly) * (1.914602 - t * (0.004817 + 0.000014 * t)) +
                         Math.Sin(2 * meanAnomaly) * (0.019993 - 0.000101 * t) +
                         Math.Sin(3 * meanAnomaly) * 0.000289;
            var omega = Rad(125.04 - 1934.136 * t);
            var apparentLongitude = Rad(Deg(meanLongitude) + center - 0.00569 - 0.00478 * Math.Sin(omega));
            var meanObliquity = 23 + (26 + (21.448 - t * (46.815 + t * (0.00059 - t * 0.001813))) / 60) / 60;
            var obliquity = Rad(meanObliquity + 0.00256 * Math.Cos(omega));
            declination = Math.Asin(Math.Sin(obliquity) * Math.Sin(apparentLongitude));

            var y = Math.Pow(Math.Tan(obliquity / 2), 2);
            equationOfTime = 4 * Deg(y * Math.Sin(2 * meanLongitude) -
                                     2 * eccentricity * Math.Sin(meanAnomaly) +
                                     4 * eccentricity * y * Math.Sin(meanAnomaly) * Math.Cos(2 * meanLongitude) -
                                     0.5 * y * y * Math.Sin(4 * meanLongitude) -
                                     1.25 * eccentricity * eccentricity * Math.Sin(2 * meanAnomaly));
        }

        private static DateTime LastSunday(int year, int month)
        {
            var date = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            return date.AddDays(-(int)date.DayOfWeek);
        }

        private static DateTime FirstSunday(int year, int month)
        {
            var date = new DateTime(year, month, 1);
            return date.AddDays((7 - (int)date.DayOfWeek) % 7);
        }

        private static DateTime SameDayIn(int year, DateTime date)
        {
            return new DateTime(year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(year, date.Month)));
        }

        private static double Rad(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private static double Deg(double radians)
        {
            return radians * 180 / Math.PI;
        }
    }
}
