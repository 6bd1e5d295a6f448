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
        Unknown,

        // Other names of the states above, as the callers write them.
        Auto = AUTO,
        Override = OVR,
        FixedOn = FixON,
        FixOn = FixON,
        FixedOff = FixOFF,
        FixOff = FixOFF
    }
}
