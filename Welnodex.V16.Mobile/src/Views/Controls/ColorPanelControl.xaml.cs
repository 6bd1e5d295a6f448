/*
 * Shows a label and a swatch whose background follows a hex color string, and lets the user pick a
 * new color from a grid of tappable colors. Opening the picker repaints the swatch from ColorHex
 * and shows grdColors. Tapping a color writes it back into ColorHex as a string, paints the swatch
 * and hides the grid again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class ColorPanelControl : ContentView
    {
        /// <summary>
        /// The change callback passes the bound value through the MainText setter, so lblMainText
        /// is refreshed as well as the stored value.
        /// </summary>
        public static BindableProperty MainTextProperty = BindableProperty.Create<ColorPanelControl, string>(ctrl => ctrl.MainText, string.Empty, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) =>
        {
            var control = (ColorPanelControl)bindable;
            control.MainText = newValue;
        });
        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set
            {
                SetValue(MainTextProperty, value);
                lblMainText.Text = value;
            }
        }

        /// <summary>
        /// Same pattern as MainText: the callback sends the bound string through the ColorHex
        /// setter so the swatch is repainted.
        /// </summary>
        public static BindableProperty ColorHexProperty = BindableProperty.Create<ColorPanelControl, string>(ctrl => ctrl.ColorHex, "#000000", BindingMode.OneWay, null, null, (bindable, oldValue, newValue) =>
        {
            var control = (ColorPanelControl)bindable;
            control.ColorHex = newValue;
        });
        public string ColorHex
        {
            get { return (string)GetValue(ColorHexProperty); }
            set
            {
                SetValue(ColorHexProperty, value);
                // Color.FromHex parses the string; the default "#000000" gives black.
                stkSelectedColor.BackgroundColor = Xamarin.Forms.Color.FromHex(value);
            }
        }

        public ColorPanelControl()
        {
            InitializeComponent();
        }

        void ColorTapped(object sender, System.EventArgs e)
        {
            // The tapped color arrives as the tap gesture's parameter, so each color cell in the
            // XAML must pass a Color or this cast throws.
            var c = (Color)((TappedEventArgs)e).Parameter;
            ColorHex = Mobile.Helper.StringHelper.ConvertColorToRGB(c);
            stkSelectedColor.BackgroundColor = c;
            ShowColorPickers(false);
        }

        void ShowColorPickers(bool visible)
        {
            grdColors.IsVisible = visible;
        }

        void ColorPickerOpenClicked(object sender, System.EventArgs e)
        {
            // Repaints from the stored string before showing the grid, so the swatch matches
            // ColorHex when the picker opens.
            stkSelectedColor.BackgroundColor = Xamarin.Forms.Color.FromHex(ColorHex);
            ShowColorPickers(true);
        }
    }
}
