/*
 * Resets Bluetooth LE access by replacing the app-wide App.BleAdapter with a newly constructed
 * Adapter, so later readers of App.BleAdapter get the new instance.
 */
using Welnodex.V16.Mobile.Interfaces;
using Robotics.Mobile.Core.Bluetooth.LE;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.RebootBLEAdapterMobile))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class RebootBLEAdapterMobile : IRebootBLEAdapterMobile
    {
        public void RebootBLEAdapter()
        {
            App.BleAdapter = new Adapter();
        }
    }
}
