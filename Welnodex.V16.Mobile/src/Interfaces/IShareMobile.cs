using System.Threading.Tasks;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Shares a file through the platform and names the folder it copies shared files to.
    /// </summary>
    public interface IShareMobile
    {
        Task<bool> Show(string subject, string message, string source, string targetPath);

        string GetTempPath();
    }
}
