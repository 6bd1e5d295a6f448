/*
 * Holds one channel's display state as settable members: name, activity flag, counters, channel
 * and relay status, and visibility flags.
 */
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Mobile.Common
{
    public class ChannelData
    {

        public int Id { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public int TotalCounter { get; set; }

        public int NextService { get; set; }

        public int CurrentCounter { get; set; }

        public ChannelStateType ChannelState;

        public bool RelaisStatus { get; set; }

        public bool CounterRelaisVisible { get; set; }

        public bool HeadlineVisible { get; set; }

        /// <summary>
        /// Localized channel word followed by the one-based number, so Id 0 gives the word plus
        /// "1".
        /// </summary>
        public string DefaultName => string.Format("{0} {1}",Localisation.Translate("channel", -1), Id + 1);
	}
	
}
