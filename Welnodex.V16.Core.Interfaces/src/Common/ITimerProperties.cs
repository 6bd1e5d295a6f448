using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Interface to let a <see cref="ITimer"/> object have timer properties
    /// </summary>
    public interface ITimerProperties
    {
        /// <summary>
        /// Gets or sets the amount of channels
        /// </summary>
        int ChannelCount { get; set; }

        /// <summary>
        /// Gets or sets the name of the timer type
        /// </summary>
        string TimerTypeName { get; set; }

        /// <summary>
        /// Gets or sets the foreign timer type
        /// </summary>
        TimerType TimerType { get; set; }

        /// <summary>
        /// Gets or sets the timer type based on OEM timer
        /// </summary>
        OemTimerType OemTimerType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer works in advanced mode
        /// </summary>
        bool AdvancedMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer works with astro feature
        /// </summary>
        bool Astro { get; set; }

        /// <summary>
        /// Gets or sets the amount of memory spaces being present in the timer
        /// </summary>
        int MemorySpaces { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed amount of total switching programs
        /// </summary>
        int MaxTotalNumberOfPrograms { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed amount of switching programs with date
        /// </summary>
        int MaxNumberProgramsWithDate { get; set; }

        /// <summary>
        /// Gets or sets the maximum amount of allowed timer extensions for this timer
        /// </summary>
        int MaxChannelExtensions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer has a bluetooth module
        /// to communicate with the outside
        /// </summary>
        bool Bluetooth { get; set; }

        /// <summary>
        /// Gets or sets the firmware version
        /// </summary>
        int FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the model name
        /// </summary>
        string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer
        /// </summary>
        string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the oem version
        /// </summary>
        OEMVersion OEMVersion { get; set; }

        /// <summary>
        /// Makes a full copy of the <see cref="ITimerProperties"/> instance
        /// </summary>
        /// <returns>The copied <see cref="ITimerProperties"/> instance of <see cref="ITimer"/></returns>
        ITimerProperties Clone();

        /// <summary>
        /// Compares these properties with another instance. It is separate from Clone so callers
        /// can detect a change of timer type or capabilities without copying.
        /// </summary>
        bool IsEqual(ITimerProperties timerProperties);
    }
}
