/*
 * Event data for a device found by discovery: a name, a service string and a native MAC string,
 * located by an address, a Guid, or both. Five constructors cover these combinations, two of them
 * also taking an integer TypeID.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public DeviceDiscoveredEventArgs(string name, string address, string service, string nativeMac)
        {
            DeviceName = name;
            Address = address;
            Service = service;
            NativeMac = nativeMac;
        }

        public DeviceDiscoveredEventArgs(string name, Guid id, string service, string nativeMac)
        {
            DeviceName = name;
            Id = id;
            Service = service;
            NativeMac = nativeMac;
        }

        public DeviceDiscoveredEventArgs(string name, Guid id, string address, string service, string nativeMac)
        {
            DeviceName = name;
            Id = id;
            Address = address;
            Service = service;
            NativeMac = nativeMac;
        }

        /// <summary>
        /// Address-based constructor that also records TypeID.
        /// </summary>
        public DeviceDiscoveredEventArgs(string name, string address, string service, string nativeMac, int typeID)
        {
            DeviceName = name;
            Address = address;
            Service = service;
            NativeMac = nativeMac;
            TypeID = typeID;
        }

        public DeviceDiscoveredEventArgs(string name, Guid id, string address, string service, string nativeMac, int typeID)
        {
            DeviceName = name;
            Id = id;
            Address = address;
            Service = service;
            NativeMac = nativeMac;
            TypeID = typeID;
        }

        /// <summary>
        /// Stays 0 under the three constructors without typeID, so 0 also reads as not given; Id
        /// likewise keeps the default Guid and Address null when they are not passed.
        /// </summary>
        public int TypeID { get; }

        public String DeviceName { get; }

        public string Address { get; }

        public Guid Id { get; }

        public string Service { get; }

        public string NativeMac { get; }
    }
}
