/*
 * Holds a LAN gateway's configurable settings, with XML round-tripping and cloning. These cover
 * the connected timers, daylight saving, time zone, first day of week, GPS position, 24-hour mode,
 * display light, an AWS flag and language. HasChanged is a settable flag, and OverrideSettings
 * takes another ILanGatewaySettings.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Helper;
using Welnodex.V16.Core.Interfaces.Utils;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface ILanGatewaySettings
    {
        AsyncObservableCollection<ITimer> ConnectedTimers { get; set; }
        DaylightSavingTime DaylightSavingTime { get; set; }
        ITimeZone TimeZone { get; set; }
        int FirstDayOfWeek { get; set; }
        GeoPoint Gps { get; set; }
        bool Time24hMode { get; set; }
        int DisplayLight { get; set; }
        bool Aws { get; set; }
        CultureInfo Language { get; set; }
        bool HasChanged { get; set; }

        XElement ToXml();
        void FromXml(XElement settings);
        ILanGatewaySettings Clone();
        void UpdateTimers();
        void OverrideSettings(ILanGatewaySettings lanGatewaySettings);
    }
}
