namespace Welnodex.V16.Core.Interfaces.Utils
{
    /// <summary>
    /// Daylight saving rule of the device.
    /// </summary>
    public enum DaylightSavingTimeMode
    {
        AutoEurope,
        AutoUSA,
        Kalib1,
        Kalib2,
        /// <summary>
        /// No daylight saving adjustment.
        /// </summary>
        None,

        // The two modes in which the user picks the switch dates.
        ManualStart = Kalib1,
        ManualStartEnd = Kalib2,
    }
}
