using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using AwsCloud;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Welnodex.V16.Core.Base.LAN.API;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Base.Connection.Timer.AWSIoT
{
    /// <summary>
    /// Talks to LAN gateways through the cloud service (IAwsService): the account, the user's things and their shadows.
    /// The thing calls sign in with the user name and password of the settings. A program travels as the bytes of the
    /// model's XML (as in a .tsml file), the encoding the LAN gateway API uses too.
    /// </summary>
    public class AwsConnection : IAwsConnection
    {
        public event EventHandler<AddSuccessfulEventArgs> AddSuccessful;
        public event EventHandler<DeviceOfflineEventArgs> DeviceOffline;
        public event EventHandler<TimerProgramReceivedEventArgs> ProgramReceived;

        private AwsSettings _settings;
        private AwsService _service;

        /// <summary>
        /// Reads the cloud settings from AwsSettings.json and starts the cloud service with them.
        /// </summary>
        public void Initialize()
        {
            var fileSystem = ApplicationContext.Instance.FileSystem;
            _settings = JsonConvert.DeserializeObject<AwsSettings>(fileSystem.LoadFile(fileSystem.AwsSettingsPath) ?? "{}");
            _service = new AwsService();
            _service.Initialize(_settings);
        }

        /// <summary>
        /// True while a network other than loopback is up.
        /// </summary>
        public bool CheckInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public Task<ConnectionResult> AuthenticateLogin(string username, string password) => _service.AuthenticateLogin(username, password);
        public Task<ConnectionResult> SignUp(string username, string password, string email) => _service.SignUp(username, password, email);
        public Task<ConnectionResult> ConfirmSignUp(string username, string code) => _service.ConfirmSignUp(username, code);
        public Task<ConnectionResult> ResendConfirmationCode(string username) => _service.ResendConfirmationCode(username);
        public Task<ConnectionResult> ForgotPassword(string username) => _service.ForgotPassword(username);
        public Task<ConnectionResult> ConfirmForgotPassword(string username, string password, string code) => _service.ConfirmForgotPassword(username, password, code);
        public Task<ConnectionResult> DeleteUser(string userName, string password) => _service.DeleteUser(userName, password);

        /// <summary>
        /// Gives the user the registered gateway with this id; AddSuccessful brings it, Result is the gateway.
        /// </summary>
        public async Task<ConnectionResult> TryAddThingByGuid(Guid guid)
        {
            return Added(await SignedIn(() => _service.TryAddThingByGuid(guid)));
        }

        /// <summary>
        /// Registers the id as a LAN gateway and gives it to the user; AddSuccessful brings it.
        /// </summary>
        public async Task<ConnectionResult> AddThingAsLanGateway(Guid thingId)
        {
            return Added(await SignedIn(() => _service.AddThingAsLanGateway(thingId)));
        }

        public Task<ConnectionResult> TryRemoveThingByGuid(Guid guid) => SignedIn(() => _service.TryRemoveThingByGuid(guid));

        /// <summary>
        /// The user's things: AddSuccessful for each registered one, DeviceOffline for the others; Result is the gateways.
        /// </summary>
        public async Task<ConnectionResult> ScanAwsForThings()
        {
            var result = await SignedIn(() => _service.ScanAwsForThings());
            if (result.Successful)
            {
                var gateways = new List<ILanGateway>();
                foreach (var thing in (Dictionary<Guid, JObject>)result.Result)
                {
                    if (thing.Value == null)
                    {
                        DeviceOffline?.Invoke(this, new DeviceOfflineEventArgs(thing.Key));
                        continue;
                    }
                    gateways.Add(Gateway(thing.Value));
                    AddSuccessful?.Invoke(this, new AddSuccessfulEventArgs(gateways.Last()));
                }
                result.Result = gateways;
            }
            return result;
        }

        /// <summary>
        /// The gateway's settings and timers as its shadow reports them; Result is the gateway.
        /// </summary>
        public async Task<ConnectionResult> ReceiveSettings(Guid guid)
        {
            var result = await SignedIn(() => _service.ReceiveSettings(guid));
            result.Result = result.Successful ? Gateway((JObject)result.Result) : result.Result;
            return result;
        }

        /// <summary>
        /// The program of the timer sysId as the shadow reports it; ProgramReceived brings it, Result is the program.
        /// </summary>
        public async Task<ConnectionResult> ReceiveProgram(string thingName, int sysId)
        {
            var result = await SignedIn(() => _service.ReceiveProgram(thingName, sysId));
            if (result.Successful)
            {
                var program = LanApi.ProgramFromXml(Encoding.UTF8.GetString((byte[])result.Result));
                result.Result = program;
                ProgramReceived?.Invoke(this, new TimerProgramReceivedEventArgs(program));
            }
            return result;
        }

        public Task<ConnectionResult> SendSettings(ILanGateway lanGateway) => SignedIn(() => _service.SendSettings(lanGateway));

        /// <summary>
        /// Sends the program of the timer sysId to the gateway's shadow.
        /// </summary>
        public Task<ConnectionResult> SendProgram(string thingName, int sysId, ITimerProgram program)
        {
            var bytes = Encoding.UTF8.GetBytes(LanApi.ProgramToXml(program));
            return SignedIn(() => _service.SendProgram(thingName, sysId, bytes));
        }

        private async Task<ConnectionResult> SignedIn(Func<Task<ConnectionResult>> call)
        {
            var settings = ApplicationSettings.Instance;
            var login = await _service.AuthenticateLogin(settings.Username, settings.Password);
            return login.Successful ? await call() : login;
        }

        private ConnectionResult Added(ConnectionResult result)
        {
            if (result.Successful)
            {
                result.Result = Gateway((JObject)result.Result);
                AddSuccessful?.Invoke(this, new AddSuccessfulEventArgs((ILanGateway)result.Result));
            }
            return result;
        }

        private static ILanGateway Gateway(JObject reported)
        {
            return LanApi.ReadGateway(reported, false, (string)reported["netconfig"]?["ip"]);
        }
    }
}
