using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// One switching channel. Id is zero-based, ChannelNr one-based; Offset places extension channels after the timer's own.
    /// </summary>
    public class Channel : IChannel
    {
        /// <summary>
        /// A channel of the timer itself.
        /// </summary>
        public Channel(int channelId) : this(channelId, 0)
        {
        }

        /// <summary>
        /// A channel behind the given offset, e.g. id 0 with offset 2 is CH3.
        /// </summary>
        public Channel(int channelId, int offset)
        {
            Id = channelId;
            Offset = offset;
            Name = DefaultName;
            IsAvailable = true;
        }

        /// <summary>Zero-based number of the channel on its device.</summary>
        public int Id { get; }

        /// <summary>One-based number of the channel on its device.</summary>
        public int ChannelNr => Id + 1;

        /// <summary>Number of channels before this device's channels.</summary>
        public int Offset { get; }

        /// <summary>Name shown for the channel.</summary>
        public string Name { get; set; }

        /// <summary>"CH" and the one-based number with offset.</summary>
        public string DefaultName => $"CH{ChannelNrWithOffset}";

        /// <summary>How the channel is driven.</summary>
        public ChannelStateType State { get; set; }

        /// <summary>True while the relay is closed.</summary>
        public bool RelaisStatus { get; set; }

        /// <summary>Service hours until the next service.</summary>
        public uint ServiceHourCounter { get; set; }

        /// <summary>Resettable running hours.</summary>
        public uint ServiceHourCounterActual { get; set; }

        /// <summary>Asks for a reset of ServiceHourCounterActual.</summary>
        public bool ResetServiceHourCountActual { get; set; }

        /// <summary>False while the device of the channel is missing.</summary>
        public bool IsAvailable { get; set; }

        /// <summary>Id plus offset, the channel number that time commands use.</summary>
        public int ChannelIdWithOffset => Id + Offset;

        /// <summary>ChannelNr plus offset.</summary>
        public int ChannelNrWithOffset => ChannelNr + Offset;

        /// <summary>Time of the last state read.</summary>
        public string LastStateUpdate { get; set; }

        /// <summary>A copy of the channel.</summary>
        public IChannel Clone()
        {
            return (IChannel)MemberwiseClone();
        }

        internal static XElement ToXml(IChannel c)
        {
            return new XElement(nameof(Channel), XmlHelper.Attr("Id", c.Id), XmlHelper.Attr("Offset", c.Offset), XmlHelper.Attr("Name", c.Name),
                XmlHelper.Attr("State", (int)c.State), XmlHelper.Attr("ServiceHourCounter", c.ServiceHourCounter),
                XmlHelper.Attr("ServiceHourCounterActual", c.ServiceHourCounterActual));
        }

        internal static Channel FromXml(XElement e)
        {
            var channel = new Channel(e.ReadInt("Id"), e.ReadInt("Offset"));
            channel.Name = e.ReadString("Name") ?? channel.Name;
            channel.State = (ChannelStateType)e.ReadInt("State");
            channel.ServiceHourCounter = (uint?)e.Attribute("ServiceHourCounter") ?? 0;
            channel.ServiceHourCounterActual = (uint?)e.Attribute("ServiceHourCounterActual") ?? 0;
            return channel;
        }
    }
}
