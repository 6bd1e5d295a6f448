/*
 * Launcher activity that shows the splash theme, waits three seconds on a background task and then
 * starts MainActivity. Pausing before the wait ends cancels that start, and the next resume begins
 * a fresh wait.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Util;
using Xamarin.Forms.Platform.Android;
using System.Threading;
using System.Threading.Tasks;
using Android.Content.PM;

namespace Welnodex.V16.Mobile.Droid
{
    /// <summary>
    /// NoHistory drops the splash from the back stack once it is left, so Back from MainActivity
    /// does not return here.
    /// </summary>
    [Activity(Label = "talento smart", Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : FormsAppCompatActivity
    {
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;

        /// <summary>
        /// Recreated on every OnResume. OnPause cancels the current one, which stops a pending
        /// start of MainActivity.
        /// </summary>
        CancellationTokenSource startupCts;

        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);

            Log.Debug(TAG, "SplashActivity.OnCreate");
        }

        // Launches the startup task
        protected override void OnResume()
        {
            base.OnResume();
            startupCts = new CancellationTokenSource();
            // Startup is async void, so this task finishes at its first await; the code after the
            // delay then runs without the task tracking it.
            Task startupWork = new Task(() => { Startup(); });
            startupWork.Start();
        }

        protected override void OnPause()
        {
            startupCts?.Cancel();
            base.OnPause();
        }

        // Simulates background work that happens behind the splash screen
        async void Startup()
        {
            // Captured before the delay, so the check below reads this run's token even if a later
            // OnResume has replaced the field.
            var cts = startupCts;
            Log.Debug(TAG, "Performing some startup work that takes a bit of time.");
            await Task.Delay(3000); // Simulate a bit of startup work.
            // For example, pausing one second in cancels this run; resuming creates a new token
            // and a new three-second wait.
            if (cts == null || cts.IsCancellationRequested) return;
            Log.Debug(TAG, "Startup work is finished - starting MainActivity.");
            StartActivity(new Intent(global::Android.App.Application.Context, typeof(MainActivity)));
        }
    }
}
