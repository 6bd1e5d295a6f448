using Welnodex.V16.Mobile.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.MobileDevice))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    /// <summary>
    /// The phone's screen metrics, from the system's display.
    /// </summary>
    public class MobileDevice : IMobileDevice
    {
        private static Android.Util.DisplayMetrics Metrics => Android.Content.Res.Resources.System.DisplayMetrics;

        public int WidthPixels => Metrics.WidthPixels;

        public int HeightPixels => Metrics.HeightPixels;

        public float Xdpi => Metrics.Xdpi;

        public float Ydpi => Metrics.Ydpi;

        /// <summary>
        /// The pixels a length in inches takes on the screen, e.g. 0.1 inch at 420 dpi gives 42.
        /// </summary>
        public float GetPixelByInch(float heightInInch)
        {
            return heightInInch * Ydpi;
        }

        /// <summary>
        /// A height in pixels as the density-independent units that Xamarin.Forms lays out in.
        /// </summary>
        public float GetHeightByDevice(float heightInPixel)
        {
            return heightInPixel / Metrics.Density;
        }
    }
}
