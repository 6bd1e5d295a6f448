using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// The Bluetooth transport. Each device is addressed by its Bluetooth address, and results of
    /// long operations arrive as events.
    /// </summary>
    public interface ITimerConnection
    {
        // event containing information that a new TalentoTimer has been discovered and it was determined if this is an old or a new timer
        event EventHandler<DeviceDiscoveredEventArgs> TimerDiscovered;

        event EventHandler<DeviceConnectionEventArgs> PinRequired;
        event EventHandler<DeviceConnectionEventArgs> PinFailed;
        event EventHandler<DeviceConnectionEventArgs> PinSuccessful;
        event EventHandler<DeviceConnectionEventArgs> TimerConnected;
        event EventHandler<DeviceConnectionEventArgs> TimerConnectionFailed;
        event EventHandler<DeviceDisconnectedEventArgs> TimerDisconnected;
        event EventHandler<DeviceDiscoveredEventArgs> ExtensionDiscovered;
        event EventHandler<DeviceConnectionEventArgs> ExtensionConnected;
        event EventHandler<DeviceConnectionEventArgs> ExtensionConnectionFailed;
        event EventHandler<DeviceDisconnectedEventArgs> ExtensionDisconnected;
        event EventHandler<EventArgs> AllDisconnected;
        event EventHandler<DeviceDisconnectedEventArgs> TimerOffline;
        event EventHandler<EventArgs> ScanTimeoutElapsed;
        event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;
        event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;
        event EventHandler<ProgressEventArgs> WriteProgress;
        event EventHandler<ProgressEventArgs> ReadProgress;
        event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;
        event EventHandler<FirmwareUpdateCompleteEventArgs> FirmwareUpdateComplete;
        event EventHandler<EventArgs> FirmwareUpdateFailed;

        /// <summary>
        /// Set by Cancel and reset by InitCancellation. Long operations check it and stop early.
        /// </summary>
        bool IsConnectionCancelled { get; }

        /// <summary>
        /// Must be called with the platform Bluetooth service before scanning or connecting.
        /// </summary>
        void Initialize<T>(T service);
        void InitCancellation();
        void Cancel();
        Task<bool> IsConnectionEnabled();
        bool IsConnectedToDevice(string bluetoothAddress);
        bool CheckConnectionSupport();

        void StartBluetoothScan();
        void StopBluetoothScan();

        Task ConnectToDevice(string bluetoothAddress);
        /// <summary>
        /// nativeMac is the platform's own address for the device, which can differ from
        /// bluetoothAddress.
        /// </summary>
        void ConfirmPin(string bluetoothAddress, string pin, bool isPinEncrypted, string nativeMac);
        void ChangePin(string bluetoothAddress, string newPin, string oldPin, string nativeMac);
        void RemovePin(string bluetoothAddress, string pin, string nativeMac);
        void DisconnectDevice(string bluetoothAddress);
        void DisconnectAll();

        Task<string> ReadSerialNumber(string bluetoothAddress);
        Task<DeviceInfo> ReadTimerType(string bluetoothAddress);
        Task<List<IExtension>> ReadTimerExtensions(string bluetoothAddress);

        /// <summary>
        /// Reads the string representation of currently installed firmware on timer. Version is stored in the ½ byte.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth MAC address of timer</param>
        /// <returns>String with firmware version</returns>
        Task<string> ReadFirmwareVersion(string bluetoothAddress);

        /// <summary>
        /// Reads the string representation of currently installed EEPROM version on timer. Version is stored in the lower ¼ byte.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth MAC address of timer</param>
        /// <returns>String with firmware version</returns>
        Task<string> ReadEEPROMVersion(string bluetoothAddress);

        /// <summary>
        /// Reads the string representation of currently installed bootloader version on timer. Version is stored in the upper ¼ byte.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth MAC address of timer</param>
        /// <returns>String with firmware version</returns>
        Task<string> ReadBootloaderVersion(string bluetoothAddress);

        Task<string> ReadTimerName(string bluetoothAddress);

        Task<bool> SendTime(string bluetoothAddress, DateTime time);
        Task<DateTime> ReadTime(string bluetoothAddress);

        /// <summary>
        /// The current service-hour counter takes the channel number with the extension offset
        /// added, while the total counter takes a channel id.
        /// </summary>
        Task<bool> ResetServiceHourCounterActual(string bluetoothAddress, int channelNrWithOffset);
        Task<bool> ResetServiceHourCounterTotal(string bluetoothAddress, int channelId);

        /// <summary>
        /// delay is given in the device's units; the default of 0 switches at once.
        /// </summary>
        Task<bool> WriteChannelState(string bluetoothAddress, int channelNr, ChannelStateType channelState, int delay = 0);
        Task<ChannelState> ReadChannelState(string bluetoothAddress, int channelNr);

        /// <summary>
        /// Returns at once; WriteProgress and the received events report how the transfer goes.
        /// </summary>
        void SendTimerProgram(string bluetoothAddress, ITimerProgram timerProgram);
        Task ReceiveTimerProgram(string bluetoothAddress);

        void SendTimerSettings(string bluetoothAddress, ITimer timer);
        /// <summary>
        /// Unlike the separate send calls, this one awaits both settings and program and returns a
        /// single success flag.
        /// </summary>
        Task<bool> SendTimerData(string bluetoothAddress, ITimer timer, ITimerProgram timerProgram);
        Task ReceiveTimerSettings(ITimer timer);

        Task<bool> InitFirmwareUpdateFile(string bleUpdateFilepath);
        Task<string> TryGetBootloader();
        /// <summary>
        /// Limits the share of the overall progress bar that one device update may use when several
        /// devices are updated in a row.
        /// </summary>
        void SetAllowedPercentage(int percentage);
        void StartDeviceFirmwareUpdate(string bleMacAddress, bool suspendProgress);
        /// <summary>
        /// With timerInBootloader true the device is already in bootloader mode, so the step that
        /// switches it there is skipped.
        /// </summary>
        void StartDeviceFirmwareUpdate(string bluetoothAddress, string dfuFilePath, bool fromServer, bool timerInBootloader);
        void CleanUpFirmwareUpdate();
        void CancelUpdate();

        /// <summary>
        /// Needed after a successful update so the device leaves the bootloader and runs the new
        /// firmware.
        /// </summary>
        void RestartDeviceAfterFirmwareUpdate();

        /// <summary>
        /// Checks if all extensions are connected
        /// </summary>
        /// <param name="extensions">the list of expected extensions</param>
        /// <returns>true if all extensions are connected; true if extensions = null</returns>
        Task<bool> TryFindExtensions(List<IExtension> extensions);

        Task SynchronizeTime(string bluetoothAddress);

        /// <summary>
        /// Returns the type of a connected Timer. Only used from Firmwareupdate.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth address of timer / extension to identify device</param>
        Task<int> FWUpdateReadTimerType(string bluetoothAddress);
    }
}
