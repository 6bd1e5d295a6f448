/*
 * Event data carrying the ILanGateway instance, as passed in, for an event signalling that an add
 * succeeded.
 */
using System;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class AddSuccessfulEventArgs : EventArgs
    {
        public AddSuccessfulEventArgs(ILanGateway lanGateway)
        {
            LanGateway = lanGateway;
        }

        public ILanGateway LanGateway { get; }
    }
}
