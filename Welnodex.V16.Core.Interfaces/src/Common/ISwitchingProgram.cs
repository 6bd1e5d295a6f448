using Welnodex.V16.Core.Interfaces.Utils.Sorting;
using System;
using System.Collections.ObjectModel;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// One program of a channel set: its time commands, plus the date ranges that make it a year
    /// program.
    /// </summary>
    public interface ISwitchingProgram
    {
        /// <summary>
        /// A name to easy distinguish two switching programs
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// Holds a list of the time commands
        /// </summary>
        ObservableCollection<ITimeCommand> TimeCommands { get; set; }

        /// <summary>
        /// Is true if the switching program type is yearprogram. Otherwise it is a weekly program<p/>
        /// Value is undefined if the DateRanges list is empty
        /// </summary>
        bool YearProgramType { get; set; }

        /// <summary>
        /// List of all <code>DateRanges</code> of this switching program. If the list is
        /// empty the switching program is a weekprogram
        /// </summary>
        SortedObservableCollection<DateRange> DateRanges { get; set; }

        /// <summary>
        /// Priority of the switching program [0-5]
        /// </summary>
        int Priority { get; set; }

        /// <summary>
        /// Unique code to distinguish between year switching program(changable with priority oft 1-4) and week switching program(alwaysin priority 0)
        /// </summary>
        PriorityId PriorityCode { get; set; }

        /// <summary>
        /// Unique Id of this switching program
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// How much memory is used by this switching program
        /// </summary>
        int UsedMemory { get; }

        /// <summary>
        /// if true the time ranges are displayed expanded
        /// </summary>
        bool AreTimeRangesExpanded { get; set; }

        /// <summary>
        /// If true the time commands are displayed expanded
        /// </summary>
        bool AreTimeCommandsExpanded { get; set; }

        /// <summary>
        /// If true the switching program gui is expanded
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Property to check if a switching program has date ranges assigned
        /// </summary>
        bool WithDate { get; }

        /// <summary>
        /// With the default of -1 every channel is kept. A value of zero or more limits the copy to
        /// that channel count, so the result fits a timer with fewer channels.
        /// </summary>
        ISwitchingProgram Clone(int channelCount = -1);
        /// <summary>
        /// Unlike Clone, the copy is made as a new object, so it is stored next to the source and
        /// does not replace it.
        /// </summary>
        ISwitchingProgram CopyAsNewObject();
    }
}
