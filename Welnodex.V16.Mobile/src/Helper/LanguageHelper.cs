/*
 * Resolves a CultureInfo from Languages.Instance.AppLanguages by display name or device language
 * code, falling back to the default language.
 */
using System.Globalization;
using System.Linq;
using XLabs.Platform.Device;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Mobile.Helper
{
    public class LanguageHelper
    {
        /// <summary>
        /// Matching is exact and case-sensitive on DisplayName; no match gives the default.
        /// </summary>
        public static CultureInfo GetCultureInfo(string localeName) {
            return Languages.Instance.AppLanguages.FirstOrDefault(x => x.DisplayName.Equals(localeName)) ??
                   Languages.Instance.DefaultLanguage;
        }

        public static CultureInfo GetCultureInfoFromDevice(IDevice device) {
            // The two-letter ISO code is tried before the full culture name; any exception also
            // yields the default.
            try {
                CultureInfo language = Languages.Instance.AppLanguages.FirstOrDefault(x => x.TwoLetterISOLanguageName.Equals(device.LanguageCode))
                 ?? Languages.Instance.AppLanguages.FirstOrDefault(x => x.Name.Equals(device.LanguageCode));

                if(language == null){
                    language = Languages.Instance.DefaultLanguage;
                }

                return language;
            }
            catch {
                return Languages.Instance.DefaultLanguage;
            }
        }
    }
}
