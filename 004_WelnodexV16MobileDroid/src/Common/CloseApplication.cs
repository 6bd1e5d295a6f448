using Android.OS;
using Welnodex.V16.Mobile.Interfaces;

namespace Welnodex.V16.Mobile.Droid.Common
{
    /// <summary>
    /// Closes the app by finishing the main activity and every activity below it in the same task.
    /// </summary>
    class CloseApplication : ICloseApplication
    {
        public void CloseApp()
        {
            MainActivity.Activity.FinishAffinity();
        }
    }
}
