/*
 * Drives the Bluetooth PIN page for the selected timer in one of four modes: entering, setting,
 * changing or removing a PIN. The mode comes from the Modus page parameter and becomes four flags,
 * exactly one of which is true for a known mode. PinCommand runs VerifyPin, which marks the page
 * as processing and passes the PIN values to the ConnectionManagerMobile singleton according to
 * the active flag.
 */
using System.Security.Cryptography;
using System.Windows.Input;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Xamarin.Forms;
using Unity;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class BluetoothPinViewModel : BaseViewModel
    {
        private bool _changePin;
        private ConnectionManagerMobile _connectionManagerMobile;
        private bool _enterPin;
        private bool _isProcessing;
        private string _newPin;
        private string _oldPin;
        private ICommand _pinCommand;
        private bool _removePin;
        private bool _setPin;

        public BluetoothPinViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) : base(container, dataService, null)
        {
            // Captured once at construction, so a later change of DataService.SelectedTimer is not
            // followed.
            SelectedTimer = DataService.SelectedTimer;
            SetPinModus(parameters);
        }

        public ITimer SelectedTimer { get; }

        /// <summary>
        /// Fetches ConnectionManagerMobile.Instance on first use and keeps it in the field.
        /// </summary>
        public ConnectionManagerMobile ConnectionManagerMobile => _connectionManagerMobile ?? (_connectionManagerMobile = ConnectionManagerMobile.Instance);

        public bool SetPin
        {
            get => _setPin;
            set
            {
                _setPin = value;
                OnPropertyChanged(nameof(SetPin));
            }
        }

        public bool RemovePin
        {
            get => _removePin;
            set
            {
                _removePin = value;
                OnPropertyChanged(nameof(RemovePin));
            }
        }

        public bool ChangePin
        {
            get => _changePin;
            set
            {
                _changePin = value;
                OnPropertyChanged(nameof(ChangePin));
            }
        }

        public bool EnterPin
        {
            get => _enterPin;
            set
            {
                _enterPin = value;
                OnPropertyChanged(nameof(EnterPin));
            }
        }

        public string NewPin
        {
            get => _newPin;
            set
            {
                _newPin = value;
                OnPropertyChanged(nameof(NewPin));
            }
        }

        public string OldPin
        {
            get => _oldPin;
            set
            {
                // Values of five or more characters are dropped and the old value is kept, but the
                // change is raised anyway so that a bound entry re-reads the kept value. For
                // example, typing a fifth digit after 1234 leaves 1234.
                if (value.Length < 5)
                {
                    _oldPin = value;
                }

                OnPropertyChanged(nameof(OldPin));
            }
        }

        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                _isProcessing = value;
                OnPropertyChanged(nameof(IsProcessing));
            }
        }

        public bool PinConfirmed { get; set; }

        public ICommand PinCommand => _pinCommand ?? (_pinCommand = new Command<object>(VerifyPin));

        private void VerifyPin(object obj)
        {
            // An empty NewPin, or a request that is already running, is ignored, so repeated taps
            // send nothing.
            if (string.IsNullOrEmpty(NewPin) || IsProcessing)
            {
                return;
            }

            IsProcessing = true;
            // The checks run in this order and the first true flag wins.
            if (EnterPin)
            {
                ConnectionManagerMobile.ConfirmBlePin(NewPin);
                return;
            }

            if (ChangePin || SetPin)
            {
                // Setting and changing share one call, and OldPin is passed as it stands, which is
                // null if it was never entered.
                ConnectionManagerMobile.ChangeBlePin(NewPin, OldPin);
                return;
            }

            if (RemovePin)
            {
                ConnectionManagerMobile.RemoveBlePin(NewPin);
            }
        }

        private void SetPinModus(FormParameters parameters)
        {
            // All flags are cleared first so that only the one chosen below is true. A modus that
            // matches no case leaves all four false, and VerifyPin then sends nothing.
            ChangePin = false;
            SetPin = false;
            EnterPin = false;
            RemovePin = false;
            PinConfirmed = false;
            switch ((PinModus) parameters.Parameters[PageParameter.Modus])
            {
                case PinModus.Change:
                    ChangePin = true;
                    break;
                case PinModus.Enter:
                    EnterPin = true;
                    break;
                case PinModus.Set:
                    SetPin = true;
                    break;
                case PinModus.Remove:
                    RemovePin = true;
                    break;
            }
        }
    }
}
