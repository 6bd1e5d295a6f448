/*
 * Edits the selected gateway's settings: name, language, time zone, backlight, daylight-saving
 * mode and dates, first weekday, 24-hour mode and GPS position. It can also export sunrise and
 * sunset times as CSV. Almost every property reads and writes through
 * DataService.SelectedLanGateway.LanGatewaySettings, so edits change the shared gateway object
 * immediately, and most getters need a selected gateway with settings. The constructor runs
 * InitData, records the starting name and fills the year list. It also takes optional receive and
 * send delegates from the page parameters. A GPS lookup through the IGeolocator dependency service
 * feeds Latitude and Longitude, which round their input and ignore small changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Unity;
using XLabs.Platform.Services.Geolocation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TimeZone = Welnodex.V16.Core.Base.TimeZone;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;
using DataHelper = Welnodex.V16.Core.Base.Helper.DataHelper;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class LanGatewaySettingsViewModel: BaseViewModel
    {

        private readonly ConnectionManagerMobile _connectionManager;
        /// <summary>
        /// Resolved when the field is initialised, so the geolocator is available before the
        /// constructor body runs.
        /// </summary>
        private readonly IGeolocator _geolocator = DependencyService.Get<IGeolocator>();
        private readonly string _oldLanGatewayName;
        private int _backlightIndex;
        private FileSystemService _fileSystem;
        private bool _gpsInProgress;
        private ICommand _searchPositionCommand;
        private int _selectedLanguage;
        private int _selectedYear;
        private ICommand _time24ModusComand;
        private int _timeZoneIndex;

        /// <summary>
        /// The base class receives null parameters, but this constructor reads
        /// parameters.Parameters directly, so the argument itself must not be null.
        /// </summary>
        public LanGatewaySettingsViewModel(IUnityContainer container, IDataService dataService,
            FormParameters parameters) : base(container, dataService, null)
        {
            // This runs first, before _connectionManager is assigned, and it touches only the
            // settings and the server firmware version.
            InitData();
            _connectionManager = ConnectionManagerMobile.Instance;
            // Captured once at construction. It is empty when no gateway is selected.
            _oldLanGatewayName = SelectedLanGateway != null ? LanGatewayName : string.Empty;

            // Lists the 100 years from 2018 through 2117. SelectedYear starts at today's year.
            YearsList = Enumerable.Range(2018, 100).ToList().ToList();
            SelectedYear = DateTime.Today.Year;
            _fileSystem = new FileSystemService();

            // Removing before adding keeps at most one subscription of this handler on the data
            // service.
            DataService.PropertyChanged -= DataServiceOnPropertyChanged;
            DataService.PropertyChanged += DataServiceOnPropertyChanged;
            
            if (parameters.Parameters.ContainsKey(PageParameter.Action))
            {
                // Both delegates take a string and return Task<bool>. Each stays null when its key
                // is absent from the parameters.
                ReceiveSettingsAction = (Func<string, Task<bool>>)parameters.Parameters[PageParameter.Action];
            }    
            
            if (parameters.Parameters.ContainsKey(PageParameter.SecondAction))
            {
                SendSettingsAction = (Func<string, Task<bool>>)parameters.Parameters[PageParameter.SecondAction];
            }    
        }

        internal Func<string, System.Threading.Tasks.Task<bool>> ReceiveSettingsAction { get; }

        internal Func<string, System.Threading.Tasks.Task<bool>> SendSettingsAction { get; }

        public int SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear != value)
                {
                    _selectedYear = value;
                    OnPropertyChanged("SelectedYear");
                }
            }
        }

        public List<int> YearsList { get; }

        public int SelectedLanguage
        {
            // Returns -1 when the current language is not in TimerLanguages.
            get => Languages.Instance.TimerLanguages.IndexOf(LanGatewaySettings.Language);
            set
            {
                if (SelectedLanguage != value)
                {
                    _selectedLanguage = value;
                    // The picker shows LanguageList (NativeTimerLanguages) but the index is
                    // applied to TimerLanguages, so both lists must share one order.
                    LanGatewaySettings.Language = Languages.Instance.TimerLanguages[_selectedLanguage];    

                    OnPropertyChanged("SelectedLanguage");
                }
            }
        }

        public List<string> LanguageList => Languages.Instance.NativeTimerLanguages;

        public string ServerFirmwareVersion
        {
            get
            {
                string serverFirmwareVersion;
                try
                {
                    serverFirmwareVersion = ApplicationContext.Instance.FirmwareLanGateway.ServerFirmwareVersion;
                    // A server value of "-1" is shown as the translated "unavailable" text.
                    serverFirmwareVersion = serverFirmwareVersion.Equals("-1") ? Localisation.Translate("unavailable") : serverFirmwareVersion ;
                }
                catch (Exception)
                {
                    // Any failure while reading the value, for example a missing firmware object,
                    // also yields "unavailable".
                    serverFirmwareVersion = Localisation.Translate("unavailable");
                }

                return serverFirmwareVersion;
            }
        }

        public string LastSync => GetLastSync(SelectedLanGateway?.LastSync);

        public ILanGateway SelectedLanGateway => DataService.SelectedLanGateway;

        public ILanGatewaySettings LanGatewaySettings => SelectedLanGateway?.LanGatewaySettings;

        #region public

        public string LanGatewayName
        {
            get => SelectedLanGateway?.Name;
            set
            {
                if (LanGatewayName != value || LanGatewayName.Length == 0 || LanGatewayName == null ||
                    LanGatewayName == "Unknown Name")
                {
                    if (SelectedLanGateway != null)
                    {
                        // Invalid characters are removed first, and the 15-character limit applies
                        // to the cleaned value.
                        value = WelnodexCharacterHelper.RemoveInvalidWelnodexChars(value);
                        // A cleaned value of 20 characters such as "Garden gateway north" selects
                        // case 1 and is cut to "Garden gateway " (15 characters, including the
                        // trailing space). Shorter values are stored unchanged.
                        var result = value.Length > 15
                            ? 1
                            : 2;
                        switch (result)
                        {
                            case 1:
                                SelectedLanGateway.Name = value.Substring(0, 15);
                                break;
                            case 2:
                                SelectedLanGateway.Name = value;
                                break;
                            default:
                                var oldName =
                                    WelnodexCharacterHelper.RemoveInvalidWelnodexChars(_oldLanGatewayName);
                                if (oldName == null || oldName == "" ||
                                    oldName == "Unknown Name")
                                {
                                    var serialNumber = SelectedLanGateway.SerialNumber.Length >= 4
                                        ? SelectedLanGateway.SerialNumber.Substring(
                                            SelectedLanGateway.Name.Length - 4, 4)
                                        : "";
                                    SelectedLanGateway.Name = "LanGateWay " + serialNumber;
                                }
                                else
                                {
                                    SelectedLanGateway.Name = oldName;
                                }

                                break;
                        }

                        OnPropertyChanged(nameof(LanGatewayName));
                        // Marks the settings as changed, so the gateway must have settings. Apart
                        // from the daylight-saving mode, no other setter here sets HasChanged.
                        SelectedLanGateway.LanGatewaySettings.HasChanged = true;
                    }
                }
            }
        }


        public int TimeZoneIndex
        {
            // Returns -1 when the stored time zone is missing from Const.TimeZones.
            get => Const.TimeZones.IndexOf(LanGatewaySettings.TimeZone);
            set
            {
                // This compares against the value computed by the getter; _timeZoneIndex is only a
                // copy and is never read.
                if (TimeZoneIndex != value)
                {
                    _timeZoneIndex = value;
                    LanGatewaySettings.TimeZone = Const.TimeZones[_timeZoneIndex];
                    OnPropertyChanged(nameof(TimeZoneIndex));
                }
            }
        }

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
                        var backlight = Const.BacklightStates.ElementAt(value).Value;
                        // Unlike the details view model, this does not check for null settings, so
                        // they must exist whenever an index other than -1 is set.
                        if (LanGatewaySettings.DisplayLight != backlight)
                        {
                            LanGatewaySettings.DisplayLight = backlight;
                        }
                    }

                    OnPropertyChanged(nameof(BacklightIndex));
                }
            }
        }

        public int DaylightSavingTimeIndex
        {
            get => (int) LanGatewaySettings.DaylightSavingTime.Mode;
            set
            {
                // The picker index is cast directly to DaylightSavingTimeMode, so the picker order
                // must match the enum values.
                var result = (DaylightSavingTimeMode) value;
                if (LanGatewaySettings.DaylightSavingTime.Mode != result)
                {
                    LanGatewaySettings.DaylightSavingTime.Mode = result;
                    OnPropertyChanged(nameof(DaylightSavingTimeIndex));
                    LanGatewaySettings.HasChanged = true;
                    // IsTimeSwitchFromTypeManuel depends on this mode, so it is re-announced with
                    // it.
                    OnPropertyChanged(nameof(IsTimeSwitchFromTypeManuel));
                }
            }
        }

        public string DateFormat => "dd / MMMM ";

        public DateTime FixedDateWinter
        {
            get => DataHelper.DateWithCurrentYear(LanGatewaySettings.DaylightSavingTime.FixedDateWinter);
            set
            {
                // Both the stored value and the incoming value pass through
                // DataHelper.DateWithCurrentYear, so the comparison and the write use the same
                // normalisation.
                if (FixedDateWinter != DataHelper.DateWithCurrentYear(value))
                {
                    LanGatewaySettings.DaylightSavingTime.FixedDateWinter = DataHelper.DateWithCurrentYear(value);
                    OnPropertyChanged(nameof(FixedDateWinter));
                }
            }
        }

        public DateTime FixedDateSummer
        {
            get => DataHelper.DateWithCurrentYear(LanGatewaySettings.DaylightSavingTime.FixedDateSummer);
            set
            {
                if (FixedDateSummer != DataHelper.DateWithCurrentYear(value))
                {
                    LanGatewaySettings.DaylightSavingTime.FixedDateSummer = DataHelper.DateWithCurrentYear(value);
                    OnPropertyChanged(nameof(FixedDateSummer));
                }
            }
        }


        public int FirstWeekdayIndex
        {
            get => LanGatewaySettings.FirstDayOfWeek;
            set
            {
                if (LanGatewaySettings.FirstDayOfWeek != value)
                {
                    LanGatewaySettings.FirstDayOfWeek = value;
                    OnPropertyChanged(nameof(FirstWeekdayIndex));
                }
            }
        }

        public ICommand Time24HModusCommand =>
            _time24ModusComand ?? (_time24ModusComand = new Command(HandleTime24HModusCommand));

        /// <summary>
        /// True only for ManualStart and ManualStartEnd.
        /// </summary>
        public bool IsTimeSwitchFromTypeManuel =>
            new List<int>
            {
                (int) DaylightSavingTimeMode.ManualStart,
                (int) DaylightSavingTimeMode.ManualStartEnd
            }.Contains(DaylightSavingTimeIndex);

        public TimeZone[] TimeZones { get; set; }
        
        
        public ICommand SearchPositionCommand =>
        _searchPositionCommand ?? (_searchPositionCommand = new Command(HandleSearchPositionCommand));

    public double Latitude
        {
            // Reads 0 when there are no settings or no GPS data.
            get => LanGatewaySettings?.Gps?.Latitude ?? default(double);
            set
            {
                // The value is rounded first and written only when it differs from the stored
                // value by more than TOLERANCE. If the rounded value is 48.205 and 48.20 is
                // stored, the gap of 0.005 is not above 0.01, so nothing changes.
                var latitude = Math.Round(value, Core.Interfaces.Utils.Definitions.Const.GEO_COORDINATES_DECIMAL_PLACES, MidpointRounding.AwayFromZero);
                // When no GPS object exists, the value is dropped silently and no change is
                // announced.
                if (LanGatewaySettings?.Gps != null && (Math.Abs(LanGatewaySettings.Gps.Latitude - latitude) > TOLERANCE))
                {
                    LanGatewaySettings.Gps.Latitude = latitude;
                    OnPropertyChanged(nameof(Latitude));
                }
            }
        }

        public double Longitude
        {
            get => LanGatewaySettings?.Gps?.Longitude ?? default(double);
            set
            {
                // Uses the same rounding and tolerance rule as Latitude.
                var longitude = Math.Round(value, Core.Interfaces.Utils.Definitions.Const.GEO_COORDINATES_DECIMAL_PLACES, MidpointRounding.AwayFromZero);
                if (LanGatewaySettings?.Gps != null && (Math.Abs(LanGatewaySettings.Gps.Longitude - longitude) >
                                                        TOLERANCE))
                {
                    LanGatewaySettings.Gps.Longitude = longitude;
                    OnPropertyChanged(nameof(Longitude));
                }
            }
        }

        /// <summary>
        /// This 0.01 threshold applies to both coordinates.
        /// </summary>
        public double TOLERANCE => 0.01;
        public bool IsGPSAvailable => _geolocator.IsGeolocationEnabled;

        public bool IsGPSSearchInProgress
        {
            get { return _gpsInProgress; }
            set
            {
                if (IsGPSSearchInProgress != value)
                {
                    _gpsInProgress = value;
                    OnPropertyChanged(nameof(IsGPSSearchInProgress));
                    OnPropertyChanged(nameof(IsGPSAvailable));
                }
            }
        }
        

        #endregion

        private void DataServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DataService.SelectedLanGateway)))
            {
                OnPropertyChanged(nameof(SelectedLanGateway));
            }
        }

        private string GetLastSync(DateTime? lastSync)
        {
            // Returns "-" for a missing value or any year below 1000.
            if (!lastSync.HasValue || lastSync.Value.Year < 1000)
            {
                return "-";
            }

            // A year of exactly 1234 shows the translated "neverUpdated" text. Any other date uses
            // DateTime.ToString in the current culture.
            if (lastSync.Value.Year == 1234)
            {
                return Localisation.Translate("neverUpdated");
            }

            return lastSync.Value.ToString();
        }

        private void InitData()
        {
            if (LanGatewaySettings != null)
            {
                // Skipped when no settings exist. When the index from Const.GetTimeZoneIndex
                // matches the current lookup, the setter writes nothing.
                TimeZoneIndex = Const.GetTimeZoneIndex(LanGatewaySettings.TimeZone);
            }

            OnPropertyChanged(nameof(ServerFirmwareVersion));
        }

        public void UpdateSelectedBacklightIndex()
        {
            // Re-announces the index so bindings read it again, without changing its value.
            OnPropertyChanged(nameof(BacklightIndex));
        }


        private void HandleTime24HModusCommand()
        {
            LanGatewaySettings.Time24hMode = !LanGatewaySettings.Time24hMode;
        }
        
        /// <summary>
        /// Because this is async void, the command's caller never sees its errors; the catch below
        /// logs them.
        /// </summary>
        private async void HandleSearchPositionCommand()
        {
            try
            {
                DependencyService.Get<IPermissionHandler>().GetLocationPermissionForGPS();

                if (_geolocator.IsGeolocationEnabled)
                {
                    IsGPSSearchInProgress = true;
                    // Waits up to 5000 ms for a position. If that throws, the catch below runs and
                    // clears IsGPSSearchInProgress.
                    var position = await _geolocator.GetPositionAsync(5000, CancellationToken.None);

                    // The position is applied only when geolocation is still available after the
                    // lookup. Longitude and Latitude go through their setters, so rounding and
                    // tolerance apply.
                    if (_geolocator.IsGeolocationAvailable)
                    {
                        Longitude = position.Longitude;
                        Latitude = position.Latitude;
                    }

                    IsGPSSearchInProgress = false;
                }
                else
                {
                    // When geolocation is disabled, the user is told a restart is needed, and both
                    // GPS flags are re-announced so the view updates.
                    DependencyService.Get<IPermissionHandler>().RestartRequiredAfterGPSActivation();
                    OnPropertyChanged(nameof(IsGPSAvailable));
                    OnPropertyChanged(nameof(IsGPSSearchInProgress));
                }
            }
            catch (Exception exception)
            {
                IsGPSSearchInProgress = false;
                Logger.Write(Level.Error, $"Error: {exception}");
            }
        }

        public async Task<bool> ExportAstro()
        {
            try
            {
                // The file goes into the app cache directory and is named after the translated
                // "astro" text and the selected year.
                var exportPath = FileSystem.CacheDirectory;
                var fileName = $"{Localisation.Translate("astro")}_{SelectedYear.ToString()}.csv";
                var filePath = Path.Combine(exportPath, fileName);
                
                string[] header = { Localisation.Translate("date"),Localisation.Translate("sunrise"), Localisation.Translate("sunset") };
                // The header row holds the translated date, sunrise and sunset titles. The data
                // service writes the rows for SelectedYear using these settings.
                DataService.SaveAstro(filePath, SelectedYear, header, LanGatewaySettings); 
                
                // Opens the platform share sheet for the written file, and returns true once that
                // request completes.
                await Share.RequestAsync(LayoutHelper.ShareFileRequest(Localisation.Translate("exportAstro"), filePath));
                return true;
            }
            catch (Exception e)
            {
                // Any failure while writing or sharing is logged and reported as false.
                Logger.WriteWithDetails(Level.Error, e.Message);
                return false;
            }
        }
    }
}
