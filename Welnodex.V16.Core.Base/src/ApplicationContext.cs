using System;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// The app-wide context: OEM version, file system, settings and the firmware lists.
    /// </summary>
    public class ApplicationContext : IApplicationContext
    {
        /// <summary>The context of the app.</summary>
        public static ApplicationContext Instance { get; } = new ApplicationContext();

        /// <summary>Firmware of the timers.</summary>
        public FirmwareInfos FirmwareTimer { get; private set; }

        /// <summary>Firmware of the channel extensions.</summary>
        public FirmwareInfos FirmwareChannelExtensions { get; private set; }

        /// <summary>Firmware of the LAN gateways.</summary>
        public FirmwareInfos FirmwareLanGateway { get; private set; }

        /// <summary>Firmware of the B10 timers.</summary>
        public FirmwareInfos FirmwareB10 { get; private set; }

        /// <summary>Name of the app for the OEM version.</summary>
        public string ApplicationName => OemVersion == OEMVersion.Dalvera ? "Dalvera" : OemVersion == OEMVersion.TALLARA ? "Tallara" : "Welnodex";

        /// <summary>Copyright line shown in the app.</summary>
        public string CopyrightText => $"© {DateTime.Now.Year} {ApplicationName}";

        /// <summary>OEM version the app runs as.</summary>
        public OEMVersion OemVersion { get; private set; }

        /// <summary>Paths and file access of the platform.</summary>
        public IFileSystem FileSystem { get; private set; }

        /// <summary>The settings in use; setting them replaces ApplicationSettings.Instance.</summary>
        public IApplicationSettings Settings
        {
            get => ApplicationSettings.Instance;
            set
            {
                ApplicationSettings.Instance = (ApplicationSettings)value;
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Raised when the settings are replaced or saved.</summary>
        public event EventHandler<EventArgs> SettingsChanged;

        /// <summary>
        /// Takes the OEM version and file system, then reads the settings and the firmware lists.
        /// </summary>
        public void Initialize(OEMVersion version, IFileSystem fileSystem)
        {
            OemVersion = version;
            FileSystem = fileSystem;
            TimeZone.Reset();
            var settings = new ApplicationSettings();
            settings.FromCsv(fileSystem.LoadFile(fileSystem.SettingsFilePath));
            ApplicationSettings.Instance = settings;
            LoadFirmwareInfos(settings.FirmwareListPath);
        }

        /// <summary>Writes the settings to Settings.csv.</summary>
        public void SaveApplicationSettings()
        {
            if (FileSystem?.SaveFile(FileSystem.SettingsFilePath, ApplicationSettings.Instance.ToCsv()) != true)
            {
                Logger.Write(Level.Error, $"{nameof(ApplicationContext)}->{nameof(SaveApplicationSettings)}: settings not saved");
            }
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the firmware list: one "Product;PartNumber;Version;Release;Eeprom" per line, product being
        /// Timer, B10, ChannelExtension or LanGateway. The files lie beside the list.
        /// </summary>
        private void LoadFirmwareInfos(string path)
        {
            FirmwareTimer = FirmwareB10 = FirmwareChannelExtensions = FirmwareLanGateway = null;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                foreach (var product in (FileSystem.LoadFile(path) ?? "").Split('\n').Select(l => l.Trim().Split(';'))
                    .Where(p => p.Length == 5).GroupBy(p => p[0]))
                {
                    var infos = new FirmwareInfos(path) { ProductName = product.Key, SoftwarePartNumber = product.First()[1] };
                    foreach (var version in product)
                    {
                        infos.AddVersion(new FirmwareVersion(version[2], int.Parse(version[3]), version[4]));
                    }
                    switch (product.Key)
                    {
                        case "Timer":
                            FirmwareTimer = infos;
                            break;
                        case "B10":
                            FirmwareB10 = infos;
                            break;
                        case "ChannelExtension":
                            FirmwareChannelExtensions = infos;
                            break;
                        case "LanGateway":
                            FirmwareLanGateway = infos;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, $"{nameof(ApplicationContext)}->{nameof(LoadFirmwareInfos)}: {ex.Message}");
            }
        }
    }
}
