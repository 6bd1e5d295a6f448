using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Sorting;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// A program of time commands; with date ranges it is a year program, without them a week program.
    /// </summary>
    public class SwitchingProgram : ISwitchingProgram
    {

        /// <summary>
        /// An empty week program.
        /// </summary>
        public SwitchingProgram()
        {
            Id = Guid.NewGuid();
            TimeCommands = new ObservableCollection<ITimeCommand>();
            DateRanges = new SortedObservableCollection<DateRange>();
        }

        /// <summary>Name of the program.</summary>
        public string Name { get; set; }

        /// <summary>The time commands.</summary>
        public ObservableCollection<ITimeCommand> TimeCommands { get; set; }

        /// <summary>True for a year program.</summary>
        public bool YearProgramType { get; set; }

        /// <summary>The date ranges; none for a week program.</summary>
        public SortedObservableCollection<DateRange> DateRanges { get; set; }

        /// <summary>0 for week programs, 2 with date ranges, 3 with a single date; up to 5.</summary>
        public int Priority { get; set; }

        /// <summary>The priority as a code.</summary>
        public PriorityId PriorityCode
        {
            get => (PriorityId)Priority;
            set => Priority = (int)value;
        }

        /// <summary>Unique id.</summary>
        public Guid Id { get; private set; }

        /// <summary>Memory spaces: one for the program, one per date range and one per time command.</summary>
        public int UsedMemory => 1 + DateRanges.Count + TimeCommands.Count;

        /// <summary>Date ranges shown expanded.</summary>
        public bool AreTimeRangesExpanded { get; set; }

        /// <summary>Time commands shown expanded.</summary>
        public bool AreTimeCommandsExpanded { get; set; }

        /// <summary>Program shown expanded.</summary>
        public bool IsExpanded { get; set; }

        /// <summary>True when the program has date ranges.</summary>
        public bool WithDate => DateRanges.Count > 0;

        /// <summary>
        /// A copy with the same id; with channelCount of 0 or more only commands that keep a channel below it stay.
        /// </summary>
        public ISwitchingProgram Clone(int channelCount = -1)
        {
            var clone = (SwitchingProgram)MemberwiseClone();
            clone.DateRanges = new SortedObservableCollection<DateRange>();
            foreach (var range in DateRanges)
            {
                clone.DateRanges.SortedAdd(range.Clone());
            }
            clone.TimeCommands = new ObservableCollection<ITimeCommand>(
                TimeCommands.Select(c => c.Clone(channelCount)).Where(c => channelCount < 0 || c.Channels.Count > 0));
            return clone;
        }

        /// <summary>A copy with new ids for the program and its commands.</summary>
        public ISwitchingProgram CopyAsNewObject()
        {
            var copy = (SwitchingProgram)Clone();
            copy.Id = Guid.NewGuid();
            copy.TimeCommands = new ObservableCollection<ITimeCommand>(TimeCommands.Select(c => c.Copy()));
            return copy;
        }

        internal static XElement ToXml(ISwitchingProgram p)
        {
            return new XElement(nameof(SwitchingProgram), XmlHelper.Attr("Id", p.Id), XmlHelper.Attr("Name", p.Name),
                XmlHelper.Attr("Priority", p.Priority), XmlHelper.Attr("YearProgramType", p.YearProgramType),
                p.DateRanges.Select(r => new XElement(nameof(DateRange), XmlHelper.Attr("Name", r.Name), XmlHelper.Attr("Start", r.StartDate),
                    XmlHelper.Attr("End", r.EndDate), XmlHelper.Attr("StartMonthIsWildcard", r.StartMonthIsWildcard),
                    XmlHelper.Attr("EndMonthIsWildcard", r.EndMonthIsWildcard), XmlHelper.Attr("StartYearIsWildcard", r.StartYearIsWildcard),
                    XmlHelper.Attr("EndYearIsWildcard", r.EndYearIsWildcard))),
                p.TimeCommands.Select(TimeCommand.ToXml));
        }

        internal static SwitchingProgram FromXml(XElement e)
        {
            var program = new SwitchingProgram
            {
                Id = (Guid?)e.Attribute("Id") ?? Guid.NewGuid(), Name = e.ReadString("Name"), YearProgramType = e.ReadBool("YearProgramType"),
                TimeCommands = new ObservableCollection<ITimeCommand>(e.Elements(nameof(TimeCommand)).Select(TimeCommand.FromXml))
            };
            foreach (var r in e.Elements(nameof(DateRange)))
            {
                program.DateRanges.SortedAdd(new DateRange
                {
                    Name = r.ReadString("Name"), StartDate = r.ReadDateTime("Start"), EndDate = r.ReadDateTime("End"),
                    StartMonthIsWildcard = r.ReadBool("StartMonthIsWildcard"), EndMonthIsWildcard = r.ReadBool("EndMonthIsWildcard"),
                    StartYearIsWildcard = r.ReadBool("StartYearIsWildcard"), EndYearIsWildcard = r.ReadBool("EndYearIsWildcard")
                });
            }
            program.Priority = e.ReadInt("Priority");
            return program;
        }
    }
}
