namespace Welnodex.V16.Core.Interfaces.Enums
{
    /// <summary>
    /// Offset direction for astro programs. None is -1, so the real values start at 0.
    /// </summary>
    public enum AstroCorrection
    {
        /// <summary>
        /// No correction. Kept at -1 so it stays outside the 0-based range.
        /// </summary>
        None = -1,

        /// <summary>
        /// The values from here on are 0..3 and may be sent to the device as numbers, so keep this
        /// order.
        /// </summary>
        BeforeSunrise,

        AfterSunrise,

        BeforeSunset,

        AfterSunset,

        // Other names of the values above, as the callers write them.
        SunrisePre = BeforeSunrise,
        SunrisePost = AfterSunrise,
        SunsetPre = BeforeSunset,
        SunsetPost = AfterSunset,
    }
}
