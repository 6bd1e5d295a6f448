/*
 * Runs the cloud account and gateway jobs through an AwsConnection whose state is kept in a fresh
 * temporary folder, with the DataService subscribed to it so a gateway added through it shows up
 * in DataService.LanGateways. Console output is captured for the life of each test because
 * confirmation and reset codes are read back from it by PrintedCode, which takes the last printed
 * code. SignIn creates and confirms an account and puts its credentials into the application
 * settings, which the gateway calls need. Dispose puts the console back, deletes the state folder
 * and disposes the TestApp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Connection.Timer.AWSIoT;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Xunit;

namespace Welnodex.V16.Tests
{
    /// <summary>
    /// The cloud jobs through AwsConnection joined to the DataService as App joins them, over the cloud stand-in in a
    /// folder of its own, with the gateway stand-in registered there.
    /// </summary>
    public sealed class CloudTests : IDisposable
    {
        private readonly TestApp _app = new TestApp();
        private readonly string _cloud = Path.Combine(Path.GetTempPath(), "welnodex-cloud-" + Guid.NewGuid());
        private readonly StringWriter _console = new StringWriter();
        /// <summary>
        /// The original console writer is kept so Dispose can put it back after SetOut below.
        /// </summary>
        private readonly TextWriter _stdout = Console.Out;
        private readonly AwsConnection _aws = new AwsConnection();

        public CloudTests()
        {
            // The state folder goes into the settings JSON with its backslashes doubled so a
            // Windows path stays valid JSON; it must be saved before Initialize.
            _app.FileSystem.SaveFile(_app.FileSystem.AwsSettingsPath, "{\"StateFolder\":\"" + _cloud.Replace("\\", "\\\\") + "\"}");
            // Console.SetOut comes before Initialize and every cloud call so any codes printed go
            // into the captured text.
            Console.SetOut(_console);
            _aws.Initialize();
            // After this, gateways added through the connection are seen by the DataService.
            _app.DataService.SubscribeToAwsConnection(_aws);
        }

        public void Dispose()
        {
            Console.SetOut(_stdout);
            Directory.Delete(_cloud, true);
            _app.Dispose();
        }

        [Fact]
        public async Task AccountIsSignedUpConfirmedLoggedInResetAndDeleted()
        {
            Assert.True((await _aws.SignUp("ann@example.org", "Secret123", "ann@example.org")).Successful);
            // Signing up the same name again fails.
            Assert.False((await _aws.SignUp("ann@example.org", "Other123", "ann@example.org")).Successful);
            Assert.Contains("Invalid", (await _aws.ConfirmSignUp("ann@example.org", "000000")).Message);
            // Login fails until the account is confirmed.
            Assert.False((await _aws.AuthenticateLogin("ann@example.org", "Secret123")).Successful);
            Assert.True((await _aws.ResendConfirmationCode("ann@example.org")).Successful);
            // ResendConfirmationCode prints a fresh code, and PrintedCode takes the last match, so
            // this is the newest one.
            Assert.True((await _aws.ConfirmSignUp("ann@example.org", PrintedCode())).Successful);
            Assert.False((await _aws.AuthenticateLogin("ann@example.org", "Wrong123")).Successful);
            Assert.True((await _aws.AuthenticateLogin("ann@example.org", "Secret123")).Successful);

            // Confirming a new password before ForgotPassword has sent a code fails.
            Assert.False((await _aws.ConfirmForgotPassword("ann@example.org", "Newpass456", null)).Successful);
            Assert.True((await _aws.ForgotPassword("ann@example.org")).Successful);
            Assert.False((await _aws.ConfirmForgotPassword("ann@example.org", "Newpass456", "000000")).Successful);
            Assert.True((await _aws.ConfirmForgotPassword("ann@example.org", "Newpass456", PrintedCode())).Successful);
            // After the reset only the new password works.
            Assert.False((await _aws.AuthenticateLogin("ann@example.org", "Secret123")).Successful);
            // Deleting needs the current password; once deleted, login fails.
            Assert.False((await _aws.DeleteUser("ann@example.org", "Secret123")).Successful);
            Assert.True((await _aws.DeleteUser("ann@example.org", "Newpass456")).Successful);
            Assert.False((await _aws.AuthenticateLogin("ann@example.org", "Newpass456")).Successful);
        }

        [Fact]
        public async Task AGatewayIsAddedByItsIdAndRemovedAndAddedAgain()
        {
            using (var gateway = new GatewayStandIn(_cloud))
            {
                // Adding fails while not signed in, and an unknown Id fails even when signed in.
                Assert.False((await _aws.TryAddThingByGuid(gateway.Id)).Successful);
                await SignIn();
                Assert.False((await _aws.TryAddThingByGuid(Guid.NewGuid())).Successful);
                Assert.True((await _aws.TryAddThingByGuid(gateway.Id)).Successful);

                var added = Assert.Single(_app.DataService.LanGateways);
                Assert.Equal(gateway.Id, added.LanGatewayId);
                // The gateway is online through the cloud but not on the LAN.
                Assert.True(added.AwsOnlineState && added.ConnectedToAws && !added.LanOnlineState);
                Assert.Equal(new[] { "Pump", "Lights" }, added.LanGatewaySettings.ConnectedTimers.Select(t => t.Name));

                Assert.True((await _aws.TryRemoveThingByGuid(gateway.Id)).Successful);
                // Once removed, its settings can no longer be received until it is added again.
                Assert.False((await _aws.ReceiveSettings(gateway.Id)).Successful);
                Assert.True((await _aws.TryAddThingByGuid(gateway.Id)).Successful);
                Assert.Equal("Talento LGW", ((ILanGateway)(await _aws.ReceiveSettings(gateway.Id)).Result).Name);
            }
        }

        [Fact]
        public async Task ProgramAndSettingsSentThroughTheCloudReachTheGatewayAndComeBack()
        {
            using (var gateway = new GatewayStandIn(_cloud))
            {
                await SignIn();
                var lanGateway = (ILanGateway)(await _aws.TryAddThingByGuid(gateway.Id)).Result;
                lanGateway.Name = "Garage";
                // The program goes to channel 2; channel 1 stays empty, as checked at the end.
                Assert.True((await _aws.SendProgram(gateway.Id.ToString(), 2, LanTests.Program())).Successful);
                Assert.True((await _aws.SendSettings(lanGateway)).Successful);
                // The file is read only after the gateway reports having received the settings.
                gateway.WaitFor("settings from the cloud");
                var file = File.ReadAllText(gateway.File);
                Assert.Contains("Evening", file);
                Assert.Contains("Garage", file);

                ITimerProgram received = null;
                // The handler must be attached before ReceiveProgram for the received program to
                // be caught.
                _aws.ProgramReceived += (sender, e) => received = e.TimerProgram;
                Assert.True((await _aws.ReceiveProgram(gateway.Id.ToString(), 2)).Successful);
                Assert.Equal("Evening", received.SwitchingPrograms.Single().Name);
                Assert.Empty(((ITimerProgram)(await _aws.ReceiveProgram(gateway.Id.ToString(), 1)).Result).SwitchingPrograms);
            }
        }

        [Fact]
        public async Task AGatewayAddedToTheCloudIsOnlineThroughItAfterARestartAndAWrongDeletePasswordIsShown()
        {
            using (var gateway = new GatewayStandIn(_cloud, ""))
            {
                await SignIn();
                var home = Path.Combine(_app.FileSystem.Root, "phone");
                // Start writes the phone's settings and returns their path; AwsSettings.json
                // placed in the same folder makes the phone use the same cloud state folder.
                var settings = PhoneTests.Start(home, new Dictionary<string, string> { ["IsAwsAllowed"] = "True", ["Username"] = "bob@example.org",
                    ["Password"] = "Secret123", ["LanScanAddress"] = "127.0.0.1:" + GatewayStandIn.FreePort() });
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(settings), "AwsSettings.json"), "{\"StateFolder\":\"" + _cloud.Replace("\\", "\\\\") + "\"}");
                // First run adds the gateway to the cloud by its Id; the second run over the same
                // home starts with it already added.
                PhoneTests.Run(home, $"tab LAN gateways\ntap No LAN gateways. Tap to add one.\ntap Add to cloud\nenter 2 {gateway.Id}\ntap Add\nquit\n");

                // Waits up to 30 for the gateway to show Online, reads from it, then tries to
                // delete the user with a wrong password.
                var output = PhoneTests.Run(home, "tab LAN gateways\nwait 30 Online\ntap Talento LGW\ntap Read from LAN gateway\nback\n"
                    + "tab Settings\ntap Delete user\nanswer Wrong999\nquit\n");
                Assert.Contains("[Toast] Read successfully", output);
                Assert.Contains("label \"NotAuthorizedException: Incorrect username or password.\"", output);
                // The wrong password left the account in place, so logging in still works.
                Assert.True((await _aws.AuthenticateLogin("bob@example.org", "Secret123")).Successful);
            }
        }

        private async Task SignIn()
        {
            await _aws.SignUp("bob@example.org", "Secret123", "bob@example.org");
            await _aws.ConfirmSignUp("bob@example.org", PrintedCode());
            // The gateway calls fail before SignIn and succeed after it, which depends on these
            // settings being filled in.
            ApplicationContext.Instance.Settings.Username = "bob@example.org";
            ApplicationContext.Instance.Settings.Password = "Secret123";
        }

        private string PrintedCode()
        {
            // Last() throws when no code has been printed yet, failing the test.
            return Regex.Matches(_console.ToString(), @"code for \S+: (\d+)").Last().Groups[1].Value;
        }
    }
}
