using System;
using System.Collections.Generic;
using System.Linq;
using NGraphics;
using Welnodex.V16.Core.Base.Astro;
using Welnodex.V16.Core.Base.Draw.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Helper;

namespace Welnodex.V16.Core.Base.Draw
{
    /// <summary>
    /// The drawing that the charts share: one row a day or a channel from top to bottom, the time of
    /// day from left to right, the on-periods and random phases of the channel in each row, a mark at
    /// sunrise and sunset of the row's day, time labels below and row labels on the left. Colours come
    /// from the application settings. The zoom parameters narrow the time of day and, where the chart
    /// zooms both axes, the days.
    /// </summary>
    public abstract class ChartBase : IChart
    {
        private const string DEFAULT_COLOR_ON = "#FF2E7D32";
        private const string DEFAULT_COLOR_OFF = "#FFE0E0E0";
        private const string DEFAULT_COLOR_RANDOM = "#FFFFA000";
        private const string DEFAULT_COLOR_BACKGROUND = "#FFFFFFFF";
        private const string DEFAULT_COLOR_ASTRO = "#FF1565C0";
        private const string TEXT_COLOR = "#FF000000";
        private const double FONT_SIZE = 10;
        private const double MINUTES_PER_DAY = 1440;
        private const int MAX_TICKS = 8;
        private static readonly int[] TICK_STEPS = { 1, 5, 10, 30, 60, 120, 180, 360 };

        private Rect _plot;
        private List<ChartRow> _drawnRows = new List<ChartRow>();

        protected ChartBase(string chartName, ZoomMode zoom, params ChartParameterType[] requiredParameter)
        {
            ChartName = chartName;
            Zoom = zoom;
            RequiredParameter = requiredParameter.ToList();
            ChartMargin = new Margin { Left = 70, Top = 10, Right = 10, Bottom = 20 };
            Parameter = new ChartParameter();
        }

        public string ChartName { get; }

        public List<ChartParameterType> RequiredParameter { get; set; }

        public ZoomMode Zoom { get; }

        public Margin ChartMargin { get; }

        public ITimerProgram TimerProgram { get; set; }

        public ITimerSettings TimerSettings { get; set; }

        public ChartParameter Parameter { get; set; }

        /// <summary>
        /// Draws the chart into the rectangle.
        /// </summary>
        public void Draw(ICanvas canvas, Rect rect)
        {
            var settings = ApplicationContext.Instance.Settings;
            var rows = VisibleRows();
            GetTimeWindow(out var start, out var end);
            _plot = PlotArea(rect);
            _drawnRows = rows;

            canvas.FillRectangle(rect, settings?.ChartColorBackground ?? DEFAULT_COLOR_BACKGROUND);
            canvas.FillRectangle(_plot, settings?.ChartColorOff ?? DEFAULT_COLOR_OFF);
            if (rows.Count > 0)
            {
                var rowHeight = _plot.Height / rows.Count;
                var firstDate = rows.Min(r => r.Date);
                var lastDate = rows.Max(r => r.Date);
                var maps = rows.Select(r => r.ChannelIndex).Distinct().ToDictionary(c => c, c =>
                    SwitchingMapCreator.CalculateMap(TimerSettings.Channels[c].ChannelIdWithOffset, TimerProgram,
                        TimerSettings, firstDate, lastDate, false));
                var astro = new AstroHelper(TimerSettings.Gps, TimerSettings.TimeZone);
                for (var i = 0; i < rows.Count; i++)
                {
                    var row = rows[i];
                    var y = _plot.Y + i * rowHeight;
                    DrawRuns(canvas, maps[row.ChannelIndex], (row.Date - firstDate).Days, y, rowHeight, start, end,
                        settings?.ChartColorOn ?? DEFAULT_COLOR_ON, settings?.ChartColorRandom ?? DEFAULT_COLOR_RANDOM);
                    var astroColor = settings?.ChartColorAstro ?? DEFAULT_COLOR_ASTRO;
                    foreach (var sun in new[] { astro.CalculateSunrise(row.Date, TimerSettings.DaylightSavingTime), astro.CalculateSunset(row.Date, TimerSettings.DaylightSavingTime) })
                    {
                        if (sun >= start && sun <= end)
                        {
                            canvas.DrawLine(new Point(X(sun, start, end), y), new Point(X(sun, start, end), y + rowHeight), astroColor, 1);
                        }
                    }
                    if (row.Label != null && (rowHeight >= FONT_SIZE || row.IsMajor))
                    {
                        canvas.DrawText(row.Label, new Point(rect.X + 2, y + Math.Min(rowHeight, FONT_SIZE)), TEXT_COLOR, FONT_SIZE);
                    }
                }
            }

            var step = TICK_STEPS.FirstOrDefault(s => (end - start) / s <= MAX_TICKS);
            step = step == 0 ? TICK_STEPS.Last() : step;
            for (var tick = Math.Ceiling(start / step) * step; tick <= end; tick += step)
            {
                var x = X(tick, start, end);
                var bottom = _plot.Y + _plot.Height;
                canvas.DrawLine(new Point(x, bottom), new Point(x, bottom + 3), TEXT_COLOR, 1);
                canvas.DrawText($"{(int)tick / 60 % 24:d2}:{(int)tick % 60:d2}",
                    new Point(Math.Min(x - 12, rect.X + rect.Width - 28), bottom + 3 + FONT_SIZE), TEXT_COLOR, FONT_SIZE);
            }
        }

        /// <summary>
        /// The day and time at the point of a control of the size; year 1 outside the plot.
        /// </summary>
        public DateTime GetDateTime(double x, double y, Point sizoOfControl)
        {
            var plot = PlotArea(new Rect(0, 0, sizoOfControl.X, sizoOfControl.Y));
            var rows = VisibleRows();
            var row = RowAt(plot, rows, x, y);
            if (row == null)
            {
                return default(DateTime);
            }
            GetTimeWindow(out var start, out var end);
            var minutes = start + (x - plot.X) / plot.Width * (end - start);
            return row.Date.AddSeconds(Math.Min(MINUTES_PER_DAY * 60 - 1, Math.Round(minutes * 60)));
        }

        /// <summary>
        /// The index in the timer's channels of the row at the point of the last drawing; -1 outside.
        /// </summary>
        public int GetChannel(double x, double y)
        {
            return RowAt(_plot, _drawnRows, x, y)?.ChannelIndex ?? -1;
        }

        /// <summary>
        /// The rows of the chart from top to bottom, before zooming.
        /// </summary>
        protected abstract List<ChartRow> CreateRows();

        /// <summary>
        /// The parameter's value, or the fallback when it is missing.
        /// </summary>
        protected T GetParameter<T>(ChartParameterType type, T fallback)
        {
            return Parameter?.Data != null && Parameter.Data.TryGetValue(type, out var value) && value is T typed ? typed : fallback;
        }

        private List<ChartRow> VisibleRows()
        {
            var channelCount = TimerSettings?.Channels?.Count ?? 0;
            var rows = CreateRows().Where(r => r.ChannelIndex >= 0 && r.ChannelIndex < channelCount);
            if (Zoom == ZoomMode.Both && IsZoomed())
            {
                var zoomStart = GetParameter(ChartParameterType.ZoomStart, DateTime.MinValue).Date;
                var zoomEnd = GetParameter(ChartParameterType.ZoomEnd, DateTime.MaxValue).Date;
                rows = rows.Where(r => r.Date >= zoomStart && r.Date <= zoomEnd);
            }
            return rows.ToList();
        }

        private void GetTimeWindow(out double start, out double end)
        {
            start = 0;
            end = MINUTES_PER_DAY;
            if (IsZoomed())
            {
                var zoomStart = GetParameter(ChartParameterType.ZoomStart, DateTime.MinValue).TimeOfDay.TotalMinutes;
                var zoomEnd = GetParameter(ChartParameterType.ZoomEnd, DateTime.MinValue).TimeOfDay.TotalMinutes;
                if (zoomEnd > zoomStart)
                {
                    start = zoomStart;
                    end = zoomEnd;
                }
            }
        }

        private bool IsZoomed()
        {
            return Parameter?.Data != null && Parameter.Data.ContainsKey(ChartParameterType.ZoomStart) &&
                   Parameter.Data.ContainsKey(ChartParameterType.ZoomEnd);
        }

        private Rect PlotArea(Rect rect)
        {
            return new Rect(rect.X + ChartMargin.Left, rect.Y + ChartMargin.Top,
                Math.Max(1, rect.Width - ChartMargin.Left - ChartMargin.Right),
                Math.Max(1, rect.Height - ChartMargin.Top - ChartMargin.Bottom));
        }

        private static ChartRow RowAt(Rect plot, List<ChartRow> rows, double x, double y)
        {
            if (rows.Count == 0 || x < plot.X || x > plot.X + plot.Width || y < plot.Y || y > plot.Y + plot.Height)
            {
                return null;
            }
            return rows[Math.Min(rows.Count - 1, (int)((y - plot.Y) / (plot.Height / rows.Count)))];
        }

        private double X(double minute, double start, double end)
        {
            return _plot.X + (minute - start) / (end - start) * _plot.Width;
        }

        /// <summary>
        /// One rectangle for each run of on or random minutes of the day within the time window.
        /// </summary>
        private void DrawRuns(ICanvas canvas, int[,] map, int day, double y, double rowHeight, double start, double end,
            string colorOn, string colorRandom)
        {
            var first = (int)Math.Floor(start);
            var last = (int)Math.Min(MINUTES_PER_DAY, Math.Ceiling(end));
            var runStart = first;
            for (var minute = first; minute <= last; minute++)
            {
                if (minute < last && map[minute, day] == map[runStart, day])
                {
                    continue;
                }
                var state = map[runStart, day];
                if (state != SwitchingMapCreator.STATE_OFF)
                {
                    var left = X(Math.Max(runStart, start), start, end);
                    var right = X(Math.Min(minute, end), start, end);
                    canvas.FillRectangle(new Rect(left, y, right - left, rowHeight),
                        state == SwitchingMapCreator.STATE_RANDOM ? colorRandom : colorOn);
                }
                runStart = minute;
            }
        }

        /// <summary>
        /// A row of a chart: the channel (index in the timer's channels) on a day, and its label. Only
        /// major rows are labelled when the rows are lower than the text.
        /// </summary>
        protected class ChartRow
        {
            public ChartRow(DateTime date, int channelIndex, string label, bool isMajor)
            {
                Date = date.Date;
                ChannelIndex = channelIndex;
                Label = label;
                IsMajor = isMajor;
            }

            public DateTime Date { get; }

            public int ChannelIndex { get; }

            public string Label { get; }

            public bool IsMajor { get; }
        }
    }
}
