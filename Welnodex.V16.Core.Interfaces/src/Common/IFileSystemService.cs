/*
 * Shows open and save file dialogs and returns the chosen path as a string; the open dialog
 * filters by up to two extensions.
 */
namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface IFileSystemService
    {
        string OpenFileDialog(string filterExtension1 = "", string filterExtension2 = "");
        string SaveFileDialog(string defaultName, string fileExtension);
    }
}
