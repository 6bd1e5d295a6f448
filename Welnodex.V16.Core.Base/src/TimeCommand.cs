using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Sorting;
using Welnodex.V16.Core.Interfaces.Utils.Sorting.Comparer;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// One command of a switching program: what to do, when, on which channels and week days.
    /// </summary>
    public class TimeCommand : ITimeCommand
    {
        /// <summary>
        /// An "on" command at 00:00 on every day, with no channel yet.
        /// </summary>
        public TimeCommand()
        {
            Id = Guid.NewGuid();
            Channels = new SortedObservableCollection<int>(new IntegerComparer());
            WeekDays = new ObservableCollection<DayOfWeek>(Const.ALL_DAYS);
        }

        /// <summary>Kind of the command.</summary>
        public CommandType Type { get; set; }

        /// <summary>Clock time or astro event.</summary>
        public TimeType TimeType { get; set; }

        /// <summary>Clock time, or the minutes around the astro event.</summary>
        public TimeSpan Time { get; set; }

        /// <summary>On time of impulse and cycle commands.</summary>
        public TimeSpan Duration { get; set; }

        /// <summary>Off time of cycle commands.</summary>
        public TimeSpan Pause { get; set; }

        /// <summary>Astro offset in minutes, or the pulse count.</summary>
        public int Offset { get; set; }

        /// <summary>0 for none, 1..4 before/after sunrise/sunset.</summary>
        public int AstroCorrection { get; set; }

        /// <summary>Channel ids with offset.</summary>
        public SortedObservableCollection<int> Channels { get; set; }

        /// <summary>Days the command runs on.</summary>
        public ObservableCollection<DayOfWeek> WeekDays { get; set; }

        /// <summary>The parameters the command type uses.</summary>
        public List<CommandParameter> Parameters
        {
            get
            {
                var parameters = new List<CommandParameter> { CommandParameter.Time, CommandParameter.Cannel, CommandParameter.Weekdays };
                if (TimeType != TimeType.Time)
                {
                    parameters.Add(CommandParameter.Offset);
                }
                if (Type == CommandType.Impulse || Type == CommandType.Cycle)
                {
                    parameters.Add(CommandParameter.Duration);
                }
                if (Type == CommandType.Cycle)
                {
                    parameters.Add(CommandParameter.Pause);
                }
                return parameters;
            }
        }

        /// <summary>Unique id.</summary>
        public Guid Id { get; private set; }

        /// <summary>True when the command type uses the parameter.</summary>
        public bool HasParameter(CommandParameter parameter)
        {
            return Parameters.Contains(parameter);
        }

        /// <summary>
        /// Sets the type and its default times: impulses last one second, cycles one minute on and one off.
        /// </summary>
        public void LoadTemplateByCommandType(CommandType type)
        {
            Type = type;
            Duration = type == CommandType.Impulse ? TimeSpan.FromSeconds(1) : type == CommandType.Cycle ? TimeSpan.FromMinutes(1) : TimeSpan.Zero;
            Pause = type == CommandType.Cycle ? TimeSpan.FromMinutes(1) : TimeSpan.Zero;
        }

        /// <summary>
        /// A copy with the same id; with channelCount of 0 or more only the channels below it are kept.
        /// </summary>
        public ITimeCommand Clone(int channelCount = -1)
        {
            var clone = (TimeCommand)MemberwiseClone();
            clone.Channels = new SortedObservableCollection<int>(new IntegerComparer());
            foreach (var channel in Channels.Where(c => channelCount < 0 || c < channelCount))
            {
                clone.Channels.SortedAdd(channel);
            }
            clone.WeekDays = new ObservableCollection<DayOfWeek>(WeekDays);
            return clone;
        }

        /// <summary>A copy with a new id.</summary>
        public ITimeCommand Copy()
        {
            var copy = (TimeCommand)Clone();
            copy.Id = Guid.NewGuid();
            return copy;
        }

        internal static XElement ToXml(ITimeCommand c)
        {
            return new XElement(nameof(TimeCommand), XmlHelper.Attr("Id", c.Id), XmlHelper.Attr("Type", (int)c.Type),
                XmlHelper.Attr("TimeType", (int)c.TimeType), XmlHelper.Attr("Time", c.Time), XmlHelper.Attr("Duration", c.Duration),
                XmlHelper.Attr("Pause", c.Pause), XmlHelper.Attr("Offset", c.Offset), XmlHelper.Attr("AstroCorrection", c.AstroCorrection),
                XmlHelper.Attr("Channels", XmlHelper.Join(c.Channels)), XmlHelper.Attr("WeekDays", XmlHelper.Join(c.WeekDays)));
        }

        internal static TimeCommand FromXml(XElement e)
        {
            var command = new TimeCommand
            {
                Id = (Guid?)e.Attribute("Id") ?? Guid.NewGuid(), Type = (CommandType)e.ReadInt("Type"), TimeType = (TimeType)e.ReadInt("TimeType"), Time = e.ReadTimeSpan("Time"),
                Duration = e.ReadTimeSpan("Duration"), Pause = e.ReadTimeSpan("Pause"), Offset = e.ReadInt("Offset"), AstroCorrection = e.ReadInt("AstroCorrection"),
                WeekDays = new ObservableCollection<DayOfWeek>(XmlHelper.Split(e.ReadString("WeekDays")).Select(d => (DayOfWeek)d))
            };
            foreach (var channel in XmlHelper.Split(e.ReadString("Channels")))
            {
                command.Channels.SortedAdd(channel);
            }
            return command;
        }
    }
}
