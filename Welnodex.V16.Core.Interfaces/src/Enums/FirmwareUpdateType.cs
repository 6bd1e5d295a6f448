/*
 * Firmware update targets Timer, B10, Extension and Unknown, numbered 0 to 3.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum FirmwareUpdateType
    {
        Timer,
        B10,
        Extension,
        Unknown
    }
}
