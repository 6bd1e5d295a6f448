/*
 * Drives a combined firmware update of a LAN gateway and a Bluetooth device from one screen, with
 * an optional settings backup view shown first. StartUpdate loads the update file, either a local
 * .zip or a server URL, into the LAN connection and passes the string it returns on to the
 * Bluetooth connection. It then looks for both bootloaders in parallel and, after a pause, starts
 * both transfers on background tasks. Progress and completion events from the two connections
 * drive separate progress bars and messages, and LAN progress limits how far the Bluetooth
 * transfer may advance. Handlers are subscribed in InitUpdate and removed on completion, on a
 * stop, or in CleanUp, which also restarts the LAN auto scan that the constructor and StartUpdate
 * stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Unity;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class LanFirmwareUpdateViewModel : BaseViewModel
    {
        private readonly ITimerConnectionNew _bleConnection;
        private int _bleProgressBarMaxValue;
        private int _bleProgressBarValue;
        private string _bleStatusMessage;
        private bool _canSend;
        private ConnectionManagerMobile _connectionManagerMobile;
        private bool _inBackupView;
        private bool _inUpdateProgress;
        private bool _isPulling;
        private bool _isPushing;
        private readonly ILanConnection _lanConnection;
        private int _lanProgressBarMaxValue;
        private int _lanProgressBarValue;
        private string _lanStatusMessage;
        private ICommand _nextCommand;
        private ICommand _pullFromLanGatewayCommand;
        /// <summary>
        /// Settings-pull delegate taken from the Action page parameter and called with the selected
        /// gateway's Pin; stays null when the parameter is absent, and PullFromLanGateway then only
        /// toggles its flags.
        /// </summary>
        private readonly Func<string, Task<bool>> _receiveSettings;
        private string _selectedUpdateFile;
        private ICommand _sendFirmwareUpdateCommand;
        /// <summary>
        /// Settings-push delegate from the SecondAction page parameter, used by PushToLanGateway in
        /// the same way.
        /// </summary>
        private readonly Func<string, Task<bool>> _sendSettings;

        private bool _updateComplete;
        private ICommand _updateViaWebCommand;

        public LanFirmwareUpdateViewModel(IUnityContainer container, IDataService dataService,
            FormParameters parameters) : base(container, dataService, parameters)
        {
            _lanConnection = ConnectionManagerMobile.ConnectionManager.LanConnection;
            _bleConnection = ConnectionManagerMobile.ConnectionManager.BluetoothConnection;
            FileService = new FileSystemService();

            // Auto scan stays off while this page works with the gateway; CleanUp is what turns it
            // back on.
            ConnectionManagerMobile.ConnectionManager.StopLanAutoScan();

            InitProperties();

            // The direct cast throws InvalidCastException if the parameter holds a delegate of any
            // other shape.
            if (parameters.Parameters.ContainsKey(PageParameter.Action))
                _receiveSettings = (Func<string, Task<bool>>) parameters.Parameters[PageParameter.Action];
            if (parameters.Parameters.ContainsKey(PageParameter.SecondAction))
                _sendSettings = (Func<string, Task<bool>>) parameters.Parameters[PageParameter.SecondAction];
        }

        public ICommand UpdateViaWebCommand => _updateViaWebCommand ?? (_updateViaWebCommand = new Command(StartUpdateViaWeb));

        public ICommand PullFromLanGatewayCommand =>
            _pullFromLanGatewayCommand ?? (_pullFromLanGatewayCommand = new Command(PullFromLanGateway));

        public ICommand ToFirmwareUpdateCommand =>
            _nextCommand ?? (_nextCommand = new Command(ToFirmwareUpdate));

        public ICommand SendFirmwareUpdateCommand =>
            _sendFirmwareUpdateCommand ?? (_sendFirmwareUpdateCommand = new Command<object>(StartUpdateWithFile));

        /// <summary>
        /// Resolved once from the singleton and cached for later calls.
        /// </summary>
        public ConnectionManagerMobile ConnectionManagerMobile => _connectionManagerMobile ??
                                                                   (_connectionManagerMobile = ConnectionManagerMobile
                                                                       .Instance);

        /// <summary>
        /// InUpdateView depends on this value, so both notifications are raised.
        /// </summary>
        public bool UpdateComplete
        {
            get => _updateComplete;
            set
            {
                _updateComplete = value;
                OnPropertyChanged(nameof(UpdateComplete));
                OnPropertyChanged(nameof(InUpdateView));
            }
        }

        public string BleStatusMessage
        {
            get => _bleStatusMessage;
            set
            {
                _bleStatusMessage = value;
                OnPropertyChanged(nameof(BleStatusMessage));
            }
        }

        public int BleProgressBarMaxValue
        {
            get => _bleProgressBarMaxValue;
            private set
            {
                _bleProgressBarMaxValue = value;
                OnPropertyChanged(nameof(BleProgressBarMaxValue));
            }
        }

        public int BleProgressBarValue
        {
            get => _bleProgressBarValue;
            private set
            {
                _bleProgressBarValue = value;
                OnPropertyChanged(nameof(BleProgressBarValue));
            }
        }

        public string LanStatusMessage
        {
            get => _lanStatusMessage;
            set
            {
                _lanStatusMessage = value;
                OnPropertyChanged(nameof(LanStatusMessage));
            }
        }

        public int LanProgressBarMaxValue
        {
            get => _lanProgressBarMaxValue;
            private set
            {
                _lanProgressBarMaxValue = value;
                OnPropertyChanged(nameof(LanProgressBarMaxValue));
            }
        }

        public int LanProgressBarValue
        {
            get => _lanProgressBarValue;
            private set
            {
                _lanProgressBarValue = value;
                OnPropertyChanged(nameof(LanProgressBarValue));
            }
        }

        /// <summary>
        /// Returns early on an unchanged value, so no notifications fire; otherwise InUpdateView is
        /// refreshed as well.
        /// </summary>
        public bool InBackupView
        {
            get => _inBackupView;
            set
            {
                if (_inBackupView == value) return;
                _inBackupView = value;
                OnPropertyChanged(nameof(InBackupView));
                OnPropertyChanged(nameof(InUpdateView));
            }
        }

        internal FileSystemService FileService { get; }
        public string FirmwareUpdateFilePath { get; set; }

        public string SelectedUpdateFile
        {
            get => _selectedUpdateFile;
            set
            {
                _selectedUpdateFile = value;
                OnPropertyChanged(nameof(SelectedUpdateFile));
            }
        }

        public bool CanSend
        {
            get => _canSend;
            set
            {
                _canSend = value;
                OnPropertyChanged(nameof(CanSend));
            }
        }

        public bool InUpdateProgress
        {
            get => _inUpdateProgress;
            set
            {
                _inUpdateProgress = value;
                OnPropertyChanged(nameof(InUpdateProgress));
            }
        }

        public bool IsPulling
        {
            get => _isPulling;
            set
            {
                _isPulling = value;
                OnPropertyChanged(nameof(IsPulling));
            }
        }

        public bool IsPushing
        {
            get => _isPushing;
            set
            {
                _isPushing = value;
                OnPropertyChanged(nameof(IsPushing));
            }
        }

        public string BootloaderInstruction => StringHelper.GetBootloaderInstruction(false);
        public bool IsPlatformIos => Device.RuntimePlatform.Equals(Device.iOS);

        /// <summary>
        /// True only when the application context, its gateway firmware entry and that entry's
        /// NewestVersion are all present.
        /// </summary>
        public bool IsServerFirmwareVersionValid =>
            ApplicationContext.Instance?.FirmwareLanGateway?.NewestVersion != null;

        /// <summary>
        /// The update view shows only while the backup view is closed and no update has finished.
        /// </summary>
        public bool InUpdateView => !InBackupView && !UpdateComplete;

        /// <summary>
        /// Asks the application context for the gateway firmware download URL; if the URL is null
        /// or empty the command does nothing and shows no message.
        /// </summary>
        private void StartUpdateViaWeb()
        {
            var url = Container.Resolve<IApplicationContext>().FirmwareLanGateway?.GetDownloadUrl(null);

            if (string.IsNullOrEmpty(url)) return;

            StartUpdate(url, true);
        }

        /// <summary>
        /// The command parameter is ignored; the path must first be set through
        /// SetFirmwareUpdateFilePath.
        /// </summary>
        private void StartUpdateWithFile(object obj)
        {
            if (string.IsNullOrEmpty(FirmwareUpdateFilePath)) return;

            StartUpdate(FirmwareUpdateFilePath);
        }

        /// <summary>
        /// Runs as async void, so the try/catch is the only place its errors are handled. Order:
        /// prepare the UI and handlers, load the file into both connections, find both bootloaders,
        /// then start both transfers.
        /// </summary>
        private async void StartUpdate(string filePath, bool fromServer = false)
        {
            try
            {
                // Called again because an earlier CleanUp may have restarted auto scan.
                ConnectionManagerMobile.ConnectionManager.StopLanAutoScan();
                // Handlers are attached before any transfer starts so that no early event is
                // missed.
                InitUpdate();

                var extractedKey = await _lanConnection.InitFirmwareUpdateFile(filePath, fromServer);

                // The Bluetooth side is initialised only when the LAN side returned a non-empty
                // string; a failure at either step aborts with an alert.
                if (string.IsNullOrEmpty(extractedKey) || !await _bleConnection.InitFirmwareUpdateFile(extractedKey))
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("readFileFailed"));
                    CleanUp();

                    return;
                }

                // Order is significant: index 0 must be the LAN task (Task<string>) and index 1
                // the Bluetooth task (Task<Guid>), because the casts below depend on it.
                var tasks = new List<Task>
                {
                    _lanConnection.TryGetBootloader(DataService.SelectedLanGateway.NetConfig.Address),
                    _bleConnection.TryGetBootloader()
                };

                await Task.WhenAll(tasks.ToArray());

                // Reading Result does not block here, since WhenAll has already finished; a
                // faulted task would already have thrown at the await.
                var ipAddress = ((Task<string>) tasks[0]).Result;
                var id = ((Task<Guid>) tasks[1]).Result;

                // Both bootloaders are required. If the address is empty or the id is Guid.Empty,
                // both connections drop their update state and the progress flag is cleared.
                if (string.IsNullOrEmpty(ipAddress) || id.Equals(Guid.Empty))
                {
                    _lanConnection.CleanUpFirmwareUpdate();
                    _bleConnection.CleanUpFirmwareUpdate();

                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("noBootloaderFound"));

                    InUpdateProgress = false;

                    return;
                }

                await Task.Delay(2000);

                // Neither transfer is awaited, so this method returns once both are queued; from
                // here on, progress reaches the view only through the events subscribed in
                // InitUpdate.
                Task.Run(() => { _lanConnection.StartFirmwareUpdate(ipAddress); });

                Task.Run(() => _bleConnection.StartDeviceFirmwareUpdate(id, true));
            }
            catch (Exception e)
            {
                // Any exception before the transfers start resets the view, detaches the handlers,
                // restarts auto scan and then shows the exception text.
                CleanUp();
                await DependencyService.Get<IMessage>().LongAlert(e.Message);
            }
        }

        /// <summary>
        /// Each call adds another subscription to every event, so each call must be balanced by the
        /// handlers' own unsubscription or by CleanUp.
        /// </summary>
        private void InitUpdate()
        {
            InUpdateProgress = true;
            UpdateComplete = false;

            BleProgressBarValue = 0;
            BleStatusMessage = "";
            BleProgressBarMaxValue = 0;

            LanProgressBarValue = 0;
            LanStatusMessage = "";
            LanProgressBarMaxValue = 0;

            _bleConnection.FirmwareUpdateProgress += OnFirmwareUpdateBleProgress;
            _bleConnection.FirmwareUpdateComplete += OnFirmwareUpdateBleComplete;

            _lanConnection.FirmwareUpdateProgress += OnFirmwareUpdateLanProgress;
            _lanConnection.FirmwareUpdateComplete += OnFirmwareUpdateLanComplete;
        }

        /// <summary>
        /// Mirrors InitUpdate: it resets the same display values and removes the same four
        /// handlers. Removing a handler that is not attached has no effect.
        /// </summary>
        private void CleanUp()
        {
            InUpdateProgress = false;
            UpdateComplete = false;

            BleProgressBarValue = 0;
            BleStatusMessage = "";
            BleProgressBarMaxValue = 0;

            LanProgressBarValue = 0;
            LanStatusMessage = "";
            LanProgressBarMaxValue = 0;

            _lanConnection.FirmwareUpdateProgress -= OnFirmwareUpdateLanProgress;
            _lanConnection.FirmwareUpdateComplete -= OnFirmwareUpdateLanComplete;

            _bleConnection.FirmwareUpdateProgress -= OnFirmwareUpdateBleProgress;
            _bleConnection.FirmwareUpdateComplete -= OnFirmwareUpdateBleComplete;

            // Restarts auto scan through the container-resolved connection manager.
            Container.Resolve<IConnectionManagerNew>().StartLanAutoScan();
        }

        /// <summary>
        /// Both values must be non-zero to show progress; for example, 51200 of 204800 confirmed
        /// bytes gives a bar at 25%. Otherwise the bar is reset to 0/0.
        /// </summary>
        private async void OnFirmwareUpdateBleProgress(object sender, FirmwareUpdateProgressEventArgs e)
        {
            if (e.ConfirmedBytes != 0 && e.TotalFirmwareSize != 0)
            {
                BleProgressBarValue = Convert.ToInt32(e.ConfirmedBytes);
                BleProgressBarMaxValue = Convert.ToInt32(e.TotalFirmwareSize);
            }
            else
            {
                BleProgressBarValue = 0;
                BleProgressBarMaxValue = 0;
            }

            // The event message is treated as a localisation key; an empty message keeps the
            // previous status text.
            if (!string.IsNullOrEmpty(e.Message)) BleStatusMessage = Localisation.Translate(e.Message);

            // When the Bluetooth transfer stops, its handlers are detached and, after 1.5 s, both
            // transfers are cancelled, so a stop on one side also halts the other.
            if (e.UpdateStopped)
            {
                _bleConnection.FirmwareUpdateProgress -= OnFirmwareUpdateBleProgress;
                _bleConnection.FirmwareUpdateComplete -= OnFirmwareUpdateBleComplete;
                
                await Task.Delay(1500);
                
                CancelUpdates();
            }
        }

        private void CancelUpdates()
        {
            _lanConnection.CancelUpdate();
            _bleConnection.CancelUpdate();
        }

        private async void OnFirmwareUpdateLanProgress(object sender, FirmwareUpdateProgressEventArgs e)
        {
            if (e.ConfirmedBytes != 0 && e.TotalFirmwareSize != 0)
            {
                LanProgressBarValue = Convert.ToInt32(e.ConfirmedBytes);
                LanProgressBarMaxValue = Convert.ToInt32(e.TotalFirmwareSize);

                // Caps the Bluetooth transfer one point below the LAN percentage. Example: 50000
                // of 200000 bytes gives 25.0, truncated to 25, minus 1, so 24. Early on, 1000 of
                // 200000 gives 0.5, truncated to 0, so -1.
                _bleConnection.SetAllowedPercentage((int) (100d / e.TotalFirmwareSize * e.ConfirmedBytes) - 1);
            }
            else
            {
                LanProgressBarValue = 0;
                LanProgressBarMaxValue = 0;
            }

            if (!string.IsNullOrEmpty(e.Message)) LanStatusMessage = Localisation.Translate(e.Message);

            // Same stop handling as on the Bluetooth side, triggered from the LAN side.
            if (e.UpdateStopped)
            {
                _lanConnection.FirmwareUpdateProgress -= OnFirmwareUpdateLanProgress;
                _lanConnection.FirmwareUpdateComplete -= OnFirmwareUpdateLanComplete;
                
                await Task.Delay(1500);

                CancelUpdates();
            }
        }

        /// <summary>
        /// Only Bluetooth completion sets UpdateComplete, which hides the update view. The bar is
        /// first shown as full by setting its maximum to the current value, then cleared after 2 s.
        /// </summary>
        private async void OnFirmwareUpdateBleComplete(object sender, FirmwareUpdateCompleteEventArgs e)
        {
            _bleConnection.FirmwareUpdateProgress -= OnFirmwareUpdateBleProgress;
            _bleConnection.FirmwareUpdateComplete -= OnFirmwareUpdateBleComplete;

            BleProgressBarMaxValue = BleProgressBarValue;

            await Task.Delay(2000);

            BleProgressBarValue = 0;
            BleStatusMessage = "";
            BleProgressBarMaxValue = 0;

            UpdateComplete = true;
        }

        /// <summary>
        /// Raising the cap to 100 lets the Bluetooth transfer finish past the last LAN-based limit;
        /// the LAN bar is shown as full after 1.5 s.
        /// </summary>
        private async void OnFirmwareUpdateLanComplete(object sender, FirmwareUpdateCompleteEventArgs e)
        {
            _bleConnection.SetAllowedPercentage(100);

            _lanConnection.FirmwareUpdateProgress -= OnFirmwareUpdateLanProgress;
            _lanConnection.FirmwareUpdateComplete -= OnFirmwareUpdateLanComplete;

            await Task.Delay(1500);

            LanProgressBarMaxValue = LanProgressBarValue;
        }

        /// <summary>
        /// Initial display state; it does not touch InUpdateProgress or any event subscription.
        /// </summary>
        private void InitProperties()
        {
            InBackupView = false;

            UpdateComplete = false;

            BleProgressBarValue = 0;
            BleStatusMessage = "";
            BleProgressBarMaxValue = 0;

            LanProgressBarValue = 0;
            LanStatusMessage = "";
            LanProgressBarMaxValue = 0;
        }

        /// <summary>
        /// Accepts only paths ending in ".zip", compared case-sensitively, so "FW.ZIP" is rejected.
        /// A null or rejected path leaves the earlier selection and CanSend unchanged.
        /// </summary>
        internal void SetFirmwareUpdateFilePath(string filePath)
        {
            if (filePath == null || !filePath.EndsWith(".zip")) return;

            FirmwareUpdateFilePath = filePath;
            SelectedUpdateFile = Path.GetFileName(filePath);
            CanSend = true;
        }

        /// <summary>
        /// The delegate's bool result is ignored. Pulling always closes the backup view afterwards,
        /// whereas pushing does not. DataService.SelectedLanGateway must be set whenever a delegate
        /// is present.
        /// </summary>
        private async void PullFromLanGateway(object obj)
        {
            IsPulling = true;
            if (_receiveSettings != null) await _receiveSettings(DataService.SelectedLanGateway.Pin);
            IsPulling = false;
            InBackupView = false;
        }

        /// <summary>
        /// Awaitable, unlike the pull command; IsPushing stays true for the whole call.
        /// </summary>
        internal async Task PushToLanGateway(object obj)
        {
            IsPushing = true;
            if (_sendSettings != null) await _sendSettings(DataService.SelectedLanGateway.Pin);
            IsPushing = false;
        }

        /// <summary>
        /// Skips the backup step and shows the update view.
        /// </summary>
        private void ToFirmwareUpdate(object obj)
        {
            InBackupView = false;
        }
    }
}
