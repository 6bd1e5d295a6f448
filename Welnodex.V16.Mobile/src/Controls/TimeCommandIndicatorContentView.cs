/*
 * Draws a single time command as red vertical lines on a day strip: one line at the command's
 * start and, for an Impulse, a second line where its duration ends. It uses the same scale as the
 * calendar day strip, with 60 minutes of padding on each side of the day, and rebuilds its whole
 * content synchronously each time TimeCommand is set.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Extensions;
using System;
using Xamarin.Forms;
using Welnodex.V16.Core.Base.Draw.Helper;

namespace Welnodex.V16.Mobile.Controls
{
    public class TimeCommandIndicatorContentView : ContentView
    {
        private ITimeCommand _timeCommand;

        public TimeCommandIndicatorContentView()
        {
            Padding = 0;
        }

        public ITimeCommand TimeCommand
        {
            get
            {
                return _timeCommand;
            }
            set
            {
                _timeCommand = value;
                // Every assignment rebuilds, even with the same value, on the caller's thread.
                UpdateLayout();
            }
        }

        private void UpdateLayout()
        {
            var Summary = new RelativeLayout { HeightRequest = 20, Padding = 0 };
            // A null command leaves an empty 20-high layout as the content.
            if (null != TimeCommand)
            {
                int orderBoundary = 60;
                int minutesInSummary = SwitchingMapCreator.MINUTES_PER_DAY + orderBoundary * 2;
                double start = TimeCommand.Time.TotalMinutes + orderBoundary;
                double duration = TimeCommand.Type == CommandType.Impulse ? TimeCommand.Duration.TotalMinutes : TimeCommand.Time.TotalMinutes;
                double stop = start + duration;
                double startPositionPercent = start / minutesInSummary;
                // Example, assuming a 1440-minute day: an Impulse at 08:00 lasting 5 minutes gives
                // start 540 and stop 545, placed at 540 / 1560 ≈ 34.6 % and 545 / 1560 ≈ 34.9 % of
                // the width.
                double stopPositionPercent = stop / minutesInSummary;

                Summary.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Red }, Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * startPositionPercent;
                }), Constraint.Constant(0), Constraint.Constant(1), Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));

                if (TimeCommand.Type == CommandType.Impulse)
                {
                    Summary.Children.Add(new BoxView { BackgroundColor = Color.Red }, Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * stopPositionPercent;
                    }), Constraint.Constant(0), Constraint.Constant(1), Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));
                }
            }
            try
            {
                Content = Summary;
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, nameof(TimeCommandIndicatorContentView) + "->" + nameof(UpdateLayout) + ": " + ex);
            }
        }
    }
}
