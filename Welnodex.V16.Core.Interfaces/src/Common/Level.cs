using Welnodex.V16.Core.Interfaces.Services;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Log severity, ordered from least to most severe. Any threshold comparison depends on this
    /// declaration order.
    /// </summary>
    public enum Level
    {
        Dev,
        Info,
        Warning,
        Error,
        Fatal,

        // Other names of the levels above, as the callers write them.
        Trace = Dev,
        TRACE = Dev,
        Verbose = Dev,
        Debug = Dev,
        DEBUG = Dev,
        Information = Info,
        INFO = Info,
        Normal = Info,
        Warn = Warning,
        WARNING = Warning,
        ERROR = Error
    }
}
