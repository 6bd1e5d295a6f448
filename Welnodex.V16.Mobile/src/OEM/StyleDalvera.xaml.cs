using System;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.OEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleDalvera : Xamarin.Forms.Application
    {
        /// <summary>
        /// Read before the Application constructor makes this object the current application.
        /// </summary>
        private readonly Xamarin.Forms.Application _current = Current;

        public StyleDalvera()
        {
            // Loads the XAML-defined styles; without it no resources exist.
            InitializeComponent();
            // This object only carries resources, so the running app stays the current one.
            if (_current != null)
            {
                Current = _current;
            }

            // Resize makes the Android page shrink when the on-screen keyboard opens, keeping
            // focused inputs visible. It configures the current application.
            Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// When the app launches
        /// </summary>
        protected override void OnStart()
        {
            Logger.Write(Level.Information, $"{nameof(StyleDalvera)}->{nameof(OnStart)}: OnStart");
            // The handler is attached only once per start and is never removed.
            if (MainPage != null)
            {
                MainPage.SizeChanged += MainPage_SizeChanged;
            }
        }

        /// <summary>
        /// Resize event when view/app is resized by screen rotation
        /// </summary>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            Logger.Write(Level.Information, $"{nameof(StyleDalvera)}->{nameof(MainPage_SizeChanged)}: OnSizeChanged");
        }
    }
}
