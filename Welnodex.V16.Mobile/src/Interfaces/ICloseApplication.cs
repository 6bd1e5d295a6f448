namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Ends the app.
    /// </summary>
    public interface ICloseApplication
    {
        void CloseApp();
    }
}
