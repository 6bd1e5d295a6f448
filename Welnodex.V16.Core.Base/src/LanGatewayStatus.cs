using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// What a gateway reports about itself in a status reply.
    /// </summary>
    public class LanGatewayStatus : ILanGatewayStatus
    {
        /// <summary>Name of the gateway.</summary>
        public string Name { get; set; }

        /// <summary>MAC address.</summary>
        public string MacAddress { get; set; }

        /// <summary>Rotation count.</summary>
        public int RotationCount { get; set; }

        /// <summary>The gateway has a PIN.</summary>
        public bool IsPinProtected { get; set; }

        /// <summary>The timers behind the gateway.</summary>
        public List<ITimer> Systems { get; set; } = new List<ITimer>();

        /// <summary>IP address.</summary>
        public string IpAddress { get; set; }

        /// <summary>Address of the target.</summary>
        public string Url { get; set; }

        /// <summary>Port.</summary>
        public string Port { get; set; }
    }
}
