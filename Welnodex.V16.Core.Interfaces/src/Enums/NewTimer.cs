/*
 * Two search commands; Start and Stop are aliases sharing their values.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum NewTimer
    {
        StartSearching,
        StopSearching,
        Start = StartSearching,
        Stop = StopSearching
    }
}
