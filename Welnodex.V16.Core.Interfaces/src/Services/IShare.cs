/*
 * Sharing contract: Show takes a title, a message, a file path and a target path, and yields a
 * bool asynchronously.
 */
using System.Threading.Tasks;

namespace Welnodex.V16.Core.Interfaces.Services
{
    public interface IShare
    {
        Task<bool> Show(string title, string message, string filePath, string targetPath);
    }
}
