/*
 * Drives the phone app through PhoneTests with a text script, then checks the printed output and
 * the timers.json file that the run reads and rewrites. Each test writes its devices to
 * timers.json, puts update zips in a server folder with Zip, and writes the firmware list with
 * Start before running commands through Run. The output echoes each command after "> ", so tests
 * split on a command to look only at what came after it. The temporary folder is unique to each
 * test instance and is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// The firmware updates over Bluetooth on the phone stand-in: a timer and its channel extension (B7), a timer in bootloader
    /// mode, and the gateway's Bluetooth part beside its LAN part (E5), with the firmware list and files in a folder that the
    /// setting FirmwareListPath names.
    /// </summary>
    public sealed class FirmwareTests : IDisposable
    {
        /// <summary>
        /// Two devices, a timer and its channel extension. The Gatt map holds characteristic values
        /// by short id, and the tests compare the file's 0011 values before and after an update.
        /// </summary>
        private const string Timer = @"{ ""Timers"": [
  { ""Name"": ""Talento 0002"", ""Id"": ""5745c0ff-ee00-0000-0000-000000000002"", ""Address"": ""C0:FF:EE:00:00:02"", ""Type"": 176, ""Serial"": ""000000002"",
    ""Uuid"": ""5745xxxx-4c4e-4f44-4558-563136000001"", ""Services"": [ ""0000"", ""000a"" ],
    ""Gatt"": { ""0001"": ""303030303030303032"", ""0011"": ""0502010301B0000000000000"", ""001c"": ""C0FFEE0000A300000000000000A3"" } },
  { ""Name"": ""TalentoCE2 00A3"", ""Id"": ""5745c0ff-ee00-0000-0000-0000000000a3"", ""Address"": ""C0:FF:EE:00:00:A3"", ""Type"": 224, ""Serial"": ""0000000A3"",
    ""Uuid"": ""5745xxxx-4c4e-4f44-4558-563136000001"", ""Services"": [ ""001a"", ""000a"" ], ""Gatt"": { ""0011"": ""0101000101E0000000000000"" } } ] }";

        /// <summary>
        /// Finds the timer and opens it. Tests use it once before and once after an update, so the
        /// second view shows the reloaded state.
        /// </summary>
        private const string Connect = "toolbar Search timers\ntoolbar Stop\ntap Talento 0002\nwait 2\n";

        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welnodex-fw-" + Guid.NewGuid())).FullName;

        private string TimersFile => Path.Combine(_folder, "timers.json");

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AnOlderTimerAndItsExtensionAreBackedUpAndUpdatedViaWebAndShowTheirNewVersions()
        {
            File.WriteAllText(TimersFile, Timer);
            // Zip names follow the list line: part number, version, then _eeprom.zip. So 780702000
            // with 503 gives 780702000_503_eeprom.zip.
            Zip("780702000_503_eeprom.zip", Update("5.3.0"));
            Zip("780702100_102_eeprom.zip", Update("1.2.0"));
            // Fields are separated by semicolons: device kind, part number and version come first,
            // with one line for each device that has a zip.
            Start("Timer;780702000;503;1;1\nChannelExtension;780702100;102;1;1", null);

            // Sends the program, opens the firmware page and backs up with Receive program. It
            // then updates the timer and, once the extension's label appears, the extension. The
            // waits give each step time, and the closing Connect reconnects.
            var output = Run(Connect + "tap BtnConnectDisconnect\ntap Send to timer\nwait 2\nback\ntoolbar Timer settings\ntap Firmware update\n"
                + "tap Receive program\nwait 2\ntap Update firmware via web\nwait 60 Channel extension:\ntap Update firmware via web\n"
                + "wait 60 The firmware update is complete\nback\n" + Connect + "quit\n");

            // The output after the last "> wait 2" is the view reached by the closing Connect.
            var reconnected = output.Split("> wait 2").Last();
            Assert.Contains("TalentoCE2 00A3 - Firmware update available (101 to 102)", output);
            // The web update button is looked for in the output that follows Receive program, the
            // backup step.
            Assert.Contains("[3] button \"Update firmware via web\"", output.Split("> tap Receive program")[1]);
            Assert.Contains("[1] label \"Channel extension: TalentoCE2 00A3 (CH3, CH4)\"", output.Split("> wait 60 Channel extension:")[1]);
            // The run rewrote the 0011 values of both devices in timers.json.
            Assert.Contains("\"0011\": \"0503000301B0000000000000\"", File.ReadAllText(TimersFile));
            Assert.Contains("\"0011\": \"0102000101E0000000000000\"", File.ReadAllText(TimersFile));
            Assert.Contains("label \"Firmware version\"\n[11] label \"503\"", reconnected);
            // After the update, the reconnected view lists no pending update.
            Assert.DoesNotContain("Firmware update available", reconnected);
        }

        [Fact]
        public void ATimerInBootloaderModeIsUpdatedFromItsDetailsPageAndComesBackUnderItsName()
        {
            // Marks only the timer, the one entry with Type 176, as being in bootloader mode.
            File.WriteAllText(TimersFile, Timer.Replace("\"Type\": 176,", "\"Type\": 176, \"InBootloader\": true,"));
            Zip("780702000_503_eeprom.zip", Update("5.3.0"));
            Start("Timer;780702000;503;1;1", null);

            // In bootloader mode the timer is listed as TimerUpdate, and its details page offers
            // the update. Waiting for HomeView lets the app return home before Connect finds the
            // timer under its name again.
            var output = Run("toolbar Search timers\ntoolbar Stop\ntap TimerUpdate\nwait 2\ntap Firmware update\ntap Update firmware via web\n"
                + "wait 60 == HomeView\n" + Connect + "quit\n");

            Assert.Contains("[2] button \"Firmware update\"", output.Split("> wait 2")[1]);
            Assert.Contains("\"0011\": \"0503000301B0000000000000\"", File.ReadAllText(TimersFile));
            // The run removes the bootloader flag from the file, so the next scan sees the timer
            // as a normal one.
            Assert.DoesNotContain("InBootloader", File.ReadAllText(TimersFile));
            Assert.Contains("lblTimerName \"Talento 0002\"", output.Split("> wait 2").Last());
            Assert.Contains("label \"Firmware version\"\n[11] label \"503\"", output.Split("> wait 2").Last());
        }

        [Fact]
        public void ACutUpdateFileFailsWithItsMessageAndTheTimerStillConnects()
        {
            File.WriteAllText(TimersFile, Timer);
            var cut = Update("5.3.0");
            // The file goes under the phone's home, in the app's Download/Firmware folder, from
            // which the answer cut.zip is picked. Only its first half is written, so the zip can't
            // be read.
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "home", "sdcard", "Android", "data",
                "welnodex.v16.mobile.droid", "files", "Download", "Firmware")).FullName, "cut.zip"), cut[..(cut.Length / 2)]);
            Start("Timer;780702000;503;1;1", null);

            // The three back steps leave the firmware pages before Connect opens the timer again.
            var output = Run(Connect + "toolbar Timer settings\ntap Firmware update\ntap Next\ntap Update firmware from file\nanswer cut.zip\n"
                + "tap Start update\nwait 1\nback\nback\nback\n" + Connect + "quit\n");

            Assert.Contains("label lblStatusMessage \"Update file not valid\"", output);
            // The 0011 value is still the one from the fixture, so nothing was written to the
            // timer.
            Assert.Contains("\"0011\": \"0502010301B0000000000000\"", File.ReadAllText(TimersFile));
            // After the failure, the timer still offers the same update.
            Assert.Contains("Talento 0002 - Firmware update available (502 to 503)", output.Split("> tap Start update")[1]);
        }

        [Fact]
        public void TheGatewayUpdatesItsLanAndBluetoothPartsFromItsSettingsTab()
        {
            // A gateway entry in bootloader mode with its own 0011 value, which the Bluetooth part
            // of the update rewrites.
            File.WriteAllText(TimersFile, @"{ ""Timers"": [ { ""Name"": ""Gateway"", ""Id"": ""5745c0ff-ee00-0000-0000-0000000000b1"", ""Address"": ""C0:FF:EE:00:00:B1"",
  ""Type"": 0, ""Serial"": ""LGW1"", ""Uuid"": ""5745xxxx-4c4e-4f44-4558-563136000001"", ""Services"": [], ""InBootloader"": true, ""Gatt"": { ""0011"": ""010000"" } } ] }");
            // The gateway zip holds the LAN image (a 6-byte version line plus 3000 bytes) and the
            // Bluetooth update as a nested zip. leaveOpen keeps the stream usable after the
            // archive closes.
            var lan = new MemoryStream();
            using (var zip = new ZipArchive(lan, ZipArchiveMode.Create, true))
            {
                Entry(zip, "lan.bin", Encoding.ASCII.GetBytes("2.1.0\n" + new string('x', 3000)));
                Entry(zip, "ble.zip", Update("1.1.0"));
            }
            // LAN zips are named by part number and dotted version, without the _eeprom suffix.
            Zip("780701937_2.1.0.zip", lan.ToArray());
            using (var gateway = new GatewayStandIn(null, ""))
            {
                // Passing the port points LanScanAddress at this gateway.
                Start("LanGateway;780701937;2.1.0;1;0", gateway.Port);

                var output = Run("tab LAN gateways\nwait 30 Talento LGW\ntap Talento LGW\ntap Read from LAN gateway\nwait 2\nback\ntap Talento LGW\ntoolbar LAN gateway settings\ntap Firmware update\n"
                    + "tap Update firmware via web\nwait 120 Send the settings to the LAN gateway now?\ntap No\nback\ntap Read from LAN gateway\nwait 2\nback\ntap Talento LGW\ntoolbar LAN gateway settings\nquit\n");

                // Blocks until the gateway reports that it took version 2.1.0, the first line of
                // lan.bin.
                gateway.WaitFor("firmware 2.1.0 taken");
                Assert.Contains("The gateway firmware update is complete.", output);
                Assert.Contains("\"0011\": \"010100\"", File.ReadAllText(TimersFile));
                Assert.DoesNotContain("InBootloader", File.ReadAllText(TimersFile));
                // The last settings page shows the LAN part's new version.
                Assert.Contains("label \"Firmware on device\"\n[40] label \"2.1.0 IP\"", output.Split("> toolbar LAN gateway settings").Last());
            }
        }

        /// <summary>
        /// A Bluetooth update file: the image (its first line the version) and its init packet (the image's size).
        /// </summary>
        private static byte[] Update(string version)
        {
            // For "5.3.0" the image is 6 + 500 = 506 bytes, and app.dat holds that length as a
            // 4-byte int in the machine's byte order.
            var image = Encoding.ASCII.GetBytes(version + "\n" + new string('f', 500));
            var file = new MemoryStream();
            // leaveOpen is true so the MemoryStream survives closing the archive. ToArray comes
            // after the using block because the archive finishes writing the zip only when it is
            // disposed.
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create, true))
            {
                Entry(zip, "app.bin", image);
                Entry(zip, "app.dat", BitConverter.GetBytes(image.Length));
            }
            return file.ToArray();
        }

        private static void Entry(ZipArchive zip, string name, byte[] data)
        {
            // Disposing the entry stream completes the entry before the next one is created.
            using (var stream = zip.CreateEntry(name).Open())
            {
                stream.Write(data);
            }
        }

        private void Zip(string name, byte[] data)
        {
            // The firmware list lives in the same server folder.
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "server")).FullName, name), data);
        }

        /// <summary>
        /// Starts the phone once (privacy policy accepted), then points its settings at the firmware list with this line
        /// and, given a port, at the gateway there.
        /// </summary>
        private void Start(string listLine, string gatewayPort)
        {
            // One line with its trailing newline makes up the whole list.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "server")).FullName, "firmware.csv"), listLine + "\n");
            var settings = new Dictionary<string, string> { ["FirmwareListPath"] = Path.Combine(_folder, "server", "firmware.csv") };
            if (gatewayPort != null)
            {
                settings["LanScanAddress"] = "127.0.0.1:" + gatewayPort;
            }
            // Settings are handed over with the same home folder that Run uses later.
            PhoneTests.Start(Path.Combine(_folder, "home"), settings);
        }

        private string Run(string commands)
        {
            // Uses the same home folder as Start, so the run sees its settings; the timers file is
            // passed on every run.
            return PhoneTests.Run(Directory.CreateDirectory(Path.Combine(_folder, "home")).FullName, commands, TimersFile);
        }
    }
}
