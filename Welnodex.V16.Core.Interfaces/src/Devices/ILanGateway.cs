/*
 * Describes a LAN gateway as a device type built on ITalentoDevice. It adds a name, a network
 * configuration, separate LAN and AWS online flags, PIN fields, sync time and modification
 * timestamps. Gateways convert to and from XML, and to JSON through a shadow flag. Clone,
 * OverrideSettings and the two ApplyStatus overloads move state between gateway objects, or from
 * an ILanGatewayStatus into a gateway.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Newtonsoft.Json.Linq;
using System;

namespace Welnodex.V16.Core.Interfaces.Devices
{
    public interface ILanGateway : ITalentoDevice
    {        
        string Name { get; set; }        

        INetConfig NetConfig { get; set; }

        Guid LanGatewayId { get; set; }

        bool LanOnlineState { get; set; }

        bool AwsOnlineState { get; set; }

        DateTime LastSync { get; set; }

        ILanGatewayProperties LanGatewayProperties { get; set; }

        ILanGatewaySettings LanGatewaySettings { get; set; }

        string SerialNumber { get; set; }

        string Pin { get; set; }

        string TemporaryPin { get; set; }

        bool IsPinProtected { get; set; }    
        
        bool IsFromStatus { get; set; }
        
        bool ConnectedToAws { get; set; }

        bool IsDeviceUpToDate { get; set; }

        long LastModified { get; set; }

        long LastTransmitted { get; set; }

        string ToXml();

        void FromXml(string xmlContent);

        ILanGateway Clone();

        JObject ToJSON(bool isShadow);

        void OverrideSettings(ILanGateway newLanGateway);

        void ApplyStatus(ILanGatewayStatus lanGatewayStatus);

        void ApplyStatus(ILanGateway lanGateway);
    }
}
