/*
 * Runs the app's page navigation on a single NavigationPage root. The constructor resolves the
 * data and file services from the Unity container, sets the UI language, builds a tabbed home page
 * and pushes it as the root. Pushed pages and tab views raise events for open, close, close-all,
 * save and toolbar refresh, and this class handles each of them. Page requests are turned into
 * view types through CreatePage, and the container builds each view with a FormParameters
 * argument. Closing a page stores a TaskCompletionSource that a later open waits on, so a push
 * does not overlap a running pop. Each change of the current page rebuilds the toolbar.
 */
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.AppVersion;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.Views;
using Welnodex.V16.Mobile.Views.Helper;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;
using XLabs.Platform.Device;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    /// <summary>
    /// Owns the navigation stack and the event wiring between pages. It is built once from the
    /// container, and its constructor already shows the home page.
    /// </summary>
    public class PageManager : IPageManager
    {
        /// <summary>
        /// Kept so that pages, view models and services can be resolved after construction.
        /// </summary>
        private IUnityContainer _container;
        /// <summary>
        /// Replaced by each close handler and read by the open handler. It stays null until the
        /// first close.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// The order matters. Init creates MainPage and the home content before ShowPage pushes
        /// that content, and that first push becomes the root that PopToRootAsync returns to.
        /// </summary>
        public PageManager(IUnityContainer container)
        {
            SetApplicationName();
            Init(container);
            ShowPage(MainPageContent);
            // The privacy popup goes on top of the home page and its push is not awaited. Its view
            // model gets the container and null parameters.
            if (!ApplicationContext.Instance.Settings.PrivacyPolicyAccepted)
                MainPage.Navigation.PushPopupAsync(new PrivacyPolicyView(new PrivacyPolicyViewModel(container, null)), true);
        }

        /// <summary>
        /// Both checks compare with true, so a missing selected timer, program or settings object
        /// counts as unchanged rather than throwing.
        /// </summary>
        protected bool HasDataChanged => DataService.SelectedTimer?.TimerProgram?.HasChanged == true ||
                                         DataService.SelectedTimer?.TimerSettings?.HasChanged == true;

        /// <summary>
        /// Only an explicit false means a later start. A missing IFileSystem service or a null
        /// result counts as the first start.
        /// </summary>
        private bool FirstStartOfApplication => (DependencyService.Get<IFileSystem>())?.FirstStartOfApplication != false;

        /// <summary>
        /// The home content is created as a HomeView in InitMainPageContent, which the cast here
        /// relies on.
        /// </summary>
        public void ChangeTabOnHomeView(PageType type)
        {
            (MainPageContent as HomeView).ChangeTab(type);
        }

        /// <summary>
        /// Used for the LAN gateway tab types from CreatePage. It builds a new tab view with the
        /// given parameters, pushes it, and then selects the requested tab.
        /// </summary>
        public void ChangeTabOnLanGatewayTabView(PageType type, FormParameters parameters = null)
        {
            InitLanGatewayTabPageContent(parameters);
            // The view was just created, so it is never the current page and ShowPage always
            // pushes it.
            ShowPage(LanGatewayTabPageContent);
            (LanGatewayTabPageContent as LanGatewayTabView).ChangeTab(type);
        }

        /// <summary>
        /// Public entry point that runs the same pop-to-root path as a page raising its close-all
        /// event.
        /// </summary>
        public void CloseAllPages()
        {
            HandleEventCloseAllPages(null, null);
        }

        /// <summary>
        /// Combines the context's application name with the short version, e.g. "Name 1.2". The
        /// value is kept in a static property.
        /// </summary>
        private void SetApplicationName()
        {
            ApplicationName = $"{ApplicationContext.Instance.ApplicationName} {ApplicationVersion.ShortVersion}";
        }

        /// <summary>
        /// Overload for plain pages such as the tabbed views. It skips the push only when this
        /// exact instance is already on top. Being async void, callers cannot await the push.
        /// </summary>
        private async void ShowPage(Page page)
        {
            Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(PageManager)}=>{nameof(ShowPage)}1:  {page?.GetType()} | {page?.Title}");
            if (page != MainPage.CurrentPage)
            {
                Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(PageManager)}=>{nameof(ShowPage)}1:  {page?.GetType()} | {page?.Title}");
                NavigationPage.SetHasNavigationBar(page, true);
                await MainPage.PushAsync(page, false);
            }
        }

        /// <summary>
        /// Overload for content pages built by CreatePage. A null page is ignored, and that is how
        /// tab-switch requests end up pushing nothing.
        /// </summary>
        private async void ShowPage(BaseContentPage page)
        {
            // The check compares types, not instances, so opening a second page of the type
            // already on top is skipped.
            if (page != null && HasPageNewContent(page))
            {
                Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(PageManager)}=>{nameof(ShowPage)}2:  {page?.GetType()} | {page?.PageName}");
                NavigationPage.SetHasNavigationBar(page, true);
                // Each pushed page is wired to the five handlers here, which is how a page saves,
                // refreshes its toolbar, closes itself or asks for another page.
                page.OnSaveData += HandleEventSaveData;
                page.OnResetNavigationItemBar += HandleEventRefreshNavigationBar;
                page.OnCloseCurrentPage += HandleEventCloseCurrentPage;
                page.OpenNewPage += HandleEventOpenPage;
                page.OnCloseAllPages += HandleEventCloseAllPages;
                // A failed push is logged and not rethrown, so the handlers stay attached to a
                // page that may not be shown.
                try
                {
                    await MainPage.PushAsync(page, false);
                }
                catch (Exception e)
                {
                    Core.Interfaces.Utils.Logging.Logger.Write(Level.Error, $"{nameof(PageManager)}=>{nameof(ShowPage)}2: {e}");
                }
            }
        }

        private bool HasPageNewContent(BaseContentPage page)
        {
            // With an empty stack CurrentPage is null, so any page counts as new.
            return page.GetType() != MainPage.CurrentPage?.GetType();
        }

        /// <summary>
        /// Raised by pages to persist the selected timer. Nothing is written unless the program or
        /// the settings report a change.
        /// </summary>
        private void HandleEventSaveData(object sender, EventArgs e)
        {
            if (HasDataChanged)
            {
                Core.Interfaces.Utils.Logging.Logger.Write(
                    Level.Info, $"{nameof(PageManager)}=>{nameof(HandleEventSaveData)}: CurrentPage {MainPage.CurrentPage}");
                var timer = DataService.SelectedTimer;
                if (timer == null) return;
                // Stamps the timer with the current local time in ticks before handing it to the
                // data service.
                timer.LastModified = DateTime.Now.Ticks;
                DataService.SaveTimer(timer);
            }
        }

        /// <summary>
        /// Rebuilds the toolbar for whatever page is on top of the stack, not for the page that
        /// raised the event.
        /// </summary>
        private void HandleEventRefreshNavigationBar(object sender, EventArgs args)
        {
            // Content pages, including derived ones, take the single-page path. Any other page is
            // treated as a TabbedPage.
            if (CheckCurrentPageType(typeof(BaseContentPage)))
            {
                Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, "PageManager->HandleEventRefreshNavigationBar: Handle BaseContentPage Refresh");
                Core.Interfaces.Utils.Logging.Logger.Write(
                    Level.Info, $"{nameof(PageManager)}->{nameof(HandleEventRefreshNavigationBar)}: {MainPage.CurrentPage.GetType()}");

                UpdateNavigationBar(MainPage.CurrentPage as BaseContentPage);
            }
            else
            {
                Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, "PageManager->HandleEventRefreshNavigationBar: Handle TabbedPage Refresh");
                Core.Interfaces.Utils.Logging.Logger.Write(
                    Level.Info, $"{nameof(PageManager)}->{nameof(HandleEventRefreshNavigationBar)}: {MainPage.CurrentPage.GetType()}");
                UpdateNavigationBar(MainPage.CurrentPage as TabbedPage);
            }
        }

        /// <summary>
        /// Clears the visible bar first, then copies the selected tab's title and toolbar items
        /// onto the tab container. The tab itself does not carry the toolbar.
        /// </summary>
        private void UpdateNavigationBar(TabbedPage tabbedPage)
        {
            ClearNavigationBar();
            try
            {
                // Only a tab that is a BaseContentPage has toolbar definitions. For any other tab,
                // the bar is left cleared.
                if (tabbedPage.CurrentPage is BaseContentPage currentPage)
                {
                    // Both branches do the same copy. They differ only in which container type the
                    // tab's parent is cast to.
                    if (IsTabbedPageHomeView(tabbedPage))
                    {
                        // If the parent is not a HomeView, the cast gives null and nothing is
                        // copied.
                        var parent = currentPage.Parent as HomeView;

                        if (currentPage.ToolBarDefinitions != null && parent != null)
                        {
                            parent.Title = currentPage.ToolBarDefinitions.Title;
                            parent.ToolbarItems.Clear();
                            currentPage.ToolBarDefinitions.ItemList.ForEach(ti => parent.ToolbarItems.Add(ti));
                        }
                    }
                    else
                    {
                        var parent = currentPage.Parent as LanGatewayTabView;

                        if (currentPage.ToolBarDefinitions != null && parent != null)
                        {
                            parent.Title = currentPage.ToolBarDefinitions.Title;
                            parent.ToolbarItems.Clear();
                            currentPage.ToolBarDefinitions.ItemList.ForEach(ti => parent.ToolbarItems.Add(ti));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches the exact runtime type name, so a subclass with another name takes the LAN
        /// gateway branch.
        /// </summary>
        private bool IsTabbedPageHomeView(TabbedPage tabbedPage)
        {
            return tabbedPage.GetType().Name.Equals("HomeView");
        }

        /// <summary>
        /// Applies a content page's own toolbar definitions to itself. Any exception in this block
        /// is swallowed, leaving the bar as cleared.
        /// </summary>
        private void UpdateNavigationBar(BaseContentPage page)
        {
            ClearNavigationBar();
            try
            {
                if (page.ToolBarDefinitions != null)
                {
                    page.Title = page.ToolBarDefinitions.Title;
                    page.ToolbarItems.Clear();
                    page.ToolBarDefinitions.ItemList.ForEach(ti => page.ToolbarItems.Add(ti));
                }
                else
                {
                    // A page without definitions still gets a title: the translated text for the
                    // "applicationName" key.
                    page.Title = Localisation.Translate("applicationName");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works on the navigation stack's top page, so it needs a current page to exist.
        /// </summary>
        private void ClearNavigationBar()
        {
            var currentPage = MainPage.CurrentPage;
            currentPage.Title = string.Empty;
            currentPage.ToolbarItems.Clear();
        }

        private async void HandleEventCloseCurrentPage(object sender, EventArgs args)
        {
            // A fresh source is set before popping, so an open raised in the meantime waits for
            // this close.
            _tcs = new TaskCompletionSource<bool>();
            try
            {
                await CloseFrontPage();
            }
            catch (Exception e)
            {
                Core.Interfaces.Utils.Logging.Logger.Write(Level.Error, $"{nameof(PageManager)}->{nameof(HandleEventCloseCurrentPage)}: {e}");
            }

            // Completed after the pop whether or not it failed, which releases any open waiting on
            // this close.
            _tcs.TrySetResult(true);
        }

        private async void HandleEventCloseAllPages(object sender, EventArgs args)
        {
            // Same handshake as the single close. Here the pop goes back to the home page pushed
            // in the constructor.
            _tcs = new TaskCompletionSource<bool>();
            Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, "PageManager->HandleEventCloseAllPages: Pop to root");
            // Any exception from the pop is not caught here, so _tcs is then never completed and a
            // waiting open resumes only after its three-second delay.
            await MainPage.PopToRootAsync();
            _tcs.TrySetResult(true);
        }

        private async Task CloseFrontPage()
        {
            await MainPage.PopAsync();
        }

        /// <summary>
        /// Raised by pages and tab views to request a page. The awaited task is read here, so a
        /// later close replacing _tcs does not change what this call waits for.
        /// </summary>
        private async void HandleEventOpenPage(object sender, EventArgs args)
        {
            if (_tcs != null)
            {
                Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(PageManager)}=>{nameof(HandleEventOpenPage)}:  Wait for task or 3 sek");
                // Handlers that open a page wait for the last close to finish, or at most 3000 ms,
                // so the new page is not pushed while a pop is still running. If no close has ever
                // run, _tcs is null and the page opens at once.
                await Task.WhenAny(_tcs.Task, Task.Delay(3000));
            }
            Core.Interfaces.Utils.Logging.Logger.Write(Level.Info, $"{nameof(PageManager)}=>{nameof(HandleEventOpenPage)}:  Show page {args.GetType()}");
            // The arguments are expected to be a ControlEventArgs. CreatePage reads their Type
            // directly, and a null result from it pushes nothing.
            ShowPage(CreatePage(args as ControlEventArgs));
        }

        /// <summary>
        /// Builds the single navigation root. Every page in the app is pushed onto it.
        /// </summary>
        private void InitMainPage()
        {
            // The bar colours come from the app resources "OemColorButtonText" and "OemColorMain".
            MainPage = new NavigationPage
            {
                BarTextColor = App.GetResource<Color>("OemColorButtonText"),
                BarBackgroundColor = App.GetResource<Color>("OemColorMain"),
            };

            // Every push or pop changes CurrentPage, which refreshes the toolbar through
            // OnPropertyChanged.
            MainPage.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Also attached to the tab views, so switching tabs (their own CurrentPage) rebuilds the
        /// bar from the stack's top page.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage")
            {
                if (CheckCurrentPageType(typeof(BaseContentPage)))
                {
                    var baseContentPage = MainPage.CurrentPage as BaseContentPage;
                    UpdateNavigationBar(baseContentPage);
                }
                else
                {
                    var tabbedContentPage = MainPage.CurrentPage as TabbedPage;
                    UpdateNavigationBar(tabbedContentPage);
                }
            }
        }

        /// <summary>
        /// True when the top page is of the given type or derives from it. It needs a current page
        /// on the stack.
        /// </summary>
        private bool CheckCurrentPageType(Type pageType)
        {
            return pageType == MainPage.CurrentPage.GetType() || pageType.IsInstanceOfType(MainPage.CurrentPage);
        }

        /// <summary>
        /// The home view gets the open, refresh and close-all handlers and property changes. Save
        /// and close-current are not attached because it is the root.
        /// </summary>
        private void InitMainPageContent()
        {
            var viewModel = new HomeViewModel(_container);

            var view = new HomeView(viewModel);
            view.OpenNewPage += HandleEventOpenPage;
            view.OnResetNavigationItemBar += HandleEventRefreshNavigationBar;
            view.OnEventCloseAllPages += HandleEventCloseAllPages;
            view.PropertyChanged += OnPropertyChanged;

            MainPageContent = view;
            NavigationPage.SetHasNavigationBar(view, true);
        }

        /// <summary>
        /// Builds a new gateway tab view on each call, so the parameters passed reach a fresh view
        /// model.
        /// </summary>
        private void InitLanGatewayTabPageContent(FormParameters parameters = null)
        {
            var viewModel = new LanGatewayTabViewModel(_container, parameters);

            var view = new LanGatewayTabView(viewModel);
            view.OpenNewPage += HandleEventOpenPage;
            view.OnResetNavigationItemBar += HandleEventRefreshNavigationBar;
            view.OnEventCloseAllPages += HandleEventCloseAllPages;
            view.PropertyChanged += OnPropertyChanged;

            // Replaces any earlier gateway tab view reference. The earlier instance may still sit
            // on the navigation stack.
            LanGatewayTabPageContent = view;
            NavigationPage.SetHasNavigationBar(view, true);
        }

        /// <summary>
        /// On the first start, the device culture is used and stored in the settings, which are
        /// then saved. On later starts, the stored language is restored.
        /// </summary>
        private void InitLanguageSettings(IUnityContainer container)
        {
            IApplicationSettings settings = container.Resolve<IApplicationContext>().Settings;
            IDevice device = container.Resolve<IDevice>();
            if (FirstStartOfApplication)
            {
                Languages.Instance.SelectedLanguage = LanguageHelper.GetCultureInfoFromDevice(device);
                settings.Language = Languages.Instance.SelectedLanguage;
                ApplicationContext.Instance.SaveApplicationSettings();
            }
            else
            {
                Languages.Instance.SelectedLanguage = settings.Language;
            }
        }

        /// <summary>
        /// The container must be stored before InitServices resolves from it. MainPage must exist
        /// before the home content, since later handlers read MainPage.CurrentPage.
        /// </summary>
        private void Init(IUnityContainer container)
        {
            _container = container;
            InitServices();

            InitLanguageSettings(container);

            InitMainPage();
            InitMainPageContent();
        }

        private void InitServices()
        {
            FileService = _container.Resolve<IFileService>();
            DataService = _container.Resolve<IDataService>();
            // The data service is initialised before any page can ask for the selected timer.
            DataService.Initialize();
        }

        /// <summary>
        /// Builds a content page of type T through the container. It passes the parameters under
        /// the constructor argument name "parameters", and uses an empty set when none are given.
        /// </summary>
        private BaseContentPage GetPage<T>(FormParameters parameters = null)
        {
            string errorMessage = "Unknown page type exception";

            // A T that is not BaseContentPage or a subclass is rejected with a plain Exception
            // before anything is resolved.
            bool isGenericType = typeof(BaseContentPage) == typeof(T);
            bool hasBaseContentPageType = typeof(BaseContentPage).IsAssignableFrom(typeof(T));
            if (!isGenericType && !hasBaseContentPageType) throw new Exception(errorMessage);

            if (parameters == null)
                parameters = new FormParameters();
            object page;
            try
            {
                // The override matches by name, so T's constructor needs a parameter called
                // "parameters" to receive these values.
                page = _container.Resolve<T>(new ParameterOverride("parameters", parameters));
            }
            catch (Exception e)
            {
                Core.Interfaces.Utils.Logging.Logger.Write(Level.Error, $"{nameof(PageManager)}->{nameof(GetPage)}: {e}");
                // On failure, the page already on top is reused; with an empty stack, a bare
                // BaseContentPage is built instead. Because that page has the current page's type,
                // ShowPage will not push it again, and the error text appears on the visible page.
                page = MainPage.CurrentPage ?? GetPage<BaseContentPage>();
                (page as BaseContentPage)?.HandleErrorMessage(e.Message);
            }

            // If the fallback page is a TabbedPage, this gives null and nothing is shown.
            return page as BaseContentPage;
        }

        /// <summary>
        /// Maps a request's Type, and inside the helpers its Function, to a view. Cases that only
        /// switch tabs leave the result null.
        /// </summary>
        private BaseContentPage CreatePage(ControlEventArgs parameters)
        {
            BaseContentPage page = null;
            switch (parameters.Type)
            {
                case PageType.Timer:
                case PageType.Template:
                    page = GetTimerPage(parameters);
                    break;
                case PageType.SwitchingProgram:
                    page = GetSwitchingProgramPage(parameters);
                    break;
                case PageType.SwitchingProgramList:
                    page = GetSwitchingProgramListPage(parameters);
                    break;
                case PageType.TimeCommand:
                    page = GetTimeCommandPage(parameters);
                    break;
                case PageType.DateRange:
                    page = GetDateRangePage(parameters);
                    break;
                case PageType.View:
                    page = GetViewPage(parameters);
                    break;
                case PageType.TimerProgram:
                    page = GetTimerProgramPage(parameters);
                    break;
                case PageType.TimerList:
                case PageType.TemplateList:
                // These types select a tab on the home view instead of pushing a page.
                case PageType.Settings:
                    ChangeTabOnHomeView(parameters.Type);
                    break;
                case PageType.LanGatewaySettings:
                case PageType.LanGatewayNetworkConfig:
                case PageType.LanGatewayConnection:
                    // The tab view's parameters come from Item only when it is a FormParameters;
                    // otherwise null is passed.
                    ChangeTabOnLanGatewayTabView(parameters.Type, (parameters?.Item as FormParameters));
                    break;
                case PageType.LanGateway:
                    page = GetLanGatewayPage(parameters);
                    break;
				case PageType.ChannelFilter:
					page = GetChannelFilterPage(parameters);
					break;
                // Types without their own helper go to GetOtherPage, which switches on Type again.
                default:
                    page = GetOtherPage(parameters);
                    break;
            }


            return page;
        }

        /// <summary>
        /// For Details, Item must be a boxed Guid. Pin and firmware update pass Item on when it is
        /// a FormParameters, and GetPage replaces null with an empty set.
        /// </summary>
        private BaseContentPage GetLanGatewayPage(ControlEventArgs parameters)
        {
            BaseContentPage page = null;
            var param = new FormParameters();
            switch (parameters.Function)
            {
                case PageFunction.Add:
                    page = GetPage<LanGatewayAddSelectionView>();
                    break;
                case PageFunction.View:
                    page = GetPage<LanGatewayView>();
                    break;
                case PageFunction.Details:
                    param.Add(PageParameter.LanGatewayId, (Guid)parameters.Item);
                    page = GetPage<LanGatewayDetailsView>(param);
                    break;
                case PageFunction.Pin:
                    page = GetPage<LanPinView>(parameters.Item as FormParameters);
                    break;
                case PageFunction.FirmwareUpdate:
                    page = GetPage<LanFirmwareUpdateView>(parameters.Item as FormParameters);
                    break;
                // An unlisted function throws. This runs inside the open handler after its wait.
                default:
                    throw new ArgumentOutOfRangeException(nameof(parameters));
            }

            return page;
        }

		/// <summary>
		/// Item is passed through when it is a FormParameters; otherwise the view gets an empty
		/// set.
		/// </summary>
		private BaseContentPage GetChannelFilterPage(ControlEventArgs parameters)
		{
            return GetPage<ChannelFilterView>(parameters.Item as FormParameters);
        }

		/// <summary>
		/// Item is passed to the chart view unchanged under the View key.
		/// </summary>
		private BaseContentPage GetViewPage(ControlEventArgs parameters)
        {
            var param = new FormParameters
            {
                {PageParameter.View, parameters.Item}
            };
            return GetPage<ChartPageView>(param);
        }

        /// <summary>
        /// Serves both Timer and Template requests. A function with no case returns null, so
        /// nothing is pushed.
        /// </summary>
        private BaseContentPage GetTimerPage(ControlEventArgs parameters)
        {
            BaseContentPage page = null;
            var param = new FormParameters();
            switch (parameters.Function)
            {
                case PageFunction.Add:
                    page = GetPage<TemplateSelectionView>();
                    break;
                case PageFunction.Apply:
                    // Apply reads the selected timer's ID and needs a selected timer in the data
                    // service.
                    param.Add(PageParameter.TimerId, DataService.SelectedTimer.TimerID);
                    param.Add(PageParameter.ShowGroups, parameters.Item);
                    page = GetPage<ApplyTemplateView>(param);
                    break;
                case PageFunction.Edit:
                    // For Edit, the mode is the function value itself and Item is the timer ID.
                    // For View, below, Item is the mode.
                    param.Add(PageParameter.Modus, parameters.Function);
                    param.Add(PageParameter.TimerId, parameters.Item);
                    page = GetPage<TemplateSetupView>(param);
                    break;
                case PageFunction.View:
                    param.Add(PageParameter.Modus, parameters.Item);
                    page = GetPage<TimerView>(param);
                    break;
                case PageFunction.Details:
                    param.Add(PageParameter.TimerId, (Guid)parameters.Item);
                    page = GetPage<TimerDetailsView>(param);
                    break;
                case PageFunction.Transmission:
                    param.Add(PageParameter.TimerId, (Guid)parameters.Item);
                    page = GetPage<TransmissionView>(param);
                    break;
				case PageFunction.Pin:
					param.Add(PageParameter.Modus, parameters.Item);
                    page = GetPage<BluetoothPinView>(param);
					break;
				case PageFunction.FirmwareUpdate:
					param.Add(PageParameter.Devices, parameters.Item);
					page = GetPage<FirmwareUpdateView>(param);
					break;
			}
            return page;
        }

        /// <summary>
        /// Init opens an empty switching program through the Add path. Save opens the file dialog.
        /// </summary>
        private BaseContentPage GetTimerProgramPage(ControlEventArgs parameters)
        {
            switch (parameters.Function)
            {
                case PageFunction.Init:
                    return GetSwitchingProgramPage(new ControlEventArgs{Function = PageFunction.Add});
                case PageFunction.Save:
                    return GetPage<FileDialogView>();
                default:
                    throw new ArgumentOutOfRangeException(nameof(parameters));
            }
        }

        /// <summary>
        /// Every function opens the date range view, and only the parameters differ. Delete and any
        /// unlisted function pass an empty set.
        /// </summary>
        private BaseContentPage GetDateRangePage(ControlEventArgs parameters)
        {
            var param = new FormParameters();
            switch (parameters.Function)
            {
                case PageFunction.Add:
                    // The Wizard flag on the request chooses between the wizard mode and the plain
                    // add mode.
                    var formModus = parameters.Wizard ? FormModus.Wizard : FormModus.Add;
                    param.Add(PageParameter.SwitchingProgramId, (Guid)parameters.Item);
                    param.Add(PageParameter.Modus, formModus);
                    break;
                case PageFunction.Edit:
                    // Edit expects Item to be a KeyValuePair of program ID and DateRange. Any
                    // other type fails this cast.
                    var dateRange = (KeyValuePair<Guid, DateRange>) parameters.Item;
                    param.Add(PageParameter.SwitchingProgramId, dateRange.Key);
                    param.Add(PageParameter.Value, dateRange.Value);
                    param.Add(PageParameter.Modus, FormModus.Edit);
                    break;
                case PageFunction.Delete:
                    break;
            }
            return GetPage<DateRangeView>(param);
        }

        /// <summary>
        /// Add keys Item as the owning program ID and Edit keys it as the command ID. Both expect a
        /// boxed Guid.
        /// </summary>
        private BaseContentPage GetTimeCommandPage(ControlEventArgs parameters)
        {
            var param = new FormParameters();
            switch (parameters.Function)
            {
                case PageFunction.Add:
                    param.Add(PageParameter.SwitchingProgramId, (Guid)parameters.Item);
                    break;
                case PageFunction.Edit:
                    param.Add(PageParameter.TimeCommandId, (Guid)parameters.Item);
                    break;
                case PageFunction.Delete:
                    break;
            }
            return GetPage<TimeCommandView>(param);
        }

        /// <summary>
        /// A function other than Add or Edit leaves the page null, so nothing is shown.
        /// </summary>
        private BaseContentPage GetSwitchingProgramPage(ControlEventArgs parameter)
        {
            BaseContentPage page = null;
            var param = new FormParameters();
            switch (parameter.Function)
            {
                case PageFunction.Add:
                    // Guid.Empty is passed as the program ID for a new program.
                    param.Add(PageParameter.SwitchingProgramId, Guid.Empty);
                    page = GetPage<SwitchingProgramView>(param);
                    break;
                case PageFunction.Edit:
                    param.Add(PageParameter.SwitchingProgramId, (Guid)parameter.Item);
                    page = GetPage<SwitchingProgramView>(param);
                    break;
            }
            return page;
        }

        /// <summary>
        /// Only View opens the list. The null argument is turned into an empty set by GetPage.
        /// </summary>
        private BaseContentPage GetSwitchingProgramListPage(ControlEventArgs parameter)
        {
            BaseContentPage page = null;
            if (parameter.Function == PageFunction.View)
            {
                page = GetPage<SwitchingProgramListView>(null);
            }
            return page;
        }

        /// <summary>
        /// Covers the remaining page types. Each case picks which request fields become parameters.
        /// </summary>
        private BaseContentPage GetOtherPage(ControlEventArgs parameters)
        {
            BaseContentPage page;
            var param = new FormParameters();
            switch (parameters.Type)
            {
                case PageType.Login:
                    page = GetPage<LoginView>();
                    break;
                case PageType.HolidayWizard:
                    param.Add(PageParameter.SwitchingProgramId, parameters.Item);
                    page = GetPage<HolidayWizardView>(param);
                    break;
                case PageType.ApplicationSettings:
                    page = GetPage<ApplicationSettingsView>(null);
                    break;
                case PageType.TimerSettings:
                    param.Add(PageParameter.Modus, parameters.Function);
                    param.Add(PageParameter.TimerId, parameters.Item);
                    page = GetPage<TimerSettingsView>(param);
                    break;
                case PageType.Calendar:
                    page = GetPage<CalendarView>(null);
                    break;
                case PageType.EditGroup:
                    param.Add(PageParameter.Modus, parameters.Function);
                    param.Add(PageParameter.GroupId, (Guid)parameters.Item);
                    // For group editing, the Wizard flag travels under the Value key.
                    param.Add(PageParameter.Value, parameters.Wizard);
                    page = GetPage<EditGroupView>(param);
                    break;
                case PageType.Groups:
                    param.Add(PageParameter.Modus, parameters.Function);
                    page = GetPage<GroupView>(param);
                    break;
                case PageType.Notification:
                    param.Add(PageParameter.Value, parameters.Item);
                    page = GetPage<NotificationView>(param);
                    break;
                case PageType.PrivacyPolicy:
                    param.Add(PageParameter.Value, parameters.Item);
                    page = GetPage<PrivacyPolicyView>(param);
                    break;
                default:
                    // Unknown types fall back to the page on top. Since ShowPage skips a page of
                    // the current type, nothing new is pushed.
                    page = (BaseContentPage) MainPage.CurrentPage;
                    break;
            }
            return page;
        }

        /// <summary>
        /// The root returned to callers. It is set once in InitMainPage.
        /// </summary>
        public NavigationPage MainPage { get; private set; }
        private TabbedPage MainPageContent { get; set; }
        private TabbedPage LanGatewayTabPageContent { get; set; }
        public IFileService FileService { get; private set; }
        public IDataService DataService { get; private set; }
        public ITimerConnection BluetoothConnection { get; private set; }
        /// <summary>
        /// Static and set in the constructor, so it holds a value only after a PageManager has been
        /// created.
        /// </summary>
        public static string ApplicationName { get; private set; }
    }
}
