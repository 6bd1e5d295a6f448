namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// The cloud service's settings, read from AwsSettings.json.
    /// </summary>
    public class AwsSettings
    {
        /// <summary>
        /// The folder the cloud stand-in keeps its users and things in; a relative path lies in the system's temporary folder.
        /// </summary>
        public string StateFolder { get; set; }
    }
}
