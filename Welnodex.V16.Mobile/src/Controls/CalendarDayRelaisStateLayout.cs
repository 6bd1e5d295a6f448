/*
 * Draws one day of relay states as a horizontal strip: the per-minute state values are grouped
 * into runs of equal state, and each run becomes a coloured block, with thin vertical lines at
 * sunrise and sunset. Assigning DayRelaisState starts a rebuild on a background task, which groups
 * the values there and posts every change to Children to the main thread. All positions share one
 * scale in which the day is padded by 60 minutes on each side, so minute m sits at (m + 60) /
 * (MINUTES_PER_DAY + 120) of the width.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;
using Welnodex.V16.Core.Base.Draw.Helper;

namespace Welnodex.V16.Mobile.Controls
{
    public class CalendarDayRelaisStateLayout : RelativeLayout
    {
        public CalendarDayRelaisStateLayout()
        {
            HeightRequest = 18;
            Padding = 0;
        }


        /// <summary>
        /// Per-minute state values for the day; each index is used as a minute of the day.
        /// </summary>
        private ArraySlice2D<int> _dayRelaisState;
        /// <summary>
        /// Sunrise and sunset are read only when a rebuild runs, so changing them alone does not
        /// move the markers; set them before DayRelaisState.
        /// </summary>
        public int SunriseMinute;
        public int SunsetMinute;

        public ArraySlice2D<int> DayRelaisState
        {
            get
            {
                return _dayRelaisState;
            }
            set
            {
                if (_dayRelaisState != value)
                {
                    _dayRelaisState = value;
                    // Only a value that differs by the type's != operator triggers a rebuild, and
                    // it runs off the calling thread, so new children appear after the setter
                    // returns.
                    Task.Factory.StartNew(UpdateLayout);
                }
            }
        }

        /// <summary>
        /// The clear, the markers and then one indicator per run are posted to the main thread in
        /// that order, so the clear is queued ahead of the new children.
        /// </summary>
        private void UpdateLayout()
        {
            Device.BeginInvokeOnMainThread(() => Children.Clear());
            AddSunMarkers();
            var ranges = IntMapToRang(_dayRelaisState);
            foreach (var range in ranges)
            {
                int orderBoundary = 60;
                int minutesInSummary = SwitchingMapCreator.MINUTES_PER_DAY + orderBoundary * 2;
                var startMinute = range.StartMinute + orderBoundary;
                // The 60-minute padding cancels, so the length is EndMinute minus StartMinute,
                // raised to at least 1 so a one-minute run (start equal to end) still gets a
                // width.
                var length = Math.Max(range.EndMinute + orderBoundary - startMinute, 1);
                // Example, assuming a 1440-minute day: the scale spans 1560 minutes, so a run from
                // minute 360 to 480 takes 120 / 1560, about 7.7 %, of the width.
                var durationPercent = (double)length / minutesInSummary;
                var relaisIndicator = new RelaisStateIndicator(range.Type);
                // Each foreach iteration has its own range variable, so every posted action places
                // its own run; x and width are recomputed from the parent's width on each layout
                // pass.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Children.Add(relaisIndicator,
                            Constraint.RelativeToParent((parent) =>
                            {
                                return parent.Width * CalculatePositionPercent(range.StartMinute);
                            }),
                            Constraint.Constant(16),
                            Constraint.RelativeToParent((parent) =>
                            {
                                return parent.Width * durationPercent;
                            }),
                            Constraint.Constant(18));
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(Level.Error, nameof(CalendarDayRelaisStateLayout) + "->" + nameof(UpdateLayout) + ": " + ex);
                    }
                });

            }
        }

        /// <summary>
        /// Both markers are 1 unit wide and as tall as the parent: orange at SunriseMinute, blue at
        /// SunsetMinute.
        /// </summary>
        private void AddSunMarkers()
        {
            BoxView sunsetMarker = new BoxView
            {
                WidthRequest = 1,
                BackgroundColor = Color.Blue,
            };
            BoxView sunriseMarker = new BoxView
            {
                WidthRequest = 1,
                BackgroundColor = Color.Orange,
            };
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    AddToLayout(sunriseMarker, CalculatePositionPercent(SunriseMinute));
                    AddToLayout(sunsetMarker, CalculatePositionPercent(SunsetMinute));
                }
                catch (Exception ex)
                {
                    Logger.Write(Level.Error, nameof(CalendarDayRelaisStateLayout) + "->" + nameof(AddSunMarkers) + ": " + ex);
                }
            });
        }

        /// <summary>
        /// Changes Children, so it must be called on the main thread, as AddSunMarkers does.
        /// </summary>
        private void AddToLayout(BoxView boxView, double position)
        {
            Children.Add(boxView,
                            Constraint.RelativeToParent((parent) =>
                            {
                                return parent.Width * position;
                            }),
                            Constraint.Constant(0),
                            Constraint.Constant(1),
                            Constraint.RelativeToParent((parent) =>
                            {
                                return parent.Height;
                            }));
        }

        /// <summary>
        /// Example, assuming a 1440-minute day: minute 0 gives 60 / 1560 ≈ 0.038, minute 720 gives
        /// 780 / 1560 = 0.5.
        /// </summary>
        private double CalculatePositionPercent(int minute)
        {
            int orderBoundary = 60;
            int minutesInSummary = SwitchingMapCreator.MINUTES_PER_DAY + orderBoundary * 2;
            return (double)(minute + orderBoundary) / minutesInSummary;
        }

        /// <summary>
        /// Scans once, opening a run at an ON or RANDOM minute and closing it when the state turns
        /// OFF or to the other kind; values matching no case leave the current run open. The
        /// do-while reads index 0 before testing Length, so the slice must hold at least one value.
        /// Example: OFF, ON, ON, RANDOM, OFF yields HoldOnState 1–2 and Random 3–3.
        /// </summary>
        private List<Range> IntMapToRang(ArraySlice2D<int> dayRelaisState)
        {
            var result = new List<Range>();
            var index = 0;
            Range currentRange = null;
            do
            {
                switch (dayRelaisState[index])
                {
                    case SwitchingMapCreator.STATE_ON:
                        if (null == currentRange)
                            currentRange = new Range(index, CommandType.HoldOnState);
                        else
                            if (currentRange.Type != CommandType.HoldOnState)
                        {
                            AddRange(result, currentRange, index);
                            currentRange = new Range(index, CommandType.HoldOnState);
                        }
                        break;
                    case SwitchingMapCreator.STATE_RANDOM:
                        if (null == currentRange)
                            currentRange = new Range(index, CommandType.Random);
                        else
                            if (currentRange.Type != CommandType.Random)
                        {
                            AddRange(result, currentRange, index);
                            currentRange = new Range(index, CommandType.Random);
                        }
                        break;
                    case SwitchingMapCreator.STATE_OFF:
                        if (null != currentRange)
                        {
                            // AddRange returns null, so this closes the run and clears
                            // currentRange, letting the next ON or RANDOM start a fresh one.
                            currentRange = AddRange(result, currentRange, index);
                        }
                        break;
                }
                index++;
            }
            while (index < dayRelaisState.Length);

            // A run still open after the last minute ends at the final index, since index now
            // equals Length.
            if (null != currentRange)
            {
                AddRange(result, currentRange, index);
            }

            return result;
        }

        /// <summary>
        /// EndMinute is set to the minute before the one that ended the run, so it is inclusive;
        /// the null return lets callers clear their current run.
        /// </summary>
        private Range AddRange(List<Range> list, Range range, int endminute)
        {
            range.EndMinute = endminute - 1;
            list.Add(range);
            return null;
        }
    }

    class Range
    {
        public int EndMinute;
        public int StartMinute;
        public CommandType Type;

        public Range(int startMinute, CommandType type)
        {
            StartMinute = startMinute;
            Type = type;
        }
    }

    /// <summary>
    /// The content is an empty StackLayout, so only the background colour shows.
    /// </summary>
    class RelaisStateIndicator : ContentView
    {
        public RelaisStateIndicator(CommandType type)
        {
            var wrapperLayout = new StackLayout();
            BackgroundColor = BackgroundColorByType(type);
            Content = wrapperLayout;
        }

        /// <summary>
        /// Off and Random map to MeltadexDarkGray; HoldOnState, Impulse, both cycling types and any
        /// other value, through the default label, map to OemColorMain, so the initial default
        /// colour is always replaced.
        /// </summary>
        private Color BackgroundColorByType(CommandType type)
        {
            var labelBackgroundColor = Definitions.Design.BackgroundColorDefault;
            switch (type)
            {
                default:
                case CommandType.HoldOnState:
                    labelBackgroundColor = App.GetResource<Color>("OemColorMain");
                    break;
                case CommandType.Impulse:
                    labelBackgroundColor = App.GetResource<Color>("OemColorMain");
                    break;
                case CommandType.CyclingUp:
                    labelBackgroundColor = App.GetResource<Color>("OemColorMain");
                    break;
                case CommandType.CyclingDown:
                    labelBackgroundColor = App.GetResource<Color>("OemColorMain");
                    break;
                case CommandType.Off:
                    labelBackgroundColor = App.GetResource<Color>("MeltadexDarkGray");
                    break;
                case CommandType.Random:
                    labelBackgroundColor = App.GetResource<Color>("MeltadexDarkGray");
                    break;
            }

            return labelBackgroundColor;
        }
    }
}
