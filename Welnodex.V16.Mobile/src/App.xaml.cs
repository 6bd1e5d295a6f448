/*
 * Bootstraps the Xamarin.Forms application. The constructor only stores the OEM variant and the
 * privacy-policy flag. All setup waits for OnStart, which runs Init and then builds the
 * PageManager whose main page becomes MainPage. Init starts the logger, applies the OEM style
 * resources, creates a Unity container and fills it with services and timer connections in a fixed
 * order, then copies the resources into a static field that GetResource reads. The static BLE
 * setters must be assigned before OnStart, because InitBluetoothService reads them. OnSleep
 * disconnects from the timer and pops a PIN page when the app goes to the background.
 */
using System.Linq;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.Bluetooth;
using Robotics.Mobile.Core.Bluetooth.LE;
using Unity;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile
{
    /// <summary>
    ///     Main class of application
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public App(OEMVersion oemVersion = OEMVersion.WELNODEX, bool privatePolicyRequired = true)
        {
            // _oemVersion is static, so the variant given to the most recently constructed App is
            // the one every static reader sees.
            _oemVersion = oemVersion;
            _privatePolicyRequiedInOem = privatePolicyRequired;
        }

        /// <summary>
        /// Write-only static properties, so platform code can hand over its BLE objects before the
        /// shared code starts.
        /// </summary>
        public static IAdapter BleAdapter
        {
            set => _bleAdapter = value;
        }

        /// <summary>
        /// InitBluetoothService reads this during OnStart, so it must be set before the app starts.
        /// If it is left unset, null is passed on to BluetoothLEServiceNew.
        /// </summary>
        public static Plugin.BLE.Abstractions.Contracts.IAdapter NewBleAdapter
        {
            set { _newBleAdapter = value; }
        }

        public static Plugin.BLE.Abstractions.Contracts.IBluetoothLE NewBle
        {
            set { _newBle = value; }
        }

        /// <summary>
        /// Null until Init has run, so GetResource can only be used after OnStart.
        /// </summary>
        private static ResourceDictionary MainResources => _mainResources;

        /// <summary>
        ///     Initializes this instance.
        /// </summary>
        private void Init()
        {
            // The logger starts first so that every later step can write to it.
            InitLogger();
            Logger.Write(Level.Information, "App->Init: Init Resources");
            // The OEM dictionary replaces Resources before the snapshot taken at the end of Init,
            // so that GetResource sees the OEM styles.
            InitializeOemComponent();
            Logger.Write(Level.Information, "App->Init: Init Unitiy container");
            // The container must exist before InitServices and RegisterTypes, because both
            // register into it.
            _container = new UnityContainer();
            Logger.Write(Level.Information, "App->Init: Init Services");
            InitServices();
            Logger.Write(Level.Information, "App->Init: Registe Types");
            RegisterTypes();
            DevExpress.Mobile.DataGrid.Theme.ThemeManager.ThemeName = "Dark";
            // Taken last so the static snapshot holds the dictionary chosen by
            // InitializeOemComponent.
            _mainResources = Resources;
            Logger.Write(Level.Information, "App->Init: Resources initialized");
        }

        /// <summary>
        /// InitializeOemComponent
        /// </summary>
        private void InitializeOemComponent()
        {
            // Three separate checks. An OEMVersion value that matches none of them leaves
            // Resources unchanged.
            if (_oemVersion == OEMVersion.WELNODEX)
            {
                Resources = new OEM.StyleWelnodex().Resources;
            }

            if (_oemVersion == OEMVersion.DALVERA)
            {
                Resources = new OEM.StyleDalvera().Resources;
            }

            if (_oemVersion == OEMVersion.TALLARA)
            {
                Resources = new OEM.StyleTALLARA().Resources;
            }
        }

        /// <summary>
        /// Starts the Logger
        /// </summary>
        private void InitLogger()
        {
            // The minimum level is fixed here rather than read from settings.
            var minimumLevel = Level.Information;
            Logger.InitLogger(new Common.Logger() { MinimumLevel = minimumLevel });
            Logger.Write(Level.Trace, $"{nameof(App)}->{nameof(InitLogger)}: Logging started with Level {minimumLevel}");
        }

        /// <summary>
        ///     Imports the template file async
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Task{System.Boolean}.</returns>
        public static async Task<bool> ImportTemplateFile(string path)
        {
            // The platform attachment handler turns the incoming path into a file path, and
            // DataHelper.ImportTemplate reads that file through the page manager's data service. A
            // null result shows an error alert and returns false. Success shows the template name
            // and switches the home view to the template list. Any exception is only logged and
            // returns false with no alert, including one thrown because _pageManager is still null
            // before OnStart.
            try
            {
                Logger.Write(Level.Information, "App->ImportTemplateFile: Importing file " + path);
                var filePath = await DependencyService.Get<IEmailAttachmentHandler>().OpenEmailAttachment(path);
                Logger.Write(Level.Information, "App->ImportTemplateFile:  " + filePath);
                var dataService = _pageManager.DataService;
                var importTemplate = DataHelper.ImportTemplate(filePath, dataService);
                Logger.Write(Level.Information, $"{nameof(App)}->{nameof(ImportTemplateFile)}: {importTemplate}");
                if (importTemplate == null)
                {
                    await _pageManager.MainPage.DisplayAlert(Localisation.Translate("error"),
                        Localisation.Translate("importingFileFailed"),
                        Localisation.Translate("ok"));
                    Logger.Write(Level.Warning, "Importing file failed: " + path);
                    return false;
                }
                await _pageManager.MainPage.DisplayAlert(Localisation.Translate("info"),
                    Localisation.Translate("templateImported") + ": " + importTemplate.Name,
                    Localisation.Translate("ok"));

                _pageManager.ChangeTabOnHomeView(PageType.TemplateList);
                return true;
            }
            catch (System.Exception e)
            {
                Logger.Write(Level.Error, $"{nameof(App)}->{nameof(ImportTemplateFile)}: {e}");
                return false;
            }
        }

        /// <summary>
        ///     Gets the resource.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <returns>T.</returns>
        public static T GetResource<T>(string key)
        {
            // The type check is exact, not an assignability check. For example, a Color stored
            // under "Primary" comes back for GetResource<Color>("Primary"), but
            // GetResource<object>("Primary") returns null. A missing key also returns default(T).
            if (MainResources.ContainsKey(key))
            {
                if (MainResources.TryGetValue(key, out var resource)
                    && resource.GetType() == typeof(T))
                {
                    return (T)resource;
                }
            }
            return default(T);
        }

        /// <summary>
        ///     Registers the types of the container.
        /// </summary>
        private void RegisterTypes()
        {
            // Registered without a lifetime manager, so Unity builds a new instance on every
            // resolve of these interfaces.
            _container.RegisterType<ITimeCommand, TimeCommand>();
            _container.RegisterType<ISwitchingProgram, SwitchingProgram>();
            _container.RegisterType<ITimer, Timer>();
            _container.RegisterType<ITimerProgram, TimerProgram>();
        }

        /// <summary>
        ///     Inititialize services
        /// </summary>
        private void InitServices()
        {
            // Order matters: InitConnectionManager receives _dataService and the container. It
            // therefore runs after the data service and the three named timer connections are in
            // place.
            InitFileService();
            Logger.Write(Level.Information, "App->InitServices: File service initialized");
            InitDataService();
            Logger.Write(Level.Information, "App->InitServices: Data service initialized");
            InitBluetoothService();
            Logger.Write(Level.Information, "App->InitServices: Bluetooth service initialized");
            InitLanConnection();
            Logger.Write(Level.Information, "App->InitServices: Lan connection initialized");
            InitAwsConnection();
            Logger.Write(Level.Information, "App->InitServices: AWS connection initialized");
            InitConnectionManager();
            Logger.Write(Level.Information, "App->InitServices: Connection manager initialized");
            InitMobileDeviceService();
            Logger.Write(Level.Information, "App->InitServices: Mobile device service initialized");
            InitApplicationContextService();
            Logger.Write(Level.Information, "App->InitServices: Application context service initialized");
        }

        /// <summary>
        /// Initializes the ConnectionManagerMobile.
        /// </summary>
        private void InitConnectionManager()
        {
            // Initialize must come before any use of Instance. The resulting ConnectionManager is
            // then registered so that later resolves through the container get this same object.
            ConnectionManagerMobile.Initialize(_dataService, _container);
            ConnectionManagerMobile.Instance.InitCallbacks();
            _container.RegisterInstance(ConnectionManagerMobile.Instance.ConnectionManager);
        }

        /// <summary>
        /// Inititialize ApplicationContextService
        /// </summary>
        private void InitApplicationContextService()
        {
            // The singleton is registered under its interface, so resolves of IApplicationContext
            // return the shared ApplicationContext.Instance.
            _container.RegisterInstance<IApplicationContext>(ApplicationContext.Instance);
        }

        /// <summary>
        /// Inititializes the data service.
        /// </summary>
        private void InitDataService()
        {
            _dataService = new DataService();
            _container.RegisterInstance(_dataService);
        }

        /// <summary>
        /// Inititializes the file service.
        /// </summary>
        private void InitFileService()
        {
            _fileService = new FileService();
            // The file service receives the OEM variant and the privacy-policy flag from the
            // constructor.
            _fileService.Initialize(_oemVersion, new FileSystemHandler(), _privatePolicyRequiedInOem);

            _container.RegisterInstance(_fileService);
        }

        /// <summary>
        /// Inititializes the bluetooth service.
        /// </summary>
        private void InitBluetoothService()
        {
            var bluetoothConnectionNew = new Core.Base.Connection.Timer.BluetoothLE.BluetoothConnectionNew();
            bluetoothConnectionNew.Initialize(new BluetoothLEServiceNew(_newBleAdapter, _newBle));
            // Named registrations let the Bluetooth, LAN and AWS connections coexist in one
            // container. A resolve must pass the same Const key to get the matching connection.
            _container.RegisterInstance(Const.BLUETOOTH_TIMER, (ITimerConnectionNew)bluetoothConnectionNew);
        }

        private void InitLanConnection()
        {
            // Registered under Const.LAN_TIMER as ILanConnection, with no Initialize call, unlike
            // the Bluetooth and AWS connections.
            _container.RegisterInstance(Const.LAN_TIMER, (ILanConnection)new Core.Base.Connection.Timer.Lan.LanConnection());
        }

        /// Inititializes the AWS connection.
        private void InitAwsConnection()
        {
            var awsConnection = new Core.Base.Connection.Timer.AWSIoT.AwsConnection();
            awsConnection.Initialize();
            _container.RegisterInstance(Const.AWS_TIMER, (IAwsConnection)awsConnection);
        }

        /// Inititializes the mobile device service.
        private void InitMobileDeviceService()
        {
            // The device comes from the XLabs resolver, which platform code must have filled
            // before OnStart. It is re-registered so Unity consumers can resolve it too.
            var device = Resolver.Resolve<XLabs.Platform.Device.IDevice>();
            _container.RegisterInstance(device);
        }

        /// <summary>
        /// On Start
        /// </summary>
        protected override void OnStart()
        {
            // Init must finish before PageManager is built, because PageManager takes the filled
            // container.
            Init();
            _pageManager = new PageManager(_container);
            MainPage = _pageManager.MainPage;
        }

        /// <summary>
        ///     OnSleep
        /// </summary>
        protected override async void OnSleep()
        {
            if (!ConnectionManagerMobile.Instance.InProgress && !ConnectionManagerMobile.Instance.IsTimerInBootloader)
            {
                // When the app is minimized or the user exit the app try to disconnect from the timer (not when update is in progress)
                await ConnectionManagerMobile.Instance.Disconnect();
            }

            // LastOrDefault returns null on an empty stack, and the title is checked for null
            // before Contains. Only the topmost page is examined, so a PIN page beneath another
            // page stays. The match on "PIN" is case-sensitive.
            if (MainPage.Navigation.NavigationStack.LastOrDefault() != null && MainPage.Navigation.NavigationStack.LastOrDefault().Title != null && MainPage.Navigation.NavigationStack.LastOrDefault().Title.Contains("PIN"))
            {
                await MainPage.Navigation.PopAsync(); // Pop PIN page when the application is in background
            }
        }

        /// <summary>
        /// Called when resume
        /// </summary>
        protected override void OnResume()
        {
        }

        /// <summary>
        /// Evaluated once, when the App type is initialised.
        /// </summary>
        public static string ApplicationVersion = Core.Interfaces.Utils.AppVersion.ApplicationVersion.ShortVersion;

        private static OEMVersion _oemVersion;

        /// <summary>
        /// Static so that ImportTemplateFile can reach the pages without an App instance. It stays
        /// null until OnStart.
        /// </summary>
        private static IPageManager _pageManager;

        private IUnityContainer _container;

        private IDataService _dataService;
        private IFileService _fileService;

        private static IAdapter _bleAdapter;
        private static Plugin.BLE.Abstractions.Contracts.IAdapter _newBleAdapter;
        private static Plugin.BLE.Abstractions.Contracts.IBluetoothLE _newBle;

        private static ResourceDictionary _mainResources;

        /// <summary>
        /// The constructor always overwrites this default of true.
        /// </summary>
        private readonly bool _privatePolicyRequiedInOem = true;
    }
}
