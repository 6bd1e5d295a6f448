using System;
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Base.Astro;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Base.Draw.Helper
{
    /// <summary>
    /// Evaluates a timer program for one channel, day by day, as the timer would run it.
    /// <para>On a day, of the switching programs that have commands for the channel, those in force are
    /// the week programs (no date ranges) and the programs one of whose date ranges holds the day; of
    /// these only the ones with the highest priority count. Their commands for the channel and the
    /// day's weekday run at their minute: a clock time, or sunrise/sunset plus the command's offset in
    /// minutes. With astro active, a clock command's astro correction (1 before sunrise, 2 after
    /// sunrise, 3 before sunset, 4 after sunset) moves it to the sun event when it lies on the wrong
    /// side of it.</para>
    /// <para>On and Off (and the dimming kinds, counted as on) set the state until the next command;
    /// an impulse switches on for its duration and then off; a cycle repeats its duration on and its
    /// pause off until the next command; RandomOn starts a random phase that the next command
    /// (RandomOff, Off or another) ends. The state at the start of the span is carried over from the
    /// last day before it that has commands.</para>
    /// </summary>
    public static class SwitchingMapCreator
    {
        public const int MINUTES_PER_DAY = 1440;

        /// <summary>
        /// Map value of a minute when the channel is off.
        /// </summary>
        public const int STATE_OFF = 0;

        /// <summary>
        /// Map value of a minute when the channel is on.
        /// </summary>
        public const int STATE_ON = 1;

        /// <summary>
        /// Map value of a minute in a random phase.
        /// </summary>
        public const int STATE_RANDOM = 2;

        /// <summary>
        /// How far back the state at the start of a span is looked for.
        /// </summary>
        private const int MAX_LOOKBACK_DAYS = 366;

        private enum Mode
        {
            Off,
            On,
            Random,
            Cycle
        }

        /// <summary>
        /// The commands that run for the channel on each day from the date of <paramref name="from"/>
        /// to the date of <paramref name="to"/> (both included), ordered by the minute they run at.
        /// </summary>
        public static List<ITimeCommand>[] CreateListOfCommandsPerDay(int channel, ITimerProgram timerProgram,
            ITimerSettings timerSettings, DateTime from, DateTime to)
        {
            var astro = new AstroHelper(timerSettings?.Gps, timerSettings?.TimeZone);
            var days = DayCount(from, to);
            var result = new List<ITimeCommand>[days];
            for (var day = 0; day < days; day++)
            {
                result[day] = CommandsOfDay(channel, timerProgram, timerSettings, astro, from.Date.AddDays(day))
                    .Select(c => c.Command).ToList();
            }
            return result;
        }

        /// <summary>
        /// The channel's state per minute from the date of <paramref name="from"/> to the date of
        /// <paramref name="to"/> (both included), as map[minute, day]: 0 off, 1 on, 2 random phase,
        /// where <paramref name="randomAsOn"/> writes random phases as on.
        /// </summary>
        public static int[,] CalculateMap(int channel, ITimerProgram timerProgram, ITimerSettings timerSettings,
            DateTime from, DateTime to, bool randomAsOn)
        {
            var astro = new AstroHelper(timerSettings?.Gps, timerSettings?.TimeZone);
            var days = DayCount(from, to);
            var map = new int[MINUTES_PER_DAY, days];

            var lookback = 0;
            for (var i = 1; i <= MAX_LOOKBACK_DAYS; i++)
            {
                if (CommandsOfDay(channel, timerProgram, timerSettings, astro, from.Date.AddDays(-i)).Count > 0)
                {
                    lookback = i;
                    break;
                }
            }

            var mode = Mode.Off;
            long impulseEnd = 0;
            long cycleStart = 0;
            double cycleOnSeconds = 0;
            double cyclePeriodSeconds = 0;
            for (var day = -lookback; day < days; day++)
            {
                var commands = CommandsOfDay(channel, timerProgram, timerSettings, astro, from.Date.AddDays(day));
                var next = 0;
                for (var minute = 0; minute < MINUTES_PER_DAY; minute++)
                {
                    var absolute = (long)day * MINUTES_PER_DAY + minute;
                    for (; next < commands.Count && commands[next].Minute == minute; next++)
                    {
                        var command = commands[next].Command;
                        impulseEnd = 0;
                        switch (command.Type)
                        {
                            case CommandType.Off:
                            case CommandType.RandomOff:
                                mode = Mode.Off;
                                break;
                            case CommandType.RandomOn:
                                mode = Mode.Random;
                                break;
                            case CommandType.Impulse:
                                mode = Mode.Off;
                                impulseEnd = absolute + Math.Max(1, (long)Math.Ceiling(command.Duration.TotalMinutes));
                                break;
                            case CommandType.Cycle:
                                mode = Mode.Cycle;
                                cycleStart = absolute * 60;
                                cycleOnSeconds = Math.Max(1, command.Duration.TotalSeconds);
                                cyclePeriodSeconds = cycleOnSeconds + Math.Max(0, command.Pause.TotalSeconds);
                                break;
                            default:
                                mode = Mode.On;
                                break;
                        }
                    }

                    if (day < 0)
                    {
                        continue;
                    }
                    var state = STATE_OFF;
                    if (absolute < impulseEnd || mode == Mode.On)
                    {
                        state = STATE_ON;
                    }
                    else if (mode == Mode.Random)
                    {
                        state = randomAsOn ? STATE_ON : STATE_RANDOM;
                    }
                    else if (mode == Mode.Cycle)
                    {
                        // On when an on-phase of the cycle falls anywhere into this minute.
                        var position = (absolute * 60 - cycleStart) % cyclePeriodSeconds;
                        state = position < cycleOnSeconds || cyclePeriodSeconds - position < 60 ? STATE_ON : STATE_OFF;
                    }
                    map[minute, day] = state;
                }
            }
            return map;
        }

        /// <summary>
        /// True when the date lies in the range. Month and year wildcards leave that part out on their
        /// side; a range whose start lies after its end under the wildcards wraps around (e.g.
        /// 20.12.**** - 06.01.****).
        /// </summary>
        private static bool IsInDateRange(DateRange range, DateTime date)
        {
            var afterStart = Key(date, range.StartMonthIsWildcard, range.StartYearIsWildcard) >=
                             Key(range.StartDate, range.StartMonthIsWildcard, range.StartYearIsWildcard);
            var beforeEnd = Key(date, range.EndMonthIsWildcard, range.EndYearIsWildcard) <=
                            Key(range.EndDate, range.EndMonthIsWildcard, range.EndYearIsWildcard);
            if (range.CheckDateRange())
            {
                return afterStart && beforeEnd;
            }
            var hasWildcard = range.StartMonthIsWildcard || range.StartYearIsWildcard || range.EndMonthIsWildcard || range.EndYearIsWildcard;
            return hasWildcard && (afterStart || beforeEnd);
        }

        private static int DayCount(DateTime from, DateTime to)
        {
            return Math.Max(0, (to.Date - from.Date).Days + 1);
        }

        private static int Key(DateTime date, bool monthIsWildcard, bool yearIsWildcard)
        {
            return (yearIsWildcard ? 0 : date.Year * 10000) + (monthIsWildcard ? 0 : date.Month * 100) + date.Day;
        }

        private static List<(int Minute, ITimeCommand Command)> CommandsOfDay(int channel, ITimerProgram timerProgram,
            ITimerSettings timerSettings, AstroHelper astro, DateTime date)
        {
            var programs = (timerProgram?.SwitchingPrograms ?? Enumerable.Empty<ISwitchingProgram>())
                .Where(p => p.TimeCommands != null && p.TimeCommands.Any(c => c.Channels?.Contains(channel) == true))
                .Where(p => p.DateRanges == null || p.DateRanges.Count == 0 || p.DateRanges.Any(r => IsInDateRange(r, date)))
                .ToList();
            if (programs.Count == 0)
            {
                return new List<(int, ITimeCommand)>();
            }
            var priority = programs.Max(p => p.Priority);
            // OrderBy is stable, so commands of one minute keep their order in the program.
            return programs.Where(p => p.Priority == priority)
                .SelectMany(p => p.TimeCommands)
                .Where(c => c.Channels?.Contains(channel) == true && c.WeekDays?.Contains(date.DayOfWeek) == true)
                .Select(c => (CommandMinute(c, date, timerSettings, astro), c))
                .OrderBy(c => c.Item1)
                .ToList();
        }

        private static int CommandMinute(ITimeCommand command, DateTime date, ITimerSettings timerSettings, AstroHelper astro)
        {
            var daylightSavingTime = timerSettings?.DaylightSavingTime;
            int minute;
            switch (command.TimeType)
            {
                case TimeType.Sunrise:
                    minute = astro.CalculateSunrise(date, daylightSavingTime) + command.Offset;
                    break;
                case TimeType.Sunset:
                    minute = astro.CalculateSunset(date, daylightSavingTime) + command.Offset;
                    break;
                default:
                    minute = (int)command.Time.TotalMinutes % MINUTES_PER_DAY;
                    if (timerSettings?.IsAstroActive == true)
                    {
                        switch ((AstroCorrection)(command.AstroCorrection - 1))
                        {
                            case AstroCorrection.BeforeSunrise:
                                minute = Math.Min(minute, astro.CalculateSunrise(date, daylightSavingTime));
                                break;
                            case AstroCorrection.AfterSunrise:
                                minute = Math.Max(minute, astro.CalculateSunrise(date, daylightSavingTime));
                                break;
                            case AstroCorrection.BeforeSunset:
                                minute = Math.Min(minute, astro.CalculateSunset(date, daylightSavingTime));
                                break;
                            case AstroCorrection.AfterSunset:
                                minute = Math.Max(minute, astro.CalculateSunset(date, daylightSavingTime));
                                break;
                        }
                    }
                    break;
            }
            return Math.Max(0, Math.Min(MINUTES_PER_DAY - 1, minute));
        }
    }
}
