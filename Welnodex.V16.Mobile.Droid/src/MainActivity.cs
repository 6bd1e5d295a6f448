/*
 * Hosts the Android entry activity: it wires up platform libraries, Bluetooth, device services and
 * dependency registrations, then loads the shared Forms application. Intents carrying a .tsml
 * file, whether at startup or when delivered to the running single-task instance, go to
 * App.ImportTemplateFile. A failed import at startup removes the task and ends the process.
 * Permission results for coarse location and external storage write are turned into snackbars, a
 * restart dialog or a persisted never-ask-again flag. Context and Activity are exposed statically
 * once OnCreate runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Droid.Common;
using Google.Android.Material.Snackbar;
using MR.Gestures.Android;
using NControl.Controls.Droid;
using NControl.Droid;
using Plugin.BLE;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Welnodex.V16.Mobile.Droid
{
    /// <summary>
    /// SingleTask means a second file open reuses this instance and arrives through OnNewIntent
    /// rather than OnCreate.
    /// </summary>
    [Activity(
         Label = "talento smart",

         Icon = "@drawable/icon",
         Theme = "@style/MainTheme",
         NoHistory = false,
         MainLauncher = false,
         LaunchMode = LaunchMode.SingleTask,
         Exported = true,
         ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] {
        Intent.ActionView,
        Intent.ActionEdit }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "application/*", DataHost = "*", DataPathPattern = @".*\\.tsml")]
    [IntentFilter(new[] {
        Intent.ActionView,
        Intent.ActionEdit }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataMimeType = "application/*", DataScheme = "file", DataHost = "*", DataPathPattern = @".*\\.tsml")]
    public class MainActivity : FormsAppCompatActivity
    {
        public static readonly string[] PermissionsLocation = { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
        public static readonly string[] PermissionsStorage = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
        // Request codes passed with permission requests; OnRequestPermissionsResult compares
        // requestCode against LocationGPSPermissionId to decide whether a restart notice is shown.
        public static readonly int DefaultPermissionId = 0;
        public static readonly int LocationGPSPermissionId = 1;

        // Static accessors are assigned at the top of OnCreate, so they are null until the
        // activity has been created at least once.
        public static Context Context { get; private set; }
        public static Activity Activity { get; private set; }

        protected override async void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate so anything reached during Forms startup can already use
            // the static Context and Activity.
            Context = ApplicationContext;
            Activity = this;
            // The layout resources must be assigned before base.OnCreate, which inflates the tab
            // bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.FormsToolbar;

            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle);

            AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;

            InitFileSystem();
            DevExpress.Mobile.Forms.Init();
            
            Popup.Init(this, bundle);

            // Popup.Init runs before Forms.Init, and all renderer and library initialisation
            // completes before LoadApplication builds the Forms App.
            Forms.Init(this, bundle);

            Settings.LicenseKey = "YOUR-MR-GESTURES-LICENSE-KEY";
            NControlViewRenderer.Init();
            NControls.Init();

            DisableStrictFileUriRule();

            InitBluetooth();

            InitDevice();

            DependencyService.Register<XLabs.Platform.Services.Geolocation.Geolocator>();
            DependencyService.Register<Share>();
            DependencyService.Register<MulticastLockHandler>();

            // The import below depends on the App static state set up by LoadApplication, so the
            // intent is checked only afterwards.
            LoadApplication(new App(OEMVersion.Talento, true));

            //Check if intent open file
            if (!await InitIntentFile(this.Intent))
            {
                //Remove activity from Recent Task if Template File is corrupted or opening failed
                this.FinishAndRemoveTask();
                // Exits the whole process after removing the task, so a failed template import
                // leaves no running instance behind.
                System.Environment.Exit(0);
            }
        }

        // Handles files opened while the activity already exists; here the import result is
        // ignored and a failure does not close the app.
        protected override async void OnNewIntent(Intent intent)
        {
            await InitIntentFile(intent);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            Permission[] grantResults)
        {
            // An empty result array arrives when the request was interrupted, so nothing is
            // reported.
            if (grantResults.Length == 0)
            {
                return;
            }

            foreach (var permission in permissions)
            {
                switch (permission)
                {
                    case Android.Manifest.Permission.AccessCoarseLocation:
                        // Array.IndexOf maps the permission to its result position; with a
                        // duplicated name, the first position's result is used.
                        if (grantResults[Array.IndexOf(permissions, permission)] != Permission.Granted)
                        {
                            // After a denial, a false rationale flag means the user chose not to
                            // be asked again, and that choice is stored in the settings.
                            if (!ShouldShowRequestPermissionRationale(permission))
                            {
                                //never ask again clicked
                                ApplicationSettings.Instance.NeverAskAgainClicked = true;
                            }

                            Snackbar.Make(Window.DecorView.FindViewById(Android.Resource.Id.Content),
                                      Localisation.Translate("scanningFailed"), Snackbar.LengthLong).SetAction(
                                      Localisation.Translate("settings"), sender => { OpenAppSettings(); })
                                  .SetActionTextColor(Android.Graphics.Color.ParseColor("#EB0931")).Show();
                        }
                        else
                        {
                            // Only a location grant made under request code 1 triggers the restart
                            // notice; a grant under request code 0 produces no message.
                            if (requestCode == LocationGPSPermissionId)
                            {
                                AlertDialog(Localisation.Translate("information"),
                                    Localisation.Translate("restartRequired"));
                            }
                        }

                        break;
                    case Android.Manifest.Permission.WriteExternalStorage:
                        if (grantResults[Array.IndexOf(permissions, permission)] != Permission.Granted)
                        {
                            // A storage snackbar appears only when the denial is permanent, since
                            // the system will not prompt again and the settings screen is the only
                            // way back.
                            if (!ShouldShowRequestPermissionRationale(permission))
                            {
                                Snackbar.Make(Window.DecorView.FindViewById(Android.Resource.Id.Content),
                                          Localisation.Translate("storageAccessDenied"), Snackbar.LengthLong)
                                      .SetAction(Localisation.Translate("settings"), sender => { OpenAppSettings(); })
                                      .SetActionTextColor(Android.Graphics.Color.ParseColor("#EB0931")).Show();
                            }
                        }

                        break;
                    // Fine location and read storage results fall through here and get no feedback
                    // of their own.
                    default:
                        break;
                }
            }
        }

        private void AlertDialog(string title, string message)
        {
            // The dialog cannot be cancelled, so the OK button, whose handler does nothing, is the
            // only way to close it.
            new Android.App.AlertDialog.Builder(this).SetTitle(title).SetMessage(message).SetCancelable(false)
                .SetPositiveButton(Localisation.Translate("ok"), (sender, args) => { }).Show();
        }

        private void OpenAppSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            // Builds a "package:<name>" URI so the system settings page opens on this app's
            // details.
            var uri = Android.Net.Uri.FromParts("package", Android.App.Application.Context.PackageName, null);
            intent.SetData(uri);
            this.StartActivity(intent);
        }

        private static async Task<bool> InitIntentFile(Intent intent)
        {
            // Check if app has been started by a template file
            if (intent?.Data != null && intent.Action == Intent.ActionView)
            {
                // Only ActionView with data triggers an import. An ActionEdit intent, a data-less
                // intent or a null intent returns true, so OnCreate keeps running.
                return await App.ImportTemplateFile(intent.Data.ToString());
            }

            return true;
        }

        private static void HandleAndroidException(object sender, RaiseThrowableEventArgs e)
        {
            Log.Debug("Welnodex V16", e.Exception.ToString());
            // Marking the exception handled logs it and keeps the process alive instead of letting
            // the runtime terminate it.
            e.Handled = true;
        }

        private static void InitDevice()
        {
            var container = new XLabs.Ioc.SimpleContainer();
            container.Register<XLabs.Platform.Device.IDevice>(t => XLabs.Platform.Device.AndroidDevice.CurrentDevice);
            // The global resolver is installed only once per process. When the activity is
            // recreated, a new container is built but not installed.
            if (!XLabs.Ioc.Resolver.IsSet)
            {
                XLabs.Ioc.Resolver.SetResolver(container.GetResolver());
            }
        }

        private void DisableStrictFileUriRule()
        {
            // Fix for intents with file uris on API >24
            if ((int)Android.OS.Build.VERSION.SdkInt > 23)
            {
                var builder = new Android.OS.StrictMode.VmPolicy.Builder();
                Android.OS.StrictMode.SetVmPolicy(builder.Build());
            }
        }

        private static void InitBluetooth()
        {
            // Creates an instance from the Robotics BLE library and also stores the Plugin.BLE
            // singletons, so App holds both Bluetooth stacks at once.
            App.BleAdapter = new Robotics.Mobile.Core.Bluetooth.LE.Adapter();
            App.NewBleAdapter = CrossBluetoothLE.Current.Adapter;
            App.NewBle = CrossBluetoothLE.Current;
        }

        private void InitFileSystem()
        {
            var fs = new Common.FileSystemHandler();
            // Copies bundled asset files into the file system before Forms starts, so the shared
            // app can find them on first launch.
            fs.CopyDefaultFiles(Assets);
        }

        [Obsolete]
        public override void OnBackPressed()
        {
            // Lets the popup layer handle Back first, with base.OnBackPressed passed as the
            // fallback when no popup consumes it.
            Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
