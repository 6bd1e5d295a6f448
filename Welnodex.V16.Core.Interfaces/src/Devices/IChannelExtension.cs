using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using System.Collections.ObjectModel;
using Welnodex.V16.Core.Interfaces.Utils.Connection;

namespace Welnodex.V16.Core.Interfaces.Devices
{
    /// <summary>
    /// Interface to let a timer extension have a set of channels. This gets merged into
    /// the timer channels at TimerSettings.
    /// </summary>
    /// <seealso cref="ITimerSettings.UpdateChannels"/>
    public interface IChannelExtension : IExtension
    {
        /// <summary>
        /// Gets the channels of this timer extension
        /// </summary>
        ObservableCollection<IChannel> Channels { get; }

        /// <summary>
        /// Gets the number of channels
        /// </summary>
        int NumberOfChannels { get; }

        /// <summary>
        /// Gets the offset for channel numbers regarding to the timer. Timer channels are in [1..n],
        /// so you need the offset to get the channels from 0..no and you should not forget to add
        /// the offset to get back to the timer channels
        /// </summary>
        int ChannelOffset { get; }

        /// <summary>
        /// Makes a full copy of the class
        /// </summary>
        /// <returns>The copied object</returns>
        IChannelExtension Clone();
    }
}
