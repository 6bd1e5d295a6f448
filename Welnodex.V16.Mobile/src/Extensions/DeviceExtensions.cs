using System;
using Xamarin.Forms;
using XLabs.Platform.Device;

namespace Welnodex.V16.Mobile.Extensions
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// Checks if the device is able to use the lates VA extensions (e.g. daylight saving time adjustment)
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool CanUseExtensions(this IDevice device)
        {
            // Android devices whose firmware version starts with "4." are excluded. Every other
            // platform is allowed.
            return !((Device.RuntimePlatform.Equals("Android")) && device.FirmwareVersion.StartsWith("4."));
        }
    }
}
