/*
 * Exercises DataService over a fresh TestApp for each test. Templates are made with NewTemplate,
 * filled through SaveSwitchingProgram and SaveTimeCommandToSwitchingProgram, and then saved with
 * SaveTimer. DataService.Initialize rereads what was stored, so asserts compare the reloaded
 * objects with the ones built. Programs and commands go to the template that NewTemplate last set
 * up, so each test creates its template before saving programs. The checks cover template import
 * and naming, program priority from date ranges, memory use per program, range and command, and
 * default names.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Services;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// Templates and their programs as DataService keeps them, over the shipped data files in a temporary folder.
    /// </summary>
    public class CoreBaseTests : IDisposable
    {
        /// <summary>
        /// Shared by every test. Tests add Summer.Clone() rather than Summer, so no program holds
        /// the static instance and a change made in one test can't reach another.
        /// </summary>
        private static readonly DateRange Summer = new DateRange { StartDate = new DateTime(2027, 6, 1), EndDate = new DateTime(2027, 8, 31) };

        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own TestApp,
        /// which Dispose releases.
        /// </summary>
        private readonly TestApp _app = new TestApp();

        private DataService DataService => _app.DataService;

        public void Dispose()
        {
            _app.Dispose();
        }

        [Fact]
        public void TemplateFromABaseTypeKeepsItsProgramInANewDataManager()
        {
            // The user has moved the app to London since the start; the template takes the app's settings of now.
            ApplicationContext.Instance.Settings.TimeZone = new Welnodex.V16.Core.Base.TimeZone().TimeZoneByOffset(0);
            var template = _app.NewTemplate(OemTimerType.Plus);
            // With no programs yet, DefaultProgramName gives "P1", as asserted after the reload.
            var program = new SwitchingProgram { Name = DataService.DefaultProgramName("P", template.TimerProgram.SwitchingPrograms) };
            program.DateRanges.SortedAdd(Summer.Clone());
            // Passing true saves it as a new program of the current template; the commands below
            // need its Id.
            Assert.True(DataService.SaveSwitchingProgram(program, true));
            var off = Command(CommandType.Off, 22, 0, 0);
            // Enumerable.Range(1, 5) cast to DayOfWeek gives Monday to Friday, since Sunday is 0.
            // The reloaded command must keep this set.
            off.WeekDays = new ObservableCollection<DayOfWeek>(Enumerable.Range(1, 5).Select(d => (DayOfWeek)d));
            Assert.True(DataService.SaveTimeCommandToSwitchingProgram(Command(CommandType.On, 7, 30, 0), program.Id));
            Assert.True(DataService.SaveTimeCommandToSwitchingProgram(off, program.Id));
            // The program edits mark the template as changed until SaveTimer writes it, which
            // clears the flag.
            Assert.True(template.TimerProgram.HasChanged);
            Assert.True(DataService.SaveTimer(template));
            Assert.False(template.TimerProgram.HasChanged);
            // The base type in TemplateTimer stays without programs, so the template's programs
            // are its own and not shared with the type it came from.
            Assert.Empty(DataService.TemplateTimer.First(x => x.TimerProperties.OemTimerType == OemTimerType.Plus).TimerProgram.SwitchingPrograms);

            // Rereads templates from storage, so everything asserted below comes from the stored
            // file rather than from the objects built above.
            DataService.Initialize();

            var loaded = Assert.Single(DataService.Templates);
            Assert.NotSame(template, loaded);
            Assert.Equal(template.TimerID, loaded.TimerID);
            Assert.Equal(TimerStatus.Template, loaded.TimerStatus);
            Assert.Equal("Welnodex Plus", loaded.Name);
            Assert.Equal(OemTimerType.Plus, loaded.TimerProperties.OemTimerType);
            Assert.Equal("(UTC+00:00) London, Lisbon, Dublin", loaded.TimerSettings.TimeZone.Name);
            var saved = Assert.Single(loaded.TimerProgram.SwitchingPrograms);
            Assert.Equal(program.Id, saved.Id);
            Assert.Equal("P1", saved.Name);
            // Priority 2 follows from the program having one date range that is not a single date.
            Assert.Equal(2, saved.Priority);
            var range = Assert.Single(saved.DateRanges);
            Assert.Equal((Summer.StartDate, Summer.EndDate), (range.StartDate, range.EndDate));
            // Commands come back in the order they were saved, so index 1 is the Off command.
            Assert.Equal(new[] { CommandType.On, CommandType.Off }, saved.TimeCommands.Select(x => x.Type));
            Assert.Equal(new TimeSpan(22, 0, 0), saved.TimeCommands[1].Time);
            Assert.Equal(new[] { 0 }, saved.TimeCommands[1].Channels);
            Assert.Equal(off.WeekDays, saved.TimeCommands[1].WeekDays);
        }

        [Fact]
        public void ImportedTsmlBecomesANewTemplateWithAUniqueName()
        {
            var template = _app.NewTemplate(OemTimerType.Plus);
            var program = new SwitchingProgram { Name = "P1" };
            DataService.SaveSwitchingProgram(program, true);
            DataService.SaveTimeCommandToSwitchingProgram(Command(CommandType.On, 7, 30, 0), program.Id);
            // A device's file as another phone shares it.
            var device = template.Clone();
            device.Name = "Kitchen";
            device.IsTimerTemplate = false;
            device.BluetoothAddress = "00:11:22:33:44:55";

            // ToXml gives the shared file form; ImportTemplate parses that string and stores a new
            // template.
            var imported = DataService.ImportTemplate(template.ToXml().ToString());
            var fromDevice = DataService.ImportTemplate(device.ToXml().ToString());

            // A fresh TimerID lets the import sit beside the template it was made from.
            Assert.NotEqual(template.TimerID, imported.TimerID);
            // The template already holds this name, so " (1)" is appended.
            Assert.Equal("Welnodex Plus (1)", imported.Name);
            Assert.Equal("P1", Assert.Single(imported.TimerProgram.SwitchingPrograms).Name);
            Assert.True(_app.FileSystem.FileExists(DataHelper.GetTimerPathById(imported.TimerID)));
            // A free name is kept, and a device becomes a template without the device's identity.
            Assert.Equal("Kitchen", fromDevice.Name);
            Assert.Equal(TimerStatus.Template, fromDevice.TimerStatus);
            Assert.Equal("", fromDevice.BluetoothAddress);
            // Templates are listed ordered by name, not by when they were added.
            Assert.Equal(new[] { "Kitchen", "Welnodex Plus", "Welnodex Plus (1)" }, DataService.Templates.Select(x => x.Name));
            // A file that is no timer is refused and adds nothing.
            Assert.Null(DataService.ImportTemplate("not a timer"));
            Assert.Equal(3, DataService.Templates.Count);
        }

        [Fact]
        public void ProgramPriorityIsZeroWithoutRangesTwoWithRangesThreeWithASingleDate()
        {
            _app.NewTemplate(OemTimerType.Plus);
            var week = new SwitchingProgram();
            var year = new SwitchingProgram();
            year.DateRanges.SortedAdd(Summer.Clone());
            var christmasEve = new DateRange { StartDate = new DateTime(2027, 12, 24), EndDate = new DateTime(2027, 12, 24) };
            // A range whose start and end are the same day counts as a single date, and that lifts
            // the program to PriorityId.High.
            year.DateRanges.SortedAdd(christmasEve);

            // Saving with true derives the priority from the program's ranges as they stand at
            // that moment.
            DataService.SaveSwitchingProgram(week, true);
            DataService.SaveSwitchingProgram(year, true);

            Assert.Equal(0, week.Priority);
            Assert.Equal(PriorityId.High, year.PriorityCode);
            // Deleting a range recomputes the priority: without the single date it falls to 2, and
            // with no range left it falls to 0.
            DataService.DeleteDateRange(year.Id, christmasEve);
            Assert.Equal(2, year.Priority);
            DataService.DeleteDateRange(year.Id, year.DateRanges[0]);
            Assert.Equal(0, year.Priority);
            // An edited program keeps the priority the user gave it.
            year.PriorityCode = PriorityId.VeryHigh;
            DataService.SaveSwitchingProgram(year, false);
            Assert.Equal(PriorityId.VeryHigh, DataService.GetSwitchingProgramById(year.Id).PriorityCode);
        }

        [Fact]
        public void MemoryCountsEachProgramRangeAndCommandAndATemplateAppliedToFewerChannelsLeavesOutTheRest()
        {
            // A two-channel type, so commands can go to channel 0 and to channel 1.
            var template = _app.NewTemplate(OemTimerType.Premium2Channel);
            var both = new SwitchingProgram();
            both.DateRanges.SortedAdd(Summer.Clone());
            var second = new SwitchingProgram();
            DataService.SaveSwitchingProgram(both, true);
            DataService.SaveSwitchingProgram(second, true);
            var first = Command(CommandType.On, 7, 0, 0);
            DataService.SaveTimeCommandToSwitchingProgram(first, both.Id);
            DataService.SaveTimeCommandToSwitchingProgram(Command(CommandType.On, 8, 0, 1), both.Id);
            DataService.SaveTimeCommandToSwitchingProgram(Command(CommandType.Off, 9, 0, 1), both.Id);
            DataService.SaveTimeCommandToSwitchingProgram(Command(CommandType.On, 6, 0, 1), second.Id);
            // Two programs, one range and four commands make 7.
            Assert.Equal(5 + 2, DataService.UsedMemorySpace);

            // Saving a command again replaces it; deleting one frees its space.
            var edited = first.Clone();
            edited.Time = new TimeSpan(7, 30, 0);
            // Saving the edited clone replaces the first command rather than adding a fifth, so
            // the count stays 7 and index 0 now holds the clone.
            DataService.SaveTimeCommandToSwitchingProgram(edited, both.Id);
            Assert.Equal(7, DataService.UsedMemorySpace);
            Assert.Same(edited, both.TimeCommands[0]);
            // Index 2 is the 9:00 Off command of both; removing it leaves 6.
            DataService.DeleteTimeCommand(both.TimeCommands[2].Id);
            Assert.Equal(6, DataService.UsedMemorySpace);

            // As ApplyTemplateViewModel does: a one-channel timer takes only what it can run.
            var timer = _app.NewTemplate(OemTimerType.Plus);
            timer.ApplyTimerTemplate(template);
            DataService.SaveTimer(timer);
            // The program second had only a channel-1 command, so it is left out. The program both
            // keeps its range and its channel-0 command.
            var kept = Assert.Single(timer.TimerProgram.SwitchingPrograms);
            Assert.Equal(new[] { 0 }, Assert.Single(kept.TimeCommands).Channels);
            // The program, its range and its one command give 3 for the timer now current, while
            // the template keeps its 6.
            Assert.Equal(3, DataService.UsedMemorySpace);
            Assert.Equal(6, template.TimerProgram.UsedMemory);
        }

        [Fact]
        public void DefaultNamesAreUnique()
        {
            var template = _app.NewTemplate(OemTimerType.Plus);
            var programs = new ObservableCollection<ISwitchingProgram> { new SwitchingProgram { Name = "P1" }, new SwitchingProgram { Name = "P3" } };
            // The lowest free number is taken: P1 and P3 exist, so the result is P2.
            Assert.Equal("P2", DataService.DefaultProgramName("P", programs));

            // Each copy gets the next free suffix after the template's own name.
            DataService.CreateTemplateFromTimer(template);
            DataService.CreateTemplateFromTimer(template);

            var names = new[] { "Welnodex Plus", "Welnodex Plus (1)", "Welnodex Plus (2)" };
            Assert.Equal(names, DataService.Templates.Select(x => x.Name));
            // The final names are the ones stored.
            DataService.Initialize();
            Assert.Equal(names, DataService.Templates.Select(x => x.Name));
        }

        /// <summary>
        /// Builds a command at the given time on one channel. LoadTemplateByCommandType fills it
        /// for its type before the channel is added.
        /// </summary>
        private static TimeCommand Command(CommandType type, int hour, int minute, int channel)
        {
            var command = new TimeCommand { Time = new TimeSpan(hour, minute, 0) };
            command.LoadTemplateByCommandType(type);
            command.Channels.SortedAdd(channel);
            return command;
        }
    }
}
