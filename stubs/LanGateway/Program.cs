// The LAN gateway stand-in: plays the gateway that the app finds and programs over the local network. It listens on
// 127.0.0.1 at the port given on its command line, for HTTP/JSON requests on TCP and for the discovery datagram on
// UDP, and keeps its net config, settings, serial, id, PIN and its timers (systems: PIN, channel states, program) in
// the JSON file given on its command line. Started with the cloud stand-in's state folder, it registers there as a thing,
// reports its state to its shadow and takes the settings and programs sent to the shadow. Put in bootloader mode, it takes a
// firmware image in packages and afterwards reports the version written in the image's first line.
// Usage: LanGateway <port> <state.json> [<cloud folder>]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace LanGateway
{
    /// <summary>
    /// The gateway: its state file, its HTTP answers and its discovery answer.
    /// </summary>
    public static class Program
    {
        private static readonly object Lock = new object();
        private static string _file;
        private static string _cloud;
        private static System.Threading.Timer _cloudPoll;
        private static int _port;
        private static JsonObject _state;
        private static MemoryStream _image;

        /// <summary>
        /// Loads or makes the state file, then answers until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            _port = int.Parse(args[0]);
            _file = args[1];
            _state = File.Exists(_file) ? JsonNode.Parse(File.ReadAllText(_file)).AsObject() : NewState();
            _cloud = args.Length > 2 ? Directory.CreateDirectory(args[2]).FullName : null;
            Save();
            if (_cloud != null)
            {
                _cloudPoll = new System.Threading.Timer(state => TakeDesired(), null, 0, 200);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
            listener.Start();
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, _port));
            Task.Run(async () =>
            {
                while (true)
                {
                    var datagram = await udp.ReceiveAsync();
                    var answer = Encoding.UTF8.GetBytes(Status().ToJsonString());
                    await udp.SendAsync(answer, answer.Length, datagram.RemoteEndPoint);
                }
            });
            Console.WriteLine($"LanGateway {_state["id"]} listening on 127.0.0.1:{_port} (HTTP and discovery), state in {_file}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Answer(context));
            }
        }

        private static JsonObject NewState()
        {
            JsonObject System(int sysId) => new JsonObject
            {
                ["sysId"] = sysId, ["name"] = $"Timer {sysId}", ["pin"] = "", ["program"] = null,
                ["channels"] = new JsonArray(Enumerable.Range(0, 2).Select(_ => (JsonNode)Channel(0, false)).ToArray())
            };
            return new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString(), ["serial"] = "LGW" + new Random().Next(100000, 999999), ["pin"] = "", ["name"] = "Talento LGW", ["firmware"] = "1.0.0",
                ["netconfig"] = new JsonObject { ["mac"] = "02:00:00:00:00:01", ["dhcp"] = true }, ["settings"] = new JsonObject(),
                ["systems"] = new JsonArray(System(1), System(2))
            };
        }

        private static JsonObject Channel(int state, bool relais) => new JsonObject { ["state"] = state, ["relais"] = relais };

        /// <summary>
        /// Writes the state file, and the state reported to the cloud when the gateway is registered there.
        /// </summary>
        private static void Save()
        {
            File.WriteAllText(_file, _state.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            if (_cloud != null)
            {
                var reported = Settings();
                reported["systems"] = Systems(true);
                var path = Path.Combine(_cloud, $"{_state["id"]}.json");
                File.WriteAllText(path + ".new", reported.ToJsonString());
                File.Move(path + ".new", path, true);
            }
        }

        /// <summary>
        /// Takes the settings and programs sent to the shadow, as the app sends them through the cloud.
        /// </summary>
        private static void TakeDesired()
        {
            var path = Path.Combine(_cloud, $"{_state["id"]}.desired.json");
            if (!File.Exists(path))
            {
                return;
            }
            File.Move(path, path + ".taken", true);
            var desired = JsonNode.Parse(File.ReadAllText(path + ".taken"));
            lock (Lock)
            {
                if (desired["settings"] != null)
                {
                    TakeSettings(desired["settings"]);
                }
                foreach (var program in desired["programs"]?.AsObject() ?? new JsonObject())
                {
                    var system = _state["systems"].AsArray().First(s => s["sysId"].ToString() == program.Key);
                    system["program"] = Encoding.UTF8.GetString(Convert.FromBase64String((string)program.Value));
                }
                Save();
            }
            Console.WriteLine($"took {string.Join(", ", desired.AsObject().Select(p => p.Key))} from the cloud");
        }

        private static void TakeSettings(JsonNode body)
        {
            _state["name"] = body["name"]?.DeepClone();
            _state["settings"] = body["settings"]?.DeepClone() ?? new JsonObject();
            _state["netconfig"] = body["netconfig"]?.DeepClone() ?? _state["netconfig"].DeepClone();
        }

        /// <summary>
        /// Name, settings, net config and timers: what the gateway answers for its settings.
        /// </summary>
        private static JsonObject Settings() => new JsonObject
        {
            ["id"] = (string)_state["id"], ["name"] = (string)_state["name"], ["serial"] = (string)_state["serial"],
            ["pinProtected"] = (string)_state["pin"] != "", ["settings"] = _state["settings"].DeepClone(),
            ["netconfig"] = NetConfig(), ["systems"] = Systems(false), ["firmware"] = (string)_state["firmware"]
        };

        /// <summary>
        /// The net config as stored, with the address and port it is served on.
        /// </summary>
        private static JsonObject NetConfig()
        {
            var netConfig = _state["netconfig"].DeepClone().AsObject();
            netConfig["ip"] = "127.0.0.1";
            netConfig["port"] = _port.ToString();
            return netConfig;
        }

        private static JsonArray Systems(bool withProgram) => new JsonArray(_state["systems"].AsArray().Select(s => (JsonNode)new JsonObject
        {
            ["sysId"] = (int)s["sysId"], ["name"] = (string)s["name"], ["pinProtected"] = (string)s["pin"] != "", ["channels"] = s["channels"].AsArray().Count,
            ["program"] = withProgram ? s["program"]?.DeepClone() : null
        }).ToArray());

        /// <summary>
        /// What anyone may read: who the gateway is, where it is, whether it has a PIN, and its timers.
        /// </summary>
        private static JsonObject Status()
        {
            lock (Lock)
            {
                return new JsonObject
                {
                    ["id"] = (string)_state["id"], ["name"] = (string)_state["name"], ["serial"] = (string)_state["serial"],
                    ["pinProtected"] = (string)_state["pin"] != "", ["netconfig"] = NetConfig(), ["systems"] = Systems(false),
                    ["firmware"] = (string)_state["firmware"]
                };
            }
        }

        /// <summary>
        /// Appends a package of the image: only in bootloader mode, at the end of what came so far, within the size told.
        /// </summary>
        private static HttpStatusCode TakeFirmware(long offset, long size, byte[] package)
        {
            if (_image == null)
            {
                return HttpStatusCode.Conflict;
            }
            if (offset != _image.Length || offset + package.Length > size)
            {
                _image = null;
                return HttpStatusCode.BadRequest;
            }
            _image.Write(package, 0, package.Length);
            return HttpStatusCode.OK;
        }

        private static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var query = request.QueryString;
            var body = request.HasEntityBody ? JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd()) : null;
            var path = request.Url.AbsolutePath.Trim('/');
            HttpStatusCode code;
            JsonNode answer = null;
            lock (Lock)
            {
                var system = _state["systems"].AsArray().FirstOrDefault(s => s["sysId"].ToString() == query["sys"]);
                var channel = int.TryParse(query["channel"], out var index) && system != null && index >= 0 && index < system["channels"].AsArray().Count
                    ? system["channels"][index] : null;
                var post = request.HttpMethod == "POST";
                code = HttpStatusCode.OK;
                if (path == "pin")
                {
                    // The PIN of the gateway (sys 0) or of one of its timers: the current one must match, then the new one is kept.
                    var owner = query["sys"] == "0" ? _state : system;
                    code = owner == null ? HttpStatusCode.NotFound : (string)owner["pin"] != (query["pin"] ?? "") ? HttpStatusCode.Forbidden : HttpStatusCode.OK;
                    if (code == HttpStatusCode.OK)
                    {
                        owner["pin"] = query["new"] ?? "";
                    }
                }
                else if (path == "bootloader" && post)
                {
                    // The bootloader asks for no PIN; it answers with the address the image goes to.
                    _image = new MemoryStream();
                    answer = new JsonObject { ["address"] = $"127.0.0.1:{_port}" };
                }
                else if (path == "firmware" && post)
                {
                    code = TakeFirmware(long.Parse(query["offset"]), long.Parse(query["size"]), Convert.FromBase64String((string)body["data"]));
                    answer = new JsonObject { ["received"] = _image?.Length ?? 0 };
                    if (code == HttpStatusCode.OK && _image.Length == long.Parse(query["size"]))
                    {
                        _state["firmware"] = new StreamReader(new MemoryStream(_image.ToArray())).ReadLine();
                        _image = null;
                        Console.WriteLine($"firmware {_state["firmware"]} taken");
                    }
                }
                else if (path != "status" && (string)_state["pin"] != "" && (string)_state["pin"] != query["pin"])
                {
                    code = HttpStatusCode.Forbidden;
                }
                else if (path == "status")
                {
                    answer = Status();
                }
                else if (path == "netconfig")
                {
                    answer = NetConfig();
                }
                else if (path == "settings" && post)
                {
                    TakeSettings(body);
                }
                else if (path == "settings")
                {
                    answer = Settings();
                }
                else if (path == "program" && system != null)
                {
                    if (post)
                    {
                        system["program"] = body["program"]?.DeepClone();
                    }
                    answer = new JsonObject { ["program"] = system["program"]?.DeepClone() };
                }
                else if (path == "channel" && channel != null)
                {
                    if (post)
                    {
                        // The states are 0 automatic, 1 override, 2 fixed on, 3 fixed off: fixed states set the relay, an
                        // override flips it, automatic leaves it as it was.
                        var state = int.Parse(query["state"]);
                        var relais = state == 2 || (state != 3 && ((bool)channel["relais"] ^ state == 1));
                        system["channels"][index] = channel = Channel(state, relais);
                    }
                    answer = channel.DeepClone();
                }
                else
                {
                    code = HttpStatusCode.NotFound;
                }
                if (code == HttpStatusCode.OK && post)
                {
                    Save();
                }
            }
            Console.WriteLine($"{request.HttpMethod} /{path}?sys={query["sys"]}&channel={query["channel"]} -> {(int)code}");
            context.Response.StatusCode = (int)code;
            var bytes = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "{}");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
