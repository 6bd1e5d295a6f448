namespace Welnodex.V16.Core.Interfaces.Utils
{
    /// <summary>
    /// Daylight saving rule of the device.
    /// </summary>
    public enum DaylightSavingTimeMode
    {
        AutoEurope,
        AutoUSA,
        /// <summary>
        /// The two modes in which the user picks the switch dates.
        /// </summary>
        ManualStart,
        ManualStartEnd,
        /// <summary>
        /// No daylight saving adjustment.
        /// </summary>
        None,
    }
}
