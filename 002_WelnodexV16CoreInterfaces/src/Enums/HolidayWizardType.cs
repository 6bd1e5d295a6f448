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
    }
}
