namespace Welnodex.V16.Mobile.Enums
{
    /// <summary>
    /// What the PIN page does with the PIN.
    /// </summary>
    public enum PinModus
    {
        Enter,
        Set,
        Change,
        Remove
    }
}
