using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Base.Common
{
    /// <summary>
    /// A timer or channel extension with its firmware version and the newest one on the server.
    /// </summary>
    public class FirmwareDevice : IFirmwareDevice
    {
        /// <summary>
        /// A device with its current and server firmware version.
        /// </summary>
        public FirmwareDevice(ITalentoDevice device, string name, bool isConnected, bool isChannelExtension, int currentVersion, int serverVersion)
        {
            TalentoDevice = device;
            Name = name;
            IsDeviceConnected = isConnected;
            IsChannelExtension = isChannelExtension;
            CurrentVersion = currentVersion;
            ServerVersion = serverVersion;
        }

        /// <summary>The device.</summary>
        public ITalentoDevice TalentoDevice { get; }

        /// <summary>The device is connected.</summary>
        public bool IsDeviceConnected { get; }

        /// <summary>The device is a channel extension.</summary>
        public bool IsChannelExtension { get; }

        /// <summary>Name of the device.</summary>
        public string Name { get; }

        /// <summary>Firmware on the device.</summary>
        public int CurrentVersion { get; }

        /// <summary>Newest firmware on the server, -1 for none.</summary>
        public int ServerVersion { get; }

        /// <summary>The server has newer firmware.</summary>
        public bool IsFirmwareOutOfDate => ServerVersion > CurrentVersion;

        /// <summary>The update is done.</summary>
        public bool FirmwareUpdateCompleted { get; set; }
    }
}
