namespace Welnodex.V16.Core.Interfaces.Enums
{
    /// <summary>
    /// The state of a channel
    /// </summary>
    public enum ChannelStateType
    {
        /// <summary>
        /// Follows the programmed switching times.
        /// </summary>
        AUTO,
        /// <summary>
        /// Override until the next program switch.
        /// </summary>
        OVR,
        /// <summary>
        /// Permanently on.
        /// </summary>
        FixON,
        /// <summary>
        /// Permanently off.
        /// </summary>
        FixOFF,
        /// <summary>
        /// State could not be read.
        /// </summary>
        Unknown
    }
}
