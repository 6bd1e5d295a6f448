/*
 * View models for the mobile forms: a LAN gateway list, PIN entry/set/change/remove for a gateway
 * or timer, login and sign-up, a notification page, privacy-policy acceptance, and a
 * switching-program list. Most take the shared IDataService through BaseViewModel and read and
 * write selections, current objects and persistence through it. Inputs arrive as a FormParameters
 * dictionary keyed by PageParameter. Device calls go through the ConnectionManagerMobile
 * singleton, and settings go through the ApplicationContext singleton. Property setters raise
 * OnPropertyChanged, and derived properties are re-raised by hand so that bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Unity;
using Xamarin.Forms;
using Const = Welnodex.V16.Core.Interfaces.Utils.Definitions.Const;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;
namespace Welnodex.V16.Mobile.ViewModels {
  #region Source: ./LanGatewayViewModel.cs

  /// <summary>
  /// Shows the data service's LAN gateway collection and passes list actions (delete, select,
  /// reset) straight through to DataService.
  /// </summary>
  public class LanGatewayViewModel : BaseViewModel {
    /// <summary>
    /// After UpdateLanGatewaysList runs, this field holds the same collection instance as
    /// DataService.LanGateways, so edits made through the service appear here.
    /// </summary>
    ObservableCollection<ILanGateway> _lanGatewaysList;

    public LanGatewayViewModel(IUnityContainer container, IDataService dataService,
      FormParameters parameters)
      : base(container, dataService, parameters) {
      // The list is filled during construction, so bindings already have data when the page first
      // appears.
      UpdateLanGatewaysList();
    }

    public string Copyright => ApplicationContext.Instance.CopyrightText;

    ObservableCollection<ILanGateway> AvailableLanGateways => DataService.LanGateways;

    public string NoDataImageSource => ImageHelper.SOURCE_TABLE_ADD_TEMPLATE;

    public string NoDataText => Localisation.Translate("noDataLanGateways");

    /// <summary>
    /// This is computed from the live collection and has no change notification of its own. Only
    /// UpdateLanGatewaysList raises it, so adding or removing gateways needs that call to refresh
    /// the empty-state view.
    /// </summary>
    public bool HasFormData => AvailableLanGateways.Count > 0;

    public ObservableCollection<ILanGateway> LanGatewaysList {
      get { return _lanGatewaysList; }
      set {
        _lanGatewaysList = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// The setter raises LanGatewaysList, but HasFormData is derived and has to be raised
    /// separately.
    /// </summary>
    public void UpdateLanGatewaysList() {
      Logger.Write(Level.Info, "LanGatewayViewModel->UpdateLanGatewaysList");
      LanGatewaysList = DataService.LanGateways;
      OnPropertyChanged(nameof(HasFormData));
    }

    /// <summary>
    /// Builds a new collection that holds the same gateway references. Adding or removing entries
    /// in the result leaves DataService's collection untouched. An empty source gives an empty
    /// collection.
    /// </summary>
    ObservableCollection<ILanGateway> GetLanGatewaysList() {
      var observableLanGateways = new ObservableCollection<ILanGateway>();
      foreach (var lanGateway in AvailableLanGateways) observableLanGateways.Add(lanGateway);

      return observableLanGateways;
    }

    public void ResetLastChangedInfo() {
      DataService.ResetLastChangedInfo();
    }

    public void DeleteLanGateway(Guid lanGatewayId) {
      DataService.DeleteLanGateway(lanGatewayId);
    }

    /// <summary>
    /// The lookup goes to the LanGatewayManager singleton, not to DataService.
    /// </summary>
    public ILanGateway GetLanGatewayById(Guid lanGatewayId) {
      return LanGatewayManager.Instance.GetLanGatewayById(lanGatewayId);
    }

    /// <summary>
    /// The selected timer is kept in DataService, where LanPinViewModel reads it back through
    /// SelectedTimer.
    /// </summary>
    public void SetSelectedTimer(Guid timerId) {
      DataService.SetSelectedTimer(timerId);
    }

    public void SetSelectedLanGateway(Guid lanGatewayId) {
      DataService.SetSelectedLanGateway(lanGatewayId);
    }
  }

  #endregion

  #region Source: ./LanPinViewModel.cs

  /// <summary>
  /// Runs one PIN operation on either the selected LAN gateway or the selected timer, chosen by
  /// SystemCount. It can also act only as a password check for a named gateway. Exactly one of the
  /// mode flags is set, from the Modus parameter.
  /// </summary>
  public class LanPinViewModel : BaseViewModel {
    bool _changePin;
    ConnectionManagerMobile _connectionManagerMobile;
    bool _enterPin;
    bool _isProcessing;
    ILanGateway _lanGateway;
    string _newPin;
    string _oldPin;
    /// <summary>
    /// Caller-supplied callback. In the check and gateway-enter paths its result becomes the result
    /// of VerifyPin. After a successful set or change it is called with an empty string.
    /// </summary>
    readonly Func<string, Task<bool>> _pinAction;
    bool _removePin;
    bool _setPin;
    bool _showKeepPin;
    int _systemCount;

    /// <summary>
    /// Modus and SystemCount are read without a ContainsKey check, so both must be present.
    /// SetLanGatewayName may change the data service's selected gateway before SelectedLanGateway
    /// is read anywhere else.
    /// </summary>
    public LanPinViewModel(IUnityContainer container, IDataService dataService,
      FormParameters parameters) : base(container, dataService, parameters) {
      SetPinModus(parameters);
      SetSystemCount(parameters);
      SetLanGatewayName(parameters);

      // Die Function wird beim Druck auf den OK Button aufgerufen, wenn eine PIN an das LanGateway gesendet wurde
      if (parameters.Parameters.ContainsKey(PageParameter.Action))
        _pinAction =
          (Func<string, Task<bool>>)parameters.Parameters[PageParameter.Action];

      // Soll der Button "PIN für dieses Gerät nicht mehr speichern" angezeigt werden?
      if (parameters.Parameters.ContainsKey(PageParameter.ShowKeepPin))
        ShowKeepPin = (bool)parameters.Parameters[PageParameter.ShowKeepPin];
    }

    public ILanGateway SelectedLanGateway => DataService.SelectedLanGateway;

    public ITimer SelectedTimer => DataService.SelectedTimer;

    /// <summary>
    /// The singleton is fetched on first access and cached.
    /// </summary>
    public ConnectionManagerMobile ConnectionManagerMobile =>
      _connectionManagerMobile ??
      (_connectionManagerMobile = ConnectionManagerMobile.Instance);

    /// <summary>
    /// When this equals Const.LANGATEWAY_SYSTEMCOUNT, the operations target the gateway itself. Any
    /// other value targets SelectedTimer.
    /// </summary>
    public int SystemCount {
      get { return _systemCount; }
      set {
        _systemCount = value;
        OnPropertyChanged(nameof(SystemCount));
      }
    }

    public bool SetPin {
      get { return _setPin; }

      set {
        _setPin = value;
        OnPropertyChanged(nameof(SetPin));
      }
    }

    public bool ChangePin {
      get { return _changePin; }

      set {
        _changePin = value;
        OnPropertyChanged(nameof(ChangePin));
      }
    }

    public bool EnterPin {
      get { return _enterPin; }

      set {
        _enterPin = value;
        OnPropertyChanged(nameof(EnterPin));
      }
    }

    public bool RemovePin {
      get { return _removePin; }

      set {
        _removePin = value;
        OnPropertyChanged(nameof(RemovePin));
      }
    }

    /// <summary>
    /// No change notification; only VerifyPin reads this value.
    /// </summary>
    public bool KeepPin { get; set; }

    public string OldPin {
      get { return _oldPin; }

      set {
        _oldPin = value;
        OnPropertyChanged(nameof(OldPin));
      }
    }

    public string NewPin {
      get { return _newPin; }

      set {
        _newPin = value;
        OnPropertyChanged(nameof(NewPin));
      }
    }

    public bool IsProcessing {
      get { return _isProcessing; }
      set {
        _isProcessing = value;
        OnPropertyChanged(nameof(IsProcessing));
      }
    }

    public bool ShowKeepPin {
      get { return _showKeepPin; }
      set {
        _showKeepPin = value;
        OnPropertyChanged(nameof(ShowKeepPin));
      }
    }

    /// <summary>
    /// A non-empty name switches VerifyPin into its check-only path.
    /// </summary>
    public string LanGatewayName { get; set; }

    public bool IsLanGatewayNameNotNullOrEmpty => !string.IsNullOrEmpty(LanGatewayName);

    /// <summary>
    /// Returns false at once if NewPin is empty. Otherwise it takes one of four paths: a password
    /// check for a named gateway; gateway PIN entry; PIN removal; or PerformPinOperation for set,
    /// change, and timer entry.
    /// </summary>
    public async Task<bool> VerifyPin(object obj) {
      var success = false;

      if (string.IsNullOrEmpty(NewPin)) return success;

      var lanGateway = SelectedLanGateway;
      if (!string.IsNullOrEmpty(LanGatewayName)) {
        // in this case the pin form is used to verify a password and the new pin is ignored
        lanGateway = _lanGateway;
        // Sends ChangePin with NewPin as both the old and the new value, so a correct PIN leaves
        // the device PIN the same while proving it matches. This path does not set IsProcessing.
        var connectionResult =
          await ConnectionManagerMobile.ConnectionManager.LanConnection.ChangePin(
            lanGateway.NetConfig.GetAddress(), lanGateway.NetConfig.Port,
            lanGateway.BluetoothAddress, NewPin, NewPin, SystemCount.ToString());
        if (!connectionResult.Successful)
          //For security measures
          NewPin = "fail";
        // The callback decides success. On a failed connection it receives the replacement value
        // instead of the typed PIN.
        success = _pinAction != null && await _pinAction(NewPin);
        return success;
      }

      // Only the gateway and timer paths below raise IsProcessing.
      IsProcessing = true;

      // For the gateway, any stored PIN is cleared first, and KeepPin then stores the new one.
      // With KeepPin false the gateway ends with Pin null. For a timer with KeepPin false, the
      // gateway's Pin is left unchanged.
      if (SystemCount == Const.LANGATEWAY_SYSTEMCOUNT) lanGateway.Pin = null;

      if (KeepPin) lanGateway.Pin = NewPin;

      // Entering a gateway PIN makes no device call here. The gateway is marked protected and
      // saved, and the callback checks the PIN. The alert shows only when the callback returns
      // true.
      if (EnterPin && SystemCount == Const.LANGATEWAY_SYSTEMCOUNT) {
        lanGateway.IsPinProtected = true;

        DataService.SaveSelectedLanGateway();
        success = _pinAction != null && await _pinAction(NewPin);
        if (success)
          await DependencyService.Get<IMessage>(DependencyFetchTarget
            .GlobalInstance).LongAlert(Localisation.Translate("pinEntered"));
      }
      else if (RemovePin) {
        // On failure nothing is changed and false is returned with no alert.
        var connectionResult = await ConnectionManagerMobile.RemoveLanPin(NewPin, SystemCount.ToString());
        if (connectionResult.Successful) {
          if (SystemCount != Const.LANGATEWAY_SYSTEMCOUNT) {
            SelectedTimer.IsPinProtected = false;
            SelectedTimer.IsPinStored = false;
            DataService.SaveSelectedTimer();
          }
          else {
            SelectedLanGateway.IsPinProtected = false;
            DataService.SaveSelectedLanGateway();
          }

          success = true;
          await DependencyService.Get<IMessage>(DependencyFetchTarget
            .GlobalInstance).LongAlert(Localisation.Translate("pinRemoved"));
        }
      }
      else {
        // Also reached by Enter mode for a timer, which ends up in SetLanPin because ChangePin is
        // false.
        success = await PerformPinOperation(lanGateway, obj);
      }

      return success;
    }

    /// <summary>
    /// Change mode sends ChangeLanPin with NewPin and OldPin; every other mode sends SetLanPin. On
    /// success it marks the timer (both flags) or the passed gateway as protected and saves it,
    /// shows the alert that matches the mode, then notifies the callback.
    /// </summary>
    async Task<bool> PerformPinOperation(ILanGateway lanGateway, object obj) {
      var success = false;
      ConnectionResult connectionResult;

      if (ChangePin)
        connectionResult = await ConnectionManagerMobile.ChangeLanPin(NewPin, OldPin,
          SystemCount.ToString());
      else
        connectionResult = await ConnectionManagerMobile.SetLanPin(NewPin,
          SystemCount.ToString());

      if (connectionResult.Successful) {
        success = true;
        if (SystemCount != Const.LANGATEWAY_SYSTEMCOUNT) {
          SelectedTimer.IsPinProtected = true;
          SelectedTimer.IsPinStored = true;
          DataService.SaveSelectedTimer();
        }
        else {
          lanGateway.IsPinProtected = true;
          DataService.SaveSelectedLanGateway();
        }

        // If no mode flag is set, this falls through to the "pinChanged" message even though
        // SetLanPin was sent.
        if (SetPin)
          await DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance)
            .LongAlert(Localisation.Translate("pinSet"));
        else if (EnterPin)
          await DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance)
            .LongAlert(Localisation.Translate("pinEntered"));
        else
          await DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance)
            .LongAlert(Localisation.Translate("pinChanged"));

        // The callback is started and not awaited, so its result has no effect on the returned
        // success.
        _pinAction?.Invoke(string.Empty);
      }

      return success;
    }

    /// <summary>
    /// All four flags are cleared first so only the requested mode stays true. A Modus value
    /// outside these cases leaves every flag false, and VerifyPin then treats the request as a set
    /// operation.
    /// </summary>
    void SetPinModus(FormParameters parameters) {
      ChangePin = false;
      SetPin = false;
      EnterPin = false;
      RemovePin = false;

      // The stored value must be a boxed PinModus; any other type makes this cast throw.
      var modus = (PinModus)parameters.Parameters[PageParameter.Modus];

      switch (modus) {
        case PinModus.Change:
          ChangePin = true;
          break;
        case PinModus.Enter:
          EnterPin = true;
          break;
        case PinModus.Set:
          SetPin = true;
          break;
        case PinModus.Remove:
          RemovePin = true;
          break;
      }
    }

    /// <summary>
    /// A missing or null LanGatewayId leaves LanGatewayName null, which means normal PIN mode. If
    /// the id is present and no gateway is selected yet, that gateway becomes the selection. If the
    /// lookup finds nothing, the name stays null and the check path is not used.
    /// </summary>
    void SetLanGatewayName(FormParameters parameters) {
      LanGatewayName = null;
      if (parameters.Parameters.ContainsKey(PageParameter.LanGatewayId)) {
        var lanGatewayId = parameters.Parameters[PageParameter.LanGatewayId];
        if (lanGatewayId != null) {
          if (SelectedLanGateway == null) DataService.SetSelectedLanGateway((Guid)lanGatewayId);

          _lanGateway = DataService.GetLanGatewayById((Guid)lanGatewayId);
          LanGatewayName = _lanGateway?.Name;
          OnPropertyChanged(nameof(LanGatewayName));
        }
      }
    }

    /// <summary>
    /// Convert.ToInt32 accepts either a number or a numeric string; a null value gives 0.
    /// </summary>
    void SetSystemCount(FormParameters parameters) {
      SystemCount = Convert.ToInt32(parameters.Parameters[PageParameter.SystemCount]);
    }
  }

  #endregion

  #region Source: ./LoginViewModel.cs

  /// <summary>
  /// Controls which parts of the login, sign-up, confirmation and password-reset form are visible.
  /// Three stored flags (IsLogin, ShowVerification, ShowPasswordVerification) drive all the derived
  /// Show properties, and every server call goes through the connection manager's AwsConnection.
  /// </summary>
  public class LoginViewModel : BaseViewModel {
    readonly ConnectionManagerMobile _connectionManager;
    bool _isLogin;
    bool _isWaiting;
    string _password;
    bool _showPasswordVerification;
    bool _showResendConfirmationCode;
    bool _showVerification;
    string _username;
    string _verificationCode;

    public LoginViewModel(IUnityContainer container, IDataService dataService,
      FormParameters parameters)
      : base(container, dataService, parameters) {
      _connectionManager = ConnectionManagerMobile.Instance;
      IsLogin = true;
    }

    /// <summary>
    /// Each setter re-raises the derived properties that read its flag. A new derived property must
    /// be added to the setters of the flags it depends on.
    /// </summary>
    public bool IsLogin {
      get { return _isLogin; }
      set {
        _isLogin = value;
        OnPropertyChanged(nameof(IsLogin));
        OnPropertyChanged(nameof(ShowPasswordRequirements));
        OnPropertyChanged(nameof(ShowSignUp));
      }
    }

    public bool ShowVerification {
      get { return _showVerification; }
      set {
        _showVerification = value;
        OnPropertyChanged(nameof(ShowVerification));
        OnPropertyChanged(nameof(ShowConfirmation));
        OnPropertyChanged(nameof(ShowPasswordConfirmation));
        OnPropertyChanged(nameof(ShowUsername));
        OnPropertyChanged(nameof(ShowPasswordRequirements));
        OnPropertyChanged(nameof(ShowSignUp));
      }
    }

    public bool ShowPasswordVerification {
      get { return _showPasswordVerification; }
      set {
        _showPasswordVerification = value;
        OnPropertyChanged(nameof(ShowPasswordVerification));
        OnPropertyChanged(nameof(ShowConfirmation));
        OnPropertyChanged(nameof(ShowPasswordConfirmation));
        OnPropertyChanged(nameof(ShowUsername));
        OnPropertyChanged(nameof(ShowSignUp));
      }
    }

    public bool ShowResendConfirmationCode {
      get { return _showResendConfirmationCode; }
      set {
        _showResendConfirmationCode = value;
        OnPropertyChanged(nameof(ShowResendConfirmationCode));
      }
    }

    public string Username {
      get { return _username; }
      set {
        // Stored trimmed and lower-cased. Assigning null throws, because Trim is called on the
        // value.
        _username = value.Trim().ToLower();
        OnPropertyChanged(nameof(Username));
      }
    }

    public string Password {
      get { return _password; }
      set {
        // Only trimmed; letter case is kept.
        _password = value.Trim();
        OnPropertyChanged(nameof(Password));
      }
    }

    public string VerificationCode {
      get { return _verificationCode; }
      set {
        _verificationCode = value;
        OnPropertyChanged(nameof(VerificationCode));
      }
    }

    public bool IsWaiting {
      get { return _isWaiting; }
      set {
        _isWaiting = value;
        OnPropertyChanged(nameof(IsWaiting));
      }
    }

    /// <summary>
    /// Worked example for the sign-up screen: IsLogin, ShowVerification and
    /// ShowPasswordVerification all false make ShowUsername, ShowPasswordRequirements and
    /// ShowSignUp true, and ShowConfirmation and ShowPasswordConfirmation false.
    /// </summary>
    public bool ShowConfirmation => ShowVerification && !ShowPasswordVerification;

    public bool ShowPasswordConfirmation =>
      !ShowVerification && ShowPasswordVerification;

    public bool ShowUsername => !ShowVerification && !ShowPasswordVerification;

    public bool ShowPasswordRequirements => !IsLogin && !ShowVerification;

    public bool ShowSignUp =>
      !IsLogin && !ShowVerification && !ShowPasswordVerification;

    public IApplicationSettings Settings => ApplicationContext.Instance.Settings;

    public async Task<ConnectionResult> HandleSignUp(string username,
      string password) {
      // The username is passed both as the first and as the third argument.
      var result = await _connectionManager.ConnectionManager.AwsConnection.SignUp(
        username, password, username);
      if (result.Successful) ShowVerification = true;

      return result;
    }

    /// <summary>
    /// On success the form returns to login and the credentials are saved. A failure whose message
    /// contains "Invalid" (case-sensitive) clears the entered code and offers to resend it.
    /// </summary>
    public async Task<ConnectionResult> HandleConfirmSignUp(string username,
      string code) {
      var result =
        await _connectionManager.ConnectionManager.AwsConnection.ConfirmSignUp(username,
          code);
      if (result.Successful) {
        ShowVerification = false;
        IsLogin = true;
        // SaveSettings stores the Username and Password properties, not this method's arguments,
        // so those bound properties must already hold the values.
        SaveSettings();
      }
      else if (!string.IsNullOrEmpty(result.Message) && result.Message.Contains("Invalid")
      ) {
        VerificationCode = string.Empty;
        ShowResendConfirmationCode = true;
      }

      return result;
    }

    public async Task<ConnectionResult> HandleResendConfirmationCode(string username) {
      var result =
        await _connectionManager.ConnectionManager.AwsConnection
          .ResendConfirmationCode(username);
      if (result.Successful) ShowResendConfirmationCode = false;

      return result;
    }

    /// <summary>
    /// On success the form leaves reset mode for login and saves the credentials from the bound
    /// properties.
    /// </summary>
    public async Task<ConnectionResult> HandleConfirmForgotPassword(string username,
      string password, string code) {
      var result =
        await _connectionManager.ConnectionManager.AwsConnection.ConfirmForgotPassword(
          username, password, code);
      if (result.Successful) {
        ShowPasswordVerification = false;
        IsLogin = true;
        SaveSettings();
      }

      return result;
    }

    public async Task<ConnectionResult> HandleLogin(string username, string password) {
      var result = await _connectionManager.ConnectionManager.AwsConnection
        .AuthenticateLogin(username, password);

      // Settings are written only after a successful login.
      if (result.Successful) SaveSettings();

      return result;
    }

    /// <summary>
    /// On success, IsLogin false followed by ShowPasswordVerification true gives
    /// ShowPasswordConfirmation true, ShowPasswordRequirements true, and ShowUsername and
    /// ShowSignUp false.
    /// </summary>
    public async Task<ConnectionResult> HandleForgotPassword(string username) {
      var result = await _connectionManager.ConnectionManager.AwsConnection
        .ForgotPassword(username);
      if (result.Successful) {
        IsLogin = false;
        ShowPasswordVerification = true;
      }

      return result;
    }

    /// <summary>
    /// Copies the current credentials into the shared application settings and persists them, then
    /// raises Settings for any bindings that read through it.
    /// </summary>
    void SaveSettings() {
      var applicationContext = ApplicationContext.Instance;
      applicationContext.Settings.Username = Username;
      applicationContext.Settings.Password = Password;
      applicationContext.SaveApplicationSettings();

      OnPropertyChanged(nameof(Settings));
    }
  }

  #endregion

  #region Source: ./NotificationViewModel.cs

  public class NotificationViewModel : BaseViewModel {
    string _headline;
    string _message;

    public NotificationViewModel(IUnityContainer container, IDataService dataService,
      FormParameters parameters)
      : base(container, dataService, parameters) {
      // The value must be a string array. An empty array leaves both texts null, and a single
      // element sets only Headline.
      var values = (string[])parameters.Parameters[PageParameter.Value];
      if (values.Length > 0) Headline = values[0];

      if (values.Length > 1) Message = values[1];
    }

    /// <summary>
    /// The setter is private and raises a notification only when the value actually changes.
    /// </summary>
    public string Headline {
      get { return _headline; }
      private set {
        if (_headline != value) {
          _headline = value;
          OnPropertyChanged(nameof(Headline));
        }
      }
    }

    public string Message {
      get { return _message; }
      private set {
        if (_message != value) {
          _message = value;
          OnPropertyChanged(nameof(Message));
        }
      }
    }
  }

  #endregion

  #region Source: ./PrivacyPolicyViewModel.cs

  public class PrivacyPolicyViewModel : BaseViewModel {
    ICommand _acceptCommand;
    ICommand _declineCommand;
    string _htmlText;

    /// <summary>
    /// Calls BaseViewModel's parameterless constructor; container and parameters are not used. The
    /// German file is chosen only when the culture name is exactly "de-DE", so "de-AT" gets the
    /// English file.
    /// </summary>
    public PrivacyPolicyViewModel(IUnityContainer container,
      FormParameters parameters = null) {
      var fileSystem = ApplicationContext.Instance.FileSystem;

      var path = ApplicationContext.Instance.Settings.Language.TextInfo.CultureName
        .Equals("de-DE")
        ? fileSystem.PrivacyPolicyPathDE
        : fileSystem.PrivacyPolicyPathEN;

      HtmlText = fileSystem.LoadFile(path);
    }

    public string HtmlText {
      get { return _htmlText; }
      set {
        if (_htmlText != value) {
          _htmlText = value;
          OnPropertyChanged(nameof(HtmlText));
        }
      }
    }

    /// <summary>
    /// Both flags read the settings on every access, and no notification is raised for them when
    /// Accept or Decline runs.
    /// </summary>
    public bool Unaccepted => !ApplicationContext.Instance.Settings.PrivacyPolicyAccepted;

    public bool Accepted => ApplicationContext.Instance.Settings.PrivacyPolicyAccepted;

    /// <summary>
    /// Each command is created on first access and then reused.
    /// </summary>
    public ICommand DeclineCommand =>
      _declineCommand ?? (_declineCommand = new Command(Decline));

    public ICommand AcceptCommand => _acceptCommand ?? (_acceptCommand = new Command(Accept));

    /// <summary>
    /// The refusal is persisted before the app ends: Android exits the process, and other platforms
    /// abort the current thread.
    /// </summary>
    void Decline() {
      ApplicationContext.Instance.Settings.PrivacyPolicyAccepted = false;
      ApplicationContext.Instance.SaveApplicationSettings();

      if (Device.RuntimePlatform == Device.Android)
        Environment.Exit(0);
      else
        System.Threading.Thread.CurrentThread.Abort();
    }

    /// <summary>
    /// Persists acceptance only; this method does no navigation.
    /// </summary>
    void Accept() {
      ApplicationContext.Instance.Settings.PrivacyPolicyAccepted = true;
      ApplicationContext.Instance.SaveApplicationSettings();
    }
  }

  #endregion

  #region Source: ./SwitchingProgramListViewModel.cs

  /// <summary>
  /// Shows the switching programs of the data service's selected timer and deletes time commands,
  /// date ranges and programs through DataService, after a short delay.
  /// </summary>
  public class SwitchingProgramListViewModel : BaseViewModel {
    bool _isLoading;

    public SwitchingProgramListViewModel(IUnityContainer container,
      IDataService dataService)
      : base(container, dataService, null) {
      // Detaching before attaching leaves this instance subscribed exactly once.
      DataService.PropertyChanged -= DataServiceOnPropertyChanged;
      DataService.PropertyChanged += DataServiceOnPropertyChanged;
      // Last-changed info is cleared when the list opens, so no leftover highlight from earlier
      // edits is shown.
      DataService.ResetLastChangedInfo();

      NotificationTime = 0;

      IsLoading = false;
    }

    public DateRange LastDateRange => DataService.LastChangedDateRange;

    public Guid LastTimeCommandId => DataService.LastChangedTimeCommandId;

    /// <summary>
    /// DataService.SelectedTimer is read on every access, so a timer must be selected before the
    /// view binds.
    /// </summary>
    public ObservableCollection<ISwitchingProgram> SwitchingPrograms =>
      DataService.SelectedTimer.TimerProgram.SwitchingPrograms;

    public bool IsNewSwitchingProgramWithDateAllowed =>
      DataService.IsNewSwitchingProgramWithDateAllowed;

    public bool IsNewSwitchingProgramWithoutDateAllowed =>
      DataService.IsNewSwitchingProgramWithoutDateAllowed;

    public int MemoryLeft => DataService.MemoryLeft;

    public ITimerProgram TimerProgram => DataService.SelectedTimer.TimerProgram;

    public ITimer Timer => DataService.SelectedTimer;

    public int ChannelCount => Timer.TimerSettings.Channels.Count;

    public bool IsLoading {
      get { return _isLoading; }
      set {
        if (_isLoading != value) {
          _isLoading = value;
          OnPropertyChanged(nameof(IsLoading));
        }
      }
    }

    /// <summary>
    /// Any DataService property change, whatever its name, re-raises these three properties.
    /// </summary>
    void DataServiceOnPropertyChanged(object sender,
      PropertyChangedEventArgs propertyChangedEventArgs) {
      OnPropertyChanged(nameof(SwitchingPrograms));
      OnPropertyChanged(nameof(LastDateRange));
      OnPropertyChanged(nameof(LastTimeCommandId));
    }

    public void ResetLastChangedInfo() {
      DataService.ResetLastChangedInfo();
    }

    /// <summary>
    /// Waits 300 ms before deleting. Every id is tried even after a failure because &amp;= still
    /// calls the method, and the result is true only if all deletions succeed. An empty list
    /// returns true.
    /// </summary>
    public async Task<bool> DeleteTimeCommands(List<Guid> timeCommands) {
      await Task.Delay(300);
      var success = true;
      foreach (var timeCommand in timeCommands)
        success &= DataService.DeleteTimeCommand(timeCommand);

      return success;
    }

    /// <summary>
    /// Same pattern as DeleteTimeCommands, applied within one switching program: all ranges are
    /// tried, and the results are combined with AND.
    /// </summary>
    public async Task<bool> DeleteDateRanges(Guid switchingProgramId,
      List<DateRange> dateRanges) {
      await Task.Delay(300);
      var success = true;
      foreach (var dateRange in dateRanges)
        success &= DataService.DeleteDateRange(switchingProgramId, dateRange);

      return success;
    }

    /// <summary>
    /// Reports no result; whether the deletion succeeded can only be seen through the data service.
    /// </summary>
    public async Task DeleteSwitchingProgram(Guid switchingProgramId) {
      await Task.Delay(300);
      DataService.DeleteSwitchingProgram(switchingProgramId);
    }

    /// <summary>
    /// Stores the message in the base view model's NotificationMessage.
    /// </summary>
    public void SetNotificationMessage(string message) {
      NotificationMessage = message;
    }
  }

  #endregion
}
