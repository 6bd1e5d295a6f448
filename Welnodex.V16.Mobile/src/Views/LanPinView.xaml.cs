/*
 * Code-behind for a PIN entry page whose title reflects whether the bound model is changing,
 * setting, entering or removing a PIN. The confirm button ignores taps until the old or new PIN
 * field holds exactly four digits. Verification is delegated to the model. Leaving a PIN-protected
 * LAN gateway's page with no PIN stored closes all pages.
 */
using System;
using System.Text.RegularExpressions;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LanPinView : BaseContentPage
    {
        public LanPinView(LanPinViewModel model)
        {
            // The binding context is assigned before InitializeComponent, so Model already
            // resolves when the flags below are read.
            BindingContext = model;
            InitializeComponent();

            // The first true flag, checked in the order change, set, enter, remove, picks the
            // title; if none is set, PageName keeps its existing value.
            if (Model.ChangePin)
            {
                PageName = Localisation.Translate("changePin");
            }
            else if (Model.SetPin)
            {
                PageName = Localisation.Translate("setPin");
            }
            else if (Model.EnterPin)
            {
                PageName = Localisation.Translate("insertPin");
            }
            else if (Model.RemovePin)
            {
                PageName = Localisation.Translate("removePin");
            }

            // The button starts ignoring taps until one of the PIN text handlers sees a valid
            // four-digit value.
            btnPin.InputTransparent = true;
        }

        private LanPinViewModel Model => (LanPinViewModel) BindingContext;

        protected override void OnDisappearing()
        {
            OnDisappearing(false);

            // Pages are closed only when the system count differs from the LAN gateway constant,
            // the selected timer is a LAN timer, the gateway is PIN protected, and neither a
            // temporary nor a stored PIN exists.
            if (Model.SystemCount != Const.LANGATEWAY_SYSTEMCOUNT && Model.SelectedTimer.IsLanTimer &&
                Model.SelectedLanGateway.IsPinProtected)
            {
                if (string.IsNullOrEmpty(Model.SelectedLanGateway.TemporaryPin) &&
                    string.IsNullOrEmpty(Model.SelectedLanGateway.Pin))
                {
                    EventCloseAllPages();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void OnNewPinChanged(object sender, EventArgs e)
        {
            var value = txtNewPin.Text;
            // The pattern accepts only ASCII digits, and the length check fixes the count at four:
            // "1234" enables the button, while "12a4" or "123" leaves it disabled.
            Regex r = new Regex("^[0-9]*$");

            if (value.Length == 4 && r.IsMatch(value))
            {
                btnPin.InputTransparent = false;
            }
            else
            {
                btnPin.InputTransparent = true;
            }
        }

        /// <summary>
        /// This shares one button with the new-PIN handler, so the button state follows whichever
        /// field changed last.
        /// </summary>
        private void OnOldPinChanged(object sender, EventArgs e)
        {
            var value = txtOldPin.Text;
            Regex r = new Regex("^[0-9]*$");
            if (value.Length == 4 && r.IsMatch(value))
            {
                btnPin.InputTransparent = false;
            }
            else
            {
                btnPin.InputTransparent = true;
            }
        }

        private void OnTappedKeepPin(object sender, EventArgs e)
        {
            csKeepPin.IsToggled = !csKeepPin.IsToggled;
        }

        private async void OnPinButtonClicked(object sender, EventArgs e)
        {
            // On success the page closes only when the model has no gateway name; otherwise it
            // stays open.
            if (await Model.VerifyPin(sender))
            {
                if (string.IsNullOrEmpty(Model.LanGatewayName))
                {
                    EventCloseCurrentPage();
                }
            }
            else
            {
                await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("pinFailed"));
                // A failed check alerts the user and clears the new PIN. This also lets the user
                // type the PIN again.
                Model.NewPin = string.Empty;
            }

            // IsProcessing is cleared after both the success and the failure outcome.
            Model.IsProcessing = false;
        }
    }
}
