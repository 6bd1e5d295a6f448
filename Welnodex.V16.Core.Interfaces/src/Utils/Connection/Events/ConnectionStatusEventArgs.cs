/*
 * Immutable event data for a status report about a named device: a Level, an array of message
 * strings, and a Localize flag that is false when omitted.
 */
using System;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(Level level, string deviceName, string[] messages, bool localize = false)
        {
            Level = level;
            DeviceName = deviceName;
            Messages = messages;
            Localize = localize;
        }

        public Level Level { get; }

        public string[] Messages { get; }

        public string DeviceName { get; }

        public bool Localize { get; }
    }
}
