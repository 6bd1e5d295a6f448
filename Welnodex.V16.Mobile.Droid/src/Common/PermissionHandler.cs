/*
 * Checks and requests the runtime permissions used for Bluetooth LE and location, and prompts the
 * user to switch on GPS. The BLE methods use Xamarin.Essentials with BLEExtensions.BLEPermission,
 * showing an explanatory dialog first when Android asks for a rationale. The GPS methods use the
 * main activity's own permission request and the location manager. Dialogs are built on
 * MainActivity.Activity and shown on the main thread. GetPermissionForLAN reports true without
 * checking anything.
 */
using System;
using Android;
using Android.OS;
using Welnodex.V16.Mobile.Interfaces;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.Locations;
using Android.Content;
using Android.Content.PM;
using Welnodex.V16.Mobile.Common;
using Xamarin.Forms;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.PermissionHandler))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class PermissionHandler : IPermissionHandler
    {
        /// <summary>
        /// Returns true at once if the permission is already granted. Otherwise it requests the
        /// permission and returns whether the user granted it.
        /// </summary>
        public async Task<bool> CheckAndRequestBLEPermission()
        {
            var status = await Permissions.CheckStatusAsync<BLEExtensions.BLEPermission>();
            if (status == PermissionStatus.Granted) return true;

            // Need explanation of the permission required
            if (Permissions.ShouldShowRationale<BLEExtensions.BLEPermission>())
            {
                // Fire-and-forget: the rationale dialog is queued on the main thread, and the
                // request below does not wait for it to be dismissed.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    OpenAlertDialog(Localisation.Translate("permissionRequired"), Localisation.Translate("locationPermission"));
                });
            }

            // The request runs on the main thread, and the result below reflects the user's answer.
            status = await MainThread.InvokeOnMainThreadAsync(() => Permissions.RequestAsync<BLEExtensions.BLEPermission>());

            return status == PermissionStatus.Granted;
        }

        public void GetLocationPermissionForBluetooth()
        {
            // Below API level 23, permissions are granted at install time, so no runtime request
            // is made.
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return;
            }

            // Unlike CheckAndRequestBLEPermission, this reports no result; the method returns
            // before the status check has run.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var status = await Permissions.CheckStatusAsync<BLEExtensions.BLEPermission>();

                if (!status.Equals(PermissionStatus.Granted))
                {
                    if (Permissions.ShouldShowRationale<BLEExtensions.BLEPermission>())
                    {
                        OpenAlertDialog(Localisation.Translate("permissionRequired"), Localisation.Translate("locationPermission"));
                    }
                    await Permissions.RequestAsync<BLEExtensions.BLEPermission>();
                }
            });
        }

        /// <summary>
        /// Below API 23 it only checks that GPS is on. From API 23 it first asks for coarse
        /// location, and checks GPS only once that permission is granted, so the GPS prompt waits
        /// for a later call.
        /// </summary>
        public void GetLocationPermissionForGPS()
        {
            // Android Version-Check
            if ((int)Build.VERSION.SdkInt < 23)
            {
                if (!this.IsGPSEnabled())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OpenAlertDialogWithAction
                            (
                                Localisation.Translate("locationServicesDisabled"),
                                Localisation.Translate("locationAccessGPS"),
                                (sender, args) => OpenLocationSettings()
                            );
                    });
                }
            }
            else
            {
                // Android-Location Context-Permission
                if (MainActivity.Context.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
                {
                    // The user's answer arrives in the main activity's permission callback under
                    // LocationGPSPermissionId, not in this method.
                    MainActivity.Activity.RequestPermissions(MainActivity.PermissionsLocation, MainActivity.LocationGPSPermissionId);
                }
                else
                {
                    if (!this.IsGPSEnabled())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OpenAlertDialogWithAction
                                (
                                    Localisation.Translate("locationServicesDisabled"),
                                    Localisation.Translate("locationAccessGPS"),
                                    (sender, args) => OpenLocationSettings()
                                );
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Shows the restart notice only on API 23 and above, when coarse location is granted and
        /// GPS is on.
        /// </summary>
        public void RestartRequiredAfterGPSActivation()
        {
            // Android Version-Check
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return;
            }

            // Android-Location Context-Permission
            if (
                (MainActivity.Context.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) ==
                 Permission.Granted) && this.IsGPSEnabled())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OpenAlertDialog(Localisation.Translate("information"), Localisation.Translate("restartRequired"));
                });
            }
        }

        public async Task<bool> GetPermissionForLAN()
        {
            return true;
        }

        #region Private methods

        private bool IsGPSEnabled()
        {
            // A null LocationManager counts as GPS being off.
            return ((LocationManager)MainActivity.Context.GetSystemService(Context.LocationService))?.IsProviderEnabled(LocationManager.GpsProvider) ?? false;
        }

        private void OpenLocationSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            // NewTask lets the settings screen start even if MainActivity.Context is not an
            // Activity.
            intent.SetFlags(ActivityFlags.NewTask);
            MainActivity.Context.StartActivity(intent);
        }

        /// <summary>
        /// The dialog cannot be cancelled; its OK button runs the given action and its Cancel
        /// button only closes it.
        /// </summary>
        private void OpenAlertDialogWithAction(string title, string message, EventHandler<DialogClickEventArgs> action)
        {
            new AlertDialog.Builder(MainActivity.Activity)
                .SetTitle(title)
                .SetCancelable(false)
                .SetMessage(message)
                .SetPositiveButton(Localisation.Translate("ok"), action)
                .SetNegativeButton(Localisation.Translate("cancel"), (sender, args) => { })
                .Show();
        }

        /// <summary>
        /// Information dialog with one button, which only closes it. Back and taps outside do not
        /// dismiss it.
        /// </summary>
        private void OpenAlertDialog(string title, string message)
        {
            new AlertDialog.Builder(MainActivity.Activity)
                .SetTitle(title)
                .SetCancelable(false)
                .SetMessage(message)
                .SetNegativeButton(Localisation.Translate("ok"), (sender, args) => { })
                .Show();
        }

        #endregion
    }
}
