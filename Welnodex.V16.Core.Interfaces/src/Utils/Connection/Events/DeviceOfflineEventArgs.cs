/*
 * Event data carrying the Guid of a LAN gateway for an event reporting it offline; the value is
 * fixed at construction.
 */
using System;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class DeviceOfflineEventArgs : EventArgs
    {
        public DeviceOfflineEventArgs(Guid lanGatewayid)
        {
            LanGatewayId = lanGatewayid;
        }

        public Guid LanGatewayId { get; }
    }
}
