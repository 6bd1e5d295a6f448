/*
 * Holds a Wi-Fi multicast lock between Lock and Release, so the device keeps receiving multicast
 * packets. The WifiManager is looked up once, at construction. If it is null, both calls do
 * nothing.
 */
using Android.Content;
using Android.Net.Wifi;
using Welnodex.V16.Mobile.Interfaces;

namespace Welnodex.V16.Mobile.Droid.Common
{
    public class MulticastLockHandler : IMulticastLockHandler
    {
        private readonly WifiManager _wifiManager;
        private WifiManager.MulticastLock _multicastLock;

        public MulticastLockHandler()
        {
            _wifiManager = (WifiManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.WifiService);
        }

        public void Lock()
        {
            if (_wifiManager != null)
            {
                _multicastLock = _wifiManager.CreateMulticastLock("LockIt");
                _multicastLock.Acquire();
            }
        }

        public void Release()
        {
            if (_wifiManager != null && _multicastLock != null)
            {
                _multicastLock.Release();
                _multicastLock.Dispose();
                // Clearing the field makes a second Release a no-op and lets the next Lock create
                // a fresh lock.
                _multicastLock = null;
            }
        }
    }
}
