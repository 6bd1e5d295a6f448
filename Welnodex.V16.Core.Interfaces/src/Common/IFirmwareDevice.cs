/*
 * Describes devices for firmware updates. Each IFirmwareDevice pairs a Talento device with its
 * current and server firmware versions and an out-of-date flag. IFirmwareDevices holds the device
 * list, a list of out-of-date devices and a way to remove one.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using System.Collections.Generic;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface IFirmwareDevice
    {
        ITalentoDevice TalentoDevice { get; }
        bool IsDeviceConnected { get; }
        bool IsChannelExtension { get; }
        string Name { get; }
        int CurrentVersion { get; }
        int ServerVersion { get; }
        bool IsFirmwareOutOfDate { get; }
        bool FirmwareUpdateCompleted { get; set; }
    }

    public interface IFirmwareDevices
    {
        List<IFirmwareDevice> Devices { get; }
        List<IFirmwareDevice> OutOfDateDevices { get; }
        void RemoveDevice(IFirmwareDevice device);
    }
}
