/*
 * Gives ascending order of ints by delegating to int.CompareTo.
 */
using System.Collections.Generic;

namespace Welnodex.V16.Core.Interfaces.Utils.Sorting.Comparer
{
    /// <summary>
    /// Orders whole numbers ascending.
    /// </summary>
    public class IntegerComparer : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            // CompareTo avoids the overflow that computing x - y could hit.
            return x.CompareTo(y);
        }
    }
}
