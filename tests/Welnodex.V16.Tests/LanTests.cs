/*
 * Tests LanConnection and ConnectionManagerNew against a real gateway process (GatewayStandIn)
 * whose JSON file holds the gateway's state, so tests check what reached the gateway by reading
 * that file. xUnit builds a new LanTests instance for each test, so each test gets its own gateway
 * on a fresh port, its own LanConnection and its own home folder. The constructor must point
 * LanScanAddress at that port and subscribe the DataService to the LanConnection before anything
 * scans. Some tests drive LanConnection directly, some go through the manager, and some run the
 * phone app from command scripts through PhoneTests.Start and Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Connection.Timer.BluetoothLE;
using Welnodex.V16.Core.Base.Connection.Timer.Lan;
using Welnodex.V16.Core.Base.Connection.Timer.Manager;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// The LAN jobs through LanConnection and ConnectionManagerNew joined to the DataService as App joins them, against the
    /// gateway stand-in.
    /// </summary>
    public sealed class LanTests : IDisposable
    {
        private const string Ip = "127.0.0.1";
        private const string Mac = "02:00:00:00:00:01";

        private readonly TestApp _app = new TestApp();
        /// <summary>
        /// Built with no cloud folder, so it holds gateway PIN 1234 and the timers Pump (no PIN)
        /// and Lights (PIN 7777); field initializers run before the constructor body, so the
        /// process is already listening there.
        /// </summary>
        private readonly GatewayStandIn _gateway = new GatewayStandIn(null);
        private readonly LanConnection _lan = new LanConnection();
        private readonly ConnectionManagerNew _manager;
        private readonly string _file;
        private readonly string _port;
        /// <summary>
        /// Unique per instance and not created here; Run creates it and Dispose deletes it.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "welnodex-lan-" + Guid.NewGuid());

        public LanTests()
        {
            (_file, _port) = (_gateway.File, _gateway.Port);
            ApplicationSettings.Instance.LanScanAddress = $"{Ip}:{_port}";
            // Done before any scan, because the scan test expects the found gateway in
            // DataService.LanGateways afterwards.
            _app.DataService.SubscribeToLanConnection(_lan);
            _manager = new ConnectionManagerNew(_app.DataService, new BluetoothConnectionNew(), _lan, null);
        }

        public void Dispose()
        {
            // The home folder only exists if a phone run created it, hence the check.
            _gateway.Dispose();
            _app.Dispose();
            if (Directory.Exists(_home))
            {
                Directory.Delete(_home, true);
            }
        }

        [Fact]
        public async Task ScanAndAddressFindTheGatewayWithItsTimersAndAWrongAddressFindsNone()
        {
            await Scan();
            var gateway = Assert.Single(_app.DataService.LanGateways);
            Assert.True(gateway.IsPinProtected && gateway.LanOnlineState);
            // Address and port come from the scan address; the MAC comes from the netconfig in the
            // gateway's JSON file.
            Assert.Equal((Ip, _port, Mac), (gateway.NetConfig.Address, gateway.NetConfig.Port, gateway.BluetoothAddress));
            Assert.Equal(new[] { "Pump", "Lights" }, gateway.LanGatewaySettings.ConnectedTimers.Select(t => t.Name));
            // Timers keep their file order, so index 1 is Lights, whose PIN is 7777.
            Assert.True(gateway.LanGatewaySettings.ConnectedTimers[1].IsPinProtected);

            var found = new TaskCompletionSource<ILanGateway>();
            var failed = new TaskCompletionSource<string>();
            _lan.LanGatewayDiscovered += (sender, e) => found.TrySetResult(e.LanGateway);
            _lan.LanGatewayDiscoveryFailed += (sender, e) => failed.TrySetResult(e.Address);
            // FreePort gives a port nobody listens on, so discovery fails and reports the address;
            // TrySetResult ignores any repeated event, and WaitAsync fails the test with a timeout
            // after 10 seconds.
            _lan.TryFindDeviceByIpAddress(Ip, GatewayStandIn.FreePort());
            Assert.Equal(Ip, await failed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            _lan.TryFindDeviceByIpAddress(Ip, _port);
            Assert.Equal(gateway.LanGatewayId, (await found.Task.WaitAsync(TimeSpan.FromSeconds(10))).LanGatewayId);
        }

        [Fact]
        public async Task SettingsAndNetworkSentReachTheGatewayAndComeBackButNotWithAWrongPin()
        {
            // The gateway PIN is 1234, so 9999 gets Forbidden back as the Result instead of a
            // gateway; the successful ChangePin keeps 1234, so the later calls still work.
            Assert.Equal(HttpStatusCode.Forbidden, (await _lan.ReceiveSettings(Ip, _port, Mac, "9999")).Result);
            Assert.False((await _lan.ChangePin(Ip, _port, Mac, "9999", "9999", "0")).Successful);
            Assert.True((await _lan.ChangePin(Ip, _port, Mac, "1234", "1234", "0")).Successful);

            var gateway = (ILanGateway)(await _lan.ReceiveSettings(Ip, _port, Mac, "1234")).Result;
            Assert.Equal(2, gateway.LanGatewaySettings.ConnectedTimers.Count);
            gateway.Name = "Garage";
            gateway.NetConfig.Dns = "10.0.0.53";
            gateway.LanGatewaySettings.FirstDayOfWeek = 0;
            // An empty PIN is refused just like a wrong one.
            Assert.Equal(HttpStatusCode.Forbidden, (await _lan.SendSettings(gateway, "")).Result);
            Assert.True((await _lan.SendSettings(gateway, "1234")).Successful);
            Assert.Contains("10.0.0.53", File.ReadAllText(_file));

            var back = (ILanGateway)(await _lan.ReceiveSettings(Ip, _port, Mac, "1234")).Result;
            Assert.Equal(("Garage", "10.0.0.53", 0), (back.Name, back.NetConfig.Dns, back.LanGatewaySettings.FirstDayOfWeek));
            Assert.Equal("10.0.0.53", ((INetConfig)(await _lan.ReceiveNetConfig(Ip, _port, Mac, "1234")).Result).Dns);
        }

        [Fact]
        public async Task ProgramOfALanTimerIsTransmittedAndReceived()
        {
            // ReceiveStatus needs neither MAC nor PIN; system "2" is Lights.
            var gateway = (ILanGateway)(await _lan.ReceiveStatus(Ip, _port)).Result;
            Assert.True((await _lan.SendProgram(gateway, "1234", "2", Program())).Successful);

            var received = (ITimerProgram)(await _lan.ReceiveProgram(Ip, _port, Mac, "1234", "2")).Result;
            var command = received.SwitchingPrograms.Single().TimeCommands.Single();
            Assert.Equal(("Evening", TimeSpan.FromHours(22)), (received.SwitchingPrograms[0].Name, command.Time));
            // System 1 starts with a null program in the file, so it comes back with no switching
            // programs.
            Assert.Empty(((ITimerProgram)(await _lan.ReceiveProgram(Ip, _port, Mac, "1234", "1")).Result).SwitchingPrograms);
        }

        [Fact]
        public async Task ChannelStatesAreSetAndQueried()
        {
            var gateway = (ILanGateway)(await _lan.ReceiveStatus(Ip, _port)).Result;
            Assert.True((await _lan.SendChannelState(gateway, "1234", "1", "1", ChannelStateType.FixOn)).Successful);

            // Channel 1 was just set; channel 0 was left untouched and is expected to read Auto.
            var state = (ChannelState)(await _lan.ReceiveChannelState(Ip, _port, Mac, "1234", 1, 1)).Result;
            Assert.Equal((true, ChannelStateType.FixOn), (state.Relais, state.Type));
            Assert.Equal(ChannelStateType.Auto, ((ChannelState)(await _lan.ReceiveChannelState(Ip, _port, Mac, "1234", 1, 0)).Result).Type);
        }

        [Fact]
        public async Task TimerPinsAreSetChangedAndRemovedAndAGroupGetsTheProgram()
        {
            await Scan();
            var gateway = _app.DataService.LanGateways.Single();
            _app.DataService.SetSelectedLanGateway(gateway.LanGatewayId);
            Assert.True((await _manager.SetLanPin("1111", "1")).Successful);
            // The second argument is the current PIN: 9999 is refused, 1111 (set just before) is
            // accepted.
            Assert.Equal(HttpStatusCode.Forbidden, (await _manager.ChangeLanPin("2222", "9999", "1")).Result);
            Assert.True((await _manager.ChangeLanPin("2222", "1111", "1")).Successful);
            Assert.True((await _manager.RemoveLanPin("7777", "2")).Successful);
            // The pattern needs a space after the colon, which the compact JSON written by
            // GatewayStandIn's constructor lacks, so it matches only the file as the gateway
            // rewrote it; Skip(1) drops the gateway's own PIN, leaving Pump's 2222 and Lights'
            // removed PIN.
            Assert.Equal(new[] { "2222", "" }, Regex.Matches(File.ReadAllText(_file), "\"pin\": \"(\\d*)\"").Skip(1).Select(m => m.Groups[1].Value));

            var group = _app.DataService.NewGroup("Garden");
            foreach (var timer in gateway.LanGatewaySettings.ConnectedTimers)
            {
                group.TimerList.Add(timer.TimerID);
            }
            // With TemporaryPin set, both timers take the program, so "Evening" shows up once per
            // timer; without it, each timer reports "pinFailed" and the last event reports 0 of 2.
            gateway.TemporaryPin = "1234";
            var status = await SendToGroup(group);
            Assert.Equal(new[] { true, true, true }, status.Select(e => e.Successful));
            Assert.Equal(2, Regex.Matches(File.ReadAllText(_file), "Evening").Count);

            gateway.TemporaryPin = null;
            status = await SendToGroup(group);
            Assert.Equal(new[] { "pinFailed", "pinFailed", "0/2" }, status.Select(e => e.Message));
        }

        [Fact]
        public void GatewaySettingsSentFromThePhoneAreKeptAfterARestartAndAProgramSend()
        {
            // A second gateway with no PIN; the phone scans its port rather than the class's
            // gateway.
            using (var gateway = new GatewayStandIn(null, ""))
            {
                Start(gateway.Port);
                Run("tab LAN gateways\nwait 30 Talento LGW\ntap Talento LGW\ntap Read from LAN gateway\nback\ntap Talento LGW\ntoolbar LAN gateway settings\n"
                    + "enter 2 Basement GW\npick pkrFirstWeekday Sunday\nback\ntap Send to LAN gateway\nquit\n");
                // The second Run starts the phone again in the same home, so what it shows was
                // kept over the restart.
                gateway.WaitFor("POST /settings");

                var output = Run("tab LAN gateways\nwait 30 Basement GW\ntap Basement GW\ntoolbar LAN gateway settings\nback\nback\ntap 9\ntap Pump\n"
                    + "tap BtnConnectDisconnect\ntap Send to timer\nquit\n");
                gateway.WaitFor("POST /settings");

                Assert.Contains("picker pkrFirstWeekday = \"Sunday\"", output);
                // [^]]* forbids a ']' between the two keys, so firstDayOfWeek 0 must follow the
                // name before any array closes.
                Assert.Matches("\"name\": \"Basement GW\"[^]]*\"firstDayOfWeek\": 0", File.ReadAllText(gateway.File));
            }
        }

        [Fact]
        public void AGroupOverTwoGatewaysGetsTheProgramAfterItsFirstReadWithThePinOfTheSecondGateway()
        {
            // No PIN and its own MAC, so both gateways can be listed at once; the class's gateway,
            // with PIN 1234, is added by IP and port.
            using (var gateway = new GatewayStandIn(null, "", "Garage", "02:00:00:00:00:02"))
            {
                Start(gateway.Port);
                var output = Run($"tab LAN gateways\nwait 30 Garage\ntoolbar Search timers\ntap Add by IP address\nenter 2 {Ip}\nenter 4 {_port}\ntap Add\nwait 10 Talento LGW\n"
                    + "toolbar Group\ntoolbar Add group\ntap Edit list\ntap 5\ntap 9\ntap Apply\ntap Create group\nback\n"
                    + "tap Garage\ntap Read from LAN gateway\nback\ntap 9\ntap Pump\ntap BtnConnectDisconnect\n"
                    + "tap Send to timer\ntap Send to timer\nenter txtNewPin 1234\ntap OK\nwait 10 2/2\nquit\n");

                // Both gateway files must hold a program, one per gateway of the group.
                Assert.Contains("label \"2/2\"", output);
                Assert.Contains("TimerProgram", File.ReadAllText(gateway.File));
                Assert.Contains("TimerProgram", File.ReadAllText(_file));
            }
        }

        [Fact]
        public async Task ALanTimerReadsWithATypedPinNotKeptAndShowsItsChannelStates()
        {
            // Sets a channel state before the phone starts, so the timer's first read already
            // shows it.
            await _lan.SendChannelState((ILanGateway)(await _lan.ReceiveStatus(Ip, _port)).Result, "1234", "1", "0", ChannelStateType.FixOn);
            Start(_port);
            var output = Run("tab LAN gateways\nwait 30 Talento LGW\ntap 10\ntap Pump\nenter txtNewPin 1234\ntap OK\ntap 18\nwait 5 time_command_checked\n"
                + "toolbar Timer settings\ntap 39\ntap 46\nwait 5 time_command_checked\nquit\n");
            // Waits for the gateway to log this request and its 200 answer.
            _gateway.WaitFor("GET /settings?sys=&channel= -> 200");

            // Splitting on a command keeps only the output after it, so the match checks the
            // screen shown after that tap.
            Assert.Matches("row 1: CH1 \\| .* \\| <manual_fixon_active.png> \\| <time_command_checked_inactive.png>", output.Split("> tap 18")[1]);
            Assert.Matches("row 1: Service hour counter .*<manual_auto_active.png>.*<time_command_checked_inactive.png>", output.Split("> tap 46")[1]);

            // Offline, the timer's details open without a PIN prompt.
            _gateway.Dispose();
            // The gateway is killed here; the second Dispose in the class's Dispose finds its file
            // already gone.
            Assert.Contains("== TimerDetailsView", Run("tab LAN gateways\nwait 15 Offline\ntap 10\ntap Pump\nquit\n").Split("> tap Pump")[1]);
        }

        /// <summary>
        /// Starts the phone once (privacy policy accepted), then points its LAN scan at the gateway on this port.
        /// </summary>
        private void Start(string scanPort)
        {
            PhoneTests.Start(_home, new Dictionary<string, string> { ["LanScanAddress"] = $"{Ip}:{scanPort}" });
        }

        private string Run(string commands)
        {
            // CreateDirectory does nothing when the folder exists; returns the phone's printed
            // output.
            return PhoneTests.Run(Directory.CreateDirectory(_home).FullName, commands);
        }

        private async Task<List<TransmissionEventArgs>> SendToGroup(IGroup group)
        {
            var status = new List<TransmissionEventArgs>();
            var done = new TaskCompletionSource<bool>();
            EventHandler<TransmissionEventArgs> handler = (sender, e) =>
            {
                status.Add(e);
                // The wait ends at the first event whose TranmissionCount equals the group's timer
                // count, e.g. 2 for two timers; events raised before it are all in the list.
                if (e.TranmissionCount == group.TimerList.Count)
                {
                    done.TrySetResult(true);
                }
            };
            _manager.TransmissionStatus += handler;
            _manager.SendProgramToGroup(group, Program());
            await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Detached so a second call on the same manager does not add its events to this list.
            _manager.TransmissionStatus -= handler;
            return status;
        }

        private async Task Scan()
        {
            var stopped = new TaskCompletionSource<bool>();
            // Never detached; each instance has a fresh LanConnection.
            _lan.NetworkScanStopped += (sender, e) => stopped.TrySetResult(true);
            _lan.StartLanScan();
            await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Internal and static, so other classes in this test assembly can call it: one switching
        /// program "Evening" with one command at 22:00.
        /// </summary>
        internal static ITimerProgram Program()
        {
            var switchingProgram = new SwitchingProgram { Name = "Evening" };
            switchingProgram.TimeCommands.Add(new TimeCommand { Time = TimeSpan.FromHours(22) });
            var program = new TimerProgram();
            program.SwitchingPrograms.Add(switchingProgram);
            return program;
        }
    }

    /// <summary>
    /// The gateway stand-in started on a free port with a gateway PIN (1234) and two timers (Pump without PIN, Lights
    /// with PIN 7777), registered in the cloud stand-in's folder when one is given; ended on Dispose.
    /// </summary>
    public sealed class GatewayStandIn : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Stdout lines from the gateway, guarded by locking the list itself; OutputDataReceived
        /// delivers a null line when the stream closes, and WaitFor reads that as the process
        /// having ended.
        /// </summary>
        private readonly List<string> _output = new List<string>();

        public GatewayStandIn(string cloudFolder, string pin = "1234", string name = "Talento LGW", string mac = "02:00:00:00:00:01")
        {
            // Id, Port and File are set by property initializers before this body runs, so the
            // file exists before the process is started with it.
            System.IO.File.WriteAllText(File, "{\"id\":\"" + Id + "\",\"serial\":\"LGW1\",\"pin\":\"" + pin + "\",\"name\":\"" + name + "\",\"settings\":{},"
                + "\"netconfig\":{\"mac\":\"" + mac + "\",\"dhcp\":true},\"systems\":[" + Timer(1, "Pump", "") + "," + Timer(2, "Lights", "7777") + "]}");
            // Maps the test output folder to the gateway's, e.g.
            // .../tests/Welnodex.V16.Tests/bin/Debug/ becomes .../stubs/LanGateway/bin/Debug/.
            var dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "Welnodex.V16.Tests"), Path.Combine("stubs", "LanGateway")), "LanGateway.dll");
            // A null cloudFolder interpolates as an empty string, so only port and file are
            // passed.
            _process = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" {Port} \"{File}\" {cloudFolder}") { RedirectStandardOutput = true } };
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_output)
                {
                    _output.Add(e.Data);
                    // Wakes every WaitFor blocked in Monitor.Wait so it rechecks the lines.
                    Monitor.PulseAll(_output);
                }
            };
            _process.Start();
            // Reading can only begin after Start; waiting for "listening" keeps tests from
            // connecting before the gateway is ready.
            _process.BeginOutputReadLine();
            WaitFor("listening");
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Port { get; } = FreePort();

        public string File { get; } = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid() + ".json");

        /// <summary>
        /// Waits until the gateway prints a line with this text, and takes the lines up to it.
        /// </summary>
        public void WaitFor(string text)
        {
            lock (_output)
            {
                while (!_output.Any(line => line?.Contains(text) == true))
                {
                    // Checked before each wait, so an ended process fails at once instead of
                    // timing out.
                    Assert.False(_output.Contains(null), "the gateway ended");
                    // Monitor.Wait releases the lock while waiting and returns false after 10
                    // seconds without a pulse.
                    Assert.True(Monitor.Wait(_output, 10000), $"the gateway printed no \"{text}\"");
                }
                // Drops lines up to and including the first match, so waiting twice for "POST
                // /settings" needs a second such line.
                _output.RemoveRange(0, _output.FindIndex(line => line?.Contains(text) == true) + 1);
            }
        }

        public void Dispose()
        {
            // WaitForExit before deleting, so the process is gone when its file is removed.
            _process.Kill();
            _process.WaitForExit();
            System.IO.File.Delete(File);
        }

        public static string FreePort()
        {
            // Port 0 lets the system choose a free loopback port, e.g. 50123, which is released
            // again and returned as text.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        private static string Timer(int sysId, string name, string pin)
        {
            // Doubled braces give literal braces in the interpolated string; each timer has two
            // channels, both state 0 with the relay off, and no program.
            return $"{{\"sysId\":{sysId},\"name\":\"{name}\",\"pin\":\"{pin}\",\"program\":null,"
                + "\"channels\":[{\"state\":0,\"relais\":false},{\"state\":0,\"relais\":false}]}";
        }
    }
}
