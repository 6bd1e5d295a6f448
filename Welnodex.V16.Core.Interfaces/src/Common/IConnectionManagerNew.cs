using System;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Coordinates the Bluetooth, LAN gateway and cloud connections behind one set of events, so
    /// callers subscribe here rather than to each transport.
    /// </summary>
    public interface IConnectionManagerNew
    {
        ITimerConnectionNew BluetoothConnection { get; set; }
        ILanConnection LanConnection { get; set; }
        IAwsConnection AwsConnection { get; set; }
        bool IsTimerConnected { get; }
        bool IsConnecting { get; }
        /// <summary>
        /// When true, channel extensions attached to a timer are connected as well, which raises
        /// the Extension events besides the Timer events.
        /// </summary>
        bool UseChannelExtensions { get; set; }

        #region Events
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
        /// <summary>
        /// ConnectingStarted and ConnectingStopped bracket a connect attempt; IsConnecting is meant
        /// to read true between them.
        /// </summary>
        event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;
        event EventHandler<ProgressEventArgs> ReceiveProgress;
        event EventHandler<ProgressEventArgs> SendProgress;
        event EventHandler<string> StartProgress;
        event EventHandler<string> StopProgress;
        event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;
        event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;
        event EventHandler<FirmwareUpdateAvailableEventArgs> FirmwareUpdateAvailable;
        /// <summary>
        /// The three Pin events repeat the Bluetooth pairing outcome, so the UI can ask for a PIN
        /// and report whether it was accepted.
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> PinFailed;
        event EventHandler<DeviceConnectionEventArgs> PinRequired;
        event EventHandler<DeviceConnectionEventArgs> PinSuccessful;
        event EventHandler<TransmissionEventArgs> TransmissionStatus;
        #endregion

        /// <summary>
        /// Checks if at least one Bluetooth device with the given id is connected or if the ip address of the timer is known
        /// </summary>
        /// <param name="id">the id of the device</param>
        /// <returns>true if the device with the id is connected or was detected through IP scan before; false otherwise</returns>
        bool IsDeviceConnected(Guid id);
        /// <summary>
        /// Releases the connections and subscriptions held by the manager; awaited so that a later
        /// Connect starts from a cleared state.
        /// </summary>
        Task CleanUp();
        Task<bool> Connect();
        Task<bool> Disconnect();

        /// <param name="id">the id of the device to disconnect</param>
        Task<bool> DisconnectSingleDevice(Guid id);

        #region Data Connection
        /// <summary>
        /// Answers a PinRequired event. With isPinEncrypted true the pin string is passed on as
        /// already encrypted and is not encrypted again.
        /// </summary>
        void ConfirmBlePin(string pin, bool isPinEncrypted);
        void ChangeBlePin(string newPin, string oldPin);
        void RemoveBlePin(string pin);

        /// <summary>
        /// The LAN PIN calls are asynchronous and return a ConnectionResult, unlike the Bluetooth
        /// ones, whose outcome only arrives through the Pin events.
        /// </summary>
        Task<ConnectionResult> SetLanPin(string pin, string systemCount);
        Task<ConnectionResult> ChangeLanPin(string newPin, string oldPin, string systemCount);
        Task<ConnectionResult> RemoveLanPin(string pin, string systemCount);

        /// <summary>
        /// Fire-and-forget; progress and the end of the transfer are reported through SendProgress
        /// and TransmissionStatus, not through a return value.
        /// </summary>
        void SendTimerSettingsAndTimerProgram();
        void ReceiveTimerSettingsAndTimerProgram();

        /// <summary>
        /// Stops a send or receive that is in progress; the data already written to the timer is
        /// left as it is.
        /// </summary>
        void StopTransmission();

        void StartLanAutoScan();
        void StopLanAutoScan();

        /// <summary>
        /// Sends one program to every timer listed in the group's TimerList.
        /// </summary>
        void SendProgramToGroup(IGroup group, ITimerProgram program);
        #endregion

        /// <summary>
        /// Returns the type of a connected Timer.
        /// </summary>
        /// <param name="device">The Bluetooth Talento Device the type is for</param>
        /// <returns>Talento Timer type; returns -1 of no timer connected</returns>
        Task<int> FWUpdateTimerType(ITalentoDevice device);
    }
}
