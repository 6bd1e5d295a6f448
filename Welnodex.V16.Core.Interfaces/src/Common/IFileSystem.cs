/*
 * Abstracts the app's storage: it exposes fixed paths for the timer, LAN gateway and group
 * folders, the settings and template files, firmware, privacy policies in two languages, time
 * zones and logging. Files are saved, loaded and deleted as strings by path. Save, delete and
 * directory creation report success as a bool. Three methods list the paths of timer, LAN gateway
 * and group files, and the FileChanged event lets listeners react to file changes.
 */
using System;
using System.Collections.Generic;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface IFileSystem
    {
        string TimerFolderPath { get; }
        string LanGatewayFolderPath { get; }
        string GroupsFolderPath { get; }
        string PrivacyPolicyPathDE { get; }
        string PrivacyPolicyPathEN { get; }
        string SettingsFilePath { get; }
        string TemplateTimerPath { get; }
        string AwsSettingsPath { get; }
        string ApplicationFilesPath { get; }
        string HolidayFileDirectory { get; }
        string CustomerInfoFilePath { get; }
        string FirmwareFilePath { get; }
        string FirmwareFromWebFilePath { get; }
        string TimeZonesFilePath { get; }
        bool FirstStartOfApplication { get; }
        string LoggingFilePath { get; }
        bool SaveFile(string path, string content);
        bool DeleteFile(string path);
        string LoadFile(string path);
        bool CreateDirectory(string path);
        List<string> GetPathsOfTimerFiles();
        List<string> GetPathsOfLanGatewayFiles();
        List<string> GetPathsOfGroupFiles();
        bool FileInUse();
        event EventHandler<FileChangedEventArgs> FileChanged;
        bool FileExists(string path);
    }
}
