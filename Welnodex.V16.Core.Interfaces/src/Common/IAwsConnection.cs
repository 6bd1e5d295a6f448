/*
 * Declares the cloud operations: sign-up, confirmation, login, password reset and user deletion.
 * It also covers adding and removing things by Guid, scanning for things, and sending or receiving
 * settings and timer programs. Each of these returns a Task<ConnectionResult>, and additions,
 * received programs and offline devices also have events.
 */
using System;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface IAwsConnection
  {
    event EventHandler<AddSuccessfulEventArgs> AddSuccessful;

    event EventHandler<DeviceOfflineEventArgs> DeviceOffline;

    event EventHandler<TimerProgramReceivedEventArgs> ProgramReceived;

    void Initialize();

    /// <summary>
    /// Unlike the account and thing operations, this returns a plain bool rather than a Task.
    /// </summary>
    bool CheckInternetConnection();

    Task<ConnectionResult> TryAddThingByGuid(Guid guid);

    Task<ConnectionResult> AddThingAsLanGateway(Guid thingId);

    Task<ConnectionResult> TryRemoveThingByGuid(Guid guid);

    Task<ConnectionResult> AuthenticateLogin(string username, string password);

    Task<ConnectionResult> SignUp(string username, string password, string email);

    Task<ConnectionResult> ConfirmSignUp(string username, string code);

    Task<ConnectionResult> ResendConfirmationCode(string username);

    Task<ConnectionResult> ForgotPassword(string username);

    Task<ConnectionResult> ConfirmForgotPassword(string username, string password, string code);

    Task<ConnectionResult> ScanAwsForThings();

    Task<ConnectionResult> ReceiveSettings(Guid guid);

    Task<ConnectionResult> ReceiveProgram(string thingName, int sysId);

    Task<ConnectionResult> SendSettings(ILanGateway lanGateway);

    /// <summary>
    /// Takes an ITimerProgram, whereas IAwsService.SendProgram takes the program as a byte array.
    /// </summary>
    Task<ConnectionResult> SendProgram(string thingName, int sysId, ITimerProgram program);
    
    Task<ConnectionResult> DeleteUser(string userName, string password);
  }
}
