/*
 * Converts the Android default locale to a .NET CultureInfo and either returns it or applies it to
 * the current thread; the class is registered with the Xamarin.Forms DependencyService.
 */
using System;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;

using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.Droid.Common;

[assembly: Dependency(typeof(Localize))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default;
            // Java writes locales as "de_DE" while .NET expects "de-DE", hence the underscore
            // swap.
            var netLanguage = androidLocale.ToString().Replace("_", "-");

            Console.WriteLine("android:" + androidLocale);
            Console.WriteLine("net:" + netLanguage);
            Console.WriteLine(Thread.CurrentThread.CurrentCulture);
            Console.WriteLine(Thread.CurrentThread.CurrentUICulture);

            // Unlike SetLocale there is no fallback here: an unknown name makes the constructor
            // throw CultureNotFoundException to the caller.
            return new CultureInfo(netLanguage);
        }

        public void SetLocale()
        {
            var androidLocale = Java.Util.Locale.Default;
            var netLanguage = androidLocale.ToString().Replace("_", "-");
            CultureInfo ci;
            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                // Fall back to the language part alone; keep the current cultures if that is unknown too.
                try
                {
                    ci = new CultureInfo(androidLocale.Language);
                }
                catch (CultureNotFoundException)
                {
                    return;
                }
            }
            // Only the calling thread is changed, and its formatting and UI cultures get the same
            // value.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

    }
}
