/*
 * Builds the main tabbed screen from one HomeViewModel by adding four tabs in a fixed order:
 * devices, LAN gateways, templates and settings. Each tab's requests to open a page and to refresh
 * the navigation bar are passed on through this page's own events, so the host only needs to
 * subscribe here. Tab switches are tracked by title, and leaving the templates tab saves the
 * application settings.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using System;
using Messier16.Forms.Controls;
using Xamarin.Forms.Xaml;
using Welnodex.V16.Core.Base;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : PlatformTabbedPage
    {
        /// <summary>
        /// Raised with the originating tab as sender whenever any tab asks to open another page.
        /// </summary>
        public event EventHandler OpenNewPage;
        public event EventHandler OnResetNavigationItemBar;
        public event EventHandler OnEventCloseAllPages;
        private string _lastPage;
        private string PageName { get; }

        public HomeView(HomeViewModel model)
        {
            InitializeComponent();
            AddTabbedPages(model);
        }

        /// <summary>
        /// The indexes follow the order set in AddTabbedPages, so any change to the tab order must
        /// be made here too. A PageType not listed here leaves the current tab unchanged.
        /// </summary>
        public void ChangeTab(PageType type)
        {
            switch (type)
            {
                case PageType.TimerList:
                    CurrentPage = Children[0];
                    break;
                case PageType.LanGatewaysList:
                    CurrentPage = Children[1];
                    break;
                case PageType.TemplateList:
                    CurrentPage = Children[2];
                    break;
                case PageType.Settings:
                    CurrentPage = Children[3];
                    break;
            }
        }

        /// <summary>
        /// This call order fixes Children indexes 0 to 3, which ChangeTab relies on and which
        /// OnCurrentPageChanged uses when it reads the templates title from index 2.
        /// </summary>
        private void AddTabbedPages(HomeViewModel model)
        {
            AddPageForDevices(model);
            AddPageForLanGateways(model);
            AddPageForTemplates(model);
            AddPageForApplicationSettings(model);
        }

        private void AddPageForLanGateways(HomeViewModel model)
        {
            LanGatewayView view = new LanGatewayView(model.LanGatewayViewModel)
            {
                Title = Localisation.Translate("LANGateways"),
                Icon = ImageHelper.SOURCE_TOOL_BAR_LAN_GATEWAY
            };

            AddPageEvents(view);
            Children.Add(view);
        }

        private void AddPageForApplicationSettings(HomeViewModel model)
        {
            ApplicationSettingsView view = new ApplicationSettingsView(model.SettingsViewModel)
            {
                Title = Localisation.Translate("settings"),
                Icon = ImageHelper.SOURCE_TOOL_BAR_SETTINGS
            };

            AddPageEvents(view);
            Children.Add(view);
        }

        private void AddPageForTemplates(HomeViewModel model)
        {
            TimerView view = new TimerView(model.TemplateViewModel)
            {
                Title = Localisation.Translate("templates"),
                Icon = ImageHelper.SOURCE_TOOL_BAR_TEMPLATES
            };

            AddPageEvents(view);
            Children.Add(view);
        }

        /// <summary>
        /// Wires a tab's events to the relay handlers below, so the host sees them as raised by
        /// HomeView.
        /// </summary>
        private void AddPageEvents(BaseContentPage page)
        {
            page.OnResetNavigationItemBar += HandleEventRefreshNavigationBar;
            page.OpenNewPage += EventOpenNewPage;
        }

        private void AddPageForDevices(HomeViewModel model)
        {
            TimerView view = new TimerView(model.DeviceViewModel)
            {
                Title = Localisation.Translate("devices"),
                Icon = ImageHelper.SOURCE_TOOL_BAR_TIMER
            };

            AddPageEvents(view);
            Children.Add(view);
        }

        private void EventOpenNewPage(object sender, EventArgs e)
        {
            OpenNewPage?.Invoke(sender, e);
        }

        /// <summary>
        /// Also called with a null sender and null args after each tab switch, so subscribers must
        /// handle nulls.
        /// </summary>
        private void HandleEventRefreshNavigationBar(object sender, EventArgs args)
        {
            Logger.Write(Level.Info, "HomeView->HandleEventRefreshNavigationBar: Handle Refresh");
            OnResetNavigationItemBar?.Invoke(sender, args);
        }

        private void HandleEventCloseAllPages(object sender, EventArgs args)
        {
            Logger.Write(Level.Info, "HomeView->HandleEventCloseAllPages: Handle Refresh");
            OnEventCloseAllPages?.Invoke(sender, args);
        }

        /// <summary>
        /// The first change only records the starting tab's title. Each later change compares the
        /// previous title with the templates tab's title. For example, switching from templates to
        /// settings saves the settings, while switching from devices to settings does not. The
        /// check depends on the tab titles being distinct.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            Logger.Write(Level.Info, "HomeView->OnCurrentPageChanged: Change Page");
            if (_lastPage == null)
            {
                _lastPage = CurrentPage.Title;
            }
            else
            {
                string templateTitle = Children[2].Title;
                Logger.Write(Level.Info, "HomeView->OnCurrentPageChanged: Last Title: " + _lastPage);
                Logger.Write(Level.Info, "HomeView->OnCurrentPageChanged: Current Title: " + CurrentPage.Title);
                if (_lastPage.Equals(templateTitle))
                {
                    ApplicationContext.Instance.SaveApplicationSettings();
                }
                _lastPage = CurrentPage.Title;
                // Asks the host to rebuild the navigation bar for the newly shown tab.
                HandleEventRefreshNavigationBar(null, null);
            }
        }
    }
}
