/*
 * Declares the Android permissions that a Bluetooth LE permission check must hold, so the
 * Xamarin.Essentials permission base class can check and request them as one set.
 */
using System.Collections.Generic;
using System.Linq;
using Android;

namespace Welnodex.V16.Mobile.Droid.BLEExtensions
{
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Xamarin.Essentials;

    public class BLEPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        /// <summary>
        /// Every entry is flagged as a runtime permission, so each one is requested from the user
        /// at run time.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                // Up to Android 11 (API 30), BLE scanning is gated by location permissions. Newer
                // levels use the separate Bluetooth scan and connect permissions, with fine
                // location still required.
                if (Build.VERSION.SdkInt <= Android.OS.BuildVersionCodes.R)
                {
                    return new List<(string individualPermission, bool isRuntime)>
                    {
                        (Android.Manifest.Permission.AccessCoarseLocation, true),
                        (Android.Manifest.Permission.AccessFineLocation, true)
                    }.ToArray();
                }
                else
                {
                    return new List<(string individualPermission, bool isRuntime)>
                    {
                        (Android.Manifest.Permission.BluetoothScan, true),
                        (Android.Manifest.Permission.BluetoothConnect, true),
                        (Android.Manifest.Permission.AccessFineLocation, true)
                    }.ToArray();
                }


            }
        }
    }
}
