/*
 * Event data for a batch of write commands, reporting how many have been written out of the total,
 * for example 3 of 12 written.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int totalWriteCommandCount, int writtenCommandsCount)
        {
            TotalWriteCommandCount = totalWriteCommandCount;
            WrittenCommandsCount = writtenCommandsCount;
        }

        public int TotalWriteCommandCount { get; }

        public int WrittenCommandsCount { get; }
    }
}
