/*
 * Drives a Bluetooth PIN screen for one of four modes taken from BluetoothPinViewModel: change,
 * set, enter or remove a PIN. The mode sets the title, and the submit button stays untouchable
 * until the edited PIN field holds exactly four digits. While the page is visible and the device
 * is connected, it listens to the connection manager's PIN success and failure events and handles
 * them on the main thread. On success it updates and saves the timer's PIN protection where the
 * mode needs it, then closes the page. Leaving an enter-PIN page without confirming disconnects
 * the device.
 */
using System.Text.RegularExpressions;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views
{
    public partial class BluetoothPinView : BaseContentPage
    {
        public BluetoothPinView(BluetoothPinViewModel model)
        {
            // Set before InitializeComponent so the XAML bindings and the Model property below
            // already see the view model.
            BindingContext = model;
            InitializeComponent();
            // Checked in this order, so if more than one flag were set the first one wins.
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

            // Starts disabled, since the PIN fields have not yet passed the four-digit check.
            btnPin.InputTransparent = true;
        }

        private BluetoothPinViewModel Model => (BluetoothPinViewModel) BindingContext;

        protected override void OnDisappearing()
        {
            // Skips OnSaveData, since this page saves through the data service only on a
            // successful PIN result.
            OnDisappearing(false);
            // An entered PIN that was never confirmed leaves the connection unusable, so it is
            // dropped.
            if (Model.EnterPin && !Model.PinConfirmed)
            {
                Model.ConnectionManagerMobile.Disconnect();
            }
            RemoveEvents();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Model.ConnectionManagerMobile.IsDeviceConnected)
            {
                // Unsubscribing first keeps the handlers from being attached twice when the page
                // appears again.
                RemoveEvents();
                AddEvents();
            }
            else
            {
                DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("connectionFailed"));
                RemoveEvents();
                // With no connection the page closes at once instead of waiting for PIN events.
                EventCloseCurrentPage();
            }
        }

        private void AddEvents()
        {
            Model.ConnectionManagerMobile.PinSuccessful += OnPinSuccessful;
            Model.ConnectionManagerMobile.PinFailed += OnPinFailed;
        }

        private void RemoveEvents()
        {
            Model.ConnectionManagerMobile.PinSuccessful -= OnPinSuccessful;
            Model.ConnectionManagerMobile.PinFailed -= OnPinFailed;
        }

        private void OnPinFailed(object sender, DeviceConnectionEventArgs e)
        {
            // Connection events can arrive off the UI thread, so UI and bound properties are
            // changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("pinFailed"));
                // Clears the new PIN so the user types it again, and ends the processing state.
                Model.NewPin = string.Empty;
                Model.IsProcessing = false;
            });
        }

        private void OnPinSuccessful(object sender, DeviceConnectionEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Only the first matching mode acts; change mode saves nothing locally, while set
                // and remove mode store the timer's new protection state before the toast.
                if (Model.ChangePin)
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("pinChanged"));
                }
                else
                {
                    if (Model.EnterPin)
                    {
                        // Marked before the toast so OnDisappearing, triggered by the close below,
                        // does not disconnect.
                        Model.PinConfirmed = true;
                        await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("pinEntered"));
                    }
                    else
                    {
                        if (Model.SetPin)
                        {
                            Model.SelectedTimer.IsPinProtected = true;
                            Model.DataService.SaveSelectedTimer();
                            await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("pinSet"));
                        }
                        else
                        {
                            if (Model.RemovePin)
                            {
                                Model.SelectedTimer.IsPinProtected = false;
                                Model.DataService.SaveSelectedTimer();
                                await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("pinRemoved"));
                            }
                        }
                    }
                }
                // Processing ends and the page closes in every mode, including when no mode flag
                // is set.
                Model.IsProcessing = false;
                EventCloseCurrentPage();
            });
        }

        private void OnNewPinChanged(object sender, System.EventArgs e)
        {
            var text = txtNewPin.Text;
            var rex = new Regex(@"^[0-9]*$");
            // The pattern allows only digits, and with the length check the button is enabled for
            // exactly four digits: "1234" enables it, "123" or "12a4" disables it.
            if (text.Length == 4 && rex.IsMatch(text))
            {
                btnPin.InputTransparent = false;
            }
            else
            {
                btnPin.InputTransparent = true;
            }
        }

        private void OnOldPinChanged(object sender, System.EventArgs e)
        {
            var text = txtOldPin.Text;
            var rex = new Regex(@"^[0-9]*$");
            // Both PIN fields set the same button, so its state follows whichever field changed
            // last.
            if (text.Length == 4 && rex.IsMatch(text))
            {
                btnPin.InputTransparent = false;
            }
            else
            {
                btnPin.InputTransparent = true;
            }
        }
    }
}
