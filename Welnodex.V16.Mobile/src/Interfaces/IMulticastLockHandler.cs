namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Lets the app receive multicast packets while a LAN search runs.
    /// </summary>
    public interface IMulticastLockHandler
    {
        void Lock();

        void Release();
    }
}
