/*
 * Lists saved program files and firmware zip archives for the mobile layer, returning dictionaries
 * that map each entry's name to its full path. Each method creates a new FileSystemHandler only to
 * read its path properties. If no handler existed before in the process, that construction also
 * runs the handler's one-time first-start check.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Interfaces;
using Java.IO;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using File = Java.IO.File;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.FileSystemService))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    /// <summary>
    /// Lists program and firmware files through a new FileSystemHandler each time.
    /// </summary>
    public class FileSystemService : IFileSystemServiceMobile, IFileSystemService
    {
        #region Private Attributes

        /// <summary>
        /// Readonly and initialized to true, so the guarded blocks below run on every call.
        /// </summary>
        readonly bool FileSystemWorkPosible = true;

        #endregion Private Attributes

        #region Public Methods

        public string OpenFileDialog(string filterExtension1 = "", string filterExtension2 = "")
        {
            throw new NotImplementedException();
        }

        public string SaveFileDialog(string fileName, string fileExtension)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, string> GetSavedTimerProgramFiles()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (FileSystemWorkPosible)
            {
                FileSystemHandler fsh = new FileSystemHandler();

                // GetFileSystemInfos throws if the program folder does not exist.
                System.IO.FileSystemInfo[] subfiles = (new DirectoryInfo(fsh.ProgramFilesPath)).GetFileSystemInfos();

                foreach (System.IO.FileSystemInfo subfile in subfiles)
                {
                    if (subfile != null)
                    {
                        // The dictionary is keyed by name; subfolders are listed as well.
                        result.Add(subfile.Name, subfile.FullName);
                    }
                }
            }

            return result;
        }

        public Dictionary<string, string> GetFirmwareUpdateFiles()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (FileSystemWorkPosible)
            {
                // On API 23 and later, reading FirmwareFilePath may request storage permission
                // without waiting for the answer, so a first listing can run before access is
                // granted.
                FileSystemHandler fsh = new FileSystemHandler();

                // When FirmwareFilePath is empty, DirectoryInfo throws an ArgumentException.
                System.IO.FileSystemInfo[] subfiles = (new DirectoryInfo(fsh.FirmwareFilePath)).GetFileSystemInfos();

                foreach (System.IO.FileSystemInfo subfile in subfiles)
                {
                    if (subfile != null)
                    {
                        // Only ".zip" and ".ZIP" match; mixed case such as ".Zip" is skipped.
                        if (subfile.Extension.Equals(".zip") || subfile.Extension.Equals(".ZIP"))
                        {
                            // Names are unique within one directory listing, so Add cannot meet a
                            // duplicate key here.
                            result.Add(subfile.Name, subfile.FullName);
                        }
                    }
                }
            }
            
            // An empty dictionary means no zip file matched; a missing folder throws instead.
            return result;
        }

        public string GetFullProgramFilesPath(string filename)
        {
            FileSystemHandler fsh = new FileSystemHandler();
            // Only joins the two paths and does not check that the file exists. For example,
            // "a.tsml" gives the Programs folder path followed by "a.tsml". A rooted filename is
            // returned unchanged by Path.Combine.
            return Path.Combine( fsh.ProgramFilesPath, filename );
        }
        #endregion Public Methods
    }
}
