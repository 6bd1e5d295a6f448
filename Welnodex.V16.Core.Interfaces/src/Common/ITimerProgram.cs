using System.Collections.ObjectModel;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Interface to let a <see cref="ITimer"/> object have timer programs
    /// </summary>
    public interface ITimerProgram
    {
        /// <summary>
        /// Gets or sets the list of all switching programs for the timer
        /// </summary>
        ObservableCollection<ISwitchingProgram> SwitchingPrograms { get; set; }

        /// <summary>
        /// Gets the number of switching programs without time duration, i.e. temperature programs
        /// </summary>
        int SwitchingProgramsWithoutDate { get; }

        /// <summary>
        /// Gets the number of switching programs with time duration, i.e. normal programs
        /// </summary>
        int SwitchingProgramsWithDate { get; }

        /// <summary>
        /// Gets the total number of switching programs
        /// </summary>
        int TotalSwitchingPrograms { get; }

        /// <summary>
        /// Gets the used memory by all switching programs
        /// </summary>
        int UsedMemory { get; }

        /// <summary>
        /// Gets a value indicating whether the timer program has any astro programs
        /// </summary>
        bool HasAstroEntries { get; }

        /// <summary>
        /// Gets or sets a value indicating whether anything changed in the given timer program
        /// </summary>
        bool HasChanged { get; set; }

        /// <summary>
        /// Makes a full copy of the program
        /// </summary>
        /// <param name="channelCount"> All switching programs and time commands
        /// with a channel number higher that the amount of present channels will be ignored</param>
        /// <returns>The copied instance of the <see cref="ITimerProgram"/></returns>
        ITimerProgram Clone(int channelCount = -1);
    }
}
