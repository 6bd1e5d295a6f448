namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// The installed app's version.
    /// </summary>
    public interface ITemplate
    {
        string SoftwareVersion { get; }
    }
}
