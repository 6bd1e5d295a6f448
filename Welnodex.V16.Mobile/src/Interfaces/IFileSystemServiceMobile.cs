using System.Collections.Generic;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// The platform's file dialogs and the program and firmware files it keeps.
    /// </summary>
    public interface IFileSystemServiceMobile
    {
        string OpenFileDialog(string filterExtension1 = "", string filterExtension2 = "");

        string SaveFileDialog(string fileName, string fileExtension);

        Dictionary<string, string> GetSavedTimerProgramFiles();

        Dictionary<string, string> GetFirmwareUpdateFiles();

        string GetFullProgramFilesPath(string filename);
    }
}
