/*
 * Event data for a disconnected device, identified by name and by an address, a Guid, or both,
 * depending on the constructor; anything not passed keeps its default, null for Address and the
 * default Guid for Id.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class DeviceDisconnectedEventArgs : EventArgs
    {
        public DeviceDisconnectedEventArgs(string name, string address)
        {
            DeviceName = name;
            Address = address;
        }

        public DeviceDisconnectedEventArgs(string name, Guid id)
        {
            DeviceName = name;
            Id = id;
        }

        public DeviceDisconnectedEventArgs(string name, Guid id, string address)
        {
            DeviceName = name;
            Id = id;
            Address = address;
        }

        public string DeviceName { get; }

        public string Address { get; }

        public Guid Id { get; }
    }
}
