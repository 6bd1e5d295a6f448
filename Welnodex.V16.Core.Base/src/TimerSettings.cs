/*
 * Holds a timer's clock, place, display, channel and extension settings, and copies them between
 * instances and to and from the XML of a timer file. Channels is a derived list that
 * UpdateChannels rebuilds from TimerChannels and the extensions' channels, so every step that
 * replaces either list calls it afterwards. Clone leans on CopyFrom for everything but the
 * extensions, then clones those itself. FromXml starts from a new instance, so values the XML
 * lacks keep the constructor's defaults.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// The settings of a timer: clock, place, display, channels and channel extensions.
    /// </summary>
    public class TimerSettings : ITimerSettings
    {
        /// <summary>
        /// Settings without channels, with the app's clock, place and display settings.
        /// </summary>
        public TimerSettings()
        {
            // The collections start empty rather than null, because UpdateChannels, Clone and
            // ToXml enumerate them without null checks.
            CustomerInfo = new CustomerInfo();
            TimerChannels = new ObservableCollection<IChannel>();
            Channels = new ObservableCollection<IChannel>();
            Extensions = new List<IExtension>();
            DataHelper.ApplyAppSettingsToTimerSettings(this, ApplicationSettings.Instance);
        }

        /// <summary>Daylight saving rule.</summary>
        public DaylightSavingTime DaylightSavingTime { get; set; }

        /// <summary>Customer data.</summary>
        public ICustomerInfo CustomerInfo { get; set; }

        /// <summary>Time zone.</summary>
        public ITimeZone TimeZone { get; set; }

        /// <summary>Display language.</summary>
        public CultureInfo Language { get; set; }

        /// <summary>0 for Sunday, 1 for Monday.</summary>
        public int FirstDayOfWeek { get; set; }

        /// <summary>Place for the astro times.</summary>
        public GeoPoint Gps { get; set; }

        /// <summary>The timer's own channels.</summary>
        public ObservableCollection<IChannel> TimerChannels { get; set; }

        /// <summary>The timer's channels followed by the extension channels, as of UpdateChannels.</summary>
        public ObservableCollection<IChannel> Channels { get; private set; }

        /// <summary>Channel extension modules.</summary>
        public List<IExtension> Extensions { get; set; }

        /// <summary>24 hour display.</summary>
        public bool Time24hMode { get; set; }

        /// <summary>Astro times are used.</summary>
        public bool IsAstroActive { get; set; }

        /// <summary>Display light time in seconds, 255 for always.</summary>
        public int DisplayLight { get; set; }

        /// <summary>The timer takes the phone's time.</summary>
        public bool TimeSync { get; set; }

        /// <summary>True after an edit that is not saved yet.</summary>
        public bool HasChanged { get; set; }

        /// <summary>A full copy.</summary>
        public ITimerSettings Clone()
        {
            var clone = new TimerSettings();
            clone.CopyFrom(this);
            // Only IChannelExtension members are carried into the copy; other IExtension kinds in
            // the list do not appear in it.
            clone.Extensions = Extensions.OfType<IChannelExtension>().Select(x => (IExtension)x.Clone()).ToList();
            clone.HasChanged = HasChanged;
            // CopyFrom already built Channels, but with the new instance's empty Extensions; this
            // second call adds the cloned extensions' channels.
            clone.UpdateChannels();
            return clone;
        }

        /// <summary>Copies everything but the extensions.</summary>
        public void CopyFrom(ITimerSettings source)
        {
            // Copy turns a null rule into a new default rule, so DaylightSavingTime is not null
            // after this.
            DaylightSavingTime = Copy(source.DaylightSavingTime);
            CustomerInfo = source.CustomerInfo?.Clone();
            TimeZone = source.TimeZone?.Clone();
            // The same CultureInfo reference is shared, not copied.
            Language = source.Language;
            FirstDayOfWeek = source.FirstDayOfWeek;
            Gps = source.Gps?.Clone();
            // Each channel is cloned, so edits to this instance's channels do not reach the
            // source.
            TimerChannels = new ObservableCollection<IChannel>(source.TimerChannels.Select(c => c.Clone()));
            Time24hMode = source.Time24hMode;
            IsAstroActive = source.IsAstroActive;
            DisplayLight = source.DisplayLight;
            TimeSync = source.TimeSync;
            // Channels is rebuilt from this instance's own Extensions, which CopyFrom leaves as
            // they were.
            UpdateChannels();
        }

        /// <summary>Builds Channels from the timer's channels and those of the extensions.</summary>
        public void UpdateChannels()
        {
            // Builds a new collection each time, so handlers on the previous collection see no
            // change. Order: timer channels first, then each extension's channels in list order;
            // e.g. 2 timer channels and one extension with 2 give indices 0-1 and 2-3.
            Channels = new ObservableCollection<IChannel>(TimerChannels.Concat(Extensions.OfType<IChannelExtension>().SelectMany(x => x.Channels)));
        }

        /// <summary>Takes the clock, place and display settings of a LAN gateway.</summary>
        public void UpdateSettingsFromLanGateway(ILanGatewaySettings settings)
        {
            // Channels, extensions, customer data, IsAstroActive, TimeSync and HasChanged stay as
            // they were.
            DaylightSavingTime = Copy(settings.DaylightSavingTime);
            TimeZone = settings.TimeZone?.Clone();
            FirstDayOfWeek = settings.FirstDayOfWeek;
            Gps = settings.Gps?.Clone();
            Time24hMode = settings.Time24hMode;
            DisplayLight = settings.DisplayLight;
            Language = settings.Language;
        }

        /// <summary>
        /// Copies the mode and the two fixed dates into a new instance, so later edits do not
        /// affect the source.
        /// </summary>
        internal static DaylightSavingTime Copy(DaylightSavingTime dst)
        {
            return dst == null ? new DaylightSavingTime() : new DaylightSavingTime
            {
                Mode = dst.Mode, FixedDateSummer = dst.FixedDateSummer, FixedDateWinter = dst.FixedDateWinter
            };
        }

        internal static XElement ToXml(ITimerSettings s)
        {
            // Only channel extensions are written, as in Clone; the derived Channels list is not
            // stored.
            return s == null ? null : new XElement(nameof(TimerSettings), XmlHelper.Attr("Language", s.Language?.Name),
                XmlHelper.Attr("FirstDayOfWeek", s.FirstDayOfWeek), XmlHelper.Attr("Time24hMode", s.Time24hMode),
                XmlHelper.Attr("IsAstroActive", s.IsAstroActive), XmlHelper.Attr("DisplayLight", s.DisplayLight), XmlHelper.Attr("TimeSync", s.TimeSync),
                XmlHelper.Dst(s.DaylightSavingTime), XmlHelper.Zone(s.TimeZone), XmlHelper.Gps(s.Gps),
                Base.CustomerInfo.ToXml(s.CustomerInfo), s.TimerChannels.Select(Channel.ToXml),
                s.Extensions.OfType<IChannelExtension>().Select(ChannelExtension.ToXml));
        }

        internal static TimerSettings FromXml(XElement e)
        {
            // The null result lets Timer.FromXml fall back to a new TimerSettings.
            if (e == null)
            {
                return null;
            }
            var settings = new TimerSettings();
            settings.Language = XmlHelper.Culture(e.ReadString("Language"));
            settings.FirstDayOfWeek = e.ReadInt("FirstDayOfWeek");
            settings.Time24hMode = e.ReadBool("Time24hMode");
            settings.IsAstroActive = e.ReadBool("IsAstroActive");
            settings.DisplayLight = e.ReadInt("DisplayLight");
            settings.TimeSync = e.ReadBool("TimeSync");
            settings.DaylightSavingTime = XmlHelper.ReadDst(e);
            // A missing zone or GPS element keeps the default the constructor set.
            settings.TimeZone = XmlHelper.ReadZone(e) ?? settings.TimeZone;
            settings.Gps = XmlHelper.ReadGps(e) ?? settings.Gps;
            settings.CustomerInfo = Base.CustomerInfo.FromXml(e.Element(nameof(CustomerInfo)));
            // Elements are read in document order, which keeps the channel order that ToXml wrote.
            settings.TimerChannels = new ObservableCollection<IChannel>(e.Elements(nameof(Channel)).Select(Channel.FromXml));
            settings.Extensions = e.Elements(nameof(ChannelExtension)).Select(x => (IExtension)ChannelExtension.FromXml(x)).ToList();
            // Both lists are read first, so Channels reflects the stored channels and extensions.
            settings.UpdateChannels();
            return settings;
        }
    }
}
