/*
 * Reboots the Bluetooth LE adapter through a platform implementation fetched from the
 * Xamarin.Forms dependency service. It then stores fresh BLE plugin instances in the app's static
 * NewBle and NewBleAdapter fields.
 */
using Welnodex.V16.Mobile.Interfaces;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    public class RebootBLEAdapterMobile
    {
        private readonly IRebootBLEAdapterMobile _bleAdapter = DependencyService.Get<IRebootBLEAdapterMobile>();

        public void RebootBLEAdapter()
        {
            _bleAdapter.RebootBLEAdapter();
            App.NewBle = CrossBluetoothLE.Current;
            App.NewBleAdapter = CrossBluetoothLE.Current.Adapter;
        }
    }
}
