/*
 * Event data reporting that a LAN gateway, identified by Guid, is not in sync, along with the time
 * it last synced.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class LanGatewayNotSyncEventArgs : EventArgs
    {
        public LanGatewayNotSyncEventArgs(Guid lanGatewayId, DateTime lastSync)
        {
            LanGatewayId = lanGatewayId;
            LastSync = lastSync;
        }

        public Guid LanGatewayId { get; }

        public DateTime LastSync { get; }
    }
}
