/*
 * Event data for a connected device, identified by name plus a Bluetooth address, a Guid, or both,
 * according to the constructor used; values not passed keep their defaults, null for
 * BluetoothAddress and the default Guid for Id.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class DeviceConnectedEventArgs : EventArgs
    {
        public DeviceConnectedEventArgs(string name, string address)
        {
            DeviceName = name;
            BluetoothAddress = address;
        }

        public DeviceConnectedEventArgs(string name, Guid id)
        {
            DeviceName = name;
            Id = id;
        }

        public DeviceConnectedEventArgs(string name, Guid id, string address)
        {
            DeviceName = name;
            Id = id;
            BluetoothAddress = address;
        }

        public string DeviceName { get; }

        public string BluetoothAddress { get; }

        public Guid Id { get; }
    }
}
