using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welnodex.V16.Core.Interfaces.Utils
{
    /// <summary>
    /// The languages the app shows its texts in and the languages a timer can show, each with its
    /// native name in the same order for pickers.
    /// </summary>
    public class Languages
    {
        private Languages()
        {
            AppLanguages = new List<CultureInfo> { new CultureInfo("en"), new CultureInfo("de") };
            TimerLanguages = new[] { "de", "en", "fr", "it", "es", "nl" }.Select(x => new CultureInfo(x)).ToList();
            NativeAppLanguages = AppLanguages.Select(x => x.NativeName).ToList();
            NativeTimerLanguages = TimerLanguages.Select(x => x.NativeName).ToList();
        }

        public static Languages Instance { get; } = new Languages();

        public List<CultureInfo> AppLanguages { get; }

        public List<CultureInfo> TimerLanguages { get; }

        public List<string> NativeAppLanguages { get; }

        public List<string> NativeTimerLanguages { get; }

        public CultureInfo DefaultLanguage => AppLanguages[0];

        /// <summary>
        /// The language the app shows its texts in; null until the settings have set it.
        /// </summary>
        public CultureInfo SelectedLanguage { get; set; }
    }
}
