/*
 * Forwards every file operation and path property to the platform IFileSystem supplied by
 * Xamarin.Forms' DependencyService, so shared code can use one object on each platform. When no
 * implementation is registered, members fall back instead of throwing. Bool operations report
 * false, paths and file lists come back null, and FirstStartOfApplication reports true.
 */
using Welnodex.V16.Core.Interfaces.Common;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    public class FileSystemHandler: IFileSystem
    {
        /// <summary>
        /// Resolved once in the field initializer, so the platform implementation must be
        /// registered with DependencyService before this handler is created. A null result is kept,
        /// and every member then returns its fallback.
        /// </summary>
        private readonly IFileSystem _system = DependencyService.Get<IFileSystem>();


        public bool SaveFile(string path, string content)
        {
            // False covers both a false result from the platform and a missing platform
            // implementation.
            return _system?.SaveFile(path, content) ?? false;
        }

        public bool DeleteFile(string path)
        {
            return _system?.DeleteFile(path) ?? false;
        }

        public string LoadFile(string path)
        {
            try
            {
                return _system?.LoadFile(path);
            }
            catch (Exception)
            {
                // Any exception from the platform read is caught, and the literal text error is
                // returned in place of the content. With no platform implementation the result is
                // null instead.
                return "error";
            }
        }

        public string TimerFolderPath => _system?.TimerFolderPath;
        public string LanGatewayFolderPath => _system?.LanGatewayFolderPath;
        public string GroupsFolderPath => _system?.GroupsFolderPath;

        public List<string> GetPathsOfTimerFiles()
        {
            return _system?.GetPathsOfTimerFiles();
        }

        public List<string> GetPathsOfLanGatewayFiles()
        {
            return _system?.GetPathsOfLanGatewayFiles();
        }
        
        public List<string> GetPathsOfGroupFiles()
        {
            return _system?.GetPathsOfGroupFiles();
        }

        public string PrivacyPolicyPathDE => _system?.PrivacyPolicyPathDE;
        public string PrivacyPolicyPathEN => _system?.PrivacyPolicyPathEN;

        public string SettingsFilePath => _system?.SettingsFilePath;

        public string TemplateTimerPath => _system?.TemplateTimerPath;

        public string AwsSettingsPath => _system?.AwsSettingsPath;

        public string ApplicationFilesPath => _system?.ApplicationFilesPath;

        public string HolidayFileDirectory => _system?.HolidayFileDirectory;
        public string TimeZonesFilePath => _system?.TimeZonesFilePath;

        /// <summary>
        ///     Gets the path of the customer info directory.  Contains LC100/Timer cfg for customer
        /// </summary>
        public string CustomerInfoFilePath { get; private set; }

        public bool FileInUse()
        {
            return false;
        }

        public event EventHandler<FileChangedEventArgs> FileChanged;
        public string FirmwareFilePath => _system?.FirmwareFilePath;

        public string FirmwareFromWebFilePath => _system?.FirmwareFromWebFilePath;

        public bool FileExists(string path)
        {
            return _system?.FileExists(path) ?? false;
        }

        public bool CreateDirectory(string path)
        {
            return _system?.CreateDirectory(path) ?? false;
        }

        /// <summary>
        /// Falls back to true, unlike the bool operations above, which fall back to false.
        /// </summary>
        public bool FirstStartOfApplication => _system?.FirstStartOfApplication ?? true;
        public string LoggingFilePath => _system?.LoggingFilePath;
    }
}
