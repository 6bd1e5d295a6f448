/*
 * Drives a timer details page. The constructor reads a timer id from the page parameters, makes
 * that timer the data service's selection and, unless the timer is a template, hands it to the
 * shared ConnectionManagerMobile singleton and starts either a LAN or a Bluetooth setup. On the
 * Bluetooth path, handlers attached to the singleton's events react to the timer or an extension
 * connecting or failing, to firmware update notices and to status reports. They do this by filling
 * channel collections, Bluetooth id and address properties and a one-entry notification list. Most
 * read-only properties derive display text or flags from SelectedTimer, falling back to a
 * translated "unknown" or to "-", and UpdateTimerBindings re-raises their change notifications.
 * The singleton's event lists keep references to this instance until RemoveEvents detaches the
 * handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Extensions;
using Welnodex.V16.Mobile.Helper;
using Unity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using DataHelper = Welnodex.V16.Core.Base.Helper.DataHelper;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;
using TimerType = Welnodex.V16.Core.Interfaces.Enums.TimerType;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class TimerDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Channel offsets that identify which of the three extension slots an extension fills.
        /// InitExtensionChannels and UpdateChannelExtensionBindings both match
        /// IChannelExtension.ChannelOffset against these three values, and an extension with any
        /// other offset is ignored by both.
        /// </summary>
        private const int Ce1Offset = 2;
        private const int Ce2Offset = 4;
        private const int Ce3Offset = 6;

        #region Constructor

        /// <summary>
        /// PageParameter.TimerId must hold a boxed Guid, because the unboxing cast below throws for
        /// any other value type. Template timers skip all connection setup, so IsLoading stays
        /// false for them.
        /// </summary>
        public TimerDetailsViewModel(IUnityContainer container, IDataService dataService,
            FormParameters parameters) : base(container, dataService, parameters)
        {
            Logger.Write(Level.Verbose,
                $@"{nameof(TimerDetailsViewModel)}->{nameof(TimerDetailsViewModel)}: {container} {dataService} {parameters}");
            FileSystem = new FileSystemService();
            InfoMessages = new ObservableCollection<TimedInfoMessage>();

            var timerId = (Guid) parameters.Parameters[PageParameter.TimerId];
            Logger.Write(Level.Verbose, $"{nameof(TimerDetailsViewModel)}->{nameof(TimerDetailsViewModel)}: {timerId}");
            // This must run before DataService.SelectedTimer is read on the next lines, because
            // that property returns whatever this call selected; a null selection would throw at
            // the IsTimerTemplate check.
            DataService.SetSelectedTimer(timerId);
            // Detached again in RemoveEvents.
            DataService.PropertyChanged += OnDataServicePropertyChanged;
            if (!DataService.SelectedTimer.IsTimerTemplate)
            {
                // The singleton's Timer is set before any connection starts, because
                // GetDeviceByMacAddress later resolves event addresses against it.
                ConnectionManagerMobile.Timer = DataService.SelectedTimer;
                if (DataService.SelectedTimer.IsLanTimer)
                {
                    // Both init methods are async void, so the constructor returns before any
                    // connection work finishes.
                    InitLANConnection();
                }
                else
                {
                    InitBluetoothConnection();
                }
            }
        }

        #endregion

        #region PropertyView


        /// <summary>
        /// Set true when the Bluetooth setup starts, and cleared when the timer connects, when the
        /// connection fails, or when Connect returns false.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A missing timer counts as not up to date.
        /// </summary>
        public bool TransmissionUpToDate => SelectedTimer?.IsDeviceUpToDate == true;
        public FileSystemService FileSystem { get; }

        /// <summary>
        /// True only for a selected timer that is not a template; no selection gives false.
        /// </summary>
        public bool IsTimerTypeDevice => !(SelectedTimer?.IsTimerTemplate ?? true);

        /// <summary>
        /// With no timer selected this yields true, so IsLanTimerOnline then goes on to read
        /// SelectedLanGateway.
        /// </summary>
        public bool IsLanTimer => SelectedTimer?.IsLanTimer ?? true;

        public ITimerProgram TimerProgram { get; set; }

        /// <summary>
        /// Formats "used / max" for programs with a date. Example: 3 used and a maximum of 10 gives
        /// "3 / 10"; missing properties give "3 / -"; a used count of -1 gives "- / 10".
        /// </summary>
        public string ProgsWithDate
        {
            get
            {
                var iCurMax = -1;

                if (SelectedTimer?.TimerProperties != null)
                {
                    iCurMax = SelectedTimer.TimerProperties.MaxNumberProgramsWithDate;
                }

                // wenn max == -1, gibt es keine programme
                var max = iCurMax == -1 ? "-" : $"{iCurMax}";
                // The used count comes from the data service, not from the timer's properties, so
                // it can be known while the maximum is not.
                var used = DataService.UsedProgramsWithDate == -1 ? "-" : $"{DataService.UsedProgramsWithDate}";
                return $"{used} / {(iCurMax != -1 ? max : "-")}";
            }
        }

        /// <summary>
        /// Same "used / max" format, but the maximum is MaxTotalNumberOfPrograms, the total over
        /// all programs.
        /// </summary>
        public string ProgsWithoutDate
        {
            get
            {
                var used = DataService.UsedProgramsWithoutDate == -1 ? "-" : $"{DataService.UsedProgramsWithoutDate}";

                var iCurMax = -1;
                if (SelectedTimer?.TimerProperties != null)
                {
                    iCurMax = SelectedTimer.TimerProperties.MaxTotalNumberOfPrograms;
                }

                // wenn max == -1, gibt es keine programme
                var max = iCurMax == -1 ? "-" : $"{iCurMax}";
                return $"{used} / {max}";
            }
        }

        /// <summary>
        /// Returns the same singleton as ConnectionManagerMobile below.
        /// </summary>
        public ConnectionManagerMobile ConnectionManager => ConnectionManagerMobile.Instance;

        /// <summary>
        /// Shows the translated "unknown" until the timer's properties carry a channel count;
        /// InitLANConnection and OnTimerConnected write that count.
        /// </summary>
        public string ChannelCount
        {
            get
            {
                string channelCount = Localisation.Translate("unknown");
                if (SelectedTimer?.TimerProperties?.ChannelCount != null)
                {
                    channelCount = SelectedTimer.TimerProperties.ChannelCount.ToString();
                }
                return channelCount;
            }
        }

        /// <summary>
        /// Shows the OemTimerType enum name, or the translated "unknown" when properties are
        /// missing or the type is Invalid.
        /// </summary>
        public string Model
        {
            get
            {
                string model = Localisation.Translate("unknown");
                if (SelectedTimer?.TimerProperties != null)
                {
                    if (!SelectedTimer.TimerProperties.OemTimerType.Equals(OemTimerType.Invalid))
                    {
                        model = SelectedTimer.TimerProperties.OemTimerType.ToString();
                    }
                }
                return model;
            }
        }

        /// <summary>
        /// Falls back to the translated "unknown" for missing properties and for a null or empty
        /// manufacturer.
        /// </summary>
        public string Manufacturer
        {
            get
            {
                string manufacturer = Localisation.Translate("unknown");
                if (SelectedTimer?.TimerProperties != null
                    && !string.IsNullOrEmpty(SelectedTimer.TimerProperties.Manufacturer))
                {
                    manufacturer = SelectedTimer.TimerProperties.Manufacturer;
                }
                return manufacturer;
            }
        }

        /// <summary>
        /// True when no timer is selected, when properties or settings are missing, or for the
        /// Bluetooth test timer type. Otherwise it is true only when TimerChannels is an empty
        /// list: a null list makes the lifted comparison null == 0 false.
        /// </summary>
        public bool IsBeforeFirstConnection
        {
            get
            {
                if (SelectedTimer == null)
                {
                    return true;
                }

                if (SelectedTimer?.TimerProperties == null ||
                    SelectedTimer?.TimerSettings == null)
                {
                    return true;
                }

                if (SelectedTimer.TimerProperties.OemTimerType == OemTimerType.BluetoothTestTimer)
                {
                    return true;
                }

                return SelectedTimer.TimerSettings.TimerChannels?.Count == 0;
            }
        }

        /// <summary>
        /// SetNotificationMessage clears this list before each add, so after every call it holds
        /// one message.
        /// </summary>
        private ObservableCollection<TimedInfoMessage> _infoMessages;

        public ObservableCollection<TimedInfoMessage> InfoMessages
        {
            get => _infoMessages;
            set
            {
                _infoMessages = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Picks the connect image while a Bluetooth device is connected or a LAN timer's gateway
        /// is online. UpdateTimerBindings refreshes it.
        /// </summary>
        public string ConnectDisconnectImage
        {
            get
            {
                if (IsDeviceConnectedOrLan)
                {
                    return ImageHelper.SOURCE_CONNECT;
                }

                return ImageHelper.SOURCE_DISCONNECT;
            }
        }

        /// <summary>
        /// Hides the base member but returns the same object, so that bindings can reach it through
        /// this type.
        /// </summary>
        public new IDataService DataService => base.DataService;

        /// <summary>
        /// OnTimerConnected assigns the same collection instance that the timer's settings hold, so
        /// changes made through the settings show up here.
        /// </summary>
        private ObservableCollection<IChannel> _timerChannels;

        public ObservableCollection<IChannel> TimerChannels
        {
            get => _timerChannels;
            set
            {
                _timerChannels = value;
                OnPropertyChanged();
            }
        }



        /// <summary>
        /// The three extension channel lists are replaced by InitExtensionChannels, each with the
        /// Channels collection of the extension at the matching offset.
        /// </summary>
        private ObservableCollection<IChannel> _ce1Channels;

        public ObservableCollection<IChannel> Ce1Channels
        {
            get => _ce1Channels;
            set
            {
                _ce1Channels = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<IChannel> _ce2Channels;

        public ObservableCollection<IChannel> Ce2Channels
        {
            get => _ce2Channels;
            set
            {
                _ce2Channels = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<IChannel> _ce3Channels;

        public ObservableCollection<IChannel> Ce3Channels
        {
            get => _ce3Channels;
            set
            {
                _ce3Channels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises a notification only when the text actually changes.
        /// </summary>
        private string _statusMessage;

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (_statusMessage == value)
                {
                    return;
                }

                _statusMessage = value;
                OnPropertyChanged();
            }
        }

        private bool IsTimerSelected => DataService.SelectedTimer != null;

        /// <summary>
        /// True only when a timer is selected, its properties exist and its settings hold at least
        /// one timer channel. Null settings or channels make the lifted comparison null &gt; 0
        /// false.
        /// </summary>
        private bool IsTimerReadyForWork
        {
            get
            {
                if (IsTimerSelected && SelectedTimer?.TimerProperties != null)
                {
                    return SelectedTimer.TimerSettings?.TimerChannels?.Count > 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Requires both a live device connection and a timer that has properties and channels.
        /// </summary>
        public bool IsTimerOnline => IsDeviceConnected && IsTimerReadyForWork;

        public ITimer SelectedTimer => DataService.SelectedTimer;

        public ILanGateway SelectedLanGateway => DataService.SelectedLanGateway;

        public ConnectionManagerMobile ConnectionManagerMobile => ConnectionManagerMobile.Instance;

        public ITimerConnectionNew TimerBluetoothConnection => ConnectionManagerMobile.ConnectionManager.BluetoothConnection;

        /// <summary>
        /// Reads the singleton's connection flag; a null instance counts as not connected.
        /// </summary>
        public bool IsDeviceConnected => ConnectionManagerMobile?.IsDeviceConnected == true;

        public bool IsTimerConnectionFailed => ConnectionManagerMobile?.IsTimerConnectionFailed == true;

        /// <summary>
        /// True for a LAN timer whose gateway reports either its LAN or its AWS online state.
        /// </summary>
        public bool IsLanTimerOnline => IsLanTimer && (SelectedLanGateway.LanOnlineState || SelectedLanGateway.AwsOnlineState);

        /// <summary>
        /// Feeds ConnectDisconnectImage. Either a Bluetooth device connection or an online LAN
        /// gateway counts.
        /// </summary>
        public bool IsDeviceConnectedOrLan => ConnectionManagerMobile.IsDeviceConnected || IsLanTimerOnline;

        /// <summary>
        /// The timer's Bluetooth id and address are copied from SelectedTimer in OnTimerConnected.
        /// </summary>
        private string _timerBluetoothAddress;

        public string TimerBluetoothAddress
        {
            get => _timerBluetoothAddress;
            set
            {
                _timerBluetoothAddress = value;
                OnPropertyChanged();
            }
        }

        private Guid _timerBluetoothId;

        public Guid TimerBluetoothId
        {
            get => _timerBluetoothId;
            set
            {
                _timerBluetoothId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The extension id and address properties are set by UpdateChannelExtensionBindings. After
        /// a failed extension connection the address holds the literal "failed".
        /// </summary>
        private string _ce1BluetoothAddress;

        public string Ce1BluetoothAddress
        {
            get => _ce1BluetoothAddress;
            set
            {
                _ce1BluetoothAddress = value;
                OnPropertyChanged();
            }
        }

        private Guid _ce1BluetoothId;

        public Guid Ce1BluetoothId
        {
            get => _ce1BluetoothId;
            set
            {
                _ce1BluetoothId = value;
                OnPropertyChanged();
            }
        }

        private string _ce2BluetoothAddress;

        public string Ce2BluetoothAddress
        {
            get => _ce2BluetoothAddress;
            set
            {
                _ce2BluetoothAddress = value;
                OnPropertyChanged();
            }
        }

        private Guid _ce2BluetoothId;

        public Guid Ce2BluetoothId
        {
            get => _ce2BluetoothId;
            set
            {
                _ce2BluetoothId = value;
                OnPropertyChanged();
            }
        }

        private string _ce3BluetoothAddress;

        public string Ce3BluetoothAddress
        {
            get => _ce3BluetoothAddress;
            set
            {
                _ce3BluetoothAddress = value;
                OnPropertyChanged();
            }
        }

        private Guid _ce3BluetoothId;

        public Guid Ce3BluetoothId
        {
            get => _ce3BluetoothId;
            set
            {
                _ce3BluetoothId = value;
                OnPropertyChanged();
            }
        }

        public bool IsAndroidUpToDate => FirmwareDevice.CanUseExtensions();

        /// <summary>
        /// Raises a notification only on an actual change.
        /// </summary>
        private bool _isExtensionConnecting;

        public bool IsExtensionConnecting
        {
            get => _isExtensionConnecting;
            set
            {
                if (IsExtensionConnecting == value)
                {
                    return;
                }

                _isExtensionConnecting = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses between the up-to-date and update images from the timer's IsDeviceUpToDate flag;
        /// no timer selects the update image.
        /// </summary>
        public ImageSource SyncButtonSource => (SelectedTimer?.IsDeviceUpToDate == true) ? ImageHelper.SOURCE_TIMER_UP_TO_DATE_INACTIVE : ImageHelper.SOURCE_TIMER_UPDATE_INACTIVE;

        public bool IsTimerInBootloader => SelectedTimer?.IsBootloaderActive == true;

        /// <summary>
        /// Public mutable fields giving the positions of the off and on entries in
        /// Const.BacklightStates, as used by BacklightIndex.
        /// </summary>
        public int BACKLIGHT_INDEX_OFF = 0;
        public int BACKLIGHT_INDEX_ON = 1;

        private int _backlightIndex;

        /// <summary>
        /// On a change, stores the index and, unless it is -1, takes the value-th entry of
        /// Const.BacklightStates in enumeration order and writes it into DisplayLight if that
        /// differs. Example: 1 picks the second entry. -1 stores the index without touching
        /// settings, and an index past the end makes ElementAt throw.
        /// </summary>
        public int BacklightIndex
        {
            get => _backlightIndex;
            set
            {
                if (_backlightIndex != value)
                {
                    _backlightIndex = value;
                    if (value != -1)
                    {
                        var curState = Const.BacklightStates.ElementAt(value).Value;
                        if (SelectedTimer?.TimerSettings != null)
                        {
                            if (SelectedTimer.TimerSettings.DisplayLight != curState)
                            {
                                SelectedTimer.TimerSettings.DisplayLight = curState;
                            }
                        }
                    }

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raises a notification only when a different collection reference is assigned.
        /// </summary>
        private ObservableCollection<IChannelExtension> _timerExtensions;

        public ObservableCollection<IChannelExtension> TimerExtensions
        {
            get => _timerExtensions;
            set
            {
                if (_timerExtensions != value)
                {
                    _timerExtensions = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// True only when the timer lists at least one extension while
        /// FirmwareDevice.CanUseExtensions returns false. A null extension list gives false.
        /// </summary>
        public bool ShowNoExtensionsText
        {
            get
            {
                bool show = false;

                if (SelectedTimer?.TimerSettings?.Extensions != null)
                {
                    show = SelectedTimer.TimerSettings.Extensions.Count != 0 && !FirmwareDevice.CanUseExtensions();
                }

                return show;
            }
        }

        public ICommand QueryCommand;

        private int _channelListHeight;

        public int ChannelListHeight
        {
            get => _channelListHeight;
            set
            {
                _channelListHeight = value;
                OnPropertyChanged();
            }
        }

        private string _syncProgress;

        public string SyncProgress
        {
            get => _syncProgress;
            set
            {
                _syncProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises a notification only on an actual change.
        /// </summary>
        private bool _syncDateTime;

        public bool SyncDateTime
        {
            get => _syncDateTime;
            set
            {
                if (_syncDateTime == value)
                {
                    return;
                }

                _syncDateTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When settings or channels are missing, each read returns a new empty collection, so
        /// anything added to that result is lost. HandleChannelStateQuery indexes into this
        /// collection.
        /// </summary>
        public ObservableCollection<IChannel> Channels => SelectedTimer?.TimerSettings?.Channels ?? new ObservableCollection<IChannel>();

        #endregion

        #region private methods

        /// <summary>
        /// Occurs when LAN connection failed.
        /// </summary>
        private void OnConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            // Shows the LAN connection's error text as an Error notification with the default
            // timeout.
            SetNotificationMessage(Level.Error, e.Message);
        }

        /// <summary>
        /// Inits the LAN connection.
        /// </summary>
        private async void InitLANConnection()
        {
            // Attaches error reporting for the LAN connection. The channel count is then taken
            // from the settings' Channels list, falling back to 0 when settings are missing, and
            // ChannelCount is re-raised so the page shows it.
            ConnectionManagerMobile.ConnectionManager.LanConnection.ConnectionError += OnConnectionError;

            SelectedTimer.TimerProperties.ChannelCount = SelectedTimer.TimerSettings?.Channels.Count ?? 0;

            OnPropertyChanged(nameof(ChannelCount));
        }

        /// <summary>
        /// Inits the Bluetooth connection.
        /// </summary>
        private async void InitBluetoothConnection()
        {
            // Runs in this order: set the loading flag, register this view model on the singleton,
            // detach and then reattach the event handlers, and then connect. Detaching first keeps
            // each handler attached once even if this method runs again.
            IsLoading = true;

            UpdateConnectionReferences();
            RemoveEvents();
            AddConnectionEvents();
            // A false result means no connected or failed event will clear the loading flag, so it
            // is cleared here. On success, OnTimerConnected or OnTimerConnectionFailed clears it.
            if (!await ConnectionManagerMobile.Connect())
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Adds the connection events.
        /// </summary>
        private void AddConnectionEvents()
        {
            // Attaches seven handlers to the singleton; each one has a matching detach in
            // RemoveEvents, and the two lists must stay in step.
            ConnectionManagerMobile.TimerConnected += OnTimerConnected;
            ConnectionManagerMobile.TimerConnectionFailed += OnTimerConnectionFailed;
            ConnectionManagerMobile.ExtensionConnected += OnExtensionConnected;
            ConnectionManagerMobile.ExtensionConnectionFailed += OnExtensionConnectionFailed;
            ConnectionManagerMobile.ExtensionChannelsInitialized += OnExtensionChannelsInitialized;
            ConnectionManagerMobile.FirmwareUpdateAvailable += OnFirmwareUpdateAvailable;
            ConnectionManagerMobile.ConnectionStatus += OnConnectionStatus;
        }

        /// <summary>
        /// Removes the connection events.
        /// </summary>
        public override void RemoveEvents()
        {
            // Overrides the base hook. It also detaches the data service handler that the
            // constructor attached.
            DataService.PropertyChanged -= OnDataServicePropertyChanged;
            ConnectionManagerMobile.TimerConnected -= OnTimerConnected;
            ConnectionManagerMobile.TimerConnectionFailed -= OnTimerConnectionFailed;
            ConnectionManagerMobile.ExtensionConnected -= OnExtensionConnected;
            ConnectionManagerMobile.ExtensionConnectionFailed -= OnExtensionConnectionFailed;
            ConnectionManagerMobile.ExtensionChannelsInitialized -= OnExtensionChannelsInitialized;
            ConnectionManagerMobile.FirmwareUpdateAvailable -= OnFirmwareUpdateAvailable;
            ConnectionManagerMobile.ConnectionStatus -= OnConnectionStatus;
        }

        /// <summary>
        /// Occurs when Timer was connected.
        /// </summary>
        private void OnTimerConnected(object sender, DeviceConnectionEventArgs e)
        {
            // Copies the timer's channel list, id and address into bound properties and fills the
            // extension slots. It then raises notifications for the properties derived from the
            // timer and clears the loading flag.
            TimerChannels = SelectedTimer.TimerSettings?.TimerChannels;

            TimerBluetoothId = SelectedTimer.Id;
            TimerBluetoothAddress = SelectedTimer.BluetoothAddress;
            InitExtensionChannels();

            OnPropertyChanged(nameof(SelectedTimer));
            OnPropertyChanged(nameof(IsTimerOnline));
            OnPropertyChanged(nameof(ChannelCount));
            OnPropertyChanged(nameof(Channels));

            IsLoading = false;

            // The guard checks TimerChannels, but the stored count comes from Channels, which
            // reads TimerSettings.Channels.
            if(TimerChannels != null && SelectedTimer.TimerProperties != null)
            {
                SelectedTimer.TimerProperties.ChannelCount = Channels.Count();
            }
        }

        /// <summary>
        /// Builds default properties and sets OemTimerType from the high bits of typeID, ignoring
        /// the low four bits. Example: 0x23 &gt;&gt; 4 = 2 gives WL. 0x65 &gt;&gt; 4 = 6 has no
        /// case and gives Invalid, as does 0x1A0 (&gt;&gt; 4 = 0x1A) and any negative id, which
        /// stays negative after the shift. Uses no instance state.
        /// </summary>
        public static TimerProperties GetPropertiesByOemType(int typeID)
        {
            var properties = DataHelper.DefaultTimerProperties();
            switch (typeID >> 4)
            {
                case 0x01:
                    properties.OemTimerType = OemTimerType.Gate33;
                    break;
                case 0x02:
                    properties.OemTimerType = OemTimerType.WL;
                    break;
                case 0x03:
                    properties.OemTimerType = OemTimerType.GL;
                    break;
                case 0x04:
                    properties.OemTimerType = OemTimerType.EINS;
                    break;
                case 0x05:
                    properties.OemTimerType = OemTimerType.AM;
                    break;
                case 0x08:
                    properties.OemTimerType = OemTimerType.GLC;
                    break;
                case 0x09:
                    properties.OemTimerType = OemTimerType.AQWDG;
                    break;
                case 0x0A:
                    properties.OemTimerType = OemTimerType.AMX;
                    break;
                case 0x0B:
                    properties.OemTimerType = OemTimerType.AMFU;
                    break;
                case 0x0C:
                    properties.OemTimerType = OemTimerType.UZ;
                    break;
                default:
                    properties.OemTimerType = OemTimerType.Invalid;
                    break;
            }
            return properties;
        }

        /// <summary>
        /// Occurs when Timer connection failed.
        /// </summary>
        private void OnTimerConnectionFailed(object sender, DeviceConnectionEventArgs e)
        {
            // Clears the loading flag and refreshes IsTimerOnline so the page leaves its loading
            // state.
            IsLoading = false;
            OnPropertyChanged(nameof(IsTimerOnline));
        }

        /// <summary>
        /// Occurs when Extension was connected.
        /// </summary>
        private void OnExtensionConnected(object sender, DeviceConnectionEventArgs e)
        {
            Logger.Write(Level.Verbose, 
                $"{nameof(TimerDetailsViewModel)}->{nameof(OnExtensionConnected)}: Name {e.TimerName} | Address {e.BluetoothAddress}");
            // When no device has the address, or the match is not an IChannelExtension, null is
            // passed on, and UpdateChannelExtensionBindings then refreshes only
            // ShowNoExtensionsText.
            var extension = GetDeviceByMacAddress(e.BluetoothAddress) as IChannelExtension;
            UpdateChannelExtensionBindings(extension);
        }

        /// <summary>
        /// Occurs when Extension couldn't be connected.
        /// </summary>
        private void OnExtensionConnectionFailed(object sender, DeviceConnectionEventArgs e)
        {
            Logger.Write(Level.Verbose, 
                $"{nameof(TimerDetailsViewModel)}->{nameof(OnExtensionConnectionFailed)}: Name " + e.TimerName + " | Address " + e.BluetoothAddress);
            // The marker "failed" is written to the object that Clone returns, and that object's
            // address then lands in the matching CeN address property.
            var extension = (GetDeviceByMacAddress(e.BluetoothAddress) as IChannelExtension)?.Clone();
            if (extension != null)
            {
                extension.BluetoothAddress = "failed";
            }
            UpdateChannelExtensionBindings(extension);
        }

        /// <summary>
        /// Occurs when timer firmware update is available.
        /// </summary>
        private void OnFirmwareUpdateAvailable(object sender, FirmwareUpdateAvailableEventArgs e)
        {
            // Builds "DeviceName - " followed by the translated text formatted with the current
            // and server versions. It is shown with a timeout of 10000 instead of the default
            // 4000.
            var message = e.DeviceName + @" - ";
            message += string.Format(Localisation.Translate("firmwareUpdateAvailable"),
                e.CurrentVersion, e.ServerVersion);
            SetNotificationMessage(Level.Warning, message ?? "", 10000);
        }

        /// <summary>
        /// Occurs when the connection reports a status.
        /// </summary>
        private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
            try
            {
                // Only Error-level reports produce a notification; every other level passes
                // through without effect.
                if (e.Level == Level.Error)
                {
                    var message = new StringBuilder();
                    if (!string.IsNullOrEmpty(e.DeviceName))
                    {
                        message.Append(e.DeviceName).Append(@" - ");
                    }
                    // Each entry is treated as a translation key. The translation replaces it only
                    // when it is non-empty and does not start with "["; otherwise the raw entry
                    // stays. The array in the event args is overwritten in place.
                    for (int i = 0; i < e.Messages.Length; i++)
                    {
                        var resourceMessage = Localisation.Translate(e.Messages[i]);
                        if (!string.IsNullOrEmpty(resourceMessage) && !resourceMessage.StartsWith("["))
                        {
                            e.Messages[i] = resourceMessage;
                        }
                    }
                    // Entries are joined with single spaces. Example: device "Pump" and messages
                    // translated to "X" and "Y" give "Pump - X Y".
                    message.Append(string.Join(@" ", e.Messages));
                    Logger.Write(Level.Verbose, $"{nameof(ConnectionManagerMobile)}=>{nameof(OnConnectionStatus)}: {message}");
                    SetNotificationMessage(e.Level, message.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception during formatting is logged and not rethrown, so the connection
                // manager's event raise is not interrupted.
                Logger.Write(Level.Error, $"{nameof(ConnectionManagerMobile)}=>{nameof(OnConnectionStatus)}: {ex}");
            }
        }

        /// <summary>
        /// Gets the device by MAC-address.
        /// </summary>
        /// <returns>The device by MAC-address.</returns>
        /// <param name="macAddress">MAC-address.</param>
        private ITalentoDevice GetDeviceByMacAddress(string macAddress)
        {
            // Resolves an address against the singleton's Timer first and then against that
            // timer's extensions; without a timer the result is null.
            var timer = ConnectionManagerMobile.Timer;
            if (timer == null)
            {
                return null;
            }
            if (timer.BluetoothAddress == macAddress)
            {
                return ConnectionManagerMobile.Timer;
            }

            var extensions = timer.TimerSettings.Extensions;

            if (extensions == null || extensions.Count < 1)
            {
                return null;
            }

            // Uses an exact string comparison and returns the first match, or null when no
            // extension matches.
            return extensions.FirstOrDefault(extension => extension.BluetoothAddress.Equals(macAddress));
        }

        /// <summary>
        /// Receives the timer data.
        /// </summary>
        public async void ReceiveTimerData(string pin)
        {
            // Asks the selected gateway, by address, port and MAC, for its settings using the
            // given pin. Async void, so callers cannot await it or see failures.
            var result = await ConnectionManager.ConnectionManager.LanConnection.ReceiveSettings(SelectedLanGateway.NetConfig.GetAddress(),
                                                                       SelectedLanGateway.NetConfig.Port,
                                                                       SelectedLanGateway.NetConfig.MacAddress,
                                                                       pin);
            // On success the returned gateway's settings are merged into SelectedLanGateway; an
            // unsuccessful or null result leaves it unchanged.
            if (result != null && result.Successful)
            {
                var lanGateway = result.Result as ILanGateway;
                SelectedLanGateway.OverrideSettings(lanGateway);
            }
        }

        /// <summary>
        /// Sets the notification message.
        /// </summary>
        public void SetNotificationMessage(Level level, string message, int timeout = 4000)
        {
            Logger.Write(Level.Verbose, 
                $"{nameof(TimerDetailsViewModel)}=>{nameof(SetNotificationMessage)}: Show notification - {ApplicationSettings.Instance.ShowNotification}");
            // Does nothing unless the application setting allows notifications.
            if (ApplicationSettings.Instance.ShowNotification)
            {
                // The bound collection is changed on the main thread, because the callers include
                // connection event handlers.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (InfoMessages.Count > 0)
                    {
                        InfoMessages.Clear();
                    }
                    // The message receives the collection itself and its timeout, and StartTimer
                    // is called before the add.
                    InfoMessages.Add(new TimedInfoMessage(level, message, InfoMessages, timeout).StartTimer());
                });
            }
        }


        /// <summary>
        /// Initializes the channel extensions 1 - 3.
        /// </summary>
        public void InitExtensionChannels()
        {
            // Fills the slots only for timers that pass the TimerWithExtensions type check, have
            // properties and have a non-null extension list.
            if (SelectedTimer != null
               && DataHelper.CheckTimerType(DataService.SelectedTimer, TimerType.TimerWithExtensions) && SelectedTimer.TimerProperties != null)
            {
                if (SelectedTimer.TimerSettings?.Extensions != null)
                {
                    // All three slots are reset to empty first, so a slot with no matching
                    // extension shows no channels instead of stale ones.
                    Ce1Channels = new ObservableCollection<IChannel>();
                    Ce2Channels = new ObservableCollection<IChannel>();
                    Ce3Channels = new ObservableCollection<IChannel>();

                    foreach (IChannelExtension extension in SelectedTimer.TimerSettings?.Extensions)
                    {
                        // Each slot takes the extension's own Channels collection. When two
                        // extensions share an offset, the later one in the list wins.
                        switch (extension.ChannelOffset)
                        {
                            case Ce1Offset:
                                Ce1Channels = extension.Channels;
                                break;
                            case Ce2Offset:
                                Ce2Channels = extension.Channels;
                                break;
                            case Ce3Offset:
                                Ce3Channels = extension.Channels;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when extension channel list has been initialized.
        /// </summary>
        private void OnExtensionChannelsInitialized(object sender, DeviceConnectionEventArgs e)
        {
            // Passes a Normal-level "successful" report to OnConnectionStatus, which acts only on
            // Error level, so no notification appears.
            OnConnectionStatus(this, new ConnectionStatusEventArgs(Level.Normal, null, new[] { "successful" }, true));
        }

        /// <summary>
        /// Occurs when a Property was changed in DataService.
        /// </summary>
        public void OnDataServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of SelectedTimer triggers the full binding refresh; other property
            // names are ignored.
            if (e.PropertyName.Equals(nameof(DataService.SelectedTimer)))
            {
                UpdateTimerBindings();
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Copies the timer's program file into the cache directory under a name no existing file
        /// uses, then opens the platform share sheet for that copy. Returns false only for an
        /// IOException; other exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> ShareTimer()
        {
            // Path to source
            var source = FileSystem.GetFullProgramFilesPath(DataHelper.GetTimerPathById(SelectedTimer.TimerID));

            var cachePath = Xamarin.Essentials.FileSystem.CacheDirectory;

            // check file name for any matches
            var fileName = GetCountedTargetName(DataService.SelectedTimer.Name, cachePath);
            var destination = Path.Combine(cachePath, fileName);

            try
            {
                // copy file
                if (source != destination)
                {
                    File.Copy(source, destination, true);
                }

                // share file
                await Share.RequestAsync(LayoutHelper.ShareFileRequest(Localisation.Translate("shareTimerProgram"), destination));
                return true;
            }
            catch (IOException ioEx)
            {
                Logger.WriteWithDetails(Level.Error, ioEx.Message);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no timer is selected.
        /// </summary>
        public void SaveTimerAsTemplate()
        {
            if (SelectedTimer != null)
            {
                DataService.CreateTemplateFromTimer(SelectedTimer);
                Logger.Write(Level.Verbose, $"{nameof(TimerDetailsViewModel)}->{nameof(SaveTimerAsTemplate)}: Saved Timer as Template.");
            }
        }

        /// <summary>
        /// Gets the counted target name.
        /// </summary>
        /// <returns>The counted target name.</returns>
        /// <param name="targetName">Name of the target.</param>
        /// <param name="targetDirectory">Target directory.</param>
        private string GetCountedTargetName(string targetName, string targetDirectory)
        {
            // Makes sure the extension begins with a dot before building names.
            var extension = global::Welnodex.V16.Core.Interfaces.Utils.Definitions.Const.TIMER_FILE_EXTENSION;
            if (!extension.StartsWith(@"."))
            {
                extension = @"." + extension;
            }

            var fileSystem = ApplicationContext.Instance.FileSystem;

            var fileName = targetName + extension;
            var fullPath = targetDirectory + @"/" + fileName;
            var count = 0;
            // Tries names until the file system reports a free one. With extension E: if
            // "Garden"+E and "Garden_(1)"+E both exist, "Garden_(2)"+E is returned. Only the file
            // name is returned, not the path.
            while (fileSystem.FileExists(fullPath))
            {
                count++;

                var countString = count > 0 ? $@"_({count})" : @"";
                fileName = targetName + countString + extension;
                fullPath = targetDirectory + @"/" + fileName;
            }
            return fileName;
        }

        /// <summary>
        /// Checks for channels state change.
        /// </summary>
        public async void HandleChannelStateQuery(int channelId)
        {
            // Queries a single channel over LAN. It needs a non-empty gateway address; otherwise a
            // translated "no address" error is shown.
            if (!string.IsNullOrEmpty(SelectedLanGateway.NetConfig.GetAddress()))
            {
                // Falls back to the gateway's TemporaryPin when its Pin is null or empty, and
                // passes the timer's SystemCount with the channel id.
                var result = await ConnectionManagerMobile.ConnectionManager.LanConnection.ReceiveChannelState(SelectedLanGateway.NetConfig.GetAddress(),
                                                                           SelectedLanGateway.NetConfig.Port,
                                                                           SelectedLanGateway.NetConfig.MacAddress,
                                                                           string.IsNullOrEmpty(SelectedLanGateway.Pin) ? SelectedLanGateway.TemporaryPin : SelectedLanGateway.Pin, SelectedTimer.SystemCount, channelId);

                if (result.Successful)
                {
                    var channelState = result.Result as ChannelState;
                    // channelId is used as a zero-based index into Channels. Relay status, state
                    // and a short date and time in the current culture are written to that entry
                    // before the settings refresh their channels.
                    Channels[channelId].RelaisStatus = channelState.Relais;
                    Channels[channelId].State = channelState.Type;
                    Channels[channelId].LastStateUpdate = DateTime.Now.ToString("g", CultureInfo.CurrentCulture);
                    SelectedTimer.TimerSettings.UpdateChannels();
                    OnPropertyChanged(nameof(Channels));
                }
                else
                {
                    // A failed result shows a translated read error and leaves the channels
                    // untouched.
                    var message = Localisation.Translate("failedToReadData");
                    SetNotificationMessage(Level.Error, message);
                }
            }
            else
            {
                var message = Localisation.Translate("noIpAdr");
                SetNotificationMessage(Level.Error, message);
            }
        }

        /// <summary>
        /// Updates connection references.
        /// </summary>
        public void UpdateConnectionReferences()
        {
            // Registers this instance as the singleton's view model; a later call from another
            // instance replaces it.
            ConnectionManagerMobile.ViewModel = this;
        }

        /// <summary>
        /// Updates the timer bindings.
        /// </summary>
        public void UpdateTimerBindings()
        {
            // Raises notifications for the properties derived from SelectedTimer. Properties not
            // listed here, such as Channels, TransmissionUpToDate or IsBeforeFirstConnection, are
            // not refreshed by this call.
            OnPropertyChanged(nameof(SelectedTimer));
            OnPropertyChanged(nameof(Manufacturer));
            OnPropertyChanged(nameof(Model));
            OnPropertyChanged(nameof(ChannelCount));
            OnPropertyChanged(nameof(ProgsWithDate));
            OnPropertyChanged(nameof(ProgsWithoutDate));
            OnPropertyChanged(nameof(IsTimerInBootloader));
            OnPropertyChanged(nameof(IsTimerOnline));
            OnPropertyChanged(nameof(IsTimerTypeDevice));
            OnPropertyChanged(nameof(IsDeviceConnected));
            OnPropertyChanged(nameof(SyncButtonSource));
            OnPropertyChanged(nameof(ConnectDisconnectImage));
        }

        /// <summary>
        /// Updates the channel extension bindings.
        /// </summary>
        /// <param name="extension">Extension.</param>
        private void UpdateChannelExtensionBindings(IChannelExtension extension)
        {
            // Copies the extension's id and address into the slot its offset selects. A null
            // extension instead refreshes ShowNoExtensionsText and leaves the slots unchanged.
            if (extension != null)
            {
                switch (extension.ChannelOffset)
                {
                    case Ce1Offset:
                        Ce1BluetoothId = extension.Id;
                        Ce1BluetoothAddress = extension.BluetoothAddress;
                        break;
                    case Ce2Offset:
                        Ce2BluetoothId = extension.Id;
                        Ce2BluetoothAddress = extension.BluetoothAddress;
                        break;
                    case Ce3Offset:
                        Ce3BluetoothId = extension.Id;
                        Ce3BluetoothAddress = extension.BluetoothAddress;
                        break;
                }
            }
            else
            {
                OnPropertyChanged(nameof(ShowNoExtensionsText));
            }
        }
        #endregion
    }
}
