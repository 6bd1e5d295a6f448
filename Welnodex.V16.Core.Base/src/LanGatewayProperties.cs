using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// Fixed facts about a LAN gateway: firmware versions, manufacturer and features.
    /// </summary>
    public class LanGatewayProperties : ILanGatewayProperties
    {
        /// <summary>The gateway may connect to the cloud.</summary>
        public bool AwsConnectionAllowed { get; set; }

        /// <summary>The gateway has Bluetooth.</summary>
        public bool Bluetooth { get; set; }

        /// <summary>Firmware of the LAN module.</summary>
        public string LanModuleFirmwareVersion { get; set; }

        /// <summary>Firmware of the BLE module.</summary>
        public string BleModuleFirmwareVersion { get; set; }

        /// <summary>Readable version, e.g. "1.3.1 IP".</summary>
        public string FirmwareVersion => string.IsNullOrEmpty(LanModuleFirmwareVersion) ? "" : $"{LanModuleFirmwareVersion} IP";

        /// <summary>Manufacturer.</summary>
        public string Manufacturer { get; set; }

        /// <summary>OEM version.</summary>
        public OEMVersion OEMVersion { get; set; }

        /// <summary>The properties as XML.</summary>
        public XElement ToXml()
        {
            return new XElement(nameof(LanGatewayProperties), XmlHelper.Attr("AwsConnectionAllowed", AwsConnectionAllowed),
                XmlHelper.Attr("Bluetooth", Bluetooth), XmlHelper.Attr("LanModuleFirmwareVersion", LanModuleFirmwareVersion),
                XmlHelper.Attr("BleModuleFirmwareVersion", BleModuleFirmwareVersion), XmlHelper.Attr("Manufacturer", Manufacturer),
                XmlHelper.Attr("OEMVersion", (int)OEMVersion));
        }

        /// <summary>Reads the properties from XML.</summary>
        public void FromXml(XElement properties)
        {
            AwsConnectionAllowed = properties.ReadBool("AwsConnectionAllowed");
            Bluetooth = properties.ReadBool("Bluetooth");
            LanModuleFirmwareVersion = properties.ReadString("LanModuleFirmwareVersion");
            BleModuleFirmwareVersion = properties.ReadString("BleModuleFirmwareVersion");
            Manufacturer = properties.ReadString("Manufacturer");
            OEMVersion = (OEMVersion)properties.ReadInt("OEMVersion");
        }

        /// <summary>A copy.</summary>
        public ILanGatewayProperties Clone()
        {
            return (ILanGatewayProperties)MemberwiseClone();
        }

        /// <summary>True when every value is the same.</summary>
        public bool IsEqual(ILanGatewayProperties lanGatewayProperties)
        {
            return lanGatewayProperties != null && ToXml().ToString() == lanGatewayProperties.ToXml().ToString();
        }
    }
}
