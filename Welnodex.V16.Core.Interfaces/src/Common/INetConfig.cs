/*
 * Holds a device's network configuration as strings, from MAC, address, subnet, gateway and DNS to
 * SNTP, URL and port, plus a DHCP flag. It serializes to and from XML and to JSON, with a separate
 * SNTP-only JSON form, and OverrideSettings takes another INetConfig.
 */
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface INetConfig
    {
        string MacAddress { get; set; }
        string Address { get; set; }
        string OldAddress { get; set; }
        string Subnet { get; set; }
        string Gateway { get; set; }
        string Dns { get; set; }
        string Unicast { get; set; }
        string Multicast { get; set; }
        bool Dhcp { get; set; }
        string Sntp { get; set; }
        string Url { get; set; }
        string Port { get; set; }
        string GetAddress();

        INetConfig Clone();
        XElement ToXml();
        void FromXml(XElement config);
        JObject ToJSON();
        JObject ToSntpJSON();
        void OverrideSettings(INetConfig netConfig);
    }
}
