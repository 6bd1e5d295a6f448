/*
 * Shows one LAN gateway's details and moves its settings to and from the device, over the local
 * network when the gateway is reachable there and otherwise over the Aws connection. The
 * constructor binds the view model and builds the toolbar. A later change of the selected gateway
 * rebuilds the toolbar, and changes to the info messages resize the notification list. Push and
 * pull taps run SendSettings or ReceiveSettings directly. When the gateway is pin protected and no
 * pin is held, they first open a pin page that is given the same method as its action. Both
 * transfers set Model.IsTransmitting while they run, and they answer a Forbidden status by
 * clearing a given pin and asking for it again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.Views.Controls;
using Xamarin.Forms;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LanGatewayDetailsView
    {
        public LanGatewayDetailsView(LanGatewayDetailsViewModel model)
        {
            Logger.Write(Level.Debug, $"{nameof(LanGatewayDetailsView)}->{nameof(LanGatewayDetailsView)}: {model}");

            InitializeComponent();

            Model = model;
            BindingContext = model;

            Logger.Write(Level.Debug, $"{nameof(LanGatewayDetailsView)}->{nameof(LanGatewayDetailsView)}: {model}");
            PageName = Localisation.Translate(nameof(DbWords.lanGateway)) + " - " + Localisation.Translate(nameof(DbWords.details));

            UpdateBarItems();

            // Removing the handler before adding it keeps it attached only once, even if it was
            // already subscribed.
            Model.PropertyChanged -= OnPropertyChanged;
            Model.PropertyChanged += OnPropertyChanged;

            // The alpha of 0.7 lets the page show faintly through the notification frame.
            frNotification.BackgroundColor = new Color(255, 255, 255, 0.7);
        }

        LanGatewayDetailsViewModel Model { get; }
        ILanGateway SelectedLanGateway => Model.SelectedLanGateway;

        /// <summary>
        /// Each read of this property builds a fresh toolbar item, so every UpdateBarItems call
        /// gets a new instance.
        /// </summary>
        ToolbarItem ToolbarItemLanGatewaySettings => new ToolbarItem
        {
            Text = Localisation.Translate(nameof(DbWords.lanGatewaySettings)),
            Order = ToolbarItemOrder.Secondary,
            Command = new Command(OpenLanGatewayTabPage),
            IsDestructive = true,
            Icon = (FileImageSource) ImageHelper.GetSource(ItemType.ToolBarSettings)
        };

        /// <summary>
        /// Replaces the whole list instead of editing it. The settings entry is added only for
        /// gateways whose IsFromStatus is false.
        /// </summary>
        void UpdateBarItems()
        {
            BarItems = new System.Collections.Generic.List<ToolbarItem>();
            if (!Model.SelectedLanGateway.IsFromStatus){ BarItems.Add(ToolbarItemLanGatewaySettings); }
        }

        protected override void OnDisappearing()
        {
            OnDisappearing(false);
            // Detaching here pairs with the re-attach in OnAppearing, so message changes resize
            // the list only while the page is shown.
            RemoveEvents();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Model.UpdateConnectionReferences();

            //Name
            var nameHasChanged = LblLanGatewayName.Text == null || !LblLanGatewayName.Text.Equals(Model.SelectedLanGateway.Name);
            // nameHasChanged is computed before the default name is applied. With both the label
            // and the name null, it is true, the fixed default name is set, and the label then
            // shows that default.
            if (Model.SelectedLanGateway.Name == null)
            {
                Model.SelectedLanGateway.Name = "Talento LGW";
            }

            if (Model.SelectedLanGateway.Name != null && nameHasChanged)
            {
                LblLanGatewayName.Text = Model.SelectedLanGateway.Name;
            }
            // Uses the same remove-then-add pattern as the constructor, so repeated appearances
            // never stack handlers.
            RemoveEvents();
            AddEvents();
        }

        void AddEvents() { Model.InfoMessages.CollectionChanged += OnCollectionChanged; }
        void RemoveEvents() { Model.InfoMessages.CollectionChanged -= OnCollectionChanged; }

        void OpenLanGatewayTabPage()
        {
            // Before the first connection the settings page is not opened, and a warning is shown
            // instead.
            if (!CheckFirstConnectionWithMessage()) { return; }

            // The settings page gets ReceiveSettings as Action and SendSettings as SecondAction;
            // each takes a pin and reports success as a bool.
            var formParameter = new FormParameters
            {
                {
                    PageParameter.Action,
                    new Func<string, Task<bool>>(ReceiveSettings)
                },
                {
                    PageParameter.SecondAction,
                    new Func<string, Task<bool>>(SendSettings)
                }
            };

            EventOpenNewPage(PageType.LanGatewaySettings, PageFunction.View, formParameter);
        }

        bool CheckFirstConnectionWithMessage()
        {
            // While the model reports that no first connection has happened, this posts a warning
            // notification and returns false.
            if (Model.IsBeforeFirstConnection)
            {
                var message = Localisation.Translate(nameof(DbWords.checkFirstConnection));
                Model.SetNotificationMessage(Level.Warn, message);
                return false;
            }
            return true;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a swap of the selected gateway matters here, because its IsFromStatus decides
            // whether the settings item is offered.
            if (e.PropertyName.Equals(nameof(Model.SelectedLanGateway)))
            {
                if (Model?.SelectedLanGateway != null)
                {
                    UpdateBarItems();
                }
            }
        }

        void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            lock (this)
            {
                // A non-empty collection shows the frame and recomputes the list height. The
                // method returns right after setting that height.
                if (Model.InfoMessages.Count > 0)
                {
                    frNotification.IsVisible = true;
                  
                    // Non-Android platforms add one unit to the height. Android takes one unit off
                    // per message, so three messages give -3.
                    var addHeight = Device.RuntimePlatform != Device.Android ?  1 : Model.InfoMessages.Count*-1;
                    int messageLine = 0;
                    var width = slNotification.Width;
                    // Width stays -1 until the layout has been measured. Until then the height
                    // request is left unchanged.
                    if (width != -1)
                    {
                        width *= 0.8;
                        foreach (var message in Model.InfoMessages)
                        {
                            // A message's line count is its text width at size 18 divided by 80%
                            // of the panel width, rounded down, plus one, and each line counts 23
                            // units. Example: a panel 300 wide gives 240, and a text 500 wide
                            // gives (int)(500/240)+1 = 3 lines, or 69 units. Two such messages on
                            // Android give 138 - 2 = 136.
                            int LinesOfMassage = (int) (DependencyService.Get<ITextWidth>().GetTextWidth(message.Message, 18)/width) + 1;
                            messageLine += LinesOfMassage*23;
                        }
                        lstConnectionStatus.HeightRequest = messageLine +addHeight;
                        return;
                    }
                }
                else
                {
                    // An empty collection hides the frame but keeps the last height request.
                    frNotification.IsVisible = false;
                }
            }
        }

        async void OnPushToLanGatewayTapped(object sender, EventArgs e)
        {
          
            // A pin-protected gateway with no pin held goes to the pin page first. Otherwise the
            // held pin, which may be empty, is sent straight away.
            if (Model.SelectedLanGateway.IsPinProtected && string.IsNullOrEmpty(Model.SelectedLanGateway.Pin))
            {
                OpenLanPinSendSettingsView();
            }
            else
            {
                await SendSettings(Model.SelectedLanGateway.Pin);
            }
        }

        async void OnPullFromLanGatewayTapped(object sender, EventArgs e)
        {      
            if (Model.SelectedLanGateway.IsPinProtected && string.IsNullOrEmpty(Model.SelectedLanGateway.Pin))
            {
                OpenLanPinReceiveSettingsView();
            }
            else
            {
                await ReceiveSettings(Model.SelectedLanGateway.Pin);
            }

            //Name
            var nameHasChanged = LblLanGatewayName.Text == null || !LblLanGatewayName.Text.Equals(Model.SelectedLanGateway.Name);
            // The pull may have renamed the gateway, so the label is refreshed here with the same
            // default-name rule as in OnAppearing. This also runs when only the pin page was
            // opened.
            if (Model.SelectedLanGateway.Name == null)
            {
                Model.SelectedLanGateway.Name = "Talento LGW";
            }

            if (Model.SelectedLanGateway.Name != null && nameHasChanged)
            {
                LblLanGatewayName.Text = Model.SelectedLanGateway.Name;
            }
        }

        /// <summary>
        /// Returns true only when settings were read and saved. If neither the LAN nor the Aws
        /// connection is online, it returns false without any message.
        /// </summary>
        public async Task<bool> ReceiveSettings(string pin)
        {
            var success = false;
            try
            {
                if (SelectedLanGateway.LanOnlineState)
                {
                    // The LAN path needs an address. Without one, the user gets a no-IP alert and
                    // nothing is requested.
                    if (!string.IsNullOrEmpty(SelectedLanGateway.NetConfig.GetAddress()))
                    {
                        // IsTransmitting is cleared in the finally block, even when a connection
                        // call throws.
                        Model.IsTransmitting = true;

                        ConnectionResult connectionResult = await Model.ConnectionManagerMobile.ConnectionManager.LanConnection.ReceiveSettings(SelectedLanGateway.NetConfig.GetAddress(), SelectedLanGateway.NetConfig.Port, SelectedLanGateway.NetConfig.MacAddress, pin);

                        if (!connectionResult.Successful)
                        {                          
                            // A Forbidden status means the pin was refused. A pin that was given
                            // is cleared from both the model and the gateway so it is not reused,
                            // and the pin page reopens with ReceiveSettings as its action.
                            if (connectionResult?.Result is System.Net.HttpStatusCode statusCode && statusCode == System.Net.HttpStatusCode.Forbidden)
                            {
                                if (!string.IsNullOrEmpty(pin))
                                {
                                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.pinFailed)));
                                    Model.Pin = string.Empty;
                                    SelectedLanGateway.Pin = null;
                                }
                                OpenLanPinReceiveSettingsView();
                            }
                            else { await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.failedToReadData))); }
                        }
                        else
                        {
                            var result = connectionResult.Result as ILanGateway;

                            // For a status-derived gateway, the received object replaces the
                            // stored record: the old id is deleted, the result is added and then
                            // selected, so the save below writes the new record. For other
                            // gateways, the received values are copied into the existing selected
                            // gateway.
                            if (SelectedLanGateway.IsFromStatus)
                            {
                                result.ApplyStatus(SelectedLanGateway);
                                // Each received timer keeps the id of the scanned timer with its
                                // system number, so groups naming it still find it.
                                foreach (var timer in result.LanGatewaySettings.ConnectedTimers)
                                {
                                    // Example: a received timer with SystemCount 2 takes the
                                    // TimerID of the scanned timer with SystemCount 2. With no
                                    // match it keeps its own id.
                                    timer.TimerID = SelectedLanGateway.LanGatewaySettings.ConnectedTimers.FirstOrDefault(x => x.SystemCount == timer.SystemCount)?.TimerID ?? timer.TimerID;
                                }
                                Model.DataService.DeleteLanGateway(SelectedLanGateway.LanGatewayId);
                                Model.DataService.AddLanGateway(result);
                                Model.DataService.SetSelectedLanGateway(result.LanGatewayId);
                            }
                            else
                            {
                                SelectedLanGateway.OverrideSettings(result);
                            }
                            
                            Model.DataService.SaveSelectedLanGateway();
                            await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.readsuccess)));
                            success = true;
                        }
                    }
                    else
                    {
                        await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.noIpAdr)));
                    }
                }
                else if (SelectedLanGateway.AwsOnlineState)
                {
                    Model.IsTransmitting = true;
                    ConnectionResult connectionResult = await Model.ConnectionManagerMobile.ConnectionManager.AwsConnection.ReceiveSettings(SelectedLanGateway.LanGatewayId);

                    if (connectionResult.Successful)
                    {
                        SelectedLanGateway.OverrideSettings(connectionResult.Result as ILanGateway);
                        Model.DataService.SaveSelectedLanGateway();
                        await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.readsuccess)));
                        success = true;
                    }
                    else
                    {
                        await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.failedToReadData)));
                    }
                }
            }
            finally { Model.IsTransmitting = false; }
       
            return success;
        }


        /// <summary>
        /// Returns true only after a successful send. The Aws route is refused while any connected
        /// timer is locked, and an unsuccessful result with a null Result ends with false and no
        /// alert.
        /// </summary>
        public async Task<bool> SendSettings(string pin)
        {
            var success = false;
            Model.IsTransmitting = true;
            ConnectionResult connectionResult = null;
            if (SelectedLanGateway.LanOnlineState)
            {
                // The LAN call takes the gateway and the pin, while the Aws call takes only the
                // gateway.
                connectionResult = await Model.ConnectionManagerMobile.ConnectionManager.LanConnection.SendSettings(SelectedLanGateway, pin);
            }
            else if (!TimerIsLocked(SelectedLanGateway))
            {
                connectionResult = await Model.ConnectionManagerMobile.ConnectionManager.AwsConnection.SendSettings(SelectedLanGateway);
            }
            else
            {
                await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.oneOrMoreTimerLocked)));
                // This early return clears IsTransmitting itself, because it skips the reset at
                // the end of the method.
                Model.IsTransmitting = false;
                return success;
            }

            if (!connectionResult.Successful)
            {
                if (connectionResult.Result != null)
                {
                    if (connectionResult.Result is System.Net.HttpStatusCode statusCode && statusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        if (!string.IsNullOrEmpty(pin))
                        {
                            await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.pinFailed)));
                            Model.Pin = string.Empty;
                            SelectedLanGateway.Pin = null;
                        }
                        OpenLanPinSendSettingsView();
                    }
                    else { await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.sendingError))); }
                }
            }
            else
            {
                // The data service is told the gateway was updated only after a successful send.
                Model.DataService.LanGatewayUpdated(SelectedLanGateway);

                await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(nameof(DbWords.transmitsuccess)));
                success = true;
            }

            Model.IsTransmitting = false;
            return success;
        }

        /// <summary>
        /// Returns true as soon as one connected timer is pin protected without a stored pin. An
        /// empty timer list gives false.
        /// </summary>
        bool TimerIsLocked(ILanGateway selectedLanGateway)
        {
            foreach (ITimer timer in selectedLanGateway.LanGatewaySettings.ConnectedTimers)
            {
                if (timer.IsPinProtected && !timer.IsPinStored)
                {
                    return true;
                }
            }
            return false;
        }

        void OpenLanPinSendSettingsView()
        {
            // Opens the pin entry page in Enter mode for the gateway's system count, with
            // SendSettings as its action and the keep-pin option shown.
            var formParameters = new FormParameters
            {
                {
                    PageParameter.Modus,
                    PinModus.Enter
                },
                {
                    PageParameter.SystemCount,
                    Core.Interfaces.Utils.Definitions.Const.LANGATEWAY_SYSTEMCOUNT
                },
                {
                    PageParameter.Action,
                    new Func<string, Task<bool>>(SendSettings)
                },
                {
                    PageParameter.ShowKeepPin,
                    true
                }
            };

            EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, formParameters);
        }

        void OpenLanPinReceiveSettingsView()
        {
            // Opens the same pin page as the send variant, but with ReceiveSettings as its action.
            var formParameters = new FormParameters
            {
                {
                    PageParameter.Modus,
                    PinModus.Enter
                },
                {
                    PageParameter.SystemCount,
                    Core.Interfaces.Utils.Definitions.Const.LANGATEWAY_SYSTEMCOUNT
                },
                {
                    PageParameter.Action,
                    new Func<string, Task<bool>>(ReceiveSettings)
                },
                {
                    PageParameter.ShowKeepPin,
                    true
                }
            };

            EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, formParameters);
        }
    }
}
