// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity, the renderer bases) and
// for the Android parts of XLabs, Rg.Plugins.Popup and Xamarin.Essentials. Forms.Init makes Xamarin.Forms
// run headless: its main thread is Android.OS.Looper.MainLooper, and renderers are compiled, not drawn.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Starts Xamarin.Forms on this platform.
    /// </summary>
    public static class Forms
    {
        /// <summary>
        /// The context Forms was started with.
        /// </summary>
        [Obsolete("Context is obsolete; use a local context.")]
        public static Context Context { get; private set; }

        /// <summary>
        /// Installs the headless platform services and system resources, so pages can be built,
        /// navigated and driven without a screen.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new HeadlessPlatformServices();
            typeof(Device).GetProperty(nameof(Device.Info)).GetSetMethod(true).Invoke(null, new object[] { new HeadlessDeviceInfo() });
            DependencyService.Register<ISystemResourcesProvider, HeadlessResourcesProvider>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// An activity that hosts a Xamarin.Forms application.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        private bool _paused;

        /// <summary>
        /// The layout of the tab bar.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>
        /// The layout of the toolbar.
        /// </summary>
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Back goes to the page in front (the top modal page, else the main page); when that does not
        /// handle it, the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            var mainPage = Application.Current?.MainPage;
            var page = mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            if (page?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// The app goes to sleep when the activity leaves the front.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            Application.Current?.SendSleep();
        }

        /// <summary>
        /// The app resumes when the activity comes back to the front after a pause.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                Application.Current?.SendResume();
            }
        }

        /// <summary>
        /// Makes the application the current one and starts it.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.SendStart();
        }
    }

    /// <summary>
    /// The element of a renderer changed.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs
    {
    }

    /// <summary>
    /// Base of the renderers: with no screen, no native control is made.
    /// </summary>
    public abstract class ViewRenderer<TView> where TView : View
    {
        /// <summary>
        /// The native control; none off-device.
        /// </summary>
        public global::Android.Views.View Control { get; }

        /// <summary>
        /// Called when the rendered element changes.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }
    }

    /// <summary>Renders an Entry.</summary>
    public class EntryRenderer : ViewRenderer<Entry>
    {
    }

    /// <summary>Renders a DatePicker.</summary>
    public class DatePickerRenderer : ViewRenderer<DatePicker>
    {
    }

    /// <summary>Renders a TimePicker.</summary>
    public class TimePickerRenderer : ViewRenderer<TimePicker>
    {
    }

    /// <summary>Renders a Picker.</summary>
    public class PickerRenderer : ViewRenderer<Picker>
    {
    }

    /// <summary>Renders a Slider.</summary>
    public class SliderRenderer : ViewRenderer<Slider>
    {
    }

    /// <summary>
    /// Converts Xamarin.Forms colours.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The Android colour of a Xamarin.Forms colour.
        /// </summary>
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return global::Android.Graphics.Color.Argb((int)(255 * color.A), (int)(255 * color.R), (int)(255 * color.G), (int)(255 * color.B));
        }
    }

    /// <summary>
    /// Xamarin.Forms platform services without a screen: the main thread is the main looper, timers
    /// and animations tick on it, text sizes are Android's.
    /// </summary>
    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient _http = new HttpClient();

        public bool IsInvokeRequired => false;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            Looper.MainLooper.Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker()
        {
            return new LooperTicker(this);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return _http.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No isolated storage off-device.");
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine($"[Android] open {uri}");
        }

        public void QuitApplication()
        {
            Activity.Foreground?.FinishAffinity();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // No native control measures the view: it is given one line of 40 dp, as wide as allowed up to 360 dp.
            return new SizeRequest(new Size(Math.Min(widthConstraint, 360), Math.Min(heightConstraint, 40)));
        }

        /// <summary>
        /// Drives animations every 16 ms on the main looper while any is running.
        /// </summary>
        private sealed class LooperTicker : Ticker
        {
            private readonly HeadlessPlatformServices _services;
            private int _generation;

            public LooperTicker(HeadlessPlatformServices services)
            {
                _services = services;
            }

            protected override void EnableTimer()
            {
                var generation = ++_generation;
                _services.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (generation != _generation)
                    {
                        return false;
                    }

                    SendSignals();
                    return true;
                });
            }

            protected override void DisableTimer()
            {
                _generation++;
            }
        }
    }

    /// <summary>
    /// The screen: 1080 x 1920 pixels at 420 dpi.
    /// </summary>
    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 420 / 160.0;
    }

    /// <summary>
    /// The system resources: none beyond what the application declares.
    /// </summary>
    internal sealed class HeadlessResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}

namespace XLabs.Forms.Controls
{
    /// <summary>
    /// Renders an XLabs ExtendedEntry.
    /// </summary>
    public class ExtendedEntryRenderer : EntryRenderer
    {
    }
}

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// The Android side of the popups, which are shown as modal pages.
    /// </summary>
    public static class Popup
    {
        /// <summary>
        /// Sets up popups for the activity; modal pages need nothing.
        /// </summary>
        public static void Init(Context context, Bundle bundle)
        {
        }

        /// <summary>
        /// Gives back to the popup in front, which closes unless it handles it, and returns true; with
        /// no popup in front runs the handler and returns false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            if (!(Xamarin.Forms.Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() is PopupPage popup))
            {
                backPressedHandler?.Invoke();
                return false;
            }

            if (!popup.SendBackButtonPressed())
            {
                popup.Navigation.PopPopupAsync();
            }

            return true;
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>
    /// The Android start of Xamarin.Essentials.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Hands the activity to Essentials; its stand-in needs none.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
