using System;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// One holiday and its date in a year. A holiday follows one of three rules: a fixed day of a month
    /// (FixedFlag 1, the same date every year), a number of days from Easter Sunday, or the last given
    /// weekday on or before a day of a month (such as the Buß- und Bettag).
    /// </summary>
    public class HolidayCalculation : IHolidayCalculation
    {
        private readonly bool _isEasterBased;
        private readonly DayOfWeek? _weekday;
        private readonly int _ruleMonth;
        private readonly int _ruleDay;

        /// <summary>
        /// A date without a rule: set Year, Month, Day and FixedFlag.
        /// </summary>
        public HolidayCalculation()
        {
        }

        /// <summary>
        /// A holiday as the holiday file gives it: month 0 makes the day a number of days from Easter
        /// Sunday, a weekday makes it the last such weekday on or before month and day, and otherwise it
        /// is that fixed date every year.
        /// </summary>
        public HolidayCalculation(string name, int month, int day, DayOfWeek? weekday = null)
        {
            Name = name;
            _isEasterBased = month == 0;
            _weekday = weekday;
            _ruleMonth = month;
            _ruleDay = day;
            FixedFlag = _isEasterBased || weekday.HasValue ? 0 : 1;
            Month = month;
            Day = day;
        }

        public string Name { get; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        /// <summary>
        /// 1 when the holiday falls on the same date every year, so its year is a wildcard.
        /// </summary>
        public int FixedFlag { get; set; }

        /// <summary>
        /// The date as dd.MM.yyyy, with **** as the year of a fixed holiday.
        /// </summary>
        public string Date => $"{Day:d2}.{Month:d2}." + (FixedFlag == 1 ? "****" : $"{Year:d4}");

        /// <summary>
        /// The single day of the holiday, named after it, every year when it is fixed.
        /// </summary>
        public DateRange GetDateRange()
        {
            var date = new DateTime(Year, Month, Day);
            return new DateRange
            {
                StartDate = date,
                EndDate = date,
                StartYearIsWildcard = FixedFlag == 1,
                EndYearIsWildcard = FixedFlag == 1,
                Name = Name
            };
        }

        /// <summary>
        /// Sets the date to Easter Sunday of the year (Gregorian calendar, anonymous algorithm).
        /// </summary>
        public void CalculateEasterDate(int year)
        {
            var a = year % 19;
            var b = year / 100;
            var c = year % 100;
            var d = b / 4;
            var e = b % 4;
            var f = (b + 8) / 25;
            var g = (b - f + 1) / 3;
            var h = (19 * a + b - d - g + 15) % 30;
            var i = c / 4;
            var k = c % 4;
            var l = (32 + 2 * e + 2 * i - h - k) % 7;
            var m = (a + 11 * h + 22 * l) / 451;
            Year = year;
            Month = (h + l - 7 * m + 114) / 31;
            Day = (h + l - 7 * m + 114) % 31 + 1;
        }

        /// <summary>
        /// Sets the date to the holiday's date in the year by its rule.
        /// </summary>
        public void CalculateDate(int newYear)
        {
            DateTime date;
            if (_isEasterBased)
            {
                CalculateEasterDate(newYear);
                date = new DateTime(Year, Month, Day).AddDays(_ruleDay);
            }
            else if (_weekday.HasValue)
            {
                date = new DateTime(newYear, _ruleMonth, _ruleDay);
                date = date.AddDays(-(((int)date.DayOfWeek - (int)_weekday.Value + 7) % 7));
            }
            else
            {
                date = new DateTime(newYear, Month, Day);
            }
            Year = date.Year;
            Month = date.Month;
            Day = date.Day;
        }

        /// <summary>
        /// The number of days of the month (1 to 12) in the year.
        /// </summary>
        public int GetDaysInMonth(int month, int year)
        {
            return DateTime.DaysInMonth(year, month);
        }
    }
}
