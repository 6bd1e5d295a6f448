using System;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// A span of days of a switching program. A month or year wildcard makes that part of the date
    /// match every month or year. Ranges are ordered by their start, then by their end.
    /// </summary>
    public class DateRange : IComparable<DateRange>
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool StartMonthIsWildcard { get; set; }

        public bool EndMonthIsWildcard { get; set; }

        public bool StartYearIsWildcard { get; set; }

        public bool EndYearIsWildcard { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// True when the range starts and ends on the same day.
        /// </summary>
        public bool IsSingleDate => StartDate.Date == EndDate.Date;

        /// <summary>
        /// The start must not lie after the end. Parts under a wildcard are left out of the comparison.
        /// </summary>
        public bool CheckDateRange()
        {
            return Key(StartDate, StartMonthIsWildcard, StartYearIsWildcard) <=
                   Key(EndDate, EndMonthIsWildcard, EndYearIsWildcard);
        }

        public DateRange Clone()
        {
            return (DateRange)MemberwiseClone();
        }

        public int CompareTo(DateRange other)
        {
            if (other == null)
                return 1;
            var result = StartDate.CompareTo(other.StartDate);
            return result != 0 ? result : EndDate.CompareTo(other.EndDate);
        }

        private static int Key(DateTime date, bool monthIsWildcard, bool yearIsWildcard)
        {
            return (yearIsWildcard ? 0 : date.Year * 10000) + (monthIsWildcard ? 0 : date.Month * 100) + date.Day;
        }
    }
}
