/*
 * Declares AWS account and thing operations much like IAwsConnection, but configured by the
 * AwsSettings passed to Initialize. It has no internet check, confirmation-code resend, user
 * deletion or DeviceOffline event. Results come back as Task<ConnectionResult>, and AddSuccessful
 * and ProgramReceived are events.
 */
using System;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface IAwsService
  {
    event EventHandler<AddSuccessfulEventArgs> AddSuccessful;

    event EventHandler<TimerProgramReceivedEventArgs> ProgramReceived;

    void Initialize(AwsSettings awsSettings);

    Task<ConnectionResult> TryAddThingByGuid(Guid guid);

    Task<ConnectionResult> AddThingAsLanGateway(Guid thingId);

    Task<ConnectionResult> TryRemoveThingByGuid(Guid guid);

    Task<ConnectionResult> AuthenticateLogin(string username, string password);

    Task<ConnectionResult> SignUp(string username, string password, string email);

    Task<ConnectionResult> ConfirmSignUp(string username, string code);

    Task<ConnectionResult> ForgotPassword(string username);

    Task<ConnectionResult> ConfirmForgotPassword(string username, string password, string code);

    Task<ConnectionResult> ScanAwsForThings();

    Task<ConnectionResult> ReceiveSettings(Guid guid);

    Task<ConnectionResult> ReceiveProgram(string thingName, int sysId);

    Task<ConnectionResult> SendSettings(ILanGateway lanGateway);
    
    /// <summary>
    /// The program travels as raw bytes here rather than as an ITimerProgram.
    /// </summary>
    Task<ConnectionResult> SendProgram(string thingName, int sysId, byte[] program);
  }
}
