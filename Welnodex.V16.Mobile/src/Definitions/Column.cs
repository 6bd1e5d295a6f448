namespace Welnodex.V16.Mobile.Definitions
{
    /// <summary>
    /// The columns of the time command table.
    /// </summary>
    public enum Column
    {
        Function,
        Time,
        WeekDays,
        Channels,
        Duration,
        Pause
    }
}
