/*
 * Three compatibility outcomes, numbered COMPATIBLE 0, INCOMPATIBLE 1 and WARNING 2.
 */
namespace Welnodex.V16.Core.Interfaces.Common
{
    public enum TimerCompatibility
    {
        COMPATIBLE,
        INCOMPATIBLE,
        WARNING
    }
}
