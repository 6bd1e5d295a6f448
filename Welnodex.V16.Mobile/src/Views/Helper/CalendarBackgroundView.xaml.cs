/*
 * Draws the background of a day calendar: thirteen hour labels plus a current-time marker and
 * sunrise and sunset markers that slide horizontally to the time they stand for. All three markers
 * use the same axis: the minute of the day plus a 60-minute margin, divided by the day length plus
 * both margins, then scaled by the view width. The current-time marker moves once a minute from a
 * repeating device timer and on every layout pass. The sun markers move only when
 * UpdateAstroMarkers is called with a date, and the labels follow TimerSettings whenever it
 * changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welnodex.V16.Core.Base.Astro;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Base.Draw.Helper;

namespace Welnodex.V16.Mobile.Views.Helper
{
    public partial class CalendarBackgroundView : ContentView
    {
        // BindableProperty signals change to binding (one way binding)
        public static readonly BindableProperty TimerSettingsProperty =
            BindableProperty.Create("TimerSettings", typeof(ITimerSettings), typeof(CalendarBackgroundView), null, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CalendarBackgroundView)bindable).SetupTimeLabels());

        public ITimerSettings TimerSettings
        {
             get
             {
                 return (ITimerSettings) GetValue(TimerSettingsProperty);
             }
             set
             {
                 SetValue(TimerSettingsProperty, value);
                 // A value set by a binding updates the labels through the property-changed callback.
                 SetupTimeLabels();
             }
        }

        /// <summary>
        /// Labels run in two-hour steps from midnight to the next midnight, so the first and last
        /// label both show midnight. With no settings assigned, the labels keep whatever the XAML
        /// gave them.
        /// </summary>
        private void SetupTimeLabels()
        {
            if (TimerSettings != null)
            {
                if (TimerSettings.Time24hMode)
                {
                    Time0.Text = "0";
                    Time1.Text = "2";
                    Time2.Text = "4";
                    Time3.Text = "6";
                    Time4.Text = "8";
                    Time5.Text = "10";
                    Time6.Text = "12";
                    Time7.Text = "14";
                    Time8.Text = "16";
                    Time9.Text = "18";
                    Time10.Text = "20";
                    Time11.Text = "22";
                    Time12.Text = "0";

                    AMStart.IsVisible = false;
                    AMEnd.IsVisible = false;
                }
                else
                {
                    // In 12-hour mode the same thirteen positions read 12, 2 … 10 twice, so 12
                    // appears at midnight, noon and the closing midnight.
                    Time0.Text = "12";
                    Time1.Text = "2";
                    Time2.Text = "4";
                    Time3.Text = "6";
                    Time4.Text = "8";
                    Time5.Text = "10";
                    Time6.Text = "12";
                    Time7.Text = "2";
                    Time8.Text = "4";
                    Time9.Text = "6";
                    Time10.Text = "8";
                    Time11.Text = "10";
                    Time12.Text = "12";
                }
            }
        }

        public CalendarBackgroundView ()
		{
			InitializeComponent();

            // Because TimerCallback always returns true, this timer keeps firing every 60 seconds
            // for as long as it runs.
            Device.StartTimer(TimeSpan.FromSeconds(60), TimerCallback);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            // The marker position scales with Width, which only has a usable value after layout
            // and changes on resize, so the marker is placed again on each layout pass.
            TimerCallback();
        }

        private bool TimerCallback()
        {
            // set time marker
            UpdateCurrentTimeMarker();
            return true;
        }

        /// <summary>
        /// Reads Gps, TimeZone and DaylightSavingTime from TimerSettings, so settings must be
        /// assigned first. Width must already be laid out for the positions to be right.
        /// </summary>
        public void UpdateAstroMarkers(DateTime date)
        {            
            SetSunriseMarkerPosition(date);
            SetSunsetMarkerPosition(date);
        }
        
        public void UpdateCurrentTimeMarker()
        {
            int marginMinutes = 60;
            // Worked example, taking MINUTES_PER_DAY as 1440: the axis is 1560 minutes long. At
            // 06:00 the axis minute is 360 + 60 = 420, and 420 / 1560 ≈ 0.269. On a view 400 wide,
            // TranslationX ≈ 107.7 − 5 = 102.7.
            int minutesOnAxis = SwitchingMapCreator.MINUTES_PER_DAY + (marginMinutes * 2);           
            int currentMinuteOnAxis = (DateTime.Now.Hour * 60) + (DateTime.Now.Minute) + marginMinutes;            

            int alignCorrection = -5;
            
            var percentValue = (double)currentMinuteOnAxis / minutesOnAxis;
            TimeMarker.TranslationX = (Width * percentValue) + alignCorrection;
        }

        private void SetSunriseMarkerPosition(DateTime date)
        {           
            var sunriseMinute = new AstroHelper(TimerSettings.Gps, TimerSettings.TimeZone).CalculateSunrise(date, TimerSettings.DaylightSavingTime);
            var alignCorrection = -SunsetMarker.Width / 2;
            SunriseMarker.TranslationX = (Width * CalculatePositionPercent(sunriseMinute)) + alignCorrection;
        }

        private void SetSunsetMarkerPosition(DateTime date)
        {
            var sunsetMinute = new AstroHelper(TimerSettings.Gps, TimerSettings.TimeZone).CalculateSunset(date, TimerSettings.DaylightSavingTime);
            var alignCorrection = -SunsetMarker.Width / 2;
            SunsetMarker.TranslationX = (Width * CalculatePositionPercent(sunsetMinute)) + alignCorrection;
        }

        /// <summary>
        /// Takes a minute counted from midnight and maps it onto the same margined axis as the
        /// current-time marker. For example, minute 300 becomes 360 / 1560 ≈ 0.231 when the day is
        /// 1440 minutes, so the marker lands at about 23% of the width before the alignment shift.
        /// </summary>
        private double CalculatePositionPercent(int minute)
        {
            int marginMinutes = 60;
            int minutesOnAxis = SwitchingMapCreator.MINUTES_PER_DAY + (marginMinutes * 2);           
            
            return (double)(minute + marginMinutes) / minutesOnAxis;
        }
    }
}
