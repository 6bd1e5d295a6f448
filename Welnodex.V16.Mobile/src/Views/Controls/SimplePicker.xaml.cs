/*
 * Shows a unit label, a text label and a slider, each driven by its own bindable property. Each
 * changed callback passes the new value to the CLR setter, which stores it and copies it into the
 * matching child view. The value flows only from PickerValue to sldValue.Value, so nothing here
 * reads the slider's position back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Welnodex.V16.Mobile.Common.Converter;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class SimplePicker : ContentView
    {
        /// <summary>
        /// The property is registered as "Unit", but it is exposed as PickerUnit and shown in
        /// lblUnit.
        /// </summary>
        public static BindableProperty UnitProperty = BindableProperty.Create<SimplePicker, string>(ctrl => ctrl.PickerUnit, string.Empty, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as SimplePicker).PickerUnit = newValue; });
        public static BindableProperty TextProperty = BindableProperty.Create<SimplePicker, string>(ctrl => ctrl.PickerText, string.Empty, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as SimplePicker).PickerText = newValue; });
        /// <summary>
        /// The value is an int, with a default of 0.
        /// </summary>
        public static BindableProperty ValueProperty = BindableProperty.Create<SimplePicker, int>(ctrl => ctrl.PickerValue, 0, BindingMode.OneWay, null, null, (bindable, oldValue, newValue) => { (bindable as SimplePicker).PickerValue = newValue; });
        public SimplePicker()
        {
            InitializeComponent();
        }

        public string PickerUnit
        {
            get
            {
                return (string)base.GetValue(UnitProperty);
            }
            set
            {
                base.SetValue(UnitProperty, value);
                lblUnit.Text = value;
            }
        }
        public string PickerText
        {
            get
            {
                return (string)base.GetValue(TextProperty);
            }
            set
            {
                base.SetValue(TextProperty, value);
                lblText.Text = value;
            }
        }
        public int PickerValue
        {
            get
            {
                return (int)base.GetValue(ValueProperty);
            }
            set
            {
                base.SetValue(ValueProperty, value);
                // The int is widened to the slider's double Value, so 3 is shown as 3.0.
                sldValue.Value = value;
            }
        }
    }
}
