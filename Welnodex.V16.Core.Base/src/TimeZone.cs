using System;
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// A time zone as the timers know it: a name and an offset from UTC in quarter hours.
    /// The list comes from TimeZones.csv, one "Name;QuarterHours" per line.
    /// </summary>
    public class TimeZone : ITimeZone
    {
        private static List<ITimeZone> _timeZones;

        /// <summary>
        /// An empty zone, used to reach the list.
        /// </summary>
        public TimeZone() : this("UTC", 0)
        {
        }

        /// <summary>
        /// A zone with a name and its offset in quarter hours.
        /// </summary>
        public TimeZone(string name, int utcOffsetInQuarterHours)
        {
            Name = name;
            UTCOffsetInQuarterHours = utcOffsetInQuarterHours;
        }

        /// <summary>Display name.</summary>
        public string Name { get; }

        /// <summary>Whole hours of the offset.</summary>
        public int UTCOffset => UTCOffsetInQuarterHours / 4;

        /// <summary>Offset in quarter hours, e.g. 23 for UTC+5:45.</summary>
        public int UTCOffsetInQuarterHours { get; }

        /// <summary>The first zone of the list with this offset in quarter hours.</summary>
        public ITimeZone GetTimeZoneByUTCOffsetQuarterHours(int timezoneoffsetquarterhours)
        {
            return GetTimeZoneList().FirstOrDefault(x => x.UTCOffsetInQuarterHours == timezoneoffsetquarterhours);
        }

        /// <summary>The offset as text, e.g. "+05:45".</summary>
        public string ZoneOffsetTimeToString()
        {
            var quarters = Math.Abs(UTCOffsetInQuarterHours);
            return $"{(UTCOffsetInQuarterHours < 0 ? "-" : "+")}{quarters / 4:00}:{quarters % 4 * 15:00}";
        }

        /// <summary>The first zone of the list with this offset in whole hours.</summary>
        public ITimeZone TimeZoneByOffset(int utcoffset)
        {
            return GetTimeZoneByUTCOffsetQuarterHours(utcoffset * 4);
        }

        /// <summary>
        /// The zones of TimeZones.csv; empty until the file system is known.
        /// </summary>
        public List<ITimeZone> GetTimeZoneList()
        {
            if (_timeZones == null)
            {
                var fileSystem = ApplicationContext.Instance.FileSystem;
                var content = fileSystem?.LoadFile(fileSystem.TimeZonesFilePath);
                if (string.IsNullOrEmpty(content))
                {
                    return new List<ITimeZone>();
                }
                _timeZones = content.Split('\n').Select(l => l.Trim().Split(';')).Where(p => p.Length == 2 && int.TryParse(p[1], out _))
                    .Select(p => (ITimeZone)new TimeZone(p[0], int.Parse(p[1]))).ToList();
            }
            return _timeZones;
        }

        /// <summary>A copy of the zone.</summary>
        public ITimeZone Clone()
        {
            return new TimeZone(Name, UTCOffsetInQuarterHours);
        }

        /// <summary>Zones are equal when name and offset are.</summary>
        public override bool Equals(object obj)
        {
            return obj is ITimeZone zone && zone.Name == Name && zone.UTCOffsetInQuarterHours == UTCOffsetInQuarterHours;
        }

        /// <summary>Hash of name and offset.</summary>
        public override int GetHashCode()
        {
            return (Name ?? "").GetHashCode() ^ UTCOffsetInQuarterHours;
        }

        /// <summary>The name.</summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The zone of the list with this name, else a zone with this offset, else a new one.
        /// </summary>
        internal static ITimeZone Find(string name, int quarterHours)
        {
            var list = new TimeZone().GetTimeZoneList();
            return list.FirstOrDefault(x => x.Name == name) ?? list.FirstOrDefault(x => x.UTCOffsetInQuarterHours == quarterHours)
                ?? new TimeZone(name, quarterHours);
        }

        /// <summary>
        /// Forgets the list read, so that a new file system is read again.
        /// </summary>
        internal static void Reset()
        {
            _timeZones = null;
        }
    }
}
