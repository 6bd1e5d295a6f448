/*
 * Picks the large image source for a bound timer. A null value gives an empty path. A template
 * goes through GetTemplateImage, keyed only on the OEM timer type. A real device goes through
 * GetTimerImage, which sends the five listed OEM timer types to GetWelnodexDeviceImage and
 * everything else to GetDeviceImage, where the device's OEM version, its online state and, as a
 * fallback, the app-wide OEM version from the application context decide.
 */
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Mobile.Helper;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class LargeImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string imagePath = string.Empty;

            if (value == null)
            {
                return imagePath;
            }

            // A non-null value must be a timer; any other type makes this cast throw.
            ITimer timer = (ITimer)value;

            if (!timer.IsTimerTemplate)
            {
                return GetTimerImage(timer);
            }

            return GetTemplateImage(timer);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Splits devices on the OEM timer type: a timer whose properties name one of the five
        /// listed types uses the type-based images, while a timer with no properties, or with any
        /// other type, falls through to the OEM-version images.
        /// </summary>
        private string GetTimerImage(ITimer timer)
        {
            string imagePath;

            // The null check must come first, because each Equals call below reads the type from
            // the properties.
            if (timer.TimerProperties != null
                && (timer.TimerProperties.OemTimerType.Equals(OemTimerType.Welnodex)
                    || timer.TimerProperties.OemTimerType.Equals(OemTimerType.Feig)
                    || timer.TimerProperties.OemTimerType.Equals(OemTimerType.Tags)
                    || timer.TimerProperties.OemTimerType.Equals(OemTimerType.Tactic)
                    || timer.TimerProperties.OemTimerType.Equals(OemTimerType.Gardevan)))
            {
                imagePath = GetWelnodexDeviceImage(timer);
            }
            else
            {
                imagePath = GetDeviceImage(timer);
            }

            return imagePath;
        }

        /// <summary>
        /// Chooses by the device's OEM version and falls back to the app's own OEM version. None
        /// counts as Welnodex, e.g. an online device with version none shows the Welnodex online
        /// image.
        /// </summary>
        private string GetDeviceImage(ITimer timer)
        {
            string imagePath;

            // Read once up front; only the default branches below use it.
            var appVersion = ApplicationContext.Instance.OemVersion;

            if (timer.OnlineState)
            {
                // A timer without properties gives a null version here, which no case matches, so
                // it reaches the default branch and the app version decides; for example, null
                // properties in a Dalvera app give the Dalvera online image.
                switch (timer.TimerProperties?.OEMVersion)
                {
                    case OEMVersion.Welnodex:
                        imagePath = ImageHelper.SOURCE_TIMER_DEVICE_WELNODEX_ONLINE;
                        break;
                    case OEMVersion.none:
                        imagePath = ImageHelper.SOURCE_TIMER_DEVICE_WELNODEX_ONLINE;
                        break;
                    case OEMVersion.Dalvera:
                        imagePath = ImageHelper.SOURCE_TIMER_DEVICE_DALVERA_ONLINE;
                        break;
                    default:
                        imagePath = GetDefaultDeviceImageOnline(appVersion);
                        break;
                }
            }
            else
            {
                // Same mapping as the online branch, with the offline images.
                switch (timer.TimerProperties?.OEMVersion)
                {
                    case OEMVersion.Welnodex:
                        imagePath = ImageHelper.SOURCE_TIMER_DEVICE_WELNODEX_OFFLINE;
                        break;
                    case OEMVersion.none:
                        imagePath = ImageHelper.SOURCE_TIMER_DEVICE_WELNODEX_OFFLINE;
                        break;
                    case OEMVersion.Dalvera:
                        imagePath = ImageHelper.SOURCE_TIMER_DEVICE_DALVERA_OFFLINE;
                        break;
                    default:
                        imagePath = GetDefaultDeviceImageOffline(appVersion);
                        break;
                }
            }

            return imagePath;
        }

        /// <summary>
        /// Only Dalvera has its own offline image. Every other app version uses the Welnodex one.
        /// </summary>
        private string GetDefaultDeviceImageOffline(OEMVersion version)
        {
            string imagePath;
            switch (version)
            {
                case OEMVersion.Dalvera:
                    imagePath = ImageHelper.SOURCE_TIMER_DEVICE_DALVERA_OFFLINE;
                    break;
                default:
                    imagePath = ImageHelper.SOURCE_TIMER_DEVICE_WELNODEX_OFFLINE;
                    break;
            }

            return imagePath;
        }

        /// <summary>
        /// Online counterpart of the offline default: Dalvera, or else Welnodex.
        /// </summary>
        private string GetDefaultDeviceImageOnline(OEMVersion version)
        {
            string imagePath;
            switch (version)
            {
                case OEMVersion.Dalvera:
                    imagePath = ImageHelper.SOURCE_TIMER_DEVICE_DALVERA_ONLINE;
                    break;
                default:
                    imagePath = ImageHelper.SOURCE_TIMER_DEVICE_WELNODEX_ONLINE;
                    break;
            }

            return imagePath;
        }

        /// <summary>
        /// Template images depend only on the OEM timer type. Default, a null timer, null
        /// properties or an unlisted type all end at the generic template image. Tags and Tactic
        /// share one image, Feig maps to the FMD image and Welnodex to the B10 image.
        /// </summary>
        private string GetTemplateImage(ITimer timer)
        {
            switch (timer?.TimerProperties?.OemTimerType)
            {
                // Default breaks out of the switch to reach the generic image after it.
                case OemTimerType.Default:
                    break;
                case OemTimerType.Feig:
                    return ImageHelper.SOURCE_TIMER_TEMPLATE_FMD;
                case OemTimerType.Tags:
                    return ImageHelper.SOURCE_TIMER_TEMPLATE_TACTIC;
                case OemTimerType.Tactic:
                    return ImageHelper.SOURCE_TIMER_TEMPLATE_TACTIC;
                case OemTimerType.Gardevan:
                    return ImageHelper.SOURCE_TIMER_TEMPLATE_GARDEVAN;
                case OemTimerType.Welnodex:
                    return ImageHelper.SOURCE_TIMER_TEMPLATE_B10;
            }

            return ImageHelper.SOURCE_TIMER_TEMPLATE;
        }

        /// <summary>
        /// Called only after GetTimerImage has checked the properties for null and matched one of
        /// the five types, so this first read cannot hit null properties.
        /// </summary>
        private string GetWelnodexDeviceImage(ITimer timer)
        {
            OemTimerType? deviceType = timer.TimerProperties.OemTimerType;

            // The Welnodex type has a single image, whatever the online state.
            if (deviceType.Equals(OemTimerType.Welnodex))
            {
                return ImageHelper.SOURCE_TIMER_DEVICE_B10;
            }

            // The remaining four types split by online state; Tags and Tactic share the Tactic
            // images, and Feig maps to the FMD ones.
            if (timer.OnlineState)
            {
                // Re-reads the same type taken above, since the properties are already known to be
                // non-null.
                deviceType = timer?.TimerProperties?.OemTimerType;
                switch (deviceType)
                {
                    case OemTimerType.Feig:
                        return ImageHelper.SOURCE_TIMER_DEVICE_FMD_ONLINE;
                    case OemTimerType.Tags:
                        return ImageHelper.SOURCE_TIMER_DEVICE_TACTIC_ONLINE;
                    case OemTimerType.Tactic:
                        return ImageHelper.SOURCE_TIMER_DEVICE_TACTIC_ONLINE;
                    case OemTimerType.Gardevan:
                        return ImageHelper.SOURCE_TIMER_DEVICE_GARDEVAN_ONLINE;
                }
            }
            else
            {
                deviceType = timer?.TimerProperties?.OemTimerType;
                switch (deviceType)
                {
                    case OemTimerType.Feig:
                        return ImageHelper.SOURCE_TIMER_DEVICE_FMD_OFFLINE;
                    case OemTimerType.Tags:
                        return ImageHelper.SOURCE_TIMER_DEVICE_TACTIC_OFFLINE;
                    case OemTimerType.Tactic:
                        return ImageHelper.SOURCE_TIMER_DEVICE_TACTIC_OFFLINE;
                    case OemTimerType.Gardevan:
                        return ImageHelper.SOURCE_TIMER_DEVICE_GARDEVAN_OFFLINE;
                }
            }

            // Reached only if the type matches none of the cases, which the caller's check rules
            // out; the generic template image serves as the last fallback.
            return ImageHelper.SOURCE_TIMER_TEMPLATE;
        }
    }
}
