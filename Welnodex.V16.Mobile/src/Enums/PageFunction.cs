namespace Welnodex.V16.Mobile.Enums
{
    /// <summary>
    /// What a page is opened for.
    /// </summary>
    public enum PageFunction
    {
        Init,
        Add,
        Apply,
        Delete,
        Details,
        Edit,
        FirmwareUpdate,
        Pin,
        Save,
        Transmission,
        View
    }
}
