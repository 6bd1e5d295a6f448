/*
 * Wraps a DateRange for grid display. On every read it formats the start and end dates with
 * ConvertDateToString, passing each end's year and month wildcard flags.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Helper;

namespace Welnodex.V16.Mobile.GridModels
{
    public class ODateRange
    {
        private readonly DateRange _dateRange;

        public ODateRange(DateRange dateRange)
        {
            _dateRange = dateRange;
        }

        #region properties

        public string StartDate => _dateRange.StartDate.Date
            .ConvertDateToString(_dateRange.StartYearIsWildcard, _dateRange.StartMonthIsWildcard);

        public string EndDate => _dateRange.EndDate.Date
            .ConvertDateToString(_dateRange.EndYearIsWildcard, _dateRange.EndMonthIsWildcard);

        #endregion
    }
}
