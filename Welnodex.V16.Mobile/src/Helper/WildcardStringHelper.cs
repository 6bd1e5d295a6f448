/*
 * Writes dates in the current culture's day, month and year order and puts asterisks in place of a
 * wildcarded month or year. Each part's slot is its rank among the first positions of d, M and y
 * in ShortDatePattern. DateRangeToString fills three slots and joins them with the culture's
 * separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Xamarin.Forms;
using DateTime = System.DateTime;

namespace Welnodex.V16.Mobile.Helper
{
    public static class WildcardStringHelper
    {
        #region public methods
        
        /// <summary>
        /// With pattern "dd.MM.yyyy" and a wildcarded year, 24 December gives "24.12.****", and a
        /// holiday name gives "Name (24.12.****)". Day and month are not zero-padded.
        /// </summary>
        public static string DateRangeToString(DateTime date, bool isMonthWildcard, bool isYearWildcard, string holidayName="")
        {
            var sep = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
            var composition = new string[3];
            composition[DayPosition()] = date.Day.ToString();
            composition[MonthPosition()] = isMonthWildcard ? "**" : date.Month.ToString();
            composition[YearPosition()] = isYearWildcard ? "****" : date.Year.ToString();

            var output = string.Join(sep, composition);
            if (!string.IsNullOrEmpty(holidayName))
            {
                output = $"{holidayName} ({output})";
            }

            return output;
        }

        public static int DayPosition()
        {
            return DateOrder('d');
        }

        public static int MonthPosition()
        {
            return DateOrder('M');
        }

        public static int YearPosition()
        {
            return DateOrder('y');
        }
        #endregion

        #region private methods

        /// <summary>
        /// Sorts the three first positions and returns a rank from 0 to 2. For "M/d/yyyy", M at 0,
        /// d at 2 and y at 4 give month 0, day 1 and year 2. A letter missing from the pattern
        /// yields -1 and sorts first.
        /// </summary>
        private static int DateOrder(char timeChar)
        {
            var dayIndex = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.IndexOf('d');
            var monthIndex = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.IndexOf('M');
            var yearIndex = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.IndexOf('y');

            var sortedIndices = new List<int> { dayIndex, monthIndex, yearIndex };
            sortedIndices.Sort();
            switch (timeChar)
            {
                case 'd':
                    return sortedIndices.IndexOf(dayIndex);
                case 'M':
                    return sortedIndices.IndexOf(monthIndex);
                case 'y':
                    return sortedIndices.IndexOf(yearIndex);
                default:
                    return -1;
            }
        }

        #endregion

    }
}
