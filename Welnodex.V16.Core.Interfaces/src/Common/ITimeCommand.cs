using Welnodex.V16.Core.Interfaces.Utils.Sorting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// A time command presents a single command of a switching program. It holds all neccessary
    /// information to turn on, turn off or pulse a channel.
    /// </summary>
    public interface ITimeCommand
    {
        /// <summary>
        /// Type of the command
        /// </summary>
        CommandType Type { get; set; }

        /// <summary>
        /// Defines what the time field do mean: fix time or dynamic astro adjusting time.
        /// </summary>
        TimeType TimeType { get; set; }

        /// <summary>
        /// Holds the time depending on the time type: for fixed it is the time itself. For
        /// astro it is the time in minutes around the astro event(either before or after).
        /// </summary>
        TimeSpan Time { get; set; }

        /// <summary>
        /// Holds the duration of the command in minutes. This is only used when the command type
        /// is TOGGLE
        /// </summary>
        TimeSpan Duration { get; set; }

        /// <summary>
        /// Holds the pause between two on-states
        /// </summary>
        TimeSpan Pause { get; set; }

        /// <summary>
        /// Holds the number representing would a pulse should be executed (1 - 10) if the type
        /// is PULSES
        /// </summary>
        int Offset { get; set; }

        /// <summary>
        /// Value to correct the value from timer having not enough resolution
        /// </summary>
        int AstroCorrection { get; set; }

        /// <summary>
        /// Holds a list of Integers representing the channels used for transmission
        /// of this command
        /// </summary>
        SortedObservableCollection<Int32> Channels { get; set; }

        /// <summary>
        /// List of <code>DayOfWeek</code> when the command should be used
        /// </summary>
        ObservableCollection<DayOfWeek> WeekDays { get; set; }

        /// <summary>
        /// List of parameters which results from the used channels.<p/>
        /// <strong>Note: There is no setter because this array is generated
        /// from channels</strong>
        /// </summary>
        List<CommandParameter> Parameters { get; }

        /// <summary>
        /// Unique Id of this timecommand. The id is not set during load of the timecommand from
        /// the file system.
        /// </summary>
        Guid Id { get; }
        /// <summary>
        /// Parameters are worked out from the channels, so the answer changes when Channels
        /// changes.
        /// </summary>
        bool HasParameter(CommandParameter parameter);
        /// <summary>
        /// Resets the fields to the default values for the given command type, for example a
        /// duration for toggle commands.
        /// </summary>
        void LoadTemplateByCommandType(CommandType type);

        /// <summary>
        /// Channel limiting works as in ISwitchingProgram.Clone: -1 keeps all channels.
        /// </summary>
        ITimeCommand Clone(int channelCount = -1);
        ITimeCommand Copy();
    }
}
