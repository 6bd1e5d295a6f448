using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base.Connection.Timer.Manager
{
    /// <summary>
    /// Drives the Bluetooth, LAN and cloud connections for the app: connecting, transfers and PINs
    /// over Bluetooth, the LAN auto scan, the LAN PINs and sending to a group.
    /// </summary>
    public class ConnectionManagerNew : IConnectionManagerNew
    {
        private const int LAN_SCAN_INTERVAL = 10000;

        private readonly IDataService _dataService;
        private System.Threading.Timer _lanScanTimer;
        private bool _programReceived;

        public ConnectionManagerNew(IDataService dataService, ITimerConnectionNew bluetoothConnection,
            ILanConnection lanConnection, IAwsConnection awsConnection)
        {
            _dataService = dataService;
            BluetoothConnection = bluetoothConnection;
            LanConnection = lanConnection;
            AwsConnection = awsConnection;
            BluetoothConnection.TimerConnected += OnTimerConnected;
            BluetoothConnection.TimerConnectionFailed += (sender, e) => OnConnectingStopped(() => TimerConnectionFailed?.Invoke(this, e));
            BluetoothConnection.TimerDisconnected += (sender, e) =>
            {
                IsTimerConnected = IsTimerConnected && !e.Id.Equals(_dataService.SelectedTimer?.Id);
                TimerDisconnected?.Invoke(this, e);
            };
            BluetoothConnection.PinRequired += (sender, e) =>
            {
                _dataService.SelectedTimer.UseNewPinHandling = e.NewPinHandling;
                PinRequired?.Invoke(this, e);
            };
            BluetoothConnection.PinFailed += (sender, e) => PinFailed?.Invoke(this, e);
            BluetoothConnection.PinSuccessful += (sender, e) => PinSuccessful?.Invoke(this, e);
            BluetoothConnection.ExtensionConnected += (sender, e) => ExtensionConnected?.Invoke(this, e);
            BluetoothConnection.ExtensionConnectionFailed += (sender, e) => ExtensionConnectionFailed?.Invoke(this, e);
            BluetoothConnection.ExtensionDisconnected += (sender, e) => ExtensionDisconnected?.Invoke(this, e);
            BluetoothConnection.WriteProgress += (sender, e) => SendProgress?.Invoke(this, e);
            BluetoothConnection.ReadProgress += (sender, e) => ReceiveProgress?.Invoke(this, e);
            BluetoothConnection.TimerSettingsReceived += (sender, e) => TimerSettingsReceived?.Invoke(this, e);
            BluetoothConnection.TimerProgramReceived += (sender, e) =>
            {
                _programReceived = e.TimerProgram != null;
                if (_programReceived)
                {
                    _dataService.SelectedTimer.LastTransmitted = DateTime.Now.Ticks;
                }

                TimerProgramReceived?.Invoke(this, e);
            };
        }

        public ITimerConnectionNew BluetoothConnection { get; set; }

        public ILanConnection LanConnection { get; set; }

        public IAwsConnection AwsConnection { get; set; }

        public bool IsTimerConnected { get; private set; }

        public bool IsConnecting { get; private set; }

        public bool UseChannelExtensions { get; set; }

        public event EventHandler ConnectingStarted;
        public event EventHandler ConnectingStopped;
        public event EventHandler<DeviceConnectionEventArgs> TimerConnected;
        public event EventHandler<DeviceConnectionEventArgs> TimerConnectionFailed;
        public event EventHandler<DeviceDisconnectedEventArgs> TimerDisconnected;
        public event EventHandler<DeviceConnectionEventArgs> TimerChannelsInitialized;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnected;
        public event EventHandler<DeviceDisconnectedEventArgs> ExtensionDisconnected;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnectionFailed;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionChannelsInitialized;
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;
        public event EventHandler<ProgressEventArgs> ReceiveProgress;
        public event EventHandler<ProgressEventArgs> SendProgress;
        public event EventHandler<string> StartProgress;
        public event EventHandler<string> StopProgress;
        public event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;
        public event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;
        public event EventHandler<FirmwareUpdateAvailableEventArgs> FirmwareUpdateAvailable;
        public event EventHandler<DeviceConnectionEventArgs> PinFailed;
        public event EventHandler<DeviceConnectionEventArgs> PinRequired;
        public event EventHandler<DeviceConnectionEventArgs> PinSuccessful;
        public event EventHandler<TransmissionEventArgs> TransmissionStatus;

        public bool IsDeviceConnected(Guid id)
        {
            return BluetoothConnection.IsConnectedToDevice(id);
        }

        /// <summary>
        /// Searches the local network for gateways now and then every ten seconds until stopped,
        /// and asks the cloud once for the user's gateways when the cloud is allowed and a user is logged in.
        /// </summary>
        public void StartLanAutoScan()
        {
            StopLanAutoScan();
            _lanScanTimer = new System.Threading.Timer(state => LanConnection.StartLanScan(), null, 0, LAN_SCAN_INTERVAL);
            if (ApplicationSettings.Instance.IsAwsAllowed && !string.IsNullOrEmpty(ApplicationSettings.Instance.Username))
            {
                _ = AwsConnection.ScanAwsForThings();
            }
        }

        public void StopLanAutoScan()
        {
            _lanScanTimer?.Dispose();
            _lanScanTimer = null;
        }

        /// <summary>
        /// Disconnects every device and forgets the connection.
        /// </summary>
        public async Task CleanUp()
        {
            BluetoothConnection.Cancel();
            await Disconnect();
            IsConnecting = false;
        }

        /// <summary>
        /// Connects the selected timer. When connected, its bootloader version (empty unless in bootloader
        /// mode), serial and type are read, its type's properties and settings are taken (DataService.SetSelectedTimerType),
        /// its channel extensions and their firmware versions are read when UseChannelExtensions is on, and TimerConnected,
        /// TimerChannelsInitialized, the extensions' events and ExtensionChannelsInitialized follow.
        /// False when the timer could not be connected.
        /// </summary>
        public async Task<bool> Connect()
        {
            var timer = _dataService.SelectedTimer;
            if (timer == null)
            {
                return false;
            }

            IsConnecting = true;
            ConnectingStarted?.Invoke(this, EventArgs.Empty);
            BluetoothConnection.InitCancellation();
            await BluetoothConnection.ConnectToDevice(timer.Id);
            return BluetoothConnection.IsConnectedToDevice(timer.Id);
        }

        /// <summary>
        /// Disconnects the timer and its extensions.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            await BluetoothConnection.DisconnectAll();
            IsTimerConnected = false;
            return true;
        }

        /// <summary>
        /// Disconnects one device.
        /// </summary>
        public async Task<bool> DisconnectSingleDevice(Guid id)
        {
            await BluetoothConnection.DisconnectDevice(id);
            return !BluetoothConnection.IsConnectedToDevice(id);
        }

        /// <summary>
        /// Unlocks the selected timer with its PIN; PinSuccessful or PinFailed follow.
        /// </summary>
        public void ConfirmBlePin(string pin, bool isPinEncrypted)
        {
            BluetoothConnection.ConfirmPin(_dataService.SelectedTimer.Id, pin, isPinEncrypted, _dataService.SelectedTimer.NativeMac);
        }

        /// <summary>
        /// Sets or changes the selected timer's PIN; PinSuccessful or PinFailed follow.
        /// </summary>
        public void ChangeBlePin(string newPin, string oldPin)
        {
            BluetoothConnection.ChangePin(_dataService.SelectedTimer.Id, newPin, oldPin, _dataService.SelectedTimer.NativeMac);
        }

        /// <summary>
        /// Removes the selected timer's PIN; PinSuccessful or PinFailed follow.
        /// </summary>
        public void RemoveBlePin(string pin)
        {
            BluetoothConnection.RemovePin(_dataService.SelectedTimer.Id, pin, _dataService.SelectedTimer.NativeMac);
        }

        /// <summary>
        /// Gives the selected gateway (systemCount 0) or its timer systemCount a PIN.
        /// </summary>
        public Task<ConnectionResult> SetLanPin(string pin, string systemCount)
        {
            var netConfig = _dataService.SelectedLanGateway.NetConfig;
            return LanConnection.SetPin(netConfig.GetAddress(), netConfig.Port, netConfig.MacAddress, pin, systemCount);
        }

        /// <summary>
        /// Changes the PIN of the selected gateway (systemCount 0) or of its timer systemCount.
        /// </summary>
        public Task<ConnectionResult> ChangeLanPin(string newPin, string oldPin, string systemCount)
        {
            var netConfig = _dataService.SelectedLanGateway.NetConfig;
            return LanConnection.ChangePin(netConfig.GetAddress(), netConfig.Port, netConfig.MacAddress, newPin, oldPin, systemCount);
        }

        /// <summary>
        /// Removes the PIN of the selected gateway (systemCount 0) or of its timer systemCount.
        /// </summary>
        public Task<ConnectionResult> RemoveLanPin(string pin, string systemCount)
        {
            var netConfig = _dataService.SelectedLanGateway.NetConfig;
            return LanConnection.RemovePin(netConfig.GetAddress(), netConfig.Port, netConfig.MacAddress, pin, systemCount);
        }

        /// <summary>
        /// Zeroes the service hours of the channels marked for it, writes the selected timer's settings,
        /// then its program, with SendProgress; StopProgress
        /// tells "transmitsuccess" or "sendingError".
        /// </summary>
        public async void SendTimerSettingsAndTimerProgram()
        {
            var timer = _dataService.SelectedTimer;
            StartProgress?.Invoke(this, "sendingData");
            timer.LastTransmitted = DateTime.Now.Ticks;
            foreach (var channel in timer.TimerSettings.Channels.Where(x => x.ResetServiceHourCountActual))
            {
                channel.ResetServiceHourCountActual = !await BluetoothConnection.ResetServiceHourCounterActual(timer.Id, channel.ChannelNrWithOffset);
            }

            var sent = await BluetoothConnection.SendTimerData(timer.Id, timer, timer.TimerProgram);
            if (sent)
            {
                timer.TimerSettings.HasChanged = false;
                timer.TimerProgram.HasChanged = false;
                _dataService.SaveSelectedTimer();
            }
            else
            {
                ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs(Level.Error, timer.Name, new[] { "sendingError" }));
            }

            StopProgress?.Invoke(this, sent ? "transmitsuccess" : "sendingError");
        }

        /// <summary>
        /// Reads the selected timer's settings into it, then its program, which the data service takes
        /// through TimerProgramReceived; ReceiveProgress on the way, and StopProgress tells
        /// "readsuccess" or "failedToReadData".
        /// </summary>
        public async void ReceiveTimerSettingsAndTimerProgram()
        {
            var timer = _dataService.SelectedTimer;
            _programReceived = false;
            try
            {
                StartProgress?.Invoke(this, "receiveTimerSettings");
                await BluetoothConnection.ReceiveTimerSettings(timer);
                _dataService.SaveSelectedTimer();
                StartProgress?.Invoke(this, "receiveProgram");
                await BluetoothConnection.ReceiveTimerProgram(timer.Id);
            }
            catch (Exception e)
            {
                Logger.Write(Level.Error, $"{nameof(ConnectionManagerNew)}->{nameof(ReceiveTimerSettingsAndTimerProgram)}: {e.Message}");
                ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs(Level.Error, timer.Name, new[] { "settingsReceiveError" }));
            }

            StopProgress?.Invoke(this, _programReceived ? "readsuccess" : "failedToReadData");
        }

        /// <summary>
        /// Stops a running read.
        /// </summary>
        public void StopTransmission()
        {
            BluetoothConnection.Cancel();
        }

        /// <summary>
        /// Takes the connected timer's identity, type and extensions, then tells it connected.
        /// </summary>
        private async void OnTimerConnected(object sender, DeviceConnectionEventArgs e)
        {
            var timer = _dataService.SelectedTimer;
            var extensions = new List<IExtension>();
            timer.UseNewPinHandling = e.NewPinHandling;
            try
            {
                timer.BootloaderVersion = await BluetoothConnection.ReadBootloaderVersion(e.Id);
                timer.SerialNumber = await BluetoothConnection.ReadSerialNumber(e.Id);
                timer.DeviceInfo = await BluetoothConnection.ReadTimerType(e.Id);
                _dataService.SetSelectedTimerType(timer.DeviceInfo);
                CheckFirmwareVersion(timer, timer);
                if (UseChannelExtensions && DataHelper.CheckTimerType(timer, TimerType.TimerWithExtensions))
                {
                    var known = timer.TimerSettings.Extensions;
                    extensions = (await BluetoothConnection.ReadTimerExtensions(e.Id))
                        .Select(x => known.FirstOrDefault(k => k.BluetoothAddress == x.BluetoothAddress) ?? x).ToList();
                    timer.TimerSettings.Extensions = extensions;
                    timer.TimerSettings.UpdateChannels();
                    timer.TimerProperties.ChannelCount = timer.TimerSettings.Channels.Count;
                }

                _dataService.SaveSelectedTimer();
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, $"{nameof(ConnectionManagerNew)}->{nameof(OnTimerConnected)}: {ex.Message}");
                ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs(Level.Error, timer.Name, new[] { "timerConnectionFailed" }));
            }

            IsTimerConnected = true;
            OnConnectingStopped(() => TimerConnected?.Invoke(this, e));
            TimerChannelsInitialized?.Invoke(this, e);
            if (extensions.Count > 0)
            {
                await BluetoothConnection.TryFindExtensions(extensions);
                foreach (var extension in extensions.Where(x => BluetoothConnection.IsConnectedToDevice(x.Id)))
                {
                    extension.DeviceInfo = await BluetoothConnection.ReadTimerType(extension.Id);
                    CheckFirmwareVersion(timer, extension);
                }

                _dataService.SaveSelectedTimer();
                ExtensionChannelsInitialized?.Invoke(this, e);
            }
        }

        private void OnConnectingStopped(Action raise)
        {
            IsConnecting = false;
            raise();
            ConnectingStopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends the program to each timer of the group through its gateway, over the LAN when the gateway is online
        /// there, else through the cloud. TransmissionStatus tells each timer's outcome with its count from 0, then the
        /// end with the count of the group's timers.
        /// </summary>
        public void SendProgramToGroup(IGroup group, ITimerProgram program)
        {
            Task.Run(async () =>
            {
                var count = 0;
                var successful = 0;
                foreach (var timerId in group.TimerList.ToList())
                {
                    var timer = _dataService.GetTimerById(timerId);
                    var lanGateway = _dataService.GetLanGatewayByTimerId(timerId);
                    var result = new ConnectionResult(false) { Message = "notAllLanAccessable" };
                    try
                    {
                        var pin = string.IsNullOrEmpty(lanGateway?.Pin) ? lanGateway?.TemporaryPin : lanGateway.Pin;
                        if (timer != null && lanGateway?.LanOnlineState == true)
                        {
                            result = await LanConnection.SendProgram(lanGateway, pin, timer.SystemCount.ToString(), program);
                        }
                        else if (timer != null && lanGateway?.AwsOnlineState == true)
                        {
                            result = await AwsConnection.SendProgram(lanGateway.LanGatewayId.ToString(), timer.SystemCount, program);
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Write(Level.Error, $"{nameof(ConnectionManagerNew)}->{nameof(SendProgramToGroup)}: {exception.Message}");
                    }
                    if (result.Successful)
                    {
                        successful++;
                        timer.TimerProgram = program.Clone();
                        timer.LastTransmitted = DateTime.Now.Ticks;
                        _dataService.SaveLanGateway(lanGateway);
                    }
                    TransmissionStatus?.Invoke(this, new TransmissionEventArgs(timer?.Name ?? timerId.ToString(), lanGateway?.Name,
                        result.Successful ? "transmitsuccess" : result.Result is System.Net.HttpStatusCode.Forbidden ? "pinFailed" : "sendingError",
                        true, result.Successful, count++));
                }
                TransmissionStatus?.Invoke(this, new TransmissionEventArgs(null, null, $"{successful}/{count}", false, successful == count, count));
            });
        }

        /// <summary>
        /// The timer type that the device's bootloader tells, -1 when unread.
        /// </summary>
        public Task<int> FWUpdateTimerType(ITalentoDevice device)
        {
            return BluetoothConnection.FWUpdateReadTimerType(device.Id);
        }

        /// <summary>
        /// Tells FirmwareUpdateAvailable when the firmware list has a newer version for the connected timer or extension.
        /// </summary>
        private void CheckFirmwareVersion(ITimer timer, ITalentoDevice talentoDevice)
        {
            var device = new Common.FirmwareDevices(timer).Devices.First(x => x.TalentoDevice == talentoDevice);
            if (device.IsFirmwareOutOfDate)
            {
                FirmwareUpdateAvailable?.Invoke(this, new FirmwareUpdateAvailableEventArgs(device.Name, device.CurrentVersion.ToString(), device.ServerVersion.ToString()));
            }
        }
    }
}
