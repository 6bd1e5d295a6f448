using System;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Base.Connection.Timer.Lan
{
    /// <summary>
    /// Talks to LAN gateways on the local network. Only the scan's start and end are written yet;
    /// finding gateways and the gateway requests are not.
    /// </summary>
    public class LanConnection : ILanConnection
    {
        public event EventHandler<LanGatewayDiscoveredEventArgs> LanGatewayDiscovered;
        public event EventHandler<DeviceDiscoveredEventArgs> LanGatewayDiscoveryFailed;
        public event EventHandler<ConnectionErrorEventArgs> ConnectionError;
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;
        public event EventHandler<FirmwareUpdateCompleteEventArgs> FirmwareUpdateComplete;
        public event EventHandler<FirmwareUpdateAvailableEventArgs> FirmwareUpdateAvailable;
        public event EventHandler<EventArgs> NetworkScanStarted;
        public event EventHandler<EventArgs> NetworkScanStopped;

        /// <summary>
        /// Runs one search of the local network, between NetworkScanStarted and NetworkScanStopped.
        /// </summary>
        public void StartLanScan()
        {
            NetworkScanStarted?.Invoke(this, EventArgs.Empty);
            NetworkScanStopped?.Invoke(this, EventArgs.Empty);
        }

        public Task<bool> PingDevice(string ipAddress) => throw new NotImplementedException();
        public void TryFindDeviceByIpAddress(string ipAddress, string port) => throw new NotImplementedException();
        public Task<ConnectionResult> SendNetConfig(ILanGateway lanGateway, string pin) => throw new NotImplementedException();
        public Task<ConnectionResult> SendSettings(ILanGateway lanGateway, string pin) => throw new NotImplementedException();
        public Task<ConnectionResult> SendProgram(ILanGateway lanGateway, string pin, string sysId, ITimerProgram timerProgram) => throw new NotImplementedException();
        public Task<ConnectionResult> SendChannelState(ILanGateway lanGateway, string pin, string sysId, string channelId, ChannelStateType channelStateType) => throw new NotImplementedException();
        public Task<ConnectionResult> SetPin(string ipAddress, string port, string macAddress, string pin, string sysId) => throw new NotImplementedException();
        public Task<ConnectionResult> ChangePin(string ipAddress, string port, string macAddress, string pin, string oldPin, string sysId) => throw new NotImplementedException();
        public Task<ConnectionResult> RemovePin(string ipAddress, string port, string macAddress, string pin, string sysId) => throw new NotImplementedException();
        public Task<ConnectionResult> ReceiveStatus(string ipAddress, string port) => throw new NotImplementedException();
        public Task<ConnectionResult> ReceiveNetConfig(string ipAddress, string port, string macAddress, string pin) => throw new NotImplementedException();
        public Task<ConnectionResult> ReceiveSettings(string ipAddress, string port, string macAddress, string pin) => throw new NotImplementedException();
        public Task<ConnectionResult> ReceiveProgram(string ipAddress, string port, string macAddress, string pin, string sysId) => throw new NotImplementedException();
        public Task<ConnectionResult> ReceiveChannelState(string ipAddress, string port, string macAddress, string pin, int sysId, int channelId) => throw new NotImplementedException();
        public Task<string> InitFirmwareUpdateFile(string filePath, bool fromServer) => throw new NotImplementedException();
        public Task<string> TryGetBootloader(string ipAddress) => throw new NotImplementedException();
        public void StartFirmwareUpdate(string address) => throw new NotImplementedException();
        public void CleanUpFirmwareUpdate() => throw new NotImplementedException();
        public void CancelUpdate() => throw new NotImplementedException();
    }
}
