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
    /// Contract for the Bluetooth connection module. Results of connecting, PIN handling, program
    /// and settings reads and firmware updates arrive through the events below, so callers
    /// subscribe before calling the matching methods. The firmware update methods are meant to run
    /// in order: InitFirmwareUpdateFile, then StartDeviceFirmwareUpdate, then
    /// RestartDeviceAfterFirmwareUpdate, with CleanUpFirmwareUpdate afterwards whether or not the
    /// update succeeded. Several read and write methods are fire-and-forget (void), and their data
    /// comes back only through TimerProgramReceived, TimerSettingsReceived and the progress events.
    /// </summary>
    public interface ITimerConnectionNew
    {
        /// <summary>
        /// Determines if the connecting process to the timer is cancelled
        /// </summary>
        bool IsConnectionCancelled { get; }

        /// <summary>
        /// Event that is raised when the connection module discovers a new heating timer
        /// </summary>
        event EventHandler<DeviceDiscoveredEventArgs> TimerDiscovered;

        /// <summary>
        /// Event that is raised when the connection module discovers a new timer extension
        /// </summary>
        event EventHandler<DeviceDiscoveredEventArgs> ExtensionDiscovered;

        /// <summary>
        /// Event that is raised when the connection module needs a pin for
        /// pin-protected timer
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> PinRequired;

        /// <summary>
        /// Event that is raised when the connection module is unable to send
        /// the pin to the timer
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> PinFailed;

        /// <summary>
        /// Event that is raised when the connection module is successful sending
        /// the pin to the timer
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> PinSuccessful;

        /// <summary>
        /// Event that is raised when the connection module is successful in connecting
        /// to a timer
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> TimerConnected;

        /// <summary>
        /// Event that is raised when the connection module successfully connects
        /// to a timer extension
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> ExtensionConnected;

        /// <summary>
        /// Event that is raised when the connection module is not successful in connecting
        /// to a timer. If "TimerConnectionFailed" is raised, "TimerDisconnected" gets not raised.
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> TimerConnectionFailed;

        /// <summary>
        /// Event that is raised when a connection to a timer extension is not successful.
        /// </summary>
        event EventHandler<DeviceConnectionEventArgs> ExtensionConnectionFailed;

        /// <summary>
        /// Event that is raised when the connection module disconnects from a timer
        /// </summary>
        event EventHandler<DeviceDisconnectedEventArgs> TimerDisconnected;

        /// <summary>
        /// Event that is raised when the connection module disconnects from a timer extension
        /// </summary>
        event EventHandler<DeviceDisconnectedEventArgs> ExtensionDisconnected;

        /// <summary>
        /// Event that gets raised by the connection module when all devices got disconnected
        /// </summary>
        event EventHandler<EventArgs> AllDisconnected;

        /// <summary>
        /// Event that gets raised by the connection module for a timer that is offline
        /// </summary>
        event EventHandler<DeviceDisconnectedEventArgs> TimerOffline;

        /// <summary>
        /// Event that gets raised by the connection module for a elapsed timeout of timer scan
        /// </summary>
        event EventHandler<EventArgs> ScanTimeoutElapsed;

        /// <summary>
        /// Event that gets raised by the connection module if a timer provided a timer program
        /// </summary>
        event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;

        /// <summary>
        /// Event that gets raised by the connection module if a timer provided a timer settings
        /// </summary>
        event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;

        /// <summary>
        /// Event that is raised when the connection module writes data to a timer to
        /// notify about the progress of the writing process
        /// </summary>
        event EventHandler<ProgressEventArgs> WriteProgress;

        /// <summary>
        /// Event that is raised when the connection module reads data to a timer to
        /// notify about the progress of the reading process
        /// </summary>
        event EventHandler<ProgressEventArgs> ReadProgress;

        /// <summary>
        /// This event gets raised when updating the timer. It notifies about progress.
        /// </summary>
        event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;

        /// <summary>
        /// This event get raised when the firmware update is done
        /// </summary>
        event EventHandler<FirmwareUpdateCompleteEventArgs> FirmwareUpdateComplete;

        /// <summary>
        /// This event gets raised when the firmware update failed
        /// </summary>
        event EventHandler<EventArgs> FirmwareUpdateFailed;

        /// <summary>
        /// Makes all necessary calls to start discovering a heating timer
        /// </summary>
        void Initialize<T>(T service);

        /// <summary>
        /// Inits the cancellation
        /// </summary>
        void InitCancellation();

        /// <summary>
        /// Cancel all connections
        /// </summary>
        void Cancel();
        /// <summary>
        /// Determines if the connection module is able to discover heating timers
        /// </summary>
        Task<bool> IsConnectionEnabled();

        /// <summary>
        /// Determines if the connection module is actively connected to a timer
        /// </summary>
        bool IsConnectedToDevice(Guid id);

        /// <summary>
        /// Determines if the device supports the bluetooth connection to the device.
        /// </summary>
        bool CheckConnectionSupport();

        /// <summary>
        /// Start the process to discover heating timers
        /// </summary>
        void StartBluetoothScan();

        /// <summary>
        /// Stop the process to discover heating timers
        /// </summary>
        void StopBluetoothScan();

        /// <summary>
        /// Connect to a heating timer using the specific id.
        /// </summary>
        /// <param name="id">The id of the timer that will be connected to</param>
        Task ConnectToDevice(Guid id);

        /// <summary>
        /// Confirm the pin
        /// </summary>
        void ConfirmPin(Guid id, string pin, bool isPinEncrypted, string nativeMac);

        /// <summary>
        /// Change the pin
        /// </summary>
        void ChangePin(Guid id, string newPin, string oldPin, string nativeMac);

        /// <summary>
        /// Remove the pin
        /// </summary>
        void RemovePin(Guid id, string pin, string nativeMac);

        /// <summary>
        /// Disconnect from a specific timer
        /// </summary>
        Task DisconnectDevice(Guid id);

        /// <summary>
        /// Disconnects from all connected timers
        /// </summary>
        Task DisconnectAll();

        /// <summary>
        /// Read the serial number from specific timer
        /// </summary>
        /// <param name="id">The id of the timer</param>
        Task<string> ReadSerialNumber(Guid id);

        /// <summary>
        /// Reads the <see cref="DeviceInfo"/> from specific timer
        /// </summary>
        /// <param name="id">The id of the timer</param>
        Task<DeviceInfo> ReadTimerType(Guid id);

        /// <summary>
        /// Reads all extensions connected to a specific timer
        /// </summary>
        /// <param name="id">The id of the timer</param>
        Task<List<IExtension>> ReadTimerExtensions(Guid id);

        /// <summary>
        /// Reads the firmware version from a specific timer
        /// </summary>
        /// <param name="id">The timer id</param>
        Task<string> ReadFirmwareVersion(Guid id);

        /// <summary>
        /// Reads the EEPROM version from a specific timer
        /// </summary>
        /// <param name="id">The timer id</param>
        Task<string> ReadEEPROMVersion(Guid id);

        /// <summary>
        /// Reads the bootloader version from a specific timer
        /// </summary>
        Task<string> ReadBootloaderVersion(Guid id);

        /// <summary>
        /// Reads the timer name from a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        Task<string> ReadTimerName(Guid id);

        /// <summary>
        /// Sends the time to a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        /// <param name="time">The <see cref="DateTime"/> to set in the timer</param>
        Task<bool> SendTime(Guid id, DateTime time);

        /// <summary>
        /// Reads the time from a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        Task<DateTime> ReadTime(Guid id);

        /// <summary>
        /// Resets the actual operating hours of a specific channel in the timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        Task<bool> ResetServiceHourCounterActual(Guid id, int channelNrWithOffset);

        /// <summary>
        /// Resets the total operating hours of a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        Task<bool> ResetServiceHourCounterTotal(Guid id, int channelId);

        /// <summary>
        /// Writes the state of a specific channel of a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        /// <param name="channelNr">The channel number</param>
        /// <param name="channelState">The <see cref="ChannelStateType"/> to set in the timer</param>
        Task<bool> WriteChannelState(Guid id, int channelNr, ChannelStateType channelState, int delay = 0);

        /// <summary>
        /// Reads the channel state of a specific channel from a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        /// <param name="channelNr">The channel number</param>
        Task<ChannelState> ReadChannelState(Guid id, int channelNr);

        /// <summary>
        /// Sends the timer program to a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        /// <param name="timerProgram">The <see cref="ITimerProgram"/>
        /// containing all programmable switching programs to be written to the timer</param>
        void SendTimerProgram(Guid id, ITimerProgram timerProgram);

        /// <summary>
        /// Reads the timer program from a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        Task ReceiveTimerProgram(Guid id);

        /// <summary>
        /// Sends all timer settings to a specific timer
        /// </summary>
        /// <param name="id">The timer device id</param>
        /// <param name="timer">The <see cref="ITimer"/> containing all settings of the timer</param>
        void SendTimerSettings(Guid id, ITimer timer);

        /// <summary>
        /// Sends all timer settings as well as the timer program to a specific timer
        /// </summary>
        Task<bool> SendTimerData(Guid id, ITimer timer, ITimerProgram timerProgram);

        /// <summary>
        /// Reads all timer settings from a specific timer
        /// </summary>
        /// <param name="timer">The timer</param>
        Task ReceiveTimerSettings(ITimer timer);

        /// <summary>
        /// Initializes the firmware update file
        /// </summary>
        /// <param name="bleUpdateFilepath">The path of the firmware update file</param>
        /// <returns>True if init is successful</returns>
        Task<bool> InitFirmwareUpdateFile(string bleUpdateFilepath);

        /// <summary>
        /// Tries to get a bootloader device
        /// </summary>
        /// <returns>The bootloader id</returns>
        Task<Guid> TryGetBootloader();

        /// <summary>
        /// Sets the allowed percentage how many extensions must be present for a successful update
        /// </summary>
        /// <param name="percentage">The percentage as value between 0 and 100</param>
        void SetAllowedPercentage(int percentage);

        /// <summary>
        /// Starts the firmware update
        /// </summary>
        /// <param name="id">The id of the device</param>
        /// <param name="suspendProgress">TRUE if the progress update should not be informed</param>
        Task StartDeviceFirmwareUpdate(Guid id, bool suspendProgress);

        /// <summary>
        /// Starts the firmware update
        /// </summary>
        /// <param name="id">The id of the device</param>
        /// <param name="dfuFilePath">The path to the dfu file</param>
        /// <param name="fromServer">True if the dfu file was loaded from server</param>
        /// <param name="timerInBootloader">True if the timer is in bootloader</param>
        Task StartDeviceFirmwareUpdate(Guid id, string dfuFilePath, bool fromServer, bool timerInBootloader);

        /// <summary>
        /// This do cleanup after the firmware update - no matter if the update was successful or not
        /// </summary>
        void CleanUpFirmwareUpdate();

        /// <summary>
        /// This can be called to interrupt the updating
        /// </summary>
        void CancelUpdate();

        /// <summary>
        /// This method restarts the device to start the updated firmware
        /// </summary>
        void RestartDeviceAfterFirmwareUpdate();
        /// <summary>
        /// Try to find the available extension
        /// </summary>
        /// <returns>True if the extension will be found</returns>
        Task<bool> TryFindExtensions(List<IExtension> extensions);

        /// <summary>
        /// This method actively sends a time sync command.
        /// </summary>
        Task SynchronizeTime(Guid id);

        /// <summary>
        /// This method reads the FW Timer Type
        /// </summary>
        Task<int> FWUpdateReadTimerType(Guid id);
    }
}
