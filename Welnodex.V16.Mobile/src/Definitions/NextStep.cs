namespace Welnodex.V16.Mobile.Definitions
{
    /// <summary>
    /// Where the switching program form goes after saving.
    /// </summary>
    public enum NextStep
    {
        AddDateRange,
        AddTimeCommand,
        SaveAndExit,
        SaveAndNew
    }
}
