using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// The state of one channel as read from a timer: its relay and how it is driven.
    /// </summary>
    public class ChannelState
    {
        public ChannelState(bool relais, ChannelStateType type)
        {
            Relais = relais;
            Type = type;
        }

        /// <summary>
        /// True while the relay is closed.
        /// </summary>
        public bool Relais { get; }

        public ChannelStateType Type { get; }
    }
}
