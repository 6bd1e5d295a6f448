// The cloud stand-in: plays the cloud service (its sign-in user pool, thing registry and device shadows) that the app
// reaches through AwsConnection. Its state lies in the folder AwsSettings.StateFolder names: users.json (users, their
// codes and things) and, per thing, <id>.json (the state the gateway reports, written by the gateway stand-in when it
// registers) and <id>.desired.json (the settings and programs sent to the thing, taken by the gateway stand-in).
// Confirmation and reset codes are printed, as an e-mail would bring them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace AwsCloud
{
    /// <summary>
    /// The cloud service over its state folder.
    /// </summary>
    public class AwsService : IAwsService
    {
        private readonly Random _random = new Random();
        private string _folder;
        private string _user;

        public event EventHandler<AddSuccessfulEventArgs> AddSuccessful;
        public event EventHandler<TimerProgramReceivedEventArgs> ProgramReceived;

        /// <summary>
        /// Takes the state folder of the settings.
        /// </summary>
        public void Initialize(AwsSettings awsSettings)
        {
            _folder = Path.Combine(Path.GetTempPath(), awsSettings?.StateFolder ?? "welnodex-cloud");
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// A new unconfirmed user; the confirmation code is printed.
        /// </summary>
        public Task<ConnectionResult> SignUp(string username, string password, string email)
        {
            return Users(users =>
            {
                if (users[username] != null)
                {
                    return Fail("UsernameExistsException: User already exists");
                }
                users[username] = new JObject { ["password"] = password, ["email"] = email, ["confirmed"] = false, ["things"] = new JArray() };
                return SendCode(users, username, "code");
            });
        }

        /// <summary>
        /// Confirms the user with the code that was printed.
        /// </summary>
        public Task<ConnectionResult> ConfirmSignUp(string username, string code)
        {
            return Users(users => WithCode(users, username, "code", code, user => user["confirmed"] = true));
        }

        /// <summary>
        /// Prints a new confirmation code for an unconfirmed user.
        /// </summary>
        public Task<ConnectionResult> ResendConfirmationCode(string username)
        {
            return Users(users => users[username] == null || (bool)users[username]["confirmed"] ? Fail("InvalidParameterException: User cannot be confirmed")
                : SendCode(users, username, "code"));
        }

        /// <summary>
        /// Signs the user in; the thing calls that follow are that user's.
        /// </summary>
        public Task<ConnectionResult> AuthenticateLogin(string username, string password)
        {
            return Users(users =>
            {
                var user = users[username ?? ""];
                if (user == null || (string)user["password"] != password)
                {
                    return Fail("NotAuthorizedException: Incorrect username or password.");
                }
                if (!(bool)user["confirmed"])
                {
                    return Fail("UserNotConfirmedException: User is not confirmed.");
                }
                _user = username;
                return new ConnectionResult(true) { Result = username };
            });
        }

        /// <summary>
        /// Prints a code to reset the user's password with.
        /// </summary>
        public Task<ConnectionResult> ForgotPassword(string username)
        {
            return Users(users => users[username] == null ? Fail("UserNotFoundException: Username/client id combination not found.")
                : SendCode(users, username, "resetCode"));
        }

        /// <summary>
        /// Sets the new password when the printed reset code is given.
        /// </summary>
        public Task<ConnectionResult> ConfirmForgotPassword(string username, string password, string code)
        {
            return Users(users => WithCode(users, username, "resetCode", code, user => user["password"] = password));
        }

        /// <summary>
        /// Deletes the user after checking the password.
        /// </summary>
        public Task<ConnectionResult> DeleteUser(string username, string password)
        {
            return Users(users =>
            {
                if ((string)users[username ?? ""]?["password"] != password)
                {
                    return Fail("NotAuthorizedException: Incorrect username or password.");
                }
                users.Remove(username);
                _user = _user == username ? null : _user;
                return new ConnectionResult(true);
            });
        }

        /// <summary>
        /// Gives the signed-in user a registered thing; Result is the state it reports.
        /// </summary>
        public Task<ConnectionResult> TryAddThingByGuid(Guid guid)
        {
            return Things(things => Reported(guid) == null ? Fail("ResourceNotFoundException: Thing not found") : Add(things, guid));
        }

        /// <summary>
        /// Registers a thing as a LAN gateway, if it is not registered yet, and gives it to the signed-in user.
        /// </summary>
        public Task<ConnectionResult> AddThingAsLanGateway(Guid thingId)
        {
            return Things(things =>
            {
                if (Reported(thingId) == null)
                {
                    Write(ThingPath(thingId, ""), new JObject { ["id"] = thingId.ToString(), ["pinProtected"] = false, ["netconfig"] = new JObject(), ["systems"] = new JArray() });
                }
                return Add(things, thingId);
            });
        }

        /// <summary>
        /// Takes a thing from the signed-in user.
        /// </summary>
        public Task<ConnectionResult> TryRemoveThingByGuid(Guid guid)
        {
            return Things(things =>
            {
                var thing = things.FirstOrDefault(t => (string)t == guid.ToString());
                thing?.Remove();
                return thing == null ? Fail("ResourceNotFoundException: Thing not found") : new ConnectionResult(true);
            });
        }

        /// <summary>
        /// The signed-in user's things; Result maps each id to the state it reports, or null when it is not registered.
        /// </summary>
        public Task<ConnectionResult> ScanAwsForThings()
        {
            return Things(things => new ConnectionResult(true)
            {
                Result = things.Select(t => Guid.Parse((string)t)).ToDictionary(id => id, id => Reported(id))
            });
        }

        /// <summary>
        /// The reported state of one of the user's things: name, settings, net config and timers.
        /// </summary>
        public Task<ConnectionResult> ReceiveSettings(Guid guid)
        {
            return Thing(guid.ToString(), reported => new ConnectionResult(true) { Result = reported });
        }

        /// <summary>
        /// The program the thing reports for its timer sysId, as bytes.
        /// </summary>
        public Task<ConnectionResult> ReceiveProgram(string thingName, int sysId)
        {
            return Thing(thingName, reported =>
            {
                var system = reported["systems"].FirstOrDefault(s => (int)s["sysId"] == sysId);
                return system == null ? Fail("ResourceNotFoundException: System not found")
                    : new ConnectionResult(true) { Result = Encoding.UTF8.GetBytes((string)system["program"] ?? "") };
            });
        }

        /// <summary>
        /// Puts the gateway's settings into its shadow's desired state.
        /// </summary>
        public Task<ConnectionResult> SendSettings(ILanGateway lanGateway)
        {
            return Thing(lanGateway.LanGatewayId.ToString(), reported => Desire(lanGateway.LanGatewayId.ToString(),
                desired => desired["settings"] = lanGateway.ToJSON(true)["state"]["desired"]));
        }

        /// <summary>
        /// Puts a program for the timer sysId into the shadow's desired state.
        /// </summary>
        public Task<ConnectionResult> SendProgram(string thingName, int sysId, byte[] program)
        {
            return Thing(thingName, reported => Desire(thingName, desired =>
            {
                desired["programs"] = desired["programs"] ?? new JObject();
                desired["programs"][sysId.ToString()] = Convert.ToBase64String(program);
            }));
        }

        private Task<ConnectionResult> Users(Func<JObject, ConnectionResult> action)
        {
            lock (this)
            {
                var path = Path.Combine(_folder, "users.json");
                var users = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                var result = action(users);
                Write(path, users);
                return Task.FromResult(result);
            }
        }

        private Task<ConnectionResult> Things(Func<JArray, ConnectionResult> action)
        {
            return Users(users => users[_user ?? ""] == null ? Fail("NotAuthorizedException: Not signed in.") : action((JArray)users[_user]["things"]));
        }

        private Task<ConnectionResult> Thing(string thingName, Func<JObject, ConnectionResult> action)
        {
            return Things(things =>
            {
                var reported = things.Any(t => (string)t == thingName) && Guid.TryParse(thingName, out var id) ? Reported(id) : null;
                return reported == null ? Fail("ResourceNotFoundException: Thing not found") : action(reported);
            });
        }

        private ConnectionResult Add(JArray things, Guid guid)
        {
            if (!things.Any(t => (string)t == guid.ToString()))
            {
                things.Add(guid.ToString());
            }
            return new ConnectionResult(true) { Result = Reported(guid) };
        }

        private ConnectionResult Desire(string thingName, Action<JObject> change)
        {
            var path = Path.Combine(_folder, thingName + ".desired.json");
            var desired = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            change(desired);
            Write(path, desired);
            return new ConnectionResult(true);
        }

        private ConnectionResult SendCode(JObject users, string username, string kind)
        {
            var code = _random.Next(100000, 1000000).ToString();
            users[username][kind] = code;
            Console.WriteLine($"[cloud] {(kind == "code" ? "Confirmation" : "Password reset")} code for {username}: {code}");
            return new ConnectionResult(true);
        }

        private static ConnectionResult WithCode(JObject users, string username, string kind, string code, Action<JToken> change)
        {
            var user = users[username ?? ""];
            if (user?[kind] == null || (string)user[kind] != code)
            {
                return Fail("CodeMismatchException: Invalid verification code provided, please try again.");
            }
            change(user);
            ((JObject)user).Remove(kind);
            return new ConnectionResult(true);
        }

        private JObject Reported(Guid id)
        {
            var path = ThingPath(id, "");
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
        }

        private string ThingPath(Guid id, string kind) => Path.Combine(_folder, id + kind + ".json");

        private static void Write(string path, JObject content)
        {
            File.WriteAllText(path + ".new", content.ToString(Formatting.Indented));
            File.Move(path + ".new", path, true);
        }

        private static ConnectionResult Fail(string message) => new ConnectionResult(false) { Message = message };
    }
}
