/*
 * Gives shared code the phone's screen metrics and converts inches to pixels and pixels to layout
 * units.
 */
namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// The phone's screen metrics.
    /// </summary>
    public interface IMobileDevice
    {
        int WidthPixels { get; }

        int HeightPixels { get; }

        float Xdpi { get; }

        float Ydpi { get; }

        float GetPixelByInch(float heightInInch);

        float GetHeightByDevice(float heightInPixel);
    }
}
