using System;
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Helper;

namespace Welnodex.V16.Core.Base.Draw
{
    /// <summary>
    /// All channels of the timer on one day: a row a channel, labelled with its name; it zooms the time
    /// of day only. Parameter: Day (the day).
    /// </summary>
    public class ChannelChart : ChartBase
    {
        public ChannelChart()
            : base(nameof(ChannelChart), ZoomMode.xAxis, ChartParameterType.Day)
        {
        }

        protected override List<ChartRow> CreateRows()
        {
            var day = GetParameter(ChartParameterType.Day, DateTime.Today);
            return (TimerSettings?.Channels ?? Enumerable.Empty<IChannel>()).Select((channel, index) => new ChartRow(day, index, channel.Name, true)).ToList();
        }
    }
}
