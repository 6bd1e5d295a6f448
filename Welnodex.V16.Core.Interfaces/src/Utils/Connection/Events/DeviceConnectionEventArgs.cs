/*
 * Event data for a device connection, keeping the given name as TimerName and identifying the
 * device by Bluetooth address, Guid, or both, according to the constructor. Every constructor also
 * accepts an optional rotation count (default 0), message (default null) and NewPinHandling flag
 * (default false).
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class DeviceConnectionEventArgs : EventArgs
    {
        public DeviceConnectionEventArgs(string name, string address, int rotationCount = 0, string message = null, bool newPinHandling = false)
        {
            TimerName = name;
            BluetoothAddress = address;
            RotationCount = rotationCount;
            Message = message;
            NewPinHandling = newPinHandling;
        }

        public DeviceConnectionEventArgs(string name, Guid id, int rotationCount = 0, string message = null, bool newPinHandling = false)
        {
            TimerName = name;
            Id = id;
            RotationCount = rotationCount;
            Message = message;
            NewPinHandling = newPinHandling;
        }

        /// <summary>
        /// Sets every property; the two shorter overloads leave either Id at the default Guid or
        /// BluetoothAddress null.
        /// </summary>
        public DeviceConnectionEventArgs(string name, Guid id, string address, int rotationCount = 0, string message = null, bool newPinHandling = false)
        {
            TimerName = name;
            Id = id;
            BluetoothAddress = address;
            RotationCount = rotationCount;
            Message = message;
            NewPinHandling = newPinHandling;
        }

        public string TimerName { get; }

        public string BluetoothAddress { get; }

        public Guid Id { get; }

        public string Message { get; }

        public int RotationCount { get; }

        public bool NewPinHandling { get; }
    }
}
