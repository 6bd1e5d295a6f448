/*
 * Event data carrying the ITimer whose settings were received, fixed at construction.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class TimerSettingsReceivedEventArgs : EventArgs
    {
        public TimerSettingsReceivedEventArgs(ITimer timer)
        {
            Timer = timer;
        }
        public ITimer Timer { get; }
    }
}
