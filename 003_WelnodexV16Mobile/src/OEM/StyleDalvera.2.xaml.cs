using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.OEM 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StyleDalvera : Xamarin.Forms.Application
	{
        /// <summary>
        /// Where the GUI is implementing its body
        /// </summary>
        public StyleDalvera()
        {
            InitializeComponent();
            // Must run after InitializeComponent and uses Application.Current, so it configures
            // the running application instance. Resize makes the Android page shrink when the
            // on-screen keyboard opens, keeping focused inputs visible.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// When the app launches
        /// </summary>
        protected override void OnStart()
		{
            Robotics.Mobile.Core.Utilities.Logger.Log("StyleDalvera.OnStart", "OnStart", Mobile.Services.LogLevel.Info, null, false);
            // MainPage must already be set here or this throws. The handler is attached only once
            // per start and is never removed.
            this.MainPage.SizeChanged += MainPage_SizeChanged;
		}

        /// <summary>
        /// Resize event when view/app is resized by screen rotation
        /// </summary>
        /// <param name="sender">Layout</param>
        /// <param name="e">Event</param>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            // Fires on every size change, including rotation, so it may log several times.
            Robotics.Mobile.Core.Utilities.Logger.Log("StyleDalvera.OnSizeChanged", "OnSizeChanged", Mobile.Services.LogLevel.Info, null, false);
        }
    }
}
