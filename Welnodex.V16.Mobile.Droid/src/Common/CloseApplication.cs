/*
 * Closes the app on request by finishing the main activity together with every activity below it
 * that shares its task affinity.
 */
using Android.OS;
using Welnodex.V16.Mobile.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.CloseApplication))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    class CloseApplication : ICloseApplication
    {
        public void CloseApp()
        {
            MainActivity.Activity.FinishAffinity();
        }
    }
}
