/*
 * Copies a timer's ID, name and status at construction and adds a settable IsInCurrentGroup flag,
 * which the group editor uses as the selection state.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using System;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class GroupTimer
    {
        public GroupTimer(ITimer timer)
        {
            this.TimerID = timer.TimerID;
            this.Name = timer.Name;
            this.TimerStatus = timer.TimerStatus;
        }

        public bool IsInCurrentGroup { get; set; }

        public Guid TimerID { get; }

        public string Name { get; }

        public TimerStatus TimerStatus { get; }
    }
}
