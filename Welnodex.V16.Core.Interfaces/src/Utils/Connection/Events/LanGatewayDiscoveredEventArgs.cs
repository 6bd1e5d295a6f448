/*
 * Event data carrying the ILanGateway object found during discovery, stored at construction and
 * exposed through a read-only property.
 */
using System;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class LanGatewayDiscoveredEventArgs : EventArgs
    {
        public LanGatewayDiscoveredEventArgs(ILanGateway lanGateway)
        {
            LanGateway = lanGateway;
        }

        public ILanGateway LanGateway { get; }
    }
}
