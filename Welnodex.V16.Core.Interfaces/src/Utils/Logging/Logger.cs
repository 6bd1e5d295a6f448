using System.Runtime.CompilerServices;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Interfaces.Utils.Logging
{
    /// <summary>
    /// The app-wide log. It hands every entry on to the logger given to InitLogger; before that,
    /// entries are dropped.
    /// </summary>
    public static class Logger
    {
        private static ILogger _logger;

        public static void InitLogger(ILogger logger)
        {
            _logger = logger;
        }

        public static void Write(Level level, string message)
        {
            _logger?.Write(level, message);
        }

        public static void WriteWithDetails(Level level, string message,
            [CallerFilePath] string sourceFilePath = "",
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int sourceLineNumber = -1)
        {
            _logger?.WriteWithDetails(level, message, sourceFilePath, memberName, sourceLineNumber);
        }
    }
}
