/*
 * Wraps one shared connection manager for the mobile app: Initialize builds the single instance
 * around Bluetooth, LAN and AWS connections taken from the Unity container, and the view model
 * then drives Connect, PIN, transfer and CleanUp calls through it. Handlers on the inner manager
 * are attached only for the operation in progress and detached when it finishes, fails or is
 * stopped. Each handler forwards its event to this class's own event of the same kind, often after
 * updating a connecting or progress flag. Flag changes are pushed to the current ViewModel through
 * OnPropertyChanged. Connect needs ViewModel set, PIN handling needs Timer set, and CleanUp clears
 * both.
 */
using System;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base.Connection.Timer.Manager;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Extensions;
using Welnodex.V16.Mobile.ViewModels;
using Unity;
namespace Welnodex.V16.Mobile.Common
{
    public class ConnectionManagerMobile
    {
        /// <summary>
        /// Used by OnTimerConnectionFailed, which calls RebootBLEAdapter on it.
        /// </summary>
        private readonly RebootBLEAdapterMobile _rebootBLEAdapterMobile = new RebootBLEAdapterMobile();

        #region variables

        private ITimer _timer;
        private bool _inProgress;
        private bool _isTimerConnecting;
        private bool _isExtensionConnecting;

        #endregion

        #region properties

        public ITimer Timer
        {
            get => _timer;
            // An assignment is dropped when old and new are both null, or when the new timer's
            // TimerID equals the current one's, so a different object for the same timer leaves
            // the existing object in place.
            set
            {
                if (_timer == null && value == null)
                    return;
                if (_timer != null && _timer.TimerID.Equals(value?.TimerID))
                    return;
                _timer = value;
            }
        }

        public bool IsTimerInBootloader => Timer?.IsBootloaderActive ?? false;

        public bool IsDeviceOnline => Timer?.OnlineState ?? false;

        /// <summary>
        /// False when ConnectionManager is null; otherwise the inner manager answers for the
        /// current timer's Id.
        /// </summary>
        public bool IsDeviceConnected => ConnectionManager?.IsDeviceConnected(Timer?.Id ?? Guid.Empty) ?? false;

        public bool InProgress
        {
            get => _inProgress;
            set
            {
                // Notifies only on a real change, and only when a ViewModel is attached.
                if (_inProgress == value)
                    return;
                _inProgress = value;
                ViewModel?.OnPropertyChanged(nameof(InProgress));
            }
        }

        public bool IsTimerConnecting
        {
            get => _isTimerConnecting;
            set
            {
                // Unlike the other flags this notifies on every set, and it also refreshes
                // IsDeviceConnected, which is computed and has no setter of its own to raise that
                // change.
                _isTimerConnecting = value;
                ViewModel?.OnPropertyChanged(nameof(IsTimerConnecting));
                ViewModel?.OnPropertyChanged(nameof(IsDeviceConnected));
            }
        }

        /// <summary>
        /// Set true by OnTimerConnectionFailed.
        /// </summary>
        public bool IsTimerConnectionFailed { get; private set; }

        public BaseViewModel ViewModel { get; set; }

        private IDataService DataService { get; set; }

        public IConnectionManagerNew ConnectionManager { get; set; }

        /// <summary>
        /// True while CleanUp runs, from before its handler removal until Timer is cleared.
        /// </summary>
        public bool IsCleaningUpBluetoothConnection { get; private set; }

        public bool IsExtensionConnecting 
        {
            get => _isExtensionConnecting;
            set
            {
                // Compares through the property getter, so setting the current value raises no
                // notification.
                if (IsExtensionConnecting == value)
                    return;
                _isExtensionConnecting = value;
                ViewModel?.OnPropertyChanged(nameof(IsExtensionConnecting));
            } 
        }

        #endregion

        #region public singleton functions

        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        public static ConnectionManagerMobile Instance { get; private set; }

        /// <summary>
        /// Only the first call builds the instance; later calls return without using their
        /// arguments. The named connections are resolved once to build the inner manager and again
        /// for the DataService subscriptions.
        /// </summary>
        public static void Initialize(IDataService dataService, IUnityContainer container)
        {
            if (Instance == null)
            {
                Instance = new ConnectionManagerMobile
                {
                    DataService = dataService,
                    ConnectionManager = new ConnectionManagerNew(
                        dataService,
                        container.Resolve<ITimerConnectionNew>(Const.BLUETOOTH_TIMER),
                        container.Resolve<ILanConnection>(Const.LAN_TIMER),
                        container.Resolve<IAwsConnection>(Const.AWS_TIMER))
                };

                Instance.DataService.SubscribeToBluetoothConnection(container.Resolve<ITimerConnectionNew>(Const.BLUETOOTH_TIMER));
                Instance.DataService.SubscribeToLanConnection(container.Resolve<ILanConnection>(Const.LAN_TIMER));
                Instance.DataService.SubscribeToAwsConnection(container.Resolve<IAwsConnection>(Const.AWS_TIMER));
                // Starts with extensions on; Connect overwrites this from the firmware device on
                // each call.
                Instance.ConnectionManager.UseChannelExtensions = true;
            }
        }

        #endregion

        #region events

        public event EventHandler<DeviceConnectionEventArgs> TimerConnected;
        public event EventHandler<DeviceConnectionEventArgs> TimerConnectionFailed;
        public event EventHandler<DeviceConnectionEventArgs> TimerDisconnected;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnected;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnectionFailed;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionDisconnected;

        public event EventHandler<string> StartProgress;

        public event EventHandler<ProgressEventArgs> ReceiveProgress;
        public event EventHandler<ProgressEventArgs> SendProgress;
        public event EventHandler<TransmissionEventArgs> TransmissionStatus;

        public event EventHandler<string> StopProgress;

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;

        public event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;
        public event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;

        public event EventHandler<DeviceConnectionEventArgs> TimerChannelsInitialized;

        public event EventHandler<DeviceConnectionEventArgs> ExtensionChannelsInitialized;

        public event EventHandler<FirmwareUpdateAvailableEventArgs> FirmwareUpdateAvailable;

        public event EventHandler<DeviceConnectionEventArgs> PinFailed;
        public event EventHandler<DeviceConnectionEventArgs> PinRequired;
        public event EventHandler<DeviceConnectionEventArgs> PinSuccessful;

        #endregion

        #region private constructor

        /// <summary>
        /// Private, so Initialize is the only way to create the instance.
        /// </summary>
        private ConnectionManagerMobile() { }

        #endregion

        #region public functions

        public async Task<bool> Connect()
        {
            // ViewModel and its FirmwareDevice must be set; this decides on every connect whether
            // extension channels are used.
            ConnectionManager.UseChannelExtensions = ViewModel.FirmwareDevice.CanUseExtensions();

            // Removing first means repeated Connect calls leave each handler attached once, since
            // removing a handler that is not attached does nothing.
            RemoveTimerConnectEvents();
            RemoveExtensionConnectEvents();

            AddTimerConnectEvents();
            AddExtensionConnectEvents();

            // Set before awaiting, so a disconnect during the attempt is reported by
            // OnTimerDisconnected as a connection failure.
            IsTimerConnecting = true;

            var result = await ConnectionManager.Connect();
            // On a false result the flag is cleared and all connect handlers, disconnect ones
            // included, are detached; on success they stay attached for the connected, PIN, status
            // and disconnect events that follow.
            if (!result)
            {
                IsTimerConnecting = false;
                RemoveTimerConnectEvents();
                RemoveExtensionConnectEvents();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only forwards to the inner manager; the connect handlers stay attached, so any
        /// disconnect event raised still reaches OnTimerDisconnected.
        /// </summary>
        public async Task<bool> Disconnect() => await ConnectionManager.Disconnect();
        /// <summary>
        /// Subscribes through Instance rather than this, and each call adds another copy of each
        /// handler, so calling it twice raises StartProgress twice per start.
        /// </summary>
        public void InitCallbacks()
        {
            Instance.ConnectionManager.StartProgress += OnStartProgress;
            Instance.ConnectionManager.StopProgress += OnStopProgress;
            Instance.ConnectionManager.FirmwareUpdateAvailable += OnFirmwareUpdateAvailable;
        }

        /// <summary>
        /// Drops transfer and connect handlers but keeps the disconnect ones, so disconnect events
        /// raised during the inner CleanUp still reach TimerDisconnected and ExtensionDisconnected;
        /// those are removed only afterwards. ViewModel must be non-null here. Being async void it
        /// cannot be awaited; IsCleaningUpBluetoothConnection stays true until it ends.
        /// </summary>
        public async void CleanUp()
        {
            IsCleaningUpBluetoothConnection = true;
            CleanUpEvents(true);
            await ConnectionManager.CleanUp();
            CleanUpDisconnectEvents();
            ViewModel.RemoveEvents();
            ViewModel = null;
            Timer = null;
            IsCleaningUpBluetoothConnection = false;
        }

        /// <summary>
        /// With keepDisconnectEvent true, the timer and extension disconnect handlers stay attached
        /// while the receive, send and other connect handlers are removed.
        /// </summary>
        private void CleanUpEvents(bool keepDisconnectEvent = false)
        {
            RemoveReceiveTimerSettingsEvents();
            RemoveReceiveTimerProgramEvents();
            RemoveSendTimerDataEvents();
            RemoveExtensionConnectEvents(keepDisconnectEvent);
            RemoveTimerConnectEvents(keepDisconnectEvent);
        }

        private void CleanUpDisconnectEvents()
        {
            RemoveExtensionDisconnectEvents();
            RemoveTimerDisconnectEvents();
        }

        /// <summary>
        /// Timer must be set; its UseNewPinHandling flag is passed on to choose how the inner
        /// manager handles the PIN.
        /// </summary>
        public void ConfirmBlePin(string pin) => ConnectionManager.ConfirmBlePin(pin, Timer.UseNewPinHandling);
        public void ChangeBlePin(string newPin, string oldPin) => ConnectionManager.ChangeBlePin(newPin, oldPin);
        public void RemoveBlePin(string pin) => ConnectionManager.RemoveBlePin(pin);

        /// <summary>
        /// The LAN PIN calls return the inner manager's ConnectionResult directly and attach no
        /// handlers of this class.
        /// </summary>
        public async Task<ConnectionResult> SetLanPin(string pin, string systemCount) => await ConnectionManager.SetLanPin(pin, systemCount);

        public async Task<ConnectionResult> ChangeLanPin(string newPin, string oldPin, string systemCount) => await ConnectionManager.ChangeLanPin(newPin, oldPin, systemCount);

        public async Task<ConnectionResult> RemoveLanPin(string pin, string systemCount) => await ConnectionManager.RemoveLanPin(pin, systemCount);

        /// <summary>
        /// Each Add method attaches OnReceiveProgress, so both Remove calls come first, each
        /// detaching one copy; after the Adds ReceiveProgress runs through two subscriptions, and
        /// each received settings or program result removes one of them.
        /// </summary>
        public void ReceiveTimerSettingsAndTimerProgram()
        {
            RemoveReceiveTimerProgramEvents();
            RemoveReceiveTimerSettingsEvents();
            AddReceiveTimerProgramEvents();
            AddReceiveTimerSettingsEvents();
            ConnectionManager.ReceiveTimerSettingsAndTimerProgram();
        }

        public void SendTimerSettingsAndTimerProgram()
        {
            RemoveSendTimerDataEvents();
            AddSendTimerDataEvents();
            ConnectionManager.SendTimerSettingsAndTimerProgram();
        }

        /// <summary>
        /// Remove-then-add keeps a single OnTransmissionStatus subscription across repeated sends.
        /// </summary>
        public void SendProgramToGroup(IGroup group, ITimerProgram program)
        {
            ConnectionManager.TransmissionStatus -= OnTransmissionStatus;
            ConnectionManager.TransmissionStatus += OnTransmissionStatus;

            ConnectionManager.SendProgramToGroup(group, program);
        }

        /// <summary>
        /// Transfer handlers are detached before stopping, so progress and results from the stopped
        /// transfer are no longer forwarded.
        /// </summary>
        public void StopTransmission()
        {
            RemoveReceiveTimerSettingsEvents();
            RemoveReceiveTimerProgramEvents();
            RemoveSendTimerDataEvents();
            ConnectionManager.StopTransmission();
        }

        #endregion

        #region private functions

        /// <summary>
        /// Detaches itself and one OnReceiveProgress copy before forwarding, so each request yields
        /// a single TimerSettingsReceived.
        /// </summary>
        private void OnTimerSettingsReceived(object sender, TimerSettingsReceivedEventArgs e)
        {
            RemoveReceiveTimerSettingsEvents();
            TimerSettingsReceived?.Invoke(sender, e);
        }

        private void OnTimerProgramReceived(object sender, TimerProgramReceivedEventArgs e)
        {
            RemoveReceiveTimerProgramEvents();
            TimerProgramReceived?.Invoke(sender, e);
        }

        private void OnReceiveProgress(object sender, ProgressEventArgs e)
        {
            ReceiveProgress?.Invoke(sender, e);
        }

        private void OnSendTimerDataProgress(object sender, ProgressEventArgs args)
        {
            SendProgress?.Invoke(sender, args);
        }

        private void OnTransmissionStatus(object sender, TransmissionEventArgs args)
        {
            TransmissionStatus?.Invoke(sender, args);
        }

        private void OnFirmwareUpdateAvailable(object sender, FirmwareUpdateAvailableEventArgs e)
        {
            FirmwareUpdateAvailable?.Invoke(sender, e);
        }

        private void AddReceiveTimerSettingsEvents()
        {
            ConnectionManager.ReceiveProgress += OnReceiveProgress;
            ConnectionManager.TimerSettingsReceived += OnTimerSettingsReceived;
        }

        private void RemoveReceiveTimerSettingsEvents()
        {
            ConnectionManager.ReceiveProgress -= OnReceiveProgress;
            ConnectionManager.TimerSettingsReceived -= OnTimerSettingsReceived;
        }

        private void AddReceiveTimerProgramEvents()
        {
            ConnectionManager.ReceiveProgress += OnReceiveProgress;
            ConnectionManager.TimerProgramReceived += OnTimerProgramReceived;
        }

        private void RemoveReceiveTimerProgramEvents()
        {
            ConnectionManager.ReceiveProgress -= OnReceiveProgress;
            ConnectionManager.TimerProgramReceived -= OnTimerProgramReceived;
        }

        private void AddSendTimerDataEvents()
        {
            ConnectionManager.SendProgress += OnSendTimerDataProgress;
        }

        private void RemoveSendTimerDataEvents()
        {
            ConnectionManager.SendProgress -= OnSendTimerDataProgress;
        }

        private void AddTimerConnectEvents()
        {
            ConnectionManager.TimerConnected += OnTimerConnected;
            ConnectionManager.TimerDisconnected += OnTimerDisconnected;
            ConnectionManager.TimerConnectionFailed += OnTimerConnectionFailed;
            ConnectionManager.TimerChannelsInitialized += OnTimerChannelsInitialized;
            ConnectionManager.ExtensionChannelsInitialized += OnExtensionChannelsInitialized;
            ConnectionManager.PinFailed += OnPinFailed;
            ConnectionManager.PinRequired += OnPinRequired;
            ConnectionManager.PinSuccessful += OnPinSuccessful;
            ConnectionManager.ConnectionStatus += OnConnectionStatus;
        }

        /// <summary>
        /// By default this also drops the disconnect handler. Pass true to keep disconnect
        /// notifications. The channel-initialized handlers added in AddTimerConnectEvents are
        /// removed here too.
        /// </summary>
        private void RemoveTimerConnectEvents(bool keepDisconnectEvent = false)
        {
            ConnectionManager.TimerConnected -= OnTimerConnected;
            if (!keepDisconnectEvent)
                RemoveTimerDisconnectEvents();
            ConnectionManager.TimerConnectionFailed -= OnTimerConnectionFailed;
            ConnectionManager.TimerChannelsInitialized -= OnTimerChannelsInitialized;
            ConnectionManager.ExtensionChannelsInitialized -= OnExtensionChannelsInitialized;
            ConnectionManager.PinFailed -= OnPinFailed;
            ConnectionManager.PinRequired -= OnPinRequired;
            ConnectionManager.PinSuccessful -= OnPinSuccessful;
            ConnectionManager.ConnectionStatus -= OnConnectionStatus;
        }

        private void RemoveTimerDisconnectEvents()
        {
            ConnectionManager.TimerDisconnected -= OnTimerDisconnected;
        }

        private void AddExtensionConnectEvents()
        {
            ConnectionManager.ExtensionConnected += OnExtensionConnected;
            ConnectionManager.ExtensionDisconnected += OnExtensionDisconnected;
            ConnectionManager.ExtensionConnectionFailed += OnExtensionConnectionFailed;
        }

        /// <summary>
        /// Mirrors RemoveTimerConnectEvents for extension handlers: keepDisconnectEvent true leaves
        /// OnExtensionDisconnected attached.
        /// </summary>
        private void RemoveExtensionConnectEvents(bool keepDisconnectEvent = false)
        {
            ConnectionManager.ExtensionConnected -= OnExtensionConnected;
            if (!keepDisconnectEvent)
                RemoveExtensionDisconnectEvents();
            ConnectionManager.ExtensionConnectionFailed -= OnExtensionConnectionFailed;
        }

        private void RemoveExtensionDisconnectEvents()
        {
            ConnectionManager.ExtensionDisconnected -= OnExtensionDisconnected;
        }


        #region events
        
        /// <summary>
        /// Ends any transfer: receive and send handlers are detached and InProgress cleared before
        /// the message, passed through Translate, is forwarded.
        /// </summary>
        private void OnStopProgress(object sender, string e)
        {
            RemoveReceiveTimerProgramEvents();
            RemoveReceiveTimerSettingsEvents();
            RemoveSendTimerDataEvents();
            InProgress = false;
            StopProgress?.Invoke(sender, e.Translate());
        }

        private void OnStartProgress(object sender, string e)
        {
            InProgress = true;
            StartProgress?.Invoke(sender, e.Translate());
        }

        /// <summary>
        /// Clearing IsTimerConnecting also refreshes IsDeviceConnected on the ViewModel.
        /// </summary>
        private void OnTimerConnected(object sender, DeviceConnectionEventArgs e)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.TRACE, "ConnectionManagerMobile->OnTimerConnected: " + e.BluetoothAddress + " | " + e.TimerName);
            IsTimerConnecting = false;
            TimerConnected?.Invoke(sender, e);
        }

        private void OnTimerChannelsInitialized(object sender, DeviceConnectionEventArgs e)
        {
            TimerChannelsInitialized?.Invoke(sender, e);
        }
        
        /// <summary>
        /// While a connect is pending, a disconnect is raised first as TimerConnectionFailed and
        /// then as TimerDisconnected, both with DeviceConnectionEventArgs built from the device
        /// name and address. This path neither sets IsTimerConnectionFailed nor reboots the
        /// adapter.
        /// </summary>
        private void OnTimerDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            if (IsTimerConnecting)
                TimerConnectionFailed?.Invoke(sender, new DeviceConnectionEventArgs(e.DeviceName, e.Address));
            Core.Interfaces.Utils.Logging.Logger.Write(Level.TRACE, "ConnectionManagerMobile->OnTimerDisconnected: " + e.Address + " | " + e.DeviceName);
            IsTimerConnecting = false;
            TimerDisconnected?.Invoke(sender, new DeviceConnectionEventArgs(e.DeviceName,e.Address));
        }

        /// <summary>
        /// Reboots the Bluetooth adapter through _rebootBLEAdapterMobile on each reported failure,
        /// then logs, clears the connecting flag and records the failure before forwarding.
        /// </summary>
        private void OnTimerConnectionFailed(object sender, DeviceConnectionEventArgs e)
        {
           
                _rebootBLEAdapterMobile.RebootBLEAdapter();
            
            Core.Interfaces.Utils.Logging.Logger.Write(Level.WARNING, "ConnectionManagerMobile->OnTimerConnectionFailed: " + e.BluetoothAddress + " | " + e.TimerName);
            IsTimerConnecting = false;
            IsTimerConnectionFailed = true;
            TimerConnectionFailed?.Invoke(sender, e);
        }

        private void OnExtensionConnected(object sender, DeviceConnectionEventArgs e)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.TRACE, "ConnectionManagerMobile->OnExtensionConnected: " + e.BluetoothAddress + " | " + e.TimerName);
            IsExtensionConnecting = false;
            ExtensionConnected?.Invoke(sender, e);
        }

        private void OnExtensionChannelsInitialized(object sender, DeviceConnectionEventArgs e)
        {
            ExtensionChannelsInitialized?.Invoke(sender, e);
        }

        /// <summary>
        /// Unlike OnTimerDisconnected, a disconnect here is never turned into a failure event.
        /// </summary>
        private void OnExtensionDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.TRACE, "ConnectionManagerMobile->OnExtensionDisconnected: " + e.Address + " | " + e.DeviceName);
            IsExtensionConnecting = false;
            ExtensionDisconnected?.Invoke(sender, new DeviceConnectionEventArgs(e.DeviceName, e.Address));
        }

        private void OnExtensionConnectionFailed(object sender, DeviceConnectionEventArgs e)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.WARNING, "ConnectionManagerMobile->OnExtensionConnectionFailed: " + e.BluetoothAddress + " | " + e.TimerName);
            IsExtensionConnecting = false;
            ExtensionConnectionFailed?.Invoke(sender, e);
        }

        private void OnPinFailed(object sender, DeviceConnectionEventArgs e)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.WARNING, "ConnectionManagerMobile->OnPinFailed: " + e.BluetoothAddress + " | " + e.TimerName);
            PinFailed?.Invoke(sender, e);
        }

        /// <summary>
        /// Timer must be set; it is marked PIN-protected before PinRequired fires, so subscribers
        /// already see the updated flag.
        /// </summary>
        private void OnPinRequired(object sender, DeviceConnectionEventArgs e)
        {
            Timer.IsPinProtected = true;
            Core.Interfaces.Utils.Logging.Logger.Write(Level.TRACE, "ConnectionManagerMobile->OnPinRequired: " + e.BluetoothAddress + " | " + e.TimerName + " | " + e.Message);
            PinRequired?.Invoke(sender, e);
        }

        private void OnPinSuccessful(object sender, DeviceConnectionEventArgs e)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.TRACE, "ConnectionManagerMobile->OnPinSuccessful: " + e.BluetoothAddress + " | " + e.TimerName);
            PinSuccessful?.Invoke(sender, e);
        }

        /// <summary>
        /// Re-raised with this class as sender, while the other forwarders pass on the inner
        /// manager's sender.
        /// </summary>
        private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
            ConnectionStatus?.Invoke(this, e);
        }
        #endregion

        #endregion
    }
}
