using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Interfaces.Helper
{
    /// <summary>
    /// Parameters that select and zoom chart data.
    /// </summary>
    public enum ChartParameterType
    {
        Channel,
        Year,
        Week,
        Day,
        DateRange,
        ZoomStart,
        ZoomEnd,

        // Other names of the parameters above, as the callers write them.
        ChannelParameter = Channel,
        ChannelIndex = Channel,
        YearParameter = Year,
        WeekDayParameter = Week,
        StartDay = Day
    }

    /// <summary>
    /// Axes along which a chart may zoom.
    /// </summary>
    public enum ZoomMode
    {
        None,
        xAxis,
        yAxis,
        Both
    }
}
