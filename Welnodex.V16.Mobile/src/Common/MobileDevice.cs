/*
 * Exposes screen size and density from the platform IMobileDevice resolved through
 * DependencyService, and derives the physical screen size in inches from pixel counts and dpi.
 * Without a platform implementation each member returns a fixed fallback: 1 inch for the sizes, -1
 * for pixel and dpi values, and 10 for the two conversions.
 */
using Welnodex.V16.Mobile.Interfaces;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    class MobileDevice : IMobileDevice
    {
        private readonly IMobileDevice _device = DependencyService.Get<IMobileDevice>();

        public float InchSizeX
        {
            get
            {
                if (_device == null) return 1.0f;
                // The int pixel count is promoted to float before dividing, so 1080 pixels at 420
                // dpi gives about 2.57 inches. A dpi of 0 yields infinity rather than an
                // exception.
                return _device.WidthPixels / _device.Xdpi;
            }
        }

        public float InchSizeY
        {
            get
            {
                if (_device == null) return 1.0f;
                return _device.HeightPixels / _device.Ydpi;
            }
        }

        public int HeightPixels
        {
            get
            {
                if (_device == null) return -1;
                return _device.HeightPixels;
            }
        }

        public int WidthPixels
        {
            get
            {
                if (_device == null) return -1;
                return _device.WidthPixels;
            }
        }

        public float Xdpi
        {
            get
            {
                if (_device == null) return -1;
                return _device.Xdpi;
            }
        }

        public float Ydpi
        {
            get
            {
                if (_device == null) return -1;
                return _device.Ydpi;
            }
        }

        public float GetPixelByInch(float heightInInch)
        {
            if (_device == null) return 10;
            return _device.GetPixelByInch(heightInInch);
        }

        public float GetHeightByDevice(float heightInPixel)
        {
            if (_device == null) return 10;
            return _device.GetHeightByDevice(heightInPixel);
        }
    }
}
