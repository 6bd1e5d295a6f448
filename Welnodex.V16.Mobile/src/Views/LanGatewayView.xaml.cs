using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using System.Collections.ObjectModel;
using System;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Enums;
using System.Threading;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using System.ComponentModel;
using Welnodex.V16.Mobile.Common.Converter;
using Welnodex.V16.Core.Interfaces;
using Welnodex.V16.Core.Services;
using Welnodex.V16.Mobile.ViewModels;

namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanGatewayView : BaseContentPage
    {
        #region Fields

        /// <summary>
        /// Indicates if the data has been changed. 
        /// </summary>
        private bool _dataChanged;

        /// <summary>
        /// Indicates if a delete process is currently executed. 
        /// </summary>
        private bool _isDeletionInProgress;

        /// <summary>
        /// Indicates if the page is currently active. If not, stop the data refresh.
        /// </summary>
        private bool _onPage;

        /// <summary>
        /// The selected timers. 
        /// </summary>
        private List<Guid> _selectedTimers;

        /// <summary>
        /// Semaphore for waiting on data changes. 
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        #endregion Fields


        #region Constructors

        public LanGatewayView(LanGatewayViewModel model)
        {
            InitializeComponent();
            BindingContext = Model = model;

            PageName = PageManager.ApplicationName;
            InitLanConnectionEvents();
            UpdateToolBar();

            // Update if data changed
            Model.DataService.PropertyChanged += DataService_PropertyChanged;
            // The initial count of 0 means the semaphore has no free slot. The first WaitAsync
            // therefore blocks until a data change or a page exit releases it.
            _semaphore = new SemaphoreSlim(1, 1);
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// The active view model. 
        /// </summary>
        private LanGatewayViewModel Model { get; }

        /// <summary>
        /// The lan gateways list. 
        /// </summary>
        private ObservableCollection<ILanGateway> LanGatewaysList => Model.LanGatewaysList;

        /// <summary>
        /// Indicates whether network is available or not. 
        /// </summary>
        private bool IsNetworkAvailable
        {
            get
            {
                var result = false;
                // Any missing link in the chain makes the result false. Only a Wi-Fi connection
                // counts as available, so a cellular connection also gives false.
                if (Model?.FirmwareDevice?.Network != null)
                {
                    result = Model.FirmwareDevice.Network.InternetConnectionStatus() == XLabs.Platform.Services.NetworkStatus.ReachableViaWiFiNetwork;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the toolbar item group. 
        /// </summary>
        /// <returns>The toolbar item group.</returns>
        private ToolbarItem ToolbarItemGroup
        {
            get
            {
                var newToolBarItem = new ToolbarItem
                {
                    Text = Localisation.Translate("group"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(HandleNavigateGroup),
                    IsDestructive = true,
                    Icon = (FileImageSource) ImageHelper.GetSource(ItemType.Group)
                };
                return newToolBarItem;
            }
        }

        /// <summary>
        /// Gets the toolbar item add new lanGateway. 
        /// </summary>
        /// <returns>The toolbar item add new lanGateway.</returns>
        private ToolbarItem ToolbarItemAddLanGateway
        {
            get
            {
                var newToolBarItem = new ToolbarItem
                {
                    Text = Localisation.Translate("timerSearch"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(HandleAddLanGateway),
                    IsDestructive = true,
                    Icon = (FileImageSource) ImageHelper.GetSource(ItemType.ToolBarAdd)
                };
                return newToolBarItem;
            }
        }

        #endregion Properties


        #region override

        protected override void OnAppearing()
        {
            // The flag is set before WaitForDataChange starts, so the loop condition is true on
            // its first check.
            _onPage = true;
            base.OnAppearing();
            InitLanConnectionEvents();
            Model.DataService.PropertyChanged -= DataService_PropertyChanged;
            Model.DataService.PropertyChanged += DataService_PropertyChanged;
            // The list is drawn once straight away. The loop after this only redraws on later
            // changes.
            UpdateContent();
            WaitForDataChange();

            // Auto-scan runs only while the page is visible. OnDisappearing stops it.
            ConnectionManagerMobile.Instance.ConnectionManager.StartLanAutoScan();
        }

        protected override void OnDisappearing()
        {
            // The flag is cleared before the release below, so the woken loop exits instead of
            // waiting again.
            _onPage = false;
            try
            {
                // Releasing only when the count is 0 keeps the count at or below its maximum of 1.
                // This wakes the waiting loop so it can see that _onPage is false and end.
                if (_semaphore.CurrentCount == 0)
                {
                    _semaphore.Release();
                }
            }
            catch
            {
                // ignored
            }
            OnDisappearing(true);
            ConnectionManagerMobile.Instance.ConnectionManager.StopLanAutoScan();
            ConnectionManagerMobile.Instance.ConnectionManager.LanConnection.LanGatewayDiscoveryFailed -= OnDiscoveryFailed;
            ConnectionManagerMobile.Instance.ConnectionManager.LanConnection.ConnectionError -= OnConnectionError;
            Model.DataService.PropertyChanged -= DataService_PropertyChanged;
        }
        #endregion override

        #region Data changes

        private void DataService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the LanGateways property triggers a redraw. Any other DataService property
            // change is ignored by this page.
            if (e.PropertyName.Equals("LanGateways"))
            {
                _dataChanged = true;
                try
                {
                    // This uses the same guard as OnDisappearing, so rapid notifications never
                    // push the count past 1.
                    if (_semaphore.CurrentCount == 0)
                    {
                        _semaphore.Release();
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Wait for semaphore data change. 
        /// </summary>
        private async void WaitForDataChange()
        {
            // This is async void and is started on every OnAppearing. If the page reappears before
            // the previous loop has been released, two loops can wait on the same semaphore. Each
            // release still wakes only one of them.
            while (_onPage)
            {
                // The loop blocks here until a LanGateways change or OnDisappearing releases the
                // semaphore. Because the count is capped at 1, several changes that arrive before
                // this wakes up collapse into a single refresh.
                await _semaphore.WaitAsync();

                // When the wake-up came from OnDisappearing, _dataChanged may be false. In that
                // case the loop just re-checks _onPage and exits without redrawing.
                if (_dataChanged)
                {
                    _dataChanged = false;
                    UpdateContent();
                }
            }
        }
        #endregion Data changes


        #region lan gateway events
        /// <summary>
        /// Inits the lan connection events.
        /// </summary>
        private void InitLanConnectionEvents()
        {
            // Removing the handler before adding it keeps a single subscription, even if this
            // method runs more than once on the same instance.
            ConnectionManagerMobile.Instance.ConnectionManager.LanConnection.LanGatewayDiscoveryFailed -= OnDiscoveryFailed;
            ConnectionManagerMobile.Instance.ConnectionManager.LanConnection.LanGatewayDiscoveryFailed += OnDiscoveryFailed;

            ConnectionManagerMobile.Instance.ConnectionManager.LanConnection.ConnectionError -= OnConnectionError;
            ConnectionManagerMobile.Instance.ConnectionManager.LanConnection.ConnectionError += OnConnectionError;
        }

        /// <summary>
        /// Called when [connection error].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            ShowErrorMessage(e.Message);
        }

        /// <summary>
        /// Called when discovery fails.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnDiscoveryFailed(object sender, EventArgs e)
        {
            var message = Localisation.Translate("noLanGatewayFound");
            ShowErrorMessage(message);
        }
        #endregion lan gateway events

        #region View update

        /// <summary>
        /// Updates the current view. 
        /// </summary>
        private void UpdateContent()
        {
            UpdateLanGateways();
            LoadDataToForm();
        }

        /// <summary>
        /// Updates the lan gateways list. 
        /// </summary>
        private void UpdateLanGateways()
        {
            Model.UpdateLanGatewaysList();
        }

        /// <summary>
        /// Loads the data to form. 
        /// </summary>
        private void LoadDataToForm()
        {
            //Dictionary to keep track of the current expanded states of the list items
            var currentVisibleStates = CreateCurrentVisibleList();
            ClearContent();

            if (LanGatewaysList.Count > 0)
            {
                foreach (var lanGateway in LanGatewaysList)
                {
                    if (currentVisibleStates.TryGetValue(lanGateway.LanGatewayId, out var isContentVisible))
                    {
                        AddLanGatewayBlock(lanGateway, isContentVisible);
                    }
                    else
                    {
                        AddLanGatewayBlock(lanGateway);
                    }

                    LayoutHelper.AddSeparatorBlock(stkContent);
                }
            }
        }

        /// <summary>
        /// Creates a dictionary which holds which lan gateway block is visible. 
        /// </summary>
        /// <returns>Dictionary with every lan gateway if it is visible or not.</returns>
        private Dictionary<Guid, bool> CreateCurrentVisibleList()
        {
            var currentVisibleStates = new Dictionary<Guid, bool>();

            foreach (var child in stkContent.Children)
            {
                if (child is StackLayout stkContentLayout)
                {
                    // Each gateway container is assumed to hold the header at index 0 and the
                    // collapsible content at index 1. A different child order in the container
                    // would throw or read the wrong visibility. Non-StackLayout children, such as
                    // separators, are skipped.
                    var isDescriptionVisible = (stkContentLayout.Children[1] as StackLayout).IsVisible;
                    var uniqueIdLayout = stkContentLayout.Children[0] as StackLayout;
                    // The header's StyleId must hold a parseable Guid, or this constructor throws.
                    // A missing or malformed id breaks the whole refresh.
                    var uniqueId = new Guid(uniqueIdLayout.StyleId);
                    // If two blocks share an id, only the first one's state is kept, so the Add
                    // below cannot throw on a duplicate key.
                    if (!currentVisibleStates.ContainsKey(uniqueId))
                    {
                        currentVisibleStates.Add(uniqueId, isDescriptionVisible);
                    }
                }
            }

            return currentVisibleStates;
        }

        /// <summary>
        /// Adds an LanGateway block to list.
        /// </summary>
        /// <param name="lanGateway">The LanGateway object.</param>
        private void AddLanGatewayBlock(ILanGateway lanGateway, bool isContentVisible = false)
        {
            Guid lanGatewayId = lanGateway.LanGatewayId;
            // A stored true maps to VisibleUp and false maps to InvisibleRight. This mapping has
            // to stay in step with how DropdownStack
            // interprets VisibleStatus and with the IsVisible values read in
            // CreateCurrentVisibleList. Otherwise expanded states flip on every refresh.
            var visibility = isContentVisible ? DropdownStack.Visible.VisibleUp : DropdownStack.Visible.InvisibleRight;
            var backgroundColor = App.GetResource<Color>("BackgroundColorApplication");
            var headerTextColor = App.GetResource<Color>("TextColorHeadline");
            var contentTextColor = App.GetResource<Color>("TextColorStandard");

            //Pass an empty Guid for parentId because there is no parent
            //for a lan gateway.
            var dropDownStack = new DropdownStack(Model.FirmwareDevice, backgroundColor, backgroundColor,
                                      20, 14, ItemType.TableArrowUp,
                                      ItemType.TableArrowDown)
                                  {
                                      HeaderText = lanGateway?.Name,
                                      HeaderTextColor = headerTextColor,
                                      SubHeaderText = $"{Localisation.Translate("timers")}: {lanGateway.LanGatewaySettings.ConnectedTimers.Count}",
                                      SubHeaderTextColor = contentTextColor,
                                      BarIcons = GetIcon(lanGateway.LanGatewayId),
                                      VisibleStatus = visibility,
                                      ParentType = null,
                                      ParentId = Guid.Empty,
                                      IsAwsOnline = lanGateway.AwsOnlineState,
                                      IsLanOnline = lanGateway.LanOnlineState,
                                      IsOnline = lanGateway.LanOnlineState || lanGateway.AwsOnlineState,
                                      IsPinProtected = lanGateway.IsPinProtected,
                                      Pin = lanGateway.Pin,
                                      LanGatewayId = lanGatewayId,
                                      HeaderType = DropdownStack.Headers.LanGateway
                                  };


            //Add Clickevent to header
            var tappedDetail = new TapGestureRecognizer();
            // The id is copied into a local so the handler keeps that value even after the gateway
            // object changes.
            tappedDetail.Tapped += (sender, e) => { LanGatewayListClicked(lanGatewayId); };
            dropDownStack.Header.GestureRecognizers.Add(tappedDetail);

            // The header is built before the timers are added to Content.
            dropDownStack.UpdateHeader(false);
            dropDownStack.Content.Children.Add(GetConnectedTimers(lanGatewayId));

            stkContent.Children.Add(dropDownStack.Container);
        }

        /// <summary>
        /// Adds the grid child to the stack which holds the tables with timers. 
        /// Styles will be added depending on the parameter
        /// </summary>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        /// <returns>The connected timers grid.</returns>
        private View GetConnectedTimers(Guid lanGatewayId)
        {
            var result = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                MinimumHeightRequest = 500
            };

            // This assumes the id is still in the model. GetLanGatewayById returning null here
            // would throw.
            var connectedTimers = Model.GetLanGatewayById(lanGatewayId).LanGatewaySettings.ConnectedTimers;
            if (connectedTimers.Count == 0)
            {
                AddNoDataRow(result, Localisation.Translate("noConnectedTimers"));
            }
            else // Add timers
            {
                foreach (var timer in connectedTimers)
                {
                    // The properties are overwritten on every render, for every connected timer,
                    // using the same OEM type.
                    timer.TimerProperties = DataService.GetPropertiesByOemType(80);
                    var grid = new Grid
                    {
                        ColumnDefinitions = {new ColumnDefinition {Width = 80}, new ColumnDefinition {Width = 50}, new ColumnDefinition {Width = 20}, new ColumnDefinition {Width = GridLength.Auto}, new ColumnDefinition {Width = GridLength.Star}, new ColumnDefinition {Width = GridLength.Auto}},
                        RowDefinitions = {new RowDefinition {Height = GridLength.Auto}},
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        ColumnSpacing = 0
                    };
                    var imgSource = ImageHelper.SOURCE_TABLE_TIMER_DEVICE_WELNODEX_ONLINE;
                    grid.Children.Add(new Image
                    {
                        HeightRequest = 73,
                        HorizontalOptions = LayoutOptions.Start, //Absolut(!) a must not to expand to fulfill the width but only what it needs
                        IsVisible = true,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 45,
                        Source = imgSource
                    }, 1, 0);
                    var stacklayout = new StackLayout();
                    var headerLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { new Label
                                    {
                                        TextColor = App.GetResource<Color>("TextColorHeadline"),
                                        Text = timer.Name,
                                        VerticalOptions = LayoutOptions.Center,
                                        FontSize = 16
                                    }}
                    };
                    if (timer.IsPinProtected)
                    {
                        var imageSource = timer.IsPinStored ? ImageHelper.SOURCE_UNLOCKED : ImageHelper.SOURCE_LOCKED;
                        headerLayout.Children.Add(new Image
                        {
                            Source = imageSource,
                            WidthRequest = 30,
                            Margin = new Thickness(10,0,0,0)
                        });
                    }
                    stacklayout.Children.Add(headerLayout);

                    grid.Children.Add(stacklayout, 3, 0);
                    var timerDetailTextConverter = new TimerToDetailTextConverter();
                    // ReSharper disable once AssignNullToNotNullAttribute
                    stacklayout.Children.Add(new Label
                    {
                        Text = (string) timerDetailTextConverter.Convert(timer, null, false, null)
                    });

                    // The group icon is added only for timers that belong to a group. Otherwise
                    // column 5 stays empty and takes no width because of its Auto sizing.
                    if (Model.DataService.IsTimerInGroup(timer.TimerID))
                    {
                        grid.Children.Add(new Image
                        {
                            WidthRequest = 30,
                            Margin = new Thickness(10),
                            Source = ImageHelper.SOURCE_TOOL_BAR_TIMER_GROUP_DARK
                        }, 5, 0);
                    }

                    var tappedDetail = new TapGestureRecognizer();
                    // Each closure captures its own loop variable, so every row opens its own
                    // timer.
                    tappedDetail.Tapped += (sender, e) => { OpenSelectedTimer(timer.TimerID); };
                    grid.GestureRecognizers.Add(tappedDetail);

                    result.Children.Add(grid);
                    LayoutHelper.AddSeparatorBlock(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the selected timer.
        /// </summary>
        /// <param name="timerId">The timer identifier.</param>
        private void OpenSelectedTimer(Guid timerId)
        {
            Model.ResetLastChangedInfo();
            Model.SetSelectedTimer(timerId);
            // The selected timer is set even for an empty id. Navigation happens only for a
            // non-empty id.
            if (!timerId.Equals(Guid.Empty))
            {
                // Navigate
                EventOpenNewPage(PageType.Timer, PageFunction.Details, timerId);
            }
        }
        #endregion View update

        #region Icons

        /// <summary>
        /// Creates the bar icons with the delete click event. 
        /// </summary>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        private List<View> GetIcon(Guid lanGatewayId)
        {
            var clickEvents = new List<View>();

            var imageDelete = ImageHelper.GetImageWithClickEvent(ItemType.Delete, GetDeleteLanGatewayClickEvent(lanGatewayId));

            clickEvents.Add(imageDelete);
            return clickEvents;
        }

        /// <summary>
        /// Gets the delete lanGateway click event. 
        /// </summary>
        /// <returns>The delete lanGateway click event.</returns>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        private TapGestureRecognizer GetDeleteLanGatewayClickEvent(Guid lanGatewayId)
        {
            var tappedDetail = new TapGestureRecognizer();
            tappedDetail.Tapped += (sender, e) => { DeleteSelectedLanGatewayClicked(lanGatewayId); };
            return tappedDetail;
        }

        /// <summary>
        /// Called when [delete lanGateway clicked]. 
        /// </summary>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        private async void DeleteSelectedLanGatewayClicked(Guid lanGatewayId)
        {
            Model.ResetLastChangedInfo();
            // This guard blocks a second confirmation dialog while one is already open. Note that
            // ResetLastChangedInfo above still runs on every tap.
            if (_isDeletionInProgress)
            {
                return;
            }

            _isDeletionInProgress = true;
            // DisplayAlert returns true for the "ok" button and false for "cancel". Only a
            // confirmed dialog deletes anything.
            if (await DisplayAlert(Localisation.Translate("warning"), Localisation.Translate("deleteLanGatewayQuestion"), Localisation.Translate("ok"), Localisation.Translate("cancel")))
            {
                Model.DeleteLanGateway(lanGatewayId);
                ResetSelectedElements(lanGatewayId);
            }
            // The flag is cleared and the list redrawn even after a cancel. The redraw also
            // reflects the deletion straight away, without waiting for the DataService
            // notification.
            _isDeletionInProgress = false;
            UpdateContent();
        }

        /// <summary>
        /// Resets the elements which have been selected.
        /// </summary>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        private void ResetSelectedElements(Guid lanGatewayId)
        {
            // The whole selection is dropped, not just the timers under this gateway. The id
            // argument is not used.
            _selectedTimers = new List<Guid>();
        }
        #endregion Icons

        #region data fields

        /// <summary>
        /// Adds a row when no timer rows exists in table
        /// </summary>
        /// <param name="parentLayout">The parent stack layout.</param>
        /// <param name="text">The text.</param>
        private void AddNoDataRow(StackLayout parentLayout, string text)
        {
            var stack = GetTableDataStackLayout();
            // This fixed height replaces the device-dependent height set in
            // GetTableDataStackLayout.
            stack.HeightRequest = 100;
            // Empty text falls back to the generic noData message. Null text would throw on
            // Equals.
            if (text.Equals(string.Empty))
            {
                text = Localisation.Translate("noData");
            }
            var noDataLabel = new Label
            {
                Text = text,
                FontSize = 20,
                TextColor = Color.Red,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stack.Children.Add(noDataLabel);
            parentLayout.Children.Add(stack);
        }

        /// <summary>
        /// Gets the standard data row for tables.
        /// </summary>
        /// <returns>The table stack layout.</returns>
        private StackLayout GetTableDataStackLayout()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = LayoutHelper.GetHeightByDevice(Model.FirmwareDevice, Const.DATA_COLUMN_HEIGHT),
                Spacing = 0,
                Padding = 0
            };
        }

        /// <summary>
        /// Clears the content from the main stack layout.
        /// </summary>
        private void ClearContent()
        {
            stkContent.Children.Clear();
        }

        #endregion data fields

        #region Handle click events

        /// <summary>
        /// Called when a lan gateway list item is tapped. Navigate to info page.  
        /// </summary>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        private void LanGatewayListClicked(Guid lanGatewayId)
        {
            Model.SetSelectedLanGateway(lanGatewayId);
            // Navigate
            EventOpenNewPage(PageType.LanGateway, PageFunction.Details, lanGatewayId);
        }
        #endregion Handle click events

        #region Navigation

        /// <summary>
        /// Updates the tool bar items.
        /// </summary>
        private void UpdateToolBar()
        {
            // The group item comes first, so it appears before the add-gateway item.
            BarItems = new List<ToolbarItem> {ToolbarItemGroup, ToolbarItemAddLanGateway};

            EventResetNavigationItemBar();
        }

        /// <summary>
        /// Handles the navigate to add lan gateway view.
        /// </summary>
        private void HandleAddLanGateway()
        {
            // Navigate
            EventOpenNewPage(PageType.LanGateway, PageFunction.Add);
        }

        /// <summary>
        /// Handles the navigate to add group view.
        /// </summary>
        private void HandleNavigateGroup()
        {
            // Navigate
            EventOpenNewPage(PageType.Groups, PageFunction.Add);
        }

        /// <summary>
        /// Tapping the no-data row, which is shown while HasFormData is false, leads to the same
        /// add page as the toolbar item.
        /// </summary>
        private void NoDataClicked(object sender, EventArgs e)
        {
            HandleAddLanGateway();
        }
        #endregion Navigation
    }
}
