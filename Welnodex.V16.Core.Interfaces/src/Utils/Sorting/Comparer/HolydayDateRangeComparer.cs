using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Interfaces.Utils.Sorting.Comparer
{
    /// <summary>
    /// Orders holidays by the date range they give.
    /// </summary>
    public class HolydayDateRangeComparer : IComparer<IHolidayCalculation>
    {
        public int Compare(IHolidayCalculation x, IHolidayCalculation y)
        {
            return x.GetDateRange().CompareTo(y.GetDateRange());
        }
    }
}
