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
        public static XAttribute A(string name, object value)
        {
            return value == null ? null : new XAttribute(name, value);
        }

        public static string S(this XElement element, string name)
        {
            return (string)element.Attribute(name);
        }

        public static int I(this XElement element, string name)
        {
            return (int?)element.Attribute(name) ?? 0;
        }

        public static bool B(this XElement element, string name)
        {
            return (bool?)element.Attribute(name) ?? false;
        }

        public static long L(this XElement element, string name)
        {
            return (long?)element.Attribute(name) ?? 0;
        }

        public static Guid G(this XElement element, string name)
        {
            return (Guid?)element.Attribute(name) ?? Guid.Empty;
        }

        public static DateTime D(this XElement element, string name)
        {
            return (DateTime?)element.Attribute(name) ?? DateTime.MinValue;
        }

        public static TimeSpan T(this XElement element, string name)
        {
            return (TimeSpan?)element.Attribute(name) ?? TimeSpan.Zero;
        }

        public static XElement Dst(DaylightSavingTime dst)
        {
            return dst == null ? null : new XElement(nameof(DaylightSavingTime), A("Mode", (int)dst.Mode),
                A("Summer", dst.FixedDateSummer), A("Winter", dst.FixedDateWinter));
        }

        public static DaylightSavingTime ReadDst(XElement parent)
        {
            var e = parent.Element(nameof(DaylightSavingTime));
            return e == null ? new DaylightSavingTime() : new DaylightSavingTime
            {
                Mode = (DaylightSavingTimeMode)e.I("Mode"), FixedDateSummer = e.D("Summer"), FixedDateWinter = e.D("Winter")
            };
        }

        public static XElement Zone(ITimeZone zone)
        {
            return zone == null ? null : new XElement("TimeZone", A("Name", zone.Name), A("QuarterHours", zone.UTCOffsetInQuarterHours));
        }

        public static ITimeZone ReadZone(XElement parent)
        {
            var e = parent.Element("TimeZone");
            return e == null ? null : TimeZone.Find(e.S("Name"), e.I("QuarterHours"));
        }

        public static XElement Gps(GeoPoint gps)
        {
            return gps == null ? null : new XElement("Gps", A("Longitude", gps.Longitude), A("Latitude", gps.Latitude));
        }

        public static GeoPoint ReadGps(XElement parent)
        {
            var e = parent.Element("Gps");
            return e == null ? null : new GeoPoint((double?)e.Attribute("Longitude") ?? 0, (double?)e.Attribute("Latitude") ?? 0);
        }

        public static CultureInfo Culture(string name)
        {
            return string.IsNullOrEmpty(name) ? Languages.Instance.DefaultLanguage : new CultureInfo(name);
        }

        public static string Join<T>(System.Collections.Generic.IEnumerable<T> values)
        {
            return string.Join(" ", values.Select(v => Convert.ToInt32(v)));
        }

        public static int[] Split(string values)
        {
            return (values ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }
    }
}
