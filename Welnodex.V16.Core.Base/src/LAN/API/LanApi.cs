using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base.LAN.API
{
    /// <summary>
    /// The gateway's HTTP/JSON API: GET status, netconfig, settings, program?sys, channel?sys&amp;channel; POST settings,
    /// program?sys, channel?sys&amp;channel&amp;state, pin?sys&amp;new, and for a firmware update, without a PIN, bootloader and
    /// firmware?offset&amp;size. The gateway PIN and MAC go in the query; a wrong PIN is answered with 403. The answers are read back into the app's models here.
    /// </summary>
    public static class LanApi
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// Sends one request. Result is what read makes of the JSON answer, or the HttpStatusCode of a refusal.
        /// </summary>
        public static async Task<ConnectionResult> Request(HttpMethod method, string ipAddress, string port, string path, string query,
            JObject body, Func<JObject, object> read)
        {
            try
            {
                var url = $"http://{ipAddress}:{(string.IsNullOrEmpty(port) ? "80" : port)}/{path}?{query}";
                using (var request = new HttpRequestMessage(method, url))
                {
                    request.Content = body == null ? null : new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                    using (var response = await Client.SendAsync(request))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return new ConnectionResult(false) { Message = response.ReasonPhrase, Result = response.StatusCode };
                        }
                        return new ConnectionResult(true) { Result = read(JObject.Parse(await response.Content.ReadAsStringAsync())) };
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Write(Level.Error, $"{nameof(LanApi)}->{nameof(Request)}: {path} at {ipAddress}: {exception.Message}");
                return new ConnectionResult(false) { Message = exception.Message };
            }
        }

        /// <summary>
        /// The query of a request: MAC, PIN and the further names and values given in pairs.
        /// </summary>
        public static string Query(string macAddress, string pin, params object[] pairs)
        {
            var values = new object[] { "mac", macAddress, "pin", pin }.Concat(pairs).ToArray();
            return string.Join("&", Enumerable.Range(0, values.Length / 2)
                .Select(i => $"{values[2 * i]}={Uri.EscapeDataString(values[2 * i + 1]?.ToString() ?? "")}"));
        }

        /// <summary>
        /// The gateway of a status or settings answer, reached at ipAddress. Its timers carry name, PIN flag and channels; their
        /// programs travel apart (ReadProgram).
        /// </summary>
        public static LanGateway ReadGateway(JObject json, bool fromStatus, string ipAddress)
        {
            var gateway = new LanGateway
            {
                LanGatewayId = Guid.Parse((string)json["id"]), Name = (string)json["name"], SerialNumber = (string)json["serial"],
                IsPinProtected = (bool)json["pinProtected"], IsFromStatus = fromStatus,
                NetConfig = ReadNetConfig((JObject)json["netconfig"], ipAddress)
            };
            // The MAC is also the gateway's Bluetooth address, the one the app names it by.
            gateway.BluetoothAddress = gateway.NetConfig.MacAddress ?? "";
            gateway.LanGatewayProperties.LanModuleFirmwareVersion = (string)json["firmware"];
            ReadSettings(gateway.LanGatewaySettings, json["settings"] as JObject ?? new JObject());
            foreach (var system in json["systems"])
            {
                var timer = new Timer((string)system["name"])
                {
                    SystemCount = (int)system["sysId"], IsLanTimer = true, OnlineState = true, IsPinProtected = (bool)system["pinProtected"]
                };
                timer.TimerSettings.TimerChannels = new ObservableCollection<IChannel>(Enumerable.Range(0, (int)system["channels"]).Select(i => (IChannel)new Channel(i)));
                timer.TimerSettings.UpdateChannels();
                gateway.LanGatewaySettings.ConnectedTimers.Add(timer);
            }
            return gateway;
        }

        /// <summary>
        /// The net config as NetConfig.ToJSON writes it, of the gateway reached at ipAddress.
        /// </summary>
        public static NetConfig ReadNetConfig(JObject json, string ipAddress)
        {
            var netConfig = new NetConfig();
            netConfig.FromXml(new XElement(nameof(NetConfig), json.Properties().Where(p => p.Value.Type == JTokenType.String)
                .Select(p => new XAttribute(p.Name, (string)p.Value))));
            netConfig.Dhcp = (bool?)json["dhcp"] ?? false;
            netConfig.Address = ipAddress;
            return netConfig;
        }

        /// <summary>
        /// The settings as LanGateway.ToJSON writes them; a value that is missing stays as it is.
        /// </summary>
        private static void ReadSettings(ILanGatewaySettings settings, JObject json)
        {
            T Get<T>(string key, T fallback) => json[key] is JValue value && value.Type != JTokenType.Null ? value.ToObject<T>() : fallback;
            var dst = settings.DaylightSavingTime ?? new DaylightSavingTime();
            settings.TimeZone = Base.TimeZone.Find(null, Get("timezone", settings.TimeZone?.UTCOffsetInQuarterHours ?? 0));
            settings.DaylightSavingTime = new DaylightSavingTime
            {
                Mode = (DaylightSavingTimeMode)Get("dst", (int)dst.Mode), FixedDateSummer = Get("dstSummer", dst.FixedDateSummer),
                FixedDateWinter = Get("dstWinter", dst.FixedDateWinter)
            };
            settings.FirstDayOfWeek = Get("firstDayOfWeek", settings.FirstDayOfWeek);
            settings.Gps = json["gps"] is JArray gps && gps.Count == 2 ? GeoPoint.FromJSON(gps) : settings.Gps;
            settings.Time24hMode = Get("time24h", settings.Time24hMode);
            settings.DisplayLight = Get("displayLight", settings.DisplayLight);
            settings.Aws = Get("aws", settings.Aws);
            settings.Language = XmlHelper.Culture(Get("language", settings.Language?.TwoLetterISOLanguageName));
        }

        /// <summary>
        /// The program of an answer, travelling as the XML of the model (as in a .tsml file); none is an empty program.
        /// </summary>
        public static ITimerProgram ReadProgram(JObject json)
        {
            return ProgramFromXml((string)json["program"]);
        }

        /// <summary>
        /// The body that carries a program.
        /// </summary>
        public static JObject WriteProgram(ITimerProgram program)
        {
            return new JObject { ["program"] = ProgramToXml(program) };
        }

        /// <summary>
        /// A program from the XML text it travels as, on the LAN and through the cloud; no text is an empty program.
        /// </summary>
        public static ITimerProgram ProgramFromXml(string xml)
        {
            return string.IsNullOrEmpty(xml) ? new TimerProgram() : TimerProgram.FromXml(XElement.Parse(xml));
        }

        /// <summary>
        /// The XML text a program travels as.
        /// </summary>
        public static string ProgramToXml(ITimerProgram program)
        {
            return TimerProgram.ToXml(program)?.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The channel state of an answer: its relay and its state number (ChannelStateType).
        /// </summary>
        public static ChannelState ReadChannelState(JObject json)
        {
            return new ChannelState((bool)json["relais"], (ChannelStateType)(int)json["state"]);
        }
    }
}
