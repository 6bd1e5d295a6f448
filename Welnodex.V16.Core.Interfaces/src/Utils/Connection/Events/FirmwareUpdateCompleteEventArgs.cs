/*
 * Event data with a single read-only flag, fixed at construction, telling whether a firmware
 * update finished completely.
 */
using System;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class FirmwareUpdateCompleteEventArgs : EventArgs
    {
        public FirmwareUpdateCompleteEventArgs(bool isComplete)
        {
            IsComplete = isComplete;
        }

        public bool IsComplete { get; }
    }
}
