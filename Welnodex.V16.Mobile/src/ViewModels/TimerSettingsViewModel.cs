/*
 * Backs a timer's settings page: the constructor selects the timer in the data service and seeds
 * the picker indexes, then each property reads or writes the selected timer's TimerSettings
 * directly and marks changes for the UI. Most getters resolve through DataService.SelectedTimer,
 * so the timer must be selected before any other member is touched. Commands cover the 24-hour
 * toggle, a GPS position lookup, resetting a channel's actual hour counter, and reading or sending
 * channel states over a direct LAN gateway connection. ExportAstro writes a yearly sunrise and
 * sunset CSV to the cache directory and opens the platform share sheet for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Common;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;
using ITimer = Welnodex.V16.Core.Interfaces.Devices.ITimer;
using Unity;
using DataHelper = Welnodex.V16.Core.Base.Helper.DataHelper;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;
using TimerType = Welnodex.V16.Core.Interfaces.Enums.TimerType;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class TimerSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Name the timer had once InitData ran; the TimerName setter checks it to decide whether
        /// an over-long entry may be replaced by a generated default name.
        /// </summary>
        private readonly string _oldTimerName;
        private int _backlightIndex;
        private ICommand _channelStateAutoCommand;
        private ICommand _channelStateFixOffCommand;
        private ICommand _channelStateFixOnCommand;
        private ICommand _channelStateOverrideCommand;
        private ICommand _channelStateQueryCommand;
        private FileSystemService _fileSystem;
        private bool _gpsInProgress;
        private bool _isFormInAddModus;
        private int _languageIndex;
        private ICommand _resetActualHourCounterCommand;
        private ICommand _searchPositionCommand;
        private int _selectedYear;
        private ICommand _time24ModusComand;
        private int _timeZoneIndex;
        private DaylightSavingTimeMode _daylightSavingTimeMode;

        /// <summary>
        /// Expects the parameters to hold a Guid under PageParameter.TimerId and a PageFunction
        /// under PageParameter.Modus; either cast throws if the entry has another type.
        /// </summary>
        public TimerSettingsViewModel(IUnityContainer container,
            IDataService dataService, FormParameters parameters) : base(
            container, dataService, parameters)
        {
            var timerId = (Guid)parameters.Parameters[PageParameter.TimerId];
            // Must run before InitData, because InitData and TimerName read the timer through
            // DataService.SelectedTimer.
            DataService.SetSelectedTimer(timerId);
            IsFormInAddModus = (PageFunction)parameters.Parameters[PageParameter.Modus] ==
                               PageFunction.Add;
            InitData();
            _oldTimerName = TimerName;
            // Covers the years 2018 through 2117 (start 2018, count 100).
            YearsList = Enumerable.Range(2018, 100).ToList().ToList();
            SelectedYear = DateTime.Today.Year;
            _fileSystem = new FileSystemService();
            // Removing the handler before adding it keeps this instance subscribed at most once.
            DataService.PropertyChanged -= OnPropertChanged;
            DataService.PropertyChanged += OnPropertChanged;
        }

        /// <summary>
        /// True only when the selected timer's type is B10.
        /// </summary>
        public bool IsB10Timer => SelectedTimer.TimerProperties.TimerType.Equals(TimerType.B10);

        public int SelectedYear
        {
            get { return _selectedYear; }
            set
            {
                if (_selectedYear != value)
                {
                    _selectedYear = value;
                    OnPropertyChanged(nameof(SelectedYear));
                }
            }
        }

        public List<int> YearsList { get; }

        public bool IsFormInAddModus
        {
            get { return _isFormInAddModus; }
            set
            {
                if (_isFormInAddModus != value)
                {
                    _isFormInAddModus = value;
                    OnPropertyChanged(nameof(IsFormInAddModus));
                }
            }
        }

        /// <summary>
        /// Reports "unavailable" both when the server version is "-1" and when reading it throws,
        /// for example because the firmware timer is not set.
        /// </summary>
        public string ServerFirmwareVersion
        {
            get
            {
                string fwVersion;
                try
                {
                    fwVersion = ApplicationContext.Instance.FirmwareTimer.ServerFirmwareVersion;
                    fwVersion = fwVersion.Equals("-1")
                        ? Localisation.Translate("unavailable")
                        : fwVersion;
                }
                catch (Exception)
                {
                    fwVersion = Localisation.Translate("unavailable");
                }

                return fwVersion;
            }
        }

        public ITimer SelectedTimer => DataService.SelectedTimer;

        public ILanGateway SelectedLanGateway => DataService.SelectedLanGateway;

        public ConnectionManagerMobile ConnectionManagerMobile => ConnectionManagerMobile.Instance;

        public List<string> LanguageList => Languages.Instance.NativeTimerLanguages;

        /// <summary>
        /// Firmware updates are offered only for real timers that are neither templates nor LAN
        /// timers.
        /// </summary>
        public bool ShowFirmwareUpdate => !SelectedTimer.IsTimerTemplate && !SelectedTimer.IsLanTimer;

        public bool ShowPin => SelectedTimer.UseNewPinHandling || SelectedTimer.IsLanTimer;

        public FirmwareDevices FirmwareDevices { get; private set; }

        /// <summary>
        /// Null-conditional on SelectedTimer, though most members below dereference TimerSettings
        /// without a check.
        /// </summary>
        public ITimerSettings TimerSettings => SelectedTimer?.TimerSettings;

        /// <summary>
        /// Setter strips invalid characters, then keeps the name at 15 characters or fewer, raising
        /// change notification and setting HasChanged on every call even when nothing changed.
        /// </summary>
        public string TimerName
        {
            get { return SelectedTimer.Name; }
            set
            {
                value = WelnodexCharacterHelper.RemoveInvalidWelnodexChars(value);
                // Placeholder names are always overwritten, even by an identical value; the inner
                // if/else is the whole body of this if.
                if (TimerName != value || TimerName == "Unknown Name" || TimerName == "Talento")
                    if (value.Length < 16)
                    {
                        SelectedTimer.Name = value;
                    }
                    else if (_oldTimerName == null || _oldTimerName == "" ||
                             _oldTimerName == "Unknown Name")
                    {
                        // Serial numbers shorter than four characters cannot supply a suffix, so
                        // only the prefix and type name are used.
                        if (SelectedTimer.SerialNumber.Length < 4)
                        {
                            SelectedTimer.Name =
                                "Talento" + SelectedTimer.TimerProperties.TimerTypeName;
                        }
                        else
                        {
                            // Takes the last four characters: for serial "12345678" the start is 8
                            // - 4 = 4 and Substring(4, 4) yields "5678".
                            var startingIndex = SelectedTimer.SerialNumber.Length - 4;
                            var endIndex = 4;
                            var lastFourDigitsOfSerialnumber =
                                SelectedTimer.SerialNumber.Substring(startingIndex, endIndex);
                            SelectedTimer.Name = "Talento" + SelectedTimer.TimerProperties.TimerTypeName +
                                                 " " + lastFourDigitsOfSerialnumber;
                        }
                    }

                // The generated default can exceed 15 characters, so the stored name is cut to its
                // first 15.
                if (TimerName.Length > 15)
                {
                    SelectedTimer.Name = SelectedTimer.Name.Substring(0, 15);
                }

                OnPropertyChanged(nameof(TimerName));
                SelectedTimer.TimerSettings.HasChanged = true;
            }
        }

        /// <summary>
        /// The index is set from InitData through LanguageList (native names) but is mapped here
        /// into TimerLanguages, so both lists rely on the same order.
        /// </summary>
        public int LanguageIndex
        {
            get { return _languageIndex; }
            set
            {
                if (_languageIndex != value)
                {
                    _languageIndex = value;
                    TimerSettings.Language = Languages.Instance.TimerLanguages[_languageIndex];
                    OnPropertyChanged(nameof(LanguageIndex));
                }
            }
        }

        /// <summary>
        /// The index points into Const.TimeZones; the chosen entry is written straight to the
        /// settings.
        /// </summary>
        public int TimeZoneIndex
        {
            get { return _timeZoneIndex; }
            set
            {
                if (TimeZoneIndex != value)
                {
                    _timeZoneIndex = value;
                    TimerSettings.TimeZone = Const.TimeZones[_timeZoneIndex];
                    OnPropertyChanged(nameof(TimeZoneIndex));
                }
            }
        }

        /// <summary>
        /// Index into Const.BacklightStates in its enumeration order; -1 stands for no selection
        /// and is stored without touching the settings.
        /// </summary>
        public int BacklightIndex
        {
            get { return _backlightIndex; }
            set
            {
                if (_backlightIndex != value)
                {
                    _backlightIndex = value;
                    if (value != -1)
                    {
                        var displayLightState = Const.BacklightStates.ElementAt(value).Value;
                        // DisplayLight is written only when it really differs from the chosen
                        // state.
                        if (TimerSettings.DisplayLight != displayLightState)
                        {
                            TimerSettings.DisplayLight = displayLightState;
                        }
                    }

                    OnPropertyChanged(nameof(BacklightIndex));
                }
            }
        }

        /// <summary>
        /// Reads and writes the daylight-saving mode as its integer value.
        /// </summary>
        public int DaylightSavingTimeIndex
        {
            get { return (int)TimerSettings.DaylightSavingTime.Mode; }
            set
            {
                var id = (DaylightSavingTimeMode)value;
                if (TimerSettings.DaylightSavingTime.Mode != id)
                {
                    // A new DaylightSavingTime object is assigned instead of changing Mode alone,
                    // carrying over both current fixed dates.
                    var daylightSavingTime =
                        new DaylightSavingTime
                        {
                            Mode = id,
                            FixedDateSummer = FixedDateSummer,
                            FixedDateWinter = FixedDateWinter
                        };

                    TimerSettings.DaylightSavingTime = daylightSavingTime;
                    // The mode is then also set through SelectedTimer and through TimerSettings,
                    // so both references hold it whatever the assignment above did.
                    SelectedTimer.TimerSettings.DaylightSavingTime.Mode = id;
                    TimerSettings.DaylightSavingTime.Mode = id;
                    OnPropertyChanged(nameof(DaylightSavingTimeIndex));
                    TimerSettings.HasChanged = true;
                    // IsTimeSwitchFromTypeManuel is computed from this index, so its binding must
                    // be refreshed here too.
                    OnPropertyChanged(nameof(IsTimeSwitchFromTypeManuel));
                }
            }
        }

        /// <summary>
        /// Day, then full month name; no year is shown because the fixed dates are read through
        /// DateWithCurrentYear.
        /// </summary>
        public string DateFormat => "dd / MMMM ";

        /// <summary>
        /// Both the getter and the comparison in the setter pass dates through DateWithCurrentYear,
        /// so picking a date equal to the stored one after that conversion is no change.
        /// </summary>
        public DateTime FixedDateWinter
        {
            get {
                return DataHelper.DateWithCurrentYear(TimerSettings.DaylightSavingTime.FixedDateWinter);
            }
            set
            {
                if (FixedDateWinter != DataHelper.DateWithCurrentYear(value))
                {
                    // A new DaylightSavingTime keeps the current mode and summer date and takes
                    // the new winter date.
                    var daylightSaving = new DaylightSavingTime
                    {
                        Mode = (DaylightSavingTimeMode)DaylightSavingTimeIndex,
                        FixedDateSummer = FixedDateSummer,
                        FixedDateWinter = DataHelper.DateWithCurrentYear(value)
                    };
                    TimerSettings.DaylightSavingTime = daylightSaving;
                    // The winter date is written again onto whatever object TimerSettings now
                    // returns.
                    TimerSettings.DaylightSavingTime.FixedDateWinter =
                        DataHelper.DateWithCurrentYear(value);
                    OnPropertyChanged(nameof(FixedDateWinter));
                }
            }
        }

        /// <summary>
        /// Mirrors FixedDateWinter: a new object keeps the mode and winter date, takes the new
        /// summer date and writes it again afterwards.
        /// </summary>
        public DateTime FixedDateSummer
        {
            get {
                return DataHelper.DateWithCurrentYear(TimerSettings.DaylightSavingTime.FixedDateSummer);
            }
            set
            {
                if (FixedDateSummer != DataHelper.DateWithCurrentYear(value))
                {
                    var daylightSaving = new DaylightSavingTime
                    {
                        Mode = (DaylightSavingTimeMode)DaylightSavingTimeIndex,
                        FixedDateSummer = DataHelper.DateWithCurrentYear(value),
                        FixedDateWinter = FixedDateWinter
                    };
                    TimerSettings.DaylightSavingTime = daylightSaving;
                    TimerSettings.DaylightSavingTime.FixedDateSummer =
                        DataHelper.DateWithCurrentYear(value);
                    OnPropertyChanged(nameof(FixedDateSummer));
                }
            }
        }

        /// <summary>
        /// Stored as a plain integer in the settings; a real change also sets HasChanged.
        /// </summary>
        public int FirstWeekdayIndex
        {
            get { return TimerSettings.FirstDayOfWeek; }
            set
            {
                if (TimerSettings.FirstDayOfWeek != value)
                {
                    TimerSettings.FirstDayOfWeek = value;
                    TimerSettings.HasChanged = true;
                    OnPropertyChanged(nameof(FirstWeekdayIndex));
                }
            }
        }

        /// <summary>
        /// On Android with firmware starting "4." and more than two channels, returns a new
        /// collection holding only the channels with offset 0; otherwise returns the live settings
        /// collection.
        /// </summary>
        public ObservableCollection<IChannel> Channels
        {
            get
            {
                if (TimerSettings.Channels.Count > 2 &&
                    Device.RuntimePlatform.Equals("Android") &&
                    FirmwareDevice.FirmwareVersion.StartsWith("4."))
                    // ONLY Channel CH1 with offset 0 is displayed in Android Firmware view 
                    return new ObservableCollection<IChannel>(TimerSettings.Channels.Where(x => x.Offset == 0));
                return TimerSettings.Channels;
            }
        }

        public ICommand Time24HModusCommand
        {
            // Commands are created on first read and reused afterwards.
            get { return _time24ModusComand ?? (_time24ModusComand = new Command(HandleTime24HModusCommand)); }
            set { _time24ModusComand = value; }
        }

        /// <summary>
        /// True when the daylight-saving index is 2 or 3; the fixed-date pickers depend on it.
        /// </summary>
        public bool IsTimeSwitchFromTypeManuel => new List<int> { 2, 3 }.Contains(DaylightSavingTimeIndex);

        public Welnodex.V16.Core.Base.TimeZone[] TimeZones { get; set; }

        public ICommand SearchPositionCommand => _searchPositionCommand ?? (_searchPositionCommand = new Command(HandleSearchPositionCommand));

        public ICommand ResetActualHourCounterCommand =>
            _resetActualHourCounterCommand ??
            (_resetActualHourCounterCommand = new Command(HandleResetActualHourCounterCommand));

        public ICommand ChannelStateQueryCommand
        {
            get
            {
                return _channelStateQueryCommand ?? (_channelStateQueryCommand = new Command(
                           HandleChannelStateQuery));
            }
        }

        public ICommand ChannelStateAutoCommand
        {
            get
            {
                return _channelStateAutoCommand ??
                       (_channelStateAutoCommand = new Command(HandleAutoChannelState));
            }
        }

        public ICommand ChannelStateOverrideCommand
        {
            get
            {
                return _channelStateOverrideCommand ?? (_channelStateOverrideCommand = new Command(
                           HandleOverrideChannelState));
            }
        }

        public ICommand ChannelStateFixOnCommand
        {
            get
            {
                return _channelStateFixOnCommand ?? (_channelStateFixOnCommand = new Command(
                           HandleFixOnChannelState));
            }
        }

        public ICommand ChannelStateFixOffCommand
        {
            get
            {
                return _channelStateFixOffCommand ?? (_channelStateFixOffCommand = new Command(
                           HandleFixOffChannelState));
            }
        }

        /// <summary>
        /// The value is rounded to GEO_COORDINATES_DECIMAL_PLACES, and a change of TOLERANCE (0.01)
        /// or less is ignored: from 48.10, a new 48.105 is skipped, while 48.12 differs by 0.02 and
        /// is applied.
        /// </summary>
        public double Latitude
        {
            get { return TimerSettings.Gps.Latitude; }
            set
            {
                value = Math.Round(value, Welnodex.V16.Core.Interfaces.Utils.Definitions.Const.GEO_COORDINATES_DECIMAL_PLACES, MidpointRounding.AwayFromZero);

                if (Math.Abs(TimerSettings.Gps.Latitude - value) > TOLERANCE)
                {
                    // GeoPoint takes the longitude first and the latitude second, matching the
                    // Longitude setter.
                    var newValue = new GeoPoint(Longitude, value);
                    TimerSettings.Gps = newValue;

                    // Update the SelectedTimer while Data.TimerSettings reference is not updating
                    SelectedTimer.TimerSettings.Gps.Latitude = value;

                    TimerSettings.Gps.Latitude = value;
                    OnPropertyChanged(nameof(Latitude));
                }
            }
        }

        /// <summary>
        /// Same rounding and tolerance rule as Latitude; a new GeoPoint is built from the new
        /// longitude and the current latitude.
        /// </summary>
        public double Longitude
        {
            get { return TimerSettings.Gps.Longitude; }
            set
            {
                value = Math.Round(value, Welnodex.V16.Core.Interfaces.Utils.Definitions.Const.GEO_COORDINATES_DECIMAL_PLACES, MidpointRounding.AwayFromZero);

                if (Math.Abs(TimerSettings.Gps.Longitude - value) > TOLERANCE)
                {
                    var newValue = new GeoPoint(value, Latitude);
                    TimerSettings.Gps = newValue;

                    // Update the SelectedTimer while Data.TimerSettings reference is not updating
                    SelectedTimer.TimerSettings.Gps.Longitude = value;

                    TimerSettings.Gps.Longitude = value;
                    OnPropertyChanged(nameof(Longitude));
                }
            }
        }

        public double TOLERANCE => 0.01;

        /// <summary>
        /// The search button shows only in advanced mode and while no search is running.
        /// </summary>
        public bool ShowGPSSearchingButton => SelectedTimer.TimerProperties.AdvancedMode && !_gpsInProgress;

        public bool IsGPSAvailable => _geolocator.IsGeolocationEnabled;

        /// <summary>
        /// Changing the flag also refreshes the two properties derived from it and from the
        /// geolocator.
        /// </summary>
        public bool IsGPSSearchInProgress
        {
            get { return _gpsInProgress; }
            set
            {
                if (IsGPSSearchInProgress != value)
                {
                    _gpsInProgress = value;
                    OnPropertyChanged(nameof(IsGPSSearchInProgress));
                    OnPropertyChanged(nameof(ShowGPSSearchingButton));
                    OnPropertyChanged(nameof(IsGPSAvailable));
                }
            }
        }

        /// <summary>
        /// Resolved once when the view model is created and used by both the GPS availability check
        /// and the position search.
        /// </summary>
        private readonly IGeolocator _geolocator =
            DependencyService.Get<IGeolocator>();

        /// <summary>
        /// Only a SelectedTimer change is forwarded; other property changes on the data service are
        /// ignored.
        /// </summary>
        private void OnPropertChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(SelectedTimer)))
            {
                OnPropertyChanged(nameof(SelectedTimer));
            }
        }

        /// <summary>
        /// Maps the stored time zone and language back to picker indexes through their setters and
        /// builds the firmware device list for the selected timer.
        /// </summary>
        private void InitData()
        {
            TimeZoneIndex = Const.GetTimeZoneIndex(TimerSettings.TimeZone);
            // IndexOf returns -1 when the stored native name is not in the list.
            LanguageIndex = LanguageList.IndexOf(TimerSettings.Language.NativeName);
            FirmwareDevices = new FirmwareDevices(SelectedTimer);
            OnPropertyChanged(nameof(ServerFirmwareVersion));
        }

        /// <summary>
        /// Only flips the stored flag; it raises no change notification or HasChanged here.
        /// </summary>
        private void HandleTime24HModusCommand()
        {
            TimerSettings.Time24hMode = !TimerSettings.Time24hMode;
        }

        /// <summary>
        /// True when no channel's ServiceHourCounter lies outside NEXT_SERVICE_MIN to
        /// NEXT_SERVICE_MAX, both ends allowed, and also true when Channels is null.
        /// </summary>
        public bool AreChannelPropertiesValid()
        {
            var isChannelValid =
                    SelectedTimer.TimerSettings.Channels?.FirstOrDefault(x =>
                        x.ServiceHourCounter < Welnodex.V16.Core.Interfaces.Utils.Definitions.Const.NEXT_SERVICE_MIN ||
                        x.ServiceHourCounter > Welnodex.V16.Core.Interfaces.Utils.Definitions.Const.NEXT_SERVICE_MAX) == null
                ;
            return isChannelValid;
        }

        /// <summary>
        /// Lets the page make the picker read BacklightIndex again without changing it.
        /// </summary>
        public void UpdateSelectedBacklightIndex()
        {
            OnPropertyChanged(nameof(BacklightIndex));
        }

        /// <summary>
        /// Asks for location permission, then reads the position if geolocation is enabled;
        /// otherwise it tells the permission handler a restart is needed and refreshes the GPS
        /// bindings.
        /// </summary>
        private async void HandleSearchPositionCommand()
        {
            try
            {
                DependencyService.Get<IPermissionHandler>()
                    .GetLocationPermissionForGPS();
                if (_geolocator.IsGeolocationEnabled)
                {
                    IsGPSSearchInProgress = true;

                    // Passes 5000 as the timeout; on timeout or failure the exception lands in the
                    // catch, which clears the in-progress flag.
                    var position = await _geolocator.GetPositionAsync(5000);

                    // Coordinates are applied only if geolocation is still available after the
                    // lookup; Longitude goes first, and each setter applies its own rounding and
                    // tolerance.
                    if (_geolocator.IsGeolocationAvailable)
                    {
                        Longitude = position.Longitude;
                        Latitude = position.Latitude;
                    }

                    // This flag is reset on the success path and again in the catch, so the button
                    // reappears after any failure.
                    IsGPSSearchInProgress = false;
                }
                else
                {
                    DependencyService.Get<IPermissionHandler>()
                        .RestartRequiredAfterGPSActivation();
                    OnPropertyChanged(nameof(ShowGPSSearchingButton));
                    OnPropertyChanged(nameof(IsGPSAvailable));
                    OnPropertyChanged(nameof(IsGPSSearchInProgress));
                }
            }
            catch (Exception exception)
            {
                IsGPSSearchInProgress = false;
                Logger.Write(Level.ERROR,
                    "Error: " + exception.Message + " | StackTrace: " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Returns true once the share request completes and false, with a logged error, if saving
        /// or sharing throws.
        /// </summary>
        public async Task<bool> ExportAstro()
        {
            try
            {
                // The file goes to the app cache directory and is named from the translated word
                // "astro" and the selected year, for example astro_2024.csv in English.
                var cacheDir = FileSystem.CacheDirectory;
                var filename = Localisation.Translate("astro") + "_" +
                               SelectedYear.ToString() + ".csv";

                var pathToFile = Path.Combine(cacheDir, filename);

                var headerTitles = new[]
                {
                    Localisation.Translate("date"),
                    Localisation.Translate("sunrise"),
                    Localisation.Translate("sunset")
                };

                // The data service writes the CSV for the chosen year using the translated date,
                // sunrise and sunset headers and the current settings.
                DataService.SaveAstro(pathToFile, SelectedYear, headerTitles, TimerSettings);
                await Share.RequestAsync(LayoutHelper.ShareFileRequest(Localisation.Translate("exportAstro"), pathToFile));
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteWithDetails(Level.ERROR, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The command parameter is the channel's position in Channels, offset included; a null
        /// parameter does nothing.
        /// </summary>
        private void HandleResetActualHourCounterCommand(object obj)
        {
            if (obj != null)
            {
                var channelIdWithOffset = (int)obj;
                // The actual counter is cleared and the reset flag set together, so the counter
                // reset is marked for the channel alongside the zeroed value.
                SelectedTimer.TimerSettings.Channels[channelIdWithOffset].ServiceHourCounterActual = 0;
                SelectedTimer.TimerSettings.Channels[channelIdWithOffset].ResetServiceHourCountActual = true;
                TimerSettings.UpdateChannels();
                OnPropertyChanged(nameof(Channels));
            }
        }

        /// <summary>
        /// Reads one channel's state from the timer through the selected LAN gateway and writes
        /// relay status, time of update and state into that channel.
        /// </summary>
        private async void HandleChannelStateQuery(object obj)
        {
            // Returns at once when the gateway is online through AWS but not on the LAN.
            if (SelectedLanGateway != null && SelectedLanGateway.AwsOnlineState &&
                !SelectedLanGateway.LanOnlineState)
            {
                return; // cant handle transfers via AWS, only direct LAN
            }

            if (obj != null)
            {
                var channelIdWithOffset = (int)obj;
                // The gateway must have a non-empty network address; a missing gateway also takes
                // the "noIpAdr" alert path.
                if (!string.IsNullOrEmpty(SelectedLanGateway?.NetConfig.GetAddress()))
                {
                    // The stored gateway PIN is used and the temporary PIN only when the stored
                    // one is null or empty.
                    var pin = string.IsNullOrEmpty(SelectedLanGateway.Pin)
                        ? SelectedLanGateway.TemporaryPin
                        : SelectedLanGateway.Pin;

                    // The timer is addressed by its SystemCount on the gateway and by the channel
                    // position.
                    var result = await ConnectionManagerMobile.ConnectionManager.LanConnection.ReceiveChannelState(
                        SelectedLanGateway.NetConfig.GetAddress(),
                        SelectedLanGateway.NetConfig.Port, SelectedLanGateway.NetConfig.MacAddress, pin,
                        SelectedTimer.SystemCount, channelIdWithOffset);

                    if (result.Successful)
                    {
                        var state = result.Result as ChannelState;
                        // Indexes TimerSettings.Channels, whose positions include the offset.
                        TimerSettings.Channels[channelIdWithOffset].RelaisStatus = state.Relais;
                        TimerSettings.Channels[channelIdWithOffset].LastStateUpdate =
                            DateTime.Now.ToString("g", CultureInfo.CurrentCulture);
                        TimerSettings.Channels[channelIdWithOffset].State = state.Type;
                        TimerSettings.UpdateChannels();
                        OnPropertyChanged(nameof(Channels));
                    }
                    else
                    {
                        await DependencyService.Get<IMessage>()
                            .LongAlert(Localisation.Translate("failedToReadData"));
                    }
                }
                else
                {
                    await DependencyService.Get<IMessage>()
                        .LongAlert(Localisation.Translate("noIpAdr"));
                }
            }
        }

        /// <summary>
        /// The four state commands differ only in the ChannelStateType they pass on.
        /// </summary>
        private void HandleAutoChannelState(object obj)
        {
            HandleChannelState(obj, ChannelStateType.Auto);
        }

        private void HandleOverrideChannelState(object obj)
        {
            HandleChannelState(obj, ChannelStateType.Override);
        }

        private void HandleFixOnChannelState(object obj)
        {
            HandleChannelState(obj, ChannelStateType.FixOn);
        }

        private void HandleFixOffChannelState(object obj)
        {
            HandleChannelState(obj, ChannelStateType.FixOff);
        }

        /// <summary>
        /// Sends the requested state for one channel through the gateway and stores it locally only
        /// after a successful reply; AWS-only, missing-address and failure cases mirror
        /// HandleChannelStateQuery.
        /// </summary>
        private async void HandleChannelState(object obj, ChannelStateType type)
        {
            if (SelectedLanGateway != null && SelectedLanGateway.AwsOnlineState &&
                !SelectedLanGateway.LanOnlineState)
            {
                return; // cant handle transfers via AWS, only direct LAN
            }

            if (obj != null)
            {
                var channelIdWithOffset = (int)obj;
                if (!string.IsNullOrEmpty(SelectedLanGateway?.NetConfig.GetAddress()))
                {
                    var pin = string.IsNullOrEmpty(SelectedLanGateway.Pin)
                        ? SelectedLanGateway.TemporaryPin
                        : SelectedLanGateway.Pin;

                    // SystemCount and the channel position are sent as strings here, unlike in
                    // ReceiveChannelState.
                    var result = await ConnectionManagerMobile.ConnectionManager.LanConnection.SendChannelState(
                        SelectedLanGateway, pin,
                        SelectedTimer.SystemCount.ToString(), channelIdWithOffset.ToString(), type);
                    if (result.Successful)
                    {
                        SelectedTimer.TimerSettings.Channels[channelIdWithOffset].State = type;
                    }
                    else
                    {
                        await DependencyService.Get<IMessage>()
                            .LongAlert(Localisation.Translate("failedTransmissions"));
                    }
                }
                else
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("noIpAdr"));
                }
            }

            // Runs on every path except the AWS-only early return, including a null parameter or a
            // failed send, so the channel list is refreshed each time.
            TimerSettings.UpdateChannels();
            OnPropertyChanged(nameof(Channels));
        }
    }
}
