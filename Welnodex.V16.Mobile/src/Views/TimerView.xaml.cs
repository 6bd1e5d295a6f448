/*
 * Shows a grouped list of timers and lets the user start or stop a Bluetooth search for new
 * timers, open a timer's details, add a template or delete a timer. The constructor binds the view
 * model, registers a scan-timeout callback, subscribes to PropertyChanged and builds the first
 * toolbar. HandleTimerSearching keeps the model's search state, the list's refresh spinner and the
 * toolbar's Start or Stop item in step. The toolbar item properties create a new item on each
 * read.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Services;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.ViewModels;

namespace Welnodex.V16.Mobile.Views
{
    public partial class TimerView : BaseContentPage
    {
        /// <summary>
        /// Set while the delete confirmation is awaited, so further taps return early instead of
        /// stacking more alerts.
        /// </summary>
        private bool _isTimerDeletionInProgress;

        #region Constructor

        public TimerView (TimerViewModel model)
        {
            InitializeComponent ();

            Model = model;

            BindingContext = model;
            PageName = PageManager.ApplicationName;

            // Called when a scan times out; OnScanTimeoutElapsed moves the stop onto the main
            // thread before touching UI.
            Model.AddScanTimeoutCallback (OnScanTimeoutElapsed);
            Model.PropertyChanged += OnPropertyChanged;

            // On device pages this puts the Start item in the bar; on other page types
            // UpdateToolBar ignores the argument and shows the add-template item.
            UpdateToolBar (ToolbarItemStartSearchingForNewTimer);
        }
        #endregion

        #region Properties

        private TimerViewModel Model { get; }

        /// <summary>
        /// True only when the status is exactly ReachableViaWiFiNetwork; any other status, or a
        /// null Model, FirmwareDevice or Network, yields false.
        /// </summary>
        private bool IsNetworkAvailable
        {
            get
            {
                var isNetworkAvailable = false;

                if (Model?.FirmwareDevice?.Network != null)
                {
                    isNetworkAvailable = Model.FirmwareDevice.Network.InternetConnectionStatus () == NetworkStatus.ReachableViaWiFiNetwork;
                }

                return isNetworkAvailable;
            }
        }

        /// <summary>
        /// Each read builds a fresh item and Command, so UpdateToolBar never reuses an item that is
        /// already in a bar.
        /// </summary>
        private ToolbarItem ToolbarItemAddTimerTemplate
        {
            get
            {
                return new ToolbarItem
                {
                    Text = Localisation.Translate ("addTemplate", -1),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command (HandleAddTimerTemplate),
                    IsDestructive = true,
                    Icon = (FileImageSource)Mobile.Helper.ImageHelper.GetSource(Enums.ItemType.ToolBarAdd),
                };
            }
        }

        private ToolbarItem ToolbarItemStartSearchingForNewTimer
        {
            get
            {
                return new ToolbarItem
                {
                    Text = Localisation.Translate ("timerSearch", -1),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command ( () => HandleTimerSearching (NewTimer.Start) ),
                    IsDestructive = true,
                    Icon = (FileImageSource)Mobile.Helper.ImageHelper.GetSource(Enums.ItemType.ToolBarStartSearching),
    };
            }
        }

        private ToolbarItem ToolbarItemStopSearchingForNewTimer
        {
            get
            {
                return new ToolbarItem
                {
                    Text = Localisation.Translate("stop", -1),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() => HandleTimerSearching(NewTimer.Stop)),
                    IsDestructive = true,
                    Icon = (FileImageSource)Mobile.Helper.ImageHelper.GetSource(Enums.ItemType.ToolBarStopSearching),
                };
            }
        }
        #endregion

        #region Event's

        /// <summary>
        /// When the model reports IsBluetoothSearchBusy as true, the page takes the same start path
        /// as the toolbar, so the bar switches to Stop and the spinner shows; a false value is
        /// ignored here.
        /// </summary>
        private void OnPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals (nameof (TimerViewModel.IsBluetoothSearchBusy)))
            {
                if (Model.IsBluetoothSearchBusy)
                {
                    HandleTimerSearching (NewTimer.Start);
                }
            }
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();

            Model.UpdateGroupedTimerData ();

            Model.ResetBluetoothConnections ();

            lstGroupedTimerList.IsRefreshing = false;
            // Forces the search to stopped, so the page always shows the Start item and no spinner
            // when it appears.
            HandleTimerSearching(NewTimer.Stop);
        }

        private void TimerListClicked (object sender, ItemTappedEventArgs e)
        {
            // Navigation runs on a pool thread and NavigateToTimerDetails returns to the main
            // thread to open the page; clearing SelectedItem straight away lets the same row be
            // tapped again.
            Task.Run
            (
                () => NavigateToTimerDetails(this, e)
            );

            ((ListView)sender).SelectedItem = null;
        }

        private void NavigateToTimerDetails (BaseContentPage page, ItemTappedEventArgs e)
        {
            // Taps made while Bluetooth connections are being cleaned up are dropped without
            // feedback.
            if (ConnectionManagerMobile.Instance.IsCleaningUpBluetoothConnection)
            {
                return;
            }

            var timer = e.Item as ITimer;

            // A timer whose id is Guid.Empty has no details page, so nothing opens.
            if (!timer.TimerID.Equals (Guid.Empty))
            {
                Device.BeginInvokeOnMainThread (() => page.EventOpenNewPage (PageType.Timer, PageFunction.Details, timer.TimerID));
            }
        }

        #endregion

        #region Private methods

        private void UpdateToolBar (ToolbarItem searchTimer)
        {
            // A new list replaces the old one on each call; EventResetNavigationItemBar then
            // applies it to the page.
            BarItems = new System.Collections.Generic.List<ToolbarItem> ();

            if (Model.PageType == Enums.TimerType.Device)
            {
                BarItems.Add (searchTimer);
            }
            else // timer management
            {
                BarItems.Add (ToolbarItemAddTimerTemplate);
            }

            EventResetNavigationItemBar ();
        }

        private void OnScanTimeoutElapsed (object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread (() => HandleTimerSearching(NewTimer.Stop));
        }

        private void HandleSharing ()
        {
            if (IsNetworkAvailable)
            {
                EventOpenNewPage (PageType.Broadcast, PageFunction.View);
            }
            else
            {
                DisplayAlert (Localisation.Translate ("information", -1),
                              Localisation.Translate ("networkDisable", -1),
                              Localisation.Translate ("back", -1));
            }
        }

        /// <summary>
        /// Example: Start with Bluetooth off awaits the alert, then keeps the Start item, stops the
        /// model's search and hides the spinner. The toolbar is rebuilt only after any awaited
        /// alert or check completes.
        /// </summary>
        private async void HandleTimerSearching (NewTimer function)
        {
            ToolbarItem barItemTimer;

            if (function == NewTimer.Start)
            {
                if (await Model.IsBluetoothOnDeviceEnable())
                {
                    barItemTimer = ToolbarItemStopSearchingForNewTimer;

                    Model.StartSearchingTimer();
                    lstGroupedTimerList.IsRefreshing = true;
                }
                else
                {
                    await DisplayAlert(Localisation.Translate("information", -1), Localisation.Translate("bluetoothDisable", -1), Localisation.Translate("back", -1));

                    barItemTimer = ToolbarItemStartSearchingForNewTimer;

                    Model.StopSearchingTimer ();
                    lstGroupedTimerList.IsRefreshing = false;
                }
            }
            else
            {
                barItemTimer = ToolbarItemStartSearchingForNewTimer;

                Model.StopSearchingTimer ();
                lstGroupedTimerList.IsRefreshing = false;
            }

            UpdateToolBar(barItemTimer);
        }

        private void HandleAddTimerTemplate ()
        {
            // The search is stopped before the add page opens.
            Model.StopSearchingTimer ();
            EventOpenNewPage (PageType.Timer, PageFunction.Add);
        }

        private async void DeleteTimerClicked(object sender, EventArgs e)
        {
            if (_isTimerDeletionInProgress)
            {
                return;
            }

            var tapEventArgs = e as TappedEventArgs;
            if (tapEventArgs == null)
            {
                return;
            }

            // Set only after the event args are checked, so an early return never leaves the flag
            // stuck at true.
            _isTimerDeletionInProgress = true;

            if (await DisplayAlert(Localisation.Translate("warning", -1),
                                   Localisation.Translate("deleteTimerQuestion", -1),
                                   Localisation.Translate("ok", -1),
                                   Localisation.Translate("cancel", -1)))
            {
                // The tapped item arrives as the gesture parameter; if it is not an ITimer,
                // confirming does nothing.
                if (tapEventArgs.Parameter is ITimer timer)
                {
                    Model.DeleteTimer(timer);
                }
            }

            // Cleared whatever the user answered, so the next tap can ask again.
            _isTimerDeletionInProgress = false;
        }

        private void NoDataClicked (object sender, EventArgs e)
        {
            // The empty-state tap toggles the search on device pages, using the spinner's
            // IsRefreshing as the current search state; on other pages it opens the add page.
            if (Model.IsPageTypeDevice)
            {
                if (lstGroupedTimerList.IsRefreshing)
                {
                    HandleTimerSearching (NewTimer.Stop);
                }
                else
                {
                    HandleTimerSearching (NewTimer.Start);
                }
            }
            else
            {
                HandleAddTimerTemplate ();
            }
        }
        #endregion
    }
}
