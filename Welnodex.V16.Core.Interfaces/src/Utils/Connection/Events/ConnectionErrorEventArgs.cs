/*
 * Event data holding a single read-only error message string for a connection error.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class ConnectionErrorEventArgs : EventArgs
    {
        public ConnectionErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
