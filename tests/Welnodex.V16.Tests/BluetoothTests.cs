/*
 * Drives the phone app through scripted command text against a JSON list of simulated timers, then
 * checks the printed screens, the saved .tsml timer files and the rewritten timers file. Each test
 * instance gets its own temporary folder: the constructor writes the timers JSON there, Run
 * creates a home folder per phone name beneath it and hands the script to PhoneTests.Run, and
 * Dispose deletes the whole folder. Runs that use the same phone name share that home folder, so a
 * second run starts from what the first left there, while a new name starts empty. Output is cut
 * on the echoed "> command" lines to reach what was printed after a given step.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// The Bluetooth jobs on the phone stand-in, with two simulated timers in range: Talento 0001 (three and more
    /// channels, with the channel extension TalentoCE2 00A3) and Talento 0002 (Plus).
    /// </summary>
    public sealed class BluetoothTests : IDisposable
    {
        /// <summary>
        /// A format string whose {0} is the timer's name: scan, stop the scan, tap the listed
        /// timer, then wait 2 so the details after connecting are printed; several tests split
        /// output on "&gt; wait 2" to get those details.
        /// </summary>
        private const string Connect = "toolbar Search timers\ntoolbar Stop\ntap {0}\nwait 2\n";

        /// <summary>
        /// Tests change this text with string.Replace before writing it, and Replace does nothing
        /// when its search text is missing, so the serial fields and the 0001 Gatt entry they
        /// search for must keep their exact spelling or those tests lose their setup without any
        /// error.
        /// </summary>
        private const string Timers = @"{ ""Timers"": [
  { ""Name"": ""Talento 0001"", ""Id"": ""5745c0ff-ee00-0000-0000-000000000001"", ""Address"": ""C0:FF:EE:00:00:01"", ""Type"": 176, ""Serial"": ""000000001"",
    ""Uuid"": ""5745xxxx-4c4e-4f44-4558-563136000001"", ""Services"": [ ""0000"", ""000a"" ],
    ""Gatt"": { ""0001"": ""303030303030303031"", ""0011"": ""0502010301B0000000000000"",
      ""001c"": ""C0FFEE0000A300000000000000A3000000000000000000000000000000000000000000000000000000000000"" } },
  { ""Name"": ""Talento 0002"", ""Id"": ""5745c0ff-ee00-0000-0000-000000000002"", ""Address"": ""C0:FF:EE:00:00:02"", ""Type"": 48, ""Serial"": ""000000002"",
    ""Uuid"": ""5745xxxx-4c4e-4f44-4558-563136000001"", ""Services"": [ ""0000"", ""000a"" ],
    ""Gatt"": { ""0001"": ""303030303030303032"", ""0011"": ""050201030130000000000000"" } },
  { ""Name"": ""TalentoCE2 00A3"", ""Id"": ""5745c0ff-ee00-0000-0000-0000000000a3"", ""Address"": ""C0:FF:EE:00:00:A3"", ""Type"": 224, ""Serial"": ""0000000A3"",
    ""Uuid"": ""5745xxxx-4c4e-4f44-4558-563136000001"", ""Services"": [ ""001a"", ""000a"" ], ""Gatt"": { ""0021"": ""00000000000000A3"" } } ] }";

        /// <summary>
        /// The Guid makes the folder unique, and xUnit builds a new instance for each test, so no
        /// two tests share timers or home folders.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "welnodex-ble-" + Guid.NewGuid());

        public BluetoothTests()
        {
            Directory.CreateDirectory(_folder);
            // The default timers file is written before every test; tests that need other timer
            // data overwrite it before their first Run.
            File.WriteAllText(TimersFile, Timers);
        }

        private string TimersFile => Path.Combine(_folder, "timers.json");

        public void Dispose()
        {
            // The recursive delete also removes every phone home folder created under it by Run.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SearchListsTheTimersInRangeAndARemovedOneComesBackWithTheNextScan()
        {
            // Two scans with "tap 4" and "answer OK" between them; the test name says that step
            // removes a listed timer.
            var output = Run("phone", "answer Accept\ntoolbar Search timers\ntoolbar Stop\ntap 4\nanswer OK\ntoolbar Search timers\ntoolbar Stop\nquit\n");

            // Index 1 is everything after the first "toolbar Stop" and index 2 everything after
            // the second, so scans[1] holds the first list and scans[2] the second.
            var scans = output.Split("> toolbar Stop");
            Assert.Contains("| Talento 0001 | Available | Channels: 2", scans[1]);
            Assert.Contains("| Talento 0002 | Available | Channels: 1", scans[1]);
            // Only the text between answering OK and starting the next search is checked, so the
            // timer may come back later in the same output.
            Assert.DoesNotContain("Talento 0001", scans[1].Split("> answer OK")[1].Split("> toolbar Search timers")[0]);
            Assert.Contains("| Talento 0001 | Available", scans[2]);
        }

        [Fact]
        public void ConnectingShowsTheTimersTypeAndChannelsWithTheExtensionsChannels()
        {
            var output = Run("phone", "answer Accept\n" + string.Format(Connect, "Talento 0001") + "quit\n");

            // Index 1 is all output after the connect step's "wait 2".
            var details = output.Split("> wait 2")[1];
            Assert.Contains("label \"Premium3PlusChannel\"", details);
            // The list in the search test shows 2 channels for this timer, the details here show
            // 4, which is the test's claim that the extension's channels are added once connected.
            Assert.Contains("label \"Channel count\"\n[5] label \"4\"", details);
            Assert.Contains("label \"Firmware version\"\n[11] label \"502\"", details);
            // The rows CH3 and CH4 follow CH2 in order, matching the Offset of 2 stored for the
            // extension below.
            Assert.Matches("row 2: CH2.*\n.*row 3: CH3.*\n.*row 4: CH4", details);
            Assert.Contains("BluetoothName=\"TalentoCE2 00A3\" Offset=\"2\"", TimerFile("phone", "Talento 0001"));
        }

        [Fact]
        public void PushWritesTheProgramAndPullInANewStartBringsItBackAfterItWasDeleted()
        {
            // One run builds a program with a date range and two commands, then sends it to the
            // timer; the same "phone" home is reused by the second run.
            Run("phone", "answer Accept\n" + string.Format(Connect, "Talento 0001") + "tap BtnTable\ntoolbar Add switching program\n"
                + "enter etyName Summer\ntap btnSaveAndNewInAddModus\nenter 2 2027-06-01\nenter 5 2027-08-31\ntoolbar save\nwait 1\n"
                + "tap 13\ntap CH1\nenter pkrTime 06:30\ntoolbar saveAndNew\ntap CH1\ntap CH3\ntap Off\nenter pkrTime 22:15\ntoolbar saveAndExit\n"
                + "back\ntap BtnConnectDisconnect\ntap Send to timer\nwait 2\nquit\n");
            // Only the program part of the saved timer file is kept, with its Id attributes
            // removed, so it can be compared after the round trip.
            var pushed = Program(TimerFile("phone", "Talento 0001"));

            // The second run deletes the first program in the table, reconnects and reads from the
            // timer, so the program in the saved file can only come from the timer.
            Run("phone", "tap Talento 0001\ntap BtnTable\nwait 1\ntap 1\nanswer OK\nback\nback\n" + string.Format(Connect, "Talento 0001")
                + "tap BtnConnectDisconnect\ntap Read from timer\nwait 2\nquit\n");

            Assert.Contains("Start=\"2027-06-01T00:00:00\" End=\"2027-08-31T00:00:00\"", pushed);
            // The second command was toggled to CH3, stored as Channels="2", the channel counted
            // from zero.
            Assert.Contains("Time=\"PT22H15M\" Duration=\"PT1S\" Pause=\"PT1S\" Offset=\"0\" AstroCorrection=\"0\" Channels=\"2\"", pushed);
            // Equal text apart from Ids shows the read program matches the pushed one exactly,
            // dates and command fields included.
            Assert.Equal(pushed, Program(TimerFile("phone", "Talento 0001")));
        }

        [Fact]
        public void ChangedTimerSettingsArePushedAndReadBackByAnotherPhone()
        {
            Run("phone", "answer Accept\n" + string.Format(Connect, "Talento 0002") + "toolbar Timer settings\nenter 2 Kitchen\n"
                + "pick pkrTimeZone (UTC+04:30) Kabul\npick pkrFirstWeekday Sunday\nenter 35 Pump\nenter 36 1200\nback\n"
                + "tap BtnConnectDisconnect\ntap Send to timer\nwait 2\nquit\n");

            // "other" is a fresh home folder with nothing saved, so the settings it shows can only
            // have been read from the timer.
            var output = Run("other", "answer Accept\n" + string.Format(Connect, "Talento 0002")
                + "tap BtnConnectDisconnect\ntap Read from timer\nwait 2\nback\ntoolbar Timer settings\nquit\n");

            // Index 1 is what was printed after opening the timer settings on the second phone.
            var settings = output.Split("> toolbar Timer settings")[1];
            Assert.Contains("[2] entry = \"Kitchen\"", settings);
            Assert.Contains("pkrTimeZone = \"(UTC+04:30) Kabul\"", settings);
            Assert.Contains("pkrFirstWeekday = \"Sunday\"", settings);
            Assert.Contains("entry = \"Pump\"\n    [36] entry = \"1200\"", settings);
            // The push also rewrote the raw GATT values in the shared timers file; this checks one
            // stored value there.
            Assert.Contains("\"0006/0\": \"B0040000\"", File.ReadAllText(TimersFile));
        }

        [Fact]
        public void APinProtectedTimerAsksForItsPinAndAPinSetChangedAndRemovedHoldsOnTheNextConnect()
        {
            // Gives the second timer a PIN and the first the NewPinHandling flag by inserting a
            // field after each one's serial.
            File.WriteAllText(TimersFile, Timers.Replace("\"000000002\",", "\"000000002\", \"Pin\": \"1234\",")
                .Replace("\"000000001\",", "\"000000001\", \"NewPinHandling\": true,"));
            // First run: a wrong then the right PIN on the second timer, then a new PIN set on the
            // first timer, which had none.
            var first = Run("phone", "answer Accept\n" + string.Format(Connect, "Talento 0002") + "enter txtNewPin 1111\ntap btnPin\n"
                + "enter txtNewPin 1234\ntap btnPin\nwait 1\nback\n" + string.Format(Connect, "Talento 0001")
                + "toolbar Timer settings\ntap Change PIN\nenter txtNewPin 4321\ntap btnPin\nquit\n");

            // Second run over the same home: the first timer now asks for the PIN set before,
            // which is changed, removed, and then the timer is connected once more.
            var second = Run("phone", string.Format(Connect, "Talento 0001") + "enter txtNewPin 4321\ntap btnPin\nwait 1\n"
                + "toolbar Timer settings\ntap Change PIN\nenter txtOldPin 4321\nenter txtNewPin 5555\ntap btnPin\n"
                + "tap Remove PIN\nenter txtNewPin 5555\ntap btnPin\nback\nback\n" + string.Format(Connect, "Talento 0001") + "quit\n");

            // Index 1 of the split is everything after tapping the timer, so the PIN screen must
            // appear after connecting to it.
            Assert.Contains("== BluetoothPinView \"Enter PIN\"", first.Split("> tap Talento 0002")[1]);
            // After the wrong PIN the app stays on the PIN view; the right one leads on to the
            // details view.
            Assert.Contains("> tap btnPin\n[Toast] Wrong PIN\n== BluetoothPinView", first);
            Assert.Contains("[Toast] PIN accepted\n== TimerDetailsView", first);
            Assert.Contains("[Toast] PIN set", first);
            Assert.Contains("== BluetoothPinView \"Enter PIN\"", second.Split("> tap Talento 0001")[1]);
            Assert.Contains("[Toast] PIN changed", second);
            Assert.Contains("[Toast] PIN removed", second);
            // The second run taps this timer twice; index 2 is after the last connect, made once
            // the PIN was removed, so no PIN screen may show there.
            Assert.DoesNotContain("BluetoothPinView", second.Split("> tap Talento 0001")[2]);
        }

        [Fact]
        public void ManualSwitchingOfTimerAndExtensionChannelsIsKeptAndAServiceCounterResetZeroesIt()
        {
            // Adds a 0007/0 value to the first timer's Gatt before the run so the reset below has
            // something to clear.
            File.WriteAllText(TimersFile, Timers.Replace("\"0001\": \"303030303030303031\",", "\"0001\": \"303030303030303031\", \"0007/0\": \"10000000\","));
            // Switches a timer channel fixed on and taps 68 (an extension channel per the test
            // name), resets the service counter, then sends to the timer.
            Run("phone", "answer Accept\n" + string.Format(Connect, "Talento 0001") + "tap Fixed on\ntap 68\nwait 1\n"
                + "toolbar Timer settings\ntap Reset\nback\ntap BtnConnectDisconnect\ntap Send to timer\nwait 2\nquit\n");

            // A second connect reads the state back; the output after its "wait 2" is the details
            // screen.
            var output = Run("phone", string.Format(Connect, "Talento 0001") + "quit\n").Split("> wait 2")[1];

            var timers = File.ReadAllText(TimersFile);
            // The text before "Talento 0002" is the first timer's entry and the text from
            // "TalentoCE2" on is the extension's, so each must carry its own 0008/0 value.
            Assert.Contains("\"0008/0\": \"02\"", timers.Substring(0, timers.IndexOf("Talento 0002", StringComparison.Ordinal)));
            Assert.Contains("\"0008/0\": \"01\"", timers.Substring(timers.IndexOf("TalentoCE2", StringComparison.Ordinal)));
            Assert.Contains("\"0007/0\": \"00000000\"", timers);
            Assert.Contains("lblChannelName \"CH1\"", output);
            // The fix-on icon must appear before the CH2 label, i.e. in the CH1 row, and the
            // override icon after the CH3 label.
            Assert.Contains("<manual_fixon_active.png>", output.Split("lblChannelName \"CH2\"")[0]);
            Assert.Contains("<manual_override_active.png>", output.Split("lblChannelName \"CH3\"")[1]);
        }

        [Fact]
        public void SavedAsTemplateTheDevicesProgramIsAppliedBackToItAndPushWritesIt()
        {
            // The script saves the device's program as a template, deletes the program on the
            // device, applies the template back and sends it.
            var output = Run("phone", "answer Accept\n" + string.Format(Connect, "Talento 0001") + "tap BtnTable\ntoolbar Add switching program\n"
                + "enter etyName Night\ntap btnSaveInAddModus\ntap CH1\ntoolbar saveAndExit\nback\ntoolbar Save as template\nanswer OK\n"
                + "tap BtnTable\nwait 1\ntap 1\nanswer OK\nback\nback\ntab Templates\ntap Talento 0001\ntap BtnApplyTemplate\n"
                + "tap Talento 0001\nanswer OK\ntap BtnConnectDisconnect\ntap Send to timer\nwait 2\nquit\n");

            // Single fails unless exactly one saved file under this phone's home is marked as a
            // timer template.
            var template = Directory.GetFiles(Path.Combine(_folder, "phone"), "*.tsml", SearchOption.AllDirectories).Select(File.ReadAllText)
                .Single(x => x.Contains("IsTimerTemplate=\"true\""));
            Assert.Contains("Name=\"Night\"", template);
            // The last "answer OK" confirms applying the template, after which the device details
            // must be shown.
            Assert.Contains("== TimerDetailsView \"Device - Details\"", output.Split("> answer OK").Last());
            // The sent program's raw value must appear in the timers file.
            Assert.Contains("\"0000004E69676874000000000000\"", File.ReadAllText(TimersFile));
        }

        [Fact]
        public void HomeWhileConnectedDisconnectsAndLaunchingShowsTheAppAgain()
        {
            var output = Run("phone", "answer Accept\n" + string.Format(Connect, "Talento 0001") + "home\nlaunch\nquit\n");

            // Compared with the image after launching again, the button's icon changes across the
            // home and launch steps.
            Assert.Contains("BtnConnectDisconnect \"Transmission\" <connect.png>", output.Split("> home")[0].Split("> wait 2")[1]);
            Assert.Contains("== launcher: no app in front ==", output.Split("> home")[1]);
            Assert.Contains("BtnConnectDisconnect \"Transmission\" <disconnect.png>", output.Split("> launch")[1]);
        }

        private static string Program(string timerFile)
        {
            // IndexOf gives -1 when the file has no program, and Substring(-1) then throws,
            // failing the test.
            var start = timerFile.IndexOf("<SwitchingProgram ", StringComparison.Ordinal);
            // Ids are removed because a read-back program may carry new Ids while all else stays
            // equal.
            return System.Text.RegularExpressions.Regex.Replace(timerFile.Substring(start), " Id=\"[^\"]*\"", "");
        }

        private string TimerFile(string phone, string name)
        {
            // Single throws when no file, or more than one, starts with that timer's name.
            return Directory.GetFiles(Path.Combine(_folder, phone), "*.tsml", SearchOption.AllDirectories)
                .Select(File.ReadAllText).Single(x => x.StartsWith($"<Timer Name=\"{name}\""));
        }

        /// <summary>
        /// Runs the phone once over the HOME folder of that name with the simulated timers in range.
        /// </summary>
        private string Run(string phone, string commands)
        {
            // CreateDirectory returns the existing folder when it is there, so repeated runs for
            // one phone name reuse the same home.
            return PhoneTests.Run(Directory.CreateDirectory(Path.Combine(_folder, phone)).FullName, commands, TimersFile);
        }
    }
}
