using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Helper;

namespace Welnodex.V16.Core.Base.Draw
{
    /// <summary>
    /// One channel over a week: a row a day for seven days. Parameters: Channel (index in the timer's
    /// channels), Week (the first day).
    /// </summary>
    public class WeekdayChart : ChartBase
    {
        public WeekdayChart()
            : base(nameof(WeekdayChart), ZoomMode.Both, ChartParameterType.Channel, ChartParameterType.Week)
        {
        }

        protected override List<ChartRow> CreateRows()
        {
            var first = GetParameter(ChartParameterType.Week, DateTime.Today);
            var channel = GetParameter(ChartParameterType.Channel, 0);
            return Enumerable.Range(0, 7)
                .Select(i => first.AddDays(i))
                .Select(date => new ChartRow(date, channel, date.ToString("ddd dd.MM.", CultureInfo.CurrentCulture), true))
                .ToList();
        }
    }
}
