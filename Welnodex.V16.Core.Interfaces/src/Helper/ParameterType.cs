/*
 * Holds a single parameter kind, Channels, with value 0.
 */
namespace Welnodex.V16.Core.Interfaces.Helper
{
    public enum ParameterType
    {
        Channels,
    }
}
