using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// A channel extension module: its channels follow the timer's channels at ChannelOffset.
    /// </summary>
    public class ChannelExtension : IChannelExtension
    {
        /// <summary>
        /// A module with channelCount channels behind channelOffset.
        /// </summary>
        public ChannelExtension(int channelOffset, int channelCount = 2)
        {
            Id = Guid.NewGuid();
            ChannelOffset = channelOffset;
            Channels = new ObservableCollection<IChannel>(Enumerable.Range(0, channelCount).Select(i => (IChannel)new Channel(i, channelOffset)));
        }

        /// <summary>App-side identity of the module.</summary>
        public Guid Id { get; set; }

        /// <summary>Device id string reported by the module.</summary>
        public string DeviceID { get; set; }

        /// <summary>Raw MAC address.</summary>
        public string NativeMac { get; set; }

        /// <summary>Bluetooth address.</summary>
        public string BluetoothAddress { get; set; }

        /// <summary>Advertised Bluetooth name.</summary>
        public string BluetoothName { get; set; }

        /// <summary>Type information read from the module.</summary>
        public DeviceInfo DeviceInfo { get; set; }

        /// <summary>The channels of the module.</summary>
        public ObservableCollection<IChannel> Channels { get; private set; }

        /// <summary>Number of channels.</summary>
        public int NumberOfChannels => Channels.Count;

        /// <summary>Number of channels before the module's channels.</summary>
        public int ChannelOffset { get; }

        /// <summary>A full copy of the module.</summary>
        public IChannelExtension Clone()
        {
            var clone = (ChannelExtension)MemberwiseClone();
            clone.Channels = new ObservableCollection<IChannel>(Channels.Select(c => c.Clone()));
            return clone;
        }

        internal static XElement ToXml(IChannelExtension x)
        {
            return new XElement(nameof(ChannelExtension), XmlHelper.Attr("Id", x.Id), XmlHelper.Attr("DeviceID", x.DeviceID),
                XmlHelper.Attr("NativeMac", x.NativeMac), XmlHelper.Attr("BluetoothAddress", x.BluetoothAddress),
                XmlHelper.Attr("BluetoothName", x.BluetoothName), XmlHelper.Attr("Offset", x.ChannelOffset),
                x.Channels.Select(Channel.ToXml));
        }

        internal static ChannelExtension FromXml(XElement e)
        {
            return new ChannelExtension(e.ReadInt("Offset"), 0)
            {
                Id = e.ReadGuid("Id"), DeviceID = e.ReadString("DeviceID"), NativeMac = e.ReadString("NativeMac"),
                BluetoothAddress = e.ReadString("BluetoothAddress"), BluetoothName = e.ReadString("BluetoothName"),
                Channels = new ObservableCollection<IChannel>(e.Elements(nameof(Channel)).Select(Channel.FromXml))
            };
        }
    }
}
