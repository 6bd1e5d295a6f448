namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// The cloud service's settings, read from AwsSettings.json.
    /// </summary>
    public class AwsSettings
    {
    }
}
