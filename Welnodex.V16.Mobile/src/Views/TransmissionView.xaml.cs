/*
 * Page for exchanging a timer's program with its gateway, either over the local network or through
 * the cloud connection, and for sending one template to every timer in a group. Receive and
 * transmit clicks first resolve a PIN, using the gateway's stored Pin and falling back to
 * TemporaryPin. When neither is set, CheckPinState opens a PIN page and waits on the shared _tcs,
 * which that page's callback completes. TransmitProgram sends the program, then the settings, and
 * reports the outcome through alerts and view-model flags. The page also subscribes to the view
 * model's message list, resizing a notification panel to fit it, and to the connection manager's
 * PIN requests, subscribing on appearing and unsubscribing on disappearing.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welnodex.V16.Core.Base.LAN.API;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.Views.Controls;
using Welnodex.V16.Mobile.Views.Helper;
using Welnodex.V16.Mobile.ViewModels;

namespace Welnodex.V16.Mobile.Views
{
	public partial class TransmissionView : BaseContentPage
	{
        #region Properties

        private TransmissionViewModel Model { get; }
        
        public ILanGateway LanGateway => Model.LanGateway;
        public ITimer SelectedTimer => Model.SelectedTimer;

        /// <summary>
        /// Completion source awaited by CheckPinState and completed by the PIN page callback. Each
        /// prompt replaces it, so only one PIN prompt can be pending at a time.
        /// </summary>
        TaskCompletionSource<bool> _tcs;
        #endregion

        public TransmissionView(TransmissionViewModel viewModel)
        {
            BindingContext = viewModel;
            Model = viewModel;  
            InitializeComponent ();

            PageName = Localisation.Translate("Connection");
            frNotification.BackgroundColor = new Color(255, 255, 255, 0.7);
        }

        #region Events

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            Model.InitBluetoothConnection();

            // Removing the handler before adding it keeps repeated OnAppearing calls from
            // attaching the handler twice; the PIN handler below follows the same pattern.
            Model.InfoMessages.CollectionChanged -= OnCollectionChanged;
            Model.InfoMessages.CollectionChanged += OnCollectionChanged;

            Model.ConnectionManager.PinRequired -= OnPinRequired;
            Model.ConnectionManager.PinRequired += OnPinRequired;

            Model.UpdateTimerBindings();

            // When the view model is set to apply a template to a group, opening the page starts
            // that group transmission straight away.
            if (Model.ApplyTemplateToGroup)
            {
                Model.TransmissonComplete = false;
                 
                TransmitProgramToGroup(Model.SelectedGroup);
            }
                
            // A device counts as connected either through the connection manager or when the view
            // model marks it as a LAN timer.
            Model.IsDeviceConnected = Model.ConnectionManager.IsDeviceConnected || Model.LanTimer;
        }
       

        protected override void OnDisappearing()
        {
            Model.RemoveEvents();
            
            Model.InfoMessages.CollectionChanged -= OnCollectionChanged;
            Model.ConnectionManager.PinRequired -= OnPinRequired;

            OnDisappearing(false);
        }

        private async void OnReceiveClicked(object sender, EventArgs e)
        {
            Model.TransmissonComplete = false;

            var pin = string.IsNullOrEmpty(LanGateway.Pin) ? LanGateway.TemporaryPin : LanGateway.Pin;

            if (string.IsNullOrEmpty(pin))
            {
                // CheckPinState may store a TemporaryPin through the PIN prompt, so the PIN is
                // read again afterwards. If no prompt was needed, such as for a gateway that is
                // not PIN-protected or is reachable only through the cloud, it can still be empty.
                if (await CheckPinState(Model.DataService.SelectedTimer.TimerID))
                {
                    pin = string.IsNullOrEmpty(LanGateway.Pin) ? LanGateway.TemporaryPin : LanGateway.Pin;
                    Model.HandleReceive(pin);                    
                }
                else
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("notAllLanAccessable"));
                }
            }
            else
            {
                Model.HandleReceive(pin);
            }
        }

        private void OnTransmitClicked(object sender, EventArgs e)
        {
            Model.TransmissonComplete = false;

            // Two-step flow for grouped timers. The first click on a timer that belongs to a group
            // only reveals the group choice and returns. The next click sends to the whole group
            // when TransmitToGroup is set, or to this timer alone and hides the choice again. A
            // timer outside any group is sent straight away.
            if (!Model.ShowTransmitToGroups)
            {
                if (Model.DataService.IsTimerInGroup(Model.SelectedTimer.TimerID))
                {
                    Model.ShowTransmitToGroups = true;
                    return;
                }

                HandleTransmitProgram(Model.DataService.SelectedTimer.TimerID);
                return;
            }
            else if (Model.TransmitToGroup)
            {
                var group = Model.DataService.GetGroupByTimerId(Model.DataService.SelectedTimer.TimerID);

                TransmitProgramToGroup(group);
                return;
            }

            HandleTransmitProgram(Model.DataService.SelectedTimer.TimerID);            
            Model.ShowTransmitToGroups = false;
        }

        private async void HandleTransmitProgram(Guid timerId)
        {
            // Same PIN resolution as receiving: a stored Pin wins, otherwise the TemporaryPin from
            // an earlier prompt is used.
            var pin = string.IsNullOrEmpty(LanGateway.Pin) ? LanGateway.TemporaryPin : LanGateway.Pin;

            if (string.IsNullOrEmpty(pin))
            {
                if (await CheckPinState(timerId))
                {
                    pin = string.IsNullOrEmpty(LanGateway.Pin) ? LanGateway.TemporaryPin : LanGateway.Pin;
                    await TransmitProgram(pin);                    
                }
                else
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("notAllLanAccessable"));    
                }
            }
            else
            {
                await TransmitProgram(pin);
            }
        }

        private async void TransmitProgramToGroup(IGroup group)
        {
            // Every gateway in the group is checked, whatever PIN the selected gateway holds, and
            // any missing PIN is prompted for before anything is sent.
            if (await CheckPinState(group))
            {
                Model.TransmitProgramToGroup(group);
            }
            else
            {
                await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("notAllLanAccessable"));
            }
        }

        /// <summary>
        /// Transmit current program to the device.
        /// </summary>
        public async Task<bool> TransmitProgram(string pin)
        {
            var success = false;
            Model.TransmissonComplete = false;

            Model.IsTransfering = true;

            // The result stays null when the gateway is neither LAN-online nor cloud-online, and
            // that leads to the generic sending-error alert below.
            ConnectionResult result = null;

            if (LanGateway.LanOnlineState)
            {
                // With no network address, a failed result is built locally and no request is
                // made.
                if (string.IsNullOrEmpty(LanGateway.NetConfig.GetAddress()))
                {
                    result = new ConnectionResult();
                    result.Successful = false;
                    result.Message = "noIpAdr";
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("noIpAdr"));
                }
                else
                {
                    // Settings are sent only after the program succeeds, and the result is
                    // overwritten, so success here means both sends succeeded.
                    result = await Model.ConnectionManager.ConnectionManager.LanConnection.SendProgram(LanGateway, pin, SelectedTimer.SystemCount.ToString(), SelectedTimer.TimerProgram);
                    if (result.Successful)
                    {
                        result = await Model.ConnectionManager.ConnectionManager.LanConnection.SendSettings(LanGateway, pin);
                    }
                }
            }
            else if (LanGateway.AwsOnlineState)
            {
                // For a locked timer nothing is sent and the result stays null, so the generic
                // sending-error alert also appears after the lock alert.
                if (!Model.TimerIsLocked(SelectedTimer))
                {
                    result = await Model.ConnectionManager.ConnectionManager.AwsConnection.SendProgram(LanGateway.LanGatewayId.ToString(), SelectedTimer.SystemCount, SelectedTimer.TimerProgram);
                    if (result.Successful)
                    {
                        result = await Model.ConnectionManager.ConnectionManager.AwsConnection.SendSettings(LanGateway);
                    }
                }
                else
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("timerLocked"));
                }
            }

            if (result != null && result.Successful)
            {
                // The transmit time is stored as ticks, and LastSync is rebuilt from those same
                // ticks so the two always agree.
                SelectedTimer.LastTransmitted = DateTime.Now.Ticks;
                Model.LastSync = new DateTime(SelectedTimer.LastTransmitted);

                Model.DataService.LanGatewayUpdated(LanGateway);
                Model.TransmissonComplete = true;
                success = true;

                await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("transmitsuccess"));
            }
            else if (result?.Result != null)
            {                
                // Among failures that carry a Result code, only HTTP 403 Forbidden with a
                // non-empty PIN produces an alert (pinFailed). Any other code ends without an
                // alert.
                if ((HttpStatusCode)result.Result == HttpStatusCode.Forbidden)
                {
                    if(!string.IsNullOrEmpty(pin))
                    {
                        await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("pinFailed"));
                    }
                }
            }
            else
            {
                await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("sendingError"));
            }
            
            // Reached on every path that does not throw, so the transferring flag is always
            // cleared after an awaited send.
            Model.IsTransfering = false;
            return success;
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Returns false when the timer has no gateway or the gateway is offline on both channels.
        /// It prompts only when the gateway is LAN-online, PIN-protected and has no stored Pin. A
        /// TemporaryPin is not checked here, unlike in the group overload.
        /// </summary>
        private async Task<bool> CheckPinState(Guid timerId)
        {
            var lanGateway = Model.DataService.GetLanGatewayByTimerId(timerId);

            if (lanGateway == null)
            {
                return false;
            }

            if (!lanGateway.LanOnlineState && !lanGateway.AwsOnlineState)
            {
                return false;
            }

            if (lanGateway.LanOnlineState && lanGateway.IsPinProtected && string.IsNullOrEmpty(lanGateway.Pin))
            {
                _tcs = new TaskCompletionSource<bool>();

                Func<string, Task<bool>> action = async (pin) =>
                {                    
                    // The PIN page reports failure with the literal "fail". Any other string is
                    // kept as the gateway's TemporaryPin and completes the wait with true.
                    if (!pin.Equals("fail"))
                    {
                        lanGateway.TemporaryPin = pin;
                        _tcs.TrySetResult(true);
                        
                        return true;
                    }
                    else
                    {
                        _tcs.TrySetResult(false);
                    }
                    
                    return false;
                };

                OpenLanPinView(lanGateway.LanGatewayId, action);

                // Waits on the one task, which the PIN page callback completes, so execution
                // resumes only after the user answers.
                await Task.WhenAll(_tcs.Task);
                // The PIN page is closed before the result is checked. On success a fresh
                // transmission page is opened for the selected timer.
                EventCloseCurrentPage(null);

                if (!_tcs.Task.Result) return false;

                OpenTransmissionView();
            }

            return true;
        }

        /// <summary>
        /// First pass: any timer in the group whose gateway is missing or offline on both channels
        /// makes the whole check fail before any prompt appears. Gateways that are LAN-online,
        /// PIN-protected and hold neither Pin nor TemporaryPin are collected for prompting.
        /// </summary>
        private async Task<bool> CheckPinState(IGroup group)
        {
            var gateways = new System.Collections.Generic.List<ILanGateway>();

            foreach (var timerId in group.TimerList)
            {
                var lanGateway = Model.DataService.GetLanGatewayByTimerId(timerId);

                if (lanGateway == null)
                {
                    return false;
                }

                if (!lanGateway.LanOnlineState && !lanGateway.AwsOnlineState)
                {
                    return false;
                }

                if (lanGateway.LanOnlineState && lanGateway.IsPinProtected && string.IsNullOrEmpty(lanGateway.Pin) && string.IsNullOrEmpty(lanGateway.TemporaryPin))
                {
                    gateways.Add(lanGateway);
                }
            }

            if (gateways.Count > 0)
            {
                // Prompts run one after another, each with its own _tcs. A failed or cancelled
                // prompt returns false at once, and the remaining gateways are not asked. For
                // example, in a group of three timers where two gateways need a PIN, cancelling
                // the first prompt skips the second.
                foreach (var lanGateway in gateways)
                {
                    _tcs = new TaskCompletionSource<bool>();

                    Func<string, Task<bool>> action = async (pin) =>
                    {
                        if (!pin.Equals("fail"))
                        {
                            lanGateway.TemporaryPin = pin;
                            _tcs.TrySetResult(true);

                            return true;
                        }

                        _tcs.TrySetResult(false);
                        return false;
                    };

                    OpenLanPinView(lanGateway.LanGatewayId, action);

                    await Task.WhenAll(_tcs.Task);
                    EventCloseCurrentPage(null);

                    if (!_tcs.Task.Result) return false;
                }
                
                OpenTransmissionView();
            }

            return true;
        }

        private void OpenTransmissionView()
        {
            EventOpenNewPage(PageType.Timer, PageFunction.Transmission, Model.SelectedTimer.TimerID, false);
        }

        private void OpenLanPinView(Guid lanGatewayId, Func<string, Task<bool>> action)
        {
            // The Action entry carries the callback that fills TemporaryPin and completes _tcs, so
            // CheckPinState depends on the PIN page invoking it.
            var param = new FormParameters
            {
                {PageParameter.Modus, PinModus.Enter},
                {PageParameter.SystemCount, Core.Interfaces.Utils.Definitions.Const.LANGATEWAY_SYSTEMCOUNT},
                {PageParameter.LanGatewayId, lanGatewayId},
                {PageParameter.Action, action},
                {PageParameter.ShowKeepPin, false}
            };

            EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, param, false);
        }
        #endregion

        #region Notification

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The lock keeps overlapping change notifications from resizing the panel at the same
            // time.
            lock (this)
            {
                if (Model.InfoMessages.Count > 0)
                {
                    frNotification.IsVisible = true;

                    // The list height gets a platform-specific offset: 1 extra unit outside
                    // Android, or one unit less per message on Android.
                    var offset = Device.RuntimePlatform != Device.Android ? 1 : -Model.InfoMessages.Count;

                    var textWidth = slNotification.Width;
                    var height = 0;

                    // A width of -1 means the layout has not run yet, so the height is left alone
                    // until a usable width exists.
                    if (textWidth != -1)
                    {
                        textWidth = textWidth * 0.8;

                        foreach (var msg in Model.InfoMessages)
                        {
                            // Line count is the message width at font size 18 divided by 80% of
                            // the panel width, truncated, plus one, with each line taking 23
                            // units. Example: a 300-wide message in a 250-wide panel uses 200 of
                            // it, 300 / 200 = 1.5 → 1 + 1 = 2 lines → 46 units.
                            var lines = (int)(DependencyService.Get<ITextWidth>().GetTextWidth(msg.Message, 18) / textWidth) + 1;
                            height += (lines * 23);
                        }

                        lstConnectionStatus.HeightRequest = height + offset;
                    }
                }
                else
                {
                    frNotification.IsVisible = false;
                }
            }
        }
        #endregion

        #region Pinview
        private void OnPinRequired(object sender, DeviceConnectionEventArgs e)
        {
            OpenPinView(this, e);
        }

        private void OpenPinView(BaseContentPage page, DeviceConnectionEventArgs e)
        {           
            // The page is opened on the main thread, so the PinRequired event may be raised from
            // any thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                page.EventOpenNewPage(PageType.Timer, PageFunction.Pin, PinModus.Enter, false);
            });
        }
        #endregion
    }

    /// <summary>
    /// Binding converter for the out-of-sync flag: false shows the no-local-changes text and true
    /// shows the local-changes text. It works one way only, and the value must be a bool.
    /// </summary>
    public class IsOutOfSyncToLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            if ((bool) value == false)
            {
                return Localisation.Translate("NoLocalChangesDetected");
            }
            else
            {
                return Localisation.Translate("ThereAreLocalChanges");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
