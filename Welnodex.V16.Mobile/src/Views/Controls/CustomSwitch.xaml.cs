/*
 * Builds a two-state switch from a grid holding an on label and an off label, where only the label
 * for the current state is visible. Each bindable property has a changing callback that passes the
 * new value to its CLR setter, which stores it and copies it onto the matching grid or label. The
 * constructor calls InitializeComponent first so those child views exist, then attaches a tap
 * handler and shows the label for the starting state. A tap flips IsToggled through that same
 * setter, which updates the labels and, through the two-way default binding, the bound source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class CustomSwitch : ContentView
    {
        public CustomSwitch()
        {
            InitializeComponent();

            // InitControl adds the tap recognizer to grdSwitch, so it can run only after
            // InitializeComponent has built that grid.
            this.InitControl();
            // Only the toggle state is applied here. With the default of true, lblSwitchOn shows
            // and lblSwitchOff hides. The other properties change their child views only when they
            // are assigned, so defaults such as width 100 are not copied onto grdSwitch at this
            // point.
            this.UpdateUi(this.IsToggled);
        }


        /// <summary>
        /// Bindings and XAML store values with SetValue and skip the CLR setter. This changing
        /// callback calls the setter so the grid size follows too, and every property below uses
        /// the same pattern.
        /// </summary>
        public static BindableProperty SwitchWidthProperty = BindableProperty.Create(
            propertyName: nameof(SwitchWidth),
            returnType: typeof(int),
            declaringType: typeof(CustomSwitch),
            defaultValue: 100,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).SwitchWidth = (int)newValue);

        public int SwitchWidth
        {
            get { return (int)GetValue(SwitchWidthProperty); }
            set
            {
                SetValue(SwitchWidthProperty, value);
                // The minimum is set along with the request so layout cannot shrink the grid below
                // the given width. For example, a value of 100 stays 100 inside a narrow parent.
                this.grdSwitch.WidthRequest = value;
                this.grdSwitch.MinimumWidthRequest = value;
            }
        }

        public static BindableProperty SwitchHeightProperty = BindableProperty.Create(
            propertyName: nameof(SwitchHeight),
            returnType: typeof(int),
            declaringType: typeof(CustomSwitch),
            defaultValue: 30,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).SwitchHeight = (int)newValue);

        public int SwitchHeight
        {
            get { return (int)GetValue(SwitchHeightProperty); }
            set
            {
                SetValue(SwitchHeightProperty, value);
                // Height follows the same rule as width: both the request and the minimum take the
                // value, which defaults to 30.
                this.grdSwitch.HeightRequest = value;
                this.grdSwitch.MinimumHeightRequest = value;
            }
        }

        public static BindableProperty TextActiveProperty = BindableProperty.Create(
            propertyName: nameof(TextActive),
            returnType: typeof(string),
            declaringType: typeof(CustomSwitch),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).TextActive = (string)newValue);

        public string TextActive
        {
            get { return (string)GetValue(TextActiveProperty); }
            set
            {
                SetValue(TextActiveProperty, value);
                // This text is shown while toggled on. The empty default leaves the label blank.
                this.lblSwitchOn.Text = value;
            }
        }

        public static BindableProperty TextInactiveProperty = BindableProperty.Create(
            propertyName: nameof(TextInactive),
            returnType: typeof(string),
            declaringType: typeof(CustomSwitch),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).TextInactive = (string)newValue);

        public string TextInactive
        {
            get { return (string)GetValue(TextInactiveProperty); }
            set
            {
                SetValue(TextInactiveProperty, value);
                this.lblSwitchOff.Text = value;
            }
        }

        public static BindableProperty ColorActiveProperty = BindableProperty.Create(
            propertyName: nameof(ColorActive),
            returnType: typeof(Color),
            declaringType: typeof(CustomSwitch),
            defaultValue: Color.Red,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).ColorActive = (Color)newValue);

        public Color ColorActive
        {
            get { return (Color)GetValue(ColorActiveProperty); }
            set
            {
                SetValue(ColorActiveProperty, value);
                // Only the on label gets this color, so it is seen only while IsToggled is true.
                this.lblSwitchOn.BackgroundColor = value;
            }
        }

        public static BindableProperty ColorInactiveProperty = BindableProperty.Create(
            propertyName: nameof(ColorInactive),
            returnType: typeof(Color),
            declaringType: typeof(CustomSwitch),
            defaultValue: Color.Blue,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).ColorInactive = (Color)newValue);

        public Color ColorInactive
        {
            get { return (Color)GetValue(ColorInactiveProperty); }
            set
            {
                SetValue(ColorInactiveProperty, value);
                // Only the off label gets this color, so it is seen only while IsToggled is false.
                this.lblSwitchOff.BackgroundColor = value;
            }
        }

        /// <summary>
        /// This is declared with new to hide the inherited BackgroundColor, and its setter paints
        /// grdSwitch instead of the view itself. Code that holds the control as a ContentView or
        /// VisualElement reaches the inherited property, which leaves the grid unchanged.
        /// </summary>
        public static new BindableProperty BackgroundColorProperty = BindableProperty.Create(
            propertyName: nameof(BackgroundColor),
            returnType: typeof(Color),
            declaringType: typeof(CustomSwitch),
            defaultValue: Color.Gray,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).BackgroundColor = (Color)newValue);

        public new Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set
            {
                SetValue(BackgroundColorProperty, value);
                this.grdSwitch.BackgroundColor = value;
            }
        }

        public static BindableProperty TextColorActiveProperty = BindableProperty.Create(
            propertyName: nameof(TextColorActive),
            returnType: typeof(Color),
            declaringType: typeof(CustomSwitch),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).TextColorActive = (Color)newValue);

        public Color TextColorActive
        {
            get { return (Color)GetValue(TextColorActiveProperty); }
            set
            {
                SetValue(TextColorActiveProperty, value);
                this.lblSwitchOn.TextColor = value;
            }
        }

        public static BindableProperty TextColorInactiveProperty = BindableProperty.Create(
            propertyName: nameof(TextColorInactive),
            returnType: typeof(Color),
            declaringType: typeof(CustomSwitch),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).TextColorInactive = (Color)newValue);

        public Color TextColorInactive
        {
            get { return (Color)GetValue(TextColorInactiveProperty); }
            set
            {
                SetValue(TextColorInactiveProperty, value);
                this.lblSwitchOff.TextColor = value;
            }
        }

        /// <summary>
        /// Defaults to true, so a switch without a binding starts in the on state.
        /// </summary>
        public static BindableProperty IsToggledProperty = BindableProperty.Create(
            propertyName: nameof(IsToggled),
            returnType: typeof(bool),
            declaringType: typeof(CustomSwitch),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanging: (bindable, oldValue, newValue) => ((CustomSwitch)bindable).IsToggled = (bool)newValue);

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set
            {
                SetValue(IsToggledProperty, value);
                // Label visibility is refreshed on every assignment, whether it comes from a tap,
                // from code or from a binding.
                this.UpdateUi(value);
            }
        }

        #region Private Methods
        private void InitControl()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The tap assigns through IsToggled instead of flipping the labels directly. This
            // keeps the stored value, the visible label and a two-way bound source in step. For
            // example, tapping a switch that is on sets false and shows lblSwitchOff.
            tapGestureRecognizer.Tapped += (s, e) => this.IsToggled = !this.IsToggled;
            this.grdSwitch.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Keeps exactly one label visible: true shows lblSwitchOn and hides lblSwitchOff, and
        /// false does the reverse.
        /// </summary>
        private void UpdateUi(bool isToogled)
        {
            this.lblSwitchOn.IsVisible = isToogled;
            this.lblSwitchOff.IsVisible = !isToogled;
        }
        #endregion
    }
}
