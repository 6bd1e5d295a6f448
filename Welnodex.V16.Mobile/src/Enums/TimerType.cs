namespace Welnodex.V16.Mobile.Enums
{
    /// <summary>
    /// Whether the timer list shows devices or templates.
    /// </summary>
    public enum TimerType
    {
        Device,
        Template
    }
}
