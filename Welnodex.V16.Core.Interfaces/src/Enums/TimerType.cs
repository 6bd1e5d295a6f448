/*
 * Timer types from B10 at 0 to V16 at 15; Unknown here is 6, unlike OemTimerType.Unknown at 15.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum TimerType
    {
        B10,
        B15,
        B25,
        C15,
        C25,
        S25,
        Unknown,
        Easy,
        Essential,
        Compact_Exclusiv,
        Plus,
        Premium_2_channel,
        Premium_3_plus_channel,
        LanController,
        TimerWithExtensions,
        V16
    }
}
