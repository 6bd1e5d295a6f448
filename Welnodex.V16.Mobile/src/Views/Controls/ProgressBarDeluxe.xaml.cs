/*
 * Draws a two-part horizontal progress bar and optional labels from bindable properties. Count and
 * MaxCount are integer strings, and their ratio is multiplied by the measured track width to size
 * the filled part and the empty part. Each bindable property's changed callback forwards the value
 * to its CLR setter. That setter stores the value and updates the matching child view directly.
 * The sizes are worked out again whenever Count or MaxCount changes and whenever the main stack is
 * resized, because the track width only becomes known after layout.
 */
using System;
using Xamarin.Forms;
using Welnodex.V16.Mobile.Common.Converter;


namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class ProgressBarDeluxe : ContentView
    {
        /// <summary>
        /// The changed callback forwards to the CLR setter, so lblStatusMessage is updated whether
        /// the text comes from a binding or from code.
        /// </summary>
        public static BindableProperty StatusMessageProperty = BindableProperty.Create<ProgressBarDeluxe, string>(ctrl => ctrl.StatusMessage, string.Empty, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as ProgressBarDeluxe).StatusMessage = newValue; });
        /// <summary>
        /// The setter writes the colour to the filled part of the bar; the empty part is coloured
        /// separately through BarBackgroundColor.
        /// </summary>
        public Color BarColor
        {
            get
            {
                return (Color)base.GetValue(BarColorProperty);
            }
            set
            {
                base.SetValue(BarColorProperty, value);
                bvwBarActivePart.BackgroundColor = value;
            }
        }
        /// <summary>
        /// Static field, so all controls share one property definition for the bar colour.
        /// </summary>
        public static BindableProperty BarColorProperty = BindableProperty.Create<ProgressBarDeluxe, Color>(ctrl => ctrl.BarColor, Color.Black, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as ProgressBarDeluxe).BarColor = newValue; });
        public Color BarBackgroundColor
        {
            get
            {
                return (Color)base.GetValue(BarBackgroundColorProperty);
            }
            set
            {
                base.SetValue(BarBackgroundColorProperty, value);
                bvwBarInactivePart.BackgroundColor = value;
            }
        }
        public static BindableProperty BarBackgroundColorProperty = BindableProperty.Create<ProgressBarDeluxe, Color>(ctrl => ctrl.BarBackgroundColor, Color.White, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as ProgressBarDeluxe).BarBackgroundColor = newValue; });
        /// <summary>
        /// The height is a string and is parsed with Convert.ToInt32 in the BarHeight setter, so it
        /// must hold whole-number text such as the default "15".
        /// </summary>
        public static BindableProperty BarHeightProperty = BindableProperty.Create<ProgressBarDeluxe, string>(ctrl => ctrl.BarHeight, "15", BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as ProgressBarDeluxe).BarHeight = newValue; });
        public static BindableProperty CountProperty = BindableProperty.Create<ProgressBarDeluxe, string>(ctrl => ctrl.Count, "0", BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => 
        {
            // The value is forwarded only when the text really changes, so binding the same count
            // again does not resize the bar.
            if (!string.Equals(oldValue, newValue))
            {
                (bindable as ProgressBarDeluxe).Count = newValue;
            }
        });
        /// <summary>
        /// The default "1" keeps the ratio defined before any value is bound.
        /// </summary>
        public static BindableProperty MaxCountProperty = BindableProperty.Create<ProgressBarDeluxe, string>(ctrl => ctrl.MaxCount, "1", BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => 
        {
            if (!oldValue.Equals(newValue))
            {
                (bindable as ProgressBarDeluxe).MaxCount = newValue;
            }
        });
        public static BindableProperty ShowStatusMessageProperty = BindableProperty.Create<ProgressBarDeluxe, bool>(ctrl => ctrl.ShowStatusMessage, true, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => 
        {
            (bindable as ProgressBarDeluxe).ShowStatusMessage = newValue; 
        });
        public static BindableProperty ShowRelativeValueProperty = BindableProperty.Create<ProgressBarDeluxe, bool>(ctrl => ctrl.ShowRelativeValue, false, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as ProgressBarDeluxe).ShowRelativeValue = newValue; });
        public static BindableProperty ShowAbsoluteValueProperty = BindableProperty.Create<ProgressBarDeluxe, bool>(ctrl => ctrl.ShowAbsoluteValue, false, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as ProgressBarDeluxe).ShowAbsoluteValue = newValue; });
        public static BindableProperty ShowBarProperty = BindableProperty.Create<ProgressBarDeluxe, bool>(ctrl => ctrl.ShowBar, true, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as ProgressBarDeluxe).ShowBar = newValue; });
        /// <summary>
        /// InitFields must run after InitializeComponent, because it writes to the named child
        /// views that InitializeComponent creates.
        /// </summary>
        public ProgressBarDeluxe()
        {
            InitializeComponent();
            InitFields();
            // The track width is only known after layout, so it is re-read on every size change
            // and the bar parts are resized to the new width.
            stkMainStack.SizeChanged += (sender, args) => { UpdateProgressBarWidth(); UpdateProgressBar(); };
        }

        /// <summary>
        /// Filled width is ratio × track width; for example, 0.25 × 200 gives 50, and the empty
        /// part is given the remaining 150.
        /// </summary>
        public double ProgressBarSize => _relativeValue * ProgressBarWidth;
        public double ProgressBarSizeInverted => ProgressBarWidth - ProgressBarSize;
        /// <summary>
        /// The smallest track width the ProgressBarWidth setter will keep.
        /// </summary>
        private readonly double MINIMUM_PROGRESS_BAR_WIDTH = 50;
        private double _progressBarWidth;
        public string StatusMessage
        {
            get
            {
                return (string)base.GetValue(ProgressBarDeluxe.StatusMessageProperty);
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.StatusMessageProperty, value);
                lblStatusMessage.Text = value;
            }
        }
        private double ProgressBarWidth
        {
            get
            {
                return _progressBarWidth;
            }
            set
            {
                // The change check compares against the raw incoming width, but the value stored
                // is the clamped one.
                if (_progressBarWidth != value)
                {
                    // A measured width of 30 is stored as 50, so the bar still has a visible size
                    // before layout or in a narrow container.
                    _progressBarWidth = value < MINIMUM_PROGRESS_BAR_WIDTH ? MINIMUM_PROGRESS_BAR_WIDTH : value; 
                }
            }
        }
        public string Count
        {
            get
            {
                return (string)base.GetValue(ProgressBarDeluxe.CountProperty);
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.CountProperty, value);
                // The label is filled from the getter, so it shows the value just stored.
                lblCount.Text = Count;
                // Each count change recalculates the ratio and both bar widths at once.
                UpdateProgressBar();
            }
        }
        public string MaxCount
        {
            get
            {
                string _maxCount = (string)base.GetValue(ProgressBarDeluxe.MaxCountProperty);
                // A stored "0" is read back as "1", so UpdateProgressBar never divides by zero;
                // with Count "0" the ratio becomes 0 / 1 = 0.
                return !_maxCount.Equals("0") ? _maxCount :  "1";
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.MaxCountProperty, value);
                // The label shows the raw assigned text, while the getter used for the calculation
                // turns "0" into "1".
                lblMaxValue.Text = value;
                UpdateProgressBar();
            }
        }
        public bool ShowStatusMessage
        {
            get
            {
                return (bool)base.GetValue(ProgressBarDeluxe.ShowStatusMessageProperty);
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.ShowStatusMessageProperty, value);
                lblStatusMessage.IsVisible = value;
            }
        }
        public bool ShowRelativeValue
        {
            get
            {
                return (bool)base.GetValue(ProgressBarDeluxe.ShowRelativeValueProperty);
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.ShowRelativeValueProperty, value);
                stkRelativeValue.IsVisible = value;
            }
        }
        public bool ShowAbsoluteValue
        {
            get
            {
                return (bool)base.GetValue(ProgressBarDeluxe.ShowAbsoluteValueProperty);
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.ShowAbsoluteValueProperty, value);
                stkAbsoluteValue.IsVisible = value;
            }
        }
        public bool ShowBar
        {
            get
            {
                return (bool)base.GetValue(ProgressBarDeluxe.ShowBarProperty);
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.ShowBarProperty, value);
                stkBar.IsVisible = value;
            }
        }
        public string BarHeight
        {
            get
            {
                return (string)base.GetValue(ProgressBarDeluxe.BarHeightProperty);
            }
            set
            {
                base.SetValue(ProgressBarDeluxe.BarHeightProperty, value);
                // Both parts get the same height, so the filled and empty parts line up in one
                // row.
                bvwBarActivePart.HeightRequest = Convert.ToInt32(value);
                bvwBarInactivePart.HeightRequest = bvwBarActivePart.HeightRequest;
            }
        }

        /// <summary>
        /// Pushes the default property values into the child views, since the changed callbacks do
        /// not fire for defaults that are never set.
        /// </summary>
        private void InitFields()
        {
            // At this point the track width is still 0, so both bar widths start at 0 until the
            // first SizeChanged event.
            UpdateProgressBar();
            stkBar.IsVisible = ShowBar;
            stkRelativeValue.IsVisible = ShowRelativeValue;
            stkAbsoluteValue.IsVisible = ShowAbsoluteValue;
            lblStatusMessage.IsVisible = ShowStatusMessage;
            lblMaxValue.Text = MaxCount;
            lblCount.Text = Count;
            // The raw ratio text replaces the converter-formatted text that UpdateProgressBar
            // wrote just before.
            lblRelativeValue.Text = _relativeValue.ToString();
        }

        /// <summary>
        /// Ratio of Count to MaxCount from the last UpdateProgressBar call; ProgressBarSize reads
        /// it.
        /// </summary>
        private double _relativeValue;
        /// <summary>
        /// Recomputes the ratio from the current property strings and resizes both parts; it
        /// depends on UpdateProgressBarWidth having set the track width first.
        /// </summary>
        private void UpdateProgressBar()
        {
            PercentValueToString converter = new PercentValueToString();
            // Count and MaxCount must hold integer text, otherwise Convert.ToInt32 throws a
            // FormatException here.
            int count = Convert.ToInt32(Count);
            int maxCount = Convert.ToInt32(MaxCount);
            // Both values are cast to double before dividing; Count "3" with MaxCount "4" gives
            // 0.75 instead of integer division's 0.
            _relativeValue = (double)count / (double)maxCount; 
            // Formatting is left to PercentValueToString, which is called with no target type,
            // parameter or culture.
            lblRelativeValue.Text = converter.Convert(_relativeValue, null, null, null).ToString();
            // With a ratio of 0.75 and a 200-wide track, the filled part asks for 150 and the
            // empty part for 50.
            bvwBarActivePart.WidthRequest = ProgressBarSize;
            bvwBarInactivePart.WidthRequest = ProgressBarSizeInverted;
        }

        /// <summary>
        /// Reads the laid-out width of stkBar and stores it as the track width, with minimumValue
        /// as a lower bound.
        /// </summary>
        private void UpdateProgressBarWidth(int minimumValue = 50)
        {
            // The width is read from stkBar, although the resize event that triggers this is
            // raised by stkMainStack.
            ProgressBarWidth = stkBar.Width;
            if (ProgressBarWidth < minimumValue)
            {
                // This writes the field directly and skips the setter's change check, so a caller
                // can pass a lower bound other than 50.
                _progressBarWidth = minimumValue;
            }
        }
    }
}
