/*
 * Event data for an available firmware update, holding the device name and two version strings:
 * the version currently on the device and the one offered by the server. All three are read-only.
 */
using System;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class FirmwareUpdateAvailableEventArgs : EventArgs
    {
        public FirmwareUpdateAvailableEventArgs(string deviceName, string currentVersion, string serverVersion)
        {
            DeviceName = deviceName;
            CurrentVersion = currentVersion;
            ServerVersion = serverVersion;
        }

        public string DeviceName { get; }

        public string CurrentVersion { get; }

        public string ServerVersion { get; }
    }
}
