/*
 * Describes the GATT layout of one kind of device connection: service GUIDs, a list of
 * characteristics with byte sizes and UUIDs, and shared protocol constants. The constructor stores
 * a prefix and postfix, derives the config, memory and vendor GUIDs by placing a four-hex-digit
 * code between them, then calls the abstract FillCharacteristicList, where subclasses append
 * entries built by GetCharacteristicByType. Callers then look entries up through the two
 * GetCharacteristic overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols
{
    public abstract class AConnectionProtocol : IConnectionProtocol
    {
        /// <summary>
        /// Fixed firmware-update UUIDs that, unlike the derived GUIDs, ignore prefix and postfix;
        /// each DFU characteristic is declared as 16 bytes.
        /// </summary>
        public static Guid FirmwareUpdateService = Guid.Parse("00001530-1212-efde-1523-785feabcd123");

        public static Characteristic DFUControlPoint = new Characteristic(FirmwareCharacteristicType.DFUControlPoint)
        { Bytes = 16, UUID = Guid.Parse("00001531-1212-efde-1523-785feabcd123") };

        public static Characteristic DFUPacket = new Characteristic(FirmwareCharacteristicType.DFUPacket)
        { Bytes = 16, UUID = Guid.Parse("00001532-1212-efde-1523-785feabcd123") };

        public static Characteristic DFUVersion = new Characteristic(FirmwareCharacteristicType.DFUVersion)
        { Bytes = 16, UUID = Guid.Parse("00001534-1212-efde-1523-785feabcd123") };

        public static Characteristic TimerType = new Characteristic(FirmwareCharacteristicType.TimerType)
        { Bytes = 16, UUID = Guid.Parse("00001536-1212-efde-1523-785feabcd123") };

        public static readonly byte DirectionRead = 0;

        public static readonly byte DirectionWrite = 1;

        /// <summary>
        /// Type codes sit in bits 2 and 3: ProgramHeaderType 0, DateRangeType 1 &lt;&lt; 2 = 4,
        /// TimeCommandType 1 &lt;&lt; 3 = 8, ChannelNameType 3 &lt;&lt; 2 = 12.
        /// </summary>
        public static readonly byte ProgramHeaderType = 0;

        public static readonly byte DateRangeType = 1 << 2;

        public static readonly byte TimeCommandType = 1 << 3;

        public static readonly byte ChannelNameType = 3 << 2;

        public static readonly byte WildcardValue = 0xFF;

        public static readonly int DateRangeYearOffset = 1900;

        public static readonly int ProgramHeaderNameLength = 11;

        public static readonly int ChannelNameLength = 11;

        public static readonly int DeviceNameLength = 16;

        public static readonly byte PinRequired = 0x55;

        public static readonly byte PinSuccessful = 1;

        public static readonly byte PinFailed = 0;

        /// <summary>
        /// Built once with the type; a CharacteristicType without an entry here yields a null
        /// characteristic from GetCharacteristicByType.
        /// </summary>
        public static Dictionary<CharacteristicType, int> CharacteristicByteSize = GetCharacteristicByteSizes();

        public List<Characteristic> Characteristics { get; }

        /// <summary>
        /// Throws a plain Exception naming the type and the concrete protocol class when no entry
        /// matches; otherwise returns the first match, so a duplicate added later is never
        /// returned.
        /// </summary>
        public Characteristic GetCharacteristic(CharacteristicType type)
        {
            if (!Characteristics.Any(x => x.Type.Equals(type)))
            {
                throw new Exception($"{nameof(AConnectionProtocol)}->{nameof(GetCharacteristic)}: Unknown Characteristic Type '{type}' in ConnectionProtocol '{GetType().Name}'");
            }
            else
            {
                return Characteristics.FirstOrDefault(x => x.Type == type);
            }
        }

        /// <summary>
        /// Returns null when nothing matches. Entries made by GetCharacteristicByType carry
        /// FirmwareCharacteristicType.None, so asking for None returns the first of them.
        /// </summary>
        public Characteristic GetCharacteristic(FirmwareCharacteristicType type)
        {
            return Characteristics.FirstOrDefault(x => x.FirmwareCharacteristicTypes == type);
        }

        /// <summary>
        /// Order matters: prefix and postfix must be set before any GUID is derived, and
        /// Characteristics must exist before FillCharacteristicList adds to it. That override runs
        /// before any derived constructor body, so it can rely only on constants and field
        /// initializers.
        /// </summary>
        protected AConnectionProtocol(string prefix, string postfix, string configString, string memoryString)
        {
            CharacteristicPrefix = prefix;
            CharacteristicPostfix = postfix;
            ConfigService = GetGuidByString(configString);
            MemoryService = GetGuidByString(memoryString);

            VendorUnregisterd = GetGuidByType(CharacteristicType.VendorUnregistered);
            VendorRegistered = GetGuidByType(CharacteristicType.VendorRegistered);
            Characteristics = new List<Characteristic>();
            FillCharacteristicList();
        }

        public Guid VendorUnregisterd { get; }

        public Guid VendorRegistered { get; }

        public Guid ConfigService { get; protected set; }

        public Guid MemoryService { get; protected set; }

        private string CharacteristicPostfix { get; }

        private string CharacteristicPrefix { get; }

        public abstract void FillCharacteristicList();

        private static Dictionary<CharacteristicType, int> GetCharacteristicByteSizes()
        {
            return new Dictionary<CharacteristicType, int>()
            {
                { CharacteristicType.DeviceName, 16},
                { CharacteristicType.SerialNumber, 9},
                { CharacteristicType.DisplaylightTime, 1},
                { CharacteristicType.UsedMemory, 4},
                { CharacteristicType.ChannelId, 1},
                { CharacteristicType.TotalHourCounter, 4},
                { CharacteristicType.ServiceHourCounterDesiredValue, 4},
                { CharacteristicType.ServiceHourCounterActual, 4},
                { CharacteristicType.ChannelState, 1},
                { CharacteristicType.ChannelName, 11},
                { CharacteristicType.DaylightSavingTime, 5},
                { CharacteristicType.Extensions, 42},
                { CharacteristicType.Time, 4},
                { CharacteristicType.TimeZoneOffset, 4},
                { CharacteristicType.TimeFormat, 1},
                { CharacteristicType.FirstDayOfWeek, 1},
                { CharacteristicType.Gps, 4},
                { CharacteristicType.VersionEEPROMType, 12},
                { CharacteristicType.Pin, 4},
                { CharacteristicType.Language, 1},
                { CharacteristicType.AvailableChannels, 1},
                { CharacteristicType.Direction, 1},
                { CharacteristicType.PackageCount, 2},
                { CharacteristicType.PackageCounter, 2},
                { CharacteristicType.ContentBuffer, 14},
                { CharacteristicType.DeviceId, 8},
                { CharacteristicType.AstroCorrection, 1}
            };
        }

        private void FillDfuCharacteristicsList()
        {
        }

        private Guid GetGuidByType(CharacteristicType type)
        {
            return GetGuidByString(GetCharacteristicUUIDByType(type));
        }

        /// <summary>
        /// Concatenates prefix, a four-character code, a hyphen and the postfix; if the result is
        /// not a valid Guid string, Guid.Parse throws FormatException, which escapes the
        /// constructor.
        /// </summary>
        protected Guid GetGuidByString(string str)
        {
            return Guid.Parse(CharacteristicPrefix + str + "-" + CharacteristicPostfix);
        }

        /// <summary>
        /// Any failure, a missing byte size or an unparsable UUID, is caught and turned into null,
        /// which subclasses add to Characteristics unchanged.
        /// </summary>
        protected Characteristic GetCharacteristicByType(CharacteristicType type)
        {
            try
            {
                return new Characteristic(type)
                {
                    Bytes = CharacteristicByteSize[type],
                    UUID = GetGuidByType(type)
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Enum format "X" prints the value as hexadecimal, eight digits for an int-based enum;
        /// Substring(4) keeps the low four, so 0x00012A05 gives "2A05".
        /// </summary>
        private string GetCharacteristicUUIDByType(CharacteristicType type)
        {
            return type.ToString("X").Substring(4);
        }
    }
}
