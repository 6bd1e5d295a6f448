/*
 * Event data for a channel state change, holding the previous and the new ChannelStateType values;
 * both are fixed at construction and read-only.
 */
using System;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class ChannelStateEventArgs : EventArgs
    {
        public ChannelStateEventArgs(ChannelStateType oldState, ChannelStateType newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ChannelStateType NewState { get; }

        public ChannelStateType OldState { get; }
    }
}
