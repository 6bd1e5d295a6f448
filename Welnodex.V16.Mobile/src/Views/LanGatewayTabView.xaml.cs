/*
 * Builds a tabbed page holding three child views (settings, network configuration, connection),
 * each created from a sub view model of the one tab view model passed in. Events raised by each
 * child are re-raised through this view's own events, so outer code subscribes once instead of per
 * child. On each tab switch after the first, application settings are saved if the tab being left
 * is the connection tab. The navigation bar is then asked to refresh.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanGatewayTabView
    {
        #region Properties
        private String PageName { get; }
        #endregion

        #region Variables
        /// <summary>
        /// Title of the tab shown before the current switch; null until the first page change has
        /// been seen.
        /// </summary>
        private String _lastPage;
        #endregion

        #region Constructors
        public LanGatewayTabView(
            LanGatewayTabViewModel model)
        {
            InitializeComponent();

            // The order in which pages are added fixes the child indices that ChangeTab and
            // OnCurrentPageChanged rely on: 0 settings, 1 network, 2 connection.
            AddTabbedPages(model);

            PageName = "test";
        }
        #endregion

        #region Public event handler
        public event EventHandler OpenNewPage;

        public event EventHandler OnResetNavigationItemBar;

        public event EventHandler OnEventCloseAllPages;

        /// <summary>
        /// Selects a tab by its fixed index; any PageType other than the three listed leaves the
        /// current page unchanged.
        /// </summary>
        public void ChangeTab(PageType type)
        {
            switch (type)
            {
                case PageType.LanGatewaySettings:
                    this.CurrentPage = this.Children[0];
                    break;
                case PageType.LanGatewayNetworkConfig:
                    this.CurrentPage = this.Children[1];
                    break;
                case PageType.LanGatewayConnection:
                    this.CurrentPage = this.Children[2];
                    break;
            }
        }
        #endregion

        #region Private Add Page
        private void AddTabbedPages(
            LanGatewayTabViewModel model)
        {
            this.AddPageForLanGatewaySettings(model);

            this.AddPageForLanGatewayNetworkConfig(model);

            this.AddPageForLanGatewayConnection(model);
        }

        private void AddPageForLanGatewaySettings(
            LanGatewayTabViewModel model)
        {
            Page page = new LanGatewaySettingsView(model.LanGatewaySettingsViewModel)
            {
                Title = Localisation.Translate("settings"),
                Icon = ImageHelper.SOURCE_TOOL_BAR_SETTINGS
            };

            // The cast throws if the view does not derive from BaseContentPage, since its events
            // are only reachable through that type.
            this.AddPageEvents((BaseContentPage)page);

            this.Children.Add(page);
        }

        private void AddPageForLanGatewayNetworkConfig(
            LanGatewayTabViewModel model)
        {
            Page page = new LanGatewayNetworkConfigView(model.LanGatewayNetworkConfigViewModel)
            {
                Title = Localisation.Translate("network"),
                Icon = ImageHelper.SOURCE_NETWORK
            };

            this.AddPageEvents((BaseContentPage)page);

            this.Children.Add(page);
        }

        private void AddPageForLanGatewayConnection(LanGatewayTabViewModel model)
        {
            Page page = new LanGatewayConnectionView(model.LanGatewayConnectionViewModel)
            {
                Title = Localisation.Translate("Connection"),
                Icon = ImageHelper.SOURCE_DISCONNECT
            };

            this.AddPageEvents((BaseContentPage)page);

            this.Children.Add(page);

        }

        /// <summary>
        /// Bubbles the child's navigation-bar reset and open-page requests up to whoever subscribes
        /// to this tab view.
        /// </summary>
        private void AddPageEvents(BaseContentPage page)
        {
            page.OnResetNavigationItemBar += HandleEventRefreshNavigationBar;
            page.OpenNewPage += this.EventOpenNewPage;
        }
        #endregion

        #region Private call event from Child
        private void EventOpenNewPage(object sender, EventArgs e)
        {
            // Passes the child page on as sender; does nothing when no one is subscribed.
            this.OpenNewPage?.Invoke(sender, e);
        }
        #endregion

        #region Handle event from Child
        private void HandleEventRefreshNavigationBar(object sender,
            EventArgs args)
        {
            Logger.Write(Core.Interfaces.Common.Level.INFO,
                "LanGatewayTabView->HandleEventRefreshNavigationBar: Handle Refresh");

            this.OnResetNavigationItemBar?.Invoke(sender, args);
        }

        private void HandleEventCloseAllPages(object sender,
            EventArgs args)
        {
            Logger.Write(Core.Interfaces.Common.Level.INFO,
                "LanGatewayTabView->HandleEventCloseAllPages: Handle Refresh");

            this.OnEventCloseAllPages?.Invoke(sender, args);
        }
        #endregion

        #region Overwrite Change current Page
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            Logger.Write(Core.Interfaces.Common.Level.INFO,
                $"LanGatewayTabView->OnCurrentPageChanged: Change Page");

            // The first change only records the title: nothing is saved and the navigation bar is
            // not refreshed.
            if (_lastPage == null)
            {
                _lastPage = this.CurrentPage.Title;
                return;
            }

            // Tabs are compared by translated title, not by reference, so this check depends on
            // titles being distinct.
            String checkTitle = this.Children[2].Title;

            Logger.Write(Core.Interfaces.Common.Level.INFO, 
                $"LanGatewayTabView->OnCurrentPageChanged: Last Title: {_lastPage}");
            Logger.Write(Core.Interfaces.Common.Level.INFO,
                $"LanGatewayTabView->OnCurrentPageChanged: Current Title: {this.CurrentPage.Title}");
            // For example, switching from the connection tab to the settings tab finds _lastPage
            // equal to the connection title and saves settings, while switching into the
            // connection tab does not.
            if (_lastPage.Equals(checkTitle))
            {
                ApplicationContext.Instance.SaveApplicationSettings();
            }

            // Recorded after the check so the next switch compares against the tab being left now.
            _lastPage = this.CurrentPage.Title;

            // Sender and arguments are null, so subscribers to OnResetNavigationItemBar get no
            // source page for this refresh.
            this.HandleEventRefreshNavigationBar(null, null);
        }
        #endregion
    }
}
