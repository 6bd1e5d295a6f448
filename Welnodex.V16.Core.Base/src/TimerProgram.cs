using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// All switching programs of a timer.
    /// </summary>
    public class TimerProgram : ITimerProgram
    {
        /// <summary>
        /// A program without switching programs.
        /// </summary>
        public TimerProgram()
        {
            SwitchingPrograms = new ObservableCollection<ISwitchingProgram>();
        }

        /// <summary>The switching programs.</summary>
        public ObservableCollection<ISwitchingProgram> SwitchingPrograms { get; set; }

        /// <summary>Number of week programs.</summary>
        public int SwitchingProgramsWithoutDate => SwitchingPrograms.Count(x => !x.WithDate);

        /// <summary>Number of year programs.</summary>
        public int SwitchingProgramsWithDate => SwitchingPrograms.Count(x => x.WithDate);

        /// <summary>Number of programs.</summary>
        public int TotalSwitchingPrograms => SwitchingPrograms.Count;

        /// <summary>Memory spaces used by all programs.</summary>
        public int UsedMemory => SwitchingPrograms.Sum(x => x.UsedMemory);

        /// <summary>True when a command follows sunrise or sunset.</summary>
        public bool HasAstroEntries => SwitchingPrograms.SelectMany(x => x.TimeCommands).Any(x => x.TimeType != TimeType.Time);

        /// <summary>True after an edit that is not saved yet.</summary>
        public bool HasChanged { get; set; }

        /// <summary>
        /// A full copy; with channelCount of 0 or more, programs left without commands are dropped.
        /// </summary>
        public ITimerProgram Clone(int channelCount = -1)
        {
            return new TimerProgram
            {
                HasChanged = HasChanged,
                SwitchingPrograms = new ObservableCollection<ISwitchingProgram>(SwitchingPrograms
                    .Select(p => new { Source = p, Copy = p.Clone(channelCount) })
                    .Where(x => x.Copy.TimeCommands.Count > 0 || x.Source.TimeCommands.Count == 0).Select(x => x.Copy))
            };
        }

        internal static XElement ToXml(ITimerProgram program)
        {
            return program == null ? null : new XElement(nameof(TimerProgram), program.SwitchingPrograms.Select(SwitchingProgram.ToXml));
        }

        internal static TimerProgram FromXml(XElement e)
        {
            return new TimerProgram
            {
                SwitchingPrograms = new ObservableCollection<ISwitchingProgram>(
                    (e?.Elements(nameof(SwitchingProgram)) ?? Enumerable.Empty<XElement>()).Select(SwitchingProgram.FromXml))
            };
        }
    }
}
