/*
 * Code-behind for the LAN gateway settings page, bound to a LanGatewaySettingsViewModel that holds
 * the settings, time zones and gateway state. The constructor loads the XAML, sets the binding
 * context, fills the backlight picker and sets the page title, then clears the _initialize flag so
 * later date changes count as user edits. Tap handlers on rows forward input to the matching
 * switch or picker. Text and date edits set HasChanged on the settings. Firmware and PIN buttons
 * open other pages through EventOpenNewPage with FormParameters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TimeZone = Welnodex.V16.Core.Base.TimeZone;
using Const = Welnodex.V16.Core.Interfaces.Utils.Definitions.Const;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LanGatewaySettingsView
    {
        /// <summary>
        /// Stays true until the end of the constructor, so handlers fired while the form is being
        /// built and bound can tell they are not user edits.
        /// </summary>
        private readonly bool _initialize = true;

        public LanGatewaySettingsView(LanGatewaySettingsViewModel model)
        {
            InitializeComponent();
            BindingContext = model;
            // Runs after BindingContext is set, because InitForm reads LanGatewaySettings through
            // Model, which casts BindingContext.
            InitForm();

            PageName = Localisation.Translate("lanGatewaySettings");

            _initialize = false;
        }

        private LanGatewaySettingsViewModel Model => (LanGatewaySettingsViewModel) BindingContext;
        private Core.Interfaces.Common.ILanGatewaySettings LanGatewaySettings => Model.LanGatewaySettings;

        private TimeZone[] TimeZones => Model.TimeZones;

        /// <summary>
        /// Init Form
        /// </summary>
        private void InitForm()
        {
            FillBackLightPicker();
        }

        private void OnTappedTimeMode(object sender, EventArgs e)
        {
            // Tapping anywhere on the row flips the switch, as if the switch itself had been
            // tapped.
            timeMode.IsToggled = !timeMode.IsToggled;
        }

        private void OnTappedAws(object sender, EventArgs e)
        {
            csAws.IsToggled = !csAws.IsToggled;
        }

        private void OnTappedSummerWinterTime(object sender, EventArgs e)
        {
            pkrSommerWinterSwitch.Focus();
            pkrSommerWinterSwitch.Unfocus();
        }

        private void OnTappedFrom(object sender, EventArgs e)
        {
            // Only Focus is called here, whereas several other pickers get Focus followed by
            // Unfocus.
            pkrSummerWinterFrom.Focus();
        }

        private void OnTappedTo(object sender, EventArgs e)
        {
            pkrSummerWinterTo.Focus();
        }

        private void OnTappedTimezone(object sender, EventArgs e)
        {
            pkrTimeZone.Focus();
            pkrTimeZone.Unfocus();
        }

        private void OnTappedFirstDayOfWeek(object sender, EventArgs e)
        {
            pkrFirstWeekday.Focus();
            pkrFirstWeekday.Unfocus();
        }

        private void OnTappedBacklight(object sender, EventArgs e)
        {
            pkrBacklight.Focus();
            pkrBacklight.Unfocus();
        }

        private void FillBackLightPicker()
        {
            LayoutHelper.FillBackLightPicker(pkrBacklight, LanGatewaySettings.DisplayLight);
            // Called after the picker is filled so the view model sets the selected index against
            // items that already exist.
            Model.UpdateSelectedBacklightIndex();
        }

        private void OnStartFirmwareClicked(object sender, EventArgs e)
        {
            // Both the receive and send settings actions go to the firmware update page, so it can
            // read and write the gateway settings itself.
            var pars = new FormParameters
            {
                { PageParameter.Action, Model.ReceiveSettingsAction },
                { PageParameter.SecondAction, Model.SendSettingsAction }
            };

            EventOpenNewPage(PageType.LanGateway, PageFunction.FirmwareUpdate, pars);
        }

        private void OnTextPropertyChanged(object sender, TextChangedEventArgs e)
        {
            // dont do anything when Entry is empty
            if (e.OldTextValue == null)
            {
                return;
            }

            if (Model.LanGatewaySettings != null)
            {
                Model.LanGatewaySettings.HasChanged = true;
            }
        }

        private void OnDatePicked(object sender, DateChangedEventArgs e)
        {
            // Skips date events raised while the constructor is still running, such as the first
            // value coming from the binding.
            if (_initialize)
            {
                return;
            }

            Model.LanGatewaySettings.HasChanged = true;
        }

        private void GPSSearchingButton_OnClicked(object sender, EventArgs e)
        {
            // Raising these notifications makes the bindings on the GPS search state and GPS
            // availability read their values again.
            Model.OnPropertyChanged("IsGPSSearchInProgress");
            Model.OnPropertyChanged("IsGPSAvailable");
        }

        private async void ExportAstroButton_Clicked(object sender, EventArgs e)
        {
            // If no year is chosen yet, the picker gets focus first so the user can pick one.
            if (exportAstroYearPicker.SelectedIndex < 0)
            {
                exportAstroYearPicker.Focus();
                exportAstroYearPicker.Unfocus();
            }

            exportAstroYearPicker.IsEnabled = true;

            // The export runs only once a year is selected; if the picker is still at -1 after the
            // prompt, nothing is exported.
            if (exportAstroYearPicker.SelectedIndex != -1)
            {
                await Model.ExportAstro();
            }
        }

        private async void ExportAstroYear_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Change Pin
        /// </summary>
        private void OnChangePinButtonClicked(object sender, EventArgs e)
        {
            // A gateway that already has a PIN opens the PIN page in change mode; a gateway
            // without one opens it in set mode. Both pass the same system count.
            if (Model.SelectedLanGateway.IsPinProtected)
            {
                var pars = new FormParameters
                {
                    { PageParameter.Modus, PinModus.Change},
                    { PageParameter.SystemCount, Const.LANGATEWAY_SYSTEMCOUNT}
                };

                EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, pars);
            }
            else
            {
                var pars = new FormParameters
                {
                    { PageParameter.Modus, PinModus.Set },
                    { PageParameter.SystemCount, Const.LANGATEWAY_SYSTEMCOUNT }
                };

                EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, pars);
            }
        }

        /// <summary>
        /// Remove Pin
        /// </summary>
        private void OnRemovePinButtonClicked(object sender, EventArgs e)
        {
            // Removing a PIN only makes sense when one is set, so nothing happens for an
            // unprotected gateway.
            if (Model.SelectedLanGateway.IsPinProtected)
            {
                var pars = new FormParameters
                {
                    { PageParameter.Modus, PinModus.Remove},
                    { PageParameter.SystemCount, Const.LANGATEWAY_SYSTEMCOUNT}
                };

                EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, pars);
            }
        }

        private void TxtName_Unfocused(object sender, FocusEventArgs e)
        {
            // A name left empty is given a default when the field loses focus.
            if (string.IsNullOrEmpty(((Entry) sender).Text))
            {
                if (string.IsNullOrEmpty(Model.SelectedLanGateway.SerialNumber))
                {
                    ((Entry) sender).Text = "Talento LGW";
                }
                else
                {
                    // The default name ends with the last four characters of the serial number.
                    // For example, a serial of "AB123456" has length 8, so start is 4 and the
                    // suffix is "3456".
                    int start = Model.SelectedLanGateway.SerialNumber.Length - 4;
                    string serialNumber = Model.SelectedLanGateway.SerialNumber.Substring(start);
                    ((Entry) sender).Text = "Talento LGW " + serialNumber;
                }
            }
        }
    }
}
