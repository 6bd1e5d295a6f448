/*
 * Shows text as an Android toast, long or short, using the application context. Both methods
 * return as soon as the toast is queued, without waiting for it to appear or disappear.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Welnodex.V16.Mobile.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.Message))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class Message : IMessage
    {
        public async Task LongAlert(string message)
        {
            Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public async Task ShortAlert(string message)
        {
            Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
