// Stand-in for Rg.Plugins.Popup: a popup is a page pushed and popped as a modal page.
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the current page.
    /// </summary>
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// How the popup appears and disappears; nothing is animated off-device.
        /// </summary>
        public ScaleAnimation Animation { get; set; }

        /// <summary>
        /// A tap outside the popup: closes it unless OnBackgroundClicked returns false.
        /// </summary>
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked())
            {
                Navigation.PopPopupAsync();
            }
        }

        /// <summary>
        /// Called on a tap outside the popup; true closes it.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// Where an animation starts or ends.
    /// </summary>
    public enum MoveAnimationOptions
    {
        Center
    }

    /// <summary>
    /// A popup animation that scales the page.
    /// </summary>
    public class ScaleAnimation
    {
        /// <summary>
        /// Where the popup comes from.
        /// </summary>
        public MoveAnimationOptions PositionIn { get; set; }

        /// <summary>
        /// Where the popup goes to.
        /// </summary>
        public MoveAnimationOptions PositionOut { get; set; }

        /// <summary>
        /// Milliseconds of appearing.
        /// </summary>
        public uint DurationIn { get; set; }

        /// <summary>
        /// Milliseconds of disappearing.
        /// </summary>
        public uint DurationOut { get; set; }

        /// <summary>
        /// Whether the background fades too.
        /// </summary>
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Shows and closes popups.
    /// </summary>
    public static class NavigationExtension
    {
        /// <summary>
        /// Shows the popup: pushes it as a modal page.
        /// </summary>
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return navigation.PushModalAsync(page, animate);
        }

        /// <summary>
        /// Closes the popup in front: pops it from the application's modal pages.
        /// </summary>
        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            var modalNavigation = Application.Current?.MainPage?.Navigation ?? navigation;
            return modalNavigation.ModalStack.LastOrDefault() is PopupPage
                ? modalNavigation.PopModalAsync(animate)
                : Task.CompletedTask;
        }
    }
}
