/*
 * Three PIN states, numbered NotProtected 0, Unlocked 1 and Locked 2.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum PinProtectionState
    {
        NotProtected,
        Unlocked,
        Locked,
    }
}
