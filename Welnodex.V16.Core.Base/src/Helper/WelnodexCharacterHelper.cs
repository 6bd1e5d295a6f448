using System.Linq;

namespace Welnodex.V16.Core.Base.Helper
{
    /// <summary>
    /// Keeps names to the characters a timer can show.
    /// </summary>
    public static class WelnodexCharacterHelper
    {
        private const string Extra = "äöüÄÖÜß°";

        /// <summary>
        /// The text without characters other than printable ASCII and German umlauts.
        /// </summary>
        public static string RemoveInvalidWelnodexChars(string text)
        {
            return text == null ? null : new string(text.Where(c => (c >= ' ' && c <= '~') || Extra.Contains(c)).ToArray());
        }
    }
}
