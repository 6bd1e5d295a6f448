using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Base.Connection.Timer.AWSIoT
{
    /// <summary>
    /// Talks to LAN gateways through the cloud service. Only its settings are read yet; the account
    /// and gateway requests are not written.
    /// </summary>
    public class AwsConnection : IAwsConnection
    {
        public event EventHandler<AddSuccessfulEventArgs> AddSuccessful;
        public event EventHandler<DeviceOfflineEventArgs> DeviceOffline;
        public event EventHandler<TimerProgramReceivedEventArgs> ProgramReceived;

        private AwsSettings _settings;

        /// <summary>
        /// Reads the cloud settings from AwsSettings.json.
        /// </summary>
        public void Initialize()
        {
            var fileSystem = ApplicationContext.Instance.FileSystem;
            _settings = JsonConvert.DeserializeObject<AwsSettings>(fileSystem.LoadFile(fileSystem.AwsSettingsPath) ?? "{}");
        }

        public bool CheckInternetConnection() => throw new NotImplementedException();
        public Task<ConnectionResult> TryAddThingByGuid(Guid guid) => throw new NotImplementedException();
        public Task<ConnectionResult> AddThingAsLanGateway(Guid thingId) => throw new NotImplementedException();
        public Task<ConnectionResult> TryRemoveThingByGuid(Guid guid) => throw new NotImplementedException();
        public Task<ConnectionResult> AuthenticateLogin(string username, string password) => throw new NotImplementedException();
        public Task<ConnectionResult> SignUp(string username, string password, string email) => throw new NotImplementedException();
        public Task<ConnectionResult> ConfirmSignUp(string username, string code) => throw new NotImplementedException();
        public Task<ConnectionResult> ResendConfirmationCode(string username) => throw new NotImplementedException();
        public Task<ConnectionResult> ForgotPassword(string username) => throw new NotImplementedException();
        public Task<ConnectionResult> ConfirmForgotPassword(string username, string password, string code) => throw new NotImplementedException();
        public Task<ConnectionResult> ScanAwsForThings() => throw new NotImplementedException();
        public Task<ConnectionResult> ReceiveSettings(Guid guid) => throw new NotImplementedException();
        public Task<ConnectionResult> ReceiveProgram(string thingName, int sysId) => throw new NotImplementedException();
        public Task<ConnectionResult> SendSettings(ILanGateway lanGateway) => throw new NotImplementedException();
        public Task<ConnectionResult> SendProgram(string thingName, int sysId, ITimerProgram program) => throw new NotImplementedException();
        public Task<ConnectionResult> DeleteUser(string userName, string password) => throw new NotImplementedException();
    }
}
