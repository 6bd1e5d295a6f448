using System;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// Network configuration of a LAN gateway. XML attributes and JSON keys: mac, ip, subnet, gateway,
    /// dns, unicast, multicast, dhcp, sntp, url, port.
    /// </summary>
    public class NetConfig : INetConfig
    {
        private static readonly string[] Keys = { "mac", "ip", "subnet", "gateway", "dns", "unicast", "multicast", "sntp", "url", "port" };

        /// <summary>MAC address.</summary>
        public string MacAddress { get; set; }

        /// <summary>IP address.</summary>
        public string Address { get; set; }

        /// <summary>Address before the last change.</summary>
        public string OldAddress { get; set; }

        /// <summary>Subnet mask.</summary>
        public string Subnet { get; set; }

        /// <summary>Default gateway.</summary>
        public string Gateway { get; set; }

        /// <summary>DNS server.</summary>
        public string Dns { get; set; }

        /// <summary>Unicast address.</summary>
        public string Unicast { get; set; }

        /// <summary>Multicast address.</summary>
        public string Multicast { get; set; }

        /// <summary>Address from DHCP.</summary>
        public bool Dhcp { get; set; }

        /// <summary>Time server.</summary>
        public string Sntp { get; set; }

        /// <summary>Host name.</summary>
        public string Url { get; set; }

        /// <summary>HTTP port.</summary>
        public string Port { get; set; }

        /// <summary>The address to reach the gateway: Address, or Url when no address is known.</summary>
        public string GetAddress()
        {
            return string.IsNullOrEmpty(Address) ? Url : Address;
        }

        /// <summary>A copy.</summary>
        public INetConfig Clone()
        {
            return (INetConfig)MemberwiseClone();
        }

        /// <summary>The configuration as XML.</summary>
        public XElement ToXml()
        {
            var e = new XElement(nameof(NetConfig), XmlHelper.Attr("dhcp", Dhcp), XmlHelper.Attr("oldIp", OldAddress));
            var values = Values(this);
            for (var i = 0; i < Keys.Length; i++)
            {
                e.Add(XmlHelper.Attr(Keys[i], values[i]));
            }
            return e;
        }

        /// <summary>Reads the configuration from XML.</summary>
        public void FromXml(XElement config)
        {
            Set(k => config.ReadString(k));
            Dhcp = config.ReadBool("dhcp");
            OldAddress = config.ReadString("oldIp");
        }

        /// <summary>The configuration as JSON.</summary>
        public JObject ToJSON()
        {
            var json = new JObject();
            var values = Values(this);
            for (var i = 0; i < Keys.Length; i++)
            {
                json[Keys[i]] = values[i] ?? "";
            }
            json["dhcp"] = Dhcp;
            return json;
        }

        /// <summary>Only the time server as JSON.</summary>
        public JObject ToSntpJSON()
        {
            return new JObject { ["sntp"] = Sntp ?? "" };
        }

        /// <summary>Takes every value of another configuration.</summary>
        public void OverrideSettings(INetConfig netConfig)
        {
            var values = Values(netConfig);
            Set(k => values[Array.IndexOf(Keys, k)]);
            Dhcp = netConfig.Dhcp;
            OldAddress = netConfig.OldAddress;
        }

        private static string[] Values(INetConfig c)
        {
            return new[] { c.MacAddress, c.Address, c.Subnet, c.Gateway, c.Dns, c.Unicast, c.Multicast, c.Sntp, c.Url, c.Port };
        }

        private void Set(Func<string, string> value)
        {
            MacAddress = value("mac");
            Address = value("ip");
            Subnet = value("subnet");
            Gateway = value("gateway");
            Dns = value("dns");
            Unicast = value("unicast");
            Multicast = value("multicast");
            Sntp = value("sntp");
            Url = value("url");
            Port = value("port");
        }
    }
}
