using System;
using System.Collections.Generic;

namespace Welnodex.V16.Core.Interfaces.Utils.Definitions
{
    /// <summary>
    /// Constants shared by the core and the apps.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// Names under which the three timer connections are registered in the container.
        /// </summary>
        public const string BLUETOOTH_TIMER = "BluetoothTimer";
        public const string LAN_TIMER = "LanTimer";
        public const string AWS_TIMER = "AwsTimer";

        public const int GEO_COORDINATES_DECIMAL_PLACES = 4;
        public const double GEO_COORDINATES_LATITUDE_MIN = -90;
        public const double GEO_COORDINATES_LATITUDE_MAX = 90;
        public const double GEO_COORDINATES_LONGITUDE_MIN = -180;
        public const double GEO_COORDINATES_LONGITUDE_MAX = 180;

        /// <summary>
        /// The system number that addresses the LAN gateway itself rather than one of its timers.
        /// </summary>
        public const uint LANGATEWAY_SYSTEMCOUNT = 0;

        /// <summary>
        /// The last year that a timer program can hold.
        /// </summary>
        public const int MAXIMUM_YEAR = 2099;

        /// <summary>
        /// Bounds of a channel's service hour counter.
        /// </summary>
        public const uint NEXT_SERVICE_MIN = 0;
        public const uint NEXT_SERVICE_MAX = 65535;

        /// <summary>
        /// Bounds of a time command's offset in minutes.
        /// </summary>
        public const int OFFSET_MIN = -120;
        public const int OFFSET_MAX = 120;

        public const string REGEX_GUID =
            @"^[{(]?[0-9A-Fa-f]{8}-?[0-9A-Fa-f]{4}-?[0-9A-Fa-f]{4}-?[0-9A-Fa-f]{4}-?[0-9A-Fa-f]{12}[)}]?$";

        public const string REGEX_IPV4_OR_HOSTNAME =
            @"^(((25[0-5]|2[0-4]\d|1?\d?\d)\.){3}(25[0-5]|2[0-4]\d|1?\d?\d)|([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)(\.[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)*)$";

        /// <summary>
        /// Screens up to this diagonal, in inches, count as small.
        /// </summary>
        public const double SMALL_DEVICE_MAXIMUM_SIZE = 5.0;

        public const string TIMER_FILE_EXTENSION = ".tsml";

        public const string WILDCARD_MONTH = "**";
        public const string WILDCARD_YEAR = "****";

        /// <summary>
        /// The days of the week, from Monday to Sunday.
        /// </summary>
        public static readonly List<DayOfWeek> ALL_DAYS = new List<DayOfWeek>
        {
            DayOfWeek.Monday,
            DayOfWeek.Tuesday,
            DayOfWeek.Wednesday,
            DayOfWeek.Thursday,
            DayOfWeek.Friday,
            DayOfWeek.Saturday,
            DayOfWeek.Sunday
        };
    }
}
