using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Base.Connection.Timer.BluetoothLE
{
    /// <summary>
    /// Talks to timers over Bluetooth LE through the platform's Bluetooth service. Scanning and the
    /// device events are handed on; the timer protocol itself is not written yet.
    /// </summary>
    public class BluetoothConnectionNew : ITimerConnectionNew
    {
        private IBluetoothLEServiceNew _service;

        public bool IsConnectionCancelled { get; private set; }

        public event EventHandler<DeviceDiscoveredEventArgs> TimerDiscovered;
        public event EventHandler<DeviceDiscoveredEventArgs> ExtensionDiscovered;
        public event EventHandler<DeviceConnectionEventArgs> PinRequired;
        public event EventHandler<DeviceConnectionEventArgs> PinFailed;
        public event EventHandler<DeviceConnectionEventArgs> PinSuccessful;
        public event EventHandler<DeviceConnectionEventArgs> TimerConnected;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnected;
        public event EventHandler<DeviceConnectionEventArgs> TimerConnectionFailed;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnectionFailed;
        public event EventHandler<DeviceDisconnectedEventArgs> TimerDisconnected;
        public event EventHandler<DeviceDisconnectedEventArgs> ExtensionDisconnected;
        public event EventHandler<EventArgs> AllDisconnected;
        public event EventHandler<DeviceDisconnectedEventArgs> TimerOffline;
        public event EventHandler<EventArgs> ScanTimeoutElapsed;
        public event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;
        public event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;
        public event EventHandler<ProgressEventArgs> WriteProgress;
        public event EventHandler<ProgressEventArgs> ReadProgress;
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;
        public event EventHandler<FirmwareUpdateCompleteEventArgs> FirmwareUpdateComplete;
        public event EventHandler<EventArgs> FirmwareUpdateFailed;

        /// <summary>
        /// Takes the platform's Bluetooth service and hands its device events on.
        /// </summary>
        public void Initialize<T>(T service)
        {
            _service = (IBluetoothLEServiceNew)service;
            _service.DeviceDiscovered += (sender, e) => TimerDiscovered?.Invoke(this, e);
            _service.ScanTimeoutElapsed += (sender, e) => ScanTimeoutElapsed?.Invoke(this, e);
            _service.DeviceDisconnected += (sender, e) => TimerDisconnected?.Invoke(this, e);
            _service.DeviceOffline += (sender, e) => TimerOffline?.Invoke(this, e);
            _service.AllDeviceDisconnected += (sender, e) => AllDisconnected?.Invoke(this, e);
        }

        public void InitCancellation()
        {
            IsConnectionCancelled = false;
        }

        public void Cancel()
        {
            IsConnectionCancelled = true;
        }

        public Task<bool> IsConnectionEnabled()
        {
            return Task.FromResult(_service.IsBluetoothEnabled());
        }

        public bool IsConnectedToDevice(Guid id)
        {
            return _service.IsConnectedTo(id);
        }

        public bool CheckConnectionSupport()
        {
            return _service != null && _service.CheckConnectionSupport();
        }

        public void StartBluetoothScan()
        {
            _service.StartBluetoothScan(new List<Guid>());
        }

        public void StopBluetoothScan()
        {
            _service.StopBluetoothScan();
        }

        public Task ConnectToDevice(Guid id) => throw new NotImplementedException();
        public void ConfirmPin(Guid id, string pin, bool isPinEncrypted, string nativeMac) => throw new NotImplementedException();
        public void ChangePin(Guid id, string newPin, string oldPin, string nativeMac) => throw new NotImplementedException();
        public void RemovePin(Guid id, string pin, string nativeMac) => throw new NotImplementedException();
        public Task DisconnectDevice(Guid id) => throw new NotImplementedException();
        public Task DisconnectAll() => throw new NotImplementedException();
        public Task<string> ReadSerialNumber(Guid id) => throw new NotImplementedException();
        public Task<DeviceInfo> ReadTimerType(Guid id) => throw new NotImplementedException();
        public Task<List<IExtension>> ReadTimerExtensions(Guid id) => throw new NotImplementedException();
        public Task<string> ReadFirmwareVersion(Guid id) => throw new NotImplementedException();
        public Task<string> ReadEEPROMVersion(Guid id) => throw new NotImplementedException();
        public Task<string> ReadBootloaderVersion(Guid id) => throw new NotImplementedException();
        public Task<string> ReadTimerName(Guid id) => throw new NotImplementedException();
        public Task<bool> SendTime(Guid id, DateTime time) => throw new NotImplementedException();
        public Task<DateTime> ReadTime(Guid id) => throw new NotImplementedException();
        public Task<bool> ResetServiceHourCounterActual(Guid id, int channelNrWithOffset) => throw new NotImplementedException();
        public Task<bool> ResetServiceHourCounterTotal(Guid id, int channelId) => throw new NotImplementedException();
        public Task<bool> WriteChannelState(Guid id, int channelNr, ChannelStateType channelState, int delay = 0) => throw new NotImplementedException();
        public Task<ChannelState> ReadChannelState(Guid id, int channelNr) => throw new NotImplementedException();
        public void SendTimerProgram(Guid id, ITimerProgram timerProgram) => throw new NotImplementedException();
        public Task ReceiveTimerProgram(Guid id) => throw new NotImplementedException();
        public void SendTimerSettings(Guid id, ITimer timer) => throw new NotImplementedException();
        public Task<bool> SendTimerData(Guid id, ITimer timer, ITimerProgram timerProgram) => throw new NotImplementedException();
        public Task ReceiveTimerSettings(ITimer timer) => throw new NotImplementedException();
        public Task<bool> InitFirmwareUpdateFile(string bleUpdateFilepath) => throw new NotImplementedException();
        public Task<Guid> TryGetBootloader() => throw new NotImplementedException();
        public void SetAllowedPercentage(int percentage) => throw new NotImplementedException();
        public Task StartDeviceFirmwareUpdate(Guid id, bool suspendProgress) => throw new NotImplementedException();
        public Task StartDeviceFirmwareUpdate(Guid id, string dfuFilePath, bool fromServer, bool timerInBootloader) => throw new NotImplementedException();
        public void CleanUpFirmwareUpdate() => throw new NotImplementedException();
        public void CancelUpdate() => throw new NotImplementedException();
        public void RestartDeviceAfterFirmwareUpdate() => throw new NotImplementedException();
        public Task<bool> TryFindExtensions(List<IExtension> extensions) => throw new NotImplementedException();
        public Task SynchronizeTime(Guid id) => throw new NotImplementedException();
        public Task<int> FWUpdateReadTimerType(Guid id) => throw new NotImplementedException();
    }
}
