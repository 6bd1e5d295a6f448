/*
 * Writes log messages at a Level under a settable MinimumLevel; WriteWithDetails adds optional
 * source file, member name and line, with the line defaulting to -1.
 */
namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface ILogger
    {
        Level MinimumLevel { get; set; }

        void Write(Level level, string message);

        void WriteWithDetails(Level logLevel,
            string message,
            string sourceFilePath = "",
            string memberName = "",
            int sourceLineNumber = -1);
    }
}
