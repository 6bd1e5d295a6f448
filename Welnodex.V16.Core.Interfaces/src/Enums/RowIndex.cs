/*
 * Two row kinds: SwitchingProgramHeadline is 0 and TimeCommandHeadline is 1.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum RowIndex
    {
        SwitchingProgramHeadline,
        TimeCommandHeadline
    }
}
