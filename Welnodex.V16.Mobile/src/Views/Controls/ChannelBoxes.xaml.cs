/*
 * Shows one channel's name and relay status, plus four buttons for choosing its running mode:
 * Auto, Override, FixedOn and FixedOff. Assigning Channel, directly or through a binding, copies
 * the channel's name, state and relay status into the other bindable properties, sets the status
 * image and restyles the four buttons. A click gives the clicked button the in-progress style,
 * writes the new state onto the channel object and raises StateChanged with the old and new state.
 * The selected look returns only when UpdateFormButtonStyle runs again, for example through a new
 * Channel assignment. Two counter-reset actions pass the current channel out through plain
 * EventHandler fields.
 */
using System;

using Xamarin.Forms;

using XLabs;
using XLabs.Forms.Controls;

using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Helper;

using XLabs.Enums;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class ChannelBox : ContentView
    {
        #region [ - Bindable Properties - ]

        /// <summary>
        /// StateChanged carries the previous and the requested state; the two reset handlers are
        /// public fields rather than events and receive the channel as sender with null event
        /// arguments.
        /// </summary>
        public event EventHandler<ChannelStateEventArgs> StateChanged;
        public EventHandler ResetServiceChannelCounter;
        public EventHandler ResetTotalChannelCounter;

        /// <summary>
        /// The default value is one Channel(0, 0) instance, created once for the static property
        /// and shared by every ChannelBox until a channel is assigned.
        /// </summary>
        public static BindableProperty ChannelProperty = 
            BindableProperty.Create<ChannelBox, IChannel>(ctrl => ctrl.Channel, new Channel(0, 0), BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ChannelBox)bindable).Channel = newValue);


        public BindableProperty ChannelNameProperty =
            BindableProperty.Create<ChannelBox, string>(ctrl => ctrl.ChannelName, string.Empty, BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ChannelBox)bindable).ChannelName = newValue);

        public BindableProperty RelaisStatusProperty =
            BindableProperty.Create<ChannelBox, bool>(ctrl => ctrl.RelaisStatus, false, BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ChannelBox)bindable).RelaisStatus = newValue);


        public BindableProperty RunningTypeProperty =
            BindableProperty.Create<ChannelBox, ChannelStateType>(ctrl => ctrl.RunningType, ChannelStateType.Auto,
                BindingMode.TwoWay,
                propertyChanging: (bindable, oldValue, newValue) => ((ChannelBox)bindable).RunningType = newValue);
        #endregion

        public ChannelBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each access looks the style up again in the application resources through
        /// App.GetResource with a Const key.
        /// </summary>
        private static Style ButtonDefaultStyle => App.GetResource<Style>(Const.STYLE_INACTIVE);
        private static Style ButtonSelectedStyle => App.GetResource<Style>(Const.STYLE_ACTIVE);
        private static Style ButtonInProgressStyle => App.GetResource<Style>(Const.STYLE_IN_PROGRESS);


        public IChannel Channel
        {
            get => (IChannel)GetValue(ChannelProperty);
            set
            {
                // Any exception in these steps is caught and discarded; with a null value, for
                // example, SetValue has already stored null before value.State throws, and the
                // visuals keep their previous state.
                try
                {
                    // The lock on this instance makes concurrent Channel assignments run one at a
                    // time, so the derived properties and visuals are updated from a single
                    // channel.
                    lock (this)
                    {
                        SetValue(ChannelProperty, value);
                        // State is read once and reused for both RunningType and the button
                        // styling, so both see the same value.
                        ChannelStateType stateType = value.State;
                        RunningType = stateType;
                        ChannelName = value.DefaultName;
                        RelaisStatus = value.RelaisStatus;
                        UpdateStatusImage(value.RelaisStatus);
                        // The headline grid becomes visible once a channel has been assigned.
                        grdHeadline.IsVisible = true;

                        UpdateFormButtonStyle(stateType);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public string ChannelName
        {
            get => (string)GetValue(ChannelNameProperty);
            set
            {
                SetValue(ChannelNameProperty, value);
                lblChannelName.Text = value;
            }
        }

        /// <summary>
        /// RunningType and RelaisStatus only store their values and touch no child element; the
        /// visuals follow from the Channel setter instead.
        /// </summary>
        public ChannelStateType RunningType
        {
            get => (ChannelStateType)GetValue(RunningTypeProperty);
            set
            {
                SetValue(RunningTypeProperty, value);
            }
        }


        public bool RelaisStatus
        {
            get => (bool)GetValue(RelaisStatusProperty);
            set
            {
                SetValue(RelaisStatusProperty, value);
            }
        }

        /// <summary>
        /// Enables or disables only the four mode buttons; the counter-reset controls are left as
        /// they are.
        /// </summary>
        public void SetButtonsEnabled(bool enabled)
        {
            btnAuto.IsEnabled = enabled;
            btnOverride.IsEnabled = enabled;
            btnFixOn.IsEnabled = enabled;
            btnFixOff.IsEnabled = enabled;
        }

        private void ResetTotalCounterClicked(object sender, EventArgs e)
        {
            ResetTotalChannelCounter?.Invoke(Channel, null);
        }

        private void ResetServiceCounterClicked(object sender, EventArgs e)
        {
            this.ResetServiceChannelCounter?.Invoke(Channel, null);
        }


        /// <summary>
        /// The status image depends on relay status alone: true shows the closed-switch image and
        /// false the open one, both in their inactive variants.
        /// </summary>
        private void UpdateStatusImage(bool status)
        {
            imgStatus.Source = status
                ? ImageHelper.SOURCE_SWITCH_CLOSED_INACTIVE
                : ImageHelper.SOURCE_SWITCH_OPEN_INACTIVE;
        }

        /// <summary>
        /// Example: FixedOn gives btnFixOn the active style and the other three buttons the
        /// inactive one, then switches in the FixOn active icon while the others get inactive
        /// icons.
        /// </summary>
        public void UpdateFormButtonStyle(ChannelStateType stateType)
        {
            Style style = stateType == ChannelStateType.Auto ? ButtonSelectedStyle : ButtonDefaultStyle;
            UpdateButtonStyle(btnAuto, style);

            style = stateType == ChannelStateType.Override ? ButtonSelectedStyle : ButtonDefaultStyle;
            UpdateButtonStyle(btnOverride, style);

            style = stateType == ChannelStateType.FixedOn ? ButtonSelectedStyle : ButtonDefaultStyle;
            UpdateButtonStyle(btnFixOn, style);

            style = stateType == ChannelStateType.FixedOff ? ButtonSelectedStyle : ButtonDefaultStyle;
            UpdateButtonStyle(btnFixOff, style);

            UpdateImageSources(stateType);
        }

        /// <summary>
        /// Exactly one button gets its active icon; a state outside these four cases leaves every
        /// icon as it was.
        /// </summary>
        private void UpdateImageSources(ChannelStateType runningType)
        {
            switch (runningType)
            {
                case ChannelStateType.Auto:
                    UpdateButtonSource(btnAuto, ImageHelper.SOURCE_MANUAL_AUTO_ACTIVE);
                    UpdateButtonSource(btnOverride, ImageHelper.SOURCE_MANUAL_OVERRIDE_INACTIVE);
                    UpdateButtonSource(btnFixOn, ImageHelper.SOURCE_MANUAL_FIXON_INACTIVE);
                    UpdateButtonSource(btnFixOff, ImageHelper.SOURCE_MANUAL_FIXOFF_INACTIVE);
                    break;

                case ChannelStateType.Override:
                    UpdateButtonSource(btnAuto, ImageHelper.SOURCE_MANUAL_AUTO_INACTIVE);
                    UpdateButtonSource(btnOverride, ImageHelper.SOURCE_MANUAL_OVERRIDE_ACTIVE);
                    UpdateButtonSource(btnFixOn, ImageHelper.SOURCE_MANUAL_FIXON_INACTIVE);
                    UpdateButtonSource(btnFixOff, ImageHelper.SOURCE_MANUAL_FIXOFF_INACTIVE);
                    break;

                case ChannelStateType.FixedOn:
                    UpdateButtonSource(btnAuto, ImageHelper.SOURCE_MANUAL_AUTO_INACTIVE);
                    UpdateButtonSource(btnOverride, ImageHelper.SOURCE_MANUAL_OVERRIDE_INACTIVE);
                    UpdateButtonSource(btnFixOn, ImageHelper.SOURCE_MANUAL_FIXON_ACTIVE);
                    UpdateButtonSource(btnFixOff, ImageHelper.SOURCE_MANUAL_FIXOFF_INACTIVE);
                    break;

                case ChannelStateType.FixedOff:
                    UpdateButtonSource(btnAuto, ImageHelper.SOURCE_MANUAL_AUTO_INACTIVE);
                    UpdateButtonSource(btnOverride, ImageHelper.SOURCE_MANUAL_OVERRIDE_INACTIVE);
                    UpdateButtonSource(btnFixOn, ImageHelper.SOURCE_MANUAL_FIXON_INACTIVE);
                    UpdateButtonSource(btnFixOff, ImageHelper.SOURCE_MANUAL_FIXOFF_ACTIVE);
                    break;

            }
        }

        /// <summary>
        /// Copies the style's values by setter position instead of applying the Style itself, so
        /// each style used here must list exactly these seven setters in this order with these
        /// value types: BackgroundColor, Orientation, FontAttributes, FontSize, TextColor,
        /// IconBackgroundColor, BorderColor; fewer setters fail on the index and a different order
        /// fails on the cast.
        /// </summary>
        private void UpdateButtonStyle(CustomIconButton btn, Style style)
        {
            btn.BackgroundColor = (Color)style.Setters[0].Value;
            btn.Orientation = (ImageOrientation)style.Setters[1].Value;
            btn.FontAttributes = (FontAttributes)style.Setters[2].Value;
            btn.FontSize = (double)style.Setters[3].Value;
            btn.TextColor = (Color)style.Setters[4].Value;
            btn.IconBackgroundColor = (Color)style.Setters[5].Value;
            btn.BorderColor = (Color)style.Setters[6].Value;
        }

        /// <summary>
        /// Expects the button's current Source to be a FileImageSource with a file set; the source
        /// is replaced only when the file name differs, so an unchanged icon is not reassigned.
        /// </summary>
        private void UpdateButtonSource(CustomIconButton btn, FileImageSource src)
        {
            FileImageSource current = (FileImageSource)btn.Source;
            if (!current.File.Equals(src.File))
            {
                btn.Source = src;
            }
        }

        /// <summary>
        /// The previous state is captured before the write, so the event reports the transition,
        /// for example Auto to FixedOff.
        /// </summary>
        private async void ButtonClicked(object sender, ChannelStateType type)
        {
            ChannelStateType previousType = Channel.State;
            // The state is set on the channel object itself rather than through SetValue, so
            // RunningType and the button visuals do not change here.
            Channel.State = type;
            this.StateChanged?.Invoke(this, new ChannelStateEventArgs(previousType, type));
        }

        /// <summary>
        /// Each click handler first applies the in-progress style to the clicked button; that look
        /// stays until UpdateFormButtonStyle overwrites the button's individual properties.
        /// </summary>
        private void BtnAuto_OnClicked(object sender, EventArgs e)
        {
            (sender as CustomIconButton).Style = ButtonInProgressStyle;
            ButtonClicked(sender, ChannelStateType.Auto);
        }

        private void BtnOverride_OnClicked(object sender, EventArgs e)
        {
            (sender as CustomIconButton).Style = ButtonInProgressStyle;
            ButtonClicked(sender, ChannelStateType.Override);
        }

        private void BtnFixOn_OnClicked(object sender, EventArgs e)
        {
            (sender as CustomIconButton).Style = ButtonInProgressStyle;
            ButtonClicked(sender, ChannelStateType.FixedOn);
        }

        private void BtnFixOff_OnClicked(object sender, EventArgs e)
        {
            (sender as CustomIconButton).Style = ButtonInProgressStyle;
            ButtonClicked(sender, ChannelStateType.FixedOff);
        }
    }
}
