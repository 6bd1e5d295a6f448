/*
 * Forwards close requests to the platform implementation of ICloseApplication obtained from the
 * Xamarin.Forms DependencyService.
 */
using Welnodex.V16.Mobile.Interfaces;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    public class CloseApplication : ICloseApplication
    {
        /// <summary>
        /// Resolved once, when this instance is created.
        /// </summary>
        private readonly ICloseApplication _closeApp = DependencyService.Get<ICloseApplication>();

        public void CloseApp()
        {
            _closeApp.CloseApp();
        }
    }
}
