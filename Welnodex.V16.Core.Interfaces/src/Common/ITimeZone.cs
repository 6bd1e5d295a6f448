/*
 * Describes a time zone by name and UTC offset, also given in quarter hours, and finds other zones
 * by either offset form or lists them all.
 */
using System.Collections.Generic;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface ITimeZone
    {
        string Name { get; }
        int UTCOffset { get; }
        int UTCOffsetInQuarterHours { get; }
        ITimeZone GetTimeZoneByUTCOffsetQuarterHours(int timezoneoffsetquarterhours);
        string ZoneOffsetTimeToString();
        ITimeZone TimeZoneByOffset(int utcoffset);
        List<ITimeZone> GetTimeZoneList();
        ITimeZone Clone();
    }
}
