/*
 * Boots the core library inside the test process over a temporary folder. The constructor walks up
 * from the test output directory to the Android project, copies its shipped settings files into
 * the temporary Settings folder, then initializes FileService and DataService in that order.
 * TempFileSystem maps every app folder under one GUID-named root using plain file IO, and Dispose
 * deletes that root. NewTemplate turns a built-in template type into a new timer and selects it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Services;
using Xunit;

// ApplicationContext and DataManager are app-wide singletons, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// The core started as App starts it (FileService, then DataService), over the shipped data files
    /// copied into a temporary folder.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public TestApp()
        {
            // Climbs parent directories until one contains Welnodex.V16.Mobile.Droid. If none
            // does, GetDirectoryName finally returns null and Path.Combine throws
            // ArgumentNullException.
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "Welnodex.V16.Mobile.Droid")))
            {
                root = Path.GetDirectoryName(root);
            }
            foreach (var file in Directory.GetFiles(Path.Combine(root, "Welnodex.V16.Mobile.Droid", "Assets", "Files", "Settings")))
            {
                // SaveFile creates the Settings folder on first use. Each file is copied as text
                // under its own name.
                FileSystem.SaveFile(Path.Combine(FileSystem.ApplicationFilesPath, Path.GetFileName(file)), File.ReadAllText(file));
            }
            // This follows App's startup order: FileService gets this file system before
            // DataService initializes.
            new FileService().Initialize(OEMVersion.Welnodex, FileSystem, false);
            DataService = new DataService();
            DataService.Initialize();
        }

        /// <summary>
        /// The initializer runs before the constructor body, so FileSystem already exists when the
        /// constructor copies files.
        /// </summary>
        public TempFileSystem FileSystem { get; } = new TempFileSystem();

        public DataService DataService { get; }

        public void Dispose()
        {
            // Recursively removes the root and every file the core wrote.
            Directory.Delete(FileSystem.Root, true);
        }

        /// <summary>
        /// A template of the base type, made and selected as the template wizard does.
        /// </summary>
        public ITimer NewTemplate(OemTimerType type)
        {
            // First throws InvalidOperationException if no built-in template has the requested
            // type. The returned id is then used to select the new template.
            var id = DataService.CreateTimerTemplate(DataService.TemplateTimer.First(x => x.TimerProperties.OemTimerType == type));
            DataService.SetSelectedTimer(id);
            return DataService.SelectedTimer;
        }

        /// <summary>
        /// The app's folders under one temporary folder.
        /// </summary>
        public sealed class TempFileSystem : IFileSystem
        {
            /// <summary>
            /// One GUID per instance keeps each TestApp's files apart.
            /// </summary>
            public string Root { get; } = Path.Combine(Path.GetTempPath(), "welnodex-" + Guid.NewGuid());
            public string TimerFolderPath => Path.Combine(Root, "Timer");
            public string LanGatewayFolderPath => Path.Combine(Root, "LanGateways");
            public string GroupsFolderPath => Path.Combine(Root, "Groups");
            public string PrivacyPolicyPathDE => Path.Combine(ApplicationFilesPath, "PrivacyPolicy_de.html");
            public string PrivacyPolicyPathEN => Path.Combine(ApplicationFilesPath, "PrivacyPolicy_en.html");
            public string SettingsFilePath => Path.Combine(ApplicationFilesPath, "Settings.csv");
            public string TemplateTimerPath => Path.Combine(ApplicationFilesPath, "TimerTypes.csv");
            public string AwsSettingsPath => Path.Combine(ApplicationFilesPath, "AwsSettings.json");
            /// <summary>
            /// This is where the constructor copied the shipped files, and the named file paths
            /// above resolve into it.
            /// </summary>
            public string ApplicationFilesPath => Path.Combine(Root, "Settings");
            public string HolidayFileDirectory => ApplicationFilesPath;
            public string CustomerInfoFilePath => Path.Combine(ApplicationFilesPath, "History.xml");
            /// <summary>
            /// Firmware and logging paths point at the root itself.
            /// </summary>
            public string FirmwareFilePath => Root;
            public string FirmwareFromWebFilePath => Root;
            public string TimeZonesFilePath => Path.Combine(ApplicationFilesPath, "TimeZones.csv");
            public bool FirstStartOfApplication => false;
            public string LoggingFilePath => Root;
            public event EventHandler<FileChangedEventArgs> FileChanged;

            public bool SaveFile(string path, string content)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, content);
                // Always reports true; IO failures surface as exceptions, not as false.
                return true;
            }

            public bool DeleteFile(string path)
            {
                // File.Delete does not throw for a missing file, so this also returns true when
                // nothing was there.
                File.Delete(path);
                return true;
            }

            /// <summary>
            /// A missing file yields null rather than an exception.
            /// </summary>
            public string LoadFile(string path) => File.Exists(path) ? File.ReadAllText(path) : null;
            public bool CreateDirectory(string path) => Directory.CreateDirectory(path).Exists;
            public List<string> GetPathsOfTimerFiles() => Files(TimerFolderPath);
            public List<string> GetPathsOfLanGatewayFiles() => Files(LanGatewayFolderPath);
            public List<string> GetPathsOfGroupFiles() => Files(GroupsFolderPath);
            public bool FileInUse() => false;
            public bool FileExists(string path) => File.Exists(path);
            /// <summary>
            /// A missing folder yields an empty list, so a fresh root reads as having no timers,
            /// gateways or groups.
            /// </summary>
            private static List<string> Files(string folder) => Directory.Exists(folder) ? Directory.GetFiles(folder).ToList() : new List<string>();
        }
    }
}
