/*
 * Drives a chart page for the selected timer: the user picks a chart type (year, week or channel),
 * a channel and a date or year, and the draw command builds the matching chart object and gives it
 * the timer program, the settings and a parameter set. Touch gestures then set, narrow, widen or
 * move a zoom window through SetZoom, ZoomIn, ZoomOut and SetPan. These convert screen points to
 * dates through the chart object, keep the window inside the range set by SetMinMaxDate, and
 * rebuild the parameters. The chart object must exist before any gesture or resize of the chart
 * image, so the draw command has to run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Welnodex.V16.Core.Base.Draw;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Helper;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Xamarin.Forms;
using NGraphics;
using Unity;
using Xamarin.Essentials;
using Point = Xamarin.Forms.Point;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class ChartPageViewModel : BaseViewModel
    {
        /// <summary>
        /// These translation keys both fill GraphTypes and identify the selected type, so the list
        /// order is year, week, channel.
        /// </summary>
        private const string CHART_TYPE_YEAR = "year";
        private const string CHART_TYPE_WEEKDAY = "week";
        private const string CHART_TYPE_CHANNEL = "channel";

        /// <summary>
        /// The chart object chosen by HandleGraphCommand, which is null until the draw command
        /// first runs; the gesture handlers and the chart image call into it, so it must be set
        /// first.
        /// </summary>
        private IChart _chartCreator;
        private ICommand _drawGraphCommand;

        private bool _isDrawing;
        /// <summary>
        /// Bounds of the current chart range, set by SetMinMaxDate; pan and zoom compare against
        /// their day of year and their time of day separately.
        /// </summary>
        private DateTime _maxDate;
        private DateTime _minDate;
        private string _optionsText;
        private int _selectedChannel;
        private DateTime _selectedDate;
        private int _selectedGraphType;
        /// <summary>
        /// The visible window; a year of 1 (the default DateTime) means no window has been set yet,
        /// which ZoomIn checks.
        /// </summary>
        private DateTime _zoomEnd;
        private DateTime _zoomStart;

        public ChartPageViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters)
            : base(container, dataService, parameters)
        {
            // Holds one name per channel of the selected timer, in settings order; SelectedChannel
            // is a position in this array.
            ChannelNames = DataService.SelectedTimer.TimerSettings.Channels.Select(ch => ch.Name).ToArray();
            SelectedChannel = 0;
            Date = DateTime.Today;
            OptionsText = Localisation.Translate("options");
        }

        #region Properties

        public string[] ChannelNames { get; }

        public int SelectedChannel
        {
            get => _selectedChannel;
            set
            {
                // The setter raises no change notification; UpdateSelectedChannelIndex raises it
                // separately.
                if (SelectedChannel != value)
                {
                    _selectedChannel = value;
                }
            }
        }

        /// <summary>
        /// A new list is built and translated on each read, with index 0 year, 1 week and 2
        /// channel; _selectedGraphType must stay within 0 to 2.
        /// </summary>
        public List<string> GraphTypes => new List<string>
        {
            Localisation.Translate(CHART_TYPE_YEAR),
            Localisation.Translate(CHART_TYPE_WEEKDAY),
            Localisation.Translate(CHART_TYPE_CHANNEL)
        };

        public DateTime Date
        {
            get => _selectedDate;
            set
            {
                if (Date != value)
                {
                    _selectedDate = value;
                    OnPropertyChanged(nameof(Date));
                }
            }
        }

        public string OptionsText
        {
            get => _optionsText;
            set
            {
                if (OptionsText != value)
                {
                    _optionsText = value;
                    OnPropertyChanged(nameof(OptionsText));
                }
            }
        }

        public int SelectedGraphType
        {
            get => _selectedGraphType;
            set
            {
                if (SelectedGraphType != value)
                {
                    _selectedGraphType = value;
                    // Changing the type refreshes the type flags and the picker visibility.
                    UpdateForm();
                }
            }
        }

        /// <summary>
        /// True when the label at the selected index equals the translated year label, so index 0
        /// gives true.
        /// </summary>
        public bool IsTypeYear => GraphTypes[_selectedGraphType] == Localisation.Translate(CHART_TYPE_YEAR);

        public bool IsTypeWeekday => GraphTypes[_selectedGraphType] == Localisation.Translate(CHART_TYPE_WEEKDAY);

        public bool IsTypeChannel => GraphTypes[_selectedGraphType] == Localisation.Translate(CHART_TYPE_CHANNEL);

        public ICommand DrawGraphCommand
        {
            // The command is created on first read and then reused.
            get => _drawGraphCommand ?? (_drawGraphCommand = new Command(HandleGraphCommand));
            set => _drawGraphCommand = value;
        }

        public bool ShowYearPicker => IsTypeYear;
        public bool ShowDatePicker => IsTypeChannel || IsTypeWeekday;
        public bool ShowChannelPicker => IsTypeYear || IsTypeWeekday;
        public int SelectedYear { get; set; }

        public bool ShowSeconds { get; set; }

        public bool IsZoomed { get; set; }

        /// <summary>
        /// Returns zero margins until a chart object exists.
        /// </summary>
        public Margin ChartMargin => _chartCreator == null ? new Margin() : _chartCreator.ChartMargin;

        /// <summary>
        /// Passed to the chart's GetDateTime so that screen points map onto the plot; it is set
        /// from outside this class.
        /// </summary>
        public NGraphics.Point ControlSize { get; set; }

        /// <summary>
        /// The chart as a picture: each time the picture gets a size, the chart is drawn at that size
        /// and written to an SVG file, which the picture then shows.
        /// </summary>
        public View ChartImageSource
        {
            get
            {
                var image = new Image();
                // The chart is redrawn on every size change and needs _chartCreator already set by
                // the draw command.
                image.SizeChanged += (sender, e) =>
                {
                    var canvas = new SvgCanvas(image.Width, image.Height);
                    _chartCreator.Draw(canvas, new NGraphics.Rect(0, 0, image.Width, image.Height));
                    // Each redraw overwrites the same cache file, so only the latest chart is kept
                    // on disk.
                    var path = Path.Combine(FileSystem.CacheDirectory, "chart.svg");
                    File.WriteAllText(path, canvas.ToSvg());
                    image.Source = ImageSource.FromFile(path);
                };
                return image;
            }
        }

        public bool IsDrawing
        {
            get => _isDrawing;
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _isDrawing = value;
                OnPropertyChanged(nameof(IsDrawing));
            }
        }

        #endregion

        #region ChartType Helper

        /// <summary>
        /// All of these flags derive from _selectedGraphType, so they are raised together.
        /// </summary>
        private void UpdateForm()
        {
            OnPropertyChanged(nameof(SelectedGraphType));
            OnPropertyChanged(nameof(IsTypeYear));
            OnPropertyChanged(nameof(IsTypeWeekday));
            OnPropertyChanged(nameof(IsTypeChannel));
            OnPropertyChanged(nameof(ShowDatePicker));
            OnPropertyChanged(nameof(ShowYearPicker));
            OnPropertyChanged(nameof(ShowChannelPicker));
        }

        public void UpdateSelectedChannelIndex()
        {
            // The SelectedChannel setter does not notify, so this is how the page learns that the
            // channel changed.
            OnPropertyChanged(nameof(SelectedChannel));
        }

        #endregion

        private void HandleGraphCommand()
        {
            // Picks the chart object for the selected type, writes a summary into OptionsText,
            // clears the zoom and hands the chart its inputs through UpdateParameter.
            ChartParameter chartParameter = new ChartParameter();
            if (IsTypeYear)
            {
                _chartCreator = new YearChart();
                // SelectedYear is an index into Const.ListOfYears, not the year itself.
                var year = Convert.ToInt16(Const.ListOfYears[SelectedYear]);

                // The channel is shown one-based, so index 0 appears as channel 1.
                OptionsText =
                    $"{Localisation.Translate(CHART_TYPE_YEAR)}: {Localisation.Translate("date")} {year} | " +
                    $"{Localisation.Translate(CHART_TYPE_CHANNEL)} {SelectedChannel + 1}";
            }
            else if (IsTypeWeekday)
            {
                _chartCreator = new WeekdayChart();

                // Steps back one day at a time to the configured first weekday: a Wednesday (3)
                // with FirstDayOfWeek 1 steps back twice to Monday. The loop ends only if
                // FirstDayOfWeek is within 0 (Sunday) to 6.
                while ((int)Date.DayOfWeek != DataService.SelectedTimer.TimerSettings.FirstDayOfWeek)
                {
                    Date = Date.AddDays(-1);
                }

                chartParameter.Add(ChartParameterType.WeekDayParameter, Date);
                OptionsText =
                    $"{Localisation.Translate(CHART_TYPE_WEEKDAY)}: {Localisation.Translate("date")} {Date} | " +
                    $"{Localisation.Translate(CHART_TYPE_CHANNEL)} {SelectedChannel + 1}";
            }
            else
            {
                _chartCreator = new ChannelChart();
                OptionsText =
                    $"{Localisation.Translate(CHART_TYPE_CHANNEL)}: {Localisation.Translate("date")} {Date}";
            }

            // A new chart type or selection always starts unzoomed, so any zoom window from the
            // previous chart is cleared.
            IsZoomed = false;
            _zoomStart = default(DateTime);
            _zoomEnd = default(DateTime);
            // Runs after the reset, so the new parameters carry no zoom values.
            UpdateParameter();
        }

        private void UpdateParameter()
        {
            // Building the parameters also refreshes _minDate, _maxDate and ShowSeconds; the chart
            // then gets the selected timer's program, the settings and the new parameter set.
            ChartParameter chartParameter = PrepareChartParameter(_chartCreator.RequiredParameter);

            _chartCreator.TimerProgram = DataService.SelectedTimer.TimerProgram;
            _chartCreator.TimerSettings = DataService.SelectedTimer.TimerSettings;
            _chartCreator.Parameter = chartParameter;
        }

        private ChartParameter PrepareChartParameter(List<ChartParameterType> requiredParameter)
        {
            // Adds only the kinds the chart lists as required, plus the zoom window when zoomed;
            // each date-based kind also recomputes the range bounds.
            var chartParameter = new ChartParameter();

            if (requiredParameter.Contains(ChartParameterType.ChannelParameter))
            {
                chartParameter.Add(ChartParameterType.ChannelParameter, SelectedChannel);
            }

            if (requiredParameter.Contains(ChartParameterType.YearParameter))
            {
                var year = Convert.ToInt16(Const.ListOfYears[SelectedYear]);

                // The year parameter is 1 January of the chosen year.
                chartParameter.Add(ChartParameterType.YearParameter, new DateTime(year, 1, 1));
                SetMinMaxDate();
            }

            if (requiredParameter.Contains(ChartParameterType.WeekDayParameter))
            {
                // Repeats the back-stepping, so the week starts on the configured first day even
                // if Date changed after the draw command.
                while ((int)Date.DayOfWeek != DataService.SelectedTimer.TimerSettings.FirstDayOfWeek)
                {
                    Date = Date.AddDays(-1);
                }

                chartParameter.Add(ChartParameterType.WeekDayParameter, Date);
                SetMinMaxDate();
            }

            if (requiredParameter.Contains(ChartParameterType.StartDay))
            {
                chartParameter.Add(ChartParameterType.StartDay, Date);
                SetMinMaxDate();
            }

            if (IsZoomed)
            {
                chartParameter.Add(ChartParameterType.ZoomStart, _zoomStart);
                chartParameter.Add(ChartParameterType.ZoomEnd, _zoomEnd);

                // Only the hour parts are compared: 10:15 to 11:50 gives 1 and shows seconds,
                // while 10:59 to 12:00 gives 2 and does not.
                ShowSeconds = _zoomEnd.TimeOfDay.Hours - _zoomStart.TimeOfDay.Hours <= 1;
            }

            return chartParameter;
        }

        private void SetMinMaxDate()
        {
            // If no type flag is true, the previous bounds stay.
            if (IsTypeYear)
            {
                var year = Convert.ToInt16(Const.ListOfYears[SelectedYear]);

                _minDate = new DateTime(year, 1, 1, 0, 0, 0);
                // The year range runs from 1 January 00:00:00 to 31 December 23:59:59.
                _maxDate = new DateTime(year, 12, 31, 23, 59, 59);
            }

            if (IsTypeWeekday)
            {
                _minDate = new DateTime(Date.Year, Date.Month, Date.Day, 0, 0, 0);
                // The week range spans eight calendar days: a Monday on the 3rd runs to the 10th
                // at 23:59:59.
                _maxDate = Date.AddDays(7);
                _maxDate = new DateTime(_maxDate.Year, _maxDate.Month, _maxDate.Day, 23, 59, 59);
            }

            if (IsTypeChannel)
            {
                _minDate = new DateTime(Date.Year, Date.Month, Date.Day, 0, 0, 0);
                // The channel range covers the chosen day and the next, ending at 23:59:59 on the
                // next day.
                _maxDate = Date.AddDays(1);
                _maxDate = new DateTime(_maxDate.Year, _maxDate.Month, _maxDate.Day, 23, 59, 59);
            }
        }


        // Handle ZOOM/PAN commands
        internal void SetZoom(Point start, Point end)
        {
            // Only records the window from two screen points; the chart receives it on the next
            // UpdateParameter call.
            IsZoomed = true;

            _zoomStart = GetDateTime(start.X, start.Y);
            _zoomEnd = GetDateTime(end.X, end.Y);
        }

        /// <summary>
        /// Verschieben der Ansicht
        /// </summary>
        internal void SetPan(Point start, Point end)
        {
            if (IsZoomed)
            {
                var startDate = _chartCreator.GetDateTime(start.X, start.Y, ControlSize);
                var endDate = _chartCreator.GetDateTime(end.X, end.Y, ControlSize);

                // A year of 1 is treated as no date; nothing moves then, but the parameters are
                // still rebuilt.
                if (startDate.Year != 1 && endDate.Year != 1)
                {
                    // Days and seconds of the drag are taken separately: a drag from day 40 08:00
                    // to day 38 09:00 gives moveDays -2 and moveTime 3600.
                    var moveDays = endDate.DayOfYear - startDate.DayOfYear;
                    var moveTime =
                        Convert.ToInt32(endDate.TimeOfDay.TotalSeconds - startDate.TimeOfDay.TotalSeconds);

                    // The window shifts by whole days only when it is not already against the edge
                    // it moves toward. The shift is limited so the window stops at the range edge.
                    if (moveDays < 0 && _zoomStart.DayOfYear > _minDate.DayOfYear ||
                        moveDays > 0 && _zoomEnd.DayOfYear < _maxDate.DayOfYear)
                    {
                        // Example: a zoom start on day 10 with the range starting on day 1 and
                        // moveDays -15 gives Max(-15, -9) = -9, so the window stops on day 1.
                        moveDays = moveDays < 0
                            ? Math.Max(moveDays, _minDate.DayOfYear - _zoomStart.DayOfYear)
                            : Math.Min(moveDays, _maxDate.DayOfYear - _zoomEnd.DayOfYear);
                        _zoomStart = AddDays(_zoomStart, moveDays);
                        _zoomEnd = AddDays(_zoomEnd, moveDays);
                    }

                    if (moveTime < 0 && _zoomStart.TimeOfDay.TotalSeconds > _minDate.TimeOfDay.TotalSeconds ||
                        moveTime > 0 && _zoomEnd.TimeOfDay.TotalSeconds <
                        _maxDate.TimeOfDay.TotalSeconds)
                    {
                        // AddSeconds clamps each end within the day, stopping at the range's end
                        // time or at midnight.
                        _zoomStart = AddSeconds(_zoomStart, moveTime);
                        _zoomEnd = AddSeconds(_zoomEnd, moveTime);
                    }
                }

                UpdateParameter();
            }
        }

        internal DateTime GetDateTime(double x, double y)
        {
            // Delegates with the current control size; GetChannel below passes no size.
            return _chartCreator.GetDateTime(x, y, ControlSize);
        }

        internal int GetChannel(double x, double y)
        {
            return _chartCreator.GetChannel(x, y);
        }

        /// <summary>
        /// Vergrößern der Ansicht
        /// </summary>
        internal void ZoomIn(Point center, Point maxPoint, double scaleX, double scaleY)
        {
            // Marked zoomed first, so the parameters built at the end include the window.
            IsZoomed = true;

            // With no window yet, the whole plot area inset by one pixel becomes the starting
            // window; maxPoint is the plot's width and height.
            if (_zoomStart.Year == 1 || _zoomEnd.Year == 1)
            {
                // set default zoom 
                _zoomStart = _chartCreator.GetDateTime(ChartMargin.Left + 1, // +1 verhindert Überlauf in den vorherigen Tag
                    ChartMargin.Top + 1,
                    ControlSize);
                _zoomEnd = _chartCreator.GetDateTime(ChartMargin.Left + maxPoint.X - 1,
                    ChartMargin.Top + maxPoint.Y - 1,
                    ControlSize);
            }

            // Verhindern, dass Zoom zu groß wird
            var startScaleX = scaleX > 1 ? Math.Min(2 - scaleX, 0.95) : 1;
            var startScaleY = scaleY > 1 ? Math.Min(2 - scaleY, 0.95) : 1;

            // A pinch scale above 1 makes the box 2 - scale of the plot, capped at 0.95. Scale 1.2
            // gives 0.8 and scale 1.02 gives 0.95, so each step shrinks by at least 5 percent,
            // while a scale of 1 or less keeps full size.
            var maxWidth = maxPoint.X * startScaleX;
            var maxHeight = maxPoint.Y * startScaleY;

            // Bestimmung der Start- und Endpunkte
            var xRatio =
                (center.X - ChartMargin.Left) / maxPoint.X;
            var yRatio =
                (center.Y - ChartMargin.Top) / maxPoint.Y;

            // Places the box so the pinch centre keeps its relative position: a plot width of 400,
            // a box of 320 and a centre 100 px in (ratio 0.25) put the box at 20 to 340 px past
            // the margin.
            var xStartScale = xRatio * (maxPoint.X - maxWidth);
            var yStartScale = yRatio * (maxPoint.Y - maxHeight);

            xStartScale += ChartMargin.Left;
            yStartScale += ChartMargin.Top;

            var startDate = _chartCreator.GetDateTime(xStartScale,
                yStartScale,
                ControlSize);
            var endDate = _chartCreator.GetDateTime(xStartScale + maxWidth,
                yStartScale + maxHeight,
                ControlSize);

            // The window moves only when both corners of the box map to real dates.
            if (startDate.Year != 1 && endDate.Year != 1)
            {
                if (endDate.DayOfYear - startDate.DayOfYear >= 7) // Mindestens 1 Woche
                {
                    // Each end moves inward by at least one day, or by its distance to the box
                    // edge when that is larger; AddDays keeps the result within the year.
                    _zoomStart = AddDays(_zoomStart, Math.Max(startDate.DayOfYear - _zoomStart.DayOfYear, 1));
                    _zoomEnd = AddDays(_zoomEnd, -Math.Max(_zoomEnd.DayOfYear - endDate.DayOfYear, 1));
                }

                if (endDate.TimeOfDay.TotalSeconds - startDate.TimeOfDay.TotalSeconds >= 600) // Steps 10 Minutes
                {
                    // Each end moves inward by at least 60 seconds, but only while the box spans
                    // 600 seconds or more.
                    _zoomStart = AddSeconds(_zoomStart, Math.Max(Convert.ToInt32(startDate.TimeOfDay.TotalSeconds - _zoomStart.TimeOfDay.TotalSeconds), 60));
                    _zoomEnd = AddSeconds(_zoomEnd, -Math.Max(Convert.ToInt32(_zoomEnd.TimeOfDay.TotalSeconds - endDate.TimeOfDay.TotalSeconds), 60));
                }
            }

            UpdateParameter();
        }

        /// <summary>
        /// Verkleinern der Ansicht
        /// </summary>
        internal void ZoomOut(Point maxPoint, double scaleX, double scaleY)
        {
            // Record which ends moved, so only those ends overwrite the window.
            var zoomStart = false;
            var zoomEnd = false;

            // The corners of the visible plot, inset by one pixel, converted to dates.
            var startDate = _chartCreator.GetDateTime(ChartMargin.Left + 1,
                ChartMargin.Top + 1,
                ControlSize);
            var endDate = _chartCreator.GetDateTime(ChartMargin.Left + maxPoint.X - 1,
                ChartMargin.Top + maxPoint.Y - 1,
                ControlSize);

            // Verkleinern 
            double xScale = scaleX < 1 ? Math.Min((1 - scaleX) * 25 + 1, 2) : 1;
            // A pinch below 1 widens the view: time grows by (1 - scaleX) * 25 + 1 and days by (1
            // - scaleY) * 15 + 1, both capped at 2. So scaleX 0.98 gives 1.5 and scaleY 0.9 gives
            // 2.
            double yScale = scaleY < 1 ? Math.Min((1 - scaleY) * 15 + 1, 2) : 1;

            if (startDate.Year != 1 && endDate.Year != 1)
            {
                // Half the added day span goes to each side, at least one day: a span of 20 days
                // at factor 1.5 gives (30 - 20) / 2 = 5.
                var days = Math.Max(
                    Convert.ToInt32(((endDate.DayOfYear - startDate.DayOfYear) * yScale -
                                     (endDate.DayOfYear - startDate.DayOfYear)) / 2), 1);

                // When the start is not yet on the first day of the range, it is widened from
                // whichever is earlier, the current zoom start or the plotted start.
                if (_zoomStart.DayOfYear != _minDate.DayOfYear)
                {
                    if (_zoomStart.DayOfYear < startDate.DayOfYear)
                    {
                        startDate = _zoomStart;
                    }

                    // The start goes back no further than the range's first day.
                    startDate = AddDays(startDate, -Math.Min(days, startDate.DayOfYear - _minDate.DayOfYear));
                    zoomStart = true;
                }

                if (_zoomEnd.DayOfYear != _maxDate.DayOfYear)
                {
                    if (_zoomEnd.DayOfYear > endDate.DayOfYear)
                    {
                        endDate = _zoomEnd;
                    }

                    // AddDays stops the end at the range's last day.
                    endDate = AddDays(endDate, days);
                    zoomEnd = true;
                }

                // The time of day is halved the same way, using xScale.
                var seconds =
                    Convert.ToInt32(((endDate.TimeOfDay.TotalSeconds - startDate.TimeOfDay.TotalSeconds) * xScale -
                                     (endDate.TimeOfDay.TotalSeconds - startDate.TimeOfDay.TotalSeconds)) / 2);

                // The start time widens only when it is not at midnight, and the end only when it
                // is not at the range's end time.
                if (_zoomStart.TimeOfDay.TotalSeconds != 0)
                {
                    startDate = AddSeconds(startDate, -seconds);
                    zoomStart = true;
                }

                if (_zoomEnd.TimeOfDay.TotalSeconds != _maxDate.TimeOfDay.TotalSeconds)
                {
                    endDate = AddSeconds(endDate, seconds);
                    zoomEnd = true;
                }

                if (zoomStart)
                {
                    _zoomStart = startDate;
                }

                if (zoomEnd)
                {
                    _zoomEnd = endDate;
                }
            }

            UpdateParameter();
        }

        /// <summary>
        /// Shifts within the calendar year. Forward moves stop at the day of year of _maxDate, and
        /// backward moves stop at 1 January. Day 360 plus 10, with a range ending on day 365, lands
        /// on day 365; day 5 minus 10 lands on day 1. A zero shift leaves the date unchanged.
        /// </summary>
        private DateTime AddDays(DateTime date, int days)
        {
            if (days > 0)
            {
                // verhindern eines Überlaufes in das folgende Jahr
                date = date.AddDays(days + date.DayOfYear >= _maxDate.DayOfYear ? _maxDate.DayOfYear - date.DayOfYear : days);
            }
            else
            {
                // verhindern eines Überlaufes in das vorherige Jahr
                date = date.AddDays(date.DayOfYear - Math.Abs(days) <= 0 ? -(date.DayOfYear - 1) : days);
            }
            return date;
        }

        /// <summary>
        /// Shifts within the day: forward moves stop at _maxDate's time of day, and backward moves
        /// stop at midnight. For example, 23:50:00 plus 1200 s, with an end of 23:59:59, adds only
        /// 599 s.
        /// </summary>
        private DateTime AddSeconds(DateTime date, int seconds)
        {
            if (seconds > 0)
            {
                // verhindern eines Überlaufes in den nächsten Tag
                date = date.AddSeconds(seconds + date.TimeOfDay.TotalSeconds >= _maxDate.TimeOfDay.TotalSeconds
                    ? _maxDate.TimeOfDay.TotalSeconds - date.TimeOfDay.TotalSeconds
                    : seconds);
            }
            else
            {
                // verhindern eines Überlaufes in den vorherigen Tag
                date = date.AddSeconds(Math.Abs(seconds) >= date.TimeOfDay.TotalSeconds ? -date.TimeOfDay.TotalSeconds : seconds);
            }
            return date;
        }
    }
}
