/*
 * View model for a page that backs up a timer and then writes new firmware to one out-of-date
 * timer or channel extension over Bluetooth. The constructor picks the first device that is not
 * yet done and decides whether a backup step comes first. The backup runs through the shared
 * connection manager and its progress events. The firmware transfer starts through the Bluetooth
 * timer connection, with a server download path or a chosen .zip file. Its progress, complete and
 * failed events drive the progress bar, and a polling watcher resets everything if progress
 * stalls. Many flags are plain auto-properties, so bindings refresh only when
 * UpdateUpdateProperties or an explicit OnPropertyChanged is raised.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Unity;
using Xamarin.Forms;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.Resources.Localization;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.ViewModels
{
    /// <summary>
    /// Two phases share one instance: the backup view while InBackupView is true, then the firmware
    /// update view.
    /// </summary>
    public class FirmwareUpdateViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved by the BLUETOOTH_TIMER key; every firmware transfer and its events go through
        /// this connection.
        /// </summary>
        private readonly ITimerConnectionNew _bluetoothConnection;
        /// <summary>
        /// Process-wide instance used for the backup and for disconnecting; BackupTimer points its
        /// ViewModel at this object.
        /// </summary>
        private readonly ConnectionManagerMobile _connectionManager;
        /// <summary>
        /// Set once in the constructor from the selected timer's OEM type; it routes UpdateViaWeb
        /// to the B10 firmware and picks the bootloader instruction text.
        /// </summary>
        private readonly bool _isTimerTypeB10;
        /// <summary>
        /// Used only when the watcher gives up on a stalled transfer, to reboot the Bluetooth
        /// adapter.
        /// </summary>
        private readonly RebootBLEAdapterMobile _rebootBLEAdapterMobile = new RebootBLEAdapterMobile();
        private ICommand _b10UpdateViaWebCommand;
        private ICommand _backupCommand;
        private readonly IFirmwareDevice _device;
        private ICommand _extensionUpdateViaWebCommand;
        private ICommand _ignoreFirmwareDevice;
        private bool _inBackupView;
        private ObservableCollection<TimedInfoMessage> _infoMessages;
        private ICommand _nextCommand;
        private int _progressBarMaxValue;
        private int _progressBarValue;
        /// <summary>
        /// Loop flag for StartWatcher; the complete, failed and restart paths clear it so the
        /// watcher stops at its next five-second check.
        /// </summary>
        private bool _runWatcher;
        private ICommand _sendCommand;
        private bool _showAbsoluteValue;
        private bool _showRelativeValue;
        private bool _showStatusBar;
        private string _statusMessage;
        private ICommand _stopProgressCommand;
        /// <summary>
        /// True when the selected timer reports NO_TYPE. UpdateViaWeb then lets the user choose
        /// between timer and extension firmware instead of choosing for them.
        /// </summary>
        private readonly bool _timerTypeUnknown;
        private ICommand _timerUpdateViaWebCommand;
        private bool _transferComplete;
        private ICommand _updateViaWebCommand;

        /// <summary>
        /// parameters must hold an IFirmwareDevices under PageParameter.Devices. First throws
        /// InvalidOperationException when every out-of-date device is already marked complete. The
        /// selected timer is treated as being in the bootloader when its name is exactly
        /// "TimerUpdate".
        /// </summary>
        public FirmwareUpdateViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) :
            base(container, dataService, parameters)
        {
            FileHandler = new FileSystemHandler();
            FileService = new FileSystemService();
            FirmwareDevices = parameters.Parameters[PageParameter.Devices] as IFirmwareDevices;
            // Only the first unfinished out-of-date device is handled; later devices need a new
            // instance of this view model.
            _device = FirmwareDevices.OutOfDateDevices.First(x => !x.FirmwareUpdateCompleted);
            _bluetoothConnection = Container.Resolve<ITimerConnectionNew>(Const.BLUETOOTH_TIMER);
            TimerInBootloader = dataService.SelectedTimer.Name.Equals("TimerUpdate");
            _connectionManager = ConnectionManagerMobile.Instance;
            _timerTypeUnknown = dataService.SelectedTimer.TimerProperties.OemTimerType
                .Equals(OemTimerType.NO_TYPE);
            _isTimerTypeB10 = dataService.SelectedTimer.TimerProperties.OemTimerType.Equals(OemTimerType.B10T2D1);
            CanSend = false;
            InUpdateViaWeb = false;
            CanDevicesIgnored = false;
            SelectedUpdateFile = "";
            // Starts the bar at 0 of 1, the same reset state StartUpdateProgress and
            // ShowErrorAndRestart use.
            ProgressBarMaxValue = 1;
            ProgressBarValue = 0;
            // Must stay after _device and FirmwareDevices are assigned, because
            // IsDeviceAChannelExtension reads both. The backup step is offered only for a timer
            // that is not in the bootloader and not treated as a channel extension.
            InBackupView = !TimerInBootloader && !IsDeviceAChannelExtension;
        }

        public IFirmwareDevices FirmwareDevices { get; }

        /// <summary>
        ///     Currently selected update file
        /// </summary>
        public string FirmwareUpdateFilePath { get; set; }

        public FileSystemHandler FileHandler { get; }

        public FileSystemService FileService { get; }

        /// <summary>
        /// Plain auto-property with no change notification; SetFirmwareUpdateFilePath sets it and
        /// then raises the change through UpdateUpdateProperties.
        /// </summary>
        public bool CanSend { get; set; }

        public bool CanDevicesIgnored { get; set; }

        public bool InUpdateViaWeb { get; set; }

        /// <summary>
        /// Example: before any action, CanSend and InUpdateViaWeb are both false, so this is true
        /// and the via-web and choose-file buttons show. Once a .zip is chosen, CanSend turns true
        /// and both button groups hide.
        /// </summary>
        public bool ShowViaWebAndChooseFileButton => !CanSend && !InUpdateViaWeb;

        /// <summary>
        /// True after UpdateViaWeb sets InUpdateViaWeb while no file is chosen, so the
        /// timer/extension choice buttons replace the via-web buttons.
        /// </summary>
        public bool ShowTimerAndExtensionButton => !CanSend && InUpdateViaWeb;

        public bool IsDeviceFirmwareUpdateComplete => _device?.FirmwareUpdateCompleted ?? false;

        /// <summary>
        /// Also true when OutOfDateDevices is empty.
        /// </summary>
        public bool AreAllFirmwareUpdatesComplete =>
            FirmwareDevices.OutOfDateDevices.Where(x => !x.FirmwareUpdateCompleted).ToArray().Length == 0;

        public string SelectedUpdateFile { get; set; }

        /// <summary>
        /// Picks the instruction text by whether the selected timer is a B10.
        /// </summary>
        public string BootloaderInstruction => StringHelper.GetBootloaderInstruction(_isTimerTypeB10);

        public string BackupRequired => Localisation.Translate(LocalisationKeys.backUpRequired);

        public bool TimerInBootloader { get; private set; }

        public bool IsPlatformIos => Device.RuntimePlatform == Device.iOS;

        public string TimerOldTypes => GetOldTimerTypes();

        public string TimerNewTypes => GetNewTimerTypes();

        public string B10Type => OemTimerType.B10T2D1.ToString();

        /// <summary>
        /// Null when the device's TalentoDevice does not implement ITimer.
        /// </summary>
        public ITimer UpdateDevice => _device.TalentoDevice as ITimer;

        public string ChannelExtensionTypes => ChannelExtensionType.CE2.ToString();

        /// <summary>
        ///     Triggers firmware update
        /// </summary>
        public ICommand UpdateViaWebCommand => _updateViaWebCommand ?? (_updateViaWebCommand =
            new Command(UpdateViaWeb));

        /// <summary>
        ///     Triggers update for timer firmware
        /// </summary>
        public ICommand TimerUpdateViaWebCommand => _timerUpdateViaWebCommand ?? (_timerUpdateViaWebCommand =
            new Command(TimerUpdateViaWeb));

        /// <summary>
        ///     Triggers update for b10 firmware
        /// </summary>
        public ICommand B10UpdateViaWebCommand => _b10UpdateViaWebCommand ?? (_b10UpdateViaWebCommand =
            new Command(B10UpdateViaWeb));

        /// <summary>
        ///     Triggers update for extension firmware
        /// </summary>
        public ICommand ExtensionUpdateViaWebCommand => _extensionUpdateViaWebCommand ?? (_extensionUpdateViaWebCommand =
            new Command(ExtensionUpdateViaWeb));

        /// <summary>
        ///     Marks IFirmwareDevice as updated or skipp update for this IFirmwareDevice
        /// </summary>
        public ICommand IgnoreFirmwareDevice => _ignoreFirmwareDevice ?? (_ignoreFirmwareDevice =
            new Command(SetFirmwareUpdateComplete));

        /// <summary>
        ///     Triggers backup of timer settings and timer program
        /// </summary>
        public ICommand BackupCommand => _backupCommand ?? (_backupCommand =
            new Command(BackupTimer));

        /// <summary>
        /// Cached in _nextCommand. It skips the rest of the backup phase and shows the update view.
        /// </summary>
        public ICommand ToFirmwareUpdateCommand => _nextCommand ?? (_nextCommand = new Command(NavigateToFirmwareUpdateView));

        /// <summary>
        /// Acts on the connection manager used by the backup, not on _bluetoothConnection.
        /// </summary>
        public ICommand StopProgressCommand => _stopProgressCommand ?? (_stopProgressCommand =
            new Command(HandleStopProgress));

        /// <summary>
        ///     Send firmware update file to device
        /// </summary>
        public ICommand SendCommand => _sendCommand ?? (_sendCommand =
            new Command<object>(SendFirmwareUpdate));

        /// <summary>
        /// False when the application context, its firmware info or the newest version is missing,
        /// since the null-conditional chain yields null.
        /// </summary>
        public bool IsServerFirmwareVersionValid => ApplicationContext.Instance?.FirmwareTimer?.NewestVersion != null;

        public bool IsServerB10FirmwareVersionValid => ApplicationContext.Instance?.FirmwareB10?.NewestVersion != null;

        public bool IsServerExtensionFirmwareVersionValid =>
            ApplicationContext.Instance?.FirmwareChannelExtensions?.NewestVersion != null;

        /// <summary>
        /// Looks for the first device whose TalentoDevice type is exactly Timer; subclasses do not
        /// match. When none matches, FirstOrDefault returns null, the dereference lands in the
        /// catch, and the getter logs and returns false.
        /// </summary>
        public bool HasTimerExtensions
        {
            get
            {
                try
                {
                    if (FirmwareDevices.Devices.Count() == 0)
                        return false;
                    Timer timer = FirmwareDevices.Devices
                        .FirstOrDefault(x => x.TalentoDevice.GetType() == typeof(Timer)).TalentoDevice as Timer;
                    // Count on a null link gives null, and null > 0 is false, so a missing
                    // settings or extension list reads as no extensions.
                    return timer?.TimerSettings?.Extensions?.Count > 0;
                }
                catch (Exception ex)
                {
                    Logger.Write(Level.ERROR, "FirmwareUpdateViewModel->HasTimerExtensions: Convert Exception from FirmwareDevices to Timer. " + ex.Message);
                    return false;
                }
            } 
        }

        /// <summary>
        /// Created lazily by SetNotificationMessage; assigning a new collection raises the change
        /// so the view rebinds.
        /// </summary>
        public ObservableCollection<TimedInfoMessage> InfoMessages
        {
            get => _infoMessages;
            set
            {
                _infoMessages = value;
                OnPropertyChanged("InfoMessages");
            }
        }

        public bool InUpdateProgress { get; set; }

        /// <summary>
        /// Notifies only on an actual change. True shows the backup phase, false shows the firmware
        /// update phase.
        /// </summary>
        public bool InBackupView
        {
            get => _inBackupView;
            set
            {
                if (_inBackupView != value)
                {
                    _inBackupView = value;
                    OnPropertyChanged("InBackupView");
                }
            }
        }

        /// <summary>
        /// Builds the device label from the current device. Examples: a timer not in bootloader
        /// with ChannelCount 2 gives "&lt;timer&gt;: Name (CH1, CH2)". A timer with null
        /// TimerProperties gives "(CH1)". A timer with IsBootloaderActive gives just "TimerUpdate".
        /// A null _device gives an empty string.
        /// </summary>
        public string DeviceText
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                string strDevice = string.Empty;
                int channel = 1;
                // Default of 2 applies to channel extensions, which never change it, so an
                // extension always shows two channels.
                int channelCount = 2;
                bool inBootloader = false;
                if (_device != null)
                {
                    if (_device.TalentoDevice.GetType() == typeof(Timer))
                    {
                        ITimer t = _device.TalentoDevice as ITimer;
                        inBootloader = t.IsBootloaderActive;
                        channelCount = t.TimerProperties != null ? t.TimerProperties.ChannelCount : 1;
                        channel = 1;
                        strDevice = Localisation.Translate(LocalisationKeys.timer);
                    }
                    else
                    {
                        // ChannelOffset is zero-based. Example: offset 2 gives channel 3, and the
                        // label reads "(CH3, CH4)".
                        channel = (_device.TalentoDevice as ChannelExtension).ChannelOffset + 1;
                        strDevice = Localisation.Translate(LocalisationKeys.channelExtension);
                    }

                    if (inBootloader)
                    {
                        builder.Append("TimerUpdate");
                    }
                    else
                    {
                        builder.Append(strDevice).Append(": ").Append(_device.TalentoDevice.BluetoothName)
                            .Append(string.Format(" (CH{0}", channel));

                        if (channelCount > 1) builder.Append(string.Format(", CH{0}", channel + 1));
                        builder.Append(")");
                    }
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Reads the connection manager's state on each get; UpdateBackupProgressBindings raises
        /// its change when backup progress starts or stops.
        /// </summary>
        public bool InBackupProgress => _connectionManager.InProgress;

        public bool TransferComplete
        {
            get => _transferComplete;
            protected set
            {
                if (_transferComplete != value)
                {
                    _transferComplete = value;
                    OnPropertyChanged(nameof(TransferComplete));
                }
            }
        }

        /// <summary>
        /// Raises change only on a new value, and OnProgressBarValuesChanged then notifies both the
        /// value and the maximum, so the bar recomputes its fill.
        /// </summary>
        public int ProgressBarValue
        {
            get => _progressBarValue;
            set
            {
                if (_progressBarValue != value)
                {
                    _progressBarValue = value;
                    OnProgressBarValuesChanged();
                }
            }
        }

        /// <summary>
        ///     Max value of update progress bar
        /// </summary>
        public int ProgressBarMaxValue
        {
            get => _progressBarMaxValue;
            set
            {
                if (_progressBarMaxValue != value)
                {
                    _progressBarMaxValue = value;
                    OnProgressBarValuesChanged();
                }
            }
        }

        /// <summary>
        ///     Status of firmware file transfer
        /// </summary>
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

        /// <summary>
        /// Show or hide the status bar for firmware update
        /// </summary>
        public bool ShowStatusBar
        {
            get => _showStatusBar;
            set
            {
                if (_showStatusBar != value)
                {
                    _showStatusBar = value;
                    OnPropertyChanged(nameof(ShowStatusBar));
                }
            }
        }

        /// <summary>
        /// Show or hide the status label of absolute firmware update transfert number
        /// </summary>
        public bool ShowAbsoluteValue
        {
            get => _showAbsoluteValue;
            set
            {
                if (_showAbsoluteValue != value)
                {
                    _showAbsoluteValue = value;
                    OnPropertyChanged(nameof(ShowAbsoluteValue));
                }
            }
        }

        /// <summary>
        /// Show or hide the status label of relative firmware update transfert number
        /// </summary>
        public bool ShowRelativeValue
        {
            get => _showRelativeValue;
            set
            {
                if (_showRelativeValue != value)
                {
                    _showRelativeValue = value;
                    OnPropertyChanged(nameof(ShowRelativeValue));
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; terms bind before ||, so any device whose UpdateDevice reports IsCE2
        /// counts as an extension. UpdateDevice is a cast of TalentoDevice to ITimer and is null
        /// for a non-timer device, which then does not count through IsCE2.
        /// </summary>
        private bool IsDeviceAChannelExtension => FirmwareDevices.Devices.Contains(_device) && _device != null &&
                                                  _device.TalentoDevice.GetType() == typeof(ChannelExtension)
                                                  || UpdateDevice?.IsCE2 == true;

        /// <summary>
        /// Event handlers must be attached before the request starts, or the first progress and the
        /// received program would be missed.
        /// </summary>
        private void BackupTimer()
        {
            InitBackupConnection();
            _connectionManager.ReceiveTimerSettingsAndTimerProgram();
        }

        /// <summary>
        /// Removing and then adding keeps each handler attached exactly once, even if the backup is
        /// started repeatedly. Removing a handler that was never added is a no-op for C# events.
        /// </summary>
        private void InitBackupConnection()
        {
            _connectionManager.ViewModel = this;
            RemoveBackupConnectionEvents();
            AddBackupConnectionEvents();
        }

        private void AddBackupConnectionEvents()
        {
            _connectionManager.StartProgress += OnStartBackupProgress;
            _connectionManager.ReceiveProgress += OnReceiveBackupProgress;
            _connectionManager.StopProgress += OnStopBackupProgress;
            _connectionManager.TimerProgramReceived += OnTimerProgramReceived;
        }

        private void RemoveBackupConnectionEvents()
        {
            _connectionManager.StartProgress -= OnStartBackupProgress;
            _connectionManager.ReceiveProgress -= OnReceiveBackupProgress;
            _connectionManager.StopProgress -= OnStopBackupProgress;
            _connectionManager.TimerProgramReceived -= OnTimerProgramReceived;
        }

        /// <summary>
        /// Restarts the bar at zero for a new backup; the maximum arrives with the first
        /// receive-progress event.
        /// </summary>
        private void OnStartBackupProgress(object sender, string msg)
        {
            StatusMessage = msg;
            ProgressBarValue = 0;
            UpdateBackupProgressBindings();
        }

        /// <summary>
        /// Example: TotalWriteCommandCount 40 and WrittenCommandsCount 10 show the bar at 10 of 40.
        /// The maximum is set first so the value is judged against the current total.
        /// </summary>
        private void OnReceiveBackupProgress(object sender, ProgressEventArgs e)
        {
            ProgressBarMaxValue = e.TotalWriteCommandCount;
            ProgressBarValue = e.WrittenCommandsCount;
        }

        /// <summary>
        /// Resets both the value and the maximum to zero and shows the final message from the
        /// connection manager.
        /// </summary>
        private void OnStopBackupProgress(object sender, string msg)
        {
            ProgressBarValue = 0;
            ProgressBarMaxValue = 0;
            StatusMessage = msg;
            UpdateBackupProgressBindings();
        }

        /// <summary>
        /// A null program only shows an error and leaves the page in the backup view so the backup
        /// can be retried. On success it stamps the selected timer with the current ticks, switches
        /// to the update view and disconnects.
        /// </summary>
        private void OnTimerProgramReceived(object sender, TimerProgramReceivedEventArgs e)
        {
            if (e.TimerProgram == null)
            {
                string msg = Localisation.Translate(LocalisationKeys.programReceiveError);
                SetNotificationMessage(Level.ERROR, msg);
                return;
            }

            DataService.SelectedTimer.LastTransmitted = DateTime.Now.Ticks;
            InBackupView = false;
            _connectionManager.Disconnect();
        }

        /// <summary>
        /// The collection is created on first use, even when notifications are turned off in
        /// ApplicationSettings. A message is added only when ShowNotification is on. The default
        /// timeout value is 4000.
        /// </summary>
        public void SetNotificationMessage(Level level, string message, int timeout = 4000)
        {
            InfoMessages = InfoMessages ?? new ObservableCollection<TimedInfoMessage>();
            if (ApplicationSettings.Instance.ShowNotification)
                InfoMessages.Add(new TimedInfoMessage(level, message, InfoMessages, timeout).StartTimer());
        }

        /// <summary>
        /// InBackupProgress is computed from the connection manager, so it must be announced by
        /// hand when progress starts or stops.
        /// </summary>
        private void UpdateBackupProgressBindings()
        {
            OnPropertyChanged("InBackupProgress");
        }

        /// <summary>
        /// Leaves the backup phase without a backup. The connection used by the manager is closed
        /// just as it is after a successful backup, but the timer is not stamped with a transmit
        /// time.
        /// </summary>
        private void NavigateToFirmwareUpdateView()
        {
            InBackupView = false;
            _connectionManager.Disconnect();
        }

        private void HandleStopProgress()
        {
            _connectionManager.StopTransmission();
        }

        /// <summary>
        /// Chooses the firmware in this order. An unknown timer type that is not an extension only
        /// refreshes bindings: InUpdateViaWeb is now true, so the timer/extension choice buttons
        /// appear. Otherwise an extension gets extension firmware, a B10 gets B10 firmware, and any
        /// other timer gets timer firmware.
        /// </summary>
        private void UpdateViaWeb()
        {
            InUpdateViaWeb = true;
            if (_timerTypeUnknown && !IsDeviceAChannelExtension) UpdateUpdateProperties();
            else if (IsDeviceAChannelExtension) ExtensionUpdateViaWeb();
            else if (_isTimerTypeB10) B10UpdateViaWeb();
            else TimerUpdateViaWeb();
        }

        private void TimerUpdateViaWeb()
        {
            StartUpdateViaWeb(GetFirmwareUpdateFilePath(FirmwareUpdateType.Timer));
        }

        private void B10UpdateViaWeb()
        {
            StartUpdateViaWeb(GetFirmwareUpdateFilePath(FirmwareUpdateType.B10));
        }

        private void ExtensionUpdateViaWeb()
        {
            StartUpdateViaWeb(GetFirmwareUpdateFilePath(FirmwareUpdateType.Extension));
        }

        /// <summary>
        /// Also bound to IgnoreFirmwareDevice, so skipping a device marks it complete in the same
        /// way as a finished transfer.
        /// </summary>
        private void SetFirmwareUpdateComplete()
        {
            _device.FirmwareUpdateCompleted = true;
            OnPropertyChanged(nameof(IsDeviceFirmwareUpdateComplete));
        }

        /// <summary>
        /// A null or empty path from the server info only shows a notification. Otherwise the
        /// watcher starts first, handlers are detached and reattached so a repeated start does not
        /// deliver each event twice, and the PIN flag is cleared and saved before the transfer
        /// begins. This path passes true as the third argument of StartDeviceFirmwareUpdate;
        /// SendFirmwareUpdate passes false.
        /// </summary>
        private void StartUpdateViaWeb(string firmwareUpdateFilePath)
        {
            Logger.Write(Level.INFO, "Update firmware command");
            if (string.IsNullOrEmpty(firmwareUpdateFilePath))
            {
                NotificationMessage = Localisation.Translate(LocalisationKeys.updateFileNotFound);
            }
            else
            {
                StartWatcher();
                Logger.Write(Level.ERROR, "Start update with file: " + firmwareUpdateFilePath);
                _bluetoothConnection.FirmwareUpdateProgress -= OnFirmwareUpdateProgress;
                _bluetoothConnection.FirmwareUpdateComplete -= OnFirmwareUpdateComplete;
                _bluetoothConnection.FirmwareUpdateFailed -= OnFirmwareUpdateFailed;
                _bluetoothConnection.FirmwareUpdateProgress += OnFirmwareUpdateProgress;
                _bluetoothConnection.FirmwareUpdateComplete += OnFirmwareUpdateComplete;
                _bluetoothConnection.FirmwareUpdateFailed += OnFirmwareUpdateFailed;
                DataService.SelectedTimer.IsPinProtected = false;
                DataService.SaveSelectedTimer();
                _bluetoothConnection.StartDeviceFirmwareUpdate(_device.TalentoDevice.Id,
                    firmwareUpdateFilePath, true, TimerInBootloader);
                StartUpdateProgress();
            }
        }

        /// <summary>
        /// Any type not listed falls back to the timer firmware. A missing firmware info yields
        /// null through the null-conditional, which is logged and returned so that
        /// StartUpdateViaWeb reports the file as not found. The log line prints the timer firmware
        /// info whichever type was asked for.
        /// </summary>
        private string GetFirmwareUpdateFilePath(FirmwareUpdateType firmwareUpdateType)
        {
            string path;
            switch (firmwareUpdateType) {
                case FirmwareUpdateType.Timer:
                    path = ApplicationContext.Instance.FirmwareTimer?.GetDownloadUrl();
                    break;
                case FirmwareUpdateType.B10:
                    path = ApplicationContext.Instance.FirmwareB10?.GetDownloadUrl();
                    break;
                case FirmwareUpdateType.Extension:
                    path = ApplicationContext.Instance.FirmwareChannelExtensions?.GetDownloadUrl();
                    break;
                default:
                    path = ApplicationContext.Instance.FirmwareTimer?.GetDownloadUrl();
                    break;
            }
            if (string.IsNullOrEmpty(path))
            {
                Logger.Write(Level.ERROR, $"Could not evaluate eeprom path for firmware info {ApplicationContext.Instance.FirmwareTimer}");
            }
            return path;
        }

        /// <summary>
        /// Local-file counterpart of StartUpdateViaWeb. FirmwareUpdateFilePath is set by
        /// SetFirmwareUpdateFilePath when a .zip is chosen.
        /// </summary>
        private void SendFirmwareUpdate(object obj)
        {
            Logger.Write(Level.INFO, "Update firmware command");
            if (FirmwareUpdateFilePath.Equals(string.Empty))
            {
                NotificationMessage = Localisation.Translate(LocalisationKeys.updateFileNotFound);
            }
            else
            {
                StartWatcher();
                Logger.Write(Level.ERROR, "Start update with file: " + FirmwareUpdateFilePath);
                _bluetoothConnection.FirmwareUpdateProgress += OnFirmwareUpdateProgress;
                _bluetoothConnection.FirmwareUpdateComplete += OnFirmwareUpdateComplete;
                _bluetoothConnection.FirmwareUpdateFailed += OnFirmwareUpdateFailed;
                DataService.SelectedTimer.IsPinProtected = false;
                DataService.SaveSelectedTimer();
                _bluetoothConnection.StartDeviceFirmwareUpdate(_device.TalentoDevice.Id, FirmwareUpdateFilePath,
                    false, TimerInBootloader);
            }

            StartUpdateProgress();
        }

        /// <summary>
        /// InUpdateProgress has no notifier of its own, so UpdateUpdateProperties must follow to
        /// push it and the button flags to the view.
        /// </summary>
        private void StartUpdateProgress()
        {
            InUpdateProgress = true;
            ProgressBarValue = 0;
            ProgressBarMaxValue = 1;
            UpdateUpdateProperties();
        }

        /// <summary>
        /// Fire-and-forget loop that checks ProgressBarValue every five seconds. Five checks in a
        /// row with no change, about 25 seconds, trigger ShowErrorAndRestart. Example: if the bar
        /// sits at 1200 from one check through the next five, the fifth unchanged check restarts.
        /// Because lastUpdateValue starts at 0 and the bar is reset to 0, a transfer that never
        /// reports progress also counts as stalled from the first check.
        /// </summary>
        private async void StartWatcher()
        {
            int lastUpdateValue = 0;
            int noUpdateCount = 0;
            _runWatcher = true;

            while (_runWatcher)
            {
                await Task.Delay(5000);
                if (lastUpdateValue == ProgressBarValue)
                {
                    noUpdateCount++;
                    if (noUpdateCount == 5)
                    {
                        ShowErrorAndRestart();
                        break;
                    }
                }
                else
                {
                    lastUpdateValue = ProgressBarValue;
                    noUpdateCount = 0;
                }
            }
        }

        /// <summary>
        /// Full reset after a stall: stops the watcher, clears the bootloader flag, reboots the
        /// Bluetooth adapter, detaches the transfer handlers and resets every progress and
        /// visibility flag. It then deletes the stored bootloader entry, waits for all connections
        /// to close and cleans up the transfer state. Finally it drops the first entry of Devices,
        /// if any, and shows a long error alert.
        /// </summary>
        private async void ShowErrorAndRestart()
        {
            _runWatcher = false;
            TimerInBootloader = false;
            _rebootBLEAdapterMobile.RebootBLEAdapter();
            _bluetoothConnection.FirmwareUpdateProgress -= OnFirmwareUpdateProgress;
            _bluetoothConnection.FirmwareUpdateComplete -= OnFirmwareUpdateComplete;
            _bluetoothConnection.FirmwareUpdateFailed -= OnFirmwareUpdateFailed;
            ProgressBarValue = 0;
            ProgressBarMaxValue = 1;
            InUpdateViaWeb = false;
            ShowStatusBar = false;
            ShowAbsoluteValue = false;
            ShowRelativeValue = false;
            InUpdateProgress = false;
            UpdateUpdateProperties();
            DataService.DeleteBootloader();
            await _bluetoothConnection.DisconnectAll();
            _bluetoothConnection.CleanUpFirmwareUpdate();
            if (FirmwareDevices.Devices.Count > 0)
                FirmwareDevices.RemoveDevice(FirmwareDevices.Devices.First());
            await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate(LocalisationKeys.error));
        }

        /// <summary>
        /// The bar is set full (1 of 1), but the device is not marked complete, so
        /// AreAllFirmwareUpdatesComplete stays false for it.
        /// </summary>
        private void OnFirmwareUpdateFailed(object sender, EventArgs e)
        {
            _runWatcher = false;
            _bluetoothConnection.FirmwareUpdateProgress -= OnFirmwareUpdateProgress;
            _bluetoothConnection.FirmwareUpdateComplete -= OnFirmwareUpdateComplete;
            _bluetoothConnection.FirmwareUpdateFailed -= OnFirmwareUpdateFailed;
            ProgressBarValue = 1;
            ProgressBarMaxValue = 1;
            InUpdateProgress = false;
            UpdateUpdateProperties();
            DataService.DeleteBootloader();
        }

        /// <summary>
        /// Marks the device complete, which also raises IsDeviceFirmwareUpdateComplete.
        /// InUpdateProgress is cleared but not announced here.
        /// </summary>
        private void OnFirmwareUpdateComplete(object sender, FirmwareUpdateCompleteEventArgs e)
        {
            _runWatcher = false;
            _bluetoothConnection.FirmwareUpdateProgress -= OnFirmwareUpdateProgress;
            _bluetoothConnection.FirmwareUpdateComplete -= OnFirmwareUpdateComplete;
            _bluetoothConnection.FirmwareUpdateFailed -= OnFirmwareUpdateFailed;
            ProgressBarValue = 1;
            ProgressBarMaxValue = 1;
            SetFirmwareUpdateComplete();
            InUpdateProgress = false;
            DataService.DeleteBootloader();
        }

        /// <summary>
        /// Reports with both counts non-zero show the bar and labels. Example: 65536 confirmed of
        /// 262144 total fills a quarter of the bar. The maximum is set before the value. Any report
        /// with a zero count hides the bar and clears InUpdateProgress without notifying it.
        /// </summary>
        private async void OnFirmwareUpdateProgress(object sender, FirmwareUpdateProgressEventArgs e)
        {
            if (e.ConfirmedBytes != 0 && e.TotalFirmwareSize != 0)
            {
                ShowStatusBar = true;
                ShowAbsoluteValue = true;
                ShowRelativeValue = true;
                ProgressBarMaxValue = e.TotalFirmwareSize;
                ProgressBarValue = e.ConfirmedBytes;
            } else {
                ShowStatusBar = false;
                ShowAbsoluteValue = false;
                ShowRelativeValue = false;
                InUpdateProgress = false;
            }

            // The event message is used as a localisation key.
            if (!string.IsNullOrEmpty(e.Message))
                StatusMessage = Localisation.Translate(e.Message);
            // On a stop, handlers are detached at once so no further events arrive. The two-second
            // wait keeps the last status on screen before the progress flag is announced as
            // cleared.
            if (e.UpdateStopped)
            {
                _bluetoothConnection.FirmwareUpdateProgress -= OnFirmwareUpdateProgress;
                _bluetoothConnection.FirmwareUpdateComplete -= OnFirmwareUpdateComplete;
                _bluetoothConnection.FirmwareUpdateFailed -= OnFirmwareUpdateFailed;
                await Task.Delay(TimeSpan.FromMilliseconds(2000));
                InUpdateProgress = false;
                UpdateUpdateProperties();
            }
        }

        /// <summary>
        /// Re-announces the plain auto-properties and the computed flags that depend on them.
        /// </summary>
        private void UpdateUpdateProperties()
        {
            OnPropertyChanged("CanSend");
            OnPropertyChanged("ShowViaWebAndChooseFileButton");
            OnPropertyChanged("ShowTimerAndExtensionButton");
            OnPropertyChanged("InUpdateProgress");
            OnPropertyChanged("InUpdateProgress");
            OnPropertyChanged("SelectedUpdateFile");
            OnPropertyChanged("IsDeviceFirmwareUpdateComplete");
            OnPropertyChanged("AreAllFirmwareUpdatesComplete");
        }

        /// <summary>
        /// Either setter raises both names, so the bar always sees a matching value and maximum.
        /// </summary>
        private async void OnProgressBarValuesChanged()
        {
            OnPropertyChanged("ProgressBarValue");
            OnPropertyChanged("ProgressBarMaxValue");
            await Task.Delay(100);
        }

        /// <summary>
        /// Accepts only a non-null path ending in ".zip" (case-sensitive). Any other path keeps the
        /// earlier selection and CanSend unchanged. Bindings are refreshed in both cases.
        /// </summary>
        internal void SetFirmwareUpdateFilePath(string filePath)
        {
            if (filePath != null && filePath.EndsWith(".zip"))
            {
                FirmwareUpdateFilePath = filePath;
                SelectedUpdateFile = Path.GetFileName(FirmwareUpdateFilePath);
                CanSend = true;
            }

            // Update property bindings
            UpdateUpdateProperties();
        }

        /// <summary>
        /// Takes the timer types for the current OEM version and drops the B10 and the five named
        /// 10, 7 and 8_1 types. The rest is joined with ", ". Example: a list of B10T2D1 and one
        /// other type yields only that other type's name.
        /// </summary>
        private string GetOldTimerTypes()
        {
            var timerTypes = DeviceInfo.GetOemTimerTypesListByOemVersion(ApplicationContext.Instance.OemVersion);
            timerTypes.RemoveAll(x => x.Equals(OemTimerType.B10T2D1));
            timerTypes.RemoveAll(x => x.Equals(OemTimerType.TACTIC2_BASIC_10));
            timerTypes.RemoveAll(x => x.Equals(OemTimerType.TOPICA2_SMALL_10));
            timerTypes.RemoveAll(x => x.Equals(OemTimerType.FMD2_SMALL_10));
            timerTypes.RemoveAll(x => x.Equals(OemTimerType.TOPICA2_SMALL_7));
            timerTypes.RemoveAll(x => x.Equals(OemTimerType.FMD_SMALL_8_1));

            return string.Join(", ", timerTypes.Select(x => x.ToString()));
        }

        /// <summary>
        /// Fixed display text; it does not depend on the OEM version or on the device.
        /// </summary>
        private string GetNewTimerTypes()
        {
            return "FMD C15, TACTIC C15, TACTIC C25, TOPICA C15";
        }
    }
}
