using System;
using System.Linq;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base.Connection.Timer.Manager
{
    /// <summary>
    /// Drives the Bluetooth, LAN and cloud connections for the app. The LAN auto scan is written;
    /// connecting, PINs and transfers are not written yet.
    /// </summary>
    public class ConnectionManagerNew : IConnectionManagerNew
    {
        private const int LAN_SCAN_INTERVAL = 10000;

        private readonly IDataService _dataService;
        private System.Threading.Timer _lanScanTimer;

        public ConnectionManagerNew(IDataService dataService, ITimerConnectionNew bluetoothConnection,
            ILanConnection lanConnection, IAwsConnection awsConnection)
        {
            _dataService = dataService;
            BluetoothConnection = bluetoothConnection;
            LanConnection = lanConnection;
            AwsConnection = awsConnection;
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
        /// Searches the local network for gateways now and then every ten seconds until stopped.
        /// </summary>
        public void StartLanAutoScan()
        {
            StopLanAutoScan();
            _lanScanTimer = new System.Threading.Timer(state => LanConnection.StartLanScan(), null, 0, LAN_SCAN_INTERVAL);
        }

        public void StopLanAutoScan()
        {
            _lanScanTimer?.Dispose();
            _lanScanTimer = null;
        }

        public Task CleanUp() => throw new NotImplementedException();
        public Task<bool> Connect() => throw new NotImplementedException();
        public Task<bool> Disconnect() => throw new NotImplementedException();
        public Task<bool> DisconnectSingleDevice(Guid id) => throw new NotImplementedException();
        public void ConfirmBlePin(string pin, bool isPinEncrypted) => throw new NotImplementedException();
        public void ChangeBlePin(string newPin, string oldPin) => throw new NotImplementedException();
        public void RemoveBlePin(string pin) => throw new NotImplementedException();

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

        public void SendTimerSettingsAndTimerProgram() => throw new NotImplementedException();
        public void ReceiveTimerSettingsAndTimerProgram() => throw new NotImplementedException();
        public void StopTransmission() => throw new NotImplementedException();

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
        public Task<int> FWUpdateTimerType(ITalentoDevice device) => throw new NotImplementedException();
    }
}
