/*
 * Holds what a timer reports about its own type, plus static tables that map OEM timer types and
 * OEM versions. GetDeviceTypeByOemTimerType looks an OEM type up in one dictionary and falls back
 * to Unknown. GetOemTimerTypesListByOemVersion copies one of three arrays into a new list, so
 * callers can change the result without touching the shared tables. No method here changes the
 * tables. The instance properties are plain settable values that whoever reads the timer fills in.
 */
using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// What a timer tells about its own type when it is read, and the tables that map an OEM
    /// timer type to its timer family and an OEM version to the types it sells.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Several OEM types fold into one family. For example, Trend and Premium both give Plus,
        /// and Exclusiv and Compact both give Compact_Exclusiv. Types that are not keys here, such
        /// as W1 or Tactic, resolve to Unknown through the lookup below.
        /// </summary>
        private static readonly Dictionary<OemTimerType, TimerType> TimerTypeByOemTimerType =
            new Dictionary<OemTimerType, TimerType>
            {
                { OemTimerType.B10, TimerType.B10 },
                { OemTimerType.B15, TimerType.B15 },
                { OemTimerType.B25, TimerType.B25 },
                { OemTimerType.C15, TimerType.C15 },
                { OemTimerType.C25, TimerType.C25 },
                { OemTimerType.S25, TimerType.S25 },
                { OemTimerType.Easy, TimerType.Easy },
                { OemTimerType.Essential, TimerType.Essential },
                { OemTimerType.TasuEssential, TimerType.Essential },
                { OemTimerType.Exclusiv, TimerType.Compact_Exclusiv },
                { OemTimerType.Compact, TimerType.Compact_Exclusiv },
                { OemTimerType.Plus, TimerType.Plus },
                { OemTimerType.Trend, TimerType.Plus },
                { OemTimerType.Premium, TimerType.Plus },
                { OemTimerType.Premium2Channel, TimerType.Premium_2_channel },
                { OemTimerType.Premium3PlusChannel, TimerType.Premium_3_plus_channel },
            };

        /// <summary>
        /// This list also serves every OEMVersion other than Dalvera, TALLARA and Unknown, through
        /// the default branch. It includes B10T2D1, which has no entry in the family table above.
        /// </summary>
        private static readonly OemTimerType[] WelnodexTypes =
        {
            OemTimerType.Essential, OemTimerType.Exclusiv, OemTimerType.Plus, OemTimerType.Compact,
            OemTimerType.Trend, OemTimerType.Easy, OemTimerType.Premium, OemTimerType.Premium2Channel,
            OemTimerType.Premium3PlusChannel, OemTimerType.TasuEssential, OemTimerType.B10T2D1
        };

        /// <summary>
        /// Returned only for OEMVersion.Dalvera. None of these types has a family entry, so each
        /// maps to TimerType.Unknown.
        /// </summary>
        private static readonly OemTimerType[] DalveraTypes =
        {
            OemTimerType.Tactic, OemTimerType.Tactic_Bresser, OemTimerType.TACTIC2_BASIC_10
        };

        /// <summary>
        /// Returned only for OEMVersion.TALLARA. None of these types has a family entry either.
        /// </summary>
        private static readonly OemTimerType[] TallaraTypes =
        {
            OemTimerType.Topica, OemTimerType.FMD, OemTimerType.TOPICA2_SMALL_10, OemTimerType.FMD2_SMALL_10,
            OemTimerType.TOPICA2_SMALL_7, OemTimerType.FMD_SMALL_8_1
        };

        public int FirmwareVersion { get; set; }

        public string Manufacturer { get; set; }

        public OemTimerType OemTimerType { get; set; }

        public OEMVersion OemVersion { get; set; }

        public string TimerShortName { get; set; }

        public TimerType TimerType { get; set; }

        /// <summary>
        /// The timer family of an OEM timer type; Unknown where there is none.
        /// </summary>
        public static TimerType GetDeviceTypeByOemTimerType(OemTimerType oemTimerType)
        {
            // TryGetValue avoids a KeyNotFoundException for unmapped types. For example,
            // OemTimerType.Tactic gives TimerType.Unknown.
            return TimerTypeByOemTimerType.TryGetValue(oemTimerType, out var timerType) ? timerType : TimerType.Unknown;
        }

        /// <summary>
        /// A new list of the OEM timer types that an OEM version sells.
        /// </summary>
        public static List<OemTimerType> GetOemTimerTypesListByOemVersion(OEMVersion oemVersion)
        {
            // Every branch builds a fresh list, so adding or removing items in the result never
            // alters the static arrays.
            switch (oemVersion)
            {
                case OEMVersion.Dalvera:
                    return new List<OemTimerType>(DalveraTypes);
                case OEMVersion.TALLARA:
                    return new List<OemTimerType>(TallaraTypes);
                // Unknown gets an empty list rather than null, so callers can enumerate the result
                // without a check.
                case OEMVersion.Unknown:
                    return new List<OemTimerType>();
                // Any other OEMVersion value falls through to the Welnodex list, including a
                // number outside the declared members.
                default:
                    return new List<OemTimerType>(WelnodexTypes);
            }
        }
    }
}
