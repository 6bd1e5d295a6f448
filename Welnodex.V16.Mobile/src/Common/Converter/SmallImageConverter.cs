/*
 * Turns a binding value into the image resource name for a timer's small icon. An OemTimerType
 * value maps straight to a template image. A Guid is looked up through TimerManager, and the timer
 * found goes either to a device image or to a template image. Device images for five OEM timer
 * types are chosen by that type, and all other devices by the timer's OEMVersion, falling back to
 * the application-wide OEM version. Apart from the empty string returned for a null value, every
 * result is an ImageHelper constant.
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Core.Base;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class SmallImageConverter : IValueConverter
    {
        /// <summary>
        /// Order matters: the OemTimerType test runs before the null check and the Guid cast,
        /// because unboxing an enum value as Guid would throw. Any other non-null value that is not
        /// a Guid throws InvalidCastException at that cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is OemTimerType)
                return GetTemplateImageByType((OemTimerType) value);

            string imageSource = string.Empty;
            // A null binding value yields an empty source rather than a default image.
            if (value == null)
                return imageSource;

            Guid timerId = (Guid) value;
            // A Guid with no matching timer gives null here, which skips the device branch below.
            ITimer assignedTimer = TimerManager.Instance.GetTimerById(timerId);
            if (assignedTimer != null && !assignedTimer.IsTimerTemplate)
                return GetTimerImage(assignedTimer);
          
            // Reached for templates and for unknown ids alike; GetTemplateImage tolerates a null
            // timer and then returns the generic SOURCE_TABLE_TIMER_TEMPLATE.
            return GetTemplateImage(assignedTimer); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Splits real devices in two: B10, FMD, Tactic, Tactic_Bresser and Topica get
        /// type-specific icons, while every other timer, including one without TimerProperties,
        /// gets a brand icon from GetDeviceImage.
        /// </summary>
        private string GetTimerImage(ITimer timer)
        {
            string resource;

            if (timer.TimerProperties != null && 
                (timer.TimerProperties.OemTimerType.Equals(OemTimerType.B10) ||
                 timer.TimerProperties.OemTimerType.Equals(OemTimerType.FMD) ||
                 timer.TimerProperties.OemTimerType.Equals(OemTimerType.Tactic) ||
                 timer.TimerProperties.OemTimerType.Equals(OemTimerType.Tactic_Bresser) ||
                 timer.TimerProperties.OemTimerType.Equals(OemTimerType.Topica))) 
                resource = GetWelnodexDeviceImage(timer);
            else
                resource = GetDeviceImage(timer);

            return resource;
        }

        /// <summary>
        /// Picks the online or offline brand icon by the timer's own OEMVersion. Example: an
        /// offline timer whose TimerProperties is null makes the switch value null, so the default
        /// branch passes the app's OEM version to GetDefaultDeviceImageOffline; in a DALVERA app
        /// that gives the DALVERA offline icon, in any other the WELNODEX one.
        /// </summary>
        private string GetDeviceImage(ITimer timer)
        {
            string resource;
            // Read before the switches so both the online and the offline fallback use the
            // app-wide version when the timer's own version is missing or not DEV, WELNODEX or
            // DALVERA.
            var oemVersion = ApplicationContext.Instance.OemVersion;
            if (timer.OnlineState)
            {
                // DEV is shown with the same icon as WELNODEX.
                switch (timer?.TimerProperties?.OEMVersion)
                {
                    case OEMVersion.DEV:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_WELNODEX_ONLINE;
                        break;
                    case OEMVersion.WELNODEX:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_WELNODEX_ONLINE;
                        break;
                    case OEMVersion.DALVERA:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_DALVERA_ONLINE;
                        break;
                    default:
                        resource = GetDefaultDeviceImageOnline(oemVersion);
                        break;
                }
            }
            else
            {
                switch (timer?.TimerProperties?.OEMVersion)
                {
                    // Same mapping as the online branch, using the offline counterpart of each
                    // icon.
                    case OEMVersion.DEV:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_WELNODEX_OFFLINE;
                        break;
                    case OEMVersion.WELNODEX:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_WELNODEX_OFFLINE;
                        break;
                    case OEMVersion.DALVERA:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_DALVERA_OFFLINE;
                        break;
                    default:
                        resource = GetDefaultDeviceImageOffline(oemVersion);
                        break;
                }
            }
            return resource;
        }

        /// <summary>
        /// Falls back to the WELNODEX icon for every OEM version except DALVERA.
        /// </summary>
        private string GetDefaultDeviceImageOffline(OEMVersion version)
        {
            switch (version)
            {
                case OEMVersion.DALVERA:
                    return ImageHelper.SOURCE_TABLE_TIMER_DEVICE_DALVERA_OFFLINE;
                default:
                    return ImageHelper.SOURCE_TABLE_TIMER_DEVICE_WELNODEX_OFFLINE;
            }
        }

        /// <summary>
        /// Online counterpart of GetDefaultDeviceImageOffline with the same rule: DALVERA keeps its
        /// own icon, every other version gets WELNODEX.
        /// </summary>
        private string GetDefaultDeviceImageOnline(OEMVersion version)
        {
            switch (version)
            {
                case OEMVersion.DALVERA:
                    return ImageHelper.SOURCE_TABLE_TIMER_DEVICE_DALVERA_ONLINE;
                default:
                    return ImageHelper.SOURCE_TABLE_TIMER_DEVICE_WELNODEX_ONLINE;
            }
        }

        /// <summary>
        /// Maps a template timer to its type's template image; a null timer, null TimerProperties
        /// or an unlisted type all fall to the generic template image. Tactic_Bresser shares the
        /// Tactic image.
        /// </summary>
        private string GetTemplateImage(ITimer timer)
        {
            string resource;

            switch (timer?.TimerProperties?.OemTimerType)
            {
                case OemTimerType.FMD:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_FMD;
                    break;
                case OemTimerType.Tactic:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_TACTIC;
                    break;
                case OemTimerType.Tactic_Bresser:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_TACTIC;
                    break;
                case OemTimerType.Topica:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_TOPICA;
                    break;
                case OemTimerType.B10:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_B10;
                    break;
                default:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE;
                    break;
            }
            return resource;
        }

        /// <summary>
        /// Holds the same type-to-image table as GetTemplateImage but takes the OemTimerType
        /// directly. The two tables match entry for entry, so changing only one would make a type
        /// show different images depending on whether the binding passes the type or a timer id.
        /// </summary>
        private string GetTemplateImageByType(OemTimerType type)
        {
            string resource;

            switch (type)
            {
                case OemTimerType.FMD:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_FMD;
                    break;
                case OemTimerType.Tactic:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_TACTIC;
                    break;
                case OemTimerType.Tactic_Bresser:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_TACTIC;
                    break;
                case OemTimerType.Topica:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_TOPICA;
                    break;
                case OemTimerType.B10:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE_B10;
                    break;
                default:
                    resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE;
                    break;
            }
            return resource;
        }

        /// <summary>
        /// Device icons for the five OEM timer types that GetTimerImage routes here, split by
        /// online state.
        /// </summary>
        private string GetWelnodexDeviceImage(ITimer timer)
        {
            string resource;
            if (timer.OnlineState)
            {
                switch (timer?.TimerProperties?.OemTimerType)
                {
                    // B10 uses SOURCE_TIMER_DEVICE_B10 both online and offline, so its connection
                    // state does not show in the icon.
                    case OemTimerType.B10:
                        resource = ImageHelper.SOURCE_TIMER_DEVICE_B10;
                        break;
                    case OemTimerType.FMD:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_FMD_ONLINE;
                        break;
                    case OemTimerType.Tactic:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_TACTIC_ONLINE;
                        break;
                    case OemTimerType.Tactic_Bresser:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_TACTIC_ONLINE;
                        break;
                    case OemTimerType.Topica:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_TOPICA_ONLINE;
                        break;
                    // Falls back to the generic template image, not to a brand device icon.
                    default:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE;
                        break;
                }
            }
            else
            {
                switch (timer?.TimerProperties?.OemTimerType)
                {
                    case OemTimerType.B10:
                        resource = ImageHelper.SOURCE_TIMER_DEVICE_B10;
                        break;
                    case OemTimerType.FMD:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_FMD_OFFLINE;
                        break;
                    case OemTimerType.Tactic:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_TACTIC_OFFLINE;
                        break;
                    case OemTimerType.Tactic_Bresser:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_TACTIC_OFFLINE;
                        break;
                    case OemTimerType.Topica:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_TOPICA_OFFLINE;
                        break;
                    default:
                        resource = ImageHelper.SOURCE_TABLE_TIMER_TEMPLATE;
                        break;
                }
            }
            return resource;
        }
    }
}
