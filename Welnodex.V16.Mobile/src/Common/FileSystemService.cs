/*
 * Passes file-dialog and program-file lookups through to the platform IFileSystemServiceMobile,
 * which is resolved once from DependencyService at construction. Each method first checks for a
 * missing platform implementation and then returns a fallback: an empty path, a null dictionary,
 * or the file name unchanged.
 */
using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Common;
using Xamarin.Forms;
using Welnodex.V16.Mobile.Interfaces;

namespace Welnodex.V16.Mobile.Common
{
    public class FileSystemService : IFileSystemServiceMobile, IFileSystemService
    {
        private readonly IFileSystemServiceMobile _system = DependencyService.Get<IFileSystemServiceMobile>();

        public string OpenFileDialog(string filterExtension1 = "", string filterExtension2 = "")
        {
            if (_system == null) return string.Empty;
            return _system.OpenFileDialog(filterExtension1, filterExtension2);
        }

        public string SaveFileDialog(string defaultName, string fileExtension)
        {
            if (_system == null) return string.Empty;
            // Produces its result without showing a dialog, by asking the platform for the full
            // program-files path of defaultName.
            return _system.GetFullProgramFilesPath(defaultName);
        }

        public Dictionary<string, string> GetSavedTimerProgramFiles()
        {
            if (_system == null) return null;
            return _system.GetSavedTimerProgramFiles();
        }

        public Dictionary<string, string> GetFirmwareUpdateFiles()
        {
            if (_system == null) return null;
            return _system.GetFirmwareUpdateFiles();
        }

        public string GetFullProgramFilesPath(string filename)
        {
            // Without a platform implementation the bare file name is returned, so callers still
            // get a non-null string.
            if (_system == null) return filename;
            return _system.GetFullProgramFilesPath(filename);
        }
    }
}
