using System.Threading.Tasks;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Asks the user for the permissions Bluetooth, location and the LAN search need.
    /// </summary>
    public interface IPermissionHandler
    {
        Task<bool> CheckAndRequestBLEPermission();

        void GetLocationPermissionForBluetooth();

        void GetLocationPermissionForGPS();

        Task<bool> GetPermissionForLAN();

        void RestartRequiredAfterGPSActivation();
    }
}
