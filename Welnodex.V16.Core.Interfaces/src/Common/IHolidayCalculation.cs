/*
 * Computes holiday dates for a given year, including Easter, and exposes the result as a date
 * string and a DateRange.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface IHolidayCalculation
    {
        string Date { get; }
        int FixedFlag { get; set; }
        DateRange GetDateRange();
        void CalculateEasterDate(int Year);
        void CalculateDate(int NewYear);
        int GetDaysInMonth(int Index, int NewYear);
    }
}
