/*
 * Shows the details of one selected timer, either a device or a template, bound to a
 * TimerDetailsViewModel, and sends its buttons and toolbar items to other pages through
 * EventOpenNewPage. The constructor sets the title and toolbar and hides controls while the timer
 * is in bootloader. For a PIN-protected LAN timer it also starts the PIN flow. OnAppearing and
 * OnDisappearing attach and detach the info-message and PIN-required handlers, so the page holds
 * at most one subscription of each. The LAN PIN flow keeps a TaskCompletionSource in a field,
 * which the PIN page's callback completes so that CheckPinState can await the prompt's answer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base.Common;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.Views.Controls;
using Xamarin.Forms;
using Const = Welnodex.V16.Core.Interfaces.Utils.Definitions.Const;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    public partial class TimerDetailsView : BaseContentPage
    {
        /// <summary>
        /// This is the same instance as BindingContext, kept typed so the code-behind can call
        /// view-model members without casting.
        /// </summary>
        private TimerDetailsViewModel Model { get; }
        /// <summary>
        /// CheckPinState replaces this on each prompt, and the callback completes whichever
        /// instance the field holds when the callback runs.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        public TimerDetailsView(TimerDetailsViewModel model)
        {
			Logger.Write(Level.Verbose, $@"{nameof(TimerDetailsView)}->{nameof(TimerDetailsView)}: {model}");
            InitializeComponent();

            Model = model;

			BindingContext = model;
			Logger.Write(Level.Verbose, $@"{nameof(TimerDetailsView)}->{nameof(TimerDetailsView)}: {model}");
            // The title is the translated "device" or "template" word, joined by " - " to the
            // translated "details".
            var timerTypeText = Localisation.Translate(Model.IsTimerTypeDevice ? "device" : "template", -1);
            PageName = timerTypeText + @" - " + Localisation.Translate("details", -1);
            InitBarItems();
            if (Model.IsTimerInBootloader)
            {
                this.DeactivateControlsForBootloader();
                this.StkTimerDetails.Margin = new Thickness(0, 2, 0, 0);
            }

            // A white background at 0.7 alpha, so the page shows through the notification frame.
            frNotification.BackgroundColor = new Color(255, 255, 255, 0.7);

            if (Model.SelectedTimer.IsLanTimer == true && Model.SelectedLanGateway.IsPinProtected == true)
            {
                OpenLanTimerPinView();
            }
        }

        /// <summary>
        /// Each of these toolbar getters builds a new ToolbarItem on every read, and InitBarItems
        /// reads two of them once per page.
        /// </summary>
        ToolbarItem ToolbarItemTimerSettings
        {
            get
            {
                var toolbarItem = new ToolbarItem
                {
                    Text = Localisation.Translate("timerSettings", -1),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(OpenTimerSettingsPage),
                    IsDestructive = true,
                    Icon = (FileImageSource)ImageHelper.GetSource(ItemType.ToolBarSettings)
                };

                return toolbarItem;
            }
        }

        ToolbarItem ToolbarItemShare
        {
            get
            {
                var toolbarItem = new ToolbarItem
                {
                    Text = Localisation.Translate("shareTimerProgram", -1),
                    Order = ToolbarItemOrder.Primary,
					Command = new Command(HandleSharing),
                    IsDestructive = true,
                    Icon = (FileImageSource)ImageHelper.GetSource(ItemType.ToolBarShare)
                };

                return toolbarItem;
            }
        }

        ToolbarItem ToolbarItemSave
        {
            get
            {
                var toolbarItem = new ToolbarItem
                {
                    Text = Localisation.Translate("saveAsTemplate", -1),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(HandleSavingAsTemplate),
                    IsDestructive = true,
                    Icon = (FileImageSource)ImageHelper.GetSource(ItemType.ToolBarSave)
                };

                return toolbarItem;
            }
        }
        

        /// <summary>
        /// Hides the six controls for sync, connection, detail text, calendar, table and template
        /// apply, because none of them is offered while the timer is in bootloader.
        /// </summary>
        void DeactivateControlsForBootloader()
        {
            var viewsToHide = new List<View> { BtnSync, BtnConnectDisconnect, StkTimerDetailText ,BtnCalendar,BtnTable,BtnApplyTemplate};
            foreach (var view in viewsToHide)
            {
                view.IsVisible = false;
            }
        }

		void InitBarItems()
		{
            // Device timers get "save as template" and templates get "share". The settings item is
            // always the second entry.
            BarItems = new List<ToolbarItem>
            {
                Model.IsTimerTypeDevice ? ToolbarItemSave : ToolbarItemShare,
                ToolbarItemTimerSettings
            };
		}

        protected override void OnDisappearing()
        {
            // Calls the base page's overload with false before the handlers are detached.
            OnDisappearing(false);

            var timer = Model.DataService.SelectedTimer;
            // Clearing before unsubscribing raises one last CollectionChanged, and with zero
            // messages that call hides the notification frame.
            Model.InfoMessages.Clear();
            Model.InfoMessages.CollectionChanged -= OnCollectionChanged;

            Model.ConnectionManagerMobile.PinRequired -= OnPinRequired;
        }

        protected override async  void OnAppearing()
        {
            base.OnAppearing();
            Model.UpdateConnectionReferences();
            // Because this method is async void, the page is already shown when the bindings
            // update runs after the delay.
            await Task.Delay(50);
            Model.UpdateTimerBindings();

            // Assigns the label only when its text differs from the selected timer's current name.
            if (!lblTimerName.Text.Equals(Model.SelectedTimer.Name))
            {
                lblTimerName.Text = Model.SelectedTimer.Name;
            }

            // Clearing before subscribing means this clear does not reach OnCollectionChanged.
            Model.InfoMessages.Clear();
            // Removing before adding keeps repeated appearances from stacking handlers, and
            // removing a handler that is not attached does nothing.
            Model.InfoMessages.CollectionChanged -= OnCollectionChanged;
            Model.InfoMessages.CollectionChanged += OnCollectionChanged;

            Model.ConnectionManagerMobile.PinRequired -= OnPinRequired;
            Model.ConnectionManagerMobile.PinRequired += OnPinRequired;
        }

		void OpenTimerSettingsPage()
        {
            if (!CheckFirstConnectionWithMessage())
            {
                return;
            }
            EventOpenNewPage(PageType.TimerSettings, PageFunction.Edit, Model.DataService.SelectedTimer.TimerID, false);
        }

		/// <summary>
		/// While Model.IsBeforeFirstConnection is set, this shows a translated warning with 4000 as
		/// its duration argument and returns false, so callers stop before navigating.
		/// </summary>
		bool CheckFirstConnectionWithMessage()
		{
			if (Model.IsBeforeFirstConnection)
			{
				var message = Localisation.Translate("checkFirstConnection", -1);
				Model.SetNotificationMessage(Level.Warning, message, 4000);
				return false;
			}
			return true;
		}

        public void HandleSharing()
        {
            if (!CheckFirstConnectionWithMessage())
            {
                return;
            }
			Model.ShareTimer();
        }

        public void HandleSavingAsTemplate()
        {
            if (!CheckFirstConnectionWithMessage())
            {
                return;
            }
            Model.SaveTimerAsTemplate();
            // The alert task is not awaited, so the method returns while the alert is still shown.
            DisplayAlert(Localisation.Translate("info",-1), Localisation.Translate("savedAsTemplate",-1),
                Localisation.Translate("ok",-1));
        }

        void FirmwareUpdateClicked(object sender, System.EventArgs e)
        {
            // Unlike the table, calendar and settings actions, this one opens without the
            // first-connection check.
            EventOpenNewPage(PageType.Timer, PageFunction.FirmwareUpdate, new FirmwareDevices(Model.SelectedTimer), false);
        }

        
        void OpenTableLayoutClicked(object sender, EventArgs e)
        {
            if (!CheckFirstConnectionWithMessage())
            {
                return;
            }
            EventOpenNewPage(PageType.SwitchingProgramList, PageFunction.View, null, false);
        }

        void OpenApplyTemplateClicked(object sender, EventArgs e)
		{
            // Closes this page before it opens the template page in Apply mode.
            EventOpenNewPageAfterClosingCurrentPage(PageType.Template, PageFunction.Apply,false,false);
		}

        void OpenCalendarLayoutClicked(object sender, EventArgs e)
        {
            if (!CheckFirstConnectionWithMessage())
            {
                return;
            }
            EventOpenNewPage(PageType.Calendar, PageFunction.View, null, false);
        }

        void OnBtnConnectDisconnectClicked(object sender, EventArgs e)
		{
            var id = Model.SelectedTimer.TimerID;
            EventOpenNewPage(PageType.Timer, PageFunction.Transmission, id, false);
		}

        void OnChannelStateQueryClicked(object sender, EventArgs e)
        {
            // Takes the channel number from the text of the second logical child of the button's
            // parent when that child is a Label, and otherwise parses "0". A label reading "3"
            // gives channel 3.
            var channelId = int.Parse((sender as Button)?.Parent.LogicalChildren[1] is Label ? (((sender as Button)?.Parent.LogicalChildren[1]) as Label)?.Text : "0");
            Model.HandleChannelStateQuery(channelId);
        }

		void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
            // Locking the page lets only one call of this handler run at a time.
            lock(this)
            {
                if (Model.InfoMessages.Count > 0)
                {
                    frNotification.IsVisible = true;
                    // On Android the list loses one unit per message, and on other platforms it
                    // gains 1. Two messages on Android give -2.
                    int extraHeight = Device.RuntimePlatform == "Android" ? -Model.InfoMessages.Count : 1;
                    double maxWidthInPixel = slNotification.Width;
                    int currentLinesCount = 0;
                    // A width of -1 means layout has not run yet, so the height stays as it is.
                    if (maxWidthInPixel != -1)
                    {
                        maxWidthInPixel = maxWidthInPixel * 0.8;
                        foreach (TimedInfoMessage mes in Model.InfoMessages)
                        {
                            // A message's line count is its measured width at size 18 divided by
                            // 80% of the frame width, truncated, plus one. With a frame width of
                            // 500, the limit is 400, so a 900-wide message gives 2 + 1 = 3 lines.
                            var lineCount = (int)(DependencyService.Get<ITextWidth>().GetTextWidth(mes.Message, 18)/maxWidthInPixel)+1;
                            currentLinesCount = currentLinesCount + lineCount;
                        }
                        // Each line takes 23 units. A 3-line message plus a 1-line message on
                        // Android gives 4 * 23 - 2 = 90.
                        lstConnectionStatus.HeightRequest = (currentLinesCount * 23) + extraHeight;
                    }

                 }
                 
                 else
                 {
                    frNotification.IsVisible = false;
                 }
            }
		}

        /// <summary>
        /// Clearing the selection removes the highlight. Setting it to null again when the event
        /// fires a second time changes nothing more.
        /// </summary>
        void ChannelSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; //remove visual highlighting
        }

        void OnPinRequired(object sender, DeviceConnectionEventArgs e)
		{
            OpenPinView(this, e);
		}

        void OpenPinView(BaseContentPage page, DeviceConnectionEventArgs e)
        {
            // Navigation is posted to the main thread, so this works whichever thread raises
            // PinRequired.
            Device.BeginInvokeOnMainThread(() =>
            {
                page.EventOpenNewPage(PageType.Timer, PageFunction.Pin, PinModus.Enter, false);
            });
        }

		/// <summary>
		/// This is async void, so it is fire and forget from the constructor, and exceptions are
		/// not observed by any caller. When no PIN is stored and the PIN prompt fails, it calls
		/// itself again without awaiting. That repeats until a PIN is entered or the check
		/// succeeds. A gateway that is missing or offline over LAN gets no prompt and no retry.
		/// </summary>
		async void OpenLanTimerPinView()
		{
            // The stored Pin wins, and TemporaryPin is used only when Pin is null or empty.
            var pin = string.IsNullOrEmpty(Model.SelectedLanGateway.Pin) ? Model.SelectedLanGateway.TemporaryPin : Model.SelectedLanGateway.Pin;
            // No pin stored, in case of a forgetted pin
            if (string.IsNullOrEmpty(pin))
            {
                var check = await CheckPinState();
                if (check)
                {
                    // Re-read after the prompt, because the PIN entered in the dialog goes to
                    // lanGateway.TemporaryPin.
                    pin = string.IsNullOrEmpty(Model.SelectedLanGateway.Pin) ? Model.SelectedLanGateway.TemporaryPin : Model.SelectedLanGateway.Pin;
                    Model.ReceiveTimerData(pin);
                    EventCloseCurrentPage(null);
                }
                else if (Model.SelectedLanGateway?.LanOnlineState == true)
                {
                    EventCloseCurrentPage(null);
                    OpenLanTimerPinView();
                }
            }
            else
            {
                Model.ReceiveTimerData(pin);
            }


		}

        async Task<bool> CheckPinState()
        {
            var lanGateway = Model.SelectedLanGateway;

            // With no gateway there is nothing to prompt, so the result is false.
            if (lanGateway == null)
            {
                return false;
            }

            // If neither LAN nor AWS is online, the result is false and no prompt opens.
            if (!lanGateway.LanOnlineState && !lanGateway.AwsOnlineState)
            {
                return false;
            }

            // The prompt opens only when the gateway is online over LAN, is PIN-protected and has
            // no stored Pin. A gateway online only over AWS returns true without a prompt, even
            // with an empty PIN.
            if (lanGateway.LanOnlineState && lanGateway.IsPinProtected && string.IsNullOrEmpty(lanGateway.Pin))
            {
                _tcs = new TaskCompletionSource<bool>();

                var lanGatewayId = lanGateway.LanGatewayId;
                // The PIN page passes the literal "fail" to report failure, and any other string
                // is stored as TemporaryPin. TrySetResult keeps a second call from throwing once
                // the task is done.
                Func<string, Task<bool>> action = async (pin) =>
                {
                    if (!pin.Equals("fail"))
                    {
                        lanGateway.TemporaryPin = pin;
                        _tcs.TrySetResult(true);
                        return true;
                    }
                    else
                    {
                        _tcs.TrySetResult(false);
                        return false;
                    }
                };

                OpenLanPinView(lanGatewayId, action);

                // WhenAll over a single task waits for just that task, meaning until the callback
                // above runs.
                await Task.WhenAll(new[] { _tcs.Task });


                // Reading Result does not block here, because the task has already completed.
                if (!_tcs.Task.Result)
                {
                    return false;
                }
            

            }

			return true;
        }

        void OpenLanPinView(Guid lanGatewayId, Func<string, Task<bool>> action)
        {
            uint systemCount = Const.LANGATEWAY_SYSTEMCOUNT;
            // The PIN page opens in Enter mode with the keep-PIN option shown, and it calls the
            // action with the entered PIN or "fail".
            FormParameters parameter = new FormParameters
            {
                { PageParameter.Modus, PinModus.Enter },
                { PageParameter.SystemCount, systemCount },
                { PageParameter.LanGatewayId, lanGatewayId },
                { PageParameter.Action, action },
                { PageParameter.ShowKeepPin, true },
            };

            Device.BeginInvokeOnMainThread(() =>
            {
                EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, parameter, false);
            });
        }
    }
}
