namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Measures how wide a text is drawn.
    /// </summary>
    public interface ITextWidth
    {
        double GetTextWidth(string text, float fontsize);
    }
}
