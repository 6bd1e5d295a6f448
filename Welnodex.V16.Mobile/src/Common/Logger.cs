/*
 * Formats log messages and hands them to the platform ILoggerMobile from DependencyService,
 * dropping any whose level is below MinimumLevel.
 */
using Welnodex.V16.Core.Interfaces.Common;
using System;
using System.Runtime.CompilerServices;
using Welnodex.V16.Mobile.Interfaces;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    public class Logger : ILogger
    {
        private readonly ILoggerMobile _system = DependencyService.Get<ILoggerMobile>();

        public Level MinimumLevel { get; set; } = Level.Debug;

        /// <summary>
        /// The compiler fills the caller-info parameters at each call site, producing a prefix like
        /// File.cs-&gt;Method[42]: before the message.
        /// </summary>
        public void WriteWithDetails(Level logLevel, string message,
            [CallerFilePath] string sourceFilePath = "",
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int sourceLineNumber = -1)
        {
            Write(logLevel, $"{sourceFilePath}->{memberName}[{sourceLineNumber}]: {message}");
        }

        public void Write(Level level, string message)
        {
            // Filtering happens before the platform check, so messages below MinimumLevel are
            // dropped without throwing even when no platform logger exists.
            if (level < MinimumLevel)
                return;

            if (_system != null)
            {
                // The timestamp comes from local time (DateTime.Now), and the level name is
                // upper-cased.
                message = $"[{DateTime.Now}][V16]:{level.ToString().ToUpper()}: {message}";
                _system.Write(level, message);
            }
            else
            {
                throw new Exception("DependencyService not implemented");
            }
        }
    }
}
