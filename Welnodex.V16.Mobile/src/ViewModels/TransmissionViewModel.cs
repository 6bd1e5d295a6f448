/*
 * Drives the transmission page for the selected timer: connecting and disconnecting, pushing and
 * pulling its program and settings, and sending one program to every timer in a group. It works
 * through the singleton ConnectionManagerMobile, whose progress, connection and status events feed
 * bindable properties such as the progress bar, status text and connection flags.
 * InitBluetoothConnection must be called to attach these handlers, and RemoveEvents detaches them.
 * HandleReceive reads data either over the local LAN gateway or through the AWS connection, then
 * saves it through the data service and updates LastSync. LastSync and LastUpdate are built from
 * stored ticks and compared to give IsOutOfSync.
 */
using Welnodex.V16.Core;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Unity;
using Xamarin.Forms;
using Level = Welnodex.V16.Core.Interfaces.Common.Level;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class TransmissionViewModel : BaseViewModel
    {
        #region property variables

        /// <summary>
        /// Notification entries bound to the page; SetNotificationMessage adds each
        /// TimedInfoMessage with a reference to this collection and a timeout.
        /// </summary>
        private ObservableCollection<TimedInfoMessage> _infoMessages;
        private bool _showTransmitToGroups;

        /// <summary>
        /// Group transmission flags; Transmitting stays true from InitTransmission until
        /// StopTransmission, which also sets the complete flag.
        /// </summary>
        private bool _transmitToGroup;
        private bool _transmitting;
        /// <summary>
        /// True while HandleReceive runs, set at its start and cleared at its end.
        /// </summary>
        private bool _isTransfering;
        private bool _transmissionComplete;
        /// <summary>
        /// Group transmission progress: TimerCount holds the group's timer total and the bar value
        /// follows the counts reported by TransmissionStatus events.
        /// </summary>
        private int _transmissionBarValue;
        private string _progressMessage;
        private int _timerCount;

        /// <summary>
        /// Set in the constructor to whether the page id resolved to a group.
        /// </summary>
        private bool _applyTemplateToGroup;

        /// <summary>
        /// Timestamps built from the timer's stored ticks; the LastSync and LastUpdate setters fill
        /// the matching display strings.
        /// </summary>
        private DateTime _lastSync;
        private string _lastSyncDisplay;
        private DateTime _lastUpdate;
        private string _lastUpdateDisplay;
        private string _syncProgress;

        /// <summary>
        /// Reflects either a live device connection or a reachable LAN timer, recomputed in
        /// UpdateTimerBindings and HandleConnectDisconnect.
        /// </summary>
        private bool _isDeviceConnected;

        private string _statusMessage;
        /// <summary>
        /// Progress of a single push or pull, fed by the manager's send and receive progress
        /// events.
        /// </summary>
        private int _progressBarValue;
        private int _progressBarMaxValue;

        #endregion

        #region Commands

        /// <summary>
        /// Backing fields for the commands, each created once on first access of its property.
        /// </summary>
        private ICommand _sendConnectDisconnectCommand;
        private ICommand _pullFromTimerCommand;
        private ICommand _pushToTimerCommand;
        private ICommand _stopProgressCommand;
        private ICommand _receiveCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Requires DataService.SelectedTimer to be set, because its tick values are read here. The
        /// value stored under PageParameter.TimerId must be a boxed Guid for the cast to succeed,
        /// and it is looked up as a group id.
        /// </summary>
        public TransmissionViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) : base(container, dataService, parameters)
        {
            InfoMessages = new ObservableCollection<TimedInfoMessage>();
            // Ticks of 0 give DateTime.MinValue, which the LastSync setter shows as the
            // NeverSynced text.
            LastSync = new DateTime(SelectedTimer.LastTransmitted);
            LastUpdate = new DateTime(SelectedTimer.LastModified);
            TransmitToGroup = true;
            Transmitting = false;
            IsTransfering = false;
            ShowTransmitToGroups = false;

            FailedTransmissionList = new ObservableCollection<string>();

            var groupId = (Guid)parameters.Parameters[PageParameter.TimerId];
            SelectedGroup = DataService.GetGroupById(groupId);
            // No matching group leaves SelectedGroup null and template application off.
            ApplyTemplateToGroup = SelectedGroup != null;
        }

        /// <summary>
        /// Points the shared manager at the current timer and this view model, then removes the
        /// handlers before adding them again, so repeated calls don't subscribe a handler twice.
        /// </summary>
        public void InitBluetoothConnection()
        {
            ConnectionManager.Timer = DataService.SelectedTimer;
            ConnectionManager.ViewModel = this;
            RemoveEvents();
            AddConnectionEvents();
        }

        private void AddConnectionEvents()
        {
            ConnectionManager.StartProgress += OnStartProgress;
            ConnectionManager.ReceiveProgress += OnReceiveProgress;
            ConnectionManager.SendProgress += OnSendProgress;
            ConnectionManager.StopProgress += OnStopProgress;

            ConnectionManager.TimerConnected += OnTimerConnected;
            ConnectionManager.TimerDisconnected += OnTimerDisconnected;
            ConnectionManager.TimerConnectionFailed += OnTimerConnectionFailed;
            ConnectionManager.TimerProgramReceived += OnTimerProgramReceived;
            ConnectionManager.ConnectionStatus += OnConnectionStatus;
        }

        /// <summary>
        /// Detaches every handler that AddConnectionEvents attaches. Removing a handler that was
        /// never added has no effect, so this can run before any subscription.
        /// </summary>
        public override void RemoveEvents()
        {
            ConnectionManager.StartProgress -= OnStartProgress;
            ConnectionManager.ReceiveProgress -= OnReceiveProgress;
            ConnectionManager.SendProgress -= OnSendProgress;
            ConnectionManager.StopProgress -= OnStopProgress;

            ConnectionManager.TimerConnected -= OnTimerConnected;
            ConnectionManager.TimerDisconnected -= OnTimerDisconnected;
            ConnectionManager.TimerConnectionFailed -= OnTimerConnectionFailed;
            ConnectionManager.TimerProgramReceived -= OnTimerProgramReceived;

            ConnectionManager.ConnectionStatus -= OnConnectionStatus;
        }

        /// <summary>
        /// Connect, disconnect and failure events all just re-evaluate the connection bindings.
        /// </summary>
        private void OnTimerConnected(object sender, DeviceConnectionEventArgs e)
        {
            UpdateTimerBindings();
        }

        private void OnTimerDisconnected(object sender, DeviceConnectionEventArgs e)
        {
            UpdateTimerBindings();
        }

        private void OnTimerConnectionFailed(object sender, DeviceConnectionEventArgs e)
        {
            UpdateTimerBindings();
        }

        /// <summary>
        /// A null program means the read failed and only an alert is shown; otherwise LastSync is
        /// refreshed from the timer's LastTransmitted ticks, which this handler does not set
        /// itself.
        /// </summary>
        private async void OnTimerProgramReceived(object sender, TimerProgramReceivedEventArgs e)
        {
            if (e.TimerProgram == null)
            {
                await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("programReceiveError"));
            }
            else
            {
                LastSync = new DateTime(SelectedTimer.LastTransmitted);
            }
        }

        /// <summary>
        /// Runs once per subscription because it unsubscribes itself first. It stamps the timer
        /// with the current ticks, stores the received program, saves the timer and marks the
        /// transfer complete.
        /// </summary>
        private void OnAwsProgramReceived(object sender, TimerProgramReceivedEventArgs e)
        {
            ConnectionManager.ConnectionManager.AwsConnection.ProgramReceived -= OnAwsProgramReceived;

            SelectedTimer.LastTransmitted = DateTime.Now.Ticks;
            LastSync = new DateTime(SelectedTimer.LastTransmitted);
            SelectedTimer.TimerProgram = e.TimerProgram;
            DataService.SaveSelectedTimer();

            TransmissonComplete = true;
        }

        /// <summary>
        /// Only Error-level statuses are shown. Message codes are translated in place in
        /// e.Messages, prefixed with the device name when one is given and joined with spaces. A
        /// sendingError code turns the text into an alert instead of a timed notification.
        /// </summary>
        private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
            if (e.Level == Level.Error)
            {
                var showMessage = false;
                var localizedMessage = new StringBuilder();
                if (!string.IsNullOrEmpty(e.DeviceName))
                {
                    localizedMessage.Append(e.DeviceName).Append(" - ");
                }

                for (var i = 0; i < e.Messages.Length; i++)
                {
                    // Tests Messages[0] on every pass. The flag is set on the first pass, before
                    // Messages[0] is overwritten with its translation, and it is never reset
                    // afterwards.
                    if (e.Messages[0] != null && e.Messages[0].Equals("sendingError"))
                    {
                        showMessage = true;
                    }
                    var localized = Localisation.Translate(e.Messages[i]);
                    if (!string.IsNullOrEmpty(localized) && !localized.StartsWith("[")) // If [textCode] is returned no translation was found
                    {
                        e.Messages[i] = localized;
                    }
                }
                localizedMessage.Append(string.Join(" ", e.Messages));

                if (showMessage)
                {
                    // The alert task is not awaited because this handler is synchronous.
                    DependencyService.Get<Interfaces.IMessage>().LongAlert(localizedMessage.ToString());
                    return;
                }

                // Shown as a notification that times out after 4000 ms.
                SetNotificationMessage(e.Level, localizedMessage.ToString(), 4000);
            }
        }

        /// <summary>
        /// Both notifications are raised synchronously before the first await, so the 100 ms delay
        /// after them does not hold up the setter that called this.
        /// </summary>
        private async void OnProgressBarValuesChanged()
        {
            OnPropertyChanged(nameof(ProgressBarValue));
            OnPropertyChanged(nameof(ProgressBarMaxValue));
            await Task.Delay(100);
        }
        /// <summary>
        /// Raises TransmissionBarValue and TimerCount together, whichever of the two changed.
        /// </summary>
        private async void OnTransmissionBarValuesChanged()
        {
            OnPropertyChanged(nameof(TransmissionBarValue));
            OnPropertyChanged(nameof(TimerCount));
            await Task.Delay(100);
        }

        /// <summary>
        /// Does nothing while notifications are off in the settings. The add is queued to the main
        /// thread because the collection is bound to the UI. The setting is checked again there
        /// because it can change before the queued action runs, and a null collection is replaced
        /// first.
        /// </summary>
        public void SetNotificationMessage(Level level, string message, int timeout = 4000)
        {
            if (ApplicationSettings.Instance.ShowNotification)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InfoMessages = InfoMessages ?? new ObservableCollection<TimedInfoMessage>();
                    if (ApplicationSettings.Instance.ShowNotification)
                    {
                        InfoMessages.Add(new TimedInfoMessage(level, message, InfoMessages, timeout).StartTimer());
                    }
                });
            }
        }

        #endregion

        #region ICommands

        /// <summary>
        /// Each command is created lazily and cached in its field, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand ConnectDisconnectCommand
        {
            get
            {
                return _sendConnectDisconnectCommand ?? (_sendConnectDisconnectCommand = new Command(HandleConnectDisconnect));
            }
        }
        public ICommand PullFromTimerCommand
        {
            get
            {
                return _pullFromTimerCommand ?? (_pullFromTimerCommand = new Command(HandlePullFromTimer));
            }
        }
        public ICommand PushToTimerCommand
        {
            get
            {
                return _pushToTimerCommand ?? (_pushToTimerCommand = new Command(HandlePushToTimer));
            }
        }
        public ICommand StopProgressCommand
        {
            get
            {
                return _stopProgressCommand ?? (_stopProgressCommand = new Command(HandleStopProgress));
            }
        }

        #endregion

        #region Properties

        public ObservableCollection<TimedInfoMessage> InfoMessages
        {
            get => _infoMessages;
            set
            {
                _infoMessages = value;
                OnPropertyChanged(nameof(InfoMessages));
            }
        }

        /// <summary>
        /// Reads and writes the timer's own settings object, so a change goes straight into
        /// SelectedTimer without being saved here.
        /// </summary>
        public bool SyncDateTime
        {
            get => SelectedTimer.TimerSettings.TimeSync;
            set
            {
                SelectedTimer.TimerSettings.TimeSync = value;
                OnPropertyChanged(nameof(SyncDateTime));
            }
        }

        /// <summary>
        /// Both are read from the data service on every access, so they follow whichever timer and
        /// gateway are currently selected there.
        /// </summary>
        public ITimer SelectedTimer => DataService.SelectedTimer;
        public ILanGateway LanGateway => DataService.SelectedLanGateway;
        /// <summary>
        /// Assigned once in the constructor; null when the page id matches no group.
        /// </summary>
        public IGroup SelectedGroup { get; }

        /// <summary>
        /// Process-wide singleton, shared with every other user of the manager.
        /// </summary>
        public ConnectionManagerMobile ConnectionManager => ConnectionManagerMobile.Instance;

        /// <summary>
        /// True when the last transmission is older than the last change. For example,
        /// LastTransmitted ticks of 0 (MinValue) against any later modified time give true.
        /// </summary>
        public bool IsOutOfSync => LastSync < LastUpdate;
        public DateTime LastSync
        {
            get => _lastSync;
            set
            {
                _lastSync = value;
                // MinValue shows the NeverSynced text; any other value uses the current culture's
                // general short date and time pattern "g".
                LastSyncDisplay = value == DateTime.MinValue ? Localisation.Translate("NeverSynced") : value.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
                OnPropertyChanged(nameof(IsOutOfSync));
            }
        }
        public string LastSyncDisplay
        {
            get => _lastSyncDisplay;
            set
            {
                _lastSyncDisplay = value;
                OnPropertyChanged(nameof(LastSyncDisplay));
            }
        }
        /// <summary>
        /// Private and set only in the constructor from the timer's LastModified ticks.
        /// </summary>
        private DateTime LastUpdate
        {
            get => _lastUpdate;
            set
            {
                _lastUpdate = value;
                LastUpdateDisplay = value == DateTime.MinValue ? Localisation.Translate("unknown") : value.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
                OnPropertyChanged(nameof(IsOutOfSync));
            }
        }

        public string LastUpdateDisplay
        {
            get => _lastUpdateDisplay;
            set
            {
                _lastUpdateDisplay = value;
                OnPropertyChanged(nameof(LastUpdateDisplay));
            }
        }
        /// <summary>
        /// Read live from the manager; views only see a change when UpdateTimerBindings or
        /// UpdateConnectingBindings raises it.
        /// </summary>
        public bool IsConnecting => ConnectionManager.IsTimerConnecting;

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                if (_isDeviceConnected != value)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                }
            }
        }
        /// <summary>
        /// A LAN timer counts as reachable when its gateway is online either locally or through
        /// AWS; this value is ORed into IsDeviceConnected.
        /// </summary>
        public bool LanTimer => SelectedTimer.IsLanTimer && (DataService.SelectedLanGateway.LanOnlineState || DataService.SelectedLanGateway.AwsOnlineState);

        public bool ShowTransmitToGroups
        {
            get => _showTransmitToGroups;
            set
            {
                if (_showTransmitToGroups != value)
                {
                    _showTransmitToGroups = value;
                    OnPropertyChanged(nameof(ShowTransmitToGroups));
                }
            }
        }

        public bool TransmitToGroup
        {
            get => _transmitToGroup;
            set
            {
                _transmitToGroup = value;
                OnPropertyChanged(nameof(TransmitToGroup));
            }
        }
        public bool Transmitting
        {
            get => _transmitting;
            set
            {
                _transmitting = value;
                OnPropertyChanged(nameof(Transmitting));
            }
        }


        public bool IsTransfering
        {
            get => _isTransfering;
            set
            {
                _isTransfering = value;
                OnPropertyChanged(nameof(IsTransfering));
            }
        }

        public bool TransmissonComplete
        {
            get => _transmissionComplete;
            set
            {
                _transmissionComplete = value;
                OnPropertyChanged(nameof(TransmissonComplete));
            }
        }

        public bool ApplyTemplateToGroup
        {
            get => _applyTemplateToGroup;
            set
            {
                _applyTemplateToGroup = value;
                OnPropertyChanged(nameof(ApplyTemplateToGroup));
            }
        }

        public ObservableCollection<string> FailedTransmissionList { get; set; }

        /// <summary>
        /// Unchanged values are skipped; a change notifies both the bar value and TimerCount.
        /// </summary>
        public int TransmissionBarValue
        {
            get => _transmissionBarValue;
            set
            {
                if (_transmissionBarValue != value)
                {
                    _transmissionBarValue = value;
                    OnTransmissionBarValuesChanged();
                }
            }
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set
            {
                _progressMessage = value;
                OnPropertyChanged(nameof(ProgressMessage));
            }
        }

        /// <summary>
        /// Unlike the bar value, this notifies on every assignment, even of the same count.
        /// </summary>
        public int TimerCount
        {
            get => _timerCount;
            set
            {
                _timerCount = value;
                OnTransmissionBarValuesChanged();
            }
        }

        public string SyncProgress
        {
            get => _syncProgress;
            set
            {
                _syncProgress = value;
                OnPropertyChanged(nameof(SyncProgress));
            }
        }

        /// <summary>
        /// Read live from the manager; UpdateProgressBindings raises it when progress starts and
        /// stops.
        /// </summary>
        public bool InProgress => ConnectionManager.InProgress;
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    OnPropertyChanged(nameof(StatusMessage));
                }
            }
        }
        public int ProgressBarValue
        {
            get => _progressBarValue;
            set
            {
                _progressBarValue = value;
                OnProgressBarValuesChanged();
            }
        }
        public int ProgressBarMaxValue
        {
            get => _progressBarMaxValue;
            set
            {
                _progressBarMaxValue = value;
                OnProgressBarValuesChanged();
            }
        }


        /// <summary>
        /// Resets the bar at the start of a transfer; the maximum is left for the first send or
        /// receive progress event to set.
        /// </summary>
        private void OnStartProgress(object sender, string msg)
        {
            StatusMessage = msg;
            ProgressBarValue = 0;
            UpdateProgressBindings();
        }

        /// <summary>
        /// Maximum and value come from the command counts, so a bar with 40 of 100 commands written
        /// reads 40%.
        /// </summary>
        private void OnReceiveProgress(object sender, ProgressEventArgs e)
        {
            ProgressBarMaxValue = e.TotalWriteCommandCount;
            ProgressBarValue = e.WrittenCommandsCount;
        }

        private void OnSendProgress(object sender, ProgressEventArgs args)
        {
            ProgressBarMaxValue = args.TotalWriteCommandCount;
            ProgressBarValue = args.WrittenCommandsCount;
            // When every command has been written, for example 12 of 12, LastSync is refreshed
            // from the timer's ticks; >= also matches a count above the total.
            if (args.WrittenCommandsCount >= args.TotalWriteCommandCount)
            {
                LastSync = new DateTime(SelectedTimer.LastTransmitted);
            }
        }

        /// <summary>
        /// Zeroes both value and maximum, then shows the final message and refreshes InProgress.
        /// </summary>
        private void OnStopProgress(object sender, string msg)
        {
            ProgressBarValue = 0;
            ProgressBarMaxValue = 0;
            StatusMessage = msg;
            UpdateProgressBindings();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Raises IsConnecting and recomputes IsDeviceConnected, counting an online LAN timer as
        /// connected.
        /// </summary>
        public void UpdateTimerBindings()
        {
            OnPropertyChanged(nameof(IsConnecting));
            IsDeviceConnected = ConnectionManager.IsDeviceConnected || LanTimer;
        }

        private void UpdateProgressBindings()
        {
            OnPropertyChanged(nameof(InProgress));
        }

        /// <summary>
        /// Ignores taps while a connection attempt is running. Disconnects when connected,
        /// otherwise connects. A successful call sets the flag directly; a failure shows an alert
        /// and recomputes the state from the manager and LanTimer.
        /// </summary>
        private async void HandleConnectDisconnect()
        {
            if (IsConnecting) return;

            if (IsDeviceConnected)
            {
                if (await ConnectionManager.Disconnect())
                {
                    IsDeviceConnected = false;
                }
                else
                {
                    await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("connectionFailed"));
                    IsDeviceConnected = ConnectionManager.IsDeviceConnected || LanTimer;
                }
            }
            else
            {
                if (await ConnectionManager.Connect())
                {
                    UpdateConnectingBindings();
                    IsDeviceConnected = true;
                }
                else
                {
                    await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("connectionFailed"));
                    UpdateConnectingBindings();
                    IsDeviceConnected = ConnectionManager.IsDeviceConnected || LanTimer;
                }
            }
        }

        private void UpdateConnectingBindings()
        {
            OnPropertyChanged(nameof(IsConnecting));
        }

        /// <summary>
        /// The call is not awaited here, so the catch covers only exceptions raised while the call
        /// itself runs.
        /// </summary>
        private async void HandlePullFromTimer()
        {
            try
            {
                ConnectionManager.ReceiveTimerSettingsAndTimerProgram();
            }
            catch (Exception)
            {
                await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("failedLoadDevice"));
            }
        }

        /// <summary>
        /// Reads the program, then the settings, from the selected gateway. LAN takes priority over
        /// AWS, and the pin is only sent on the LAN path. When neither is online nothing is read,
        /// but IsTransfering still turns on and off again.
        /// </summary>
        public async void HandleReceive(string pin)
        {
            TransmissonComplete = false;
            IsTransfering = true;
            var result = new ConnectionResult(false);
            if (LanGateway.LanOnlineState)
            {
                if (!string.IsNullOrEmpty(LanGateway.NetConfig.GetAddress()))
                {
                    ITimerProgram program = null;
                    // SystemCount is sent as a string here, but as a number on the AWS path.
                    result = await ConnectionManager.ConnectionManager.LanConnection.ReceiveProgram(LanGateway.NetConfig.GetAddress(), LanGateway.NetConfig.Port, LanGateway.NetConfig.MacAddress, pin, SelectedTimer.SystemCount.ToString());
                    // Settings are requested only after the program has arrived; their result
                    // replaces result, so the check below tests the second call whenever the first
                    // succeeded.
                    if (result.Successful)
                    {
                        program = result.Result as ITimerProgram;
                        result = await ConnectionManager.ConnectionManager.LanConnection.ReceiveSettings(LanGateway.NetConfig.GetAddress(), LanGateway.NetConfig.Port, LanGateway.NetConfig.MacAddress, pin);
                    }

                    // Gateway settings are merged and saved first; then the timer is stamped with
                    // the current ticks, given the program read above, and saved.
                    if (result != null && result.Successful)
                    {
                        var sets = result.Result as ILanGateway;
                        LanGateway.OverrideSettings(sets);
                        DataService.SaveSelectedLanGateway();

                        SelectedTimer.LastTransmitted = DateTime.Now.Ticks;
                        LastSync = new DateTime(SelectedTimer.LastTransmitted);
                        SelectedTimer.TimerProgram = program;
                        DataService.SaveSelectedTimer();

                        TransmissonComplete = true;
                        await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("readsuccess"));
                    }
                    else if (result != null && result.Result != null)
                    {
                        // A failed result that carries a value is treated as an HTTP status. Only
                        // 403 together with a non-empty pin gives an alert; any other status shows
                        // nothing.
                        if ((HttpStatusCode)result.Result == HttpStatusCode.Forbidden && !string.IsNullOrEmpty(pin))
                        {
                            await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("pinFailed"));
                        }
                    }
                    else
                    {
                        await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("failedToReadData"));
                    }
                }
                else
                {
                    await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("noIpAdr"));
                }
            }
            else if (LanGateway.AwsOnlineState)
            {
                // A pin-protected timer with no stored pin is refused on this path, which sends no
                // pin.
                if (!TimerIsLocked(SelectedTimer))
                {
                    // Subscribed before the request is made. The handler removes itself when it
                    // runs, and the failure branch below also removes it. The program is stored by
                    // OnAwsProgramReceived, not here.
                    ConnectionManager.ConnectionManager.AwsConnection.ProgramReceived += OnAwsProgramReceived;
                    result = await ConnectionManager.ConnectionManager.AwsConnection.ReceiveProgram(LanGateway.LanGatewayId.ToString(), SelectedTimer.SystemCount);
                    if (result.Successful)
                    {
                        result = await ConnectionManager.ConnectionManager.AwsConnection.ReceiveSettings(LanGateway.LanGatewayId);
                    }
                    // Only the settings are applied here.
                    if (result.Successful)
                    {
                        LanGateway.OverrideSettings(result.Result as ILanGateway);
                        DataService.SaveSelectedLanGateway();
                        await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("readsuccess"));
                    }
                    else
                    {
                        ConnectionManager.ConnectionManager.AwsConnection.ProgramReceived -= OnAwsProgramReceived;
                        await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("failedToReadData"));
                    }
                }
                else
                {
                    await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("timerLocked"));
                }
            }
            IsTransfering = false;
        }

        /// <summary>
        /// Locked means pin-protected with no stored pin; a protected timer with a stored pin
        /// returns false.
        /// </summary>
        public bool TimerIsLocked(ITimer selectedTimer)
        {
            if (selectedTimer.IsPinProtected && !selectedTimer.IsPinStored)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up the group progress and status handler before the send starts, so status events
        /// from the send are counted.
        /// </summary>
        public void TransmitProgramToGroup(IGroup group)
        {
            InitTransmission(group);
            ConnectionManager.SendProgramToGroup(group, DataService.SelectedTimer.TimerProgram);
        }

        /// <summary>
        /// The bar starts at 0 against the group's timer total, which OnTransmissionStatus compares
        /// with each reported count.
        /// </summary>
        private void InitTransmission(IGroup group)
        {
            TransmissionBarValue = 0;
            TimerCount = group.TimerList.Count;

            AddLanEvents();
            Transmitting = true;

        }
        /// <summary>
        /// Clears every gateway's temporary pin, resets the bar, detaches the status handler and
        /// marks the transmission complete.
        /// </summary>
        private void StopTransmission()
        {
            foreach (var gateway in DataService.LanGateways)
            {
                gateway.TemporaryPin = null;
            }

            TransmissionBarValue = 0;
            RemoveLanEvents();

            Transmitting = false;
            TransmissonComplete = true;
            ShowTransmitToGroups = false;
        }

        private void AddLanEvents()
        {
            ConnectionManager.TransmissionStatus += OnTransmissionStatus;
        }
        private void RemoveLanEvents()
        {
            ConnectionManager.TransmissionStatus -= OnTransmissionStatus;
        }

        private void OnTransmissionStatus(object sender, TransmissionEventArgs e)
        {
            // The bar shows the reported count plus one. With TimerCount 3, a report with count 3
            // sets the bar to 4, and StopTransmission below then resets it to 0.
            TransmissionBarValue = e.TranmissionCount + 1;

            // The message is translated only when the event asks for it.
            var localized = e.Translate ? Localisation.Translate(e.Message) : e.Message;

            if (e.TimerName != null)
            {
                ProgressMessage = $"{e.GatewayName} - {e.TimerName}: {localized}";
            }
            else
            {
                // Without a timer name the raw message is shown, not the translated text.
                ProgressMessage = e.Message;
            }

            if (!e.Successful)
            {
                // Failures are collected with gateway and timer names for the page's failure list.
                FailedTransmissionList.Add(($"{e.GatewayName} - {e.TimerName}: {localized}"));
            }
            // Ends the transmission once the reported count equals the group's timer total.
            if (e.TranmissionCount == TimerCount)
            {
                StopTransmission();
            }
        }

        /// <summary>
        /// The call is not awaited, so the catch covers only exceptions raised while the call
        /// itself runs.
        /// </summary>
        private async void HandlePushToTimer()
        {
            try
            {
                ConnectionManager.SendTimerSettingsAndTimerProgram();
            }
            catch (Exception)
            {
                await DependencyService.Get<Interfaces.IMessage>().LongAlert(Localisation.Translate("sendingError"));
            }
        }

        /// <summary>
        /// Stops the transfer that the shared manager is currently running.
        /// </summary>
        private void HandleStopProgress()
        {
            ConnectionManager.StopTransmission();
        }
        #endregion
    }
}
