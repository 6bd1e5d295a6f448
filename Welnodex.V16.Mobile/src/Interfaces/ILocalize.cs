using System.Globalization;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// The phone's language.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale();
    }
}
