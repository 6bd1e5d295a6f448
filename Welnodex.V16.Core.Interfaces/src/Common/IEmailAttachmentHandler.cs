using System.Threading.Tasks;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Handling Email attachments. 
    /// </summary>
    public interface IEmailAttachmentHandler
    {
        /// <summary>
        /// Save an attachment in the filesystem for Android
        /// </summary>
        Task<string> SaveEmailAttachment(string fileName, string fileContents);

        /// <summary>
        /// open a file with the default application. Used for Android only
        /// </summary>
        /// <returns>null</returns>
        Task<string> OpenEmailAttachment(string filePath);
    }
}
