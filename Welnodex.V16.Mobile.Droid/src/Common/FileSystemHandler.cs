/*
 * Provides the Android file-system service for the shared code and registers it with the
 * Xamarin.Forms DependencyService. It builds fixed paths under the app-data settings folder, the
 * documents folder and the external cache, and lists, reads, writes and deletes files there with
 * logging. It also copies bundled assets into place. The first instance in a process reads the
 * timestamp file into the static _lastUpdate and marks a first start when that file is absent;
 * because these fields are static, later instances share that state. CopyDefaultFiles uses both
 * values to decide which assets to overwrite, then rewrites the timestamp when anything was
 * copied.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Android.OS;
using Android.Content.Res;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.FileSystemHandler))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class FileSystemHandler : IFileSystem
    {
        /// <summary>
        /// Static, so the first-start result computed by the first instance holds for every later
        /// instance.
        /// </summary>
        private static bool _firstStartOfApplication = true;

        /// <summary>
        /// Milliseconds since the Unix epoch read from lastUpdate.info, or -1 when that file is
        /// missing; it is null only until the first instance is constructed.
        /// </summary>
        private static long? _lastUpdate;

        private static readonly string _settingsPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Welnodex", "V16", "Settings");

        private static readonly string _documentPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "documents", "Welnodex", "V16");

        private static readonly DateTime UnixEpoch = new DateTime(1970, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);

        private object _isSettingsFileUnsaved;

        public FileSystemHandler()
        {
            // SetLastUpdated always assigns a value, so this block runs once per process. First
            // start is decided from the same file's existence before its contents are read.
            if (!_lastUpdate.HasValue)
            {
                FirstStartOfApplication = !FileExists(LastUpdateFile);
                SetLastUpdated();
            }
        }

        public string ProgramFilesPath
        {
            get
            {
                return Path.Combine(_documentPath, "Programs");
            }
        }

        public string TimerSettingsfilesPath
        {
            get
            {
                return Path.Combine(_documentPath, "Config");
            }
        }

        private static string LastUpdateFile
        {
            get
            {
                return Path.Combine(_settingsPath, "lastUpdate.info");
            }
        }

        public string PrivacyPolicyPathDE
        {
            get
            {
                return Path.Combine(_settingsPath, "PrivacyPolicy_de.html");
            }
        }

        public string PrivacyPolicyPathEN
        {
            get
            {
                return Path.Combine(_settingsPath, "PrivacyPolicy_en.html");
            }
        }

        public string SettingsFilePath
        {
            get
            {
                return Path.Combine(_settingsPath, "Settings.csv");
            }
        }

        public string TemplateTimerPath
        {
            get
            {
                return Path.Combine(_settingsPath, "TimerTypes.csv");
            }
        }

        public string AwsSettingsPath
        {
            get
            {
                return Path.Combine(_settingsPath, "AwsSettings.json");
            }
        }

        public string ApplicationFilesPath
        {
            get
            {
                return _settingsPath;
            }
        }

        public string HolidayFileDirectory
        {
            get
            {
                return _settingsPath;
            }
        }

        public string CustomerInfoFilePath
        {
            get
            {
                return Path.Combine(_settingsPath, "History.xml");
            }
        }

        public bool FileInUse()
        {
            return false;
        }

        public bool FirstStartOfApplication
        {
            get
            {
                return _firstStartOfApplication;
            }
            private set
            {
                _firstStartOfApplication = value;
            }
        }

        public event EventHandler<FileChangedEventArgs> FileChanged;

        public string FirmwareFilePath
        {
            get
            {
                // Above API 22 storage access is a runtime permission. RequestPermissions only
                // starts the dialog and returns at once, so this getter carries on without knowing
                // the outcome.
                if ((int)Build.VERSION.SdkInt > 22)
                {
                    if (MainActivity.Context.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
                    {
                        MainActivity.Activity.RequestPermissions(MainActivity.PermissionsStorage, MainActivity.DefaultPermissionId);
                    }
                }

                // Returns the Firmware subfolder of the app-specific Downloads folder if it
                // exists, otherwise that Downloads folder itself, otherwise an empty string; e.g.
                // with no Firmware folder the caller gets the Downloads path.
                string firmwareFileDirectory = string.Empty;
                string rootPath = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                string folderPath = System.IO.Path.Combine(rootPath, "Firmware");

                var firmwareFolder = new Java.IO.File(folderPath);
                if (firmwareFolder.Exists())
                {
                    firmwareFileDirectory = folderPath;
                }
                else
                {
                    var downloadsFolder = new Java.IO.File(rootPath);
                    if (downloadsFolder.Exists())
                    {
                        firmwareFileDirectory = rootPath;
                    }
                }
                return firmwareFileDirectory;
            }
        }

        public string FirmwareFromWebFilePath
        {
            get
            {
                var result = string.Empty;

                string folderpath = System.IO.Path.Combine(Android.App.Application.Context.ExternalCacheDir.AbsolutePath, "firmware");

                Java.IO.File folder = new Java.IO.File(folderpath);

                // Mkdirs also creates missing parents; its result is not checked, so the path is
                // returned whether or not the folder could be created.
                if (!folder.Exists())
                {
                    folder.Mkdirs();
                }

                result = folderpath;

                return result;
            }
        }

        public bool FileExists(string path)
        {
            bool result = false;

            // A null or empty path gives false without touching the disk, and FileInfo.Exists is
            // also false for a path that names a directory.
            if (!string.IsNullOrEmpty(path))
                result = new FileInfo(path).Exists;

            return result;
        }

        public string TimerFolderPath
        {
            get
            {
                return Path.Combine(_documentPath, "Timer");
            }
        }

        public string LanGatewayFolderPath
        {
            get
            {
                return Path.Combine(_documentPath, "LanGateways");
            }
        }

        public string GroupsFolderPath
        {
            get
            {
                return Path.Combine(_documentPath, "Groups");
            }
        }

        public string TimeZonesFilePath
        {
            get
            {
                return Path.Combine(_settingsPath, "TimeZones.csv");
            }
        }

        public string LoggingFilePath
        {
            get
            {
                return Path.Combine(Android.App.Application.Context.ExternalCacheDir.AbsolutePath, "log");
            }
        }

        public List<string> GetPathsOfTimerFiles()
        {
            List<string> paths = new List<string>();

            Java.IO.File folder = new Java.IO.File(TimerFolderPath);

            // A missing folder yields an empty list; ListFiles returns every entry, so subfolders
            // appear among the paths too.
            if (folder.Exists())
            { 
                paths.AddRange(folder.ListFiles().Select(filePath => filePath.AbsolutePath));
            }

            return paths;
        }

        public List<string> GetPathsOfLanGatewayFiles()
        {
            List<string> paths = new List<string>();

            Java.IO.File folder = new Java.IO.File(LanGatewayFolderPath);

            if (folder.Exists())
            { 
                paths.AddRange(folder.ListFiles().Select(filePath => filePath.AbsolutePath));
            }
            return paths;
        }

        public List<string> GetPathsOfGroupFiles()
        {
            List<string> paths = new List<string>();

            Java.IO.File folder = new Java.IO.File(GroupsFolderPath);

            if (folder.Exists())
            {
                paths.AddRange(folder.ListFiles().Select(filePath => filePath.AbsolutePath));
            }
            return paths;
        }

        public bool SaveFile(string filePath, string content)
        {
            try
            {
                // The parent folder is created first because WriteAllText does not create
                // directories. CreateFolderIfNotExsits logs and swallows its own errors, so a
                // failure there surfaces as the write failing.
                CreateFolderIfNotExsits(Path.GetDirectoryName(filePath));
                Logger.Write(Level.Info, $"Writing file {filePath}");

                // Only the first 50 characters are logged, so a 10-character content is logged
                // whole. A null content makes Substring throw, which the catch turns into false.
                Logger.Write(Level.Info, $"File content\r\n{content.Substring(0, Math.Min(50, content.Length))}...");
                File.WriteAllText(filePath, content);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, $"Exception while writing file\r\n {ex}");
                return false;
            }
        }

        public bool DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    Logger.Write(Level.Info, $"Deleting file {path}");
                    File.Delete(path);
                }

                // The result reports whether the file is gone, so deleting a path that never
                // existed also returns true; any exception gives false.
                return !File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string LoadFile(string path)
        {
            string content = "";
            Logger.Write(Level.Info, $"Loading file {path}");

            // A null path returns the empty string, while a failed read (missing file, empty path,
            // access error) returns null, so callers can tell the two cases apart.
            if (path != null)
            {
                try
                {

                    content = File.ReadAllText(path);
                    Logger.Write(Level.Info, $"File content\r\n{content.Substring(0, Math.Min(50, content.Length))}...");
                }
                catch
                {
                    content = null;
                }
            }

            return content;
        }

        public bool CreateDirectory(string path)
        {
            // Directory.Create builds any missing parent folders. The result is always true, and
            // exceptions from Create reach the caller.
            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                directory.Create();
            }
            return true;
        }

        private void CreateFolderIfNotExsits(string folder)
        {
            try
            {
                // FileInfo.Exists is false for an existing directory, so CreateDirectory also runs
                // for folders already present, which leaves them unchanged.
                if (!new FileInfo(folder).Exists)
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, ex.ToString());
            }
        }

        public bool CopyDefaultFiles(AssetManager assets)
        {
            bool result = false;
            try
            {
                // Timer samples are copied only when lastUpdate.info was absent at startup; later
                // starts skip the timer assets entirely.
                if (FirstStartOfApplication)
                {
                    result = CopyTimerFiles(assets);
                }

                CheckForDirectories();

                // The non-short-circuit | makes both copy methods run even when an earlier one
                // returns true. The settings copy also creates the settings folder that
                // UpdateLastUpdated writes into.
                result = CopyApplicationFiles(assets) | CopyDefaultPrograms(assets) | result;
                if (result)
                {
                    // The new stamp is written to disk only; the static _lastUpdate keeps its old
                    // value for the rest of the process.
                    UpdateLastUpdated();
                }

            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        private void CheckForDirectories()
        {
            CreateDirectory(LanGatewayFolderPath);
            CreateDirectory(GroupsFolderPath);
        }

        private static void UpdateLastUpdated()
        {
            File.WriteAllText(LastUpdateFile, $"{GetMillisecondsSinceUnixEpoch(DateTime.Now)}");
        }

        private void SetLastUpdated()
        {
            // A missing file gives -1, which IsFileUpToDate treats as no recorded update.
            _lastUpdate = FileExists(LastUpdateFile) ? Convert.ToInt64(File.ReadAllText(LastUpdateFile)) : -1;
        }

        /// <summary>
        /// Drops seconds and milliseconds, treats the rest as local time and converts to UTC. For
        /// example, local 10:37:45.900 is counted as 10:37:00, so stamps have minute precision in
        /// the same unit as Java's File.LastModified.
        /// </summary>
        private static long GetMillisecondsSinceUnixEpoch(DateTime current)
        {
            var date = new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, 0,
                DateTimeKind.Local);
            return (long) (date.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        private bool CopyDefaultPrograms(AssetManager assets)
        {
            return CopyFiles(assets, "Files/Programs", ProgramFilesPath, false);
        }

        private bool CopyTimerFiles(AssetManager assets)
        {
            return CopyFiles(assets, "Files/Timer", TimerFolderPath, false);
        }

        private bool CopyLanGatewayFiles(AssetManager assets)
        {
            return CopyFiles(assets, "Files/LanGateways", LanGatewayFolderPath, false);
        }

        private bool CopyGroupFiles(AssetManager assets)
        {
            return CopyFiles(assets, "Files/Groups", GroupsFolderPath, false);
        }

        private bool CopyApplicationFiles(AssetManager assets)
        {
            // Settings assets are the only ones copied with systemFiles set, so they follow the
            // stricter existence rule in IsFileUpToDate.
            return CopyFiles(assets, "Files/Settings", _settingsPath, true);
        }

        private bool CopyFiles(AssetManager assets, string assetsPrefix, string rootFolder, bool systemFiles,
            List<string> ignore = null)
        {
            bool result = false;

            CreateDirectory(rootFolder);

            // AssetManager.List returns names relative to the prefix, so each name is combined
            // with both the asset prefix and the destination folder.
            var allAssets = assets.List(assetsPrefix).ToList();
            foreach (var asset in allAssets)
            {
                if (ignore != null && ignore.Contains(asset)) continue;

                var assetFilePath = Path.Combine(assetsPrefix, asset);
                var destFilePath = Path.Combine(rootFolder, asset);

                // The result is true when at least one asset was copied; an empty asset folder, or
                // all files up to date, yields false.
                if (!IsFileUpToDate(destFilePath, systemFiles))
                {
                    CopyFiles(assets, assetFilePath, destFilePath);
                    result = true;
                }
            }

            return result;
        }

        private void CopyFiles(AssetManager assets, string assetFilePath, string fileSystemPath)
        {
            // Text files are decoded and written back through File.WriteAllText, while other files
            // are copied byte for byte in 2048-byte chunks. FileMode.Create truncates an existing
            // target.
            if (IsTextFile(fileSystemPath))
            {
                using (var sourceStream = new StreamReader(assets.Open(assetFilePath)))
                {
                    File.WriteAllText(fileSystemPath, sourceStream.ReadToEnd());
                }
            }
            else
            {
                using (var inputStream = new BinaryReader(assets.Open(assetFilePath)))
                using (var outputStream = new BinaryWriter(new FileStream(fileSystemPath, FileMode.Create)))
                {
                    var buffer = new byte[2048];
                    int numBytes;

                    while ((numBytes = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                        outputStream.Write(buffer, 0, numBytes);
                }
            }
        }

        bool IsTextFile(string fileName)
        {
            // EndsWith is case-sensitive here, so a name such as "A.CSV" takes the binary path.
            return fileName.EndsWith(".csv") || 
                   fileName.EndsWith(".tsml") ||
                   fileName.EndsWith(".json") ||
                   fileName.EndsWith(".xml")  ||
                   fileName.EndsWith(".txt");

        }

        private bool IsFileUpToDate(string systemFilePath, bool systemFiles)
        {
            bool result = false;

            // Settings files count as current when they exist, except TimerTypes.csv, which must
            // also be older than the recorded stamp. With a stamp of -1, TimerTypes.csv is always
            // recopied.
            if (systemFiles)
            {
                result = FileExists(systemFilePath);

                if (result && systemFilePath.Equals(TemplateTimerPath))
                {
                    var file = new Java.IO.File(systemFilePath);
                    result = _lastUpdate > 0 && file.LastModified() < _lastUpdate;
                }
            }
            else
            {
                // Java's LastModified is 0 for a missing file, so other files count as current
                // only when a stamp exists and the file does. On a first start with stamp -1,
                // every asset in the folder is overwritten.
                Java.IO.File file = new Java.IO.File(systemFilePath);
                result = _lastUpdate > 0 && file.LastModified() > 0;
            }

            return result;
        }
    }
}
