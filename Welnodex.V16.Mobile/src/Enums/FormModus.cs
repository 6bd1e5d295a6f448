namespace Welnodex.V16.Mobile.Enums
{
    /// <summary>
    /// Whether a form adds or edits, alone or inside the wizard.
    /// </summary>
    public enum FormModus
    {
        Add,
        AddWizard,
        Change,
        Edit,
        Wizard
    }
}
