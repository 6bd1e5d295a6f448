/*
 * Event data carrying an array of received message strings, set once at construction.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class StringReceivedEventArgs : EventArgs
    {
        public StringReceivedEventArgs(string[] messages)
        {
            Messages = messages;
        }

        public string[] Messages { get; }
    }
}
