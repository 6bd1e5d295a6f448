/*
 * Immutable event data reporting firmware update progress as a count of confirmed bytes against
 * the total firmware size, with a status message and a flag that is set when the update has
 * stopped.
 */
using System;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public FirmwareUpdateProgressEventArgs(int confirmedBytes, int totalFirmwareSize, string message, bool updateStopped)
        {
            ConfirmedBytes = confirmedBytes;
            TotalFirmwareSize = totalFirmwareSize;
            Message = message;
            UpdateStopped = updateStopped;
        }

        public int ConfirmedBytes { get; }

        public int TotalFirmwareSize { get; }

        public string Message { get; }

        public bool UpdateStopped { get; }
    }
}
