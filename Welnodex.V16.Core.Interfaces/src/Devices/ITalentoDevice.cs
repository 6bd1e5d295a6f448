using Welnodex.V16.Core.Interfaces.Common;
using System;

namespace Welnodex.V16.Core.Interfaces.Devices
{
    /// <summary>
    /// Interface to let an object be a specific talento device object that can
    /// be connected to by bluetooth
    /// </summary>
    public interface ITalentoDevice 
    {
        /// <summary>
        /// App-side identity of the device, used as the key in the connection calls.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Bluetooth address as the platform exposes it. It may differ from NativeMac.
        /// </summary>
        string BluetoothAddress { get; set; }

        /// <summary>
        /// Raw MAC address. The PIN methods of the connection module take it explicitly.
        /// </summary>
        string NativeMac { get; set; }

        /// <summary>
        /// Advertised Bluetooth name.
        /// </summary>
        string BluetoothName { get; set; }

        /// <summary>
        /// Type information read from the device, see ReadTimerType.
        /// </summary>
        DeviceInfo DeviceInfo { get; set; }
    }
}
