namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Switches the phone's Bluetooth adapter off and on again.
    /// </summary>
    public interface IRebootBLEAdapterMobile
    {
        void RebootBLEAdapter();
    }
}
