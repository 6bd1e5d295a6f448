/*
 * Shows one LAN gateway on a details page. The constructor reads the gateway id from the page
 * parameters and makes it the data service's selected gateway. It then subscribes to connection
 * errors, firmware-update notices and data-service property changes. Most bindable properties read
 * through DataService.SelectedLanGateway on every access, so they follow whatever gateway is
 * selected, and UpdateLanGatewayBindings re-announces them when the selection changes. Errors,
 * firmware notices and error-level status events become timed entries in InfoMessages through
 * SetNotificationMessage. RemoveEvents detaches the three subscribed handlers and should be called
 * before the view model is dropped, so the data service and connection stop calling into it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Helper;
using Unity;
using Xamarin.Forms;
using Design = Welnodex.V16.Mobile.Definitions.Design;
using System.ComponentModel;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Interfaces;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class LanGatewayDetailsViewModel : BaseViewModel
    {
        private int _backlightIndex;
        private ObservableCollection<TimedInfoMessage> _infoMessages;
        private bool _isLoading;
        private bool _isTransmitting;
        private string _lanGatewayBluetoothAddress;
        private string _pin;
        private string _statusMessage;
        private bool _syncDateTime;
        private string _syncProgress;
        /// <summary>
        /// Plain public fields, not constants: OFF keeps the int default of 0, and ON is 1.
        /// </summary>
        public int BACKLIGHT_INDEX_OFF;
        public int BACKLIGHT_INDEX_ON = 1;
        
        public LanGatewayDetailsViewModel(IUnityContainer container, IDataService dataService,
            FormParameters parameters) : base(container, dataService, parameters)
        {


            Logger.Write(Level.Debug,
                $"{nameof(LanGatewayDetailsViewModel)}->{nameof(LanGatewayDetailsViewModel)}: {container} {dataService} {parameters}");
            InfoMessages = new ObservableCollection<TimedInfoMessage>();

            // The page must pass a boxed Guid under PageParameter.LanGatewayId; the unboxing cast
            // throws for any other type and for null.
            var lanGatewayId = (Guid) (parameters.Parameters[PageParameter.LanGatewayId]);
            Logger.Write(Level.Debug,
                $"{nameof(LanGatewayDetailsViewModel)}->{nameof(LanGatewayDetailsViewModel)}: {lanGatewayId}");

            // This runs before any property reads SelectedLanGateway, because every gateway-backed
            // property depends on this selection.
            DataService.SetSelectedLanGateway(lanGatewayId);
            
            // These two handlers are attached here and detached again in RemoveEvents.
            ConnectionManagerMobile.ConnectionManager.LanConnection.ConnectionError += OnConnectionError;
            ConnectionManagerMobile.ConnectionManager.LanConnection.FirmwareUpdateAvailable +=
                OnFirmwareUpdateAvailable;
            
            // This is subscribed only after the selection above, so a synchronous change notice
            // from that call is not handled here.
            DataService.PropertyChanged += OnDataServicePropertyChanged;
         }

        public ILanGateway SelectedLanGateway => DataService.SelectedLanGateway;
        public ConnectionManagerMobile ConnectionManagerMobile => Common.ConnectionManagerMobile.Instance;

        public ILanConnection LanConnection => ConnectionManagerMobile.ConnectionManager.LanConnection;

        /// <summary>
        /// Forwards to the base class's DataService. Because it hides the inherited member, code
        /// holding a BaseViewModel reference reads the base property instead.
        /// </summary>
        public IDataService DataService => base.DataService;

        #region public

        /// <summary>
        /// This is false when no gateway is selected, as well as when the gateway reports it is not
        /// up to date.
        /// </summary>
        public bool TransmissionUpToDate => SelectedLanGateway?.IsDeviceUpToDate ?? false;

        public string Pin
        {
            get => _pin;
            set
            {
                if (_pin != value)
                {
                    _pin = value;
                    OnPropertyChanged("Pin");
                }
            }
        }
        

        public bool IsTransmitting
        {
            get => _isTransmitting;
            set
            {
                // Unlike Pin, this raises PropertyChanged on every set, even when the value is
                // unchanged; IsLoading behaves the same way.
                _isTransmitting = value;
                OnPropertyChanged(nameof(IsTransmitting));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        
        /// <summary>
        /// Falls back to the translated "unknown" text when the gateway, its settings or its timer
        /// list is missing. With three connected timers the result is "3".
        /// </summary>
        public string TimerCount
        {
            get
            {
                var timerCount = Localisation.Translate("unknown");
                if (SelectedLanGateway?.LanGatewaySettings?.ConnectedTimers != null)
                {
                    timerCount = SelectedLanGateway.LanGatewaySettings.ConnectedTimers.Count.ToString();
                }

                return timerCount;
            }
        }
        
        
        public string OnlineStateText
        {
            get
            {
                // A selected gateway is required here. The text reads offline only when both the
                // LAN and the AWS flags are false; either flag alone counts as online.
                if (!SelectedLanGateway.LanOnlineState && !SelectedLanGateway.AwsOnlineState)
                {
                    
                    return Localisation.Translate("offline");
                }

                return Localisation.Translate("online");
            }
        }

        public Color OnlineStateColor
        {
            get
            {
                // Uses the same both-flags-false rule as OnlineStateText, so the colour and the
                // text always agree.
                if (!SelectedLanGateway.LanOnlineState && !SelectedLanGateway.AwsOnlineState)
                {
                    return Design.LanGatewayOfflineColor;
                }

                return Design.LanGatewayOnlineColor;
            }
        }

        /// <summary>
        /// Like OnlineStateText, this dereferences SelectedLanGateway without a null check, so a
        /// gateway must be selected.
        /// </summary>
        public bool PinIsNullOrEmpty => string.IsNullOrEmpty(SelectedLanGateway.Pin);

        public ObservableCollection<TimedInfoMessage> InfoMessages
        {
            get => _infoMessages;
            set
            {
                _infoMessages = value;
                OnPropertyChanged("InfoMessages");
            }
        }

        public bool IsBeforeFirstConnection
        {
            // This is true when no gateway is selected, or when its properties or settings have
            // not been filled yet.
            get => SelectedLanGateway == null
                ? true
                : SelectedLanGateway?.LanGatewayProperties == null || SelectedLanGateway?.LanGatewaySettings == null
                    ? true
                    : false;
        }

        public int BacklightIndex
        {
            get => _backlightIndex;
            set
            {
                if (_backlightIndex != value)
                {
                    _backlightIndex = value;
                    // An index of -1 is stored and announced, but it does not change the gateway
                    // settings.
                    if (value != -1)
                    {
                        // ElementAt picks the entry by position, so this index depends on the
                        // order of Const.BacklightStates. An index past the end throws.
                        var backlight = Const.BacklightStates.ElementAt(value).Value;
                        if (SelectedLanGateway?.LanGatewaySettings != null &&
                            SelectedLanGateway.LanGatewaySettings.DisplayLight != backlight)
                        {
                            SelectedLanGateway.LanGatewaySettings.DisplayLight = backlight;
                        }
                    }

                    // This is raised for every new index, including -1 and the case where no
                    // settings exist to update.
                    OnPropertyChanged(nameof(BacklightIndex));
                }
            }
        }

        #endregion

        #region binding

        public string SyncProgress
        {
            get => _syncProgress;
            set
            {
                _syncProgress = value;
                OnPropertyChanged("SyncProgress");
            }
        }

        public bool SyncDateTime
        {
            get => _syncDateTime;
            set
            {
                if (_syncDateTime == value)
                {
                    return;
                }

                _syncDateTime = value;
                OnPropertyChanged("SyncDateTime");
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }


        public string LanGatewayBluetoothAddress
        {
            get => _lanGatewayBluetoothAddress;
            set
            {
                _lanGatewayBluetoothAddress = value;
                OnPropertyChanged("LanGatewayBluetoothAddress");
            }
        }

        #endregion
        private void OnConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            // Connection errors stay visible for 4000 ms.
            SetNotificationMessage(Level.Error, e.Message, 4000);
        }

        public override void RemoveEvents()
        {
            DataService.PropertyChanged -= OnDataServicePropertyChanged;
            ConnectionManagerMobile.ConnectionManager.LanConnection.ConnectionError -= OnConnectionError;
            ConnectionManagerMobile.ConnectionManager.LanConnection.FirmwareUpdateAvailable -=
                OnFirmwareUpdateAvailable;
        }

        private void OnFirmwareUpdateAvailable(object sender, FirmwareUpdateAvailableEventArgs e)
        {
            // The sender is expected to be an ITalentoDevice, because its BluetoothName is the
            // prefix of the message.
            var device = sender as ITalentoDevice;
            // The text is built as "<BluetoothName>: <DeviceName> - " followed by the translated
            // template filled with the current and server versions. It stays visible for 10000 ms.
            var message = e.DeviceName + " - ";
            message += string.Format(Localisation.Translate("firmwareUpdateAvailable"), e.CurrentVersion,
                    e.ServerVersion);
            SetNotificationMessage(Level.Warning, device.BluetoothName + ": " + message, 10000);
        }
        

        public Task<ConnectionResult> ReceiveTimerData(string pin)
        {
            // Requires a selected gateway with a NetConfig. Its address, port and MAC address are
            // passed together with the pin, and the resulting task is returned without being
            // awaited.
            return ConnectionManagerMobile.ConnectionManager.LanConnection.ReceiveSettings(
                SelectedLanGateway.NetConfig.GetAddress(), SelectedLanGateway.NetConfig.Port,
                SelectedLanGateway.NetConfig.MacAddress, pin);
        }


        #region connectionstatus

         private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
         {
             try
             {
                 // Only error-level status events produce a notification. All other levels are
                 // ignored.
                 if (e.Level == Level.Error)
                 {
                     var message = new StringBuilder();
                     if (!string.IsNullOrEmpty(e.DeviceName))
                     {
                         message.Append(e.DeviceName).Append(" - ");
                     }

                     // Translates each message in place in the event's own array. An entry is
                     // replaced only when its translation is non-empty and does not start with
                     // "[". For example, DeviceName "T1" with two translatable keys gives "T1 -
                     // <first> <second>".
                     for (var i = 0; i < e.Messages.Length; i++)
                     {
                         var message1 = Localisation.Translate(e.Messages[i]);
                         if (!string.IsNullOrEmpty(message1) && !message1.StartsWith("["))
                         {
                             e.Messages[i] = message1;
                         }
                     }

                     message.Append(string.Join(" ", e.Messages));
                     Logger.Write(Level.Debug,
                         $"{nameof(ConnectionManagerMobile)}=>{nameof(OnConnectionStatus)}: {message}");
                     SetNotificationMessage(e.Level, message.ToString(), 4000);
                 }
             }
             catch (Exception exception)
             {
                 Logger.Write(Level.Error,
                     $"{nameof(ConnectionManagerMobile)}=>{nameof(OnConnectionStatus)}: {exception}");
             }
         }

        #endregion
        public void SetNotificationMessage(Level level, string message, int timeout = 4000)
        {
            Logger.Write(Level.Debug,
                $"{nameof(LanGatewayDetailsViewModel)}=>{nameof(SetNotificationMessage)}: Show notification - {ApplicationSettings.Instance.ShowNotification}");
            // Nothing is added when notifications are turned off in ApplicationSettings.
            if (ApplicationSettings.Instance.ShowNotification)
            {
                // InfoMessages is bound to the UI, so it is changed on the main thread. The add
                // runs later, not before this method returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Each message receives InfoMessages and its timeout, and its timer is started
                    // before the message is added.
                    InfoMessages.Add(new TimedInfoMessage(level, message, InfoMessages, timeout).StartTimer());
                });
            }
        }

        /// <summary>
        /// Because this is async void, exceptions from SetLanPin cannot be caught by a caller. Pin
        /// is cleared only after the call completes, and it is not cleared if the call throws.
        /// </summary>
        private async void HandleConfirmPin()
        {
            await ConnectionManagerMobile.SetLanPin(Pin, Core.Interfaces.Utils.Definitions.Const.LANGATEWAY_SYSTEMCOUNT.ToString());
            Pin = "";
        }


        public void UpdateLanGatewayBindings()
        {
            // Only these two properties are re-announced. Values such as OnlineStateText or
            // PinIsNullOrEmpty refresh only when something else asks for them.
            OnPropertyChanged(nameof(SelectedLanGateway));
            OnPropertyChanged(nameof(TimerCount));
        }

        public void OnDataServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DataService.SelectedLanGateway)))
            {
                UpdateLanGatewayBindings();
            }
        }


        public void UpdateConnectionReferences()
        {
            // Registers this instance with the connection manager, replacing any view model
            // registered before.
            ConnectionManagerMobile.ViewModel = this;
        }
    }
}
