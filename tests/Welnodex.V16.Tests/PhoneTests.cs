/*
 * Launches the AndroidDevice app as a child process through dotnet, writes a newline-separated
 * command script to its standard input, and asserts on the text it prints and on the files it
 * leaves under a per-test HOME folder. Tests build their scripts from the shared prefixes
 * NewTemplate and NewRangeThenOpenProgram. The second prefix must follow the first, because it
 * starts on the timer settings page where NewTemplate ends. Results are read back from the single
 * .tsml template file or Settings.csv found under HOME. Start and Run are internal static so other
 * test classes can drive the same app over their own HOME folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// The app started from its Android head on the phone stand-in, driven by typed commands as a person would.
    /// </summary>
    public sealed class PhoneTests : IDisposable
    {
        /// <summary>
        /// Creates a template of the Plus type named Garden; its timer settings page is then shown.
        /// </summary>
        private const string NewTemplate = "answer Accept\ntab Templates\ntoolbar Add template\ntap Welnodex Plus\nenter 2 Garden\ntap Next\n";

        /// <summary>
        /// A fresh GUID per test instance gives each test its own HOME. xUnit creates one instance
        /// per test, so an accepted privacy policy or saved templates never carry over between
        /// tests.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "welnodex-phone-" + Guid.NewGuid());

        public void Dispose()
        {
            // Recursively removes everything the app wrote under this test's HOME.
            Directory.Delete(_home, true);
        }

        [Fact]
        public void StartShowsHomeWithItsTabsAndThePrivacyPolicyUntilItIsAccepted()
        {
            // The first "tab LAN gateways" comes before the privacy policy is accepted, so it hits
            // the popup covering the tabs. The same tab is tapped again after Accept.
            var first = Run("tab LAN gateways\nanswer Accept\ntab LAN gateways\ntab Templates\ntab Settings\nquit\n");

            Assert.Contains("== SplashActivity", first);
            Assert.Contains("tabs: [1] Devices* [2] LAN gateways [3] Templates [4] Settings", first);
            Assert.Contains("-- popup PrivacyPolicyView", first);
            Assert.Contains("?? a popup covers the toolbar and tabs", first);
            Assert.Contains("No LAN gateways. Tap to add one.", first);
            Assert.Contains("No templates. Tap to add one.", first);
            Assert.Contains("picker pkrLanguage = \"English\"", first);

            // A second launch over the same HOME checks that the acceptance was stored: the app
            // opens at HomeView with no popup.
            var second = Run("quit\n");
            Assert.Contains("== HomeView", second);
            Assert.DoesNotContain("PrivacyPolicyView", second);
        }

        [Fact]
        public void TimerSettingsFormShowsItsFieldsAndKeepsAChangedSetting()
        {
            // Going back after the pick must write the changed setting into the template file,
            // which is checked below.
            var output = Run(NewTemplate + "pick pkrSommerWinterSwitch No change\nback\nquit\n");

            Assert.Contains("== TimerSettingsView \"Timer settings\"", output);
            Assert.Contains("picker pkrBacklight = \"2 minutes\"", output);
            Assert.Contains("picker pkrTimeZone = \"(UTC+01:00) Amsterdam, Berlin, Rome, Vienna\"", output);
            Assert.Contains("== TimerDetailsView \"Template - Details\"", output);
            Assert.Contains("<DaylightSavingTime Mode=\"4\"", TemplateFile());
        }

        [Fact]
        public void TimeCommandPageRestylesItsCommandButtonsAndSavesTheCommand()
        {
            // Goes back to the details page, opens the program table, adds an Off command at 22:15
            // and taps Monday. The time is saved as the ISO 8601 duration PT22H15M.
            var output = Run(NewTemplate + "back\ntap BtnTable\ntoolbar Add switching program\ntap btnSaveInAddModus\n"
                + "tap Off\nenter pkrTime 22:15\ntap btnMonday\ntoolbar saveAndExit\nquit\n");

            Assert.Contains("== TimeCommandView", output);
            // The page header alone does not prove success, so the output must also hold no crash
            // report.
            Assert.DoesNotContain("FATAL EXCEPTION", output);
            var program = TemplateFile();
            Assert.Contains("<SwitchingProgram ", program);
            Assert.Contains("Type=\"1\" TimeType=\"0\" Time=\"PT22H15M\"", program);
            Assert.Contains("WeekDays=\"2 3 4 5 6 0\"", program);
        }

        [Fact]
        public void WorkdaysAreMondayToFridayWhenTheWeekStartsOnSunday()
        {
            // With Sunday as the first weekday, the workdays button must still store Monday to
            // Friday as 1 to 5.
            Run(NewTemplate + "pick pkrFirstWeekday Sunday\nback\ntap BtnTable\ntoolbar Add switching program\ntap btnSaveInAddModus\n"
                + "tap Off\ntap btnWorkdays\ntoolbar saveAndExit\nquit\n");

            Assert.Contains("WeekDays=\"1 2 3 4 5\"", TemplateFile());
        }

        [Fact]
        public void EditedDateRangeIsSavedWithItsProgram()
        {
            // The numbered taps pick entries on the expanded program before field 5 gets a new end
            // date. Only that end date is asserted.
            Run(NewTemplate + NewRangeThenOpenProgram + "tap 9\ntap 6\nenter 5 2027-01-10\ntoolbar save\nback\nquit\n");

            Assert.Contains("End=\"2027-01-10T00:00:00\"", TemplateFile());
        }

        [Fact]
        public void HolidaysAddedByTheWizardAreSavedWithTheirProgram()
        {
            // "wait 2" lets the program list settle before the range is opened and the holiday
            // wizard is used.
            Run(NewTemplate + NewRangeThenOpenProgram + "tap 6\ntap Holiday wizard\nwait 2\ntap BtnFix\ntoolbar Save\nquit\n");

            Assert.Contains("<DateRange Name=\"1. Weihnachtstag\"", TemplateFile());
        }

        [Fact]
        public void NotificationSettingIsSavedWhenSwitched()
        {
            Run("answer Accept\ntab Settings\ntoggle swtNotification\nquit\n");

            // Settings.csv is found by recursive search under HOME. Single fails the test if there
            // is none or more than one.
            Assert.Contains("ShowNotification;False", File.ReadAllText(Directory.GetFiles(_home, "Settings.csv", SearchOption.AllDirectories).Single()));
        }

        /// <summary>
        /// After NewTemplate: adds a program with the range 2026-12-24 to 2027-01-06, then opens the program list
        /// again with the program expanded.
        /// </summary>
        private const string NewRangeThenOpenProgram = "back\ntap BtnTable\ntoolbar Add switching program\ntap btnSaveAndNewInAddModus\n"
            + "enter 2 2026-12-24\nenter 5 2027-01-06\ntoolbar save\nback\ntap BtnTable\nwait 2\ntap 4\n";

        private string TemplateFile()
        {
            // Single requires exactly one .tsml file under HOME, so each test may create only one
            // template.
            return File.ReadAllText(Directory.GetFiles(_home, "*.tsml", SearchOption.AllDirectories).Single());
        }

        private string Run(string commands)
        {
            // Uses this test's own HOME, with no simulated timers.
            return Run(_home, commands);
        }

        /// <summary>
        /// Starts the phone once over the given HOME (privacy policy accepted), then gives these settings their values in
        /// its Settings.csv, and returns that file's path.
        /// </summary>
        internal static string Start(string home, IDictionary<string, string> settings)
        {
            // Accept then quit makes the app write its Settings.csv, which is edited next.
            Run(Directory.CreateDirectory(home).FullName, "answer Accept\nquit\n");
            var file = Directory.GetFiles(home, "Settings.csv", SearchOption.AllDirectories).Single();
            // Each line is split at ';'. A line whose first field is a key in settings becomes
            // key;value, dropping any other fields, and all other lines stay as they are. Keys
            // with no matching line are not added. For example, {ShowNotification: False} turns
            // "ShowNotification;True" into "ShowNotification;False".
            File.WriteAllLines(file, File.ReadAllLines(file).Select(x => settings.TryGetValue(x.Split(';')[0], out var value) ? x.Split(';')[0] + ";" + value : x));
            return file;
        }

        /// <summary>
        /// Runs the phone once over the given HOME, with the simulated timers of timersFile in range if given, and
        /// returns what it showed.
        /// </summary>
        internal static string Run(string home, string commands, string timersFile = null)
        {
            // Finds AndroidDevice.dll by swapping the tests/Welnodex.V16.Tests segment of this
            // test's output directory for the AndroidDevice project's folder. Both projects must
            // share the same build layout below those folders.
            var phone = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "Welnodex.V16.Tests"), Path.Combine("stubs", "AndroidDevice")), "AndroidDevice.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{phone}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // HOME is where the app keeps its files, so each distinct HOME behaves as a separate
            // install.
            start.Environment["HOME"] = home;
            if (timersFile != null)
            {
                // The variable is set only when a file is given, so other launches run without
                // simulated timers.
                start.Environment["WELNODEX_SIMULATED_TIMERS"] = timersFile;
            }
            using (var process = Process.Start(start))
            {
                // Standard error is drained and discarded in the background, so a full error pipe
                // cannot block the app while standard output is read.
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginErrorReadLine();
                process.StandardInput.Write(commands);
                // Closing input ends the script. Every script ends in "quit" so the app exits
                // normally.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                // Waits up to 120000 ms, two minutes. A hang or a non-zero exit code fails the
                // test.
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
