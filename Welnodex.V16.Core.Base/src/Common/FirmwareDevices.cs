using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Base.Common
{
    /// <summary>
    /// A timer and its channel extensions with their firmware, compared against the firmware lists of ApplicationContext.
    /// </summary>
    public class FirmwareDevices : IFirmwareDevices
    {
        /// <summary>
        /// The timer (B10 timers against the B10 list) and each of its extensions.
        /// </summary>
        public FirmwareDevices(ITimer timer)
        {
            var context = ApplicationContext.Instance;
            var timerFirmware = timer.TimerProperties?.TimerType == TimerType.B10 ? context.FirmwareB10 : context.FirmwareTimer;
            Devices = new List<IFirmwareDevice>
            {
                new FirmwareDevice(timer, timer.Name, timer.OnlineState, false, timer.DeviceInfo?.FirmwareVersion ?? 0, Newest(timerFirmware))
            };
            foreach (var extension in timer.TimerSettings?.Extensions.OfType<IChannelExtension>() ?? Enumerable.Empty<IChannelExtension>())
            {
                Devices.Add(new FirmwareDevice(extension, extension.BluetoothName, timer.OnlineState, true,
                    extension.DeviceInfo?.FirmwareVersion ?? 0, Newest(context.FirmwareChannelExtensions)));
            }
        }

        /// <summary>All devices.</summary>
        public List<IFirmwareDevice> Devices { get; }

        /// <summary>Devices with newer firmware on the server.</summary>
        public List<IFirmwareDevice> OutOfDateDevices => Devices.Where(x => x.IsFirmwareOutOfDate).ToList();

        /// <summary>Takes a device off the list.</summary>
        public void RemoveDevice(IFirmwareDevice device)
        {
            Devices.Remove(device);
        }

        private static int Newest(FirmwareInfos infos)
        {
            return infos?.NewestVersion?.BleNumber ?? -1;
        }
    }
}
