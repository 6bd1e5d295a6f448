/*
 * Binds the application settings page to the shared settings object taken from ApplicationContext
 * in the constructor. Most setters compare against the current value, write through to Settings
 * and raise OnPropertyChanged. After construction, the override saves the whole settings object
 * for each persisted name. The commands are created lazily and cached: three toggle colour picker
 * visibility, one runs an asynchronous GPS lookup that feeds the coordinate setters, and one logs
 * out. DeleteUser calls the cloud connection and reuses the logout path only when the server
 * reports success.
 */
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Unity;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;
using DataHelper = Welnodex.V16.Core.Base.Helper.DataHelper;

namespace Welnodex.V16.Mobile.ViewModels
{
    /// <summary>
    /// Holds no copy of the values: each persisted property reads and writes Settings directly.
    /// Replacing Settings therefore changes what every binding sees without raising any
    /// notification.
    /// </summary>
    public class ApplicationSettingsViewModel : BaseViewModel
    {
        #region properties

        /// <summary>
        /// Stays false for the whole constructor and is never reset, so it marks the point after
        /// which change notifications start saving.
        /// </summary>
        private readonly bool _initComplete;
        /// <summary>
        /// Resolved once when the object is created. IsGPSAvailable and ResetGeoPosition both query
        /// this same instance.
        /// </summary>
        private readonly IGeolocator _geolocator = DependencyService.Get<IGeolocator>();

        /// <summary>
        /// Cached index into Const.TimeZones. The TimeZoneIndex getter returns only this field, so
        /// it is correct only after the constructor has derived it from Settings.TimeZone.
        /// </summary>
        private int _timeZoneIndex;
        private int _backlightIndex;
        private int _selectedLanguage;
        private string _geoPositionSearchingText;
        private bool _showOnColorPicker;
        private bool _showOffColorPicker;
        private bool _showRandomColorPicker;
        /// <summary>
        /// Holds "1" or "2" once UpdateColorPickerSize has run, and null before that.
        /// </summary>
        private string _columnSpanColorPicker;
        private bool _gpsInProgress;

        private ICommand _changeRandomColor;
        private ICommand _changeOnColor;
        private ICommand _changeOffColor;
        private ICommand _searchPositionCommand;
        private ICommand _logoutCommand;

        public bool LanguageChanged;

        private string GeoPositionSearchingText
        {
            get => _geoPositionSearchingText;
            set
            {
                if (GeoPositionSearchingText != value)
                {
                    _geoPositionSearchingText = value;
                    OnPropertyChanged(nameof(GeoPositionSearchingText));
                }
            }
        }

        public int DaylightSavingTimeIndex
        {
            // The picker index is the enum's numeric value, so the picker entries must follow the
            // numbering of DaylightSavingTimeMode.
            get => (int)Settings.DaylightSavingTime.Mode;
            set
            {
                DaylightSavingTimeMode newValue = (DaylightSavingTimeMode)value;
                // Changing the mode also refreshes IsTimeSwitchFromTypeManuel, which depends on
                // the index through ManualCalibrationModes.
                if (Settings.DaylightSavingTime.Mode != newValue)
                {
                    Settings.DaylightSavingTime.Mode = newValue;
                    OnPropertyChanged(nameof(DaylightSavingTimeIndex));
                    OnPropertyChanged(nameof(IsTimeSwitchFromTypeManuel));
                }
            }
        }

        /// <summary>
        /// Shows day and full month name without a year, which matches the fixed dates being
        /// normalised to the current year.
        /// </summary>
        public string DateFormat => "dd / MMMM";

        public DateTime FixedDateWinter
        {
            // The getter and setter both normalise to the current year, so only day and month
            // matter and comparisons do not depend on the stored year.
            get => DataHelper.DateWithCurrentYear(Settings.DaylightSavingTime.FixedDateWinter);
            set
            {
                if (FixedDateWinter != DataHelper.DateWithCurrentYear(value))
                {
                    Settings.DaylightSavingTime.FixedDateWinter = DataHelper.DateWithCurrentYear(value);
                    OnPropertyChanged(nameof(FixedDateWinter));
                }
            }
        }

        public DateTime FixedDateSummer
        {
            // Same rule as FixedDateWinter: choosing the same day and month in another year
            // compares equal after normalising, so nothing is raised or saved.
            get => DataHelper.DateWithCurrentYear(Settings.DaylightSavingTime.FixedDateSummer);
            set
            {
                if (FixedDateSummer != DataHelper.DateWithCurrentYear(value))
                {
                    Settings.DaylightSavingTime.FixedDateSummer = DataHelper.DateWithCurrentYear(value);
                    OnPropertyChanged(nameof(FixedDateSummer));
                }
            }
        }

        public double Latitude
        {
            get => Settings.GeoData.Latitude;
            set
            {
                // Rounded before comparing, so the stored value keeps
                // GEO_COORDINATES_DECIMAL_PLACES decimals. A change of 0.01 or less, the
                // TOLERANCE, is dropped without a save.
                var newValue = Math.Round(value, Welnodex.V16.Core.Interfaces.Utils.Definitions.Const.GEO_COORDINATES_DECIMAL_PLACES, MidpointRounding.AwayFromZero);

                // Example: a stored 47.30 and a rounded 47.305 differ by 0.005, so the change is
                // dropped; 47.32 differs by 0.02, so it is stored and saved.
                if (Math.Abs(Settings.GeoData.Latitude - newValue) > TOLERANCE)
                {
                    Settings.GeoData.Latitude = newValue;
                    OnPropertyChanged(nameof(Latitude));
                }
            }
        }

        public double Longitude
        {
            get => Settings.GeoData.Longitude;
            set
            {
                // Rounded the same way as Latitude and compared against the same TOLERANCE.
                var newValue = Math.Round(value, Welnodex.V16.Core.Interfaces.Utils.Definitions.Const.GEO_COORDINATES_DECIMAL_PLACES, MidpointRounding.AwayFromZero);

                if (Math.Abs(Settings.GeoData.Longitude - newValue) > TOLERANCE)
                {
                    Settings.GeoData.Longitude = newValue;
                    OnPropertyChanged(nameof(Longitude));
                }
            }
        }

        /// <summary>
        /// The one threshold for both coordinate setters. It is applied to the already rounded
        /// value.
        /// </summary>
        public double TOLERANCE => 0.01;

        public int TimeZoneIndex
        {
            get => _timeZoneIndex;
            set
            {
                // The value must be a valid index into Const.TimeZones, because the setter looks
                // up the time zone by it right after caching it.
                if (TimeZoneIndex != value)
                {
                    _timeZoneIndex = value;
                    Settings.TimeZone = Const.TimeZones[_timeZoneIndex];
                    OnPropertyChanged(nameof(TimeZoneIndex));
                }
            }
        }

        public int FirstDayOfWeekIndex
        {
            // Stored as a plain int in Settings, without a lookup table.
            get => Settings.FirstDayOfWeek;
            set
            {
                if (Settings.FirstDayOfWeek != value)
                {
                    Settings.FirstDayOfWeek = value;
                    OnPropertyChanged(nameof(FirstDayOfWeekIndex));
                }
            }
        }

        public int BacklightIndex
        {
            // The getter and setter use different helper calls: the getter maps seconds to an
            // index, and the setter passes the index to GetBacklightStateBySeconds.
            get => LayoutHelper.GetBacklightStateIndexBySeconds(Settings.DisplayLightSwitchOff);
            set
            {
                // Compared against the getter, which derives the index from the stored seconds,
                // so the comparison does not depend on the cached _backlightIndex.
                if (BacklightIndex != value)
                {
                    _backlightIndex = value;
                    Settings.DisplayLightSwitchOff = LayoutHelper.GetBacklightStateBySeconds(value);
                    OnPropertyChanged(nameof(BacklightIndex));
                }
            }
        }

        public int SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                // The index selects from Languages.Instance.AppLanguages, while the picker shows
                // LanguageList from NativeAppLanguages. Both lists must therefore keep the same
                // order.
                if (SelectedLanguage != value)
                {
                    _selectedLanguage = value;
                    Settings.Language = Languages.Instance.AppLanguages[_selectedLanguage];
                    OnPropertyChanged(nameof(SelectedLanguage));
                    // The setter changes Settings.Language, and ShowLanguageAfterRestart is
                    // derived from it, so that flag is raised here too.
                    OnPropertyChanged(nameof(ShowLanguageAfterRestart));
                }
            }
        }

        public bool TimeSync
        {
            get => Settings.TimeSync;
            set
            {
                if (Settings.TimeSync != value)
                {
                    Settings.TimeSync = value;
                    OnPropertyChanged(nameof(TimeSync));
                }
            }
        }

        public bool Time24hMode
        {
            get => Settings.Time24hMode;
            set
            {
                if (Settings.Time24hMode != value)
                {
                    Settings.Time24hMode = value;
                    OnPropertyChanged(nameof(Time24hMode));
                }
            }
        }

        public bool Notification
        {
            get => Settings.ShowNotification;
            set
            {
                if (Settings.ShowNotification != value)
                {
                    Settings.ShowNotification = value;
                    OnPropertyChanged(nameof(Notification));
                }
            }
        }

        /// <summary>
        /// Picker entries are the keys of Const.BacklightValues in that collection's key order. The
        /// chosen position is mapped to seconds by LayoutHelper.
        /// </summary>
        public List<string> BacklightValues => Enumerable.ToList(Const.BacklightValues.Keys);

        /// <summary>
        /// True when the current mode's numeric value is listed in Const.ManualCalibrationModes. It
        /// has no setter and is refreshed only by the DaylightSavingTimeIndex setter.
        /// </summary>
        public bool IsTimeSwitchFromTypeManuel => Const.ManualCalibrationModes.Contains(DaylightSavingTimeIndex);

        public List<string> LanguageList => Languages.Instance.NativeAppLanguages;

        /// <summary>
        /// Visibility flag flipped by ChangeOnColor. Its name is not in the save list, so toggling
        /// only notifies the view.
        /// </summary>
        public bool ShowOnColorPicker
        {
            get => _showOnColorPicker;
            set
            {
                if (ShowOnColorPicker != value)
                {
                    _showOnColorPicker = value;
                    OnPropertyChanged(nameof(ShowOnColorPicker));
                }
            }
        }

        public bool ShowOffColorPicker
        {
            get => _showOffColorPicker;
            set
            {
                if (ShowOffColorPicker != value)
                {
                    _showOffColorPicker = value;
                    OnPropertyChanged(nameof(ShowOffColorPicker));
                }
            }
        }

        public bool ShowRandomColorPicker
        {
            get => _showRandomColorPicker;
            set
            {
                if (ShowRandomColorPicker != value)
                {
                    _showRandomColorPicker = value;
                    OnPropertyChanged(nameof(ShowRandomColorPicker));
                }
            }
        }

        public ICommand ChangeOnColor
        {
            // Created on first read and cached. The setter allows a different command to replace
            // it.
            get => _changeOnColor ?? (_changeOnColor = new Command(HandleOnColorCommand));
            set => _changeOnColor = value;
        }

        public ICommand ChangeOffColor
        {
            get => _changeOffColor ?? (_changeOffColor = new Command(HandleOffColorCommand));
            set => _changeOffColor = value;
        }

        public ICommand ChangeRandomColor
        {
            get => _changeRandomColor ?? (_changeRandomColor = new Command(HandleRandomColorCommand));
            set => _changeRandomColor = value;
        }

        /// <summary>
        /// String rather than int, holding "1" or "2" from UpdateColorPickerSize.
        /// </summary>
        public string ColumnSpanColorPicker
        {
            get => _columnSpanColorPicker;
            set
            {
                if (ColumnSpanColorPicker != value)
                {
                    _columnSpanColorPicker = value;
                    OnPropertyChanged(nameof(ColumnSpanColorPicker));
                }
            }
        }

        public string ColorOnHex
        {
            // Whatever string is assigned is stored unchanged; this class does not check the hex
            // format. A real change is saved through OnPropertyChanged.
            get => Settings.ChartColorOn;
            set
            {
                if (ColorOnHex != value)
                {
                    Settings.ChartColorOn = value;
                    OnPropertyChanged(nameof(ColorOnHex));
                }
            }
        }

        public string ColorOffHex
        {
            get => Settings.ChartColorOff;

            set
            {
                if (ColorOffHex != value)
                {
                    Settings.ChartColorOff = value;
                    OnPropertyChanged(nameof(ColorOffHex));
                }
            }
        }

        public string ColorRandomHex
        {
            get => Settings.ChartColorRandom;

            set
            {
                if (ColorRandomHex != value)
                {
                    Settings.ChartColorRandom = value;
                    OnPropertyChanged(nameof(ColorRandomHex));
                }
            }
        }

        public string ColorAstroHex
        {
            get => Settings.ChartColorAstro;

            set
            {
                if (ColorAstroHex != value)
                {
                    Settings.ChartColorAstro = value;
                    OnPropertyChanged(nameof(ColorAstroHex));
                }
            }
        }

        public string ColorBackgroundHex
        {
            get => Settings.ChartColorBackground;

            set
            {
                if (ColorBackgroundHex != value)
                {
                    Settings.ChartColorBackground = value;
                    OnPropertyChanged(nameof(ColorBackgroundHex));
                }
            }
        }

        /// <summary>
        /// Uses the static object.Equals, so a null on either side does not throw. The value is
        /// true while Settings.Language differs from Languages.Instance.SelectedLanguage, which
        /// this class never changes.
        /// </summary>
        public bool ShowLanguageAfterRestart => !Equals(Settings.Language, Languages.Instance.SelectedLanguage);

        public ICommand SearchPositionCommand
        {
            // ResetGeoPosition is async void, so running this command returns before the position
            // search finishes.
            get => _searchPositionCommand ?? (_searchPositionCommand = new Command(ResetGeoPosition));
            set => _searchPositionCommand = value;
        }

        public ICommand LogoutCommand
        {
            // Getter-only and created lazily on first read, unlike the other commands, which can
            // be replaced.
            get => _logoutCommand ?? (_logoutCommand = new Command(Logout));
        }

        /// <summary>
        /// Assigned from ApplicationContext in the constructor and written back to it by
        /// SaveSettings before each explicit save.
        /// </summary>
        public IApplicationSettings Settings { get; set; }

        /// <summary>
        /// Read live from the geolocator on each get. It has no notification of its own, so
        /// IsGPSSearchInProgress and ResetGeoPosition raise it.
        /// </summary>
        public bool IsGPSAvailable => _geolocator.IsGeolocationEnabled;

        public bool IsGPSSearchInProgress
        {
            get => _gpsInProgress;
            set
            {
                if (IsGPSSearchInProgress != value)
                {
                    _gpsInProgress = value;
                    OnPropertyChanged(nameof(IsGPSSearchInProgress));
                    // Raised with the progress flag so bound views re-read the geolocator state
                    // whenever a search starts or ends.
                    OnPropertyChanged(nameof(IsGPSAvailable));
                }
            }
        }

        /// <summary>
        /// There is no equality guard, so every assignment saves and refreshes the login-derived
        /// properties.
        /// </summary>
        public bool IsAwsAllowed
        {
            get => Settings.IsAwsAllowed;
            set
            {
                Settings.IsAwsAllowed = value;
                OnPropertyChanged(nameof(IsAwsAllowed));
                OnPropertyChanged(nameof(ExistsLogin));
                OnPropertyChanged(nameof(LoginButtonSource));
            }
        }

        public string Username
        {
            get => Settings.Username;
            set
            {
                // There is no equality guard here. Because Username and ExistsLogin are both in
                // the save list, one assignment saves the settings twice.
                Settings.Username = value;
                OnPropertyChanged(nameof(Username));
                OnPropertyChanged(nameof(ExistsLogin));
                OnPropertyChanged(nameof(LoginButtonSource));
            }
        }

        /// <summary>
        /// A login counts only while cloud access is allowed and a username is set. Clearing either
        /// one switches the button image to the login source.
        /// </summary>
        public bool ExistsLogin => IsAwsAllowed && !string.IsNullOrEmpty(Username);

        /// <summary>
        /// Image source for the login button: the login image while no login exists, otherwise the
        /// change-user image.
        /// </summary>
        public string LoginButtonSource => !ExistsLogin ? ImageHelper.SOURCE_AWS_LOGIN : ImageHelper.SOURCE_AWS_CHANGE_USER;

        #endregion

        #region constructor

        public ApplicationSettingsViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters)
            : base(container, dataService, parameters)
        {
            // Must run before any property access, because every persisted property dereferences
            // Settings.
            Settings = ApplicationContext.Instance.Settings;
            // Sets the index first so that the later guard in TimeZoneIndex sees an equal value.
            // This assignment also writes Const.TimeZones[index] back into Settings.TimeZone.
            TimeZoneIndex = Const.GetTimeZoneIndex(Settings.TimeZone);

            _initComplete = true;
        }

        #endregion

        #region common properties/methods

        /// <summary>
        /// Saves the settings on every change of a persisted property. The constructor's own
        /// TimeZoneIndex assignment runs before _initComplete is set, so it does not trigger a
        /// save.
        /// </summary>
        public override void OnPropertyChanged(String name)
        {
            // Called before the init check, so views are notified during construction and for
            // names that are not saved.
            base.OnPropertyChanged(name);

            if (!_initComplete)
            {
                return;
            }

            // Names missing from this list, such as the picker visibility flags,
            // IsGPSSearchInProgress, LoginButtonSource and ShowLanguageAfterRestart, only notify.
            // Setting IsAwsAllowed raises both IsAwsAllowed and ExistsLogin, so it saves twice.
            switch (name)
            {
                case nameof(SelectedLanguage):
                case nameof(TimeZoneIndex):
                case nameof(DaylightSavingTimeIndex):
                case nameof(FixedDateSummer):
                case nameof(FixedDateWinter):
                case nameof(ColorOnHex):
                case nameof(ColorOffHex):
                case nameof(ColorRandomHex):
                case nameof(ColorAstroHex):
                case nameof(ColorBackgroundHex):
                case nameof(FirstDayOfWeekIndex):
                case nameof(TimeSync):
                case nameof(Notification):
                case nameof(Longitude):
                case nameof(Latitude):
                case nameof(BacklightIndex):
                case nameof(Time24hMode):
                case nameof(IsAwsAllowed):
                case nameof(Username):
                case nameof(ExistsLogin):
                // A string literal rather than nameof, so it also catches a notification raised
                // under that name from outside this class.
                case "SignedUp":
                    ApplicationContext.Instance.SaveApplicationSettings();
                    break;
            }
        }

        /// <summary>
        /// async void, so every exception is caught here and dropped. The finally block always
        /// clears the in-progress flag, which in turn refreshes IsGPSAvailable.
        /// </summary>
        private async void ResetGeoPosition()
        {
            try
            {
                // Set before the permission request, so the in-progress state is visible for the
                // whole lookup.
                IsGPSSearchInProgress = true;

                // Requests location permission before the enabled check below.
                DependencyService.Get<IPermissionHandler>().GetLocationPermissionForGPS();

                if (_geolocator.IsGeolocationEnabled)
                {
                    // Waits up to 5000 ms. The position is applied only if geolocation is still
                    // available after the wait.
                    var newPosition = await _geolocator.GetPositionAsync(5000, CancellationToken.None);

                    // A different geolocator property from the IsGeolocationEnabled check above.
                    // Both must be true before the fetched position is used.
                    if (_geolocator.IsGeolocationAvailable)
                    {
                        // Each coordinate goes through its rounding setter and is saved on its
                        // own.
                        Longitude = newPosition.Longitude;
                        Latitude = newPosition.Latitude;
                    }
                }
                else
                {
                    // Geolocation is off, so the user is told a restart is needed and the GPS
                    // bindings are refreshed.
                    DependencyService.Get<IPermissionHandler>().RestartRequiredAfterGPSActivation();
                    // Raised directly, because IsGPSSearchInProgress is still true here and its
                    // setter would not notify again.
                    OnPropertyChanged(nameof(IsGPSSearchInProgress));
                    OnPropertyChanged(nameof(IsGPSAvailable));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after success, failure or an exception, so the flag never stays set after a
                // search.
                IsGPSSearchInProgress = false;
            }
        }

        public void UpdateLanguagePicker()
        {
            // Raising SelectedLanguage also matches the save list, so this forces a save even
            // though no value changed.
            OnPropertyChanged(nameof(SelectedLanguage));
        }

        public void UpdateSelectedBacklightIndex()
        {
            // The getter re-derives the index from the stored seconds. Because BacklightIndex is
            // in the save list, this call also saves the settings.
            OnPropertyChanged(nameof(BacklightIndex));
        }

        /// <summary>
        /// The settings are stored only when the geo coordinates pass CheckGeoCoordinates, and the
        /// result reports whether they were.
        /// </summary>
        public bool SaveSettings()
        {
            bool resultSave = false;

            // On a failed check nothing is written to ApplicationContext here. Properties changed
            // earlier through setters have still already been saved by OnPropertyChanged.
            if (CheckFormParmeters())
            {
                // Puts the bound settings object back into the context before saving, so the
                // object bound here is the one stored.
                ApplicationContext.Instance.Settings = Settings;
                ApplicationContext.Instance.SaveApplicationSettings();
                resultSave = true;
            }

            return resultSave;
        }

        private bool CheckFormParmeters()
        {
            // Named in full because the DataHelper alias at the top of the file points to the Core
            // helper. The coordinate check lives in the Mobile helper.
            return Welnodex.V16.Mobile.Helper.DataHelper.CheckGeoCoordinates(Settings.GeoData);
        }

        #endregion

        #region private methods

        private void HandleOnColorCommand()
        {
            // Each picker toggles on its own, so opening one does not close another that is
            // already open.
            ShowOnColorPicker = !ShowOnColorPicker;
        }

        private void HandleOffColorCommand()
        {
            ShowOffColorPicker = !ShowOffColorPicker;
        }

        private void HandleRandomColorCommand()
        {
            ShowRandomColorPicker = !ShowRandomColorPicker;
        }

        public void UpdateColorPickerSize()
        {
            // Large devices give the picker one column, other devices two.
            ColumnSpanColorPicker = LayoutHelper.IsDeviceLargeDevice(FirmwareDevice) ? "1" : "2";
        }

        #endregion

        #region AWS methods

        private void Logout()
        {
            // Setting Username already triggers a save through OnPropertyChanged. SaveSettings
            // then stores the cleared password, unless the coordinates fail the check.
            Username = string.Empty;
            // Password has no bound property and raises no notification, so only the SaveSettings
            // call below stores the cleared value.
            Settings.Password = string.Empty;
            SaveSettings();
        }

        public async void DeleteUser(string password)
        {
            // The local login is cleared only after the server reports the deletion succeeded.
            // Otherwise the server message is shown and the credentials stay.
            ConnectionResult result = await ConnectionManagerMobile.Instance.ConnectionManager.AwsConnection.DeleteUser(Username, password);
            if (result.Successful)
            {
                // NotificationMessage and ErrorMessage come from the base view model, which
                // presumably shows them to the user.
                NotificationMessage = "User successfully deleted";
                Logout();
            }
            else
            {
                ErrorMessage = result.Message;
            }
        }

        #endregion

    }
}
