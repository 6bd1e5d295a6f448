// Stand-in for XLabs (XLabs.Core, XLabs.Forms, XLabs.Ioc, XLabs.Platform): the members this app calls.
// The device is the stand-in phone: a 1080 x 1920 pixel screen at 420 dpi running Android 13.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Geolocation;

namespace XLabs.Enums
{
    /// <summary>
    /// Where a button's image sits beside its text.
    /// </summary>
    public enum ImageOrientation
    {
        ImageToLeft = 0,
        ImageOnTop = 1,
        ImageToRight = 2,
        ImageOnBottom = 3
    }

    /// <summary>
    /// The orientation of the device.
    /// </summary>
    public enum Orientation
    {
        None = 0
    }
}

namespace XLabs.Forms.Controls
{
    /// <summary>
    /// A button with an image.
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        /// The image: the button's ImageSource.
        /// </summary>
        public ImageSource Source
        {
            get => ImageSource;
            set => ImageSource = value;
        }
    }

    /// <summary>
    /// A check box.
    /// </summary>
    public class CheckBox : View
    {
    }

    /// <summary>
    /// An entry with extra styling.
    /// </summary>
    public class ExtendedEntry : Entry
    {
    }

    /// <summary>
    /// A picker with extra styling.
    /// </summary>
    public class ExtendedPicker : Picker
    {
    }
}

namespace XLabs.Ioc
{
    /// <summary>
    /// Resolves registered services.
    /// </summary>
    public interface IResolver
    {
        /// <summary>
        /// The service of the type, default when none is registered.
        /// </summary>
        T Resolve<T>();
    }

    /// <summary>
    /// The app-wide resolver.
    /// </summary>
    public static class Resolver
    {
        private static IResolver _resolver;

        /// <summary>
        /// Whether a resolver is set.
        /// </summary>
        public static bool IsSet => _resolver != null;

        /// <summary>
        /// Sets the app-wide resolver.
        /// </summary>
        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        /// <summary>
        /// The service of the type, default when no resolver is set or none is registered.
        /// </summary>
        public static T Resolve<T>()
        {
            return _resolver == null ? default : _resolver.Resolve<T>();
        }
    }

    /// <summary>
    /// A container of service factories.
    /// </summary>
    public class SimpleContainer : IResolver
    {
        private readonly Dictionary<Type, Func<IResolver, object>> _factories = new Dictionary<Type, Func<IResolver, object>>();

        /// <summary>
        /// Registers the factory of a service type.
        /// </summary>
        public void Register<T>(Func<IResolver, T> factory) where T : class
        {
            _factories[typeof(T)] = resolver => factory(resolver);
        }

        /// <summary>
        /// The resolver of this container.
        /// </summary>
        public IResolver GetResolver()
        {
            return this;
        }

        T IResolver.Resolve<T>()
        {
            return _factories.TryGetValue(typeof(T), out var factory) ? (T)factory(this) : default;
        }
    }
}

namespace XLabs.Platform.Device
{
    /// <summary>
    /// The device the app runs on.
    /// </summary>
    public interface IDevice
    {
        /// <summary>The screen.</summary>
        IDisplay Display { get; }

        /// <summary>The network.</summary>
        INetwork Network { get; }

        /// <summary>The system version.</summary>
        string FirmwareVersion { get; }

        /// <summary>The two-letter language code.</summary>
        string LanguageCode { get; }
    }

    /// <summary>
    /// A screen.
    /// </summary>
    public interface IDisplay
    {
        /// <summary>Width in pixels.</summary>
        int Width { get; }

        /// <summary>Height in pixels.</summary>
        int Height { get; }

        /// <summary>Horizontal pixels per inch.</summary>
        double Xdpi { get; }

        /// <summary>Vertical pixels per inch.</summary>
        double Ydpi { get; }
    }

    /// <summary>
    /// Screen measures.
    /// </summary>
    public static class DisplayExtensions
    {
        /// <summary>
        /// The screen diagonal in inches.
        /// </summary>
        public static double ScreenSizeInches(this IDisplay display)
        {
            return Math.Sqrt(Math.Pow(display.Width / display.Xdpi, 2) + Math.Pow(display.Height / display.Ydpi, 2));
        }
    }

    /// <summary>
    /// The Android device: the stand-in phone.
    /// </summary>
    public class AndroidDevice : IDevice
    {
        /// <summary>
        /// The device the app runs on.
        /// </summary>
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        /// <summary>
        /// 1080 x 1920 pixels at 420 dpi.
        /// </summary>
        public IDisplay Display { get; } = new PhoneDisplay();

        /// <summary>
        /// This machine's network.
        /// </summary>
        public INetwork Network { get; } = new MachineNetwork();

        /// <summary>
        /// Android 13.
        /// </summary>
        public string FirmwareVersion => "13";

        /// <summary>
        /// The language of the current UI culture.
        /// </summary>
        public string LanguageCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        private sealed class PhoneDisplay : IDisplay
        {
            public int Width => 1080;

            public int Height => 1920;

            public double Xdpi => 420;

            public double Ydpi => 420;
        }

        private sealed class MachineNetwork : INetwork
        {
            public NetworkStatus InternetConnectionStatus()
            {
                // The phone's Wi-Fi is this machine's network; a gateway on this machine counts too.
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    ? NetworkStatus.ReachableViaWiFiNetwork
                    : NetworkStatus.NotReachable;
            }
        }
    }
}

namespace XLabs.Platform.Services
{
    /// <summary>
    /// The network.
    /// </summary>
    public interface INetwork
    {
        /// <summary>
        /// How the internet is reached.
        /// </summary>
        NetworkStatus InternetConnectionStatus();
    }

    /// <summary>
    /// How the internet is reached.
    /// </summary>
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaWiFiNetwork
    }
}

namespace XLabs.Platform.Services.Geolocation
{
    /// <summary>
    /// A geographic position.
    /// </summary>
    public class Position
    {
        /// <summary>Degrees north.</summary>
        public double Latitude { get; set; }

        /// <summary>Degrees east.</summary>
        public double Longitude { get; set; }
    }

    /// <summary>
    /// Finds the device's position.
    /// </summary>
    public interface IGeolocator
    {
        /// <summary>Whether location is switched on.</summary>
        bool IsGeolocationEnabled { get; }

        /// <summary>Whether a position can be had.</summary>
        bool IsGeolocationAvailable { get; }

        /// <summary>The position, waiting up to timeout ms.</summary>
        Task<Position> GetPositionAsync(int timeout);

        /// <summary>The position, waiting up to timeout ms.</summary>
        Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken);
    }

    /// <summary>
    /// The GPS of this machine: the environment variable GPS_POSITION ("latitude,longitude",
    /// invariant numbers) is its fix; unset, there is no GPS.
    /// </summary>
    public class Geolocator : IGeolocator
    {
        /// <summary>Whether GPS_POSITION is set.</summary>
        public bool IsGeolocationEnabled => Fix != null;

        /// <summary>Whether GPS_POSITION is set.</summary>
        public bool IsGeolocationAvailable => Fix != null;

        private static Position Fix
        {
            get
            {
                var parts = Environment.GetEnvironmentVariable("GPS_POSITION")?.Split(',');
                return parts?.Length == 2
                    ? new Position { Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture), Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture) }
                    : null;
            }
        }

        /// <summary>
        /// The fix; a TimeoutException when there is none.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeout)
        {
            return GetPositionAsync(timeout, CancellationToken.None);
        }

        /// <summary>
        /// The fix; a TimeoutException when there is none.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken)
        {
            var fix = Fix;
            return fix != null ? Task.FromResult(fix) : Task.FromException<Position>(new TimeoutException("No GPS position (GPS_POSITION is unset)."));
        }
    }
}
