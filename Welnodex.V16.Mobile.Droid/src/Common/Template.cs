/*
 * Reads the installed app's version name from the Android package manager for the shared ITemplate
 * interface.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Welnodex.V16.Mobile.Interfaces;

namespace Welnodex.V16.Mobile.Droid.Common
{
    class Template : ITemplate
    {
        /// <summary> 
        /// Returns version name for android devices
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                Context context = Xamarin.Forms.Forms.Context as Context;
                // Flags 0 requests the basic package info, which already holds VersionName.
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }
    }
}
