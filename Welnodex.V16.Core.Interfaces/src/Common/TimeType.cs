namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Tells whether a time is a fixed clock time or follows sunrise or sunset.
    /// </summary>
    public enum TimeType
    {
        Time,
        Sunrise,
        Sunset,

        // Other names of the kinds above, as the callers write them.
        Clock = Time,
        TimeOfDay = Time,
        SunRise = Sunrise,
        SunSet = Sunset,
        Sun = Sunrise,
        Moon = Sunset
    }
}
