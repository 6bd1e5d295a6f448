namespace Welnodex.V16.Core.Interfaces.Enums
{
    /// <summary>
    /// How holidays are chosen in the wizard: all of them, fixed dates, floating dates or manual
    /// entry.
    /// </summary>
    public enum HolidayWizardType
    {
        ALL,
        FIX,
        FLOATING,
        MANUAL,

        // Other names of the kinds above, as the callers write them.
        All = ALL,
        Fix = FIX,
        Floating = FLOATING,
        None = MANUAL,
    }
}
