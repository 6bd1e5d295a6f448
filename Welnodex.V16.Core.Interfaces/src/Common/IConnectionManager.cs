/*
 * Declares the central connection coordinator, which holds the Bluetooth, LAN and AWS connections
 * as settable properties. Connect, Disconnect and CleanUp drive the lifecycle. Events report each
 * stage separately for the timer and for channel extensions: connected, failed, disconnected and
 * channels initialized. Pin handling, settings-and-program transfer, LAN auto-scan, group sends
 * and a timer-type firmware update also go through it, with progress and results reported by
 * events.
 */
using System;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface IConnectionManager
  {

	ITimerConnection BluetoothConnection { get; set; }
	ILanConnection LanConnection { get; set; }
	IAwsConnection AwsConnection {get; set; }	
        bool IsTimerConnected { get; }

    bool IsConnecting { get; }

    bool UseChannelExtensions { get; set; }

                  event EventHandler ConnectingStarted;
                  event EventHandler ConnectingStopped;
                  event EventHandler<DeviceConnectionEventArgs> TimerConnected;
                  event EventHandler<DeviceConnectionEventArgs> TimerConnectionFailed;
                  event EventHandler<DeviceDisconnectedEventArgs> TimerDisconnected;
                  event EventHandler<DeviceConnectionEventArgs> TimerChannelsInitialized;

                  event EventHandler<DeviceConnectionEventArgs> ExtensionConnected;
                  event EventHandler<DeviceDisconnectedEventArgs> ExtensionDisconnected;
                  event EventHandler<DeviceConnectionEventArgs> ExtensionConnectionFailed;
                  event EventHandler<DeviceConnectionEventArgs> ExtensionChannelsInitialized;

                  event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;
                  event EventHandler<ProgressEventArgs> ReceiveProgress;
                  event EventHandler<ProgressEventArgs> SendProgress;
                  event EventHandler<string> StartProgress;
                  event EventHandler<string> StopProgress;

                  event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;
                  event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;
    event EventHandler<FirmwareUpdateAvailableEventArgs> FirmwareUpdateAvailable;

                  event EventHandler<DeviceConnectionEventArgs> PinFailed;
                  event EventHandler<DeviceConnectionEventArgs> PinRequired;
                  event EventHandler<DeviceConnectionEventArgs> PinSuccessful;
    event EventHandler<TransmissionEventArgs> TransmissionStatus;

    bool IsDeviceConnected(string bluetoothAddress);

    Task CleanUp();

    Task<bool> Connect();

    Task<bool> Disconnect();

    /// <summary>
    /// Disconnects one device by address, while Disconnect takes no argument.
    /// </summary>
    Task<bool> DisconnectSingleDevice(string bluetoothAddress);

    /// <summary>
    /// BLE pin calls return nothing, and PinRequired, PinFailed and PinSuccessful are the events
    /// declared for pin outcomes.
    /// </summary>
    void ConfirmBlePin(string pin, bool isPinEncrypted);

    void ChangeBlePin(string newPin, string oldPin);

    void RemoveBlePin(string pin);

    /// <summary>
    /// LAN pin calls are awaitable, return a ConnectionResult and each take a systemCount string.
    /// </summary>
    Task<ConnectionResult> SetLanPin(string pin, string systemCount);

    Task<ConnectionResult> ChangeLanPin(string newPin, string oldPin, string systemCount);

    Task<ConnectionResult> RemoveLanPin(string pin, string systemCount);

    /// <summary>
    /// Returns void. TimerSettingsReceived, TimerProgramReceived, TransmissionStatus and the
    /// progress events are declared alongside it, and StopTransmission is the matching stop call.
    /// </summary>
    void SendTimerSettingsAndTimerProgram();

    void ReceiveTimerSettingsAndTimerProgram();

    void StopTransmission();

    void StartLanAutoScan();

    void StopLanAutoScan();

    void SendProgramToGroup(IGroup group, ITimerProgram program);

    Task<int> FWUpdateTimerType( ITalentoDevice device);
  }
}
