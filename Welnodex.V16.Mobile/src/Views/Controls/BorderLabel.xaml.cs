/*
 * Draws text with a coloured border by painting stkBorder with the border colour and stkBackground
 * and lblText with the background colour. Each public property is backed by a BindableProperty
 * whose propertyChanging callback sends incoming binding values through the CLR setter. Each
 * setter stores the value with SetValue and also copies it onto the named child element, so bound
 * values and directly assigned values reach the visuals by the same path.
 */
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class BorderLabel : ContentView
    {
        /// <summary>
        /// Text defaults to an empty string and binds two-way; a bound change reaches lblText only
        /// because the propertyChanging callback calls the Text setter instead of just storing the
        /// value.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create<BorderLabel, string>(ctrl => ctrl.Text, string.Empty, BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((BorderLabel)bindable).Text = newValue);
        
        /// <summary>
        /// Defaults to Transparent and binds one-way, so changes flow only from the binding source
        /// into the control.
        /// </summary>
        public static BindableProperty BackgroundColorProperty =
            BindableProperty.Create<BorderLabel, Color>(ctrl => ctrl.BackgroundColor, Color.Transparent, BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((BorderLabel)bindable).BackgroundColor = newValue);

        /// <summary>
        /// The border colour has no element of its own: it becomes stkBorder's background colour,
        /// and the Transparent default shows no border.
        /// </summary>
        public static BindableProperty BorderColorProperty =
            BindableProperty.Create<BorderLabel, Color>(ctrl => ctrl.BorderColor, Color.Transparent, BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((BorderLabel)bindable).BorderColor = newValue);


        /// <summary>
        /// Text colour defaults to Black, unlike the Transparent colour defaults above, so a label
        /// with no TextColor set still shows its text.
        /// </summary>
        public static BindableProperty TextColorProperty =
            BindableProperty.Create<BorderLabel, Color>(ctrl => ctrl.TextColor, Color.Black, BindingMode.OneWay,
                propertyChanging: (bindable, oldValue, newValue) => ((BorderLabel)bindable).TextColor = newValue);


        public static BindableProperty VerticalTextAlignmentProperty =
            BindableProperty.Create<BorderLabel, TextAlignment>(ctrl => ctrl.VerticalTextAlignment, TextAlignment.Center, BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) =>
                    ((BorderLabel)bindable).VerticalTextAlignment = newValue);

        public static BindableProperty FontAttributesProperty =
            BindableProperty.Create<BorderLabel, FontAttributes>(ctrl => ctrl.FontAttributes, FontAttributes.None, BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((BorderLabel)bindable).FontAttributes = newValue);

        /// <summary>
        /// Font size defaults to 16 and is copied only to lblText.
        /// </summary>
        public static BindableProperty FontSizeProperty =
            BindableProperty.Create<BorderLabel, double>(ctrl => ctrl.FontSize, 16, BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((BorderLabel)bindable).FontSize = newValue);

        /// <summary>
        /// HeightRequest defaults to 30 and is forwarded to lblText, so the label's height follows
        /// it.
        /// </summary>
        public static BindableProperty HeightRequestProperty =
            BindableProperty.Create<BorderLabel, double>(ctrl => ctrl.HeightRequest, 30, BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) =>
                    ((BorderLabel)bindable).HeightRequest = newValue);

        public BorderLabel()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            // Both steps are needed: SetValue keeps the stored value readable through the getter
            // and visible to bindings, while the direct assignment updates the label that is
            // actually shown, and dropping either leaves the two out of step.
            set
            {
                SetValue(TextProperty, value);
                lblText.Text = value;
            }
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set
            {
                SetValue(BackgroundColorProperty, value);
                // The same colour goes to both stkBackground and lblText, so the label never shows
                // a different colour from its container.
                stkBackground.BackgroundColor = value;
                lblText.BackgroundColor = value;
            }
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                SetValue(BorderColorProperty, value);
                stkBorder.BackgroundColor = value;
            }
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set
            {
                SetValue(TextColorProperty, value);
                lblText.TextColor = value;
            }
        }

        public TextAlignment VerticalTextAlignment
        {
            get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
            set
            {
                SetValue(VerticalTextAlignmentProperty, value);
                lblText.VerticalTextAlignment = value;
            }
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set
            {
                SetValue(FontAttributesProperty, value);
                lblText.FontAttributes = value;
            }
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set
            {
                SetValue(FontSizeProperty, value);
                lblText.FontSize = value;
            }
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set
            {
                SetValue(HeightRequestProperty, value);
                lblText.HeightRequest = value;
            }
        }
    }
}
