/*
 * Tests DataService and the calculation helpers directly through a TestApp, without running the
 * phone. Most tests create a template timer of a chosen type, add programs and commands through
 * Save and Command the way the app's pages do, then read limits, switching maps, per-day command
 * lists, holidays, sun times, an astro CSV file or an SVG chart. A switching map has one row per
 * minute of the day (0 to 1439) and one column per day from the start date, and the asserts read
 * single cells of it. Berlin places settings at a fixed point for the sun-time checks, and
 * AssertNear allows two minutes either way.
 */
using System;
using System.IO;
using System.Linq;
using NGraphics;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Astro;
using Welnodex.V16.Core.Base.Draw;
using Welnodex.V16.Core.Base.Draw.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Helper;
using Welnodex.V16.Core.Services;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// Limits, holidays, sun times, switching maps, the astro CSV and charts of templates as DataService keeps them.
    /// </summary>
    public class CalculationTests : IDisposable
    {
        /// <summary>
        /// A new TestApp per test, since xUnit builds a new instance for each test.
        /// </summary>
        private readonly TestApp _app = new TestApp();

        private DataService DataService => _app.DataService;

        public void Dispose()
        {
            _app.Dispose();
        }

        [Fact]
        public void ProgramsCommandsAndRangesUseUpTheTypesLimits()
        {
            // Welnodex Easy: 100 memory spaces, 10 programs, of them 1 with a date.
            _app.NewTemplate(OemTimerType.Easy);
            var holiday = new SwitchingProgram();
            // The new program and its one command take a memory space each here: 100 becomes 98.
            DataService.SaveSwitchingProgram(holiday, true);
            DataService.SaveTimeCommandToSwitchingProgram(Command(CommandType.On, 10, 0), holiday.Id);
            Assert.Equal(98, DataService.MemoryLeft);
            Assert.True(DataService.IsNewSwitchingProgramWithDateAllowed);

            holiday.DateRanges.SortedAdd(new DateRange { StartDate = new DateTime(2027, 12, 24), EndDate = new DateTime(2027, 12, 26) });
            DataService.SaveSwitchingProgram(holiday, false);

            // Adding the date range costs one more space, 98 to 97, and uses up the one program
            // with a date this type allows.
            Assert.Equal(97, DataService.MemoryLeft);
            Assert.False(DataService.IsNewSwitchingProgramWithDateAllowed);
            Assert.True(DataService.IsNewSwitchingProgramWithoutDateAllowed);
            // Nine more programs without a date bring the total to the type's limit of 10, so no
            // new program is allowed and copying fails as well.
            for (var i = 1; i < 10; i++)
            {
                DataService.SaveSwitchingProgram(new SwitchingProgram(), true);
            }
            Assert.False(DataService.IsNewSwitchingProgramWithoutDateAllowed);
            Assert.False(DataService.CopySwitchingProgramToChannel(holiday.Id, 0, "P"));
            Assert.Equal(10, DataService.UsedTotalPrograms);
        }

        [Fact]
        public void ProgramCopiedToAChannelSwitchesOnlyThatChannel()
        {
            var timer = _app.NewTemplate(OemTimerType.Premium2Channel);
            var program = Save(timer, new DateRange[0], Command(CommandType.On, 8, 0), Command(CommandType.Off, 17, 0));

            // Channel 1 is the second channel, counted from zero; the copy is named with the
            // prefix and the number 2.
            Assert.True(DataService.CopySwitchingProgramToChannel(program.Id, 1, "P"));

            var copy = timer.TimerProgram.SwitchingPrograms[1];
            Assert.Equal("P2", copy.Name);
            Assert.NotEqual(program.Id, copy.Id);
            // The copy's commands get new Ids and only channel 1, while the original's stay on
            // channel 0.
            Assert.Empty(copy.TimeCommands.Select(x => x.Id).Intersect(program.TimeCommands.Select(x => x.Id)));
            Assert.All(copy.TimeCommands, x => Assert.Equal(new[] { 1 }, x.Channels));
            Assert.All(program.TimeCommands, x => Assert.Equal(new[] { 0 }, x.Channels));
            var day = new DateTime(2025, 3, 10);
            // Map for channel 1 over one day: row 600 is 10:00, between the 08:00 on and 17:00 off
            // commands, so the value is 1 for on.
            Assert.Equal(1, SwitchingMapCreator.CalculateMap(1, timer.TimerProgram, timer.TimerSettings, day, day, false)[600, 0]);
        }

        [Fact]
        public void HolidaysComeByCountryAndRegionAndGoIntoProgramsAsSingleDays()
        {
            Assert.Equal("Deutschland", DataService.GetCountries()[0]);
            Assert.Equal(16, DataService.GetRegionsForCountry("Deutschland").Count);

            // Fixed holidays carry **** as the year and FixedFlag 1; the floating ones below have
            // a concrete date for each year asked for and FixedFlag 0.
            var fixedDays = DataService.GetFixedHolidaysByCountry("Deutschland", "Bayern");
            Assert.Contains(fixedDays, h => h.Date == "06.01.****");
            Assert.DoesNotContain(fixedDays, h => h.FixedFlag != 1);
            var floating = DataService.GetFloatingHolidaysByCountry(2025, 2026, "Deutschland", "Bayern");
            Assert.Contains(floating, h => ((HolidayCalculation)h).Name == "Fronleichnam" && h.Date == "19.06.2025");
            Assert.Contains(floating, h => ((HolidayCalculation)h).Name == "Fronleichnam" && h.Date == "04.06.2026");
            Assert.DoesNotContain(floating, h => h.FixedFlag != 0);
            // Buß- und Bettag, the Wednesday before 23 November, only in Saxony.
            Assert.DoesNotContain(floating, h => h.Date == "19.11.2025");
            Assert.Contains(DataService.GetFloatingHolidaysByCountry(2025, 2025, "Deutschland", "Sachsen"), h => h.Date == "19.11.2025");

            // As the holiday wizard adds them: a fixed holiday is the same day every year.
            var epiphany = fixedDays.First(h => h.Date == "06.01.****").GetDateRange();
            // A fixed holiday becomes a single-day range with wildcard years, while a floating one
            // keeps its real year.
            Assert.True(epiphany.IsSingleDate && epiphany.StartYearIsWildcard && epiphany.EndYearIsWildcard);
            var corpusChristi = floating.First(h => h.Date == "19.06.2025").GetDateRange();
            Assert.False(corpusChristi.StartYearIsWildcard);
            Assert.Equal(new DateTime(2025, 6, 19), corpusChristi.StartDate);
        }

        [Fact]
        public void SunriseAndSunsetInBerlinMatchThePublishedTablesWithinTwoMinutes()
        {
            var settings = Berlin(_app.NewTemplate(OemTimerType.Plus));
            // The helper returns sun times as the minute of the day, which AssertNear compares
            // against hour and minute.
            var astro = new AstroHelper(settings.Gps, settings.TimeZone);

            // Published for Berlin (52.52° N, 13.405° E): 21 June 2024 04:43 / 21:33 CEST,
            // 21 December 2024 08:15 / 15:54 CET.
            AssertNear(4, 43, astro.CalculateSunrise(new DateTime(2024, 6, 21), settings.DaylightSavingTime));
            AssertNear(21, 33, astro.CalculateSunset(new DateTime(2024, 6, 21), settings.DaylightSavingTime));
            AssertNear(8, 15, astro.CalculateSunrise(new DateTime(2024, 12, 21), settings.DaylightSavingTime));
            AssertNear(15, 54, astro.CalculateSunset(new DateTime(2024, 12, 21), settings.DaylightSavingTime));
            // Without a daylight saving rule the summer times are an hour earlier.
            AssertNear(3, 43, astro.CalculateSunrise(new DateTime(2024, 6, 21)));
        }

        [Fact]
        public void DateRangeProgramOfHigherPriorityReplacesTheWeekProgramOnItsDaysOnly()
        {
            var timer = _app.NewTemplate(OemTimerType.Plus);
            // A week program with no date range, on at 06:00 and off at 22:00.
            var week = Save(timer, new DateRange[0], Command(CommandType.On, 6, 0), Command(CommandType.Off, 22, 0));
            // Every 24 to 26 December, whatever the year.
            var christmas = new DateRange
            {
                StartDate = new DateTime(2020, 12, 24),
                EndDate = new DateTime(2020, 12, 26),
                StartYearIsWildcard = true,
                EndYearIsWildcard = true
            };
            var holidayOn = Command(CommandType.On, 10, 0);
            var holidayOff = Command(CommandType.Off, 12, 0);
            // The commands are passed off first, on second; the per-day list below returns them in
            // time order.
            var holiday = Save(timer, new[] { christmas }, holidayOff, holidayOn);
            // The later saved program gets the higher priority, which lets it replace the week
            // program on its days.
            Assert.True(holiday.Priority > week.Priority);

            var from = new DateTime(2025, 12, 23);
            // The end time of 23:59:59 takes in the whole last day, giving 5 day columns for the
            // five days.
            var map = SwitchingMapCreator.CalculateMap(0, timer.TimerProgram, timer.TimerSettings, from, new DateTime(2025, 12, 27, 23, 59, 59), false);

            Assert.Equal(1440, map.GetLength(0));
            Assert.Equal(5, map.GetLength(1));
            // 23 December, outside the range: the week program, off from the evening before.
            Assert.Equal(new[] { 0, 0, 1, 1, 0 }, new[] { 0, 359, 360, 1319, 1320 }.Select(m => map[m, 0]));
            // 25 December, inside the range: only the holiday program.
            Assert.Equal(new[] { 0, 0, 1, 1, 0, 0 }, new[] { 0, 599, 600, 719, 720, 1380 }.Select(m => map[m, 2]));
            // 27 December, outside again.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { 359, 360, 1320 }.Select(m => map[m, 4]));

            // The day lists are indexed like the map's columns: 0 is the first day, 2 the third.
            var commands = SwitchingMapCreator.CreateListOfCommandsPerDay(0, timer.TimerProgram, timer.TimerSettings, from, new DateTime(2025, 12, 27));
            Assert.Equal(new ITimeCommand[] { holidayOn, holidayOff }, commands[2]);
            Assert.Equal(week.TimeCommands, commands[0]);
        }

        [Fact]
        public void SunsetCommandRunsAtSunsetPlusItsOffset()
        {
            var timer = _app.NewTemplate(OemTimerType.Plus);
            var settings = Berlin(timer);
            // The time given to the command is ignored once its type is Sunset; its offset of -30
            // minutes moves it before sunset.
            var sunset = Command(CommandType.On, 0, 0);
            sunset.TimeType = TimeType.Sunset;
            sunset.Offset = -30;
            Save(timer, new DateRange[0], sunset, Command(CommandType.Off, 23, 0));
            var day = new DateTime(2024, 12, 21);

            // The Berlin settings are passed so the sunset is computed for that place.
            var map = SwitchingMapCreator.CalculateMap(0, timer.TimerProgram, settings, day, day, false);

            // Sunset 15:54 (published), so on from 15:24.
            var on = Enumerable.Range(0, 1440).First(m => map[m, 0] == 1);
            AssertNear(15, 24, on);
            Assert.Equal(on, new AstroHelper(settings.Gps, settings.TimeZone).CalculateSunset(day, settings.DaylightSavingTime) - 30);
            // Minute 1379 (22:59) is still on and 1380 (23:00) is off by the 23:00 command.
            Assert.Equal(1, map[23 * 60 - 1, 0]);
            Assert.Equal(0, map[23 * 60, 0]);
        }

        [Fact]
        public void ImpulseCycleAndRandomCommandsShapeTheMap()
        {
            var timer = _app.NewTemplate(OemTimerType.Plus);
            var impulse = Command(CommandType.Impulse, 23, 50);
            impulse.Duration = TimeSpan.FromMinutes(20);
            var cycle = Command(CommandType.Cycle, 8, 0);
            cycle.Duration = TimeSpan.FromMinutes(10);
            cycle.Pause = TimeSpan.FromMinutes(20);
            Save(timer, new DateRange[0], cycle, Command(CommandType.RandomOn, 9, 0), Command(CommandType.RandomOff, 10, 0), impulse);
            var day = new DateTime(2025, 5, 5);

            var map = SwitchingMapCreator.CalculateMap(0, timer.TimerProgram, timer.TimerSettings, day, day, false);

            // Cycle: 10 minutes on, 20 off from 08:00; random phase 09:00 to 10:00; impulse from 23:50.
            Assert.Equal(new[] { 1, 1, 0, 0, 1, 0 }, new[] { 480, 489, 490, 509, 510, 520 }.Select(m => map[m, 0]));
            // With the last argument false the random phase from 540 to 599 is marked 2, not 1.
            Assert.Equal(new[] { 2, 2, 0 }, new[] { 540, 599, 600 }.Select(m => map[m, 0]));
            // The impulse starts at 1430 (23:50) and runs to the end of the day at 1439.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { 1429, 1430, 1439 }.Select(m => map[m, 0]));
            // With the last argument true the same random minute reads 1.
            Assert.Equal(1, SwitchingMapCreator.CalculateMap(0, timer.TimerProgram, timer.TimerSettings, day, day, true)[540, 0]);
            // The next day starts with the rest of the impulse, carried over from the day before.
            var next = SwitchingMapCreator.CalculateMap(0, timer.TimerProgram, timer.TimerSettings, day.AddDays(1), day.AddDays(1), false);
            // Of the impulse's 20 minutes, 10 fall on the first day and 10 on the next: next-day
            // minutes 0 to 9 are on, 10 is off.
            Assert.Equal(new[] { 1, 0 }, new[] { next[9, 0], next[10, 0] });
        }

        [Fact]
        public void EasterFallsOnThePublishedDate()
        {
            var easter = new HolidayCalculation();
            // The method sets the object's Year, Month and Day fields and returns nothing.
            easter.CalculateEasterDate(2025);
            Assert.Equal((2025, 4, 20), (easter.Year, easter.Month, easter.Day));
            // The latest possible date.
            easter.CalculateEasterDate(2038);
            // 25 April is the latest date Easter can fall on.
            Assert.Equal((4, 25), (easter.Month, easter.Day));
        }

        [Fact]
        public void AstroCsvHasTheColumnNamesThenOneRowADay()
        {
            var settings = Berlin(_app.NewTemplate(OemTimerType.Plus));
            var path = Path.Combine(_app.FileSystem.Root, "astro.csv");

            // The columns are joined with ';' into the header row; the method returns whether the
            // file was written.
            Assert.True(DataService.SaveAstro(path, 2025, new[] { "Datum", "Sonnenaufgang", "Sonnenuntergang" }, settings));

            var lines = File.ReadAllLines(path);
            // 2025 has 365 days, plus one header row.
            Assert.Equal(1 + 365, lines.Length);
            Assert.Equal("Datum;Sonnenaufgang;Sonnenuntergang", lines[0]);
            // Published for Berlin on 1 January 2025: 08:17 and 16:03.
            var first = lines[1].Split(';');
            Assert.Equal("2025-01-01", first[0]);
            // The time columns parse as a TimeSpan, compared in whole minutes.
            AssertNear(8, 17, (int)TimeSpan.Parse(first[1]).TotalMinutes);
            AssertNear(16, 3, (int)TimeSpan.Parse(first[2]).TotalMinutes);
            Assert.StartsWith("2025-01-02;", lines[2]);
            // A file that cannot be written is reported, not thrown.
            Assert.False(DataService.SaveAstro(Path.Combine(path, "no", "astro.csv"), 2025, new[] { "Datum" }, settings));
        }

        [Fact]
        public void ChannelChartDrawsTheOnPeriodOfTheProgramInTheChannelsRow()
        {
            var timer = _app.NewTemplate(OemTimerType.Premium2Channel);
            // Both commands go to channel 1, the second of the two channels.
            Save(timer, new DateRange[0], Command(CommandType.On, 8, 0, 1), Command(CommandType.Off, 17, 0, 1));
            var chart = new ChannelChart { TimerProgram = timer.TimerProgram, TimerSettings = timer.TimerSettings };
            chart.Parameter.Add(ChartParameterType.StartDay, new DateTime(2025, 3, 10));
            var canvas = new SvgCanvas(1510, 220);

            chart.Draw(canvas, new Rect(0, 0, 1510, 220));

            // The plot is 1430 wide from x 70 and has a row of 95 for each of the two channels:
            // 08:00 to 17:00 of the second channel, in the "on" colour of Settings.csv.
            var on = canvas.Elements.Where(e => e.StartsWith("<rect") && e.Contains("fill=\"#00A000\"")).ToList();
            // Worked values: x = 70 + 1430 × 480 / 1440 = 546.67 for 08:00, width = 1430 × 540 /
            // 1440 = 536.25 for nine hours, y 105 with height 95 for the second row.
            Assert.Equal("<rect x=\"546.67\" y=\"105\" width=\"536.25\" height=\"95\" fill=\"#00A000\"/>", Assert.Single(on));
            // A y of 150 lies in the second row (channel 1) and 50 in the first (channel 0).
            Assert.Equal(1, chart.GetChannel(800, 150));
            Assert.Equal(0, chart.GetChannel(800, 50));
            // x = 70 + 715 is halfway across the 1430-wide plot, so 12:00 on the start day.
            Assert.Equal(new DateTime(2025, 3, 10, 12, 0, 0), chart.GetDateTime(70 + 715, 150, new NGraphics.Point(1510, 220)));
        }

        /// <summary>
        /// A new program with its commands, saved into the selected timer as the program and command pages do.
        /// </summary>
        private ISwitchingProgram Save(ITimer timer, DateRange[] ranges, params ITimeCommand[] commands)
        {
            // The save calls below take no timer, so the timer must be selected first or the
            // program goes into another timer.
            DataService.SetSelectedTimer(timer.TimerID);
            var program = new SwitchingProgram { Name = DataService.DefaultProgramName("P", timer.TimerProgram.SwitchingPrograms) };
            foreach (var range in ranges)
            {
                program.DateRanges.SortedAdd(range);
            }
            // The program is saved before its commands because each command is attached by the
            // program's Id.
            DataService.SaveSwitchingProgram(program, true);
            foreach (var command in commands)
            {
                DataService.SaveTimeCommandToSwitchingProgram(command, program.Id);
            }
            DataService.SaveTimer(timer);
            return program;
        }

        /// <summary>
        /// Channel is counted from zero; 0 is the first channel.
        /// </summary>
        private static TimeCommand Command(CommandType type, int hour, int minute, int channel = 0)
        {
            var command = new TimeCommand { Time = new TimeSpan(hour, minute, 0) };
            // Loading the type's template sets the command's fields for that type; tests set
            // Duration, Pause, Offset or TimeType afterwards, so those overrides must come after
            // this call.
            command.LoadTemplateByCommandType(type);
            command.Channels.SortedAdd(channel);
            return command;
        }

        /// <summary>
        /// The timer's settings placed in Berlin; zone (CET) and daylight saving rule (Europe) come from Settings.csv.
        /// </summary>
        private static ITimerSettings Berlin(ITimer timer)
        {
            // The GeoPoint constructor rounds to whole degrees; the setters keep the exact place.
            timer.TimerSettings.Gps = new GeoPoint(0, 0) { Latitude = 52.52, Longitude = 13.405 };
            return timer.TimerSettings;
        }

        private static void AssertNear(int hour, int minute, int actualMinuteOfDay)
        {
            // The range is inclusive, so the result may be off by up to two minutes either way.
            Assert.InRange(actualMinuteOfDay, hour * 60 + minute - 2, hour * 60 + minute + 2);
        }
    }
}
