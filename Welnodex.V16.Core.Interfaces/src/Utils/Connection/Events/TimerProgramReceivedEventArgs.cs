/*
 * Event data carrying the ITimerProgram that was received, set once in the constructor and exposed
 * read-only.
 */
using System;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class TimerProgramReceivedEventArgs : EventArgs
    {
        public TimerProgramReceivedEventArgs(ITimerProgram timerProgram)
        {
            TimerProgram = timerProgram;
        }

        public ITimerProgram TimerProgram { get; }
    }
}
