// The timer device stand-in: simulated Bluetooth LE timers behind the Plugin.BLE stand-in. They are read
// from the JSON file that the environment variable WELNODEX_SIMULATED_TIMERS names (none named: no device
// in range). Each device advertises its name and manufacturer data (company 0xFFFF, its 6-byte address,
// its type byte, its serial) and keeps a GATT table of bytes per characteristic, keyed by the
// characteristic's four hex digits in its "Uuid" pattern (every characteristic of that pattern exists): what the app writes it stores, what the app
// reads it returns. Beyond that it does only what a timer does for the app's calls: ChannelName,
// ChannelState and the hour counters are kept per channel as ChannelId selects; program memory is moved in
// ContentBuffer packages by Direction, PackageCount and PackageCounter (the count of stored packages is
// notified). A PIN ("Pin", 4 digits; none when empty) locks it at each connect: the Pin characteristic
// reads [state, 1 when "NewPinHandling"] with state 0x55 PIN required, 1 successful, 0 failed, and takes
// [command, PIN as a 2-byte number, 0] with the command 1 confirm, 2 set (when unlocked), 3 remove (when
// unlocked); with NewPinHandling the two PIN bytes come XORed with the first two address bytes.
// Its state is written back to the file after each write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// A simulated timer or channel extension in radio range.
    /// </summary>
    public partial class SimulatedTimer : IDevice
    {
        private const string CHANNEL_ID = "0004";
        private const string DIRECTION = "000b";
        private const string PACKAGE_COUNT = "000c";
        private const string PACKAGE_COUNTER = "000d";
        private const string CONTENT_BUFFER = "000e";
        private const string PIN = "0017";
        private static readonly string[] PerChannel = { "0005", "0006", "0007", "0008", "0012" };

        private static string _file;
        private static JsonObject _root;

        private readonly JsonObject _node;
        private readonly Adapter _adapter;
        private readonly Dictionary<string, SimulatedCharacteristic> _characteristics = new Dictionary<string, SimulatedCharacteristic>();
        private readonly List<string> _incoming = new List<string>();
        private byte _pinState;

        private SimulatedTimer(JsonObject node, Adapter adapter)
        {
            _node = node;
            _adapter = adapter;
            _id = Guid.Parse((string)node["Id"]);
            var data = new byte[] { 0xFF, 0xFF }.Concat(Hex(((string)node["Address"]).Replace(":", "")))
                .Concat(new[] { (byte)(int)node["Type"] }).Concat(Encoding.ASCII.GetBytes((string)node["Serial"] ?? "")).ToArray();
            AdvertisementRecords = new List<AdvertisementRecord>
            {
                new AdvertisementRecord(AdvertisementRecordType.CompleteLocalName, Encoding.UTF8.GetBytes(Name)),
                new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, data)
            };
        }

        /// <summary>The device's id (its bootloader's in bootloader mode).</summary>
        public Guid Id => InBootloader ? BootloaderId : _id;

        /// <summary>The advertised name, "TimerUpdate" in bootloader mode.</summary>
        public string Name => InBootloader ? BOOTLOADER_NAME : (string)_node["Name"];

        /// <summary>Connected while the adapter holds it connected.</summary>
        public DeviceState State => _adapter.ConnectedDevices.Contains(this) ? DeviceState.Connected : DeviceState.Disconnected;

        /// <summary>The address, as Android gives it.</summary>
        public object NativeDevice => (string)_node["Address"];

        /// <summary>The name and the manufacturer data.</summary>
        public IList<AdvertisementRecord> AdvertisementRecords { get; }

        private JsonObject Gatt => (JsonObject)(_node["Gatt"] ??= new JsonObject());

        /// <summary>
        /// The simulated devices of the file that WELNODEX_SIMULATED_TIMERS names; none without it.
        /// </summary>
        public static List<IDevice> Load(Adapter adapter)
        {
            _file = System.Environment.GetEnvironmentVariable("WELNODEX_SIMULATED_TIMERS");
            if (string.IsNullOrEmpty(_file) || !File.Exists(_file))
            {
                return new List<IDevice>();
            }

            _root = (JsonObject)JsonNode.Parse(File.ReadAllText(_file));
            return ((JsonArray)_root["Timers"]).Select(x => (IDevice)new SimulatedTimer((JsonObject)x, adapter)).ToList();
        }

        /// <summary>The services that the file lists.</summary>
        public Task<IList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            IList<IService> services = ServiceCodes.Select(x => (IService)new SimulatedService(this, Uuid(x))).ToList();
            return Task.FromResult(services);
        }

        /// <summary>The service with the id, null when the file lists none.</summary>
        public async Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return (await GetServicesAsync(cancellationToken)).FirstOrDefault(x => x.Id == id);
        }

        internal IList<ICharacteristic> Characteristics()
        {
            return Gatt.Select(x => x.Key.Split('/')[0]).Distinct().Select(Characteristic).ToList();
        }

        internal ICharacteristic Characteristic(Guid id)
        {
            var code = id.ToString().Substring(4, 4);
            return Uuid(code) == id ? Characteristic(code) : null;
        }

        internal ICharacteristic Characteristic(string code)
        {
            if (!_characteristics.TryGetValue(code, out var characteristic))
            {
                characteristic = new SimulatedCharacteristic(this, code, Uuid(code));
                _characteristics[code] = characteristic;
            }

            return characteristic;
        }

        internal void Connect()
        {
            _pinState = string.IsNullOrEmpty((string)_node["Pin"]) ? (byte)1 : (byte)0x55;
        }

        internal byte[] Read(string code)
        {
            lock (_root)
            {
                if (code == PIN)
                {
                    return new byte[] { _pinState, (byte)((bool?)_node["NewPinHandling"] == true ? 1 : 0), 0, 0 };
                }

                if (code == DFU_VERSION)
                {
                    return Encoding.ASCII.GetBytes(InBootloader ? BOOTLOADER_VERSION : "");
                }

                return Hex((string)Gatt[Key(code)] ?? "");
            }
        }

        internal void Write(string code, byte[] data)
        {
            if (WriteDfu(code, data))
            {
                return;
            }

            lock (_root)
            {
                Gatt[Key(code)] = Convert.ToHexString(data);
                var memory = (JsonArray)(_node["Memory"] ??= new JsonArray());
                var reading = Read(DIRECTION).FirstOrDefault() == 0;
                switch (code)
                {
                    case DIRECTION:
                        _incoming.Clear();
                        Gatt[PACKAGE_COUNT] = Convert.ToHexString(BitConverter.GetBytes((ushort)(reading ? memory.Count : 0)));
                        break;
                    case PACKAGE_COUNTER when reading:
                        var index = BitConverter.ToUInt16(data, 0);
                        Gatt[CONTENT_BUFFER] = index < memory.Count ? (string)memory[index] : "";
                        break;
                    case PIN:
                        var key = (bool?)_node["NewPinHandling"] == true ? Hex(((string)_node["Address"]).Replace(":", "")) : new byte[2];
                        var pin = BitConverter.ToUInt16(new[] { (byte)(data[1] ^ key[0]), (byte)(data[2] ^ key[1]) }, 0).ToString();
                        var stored = (string)_node["Pin"];
                        var unlocked = _pinState == 1;
                        _pinState = data[0] == 1 ? (byte)(!string.IsNullOrEmpty(stored) && int.Parse(stored).ToString() == pin ? 1 : 0) : _pinState;
                        _node["Pin"] = data[0] == 2 && unlocked ? pin : data[0] == 3 && unlocked ? "" : stored;
                        _pinState = data[0] != 1 && !unlocked ? (byte)0 : _pinState;
                        break;
                    case CONTENT_BUFFER when !reading:
                        _incoming.Add(Convert.ToHexString(data));
                        Gatt[PACKAGE_COUNTER] = Convert.ToHexString(BitConverter.GetBytes((ushort)_incoming.Count));
                        break;
                }

                if (!reading && code != DIRECTION && _incoming.Count == BitConverter.ToUInt16(Read(PACKAGE_COUNT).Concat(new byte[2]).ToArray(), 0))
                {
                    _node["Memory"] = new JsonArray(_incoming.Select(x => (JsonNode)x).ToArray());
                }

                File.WriteAllText(_file, _root.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            }

            if (code == CONTENT_BUFFER)
            {
                ((SimulatedCharacteristic)Characteristic(PACKAGE_COUNTER)).Notify(Read(PACKAGE_COUNTER));
            }
        }

        private string Key(string code)
        {
            return PerChannel.Contains(code) ? $"{code}/{Read(CHANNEL_ID).FirstOrDefault()}" : code;
        }

        private Guid Uuid(string code)
        {
            return code.StartsWith(DFU_PREFIX) ? Guid.Parse($"0000{code}{DFU_POSTFIX}") : Guid.Parse(((string)_node["Uuid"]).Replace("xxxx", code));
        }

        private static byte[] Hex(string text)
        {
            return Convert.FromHexString(text);
        }
    }

    /// <summary>
    /// A GATT service of a simulated device; it holds every characteristic of the device's pattern.
    /// </summary>
    public class SimulatedService : IService
    {
        private readonly SimulatedTimer _device;

        internal SimulatedService(SimulatedTimer device, Guid id)
        {
            _device = device;
            Id = id;
        }

        /// <summary>The service's UUID.</summary>
        public Guid Id { get; }

        /// <summary>The characteristics of the device's table.</summary>
        public Task<IList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult(_device.Characteristics());
        }

        /// <summary>The characteristic with the id, null when it is not of the device's pattern.</summary>
        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult(_device.Characteristic(id));
        }
    }

    /// <summary>
    /// A characteristic of a simulated device: reads and writes its bytes in the device's table.
    /// </summary>
    public class SimulatedCharacteristic : ICharacteristic
    {
        private readonly SimulatedTimer _device;
        private readonly string _code;
        private bool _updating;

        internal SimulatedCharacteristic(SimulatedTimer device, string code, Guid id)
        {
            _device = device;
            _code = code;
            Id = id;
        }

        /// <summary>The characteristic's UUID.</summary>
        public Guid Id { get; }

        /// <summary>The UUID as text.</summary>
        public string Uuid => Id.ToString();

        /// <summary>The last value read, written or notified.</summary>
        public byte[] Value { get; private set; }

        /// <summary>Readable.</summary>
        public bool CanRead => true;

        /// <summary>Writable.</summary>
        public bool CanWrite => true;

        /// <summary>Notifies.</summary>
        public bool CanUpdate => true;

        /// <summary>Raised for each notified value while updates run.</summary>
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>Reads the value from the device.</summary>
        public Task<byte[]> ReadAsync()
        {
            Value = _device.Read(_code);
            return Task.FromResult(Value);
        }

        /// <summary>Writes the value to the device.</summary>
        public Task<bool> WriteAsync(byte[] data)
        {
            Value = data;
            _device.Write(_code, data);
            return Task.FromResult(true);
        }

        /// <summary>Starts the notifications.</summary>
        public Task StartUpdatesAsync()
        {
            _updating = true;
            return Task.CompletedTask;
        }

        /// <summary>Stops the notifications.</summary>
        public Task StopUpdatesAsync()
        {
            _updating = false;
            return Task.CompletedTask;
        }

        internal void Notify(byte[] value)
        {
            Value = value;
            if (_updating)
            {
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs { Characteristic = this });
            }
        }
    }
}
