using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// The platform's log.
    /// </summary>
    public interface ILoggerMobile
    {
        void Write(Level level, string message);
    }
}
