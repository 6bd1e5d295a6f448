/*
 * Translates a key and, when a length limit is exceeded, tries a shorter variant of it.
 */
using System.Runtime.CompilerServices;

namespace Welnodex.V16.Mobile.Common
{
    public static class Localisation
    {
        public static string Translate(this string key, int maxChars = -1)
        {
            var trans = new TranslateExtension { Text = key };
            var locText = trans.ProvideValue(null).ToString();
            // For example, key Save with maxChars 4 whose translation has 9 characters is retried
            // as Save_short. The short text is not length-checked again, and the default of -1
            // turns the check off.
            if (maxChars > -1  && locText.Length > maxChars )
            {
                trans = new TranslateExtension { Text = key + "_short" };
                locText = trans.ProvideValue(null).ToString();
            }
            return locText;
        }

        public static string TranslateAndAddColon(string key, int maxChars = -1)
        {
            var locText = Translate(key, maxChars);
            return locText + ": ";
        }
    }
}
