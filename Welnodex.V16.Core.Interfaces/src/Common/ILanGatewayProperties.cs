using Welnodex.V16.Core.Interfaces.Enums;
using System.Xml.Linq;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Fixed facts about a gateway: firmware versions, manufacturer and features, stored as XML.
    /// </summary>
    public interface ILanGatewayProperties
    {
        bool AwsConnectionAllowed { get; set; }

        bool Bluetooth { get; set; }

        /// <summary>Version of the Firmware on the LAN Gateway</summary>
        string LanModuleFirmwareVersion { get; set; }

        /// <summary>Version of the Firmware on the BLE Module</summary>
        string BleModuleFirmwareVersion { get; set; }

        /// <summary>User readable full version string, e.g. 1.3.1 IP</summary>
        string FirmwareVersion { get; }

        string Manufacturer { get; set; }

        OEMVersion OEMVersion { get; set; }

        XElement ToXml();
        void FromXml(XElement properties);
        ILanGatewayProperties Clone();
        /// <summary>
        /// Compares the values field by field, so a clone counts as equal to its source.
        /// </summary>
        bool IsEqual(ILanGatewayProperties lanGatewayProperties);
    }
}
