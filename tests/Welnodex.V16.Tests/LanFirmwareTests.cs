/*
 * Runs LanConnection's firmware update against a GatewayStandIn on the loopback address, with a
 * TestApp providing files and settings. ServerZip writes a firmware list, reinitializes
 * ApplicationContext so the list is read, and builds the zip at the download path it yields.
 * InitFirmwareUpdateFile then unpacks that zip, TryGetBootloader finds the gateway, and
 * StartFirmwareUpdate sends the image while raising progress and completion events. The
 * constructor points LanScanAddress, a setting on the shared ApplicationSettings instance, at the
 * gateway's port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Connection.Timer.Lan;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// The gateway firmware update (E5) through LanConnection against the gateway stand-in, with the firmware list and zip
    /// in a folder that the setting FirmwareListPath names.
    /// </summary>
    public sealed class LanFirmwareTests : IDisposable
    {
        private const string Ip = "127.0.0.1";

        private readonly TestApp _app = new TestApp();
        private readonly GatewayStandIn _gateway = new GatewayStandIn(null);
        private readonly LanConnection _lan = new LanConnection();

        public LanFirmwareTests()
        {
            ApplicationSettings.Instance.LanScanAddress = $"{Ip}:{_gateway.Port}";
        }

        public void Dispose()
        {
            _gateway.Dispose();
            _app.Dispose();
        }

        [Fact]
        public async Task TheGatewayTakesTheFirmwareOfTheListInPackagesAndReportsItsNewVersion()
        {
            var url = ServerZip(("lan.bin", "2.1.0\n" + new string('x', 3000)), ("ble.zip", "bluetooth part"));

            // The key is the path of the extracted Bluetooth part, as reading it back shows.
            var key = await _lan.InitFirmwareUpdateFile(url, true);
            Assert.Equal("bluetooth part", File.ReadAllText(key));
            var address = await _lan.TryGetBootloader(Ip);
            Assert.Equal($"{Ip}:{_gateway.Port}", address);

            var progress = new List<(int, int, bool)>();
            var complete = false;
            // Handlers are attached before the update starts, and the asserts follow the call
            // directly, so the events arrive before StartFirmwareUpdate returns.
            _lan.FirmwareUpdateProgress += (sender, e) => progress.Add((e.ConfirmedBytes, e.TotalFirmwareSize, e.UpdateStopped));
            _lan.FirmwareUpdateComplete += (sender, e) => complete = e.IsComplete;
            _lan.StartFirmwareUpdate(address);
            // lan.bin is 6 + 3000 = 3006 bytes, confirmed in steps of 1024: 1024, 2048, then the
            // last 958.
            Assert.Equal(new[] { (1024, 3006, false), (2048, 3006, false), (3006, 3006, false) }, progress);
            Assert.True(complete);

            _gateway.WaitFor("firmware 2.1.0 taken");
            // The status read after the update reports the new version.
            var gateway = (ILanGateway)(await _lan.ReceiveStatus(Ip, _gateway.Port)).Result;
            Assert.Equal("2.1.0 IP", gateway.LanGatewayProperties.FirmwareVersion);
        }

        [Fact]
        public async Task AZipWithoutALanImageOrCutGivesNoKey()
        {
            var url = ServerZip(("ble.zip", "bluetooth part"));
            // Without lan.bin there is no key, and an empty string comes back.
            Assert.Equal("", await _lan.InitFirmwareUpdateFile(url, true));

            url = ServerZip(("lan.bin", "2.1.0\n" + new string('x', 3000)), ("ble.zip", "bluetooth part"));
            // The cut copy is half of the zip's bytes, placed in the app's firmware folder and
            // passed with false.
            var cut = Path.Combine(_app.FileSystem.FirmwareFilePath, "cut.zip");
            var bytes = File.ReadAllBytes(url);
            File.WriteAllBytes(cut, bytes[..(bytes.Length / 2)]);
            Assert.Equal("", await _lan.InitFirmwareUpdateFile(cut, false));
        }

        /// <summary>
        /// Writes the firmware list naming one gateway version, reloads it as the app does at start, and writes the zip of
        /// that version with these entries where the list says; the zip's path.
        /// </summary>
        private string ServerZip(params (string Name, string Text)[] entries)
        {
            var list = Path.Combine(Directory.CreateDirectory(Path.Combine(_app.FileSystem.Root, "server")).FullName, "firmware.csv");
            // The list names the gateway's part number and version, which together make the zip's
            // name.
            File.WriteAllText(list, "LanGateway;780701937;2.1.0;1;0\n");
            ApplicationSettings.Instance.FirmwareListPath = list;
            ApplicationContext.Instance.SaveApplicationSettings();
            // Reinitializing rereads the saved settings and the list, so FirmwareLanGateway
            // reflects the line just written.
            ApplicationContext.Instance.Initialize(OEMVersion.Welnodex, _app.FileSystem);
            var url = ApplicationContext.Instance.FirmwareLanGateway.GetDownloadUrl();
            // ZipFile.Open in Create mode throws if the file exists, and a second call writes to
            // the same path.
            File.Delete(url);
            using (var zip = ZipFile.Open(url, ZipArchiveMode.Create))
            {
                foreach (var (name, text) in entries)
                {
                    using (var stream = zip.CreateEntry(name).Open())
                    {
                        stream.Write(Encoding.ASCII.GetBytes(text));
                    }
                }
            }
            return url;
        }
    }
}
