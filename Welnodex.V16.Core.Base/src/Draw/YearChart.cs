using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Helper;

namespace Welnodex.V16.Core.Base.Draw
{
    /// <summary>
    /// One channel over a year: a row a day from 1 January down, labelled at the first of each month
    /// when the rows are low. Parameters: Channel (index in the timer's channels), Year (a date in it).
    /// </summary>
    public class YearChart : ChartBase
    {
        public YearChart()
            : base(nameof(YearChart), ZoomMode.Both, ChartParameterType.Channel, ChartParameterType.Year)
        {
        }

        protected override List<ChartRow> CreateRows()
        {
            var first = new DateTime(GetParameter(ChartParameterType.Year, DateTime.Today).Year, 1, 1);
            var channel = GetParameter(ChartParameterType.Channel, 0);
            return Enumerable.Range(0, DateTime.IsLeapYear(first.Year) ? 366 : 365)
                .Select(i => first.AddDays(i))
                .Select(date => new ChartRow(date, channel, date.ToString("dd.MM.", CultureInfo.InvariantCulture), date.Day == 1))
                .ToList();
        }
    }
}
