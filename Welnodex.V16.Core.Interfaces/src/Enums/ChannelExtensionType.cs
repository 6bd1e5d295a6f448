/*
 * Two extension kinds, numbered CE2 0 and Unknown 1 by declaration order.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum ChannelExtensionType
    {
        CE2,
        Unknown,
    }
}
