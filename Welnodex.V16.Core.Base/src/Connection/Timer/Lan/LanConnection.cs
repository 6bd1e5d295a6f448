using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Welnodex.V16.Core.Base.LAN.API;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base.Connection.Timer.Lan
{
    /// <summary>
    /// Talks to LAN gateways on the local network: finds them by a discovery datagram sent to the address of the
    /// setting LanScanAddress ("host:port") or by their address, and sends them the requests of LanApi.
    /// A gateway firmware file is a zip with the LAN image (the entry *.bin) and the gateway's Bluetooth update file (the entry
    /// *.zip); the image goes to the gateway's bootloader in packages.
    /// </summary>
    public class LanConnection : ILanConnection
    {
        private const int SCAN_TIME = 1000;
        private const string DISCOVERY = "discover";
        private const int PACKAGE_SIZE = 1024;

        private byte[] _firmwareImage;
        private bool _updateCancelled;

        public event EventHandler<LanGatewayDiscoveredEventArgs> LanGatewayDiscovered;
        public event EventHandler<DeviceDiscoveredEventArgs> LanGatewayDiscoveryFailed;
        public event EventHandler<ConnectionErrorEventArgs> ConnectionError;
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;
        public event EventHandler<FirmwareUpdateCompleteEventArgs> FirmwareUpdateComplete;
        public event EventHandler<FirmwareUpdateAvailableEventArgs> FirmwareUpdateAvailable;
        public event EventHandler<EventArgs> NetworkScanStarted;
        public event EventHandler<EventArgs> NetworkScanStopped;

        /// <summary>
        /// Runs one search of the local network, between NetworkScanStarted and NetworkScanStopped: every gateway that
        /// answers the discovery datagram within a second is raised with LanGatewayDiscovered.
        /// </summary>
        public void StartLanScan()
        {
            NetworkScanStarted?.Invoke(this, EventArgs.Empty);
            Task.Run(() =>
            {
                try
                {
                    var target = ApplicationSettings.Instance.LanScanAddress?.Split(':');
                    if (target?.Length != 2)
                    {
                        return;
                    }
                    using (var udp = new UdpClient())
                    {
                        udp.EnableBroadcast = true;
                        udp.Client.ReceiveTimeout = SCAN_TIME;
                        var request = Encoding.ASCII.GetBytes(DISCOVERY);
                        udp.Send(request, request.Length, target[0], int.Parse(target[1]));
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var answer = JObject.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
                            LanGatewayDiscovered?.Invoke(this, new LanGatewayDiscoveredEventArgs(LanApi.ReadGateway(answer, true, from.Address.ToString())));
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Write(Level.Debug, $"{nameof(LanConnection)}->{nameof(StartLanScan)}: {exception.Message}");
                }
                finally
                {
                    NetworkScanStopped?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// True when the address answers an ICMP echo within a second.
        /// </summary>
        public async Task<bool> PingDevice(string ipAddress)
        {
            try
            {
                using (var ping = new Ping())
                {
                    return (await ping.SendPingAsync(ipAddress, SCAN_TIME)).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the address for the gateway's status: LanGatewayDiscovered with the gateway, else LanGatewayDiscoveryFailed.
        /// </summary>
        public void TryFindDeviceByIpAddress(string ipAddress, string port)
        {
            Task.Run(async () =>
            {
                var result = await ReceiveStatus(ipAddress, port);
                if (result.Successful)
                {
                    LanGatewayDiscovered?.Invoke(this, new LanGatewayDiscoveredEventArgs((ILanGateway)result.Result));
                }
                else
                {
                    LanGatewayDiscoveryFailed?.Invoke(this, new DeviceDiscoveredEventArgs(ipAddress, ipAddress, port, null));
                }
            });
        }

        public Task<ConnectionResult> SendNetConfig(ILanGateway lanGateway, string pin) => throw new NotImplementedException();

        /// <summary>
        /// Sends name, settings and net config (LanGateway.ToJSON); Result is the gateway.
        /// </summary>
        public Task<ConnectionResult> SendSettings(ILanGateway lanGateway, string pin)
        {
            var netConfig = lanGateway.NetConfig;
            return LanApi.Request(HttpMethod.Post, netConfig.GetAddress(), netConfig.Port, "settings", LanApi.Query(netConfig.MacAddress, pin),
                lanGateway.ToJSON(false), json => lanGateway);
        }

        /// <summary>
        /// Sends the program of the timer (system) sysId; Result is the program.
        /// </summary>
        public Task<ConnectionResult> SendProgram(ILanGateway lanGateway, string pin, string sysId, ITimerProgram timerProgram)
        {
            var netConfig = lanGateway.NetConfig;
            return LanApi.Request(HttpMethod.Post, netConfig.GetAddress(), netConfig.Port, "program", LanApi.Query(netConfig.MacAddress, pin, "sys", sysId),
                LanApi.WriteProgram(timerProgram), json => timerProgram);
        }

        /// <summary>
        /// Sets the state of a channel of the timer sysId; Result is the channel state the gateway then has.
        /// </summary>
        public Task<ConnectionResult> SendChannelState(ILanGateway lanGateway, string pin, string sysId, string channelId, ChannelStateType channelStateType)
        {
            var netConfig = lanGateway.NetConfig;
            return LanApi.Request(HttpMethod.Post, netConfig.GetAddress(), netConfig.Port, "channel",
                LanApi.Query(netConfig.MacAddress, pin, "sys", sysId, "channel", channelId, "state", (int)channelStateType), null, LanApi.ReadChannelState);
        }

        /// <summary>
        /// Gives the gateway (sysId 0) or one of its timers a PIN; Result is the HttpStatusCode.
        /// </summary>
        public Task<ConnectionResult> SetPin(string ipAddress, string port, string macAddress, string pin, string sysId)
        {
            return ChangePin(ipAddress, port, macAddress, pin, "", sysId);
        }

        /// <summary>
        /// Replaces the PIN oldPin of the gateway (sysId 0) or of one of its timers by pin; a wrong oldPin gives 403.
        /// </summary>
        public Task<ConnectionResult> ChangePin(string ipAddress, string port, string macAddress, string pin, string oldPin, string sysId)
        {
            return LanApi.Request(HttpMethod.Post, ipAddress, port, "pin", LanApi.Query(macAddress, oldPin, "sys", sysId, "new", pin), null,
                json => HttpStatusCode.OK);
        }

        /// <summary>
        /// Removes the PIN of the gateway (sysId 0) or of one of its timers; a wrong pin gives 403.
        /// </summary>
        public Task<ConnectionResult> RemovePin(string ipAddress, string port, string macAddress, string pin, string sysId)
        {
            return ChangePin(ipAddress, port, macAddress, "", pin, sysId);
        }

        /// <summary>
        /// The status, read without a PIN; Result is a gateway from status with its timers.
        /// </summary>
        public Task<ConnectionResult> ReceiveStatus(string ipAddress, string port)
        {
            return LanApi.Request(HttpMethod.Get, ipAddress, port, "status", "", null, json => LanApi.ReadGateway(json, true, ipAddress));
        }

        /// <summary>
        /// The net config; Result is an INetConfig.
        /// </summary>
        public Task<ConnectionResult> ReceiveNetConfig(string ipAddress, string port, string macAddress, string pin)
        {
            return LanApi.Request(HttpMethod.Get, ipAddress, port, "netconfig", LanApi.Query(macAddress, pin), null,
                json => LanApi.ReadNetConfig(json, ipAddress));
        }

        /// <summary>
        /// Name, settings, net config and timers with their programs; Result is the gateway.
        /// </summary>
        public Task<ConnectionResult> ReceiveSettings(string ipAddress, string port, string macAddress, string pin)
        {
            return LanApi.Request(HttpMethod.Get, ipAddress, port, "settings", LanApi.Query(macAddress, pin), null,
                json => LanApi.ReadGateway(json, false, ipAddress));
        }

        /// <summary>
        /// The program of the timer sysId; Result is the program.
        /// </summary>
        public Task<ConnectionResult> ReceiveProgram(string ipAddress, string port, string macAddress, string pin, string sysId)
        {
            return LanApi.Request(HttpMethod.Get, ipAddress, port, "program", LanApi.Query(macAddress, pin, "sys", sysId), null, LanApi.ReadProgram);
        }

        /// <summary>
        /// The state of a channel of the timer sysId; Result is a ChannelState.
        /// </summary>
        public Task<ConnectionResult> ReceiveChannelState(string ipAddress, string port, string macAddress, string pin, int sysId, int channelId)
        {
            return LanApi.Request(HttpMethod.Get, ipAddress, port, "channel", LanApi.Query(macAddress, pin, "sys", sysId, "channel", channelId), null,
                LanApi.ReadChannelState);
        }

        /// <summary>
        /// Unpacks the firmware zip at filePath (on the server too a path: the folder of the setting FirmwareListPath) into the
        /// folder FirmwareFromWebFilePath/lan and keeps its LAN image; the key is the path of its Bluetooth update file, empty
        /// when the zip cannot be read or lacks either part.
        /// </summary>
        public Task<string> InitFirmwareUpdateFile(string filePath, bool fromServer)
        {
            return Task.Run(() =>
            {
                CleanUpFirmwareUpdate();
                try
                {
                    var folder = Directory.CreateDirectory(Path.Combine(ApplicationContext.Instance.FileSystem.FirmwareFromWebFilePath, "lan")).FullName;
                    ZipFile.ExtractToDirectory(filePath, folder);
                    var image = Directory.GetFiles(folder, "*.bin").FirstOrDefault();
                    var bluetooth = Directory.GetFiles(folder, "*.zip").FirstOrDefault();
                    if (image == null || bluetooth == null)
                    {
                        return "";
                    }
                    _firmwareImage = File.ReadAllBytes(image);
                    return bluetooth;
                }
                catch (Exception exception)
                {
                    Logger.Write(Level.Error, $"{nameof(LanConnection)}->{nameof(InitFirmwareUpdateFile)}: {filePath}: {exception.Message}");
                    return "";
                }
            });
        }

        /// <summary>
        /// Puts the gateway at ipAddress (on the port of the setting LanScanAddress) in bootloader mode; the bootloader's
        /// "host:port", empty when none answers.
        /// </summary>
        public async Task<string> TryGetBootloader(string ipAddress)
        {
            var result = await LanApi.Request(HttpMethod.Post, ipAddress, ApplicationSettings.Instance.LanScanAddress?.Split(':').Last(), "bootloader", "",
                null, json => (string)json["address"]);
            return result.Successful ? (string)result.Result : "";
        }

        /// <summary>
        /// Sends the LAN image to the bootloader at address ("host:port") in packages, each confirmed with FirmwareUpdateProgress;
        /// FirmwareUpdateComplete when all came through, else a progress with UpdateStopped.
        /// </summary>
        public void StartFirmwareUpdate(string address)
        {
            _updateCancelled = false;
            var image = _firmwareImage ?? new byte[0];
            var target = address.Split(':');
            for (var offset = 0; offset < image.Length; offset += PACKAGE_SIZE)
            {
                var package = image.Skip(offset).Take(PACKAGE_SIZE).ToArray();
                var result = _updateCancelled ? null : LanApi.Request(HttpMethod.Post, target[0], target.ElementAtOrDefault(1), "firmware",
                    LanApi.Query(null, null, "offset", offset, "size", image.Length), new JObject { ["data"] = Convert.ToBase64String(package) },
                    json => (int)json["received"]).Result;
                if (result?.Successful != true)
                {
                    FirmwareUpdateProgress?.Invoke(this, new FirmwareUpdateProgressEventArgs(offset, image.Length, "connectionFailed", true));
                    return;
                }
                FirmwareUpdateProgress?.Invoke(this, new FirmwareUpdateProgressEventArgs((int)result.Result, image.Length, "frmUpUpdatingApp", false));
            }
            FirmwareUpdateComplete?.Invoke(this, new FirmwareUpdateCompleteEventArgs(image.Length > 0));
        }

        /// <summary>
        /// Forgets the image and removes the unpacked files.
        /// </summary>
        public void CleanUpFirmwareUpdate()
        {
            _firmwareImage = null;
            var folder = Path.Combine(ApplicationContext.Instance.FileSystem.FirmwareFromWebFilePath, "lan");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Stops a running update before its next package.
        /// </summary>
        public void CancelUpdate()
        {
            _updateCancelled = true;
        }
    }
}
