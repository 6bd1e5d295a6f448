using Welnodex.V16.Core.Interfaces.Devices;
using System.Collections.Generic;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// What a gateway reported about itself in a status reply, including its timers and the address
    /// used to reach it.
    /// </summary>
    public interface ILanGatewayStatus
    {
        string Name { get; set; }

        /// <summary>
        /// MAC address of the timer.
        /// </summary>
        string MacAddress { get; set; }

        /// <summary>
        /// A counter reported by the gateway, kept as a plain integer.
        /// </summary>
        int RotationCount { get; set; }

        bool IsPinProtected { get; set; }

        /// <summary>
        /// One ITimer per system behind the gateway; the sysId parameters of ILanConnection pick
        /// one of these.
        /// </summary>
        List<ITimer> Systems { get; set; }

        /// <summary>
        /// IP-Address of the timer
        /// </summary>
        string IpAddress { get; set; }

        /// <summary>
        /// Address of the target
        /// </summary>
        string Url { get; set; }

        /// <summary>
        /// Port of the device(-internal function)
        /// </summary>
        string Port { get; set; }
    }
}
