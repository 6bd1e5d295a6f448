/*
 * Writes and reads the XML pieces that timer and gateway models share. Attr drops null values, so
 * the writers leave out absent settings. The Read extensions turn a missing attribute into the
 * type's default: 0, false, Guid.Empty, DateTime.MinValue or TimeSpan.Zero. Dst, Zone and Gps each
 * pair with a Read method that uses the same element and attribute names, and Join and Split do
 * the same for lists of numbers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Core.Base.Helper
{
    /// <summary>
    /// The XML parts that timers and LAN gateways share. Scalars are attributes, enums are written as numbers.
    /// </summary>
    internal static class XmlHelper
    {
        /// <summary>
        /// An attribute, or nothing when the value is null.
        /// </summary>
        public static XAttribute Attr(string name, object value)
        {
            // A null value gives a null attribute, which XElement skips as content, so callers can
            // pass it unchecked.
            return value == null ? null : new XAttribute(name, value);
        }

        public static string ReadString(this XElement element, string name)
        {
            return (string)element.Attribute(name);
        }

        public static int ReadInt(this XElement element, string name)
        {
            // A missing attribute reads as 0; a present one that is not a valid integer throws
            // FormatException.
            return (int?)element.Attribute(name) ?? 0;
        }

        public static bool ReadBool(this XElement element, string name)
        {
            return (bool?)element.Attribute(name) ?? false;
        }

        public static long ReadLong(this XElement element, string name)
        {
            return (long?)element.Attribute(name) ?? 0;
        }

        public static Guid ReadGuid(this XElement element, string name)
        {
            return (Guid?)element.Attribute(name) ?? Guid.Empty;
        }

        public static DateTime ReadDateTime(this XElement element, string name)
        {
            return (DateTime?)element.Attribute(name) ?? DateTime.MinValue;
        }

        public static TimeSpan ReadTimeSpan(this XElement element, string name)
        {
            return (TimeSpan?)element.Attribute(name) ?? TimeSpan.Zero;
        }

        public static XElement Dst(DaylightSavingTime dst)
        {
            // Mode is written as its number and cast back to the enum in ReadDst.
            return dst == null ? null : new XElement(nameof(DaylightSavingTime), Attr("Mode", (int)dst.Mode),
                Attr("Summer", dst.FixedDateSummer), Attr("Winter", dst.FixedDateWinter));
        }

        public static DaylightSavingTime ReadDst(XElement parent)
        {
            var e = parent.Element(nameof(DaylightSavingTime));
            // Unlike ReadZone and ReadGps, a missing element gives a default DaylightSavingTime
            // rather than null.
            return e == null ? new DaylightSavingTime() : new DaylightSavingTime
            {
                Mode = (DaylightSavingTimeMode)e.ReadInt("Mode"), FixedDateSummer = e.ReadDateTime("Summer"), FixedDateWinter = e.ReadDateTime("Winter")
            };
        }

        public static XElement Zone(ITimeZone zone)
        {
            return zone == null ? null : new XElement("TimeZone", Attr("Name", zone.Name), Attr("QuarterHours", zone.UTCOffsetInQuarterHours));
        }

        public static ITimeZone ReadZone(XElement parent)
        {
            var e = parent.Element("TimeZone");
            return e == null ? null : TimeZone.Find(e.ReadString("Name"), e.ReadInt("QuarterHours"));
        }

        public static XElement Gps(GeoPoint gps)
        {
            return gps == null ? null : new XElement("Gps", Attr("Longitude", gps.Longitude), Attr("Latitude", gps.Latitude));
        }

        public static GeoPoint ReadGps(XElement parent)
        {
            var e = parent.Element("Gps");
            // A missing coordinate reads as 0.
            return e == null ? null : new GeoPoint((double?)e.Attribute("Longitude") ?? 0, (double?)e.Attribute("Latitude") ?? 0);
        }

        public static CultureInfo Culture(string name)
        {
            // Null or empty gives the default language; an unknown name makes the CultureInfo
            // constructor throw.
            return string.IsNullOrEmpty(name) ? Languages.Instance.DefaultLanguage : new CultureInfo(name);
        }

        public static string Join<T>(System.Collections.Generic.IEnumerable<T> values)
        {
            // Convert.ToInt32 turns enum values into their numbers, so DayOfWeek Monday and
            // Wednesday give "1 3".
            return string.Join(" ", values.Select(v => Convert.ToInt32(v)));
        }

        public static int[] Split(string values)
        {
            // Reverses Join: "1 3" gives [1, 3], repeated spaces are skipped, null gives an empty
            // array, and a non-number throws.
            return (values ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }
    }
}
