using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// The user's settings, kept in Settings.csv as one "Key;Value" per line.
    /// </summary>
    public class ApplicationSettings : IApplicationSettings
    {
        private const string DateFormat = "yyyy-MM-dd";
        private const string DefaultTimeZone = "(UTC+01:00) Amsterdam, Berlin, Rome, Vienna";

        /// <summary>
        /// Settings with the defaults.
        /// </summary>
        public ApplicationSettings()
        {
            LoadDefault();
        }

        /// <summary>The settings in use.</summary>
        public static ApplicationSettings Instance { get; internal set; } = new ApplicationSettings();

        /// <summary>App language.</summary>
        public CultureInfo Language { get; set; }

        /// <summary>New timers take the phone's time.</summary>
        public bool TimeSync { get; set; }

        /// <summary>Time format.</summary>
        public string TimeFormat { get; set; }

        /// <summary>Place for the astro times.</summary>
        public GeoPoint GeoData { get; set; }

        /// <summary>Time zone.</summary>
        public ITimeZone TimeZone { get; set; }

        /// <summary>24 hour display.</summary>
        public bool Time24hMode { get; set; }

        /// <summary>Notifications are shown.</summary>
        public bool ShowNotification { get; set; }

        /// <summary>Astro times are used.</summary>
        public bool IsAstroActive { get; set; }

        /// <summary>Daylight saving rule.</summary>
        public DaylightSavingTime DaylightSavingTime { get; set; }

        /// <summary>0 for Sunday, 1 for Monday.</summary>
        public int FirstDayOfWeek { get; set; }

        /// <summary>Display light time in seconds, 255 for always.</summary>
        public int DisplayLightSwitchOff { get; set; }

        /// <summary>Chart color of "on", as #RRGGBB.</summary>
        public string ChartColorOn { get; set; }

        /// <summary>Chart color of "off".</summary>
        public string ChartColorOff { get; set; }

        /// <summary>Chart color of random commands.</summary>
        public string ChartColorRandom { get; set; }

        /// <summary>Chart background color.</summary>
        public string ChartColorBackground { get; set; }

        /// <summary>Chart color of astro commands.</summary>
        public string ChartColorAstro { get; set; }

        /// <summary>The cloud may be used.</summary>
        public bool IsAwsAllowed { get; set; }

        /// <summary>Cloud user name.</summary>
        public string Username { get; set; }

        /// <summary>Cloud password.</summary>
        public string Password { get; set; }

        /// <summary>True until the first run is over.</summary>
        public bool FirstRun { get; set; }

        /// <summary>The user declined the permission request for good.</summary>
        public bool NeverAskAgainClicked { get; set; }

        /// <summary>The privacy policy is accepted.</summary>
        public bool PrivacyPolicyAccepted { get; set; }

        /// <summary>Path of the firmware list (Product;PartNumber;Version;Release;Eeprom per line); empty for none.</summary>
        public string FirmwareListPath { get; set; }

        /// <summary>Where the LAN scan sends its discovery datagram, as "host:port"; empty for no scan.</summary>
        public string LanScanAddress { get; set; }

        /// <summary>Sets every setting to its default.</summary>
        public void LoadDefault()
        {
            FromCsv("");
        }

        /// <summary>A copy to edit.</summary>
        public IApplicationSettings Clone()
        {
            var clone = new ApplicationSettings();
            clone.FromCsv(ToCsv());
            return clone;
        }

        /// <summary>The settings as lines of "Key;Value".</summary>
        internal string ToCsv()
        {
            var values = new Dictionary<string, object>
            {
                [nameof(Language)] = Language.Name, [nameof(TimeSync)] = TimeSync, [nameof(TimeFormat)] = TimeFormat,
                ["Longitude"] = GeoData.Longitude, ["Latitude"] = GeoData.Latitude, [nameof(TimeZone)] = TimeZone.Name,
                [nameof(Time24hMode)] = Time24hMode, [nameof(ShowNotification)] = ShowNotification, [nameof(IsAstroActive)] = IsAstroActive,
                ["DaylightSavingTimeMode"] = DaylightSavingTime.Mode, ["DaylightSavingTimeSummer"] = DaylightSavingTime.FixedDateSummer.ToString(DateFormat),
                ["DaylightSavingTimeWinter"] = DaylightSavingTime.FixedDateWinter.ToString(DateFormat), [nameof(FirstDayOfWeek)] = FirstDayOfWeek,
                [nameof(DisplayLightSwitchOff)] = DisplayLightSwitchOff, [nameof(ChartColorOn)] = ChartColorOn, [nameof(ChartColorOff)] = ChartColorOff,
                [nameof(ChartColorRandom)] = ChartColorRandom, [nameof(ChartColorBackground)] = ChartColorBackground,
                [nameof(ChartColorAstro)] = ChartColorAstro, [nameof(IsAwsAllowed)] = IsAwsAllowed, [nameof(Username)] = Username,
                [nameof(Password)] = Password, [nameof(FirstRun)] = FirstRun, [nameof(NeverAskAgainClicked)] = NeverAskAgainClicked,
                [nameof(PrivacyPolicyAccepted)] = PrivacyPolicyAccepted, [nameof(FirmwareListPath)] = FirmwareListPath,
                [nameof(LanScanAddress)] = LanScanAddress
            };
            return string.Concat(values.Select(kv => $"{kv.Key};{Convert.ToString(kv.Value, CultureInfo.InvariantCulture)}\n"));
        }

        /// <summary>Reads "Key;Value" lines; a key that is missing gets its default.</summary>
        internal void FromCsv(string content)
        {
            var values = (content ?? "").Split('\n').Select(l => l.Trim().Split(new[] { ';' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
            string Get(string key, string fallback) => values.TryGetValue(key, out var value) ? value : fallback;
            bool Flag(string key, bool fallback) => bool.TryParse(Get(key, ""), out var flag) ? flag : fallback;
            int Number(string key, int fallback) => int.TryParse(Get(key, ""), out var number) ? number : fallback;
            double Degrees(string key, double fallback) =>
                double.TryParse(Get(key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var degrees) ? degrees : fallback;
            DateTime Date(string key, DateTime fallback) =>
                DateTime.TryParseExact(Get(key, ""), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : fallback;

            Language = XmlHelper.Culture(Get(nameof(Language), "en"));
            TimeSync = Flag(nameof(TimeSync), true);
            TimeFormat = Get(nameof(TimeFormat), "HH:mm");
            GeoData = new GeoPoint(Degrees("Longitude", 9), Degrees("Latitude", 49));
            TimeZone = Base.TimeZone.Find(Get(nameof(TimeZone), DefaultTimeZone), 4);
            Time24hMode = Flag(nameof(Time24hMode), true);
            ShowNotification = Flag(nameof(ShowNotification), true);
            IsAstroActive = Flag(nameof(IsAstroActive), false);
            DaylightSavingTime = new DaylightSavingTime
            {
                Mode = Enum.TryParse(Get("DaylightSavingTimeMode", ""), out DaylightSavingTimeMode mode) ? mode : DaylightSavingTimeMode.AutoEurope,
                FixedDateSummer = Date("DaylightSavingTimeSummer", new DateTime(DateTime.Now.Year, 3, 31)),
                FixedDateWinter = Date("DaylightSavingTimeWinter", new DateTime(DateTime.Now.Year, 10, 31))
            };
            FirstDayOfWeek = Number(nameof(FirstDayOfWeek), 1);
            DisplayLightSwitchOff = Number(nameof(DisplayLightSwitchOff), 120);
            ChartColorOn = Get(nameof(ChartColorOn), "#00A000");
            ChartColorOff = Get(nameof(ChartColorOff), "#D0D0D0");
            ChartColorRandom = Get(nameof(ChartColorRandom), "#FFA500");
            ChartColorBackground = Get(nameof(ChartColorBackground), "#FFFFFF");
            ChartColorAstro = Get(nameof(ChartColorAstro), "#FFD700");
            IsAwsAllowed = Flag(nameof(IsAwsAllowed), false);
            Username = Get(nameof(Username), "");
            Password = Get(nameof(Password), "");
            FirstRun = Flag(nameof(FirstRun), true);
            NeverAskAgainClicked = Flag(nameof(NeverAskAgainClicked), false);
            PrivacyPolicyAccepted = Flag(nameof(PrivacyPolicyAccepted), false);
            FirmwareListPath = Get(nameof(FirmwareListPath), "");
            LanScanAddress = Get(nameof(LanScanAddress), "");
        }
    }
}
