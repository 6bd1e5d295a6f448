/*
 * Gives the app's content pages shared navigation, toolbar and message behaviour by raising events
 * that a host container handles. Pages ask to close themselves or all pages, open a page described
 * by type, function, item and wizard flag, or rebuild the navigation bar from PageName and
 * BarItems. Each instance subscribes to the "error" message so any BaseContentPage can raise an
 * error alert on all such pages. When a page disappears it raises OnSaveData, unless a subclass
 * calls the overload with save set to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    public abstract class BaseContentPage : ContentPage
    {
        public EventHandler OnSaveData;
        public event EventHandler OnResetNavigationItemBar;
        public List<ToolbarItem> BarItems = new List<ToolbarItem>();
        public string PageName = string.Empty;
        public event EventHandler OnCloseCurrentPage;
        public event EventHandler OpenNewPage;
        public event EventHandler OnCloseAllPages;
        public event EventHandler OnChangeTopPageEnableStatus;

        protected BaseContentPage()
        {
            // Listens for "error" messages whose sender is any BaseContentPage and shows the
            // string as an error alert.
            MessagingCenter.Subscribe<BaseContentPage, string>(this, "error", (view, s) =>
            {
                HandleErrorMessage(s);
            });
        }

        /// <summary>
        /// Recomputed on every read from the current PageName and BarItems, so changing either and
        /// then raising OnResetNavigationItemBar refreshes the bar.
        /// </summary>
        public ToolbarDefinition ToolBarDefinitions => GetToolBarDefinition(PageName, BarItems);

        public void HandleErrorMessage(string errorMessage)
        {
            DisplayAlert(Localisation.Translate("error"), errorMessage, "OK");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnSaveData?.Invoke(null, null);
        }

        /// <summary>
        /// Subclasses that override OnDisappearing call this to skip the save. It calls
        /// base.OnDisappearing directly, not the override above, so OnSaveData is raised at most
        /// once.
        /// </summary>
        protected void OnDisappearing(bool save = true)
        {
            base.OnDisappearing();
            if (save)
            {
                OnSaveData?.Invoke(null, null);
            }
        }

        protected void EventResetNavigationItemBar()
        {
            OnResetNavigationItemBar?.Invoke(null, null);
        }

        protected virtual void EventCloseCurrentPage(ControlEventArgs args = null)
        {
            OnCloseCurrentPage?.Invoke(this, args);
        }

        protected virtual void EventCloseAllPages(ControlEventArgs args = null)
        {
            OnCloseAllPages?.Invoke(this, args);
        }

        protected virtual void EventChangeTopPageEnableStatus(ControlEventArgs args = null)
        {
            // Arguments are built only when someone is subscribed; with none given the status item
            // defaults to true.
            if (OnChangeTopPageEnableStatus != null)
            {
                if (args == null)
                {
                    args = new ControlEventArgs { Item = true };
                }
                OnChangeTopPageEnableStatus.Invoke(this, args);
            }
        }

        protected virtual void EventOpenNewPageAfterClosingCurrentPage(PageType type, PageFunction function = PageFunction.View, object item = null, bool wizard = false)
        {
            // Both events run synchronously, so the close request is handled before the open
            // request.
            EventCloseCurrentPage();
            EventOpenNewPage(type, function, item, wizard);
        }

        /// <summary>
        /// Callers that do not await it continue before navigation finishes. On iOS the new page
        /// opens 500 ms after the close request.
        /// </summary>
        protected virtual async Task EventOpenNewPageAfterClosingAllPages(PageType type, PageFunction function = PageFunction.View, object item = null, bool wizard = false)
        {
            EventCloseAllPages();
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                await Task.Delay(500);
            }
            // Raised after the close request, and on iOS only after the delay has passed.
            EventOpenNewPage(type, function, item, wizard);
        }

        protected async void ShowInfoMessage(string message)
        {
            await DisplayAlert(Localisation.Translate("info"),
            message,
            Localisation.Translate("ok"));
        }

        protected async Task<bool> ShowWarningMessageLostChanges()
        {
            return await DisplayAlert(Localisation.Translate("warning"),
            Localisation.Translate("changeLost"),
            Localisation.Translate("ok"),
            Localisation.Translate("cancel"));
        }

        protected async void ShowErrorMessage(string message)
        {
            await DisplayAlert(Localisation.Translate("error"),
            message,
            Localisation.Translate("ok"));
        }

        public virtual void EventOpenNewPage(PageType type, PageFunction function = PageFunction.View, object item = null, bool wizard = false)
        {
            // With no subscriber nothing is logged or opened.
            if (OpenNewPage != null)
            {
                var eventArgs = new ControlEventArgs
                {
                    Type = type,
                    Function = function,
                    Item = item,
                    Wizard = wizard
                };
                Logger.Write(Level.Verbose, $"{nameof(BaseContentPage)}->{nameof(EventOpenNewPage)}:Opening new page with type = {type}, function = {function} and wizard mode = {wizard}");
                OpenNewPage.Invoke(this, eventArgs);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reapplied on each appearance from the application resource
            // "BackgroundColorApplication".
            BackgroundColor = App.GetResource<Color>("BackgroundColorApplication");
        }

        private static ToolbarDefinition GetToolBarDefinition(string pagename, List<ToolbarItem> items)
        {
            var toolbarDefinition = new ToolbarDefinition
            {
                Title = pagename
            };
            // A null list leaves ItemList at the ToolbarDefinition's own default.
            if (items != null)
            {
                toolbarDefinition.ItemList = items;
            }
            return toolbarDefinition;
        }
    }
}
