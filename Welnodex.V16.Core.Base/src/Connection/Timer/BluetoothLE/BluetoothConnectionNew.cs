using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base.Connection.Timer.BluetoothLE
{
    /// <summary>
    /// Talks to timers over Bluetooth LE through the platform's Bluetooth service, in the GATT layout
    /// of TimerConnectionProtocol. Program memory is a list of 14-byte records, one per
    /// ContentBuffer package: a program header (type, program index, priority with 0x80 for a year
    /// program, 11-byte name), its date ranges (type, program index, start and end as day, month,
    /// year - 1900, 0xFF for a wildcard month or year), its time commands (type, program index,
    /// command type, time type, hour, minute, weekday bits, channel bits, offset, duration and pause
    /// in seconds, astro correction) and the channel names (type, channel id, 11-byte name).
    /// A PIN command is the command byte, the PIN as a 2-byte number (XORed with the first two address
    /// bytes in the new, encrypted handling) and a zero. A channel extension is spoken to in the layout of
    /// ChannelExtensionConnectionProtocol. The firmware update is the last block.
    /// </summary>
    public class BluetoothConnectionNew : ITimerConnectionNew
    {
        private const string PREFIX = "5745";
        private const string POSTFIX = "4c4e-4f44-4558-563136000001";
        private const string MANUFACTURER = "Welnodex";
        private const int RECORD_LENGTH = 14;
        private const int EXTENSION_SLOT_LENGTH = 14;
        private const int EXTENSION_CHANNEL_COUNT = 2;
        private const byte YEAR_PROGRAM_FLAG = 0x80;
        private const byte RELAY_FLAG = 0x80;
        private const byte PIN_CONFIRM = 1;
        private const byte PIN_SET = 2;
        private const byte PIN_REMOVE = 3;
        private static readonly DateTime TIME_BASE = new DateTime(2000, 1, 1);

        private static readonly OemTimerType[] OemTypes =
        {
            OemTimerType.Invalid, OemTimerType.Essential, OemTimerType.Exclusiv, OemTimerType.Plus, OemTimerType.Compact,
            OemTimerType.Trend, OemTimerType.Invalid, OemTimerType.Invalid, OemTimerType.Easy, OemTimerType.Premium,
            OemTimerType.Premium2Channel, OemTimerType.Premium3PlusChannel, OemTimerType.TasuEssential
        };

        private readonly TimerConnectionProtocol _protocol = new TimerConnectionProtocol(PREFIX, POSTFIX);
        private readonly ChannelExtensionConnectionProtocol _extensionProtocol = new ChannelExtensionConnectionProtocol(PREFIX, POSTFIX);
        private readonly Dictionary<Guid, DeviceDiscoveredEventArgs> _discovered = new Dictionary<Guid, DeviceDiscoveredEventArgs>();
        private readonly HashSet<Guid> _extensionIds = new HashSet<Guid>();
        private readonly HashSet<Guid> _locked = new HashSet<Guid>();
        private readonly Dictionary<Guid, bool> _newPinHandling = new Dictionary<Guid, bool>();
        private IBluetoothLEServiceNew _service;

        public bool IsConnectionCancelled { get; private set; }

        public event EventHandler<DeviceDiscoveredEventArgs> TimerDiscovered;
        public event EventHandler<DeviceDiscoveredEventArgs> ExtensionDiscovered;
        public event EventHandler<DeviceConnectionEventArgs> PinRequired;
        public event EventHandler<DeviceConnectionEventArgs> PinFailed;
        public event EventHandler<DeviceConnectionEventArgs> PinSuccessful;
        public event EventHandler<DeviceConnectionEventArgs> TimerConnected;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnected;
        public event EventHandler<DeviceConnectionEventArgs> TimerConnectionFailed;
        public event EventHandler<DeviceConnectionEventArgs> ExtensionConnectionFailed;
        public event EventHandler<DeviceDisconnectedEventArgs> TimerDisconnected;
        public event EventHandler<DeviceDisconnectedEventArgs> ExtensionDisconnected;
        public event EventHandler<EventArgs> AllDisconnected;
        public event EventHandler<DeviceDisconnectedEventArgs> TimerOffline;
        public event EventHandler<EventArgs> ScanTimeoutElapsed;
        public event EventHandler<TimerProgramReceivedEventArgs> TimerProgramReceived;
        public event EventHandler<TimerSettingsReceivedEventArgs> TimerSettingsReceived;
        public event EventHandler<ProgressEventArgs> WriteProgress;
        public event EventHandler<ProgressEventArgs> ReadProgress;
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;
        public event EventHandler<FirmwareUpdateCompleteEventArgs> FirmwareUpdateComplete;
        public event EventHandler<EventArgs> FirmwareUpdateFailed;

        /// <summary>
        /// Takes the platform's Bluetooth service and hands its device events on; a connected
        /// extension's disconnect is told as ExtensionDisconnected.
        /// </summary>
        public void Initialize<T>(T service)
        {
            _service = (IBluetoothLEServiceNew)service;
            _service.DeviceDiscovered += (sender, e) =>
            {
                _discovered[e.Id] = e;
                TimerDiscovered?.Invoke(this, e);
            };
            _service.ScanTimeoutElapsed += (sender, e) => ScanTimeoutElapsed?.Invoke(this, e);
            _service.WriteProgress += (sender, e) => WriteProgress?.Invoke(this, e);
            _service.DeviceDisconnected += (sender, e) =>
            {
                if (_extensionIds.Remove(e.Id))
                {
                    ExtensionDisconnected?.Invoke(this, e);
                }
                else
                {
                    TimerDisconnected?.Invoke(this, e);
                }
            };
            _service.DeviceOffline += (sender, e) => TimerOffline?.Invoke(this, e);
            _service.AllDeviceDisconnected += (sender, e) => AllDisconnected?.Invoke(this, e);
        }

        public void InitCancellation()
        {
            IsConnectionCancelled = false;
        }

        public void Cancel()
        {
            IsConnectionCancelled = true;
        }

        public Task<bool> IsConnectionEnabled()
        {
            return Task.FromResult(_service.IsBluetoothEnabled());
        }

        public bool IsConnectedToDevice(Guid id)
        {
            return _service.IsConnectedTo(id);
        }

        public bool CheckConnectionSupport()
        {
            return _service != null && _service.CheckConnectionSupport();
        }

        public void StartBluetoothScan()
        {
            _service.StartBluetoothScan(new List<Guid>());
        }

        public void StopBluetoothScan()
        {
            _service.StopBluetoothScan();
        }

        /// <summary>
        /// Connects the timer and starts the notifications of its package counter; TimerConnected or
        /// TimerConnectionFailed tell the result.
        /// </summary>
        public async Task ConnectToDevice(Guid id)
        {
            _discovered.TryGetValue(id, out var device);
            await _service.ConnectToDevice(id);
            if (!_service.IsConnectedTo(id))
            {
                Logger.Write(Level.Warning, $"{nameof(BluetoothConnectionNew)}->{nameof(ConnectToDevice)}: {id} not connected");
                TimerConnectionFailed?.Invoke(this, new DeviceConnectionEventArgs(device?.DeviceName, id, device?.Address));
                return;
            }

            await _service.EnableValueChanged(id, _protocol.MemoryService, _protocol.GetCharacteristic(CharacteristicType.PackageCounter).UUID);
            var pin = await Read(id, CharacteristicType.Pin) ?? new byte[2];
            _newPinHandling[id] = pin[1] == 1;
            var args = new DeviceConnectionEventArgs(device?.DeviceName, id, device?.Address, 0, null, _newPinHandling[id]);
            if (pin[0] == AConnectionProtocol.PinRequired)
            {
                _locked.Add(id);
                PinRequired?.Invoke(this, args);
            }
            else
            {
                TimerConnected?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Sends the PIN of a locked timer, encrypted with its address when asked; PinSuccessful and
        /// TimerConnected, or PinFailed, follow.
        /// </summary>
        public async void ConfirmPin(Guid id, string pin, bool isPinEncrypted, string nativeMac)
        {
            if (await PinCommands(id, isPinEncrypted, nativeMac, PinCommand(PIN_CONFIRM, pin)) && _locked.Remove(id))
            {
                _discovered.TryGetValue(id, out var device);
                TimerConnected?.Invoke(this, new DeviceConnectionEventArgs(device?.DeviceName, id, device?.Address, 0, null, isPinEncrypted));
            }
        }

        /// <summary>
        /// Sets the new PIN, after confirming the old one when there is one; PinSuccessful or PinFailed
        /// follow.
        /// </summary>
        public async void ChangePin(Guid id, string newPin, string oldPin, string nativeMac)
        {
            var commands = string.IsNullOrEmpty(oldPin) ? new byte[0][] : new[] { PinCommand(PIN_CONFIRM, oldPin) };
            await PinCommands(id, _newPinHandling.TryGetValue(id, out var encrypted) && encrypted, nativeMac,
                commands.Concat(new[] { PinCommand(PIN_SET, newPin) }).ToArray());
        }

        /// <summary>
        /// Removes the PIN after confirming it; PinSuccessful or PinFailed follow.
        /// </summary>
        public async void RemovePin(Guid id, string pin, string nativeMac)
        {
            await PinCommands(id, _newPinHandling.TryGetValue(id, out var encrypted) && encrypted, nativeMac,
                PinCommand(PIN_CONFIRM, pin), PinCommand(PIN_REMOVE, "0"));
        }

        /// <summary>
        /// Disconnects one device.
        /// </summary>
        public Task DisconnectDevice(Guid id)
        {
            return _service.DisconnectDevice(id);
        }

        /// <summary>
        /// Disconnects every connected device.
        /// </summary>
        public Task DisconnectAll()
        {
            _service.DisconnectAll();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The serial number, 9 characters.
        /// </summary>
        public async Task<string> ReadSerialNumber(Guid id)
        {
            return Text(await Read(id, CharacteristicType.SerialNumber));
        }

        /// <summary>
        /// The timer's type and firmware from its version characteristic (firmware major, minor,
        /// patch, EEPROM major, minor, type id, OEM version).
        /// </summary>
        public async Task<DeviceInfo> ReadTimerType(Guid id)
        {
            var version = await ReadVersion(id);
            var typeId = version[5] >> 4;
            var oemTimerType = typeId < OemTypes.Length ? OemTypes[typeId] : OemTimerType.Invalid;
            var timerType = DeviceInfo.GetDeviceTypeByOemTimerType(oemTimerType);
            return new DeviceInfo
            {
                FirmwareVersion = version[0] * 100 + version[1], OemTimerType = oemTimerType, OemVersion = (OEMVersion)version[6],
                TimerType = timerType, TimerShortName = timerType.ToString(), Manufacturer = MANUFACTURER
            };
        }

        /// <summary>
        /// The channel extensions that the timer lists: up to three slots of 14 bytes, each the
        /// extension's address (6 bytes) and device id (8 bytes), an empty slot all zero. The slots
        /// give the channel offsets 2, 4 and 6.
        /// </summary>
        public async Task<List<IExtension>> ReadTimerExtensions(Guid id)
        {
            var data = await Read(id, CharacteristicType.Extensions) ?? new byte[0];
            var extensions = new List<IExtension>();
            for (var slot = 0; slot * EXTENSION_SLOT_LENGTH + EXTENSION_SLOT_LENGTH <= data.Length; slot++)
            {
                var entry = data.Skip(slot * EXTENSION_SLOT_LENGTH).Take(EXTENSION_SLOT_LENGTH).ToArray();
                if (entry.Any(x => x != 0))
                {
                    extensions.Add(new ChannelExtension(EXTENSION_CHANNEL_COUNT * (slot + 1))
                    {
                        BluetoothAddress = BitConverter.ToString(entry, 0, 6).Replace("-", ":"),
                        DeviceID = BitConverter.ToString(entry, 6, 8).Replace("-", "")
                    });
                }
            }

            return extensions;
        }

        /// <summary>
        /// The firmware version, e.g. "5.2.1".
        /// </summary>
        public async Task<string> ReadFirmwareVersion(Guid id)
        {
            var version = await ReadVersion(id);
            return $"{version[0]}.{version[1]}.{version[2]}";
        }

        /// <summary>
        /// The EEPROM version, e.g. "3.1".
        /// </summary>
        public async Task<string> ReadEEPROMVersion(Guid id)
        {
            var version = await ReadVersion(id);
            return $"{version[3]}.{version[4]}";
        }

        /// <summary>
        /// The bootloader version, empty when the device has no update service.
        /// </summary>
        public async Task<string> ReadBootloaderVersion(Guid id)
        {
            return Text(await _service.ReadBootloaderVersionCharacteristic(id));
        }

        /// <summary>
        /// The name stored in the timer.
        /// </summary>
        public async Task<string> ReadTimerName(Guid id)
        {
            return Text(await Read(id, CharacteristicType.DeviceName));
        }

        /// <summary>
        /// Sets the timer's clock.
        /// </summary>
        public Task<bool> SendTime(Guid id, DateTime time)
        {
            return _service.WriteCharacteristic(Command(id, CharacteristicType.Time, TimeBytes(time)));
        }

        /// <summary>
        /// The timer's clock, DateTime.MinValue when unread.
        /// </summary>
        public async Task<DateTime> ReadTime(Guid id)
        {
            var data = await Read(id, CharacteristicType.Time);
            return data?.Length == 4 ? TIME_BASE.AddSeconds(BitConverter.ToUInt32(data, 0)) : DateTime.MinValue;
        }

        /// <summary>
        /// Zeroes a channel's actual service hours.
        /// </summary>
        public async Task<bool> ResetServiceHourCounterActual(Guid id, int channelNrWithOffset)
        {
            return await SelectChannel(id, channelNrWithOffset - 1)
                && await _service.WriteCharacteristic(Command(id, CharacteristicType.ServiceHourCounterActual, new byte[4]));
        }

        /// <summary>
        /// Zeroes a channel's total operating hours.
        /// </summary>
        public async Task<bool> ResetServiceHourCounterTotal(Guid id, int channelId)
        {
            return await SelectChannel(id, channelId) && await _service.WriteCharacteristic(Command(id, CharacteristicType.TotalHourCounter, new byte[4]));
        }

        /// <summary>
        /// Switches a channel (numbered from 1 on its device, the timer or an extension) by hand.
        /// </summary>
        public async Task<bool> WriteChannelState(Guid id, int channelNr, ChannelStateType channelState, int delay = 0)
        {
            return await SelectChannel(id, channelNr - 1) && await _service.WriteCharacteristic(Command(id, CharacteristicType.ChannelState, new[] { (byte)channelState }));
        }

        /// <summary>
        /// A channel's state: the switching mode, with the relay on in its top bit.
        /// </summary>
        public async Task<ChannelState> ReadChannelState(Guid id, int channelNr)
        {
            await SelectChannel(id, channelNr - 1);
            var state = (await Read(id, CharacteristicType.ChannelState) ?? throw new InvalidOperationException($"channel {channelNr} not read")).FirstOrDefault();
            return new ChannelState((state & RELAY_FLAG) != 0, (ChannelStateType)(state & ~RELAY_FLAG));
        }

        /// <summary>
        /// Writes the program to the timer's memory, the channel names left out.
        /// </summary>
        public void SendTimerProgram(Guid id, ITimerProgram timerProgram)
        {
            _service.WriteCharacteristicQueue(MemoryCommands(id, Encode(timerProgram, new IChannel[0])), 2);
        }

        /// <summary>
        /// Reads the timer's memory and raises TimerProgramReceived, with null when the read failed.
        /// </summary>
        public async Task ReceiveTimerProgram(Guid id)
        {
            var memory = await ReadMemory(id);
            TimerProgramReceived?.Invoke(this, new TimerProgramReceivedEventArgs(memory == null ? null : Decode(memory)));
        }

        /// <summary>
        /// Writes the settings characteristics, with each channel's service-hour target.
        /// </summary>
        public void SendTimerSettings(Guid id, ITimer timer)
        {
            var commands = SettingsCommands(id, timer);
            _service.WriteCharacteristicQueue(new Queue<ICharacteristicWriteCommand>(commands), commands.Count);
        }

        /// <summary>
        /// Writes the settings, then the memory: the program and the channel names. True when all
        /// was written.
        /// </summary>
        public Task<bool> SendTimerData(Guid id, ITimer timer, ITimerProgram timerProgram)
        {
            var settings = SettingsCommands(id, timer);
            var queue = new Queue<ICharacteristicWriteCommand>(settings.Concat(MemoryCommands(id, Encode(timerProgram, timer.TimerSettings.Channels))));
            return _service.WriteCharacteristicQueue(queue, settings.Count + 2);
        }

        /// <summary>
        /// Reads the settings, the channels' service-hour targets and the channel names into the timer and raises TimerSettingsReceived;
        /// throws when a read fails.
        /// </summary>
        public async Task ReceiveTimerSettings(ITimer timer)
        {
            var id = timer.Id;
            var settings = timer.TimerSettings;
            var name = await ReadTimerName(id);
            timer.Name = string.IsNullOrEmpty(name) ? timer.Name : name;
            var zone = BitConverter.ToInt32(await Read(id, CharacteristicType.TimeZoneOffset), 0);
            settings.TimeZone = new Base.TimeZone().GetTimeZoneByUTCOffsetQuarterHours(zone) ?? new Base.TimeZone("UTC", zone);
            settings.FirstDayOfWeek = (await Read(id, CharacteristicType.FirstDayOfWeek))[0];
            settings.Time24hMode = (await Read(id, CharacteristicType.TimeFormat))[0] == 1;
            var language = (await Read(id, CharacteristicType.Language))[0];
            settings.Language = language < Languages.Instance.TimerLanguages.Count ? Languages.Instance.TimerLanguages[language] : settings.Language;
            var dst = await Read(id, CharacteristicType.DaylightSavingTime);
            settings.DaylightSavingTime = new DaylightSavingTime
            {
                Mode = (DaylightSavingTimeMode)dst[0], FixedDateSummer = DayOfYear(dst[1], dst[2]), FixedDateWinter = DayOfYear(dst[3], dst[4])
            };
            var gps = await Read(id, CharacteristicType.Gps);
            settings.Gps = new GeoPoint(BitConverter.ToInt16(gps, 2) / 100.0, BitConverter.ToInt16(gps, 0) / 100.0);
            settings.DisplayLight = (await Read(id, CharacteristicType.DisplaylightTime))[0];
            settings.IsAstroActive = (await Read(id, CharacteristicType.AstroCorrection))[0] == 1;
            foreach (var channel in settings.Channels)
            {
                await SelectChannel(id, channel.ChannelIdWithOffset);
                channel.ServiceHourCounter = BitConverter.ToUInt32(await Read(id, CharacteristicType.ServiceHourCounterDesiredValue), 0);
            }

            foreach (var record in await ReadMemory(id) ?? throw new InvalidOperationException("memory not read"))
            {
                var channel = settings.Channels.FirstOrDefault(x => record[0] == AConnectionProtocol.ChannelNameType && x.ChannelIdWithOffset == record[1]);
                if (channel != null)
                {
                    channel.Name = Text(record.Skip(2).Take(AConnectionProtocol.ChannelNameLength).ToArray());
                }
            }

            TimerSettingsReceived?.Invoke(this, new TimerSettingsReceivedEventArgs(timer));
        }

        /// <summary>
        /// Connects the extensions found in the last scan by their address; ExtensionConnected or
        /// ExtensionConnectionFailed tell each result. True when all were connected.
        /// </summary>
        public async Task<bool> TryFindExtensions(List<IExtension> extensions)
        {
            var all = true;
            foreach (var extension in extensions)
            {
                var device = _discovered.Values.FirstOrDefault(x => x.Address == extension.BluetoothAddress);
                if (device != null)
                {
                    await _service.ConnectToDevice(device.Id);
                }

                if (device != null && _service.IsConnectedTo(device.Id))
                {
                    extension.Id = device.Id;
                    extension.BluetoothName = device.DeviceName;
                    extension.NativeMac = device.NativeMac;
                    _extensionIds.Add(device.Id);
                    ExtensionConnected?.Invoke(this, new DeviceConnectionEventArgs(device.DeviceName, device.Id, extension.BluetoothAddress));
                }
                else
                {
                    all = false;
                    ExtensionConnectionFailed?.Invoke(this, new DeviceConnectionEventArgs(extension.BluetoothName, extension.BluetoothAddress));
                }
            }

            return all;
        }

        /// <summary>
        /// Sets the timer's clock to now.
        /// </summary>
        public async Task SynchronizeTime(Guid id)
        {
            await SendTime(id, DateTime.Now);
        }

        private static byte[] PinCommand(byte command, string pin)
        {
            ushort.TryParse(pin, out var value);
            return new[] { command }.Concat(BitConverter.GetBytes(value)).Concat(new byte[1]).ToArray();
        }

        /// <summary>
        /// Writes the PIN commands and raises PinSuccessful or PinFailed as the timer answers; true on
        /// success.
        /// </summary>
        private async Task<bool> PinCommands(Guid id, bool encrypted, string nativeMac, params byte[][] commands)
        {
            var key = encrypted ? nativeMac.Split(':').Take(2).Select(x => Convert.ToByte(x, 16)).ToArray() : new byte[2];
            foreach (var command in commands)
            {
                command[1] ^= key[0];
                command[2] ^= key[1];
                await _service.WriteCharacteristic(Command(id, CharacteristicType.Pin, command));
            }

            var answer = await Read(id, CharacteristicType.Pin);
            var successful = answer?.Length > 0 && answer[0] == AConnectionProtocol.PinSuccessful;
            _discovered.TryGetValue(id, out var device);
            (successful ? PinSuccessful : PinFailed)?.Invoke(this, new DeviceConnectionEventArgs(device?.DeviceName, id, device?.Address));
            return successful;
        }

        private AConnectionProtocol Protocol(Guid id)
        {
            return _extensionIds.Contains(id) ? (AConnectionProtocol)_extensionProtocol : _protocol;
        }

        private Task<byte[]> Read(Guid id, CharacteristicType type)
        {
            return _service.ReadSettingsCharacteristic(Protocol(id), id, type);
        }

        private Task<bool> SelectChannel(Guid id, int channelId)
        {
            return _service.WriteCharacteristic(Command(id, CharacteristicType.ChannelId, new[] { (byte)channelId }));
        }

        private async Task<byte[]> ReadVersion(Guid id)
        {
            var version = await Read(id, CharacteristicType.VersionEEPROMType) ?? new byte[0];
            return version.Concat(new byte[AConnectionProtocol.CharacteristicByteSize[CharacteristicType.VersionEEPROMType]]).ToArray();
        }

        private ICharacteristicWriteCommand Command(Guid id, CharacteristicType type, byte[] data)
        {
            var memory = type == CharacteristicType.Direction || type == CharacteristicType.PackageCount
                || type == CharacteristicType.PackageCounter || type == CharacteristicType.ContentBuffer;
            return new CharacteristicWriteCommand
            {
                Id = id, BluetoothAddress = _discovered.TryGetValue(id, out var device) ? device.Address : null,
                ServiceUUID = memory ? Protocol(id).MemoryService : Protocol(id).ConfigService,
                CharacteristicUUID = Protocol(id).GetCharacteristic(type).UUID, Data = data
            };
        }

        private Queue<ICharacteristicWriteCommand> MemoryCommands(Guid id, List<byte[]> records)
        {
            var queue = new Queue<ICharacteristicWriteCommand>();
            queue.Enqueue(Command(id, CharacteristicType.Direction, new[] { AConnectionProtocol.DirectionWrite }));
            queue.Enqueue(Command(id, CharacteristicType.PackageCount, BitConverter.GetBytes((ushort)records.Count)));
            foreach (var record in records)
            {
                queue.Enqueue(Command(id, CharacteristicType.ContentBuffer, record));
            }

            return queue;
        }

        /// <summary>
        /// The memory's records in ContentBuffer packages, with ReadProgress; null when a read failed
        /// or the transfer was cancelled.
        /// </summary>
        private async Task<List<byte[]>> ReadMemory(Guid id)
        {
            if (!await _service.WriteCharacteristic(Command(id, CharacteristicType.Direction, new[] { AConnectionProtocol.DirectionRead })))
            {
                return null;
            }

            var count = await _service.ReadMemoryCharacteristic(_protocol, id, CharacteristicType.PackageCount);
            if (count == null || count.Length < 2)
            {
                return null;
            }

            var total = BitConverter.ToUInt16(count, 0);
            var records = new List<byte[]>();
            for (ushort i = 0; i < total; i++)
            {
                var package = IsConnectionCancelled || !await _service.WriteCharacteristic(Command(id, CharacteristicType.PackageCounter, BitConverter.GetBytes(i)))
                    ? null
                    : await _service.ReadMemoryCharacteristic(_protocol, id, CharacteristicType.ContentBuffer);
                if (package == null || package.Length < RECORD_LENGTH)
                {
                    Logger.Write(Level.Error, $"{nameof(BluetoothConnectionNew)}->{nameof(ReadMemory)}: package {i} of {total} not read");
                    return null;
                }

                records.Add(package);
                ReadProgress?.Invoke(this, new ProgressEventArgs(total, i + 1));
            }

            return records;
        }

        private List<ICharacteristicWriteCommand> SettingsCommands(Guid id, ITimer timer)
        {
            var settings = timer.TimerSettings;
            var dst = settings.DaylightSavingTime ?? new DaylightSavingTime();
            var language = Languages.Instance.TimerLanguages.FindIndex(x => x.Name == settings.Language?.TwoLetterISOLanguageName);
            var gps = settings.Gps ?? new GeoPoint(0, 0);
            var commands = new List<ICharacteristicWriteCommand>
            {
                Command(id, CharacteristicType.DeviceName, Bytes(timer.Name, AConnectionProtocol.DeviceNameLength)),
                Command(id, CharacteristicType.TimeZoneOffset, BitConverter.GetBytes(settings.TimeZone?.UTCOffsetInQuarterHours ?? 0)),
                Command(id, CharacteristicType.FirstDayOfWeek, new[] { (byte)settings.FirstDayOfWeek }),
                Command(id, CharacteristicType.TimeFormat, new[] { (byte)(settings.Time24hMode ? 1 : 0) }),
                Command(id, CharacteristicType.Language, new[] { (byte)language }),
                Command(id, CharacteristicType.DaylightSavingTime, new[]
                {
                    (byte)dst.Mode, (byte)dst.FixedDateSummer.Day, (byte)dst.FixedDateSummer.Month, (byte)dst.FixedDateWinter.Day, (byte)dst.FixedDateWinter.Month
                }),
                Command(id, CharacteristicType.Gps, BitConverter.GetBytes((short)Math.Round(gps.Latitude * 100))
                    .Concat(BitConverter.GetBytes((short)Math.Round(gps.Longitude * 100))).ToArray()),
                Command(id, CharacteristicType.DisplaylightTime, new[] { (byte)settings.DisplayLight }),
                Command(id, CharacteristicType.AstroCorrection, new[] { (byte)(settings.IsAstroActive ? 1 : 0) })
            };
            foreach (var channel in settings.Channels)
            {
                commands.Add(Command(id, CharacteristicType.ChannelId, new[] { (byte)channel.ChannelIdWithOffset }));
                commands.Add(Command(id, CharacteristicType.ServiceHourCounterDesiredValue, BitConverter.GetBytes(channel.ServiceHourCounter)));
            }

            if (settings.TimeSync)
            {
                commands.Add(Command(id, CharacteristicType.Time, TimeBytes(DateTime.Now)));
            }

            return commands;
        }

        /// <summary>
        /// The memory records of the program and the channel names.
        /// </summary>
        internal static List<byte[]> Encode(ITimerProgram program, IEnumerable<IChannel> channels)
        {
            var records = new List<byte[]>();
            var index = 0;
            foreach (var switchingProgram in program.SwitchingPrograms)
            {
                var flags = (byte)(switchingProgram.Priority | (switchingProgram.YearProgramType ? YEAR_PROGRAM_FLAG : 0));
                records.Add(new[] { AConnectionProtocol.ProgramHeaderType, (byte)index, flags }
                    .Concat(Bytes(switchingProgram.Name, AConnectionProtocol.ProgramHeaderNameLength)).ToArray());
                foreach (var range in switchingProgram.DateRanges)
                {
                    records.Add(new[] { AConnectionProtocol.DateRangeType, (byte)index }
                        .Concat(DateBytes(range.StartDate, range.StartMonthIsWildcard, range.StartYearIsWildcard))
                        .Concat(DateBytes(range.EndDate, range.EndMonthIsWildcard, range.EndYearIsWildcard)).Concat(new byte[6]).ToArray());
                }

                foreach (var command in switchingProgram.TimeCommands)
                {
                    records.Add(new[]
                    {
                        AConnectionProtocol.TimeCommandType, (byte)index, (byte)command.Type, (byte)command.TimeType, (byte)command.Time.Hours,
                        (byte)command.Time.Minutes, (byte)command.WeekDays.Sum(x => 1 << (int)x), (byte)command.Channels.Sum(x => 1 << x),
                        (byte)(sbyte)command.Offset
                    }.Concat(BitConverter.GetBytes((ushort)command.Duration.TotalSeconds)).Concat(BitConverter.GetBytes((ushort)command.Pause.TotalSeconds))
                        .Concat(new[] { (byte)(sbyte)command.AstroCorrection }).ToArray());
                }

                index++;
            }

            foreach (var channel in channels)
            {
                records.Add(new[] { AConnectionProtocol.ChannelNameType, (byte)channel.ChannelIdWithOffset }
                    .Concat(Bytes(channel.Name, AConnectionProtocol.ChannelNameLength)).Concat(new byte[1]).ToArray());
            }

            return records;
        }

        /// <summary>
        /// The program of the memory records; channel names are left out.
        /// </summary>
        internal static TimerProgram Decode(List<byte[]> records)
        {
            var programs = new SortedDictionary<int, SwitchingProgram>();
            foreach (var r in records.Where(x => x[0] == AConnectionProtocol.ProgramHeaderType))
            {
                programs[r[1]] = new SwitchingProgram
                {
                    Priority = r[2] & ~YEAR_PROGRAM_FLAG, YearProgramType = (r[2] & YEAR_PROGRAM_FLAG) != 0,
                    Name = Text(r.Skip(3).Take(AConnectionProtocol.ProgramHeaderNameLength).ToArray())
                };
            }

            foreach (var r in records.Where(x => programs.ContainsKey(x[1])))
            {
                if (r[0] == AConnectionProtocol.DateRangeType)
                {
                    programs[r[1]].DateRanges.SortedAdd(new DateRange
                    {
                        StartDate = Date(r[2], r[3], r[4]), EndDate = Date(r[5], r[6], r[7]),
                        StartMonthIsWildcard = r[3] == AConnectionProtocol.WildcardValue, StartYearIsWildcard = r[4] == AConnectionProtocol.WildcardValue,
                        EndMonthIsWildcard = r[6] == AConnectionProtocol.WildcardValue, EndYearIsWildcard = r[7] == AConnectionProtocol.WildcardValue
                    });
                }
                else if (r[0] == AConnectionProtocol.TimeCommandType)
                {
                    var command = new TimeCommand
                    {
                        Type = (CommandType)r[2], TimeType = (TimeType)r[3], Time = new TimeSpan(r[4], r[5], 0), Offset = (sbyte)r[8],
                        WeekDays = new ObservableCollection<DayOfWeek>(Const.ALL_DAYS.Where(x => (r[6] & (1 << (int)x)) != 0)),
                        Duration = TimeSpan.FromSeconds(BitConverter.ToUInt16(r, 9)), Pause = TimeSpan.FromSeconds(BitConverter.ToUInt16(r, 11)),
                        AstroCorrection = (sbyte)r[13]
                    };
                    foreach (var channel in Enumerable.Range(0, 8).Where(x => (r[7] & (1 << x)) != 0))
                    {
                        command.Channels.SortedAdd(channel);
                    }

                    programs[r[1]].TimeCommands.Add(command);
                }
            }

            return new TimerProgram { SwitchingPrograms = new ObservableCollection<ISwitchingProgram>(programs.Values) };
        }

        private static IEnumerable<byte> DateBytes(DateTime date, bool monthIsWildcard, bool yearIsWildcard)
        {
            return new[]
            {
                (byte)date.Day, monthIsWildcard ? AConnectionProtocol.WildcardValue : (byte)date.Month,
                yearIsWildcard ? AConnectionProtocol.WildcardValue : (byte)(date.Year - AConnectionProtocol.DateRangeYearOffset)
            };
        }

        private static DateTime Date(byte day, byte month, byte year)
        {
            var y = year == AConnectionProtocol.WildcardValue ? DateTime.Now.Year : year + AConnectionProtocol.DateRangeYearOffset;
            var m = month == AConnectionProtocol.WildcardValue ? 1 : month;
            return new DateTime(y, m, Math.Min(day, DateTime.DaysInMonth(y, m)));
        }

        private static DateTime DayOfYear(byte day, byte month)
        {
            return month < 1 || month > 12 ? DateTime.MinValue : Date(day, month, AConnectionProtocol.WildcardValue);
        }

        private static byte[] TimeBytes(DateTime time)
        {
            return BitConverter.GetBytes((uint)(time - TIME_BASE).TotalSeconds);
        }

        private static byte[] Bytes(string text, int length)
        {
            var bytes = new byte[length];
            var encoded = Encoding.Latin1.GetBytes(text ?? "");
            Array.Copy(encoded, bytes, Math.Min(length, encoded.Length));
            return bytes;
        }

        private static string Text(byte[] data)
        {
            return data == null ? "" : Encoding.Latin1.GetString(data).TrimEnd('\0');
        }

        // Firmware update over the firmware update service (FirmwareUpdateService): the update file is a zip of the
        // application image (*.bin) and its init packet (*.dat: the image's size, 4 bytes). The app starts the bootloader
        // through the running timer's DFUControlPoint, finds it as "TimerUpdate", tells it the size (start), sends the init
        // packet and the image in DFUPacket packets, whose receipt the bootloader notifies on DFUControlPoint every
        // DFU_RECEIPT_INTERVAL packets, then has it validate the image and start it (activate).
        private const byte DFU_START = 0x01;
        private const byte DFU_INIT = 0x02;
        private const byte DFU_RECEIVE = 0x03;
        private const byte DFU_VALIDATE = 0x04;
        private const byte DFU_ACTIVATE = 0x05;
        private const byte DFU_RECEIPT_REQUEST = 0x08;
        private const byte DFU_RESPONSE = 0x10;
        private const byte DFU_RECEIPT = 0x11;
        private const byte DFU_SUCCESS = 0x01;
        private const byte DFU_APPLICATION = 0x04;
        private const int DFU_RECEIPT_INTERVAL = 10;
        private const int DFU_TIMEOUT = 5000;
        private byte[] _dfuImage;
        private byte[] _dfuInit;
        private int _allowedPercentage;
        private bool _suspendProgress;
        private bool _updateCancelled;
        private Guid _bootloaderId;
        private TaskCompletionSource<byte[]> _dfuResponse;

        /// <summary>
        /// Reads the update file; false when it is no zip, lacks the image or the init packet, or the image is not of the
        /// size that the init packet tells.
        /// </summary>
        public Task<bool> InitFirmwareUpdateFile(string bleUpdateFilepath)
        {
            return Task.Run(() =>
            {
                CleanUpFirmwareUpdate();
                try
                {
                    using (var zip = ZipFile.OpenRead(bleUpdateFilepath))
                    {
                        var image = ZipEntry(zip, ".bin");
                        var init = ZipEntry(zip, ".dat");
                        if (image.Length > 0 && init.Length >= 4 && BitConverter.ToInt32(init, 0) == image.Length)
                        {
                            _dfuImage = image;
                            _dfuInit = init;
                            return true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Write(Level.Error, $"{nameof(BluetoothConnectionNew)}->{nameof(InitFirmwareUpdateFile)}: {bleUpdateFilepath}: {exception.Message}");
                }

                return false;
            });
        }

        /// <summary>
        /// The id of a device in bootloader mode ("TimerUpdate") with its update service, Guid.Empty when none is found.
        /// </summary>
        public async Task<Guid> TryGetBootloader()
        {
            _bootloaderId = await _service.WaitForUpdateService(Guid.Empty);
            return _bootloaderId;
        }

        /// <summary>
        /// How far (in percent of the image) an update started with suspendProgress may go.
        /// </summary>
        public void SetAllowedPercentage(int percentage)
        {
            _allowedPercentage = percentage;
        }

        /// <summary>
        /// Updates the bootloader found by TryGetBootloader with the file of InitFirmwareUpdateFile; with suspendProgress
        /// the image is sent only as far as SetAllowedPercentage allows.
        /// </summary>
        public Task StartDeviceFirmwareUpdate(Guid id, bool suspendProgress)
        {
            _suspendProgress = suspendProgress;
            return UpdateBootloader(id);
        }

        /// <summary>
        /// Updates the timer with the file at dfuFilePath (on the server too a path: the folder of the setting
        /// FirmwareListPath): a running timer is put in bootloader mode first. FirmwareUpdateProgress tells the steps and
        /// the confirmed bytes, FirmwareUpdateComplete or FirmwareUpdateFailed the end.
        /// </summary>
        public async Task StartDeviceFirmwareUpdate(Guid id, string dfuFilePath, bool fromServer, bool timerInBootloader)
        {
            _suspendProgress = false;
            DfuProgress(0, fromServer ? "frmUpDownloadfile" : "frmUpStartAppUp");
            if (!await InitFirmwareUpdateFile(dfuFilePath))
            {
                DfuFailed("frmUpFileNotValid");
                return;
            }

            if (!timerInBootloader)
            {
                if (!_service.IsConnectedTo(id))
                {
                    await _service.ConnectToDevice(id);
                }

                await _service.WriteCharacteristic(DfuCommand(id, AConnectionProtocol.DFUControlPoint, DFU_START, DFU_APPLICATION));
            }

            DfuProgress(0, "frmUpSearchBtload");
            _bootloaderId = await _service.WaitForUpdateService(id);
            await UpdateBootloader(_bootloaderId);
        }

        /// <summary>
        /// Forgets the update file and the cached packet characteristic.
        /// </summary>
        public void CleanUpFirmwareUpdate()
        {
            _dfuImage = _dfuInit = null;
            _allowedPercentage = 0;
            _service.CharacteristicValueChanged -= OnDfuValueChanged;
            _service.Refresh();
        }

        /// <summary>
        /// Stops a running update before its next packet.
        /// </summary>
        public void CancelUpdate()
        {
            _updateCancelled = true;
        }

        /// <summary>
        /// Has the bootloader start the new firmware: it leaves bootloader mode.
        /// </summary>
        public void RestartDeviceAfterFirmwareUpdate()
        {
            _service.WriteCharacteristic(DfuCommand(_bootloaderId, AConnectionProtocol.DFUControlPoint, DFU_ACTIVATE));
        }

        /// <summary>
        /// The timer type that the bootloader tells, -1 when unread.
        /// </summary>
        public async Task<int> FWUpdateReadTimerType(Guid id)
        {
            var data = await _service.ReadBootloaderTimerTypeCharacteristic(id);
            return data?.Length > 0 ? data[0] : -1;
        }

        private async Task UpdateBootloader(Guid id)
        {
            _updateCancelled = false;
            var image = _dfuImage;
            if (id == Guid.Empty || image == null)
            {
                DfuFailed(id == Guid.Empty ? "frmUpNoBtload" : "frmUpFileNotValid");
                return;
            }

            _service.Refresh();
            _service.CharacteristicValueChanged -= OnDfuValueChanged;
            _service.CharacteristicValueChanged += OnDfuValueChanged;
            await _service.EnableValueChanged(id, AConnectionProtocol.FirmwareUpdateService, AConnectionProtocol.DFUControlPoint.UUID);
            DfuProgress(0, "frmUpImgSize");
            if (!await DfuRequest(id, new byte[8].Concat(BitConverter.GetBytes(image.Length)).ToArray(), DFU_START, DFU_APPLICATION))
            {
                DfuFailed("frmUpNoNotification");
                return;
            }

            DfuProgress(0, "frmUpSendInit");
            if (!await DfuRequest(id, _dfuInit, DFU_INIT))
            {
                DfuFailed("frmUpFileNotValid");
                return;
            }

            await _service.WriteCharacteristic(DfuCommand(id, AConnectionProtocol.DFUControlPoint,
                new[] { DFU_RECEIPT_REQUEST }.Concat(BitConverter.GetBytes((ushort)DFU_RECEIPT_INTERVAL)).ToArray()));
            var received = DfuResponse();
            await _service.WriteCharacteristic(DfuCommand(id, AConnectionProtocol.DFUControlPoint, DFU_RECEIVE));
            var size = AConnectionProtocol.DFUPacket.Bytes;
            for (var offset = 0; offset < image.Length; offset += size)
            {
                while (_suspendProgress && !_updateCancelled && offset * 100L / image.Length >= _allowedPercentage)
                {
                    await Task.Delay(100);
                }

                if (_updateCancelled || !await _service.WriteCharacteristic(DfuCommand(id, AConnectionProtocol.DFUPacket, image.Skip(offset).Take(size).ToArray())))
                {
                    DfuFailed("frmUpLostCon");
                    return;
                }
            }

            if (!DfuSucceeded(await received, DFU_RECEIVE))
            {
                DfuFailed("frmUpNoNotification");
                return;
            }

            DfuProgress(image.Length, "frmUpValidate");
            if (!await DfuRequest(id, null, DFU_VALIDATE))
            {
                DfuFailed("frmUpFileNotValid");
                return;
            }

            DfuProgress(image.Length, "frmUpRestart");
            RestartDeviceAfterFirmwareUpdate();
            _service.CharacteristicValueChanged -= OnDfuValueChanged;
            DfuProgress(image.Length, "frmUpSuccess");
            FirmwareUpdateComplete?.Invoke(this, new FirmwareUpdateCompleteEventArgs(true));
        }

        /// <summary>
        /// Writes the command to DFUControlPoint and the packet (if any) to DFUPacket; true when the bootloader answers the
        /// command with success.
        /// </summary>
        private async Task<bool> DfuRequest(Guid id, byte[] packet, params byte[] command)
        {
            var response = DfuResponse();
            var written = await _service.WriteCharacteristic(DfuCommand(id, AConnectionProtocol.DFUControlPoint, command))
                && (packet == null || await _service.WriteCharacteristic(DfuCommand(id, AConnectionProtocol.DFUPacket, packet)));
            return written && DfuSucceeded(await response, command[0]);
        }

        /// <summary>
        /// The bootloader's next answer, null after DFU_TIMEOUT.
        /// </summary>
        private async Task<byte[]> DfuResponse()
        {
            _dfuResponse = new TaskCompletionSource<byte[]>();
            var response = _dfuResponse.Task;
            return await Task.WhenAny(response, Task.Delay(DFU_TIMEOUT)) == response ? response.Result : null;
        }

        private static bool DfuSucceeded(byte[] response, byte operation)
        {
            return response?.Length >= 3 && response[1] == operation && response[2] == DFU_SUCCESS;
        }

        private void OnDfuValueChanged(object sender, GattValueUpdatedEventArgs e)
        {
            if (e.CharacteristicUUID != AConnectionProtocol.DFUControlPoint.UUID || e.Value == null || e.Value.Length < 3)
            {
                return;
            }

            if (e.Value[0] == DFU_RECEIPT && e.Value.Length >= 5)
            {
                DfuProgress(BitConverter.ToInt32(e.Value, 1), "frmUpUpdatingApp");
            }
            else if (e.Value[0] == DFU_RESPONSE)
            {
                _dfuResponse?.TrySetResult(e.Value);
            }
        }

        private ICharacteristicWriteCommand DfuCommand(Guid id, Characteristic characteristic, params byte[] data)
        {
            return new CharacteristicWriteCommand
            {
                Id = id, ServiceUUID = AConnectionProtocol.FirmwareUpdateService, CharacteristicUUID = characteristic.UUID, Data = data
            };
        }

        private void DfuProgress(int confirmedBytes, string message)
        {
            FirmwareUpdateProgress?.Invoke(this, new FirmwareUpdateProgressEventArgs(confirmedBytes, _dfuImage?.Length ?? 0, message, false));
        }

        /// <summary>
        /// Tells the failure: its message (a stop when the update runs beside the gateway's), then FirmwareUpdateFailed.
        /// </summary>
        private void DfuFailed(string message)
        {
            Logger.Write(Level.Error, $"{nameof(BluetoothConnectionNew)}->{nameof(StartDeviceFirmwareUpdate)}: {message}");
            _service.CharacteristicValueChanged -= OnDfuValueChanged;
            FirmwareUpdateProgress?.Invoke(this, new FirmwareUpdateProgressEventArgs(0, 0, message, _suspendProgress));
            FirmwareUpdateFailed?.Invoke(this, EventArgs.Empty);
        }

        private static byte[] ZipEntry(ZipArchive zip, string extension)
        {
            var entry = zip.Entries.FirstOrDefault(x => x.Name.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                return new byte[0];
            }

            using (var stream = new System.IO.MemoryStream())
            {
                entry.Open().CopyTo(stream);
                return stream.ToArray();
            }
        }
    }
}
