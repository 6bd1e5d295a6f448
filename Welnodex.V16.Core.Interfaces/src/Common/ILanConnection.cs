/*
 * Defines LAN communication with gateways. It finds them by network scan, ping or a direct IP and
 * port lookup. It exchanges network config, settings, programs and channel states, manages the
 * PIN, and updates firmware. Request methods return a ConnectionResult task, while scanning and
 * lookup return nothing or a bool. The events report discovery, discovery failures, connection
 * errors, scan start and stop, and firmware update progress, completion and availability.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using System;
using System.Threading.Tasks;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface ILanConnection
    {
        event EventHandler<LanGatewayDiscoveredEventArgs> LanGatewayDiscovered;
        event EventHandler<DeviceDiscoveredEventArgs> LanGatewayDiscoveryFailed;
        event EventHandler<ConnectionErrorEventArgs> ConnectionError;
        event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;
        event EventHandler<FirmwareUpdateCompleteEventArgs> FirmwareUpdateComplete;
        event EventHandler<FirmwareUpdateAvailableEventArgs> FirmwareUpdateAvailable;
        event EventHandler<EventArgs> NetworkScanStarted;
        event EventHandler<EventArgs> NetworkScanStopped;

        void StartLanScan();
        Task<bool> PingDevice(string ipAddress);
        void TryFindDeviceByIpAddress(string ipAddress, string port);

        /// <summary>
        /// Send calls target an ILanGateway object and carry the PIN; program and channel state
        /// sends also name a system id, and channel state sends also name a channel id.
        /// </summary>
        Task<ConnectionResult> SendNetConfig(ILanGateway lanGateway, string pin);
        Task<ConnectionResult> SendSettings(ILanGateway lanGateway, string pin);
        Task<ConnectionResult> SendProgram(ILanGateway lanGateway, string pin, string sysId, ITimerProgram timerProgram);
        Task<ConnectionResult> SendChannelState(ILanGateway lanGateway, string pin, string sysId, string channelId, ChannelStateType channelStateType);

        /// <summary>
        /// PIN calls address the gateway by IP, port and MAC plus a system id; ChangePin takes the
        /// new pin first and the old pin second.
        /// </summary>
        Task<ConnectionResult> SetPin(string ipAddress, string port, string macAddress, string pin, string sysId);
        Task<ConnectionResult> ChangePin(string ipAddress, string port, string macAddress, string pin, string oldPin, string sysId);
        Task<ConnectionResult> RemovePin(string ipAddress, string port, string macAddress, string pin, string sysId);

        /// <summary>
        /// Receive calls address the gateway by IP and port rather than an ILanGateway object.
        /// ReceiveStatus needs neither MAC nor PIN. ReceiveChannelState takes numeric system and
        /// channel ids, unlike the string ids SendChannelState uses.
        /// </summary>
        Task<ConnectionResult> ReceiveStatus(string ipAddress, string port);
        Task<ConnectionResult> ReceiveNetConfig(string ipAddress, string port, string macAddress, string pin);
        Task<ConnectionResult> ReceiveSettings(string ipAddress, string port, string macAddress, string pin);
        Task<ConnectionResult> ReceiveProgram(string ipAddress, string port, string macAddress, string pin, string sysId);
        Task<ConnectionResult> ReceiveChannelState(string ipAddress, string port, string macAddress, string pin, int sysId, int channelId);

        /// <summary>
        /// InitFirmwareUpdateFile takes a file path and whether it came from the server,
        /// TryGetBootloader probes an IP address, and StartFirmwareUpdate takes an address.
        /// </summary>
        Task<string> InitFirmwareUpdateFile(string filePath, bool fromServer);
        Task<string> TryGetBootloader(string ipAddress);
        void StartFirmwareUpdate(string address);
        void CleanUpFirmwareUpdate();
        void CancelUpdate();
    }
}
