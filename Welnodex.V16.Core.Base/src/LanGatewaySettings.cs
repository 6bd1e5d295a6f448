using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Helper;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// The settings of a LAN gateway and the timers behind it.
    /// </summary>
    public class LanGatewaySettings : ILanGatewaySettings
    {
        /// <summary>
        /// Settings without timers, with the app's clock, place and display settings.
        /// </summary>
        public LanGatewaySettings()
        {
            var settings = ApplicationSettings.Instance;
            ConnectedTimers = new AsyncObservableCollection<ITimer>();
            DaylightSavingTime = TimerSettings.Copy(settings.DaylightSavingTime);
            TimeZone = settings.TimeZone;
            FirstDayOfWeek = settings.FirstDayOfWeek;
            Gps = settings.GeoData?.Clone();
            Time24hMode = settings.Time24hMode;
            DisplayLight = settings.DisplayLightSwitchOff;
            Language = settings.Language;
        }

        /// <summary>The timers behind the gateway.</summary>
        public AsyncObservableCollection<ITimer> ConnectedTimers { get; set; }

        /// <summary>Daylight saving rule.</summary>
        public DaylightSavingTime DaylightSavingTime { get; set; }

        /// <summary>Time zone.</summary>
        public ITimeZone TimeZone { get; set; }

        /// <summary>0 for Sunday, 1 for Monday.</summary>
        public int FirstDayOfWeek { get; set; }

        /// <summary>Place for the astro times.</summary>
        public GeoPoint Gps { get; set; }

        /// <summary>24 hour display.</summary>
        public bool Time24hMode { get; set; }

        /// <summary>Display light time.</summary>
        public int DisplayLight { get; set; }

        /// <summary>Cloud connection on.</summary>
        public bool Aws { get; set; }

        /// <summary>Display language.</summary>
        public CultureInfo Language { get; set; }

        /// <summary>True after an edit that is not sent yet.</summary>
        public bool HasChanged { get; set; }

        /// <summary>The settings and their timers as XML.</summary>
        public XElement ToXml()
        {
            return new XElement(nameof(LanGatewaySettings), XmlHelper.Attr("Language", Language?.Name),
                XmlHelper.Attr("FirstDayOfWeek", FirstDayOfWeek), XmlHelper.Attr("Time24hMode", Time24hMode),
                XmlHelper.Attr("DisplayLight", DisplayLight), XmlHelper.Attr("Aws", Aws),
                XmlHelper.Dst(DaylightSavingTime), XmlHelper.Zone(TimeZone), XmlHelper.Gps(Gps), ConnectedTimers.Select(t => t.ToXml()));
        }

        /// <summary>Reads the settings and their timers from XML.</summary>
        public void FromXml(XElement settings)
        {
            Language = XmlHelper.Culture(settings.ReadString("Language"));
            FirstDayOfWeek = settings.ReadInt("FirstDayOfWeek");
            Time24hMode = settings.ReadBool("Time24hMode");
            DisplayLight = settings.ReadInt("DisplayLight");
            Aws = settings.ReadBool("Aws");
            DaylightSavingTime = XmlHelper.ReadDst(settings);
            TimeZone = XmlHelper.ReadZone(settings) ?? TimeZone;
            Gps = XmlHelper.ReadGps(settings) ?? Gps;
            ConnectedTimers = new AsyncObservableCollection<ITimer>(settings.Elements(nameof(Timer)).Select(x => new Timer().FromXml(x)));
        }

        /// <summary>A full copy, timers included.</summary>
        public ILanGatewaySettings Clone()
        {
            var clone = new LanGatewaySettings();
            clone.FromXml(ToXml());
            clone.HasChanged = HasChanged;
            return clone;
        }

        /// <summary>Gives the connected timers the gateway's clock, place and display settings.</summary>
        public void UpdateTimers()
        {
            foreach (var timer in ConnectedTimers.Where(t => t.TimerSettings != null))
            {
                timer.TimerSettings.UpdateSettingsFromLanGateway(this);
            }
        }

        /// <summary>Takes the values of other settings; their timers are merged by system number.</summary>
        public void OverrideSettings(ILanGatewaySettings lanGatewaySettings)
        {
            DaylightSavingTime = TimerSettings.Copy(lanGatewaySettings.DaylightSavingTime);
            TimeZone = lanGatewaySettings.TimeZone?.Clone();
            FirstDayOfWeek = lanGatewaySettings.FirstDayOfWeek;
            Gps = lanGatewaySettings.Gps?.Clone();
            Time24hMode = lanGatewaySettings.Time24hMode;
            DisplayLight = lanGatewaySettings.DisplayLight;
            Aws = lanGatewaySettings.Aws;
            Language = lanGatewaySettings.Language;
            MergeTimers(lanGatewaySettings.ConnectedTimers, true);
        }

        /// <summary>
        /// Adds unknown timers; known ones (same system number) take name, PIN flag and online state, or all but program and type with full.
        /// </summary>
        internal void MergeTimers(IEnumerable<ITimer> timers, bool full)
        {
            foreach (var timer in (timers ?? Enumerable.Empty<ITimer>()).ToList())
            {
                var known = ConnectedTimers.FirstOrDefault(x => x.SystemCount == timer.SystemCount);
                if (known == null)
                {
                    timer.IsLanTimer = true;
                    ConnectedTimers.Add(timer);
                }
                else if (full)
                {
                    // Settings carry no programs: a known timer keeps its program and type.
                    var program = known.TimerProgram;
                    var properties = known.TimerProperties;
                    known.OverrideSettings(timer);
                    known.TimerProgram = program;
                    known.TimerProperties = properties;
                }
                else
                {
                    known.Name = timer.Name ?? known.Name;
                    known.IsPinProtected = timer.IsPinProtected;
                    known.OnlineState = timer.OnlineState;
                }
            }
        }
    }
}
