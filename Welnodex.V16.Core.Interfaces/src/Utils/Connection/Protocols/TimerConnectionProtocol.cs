/*
 * Connection protocol for a timer device, using service codes 0000 for config and 000A for memory
 * between the shared prefix and postfix. Its constructor only forwards prefix and postfix; the
 * base constructor then calls FillCharacteristicList, so the list is complete once construction
 * returns.
 */
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols
{
    public class TimerConnectionProtocol : AConnectionProtocol
    {
        private const string CONFIG_STRING = "0000";
        private const string MEMORY_STRING = "000A";

        public TimerConnectionProtocol(string prefix, string postfix) : base(prefix, postfix, CONFIG_STRING, MEMORY_STRING)
        {
        }

        /// <summary>
        /// Adds 26 characteristics, each type once and each with a byte size in
        /// CharacteristicByteSize, so GetCharacteristic finds exactly that entry. Each UUID is the
        /// prefix, the low four hex digits of the type's enum value, a hyphen and the postfix.
        /// UsedMemory is the only sized type left out, so
        /// GetCharacteristic(CharacteristicType.UsedMemory) throws.
        /// </summary>
        public override void FillCharacteristicList()
        {
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.DeviceName));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.SerialNumber));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.DisplaylightTime));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ChannelId));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.TotalHourCounter));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ServiceHourCounterDesiredValue));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ServiceHourCounterActual));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ChannelState));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ChannelName));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.AvailableChannels));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.DaylightSavingTime));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.Extensions));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.Time));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.TimeZoneOffset));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.TimeFormat));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.AstroCorrection));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.FirstDayOfWeek));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.Gps));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.VersionEEPROMType));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.Pin));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.Language));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.DeviceId));
            // Direction takes 1 byte, PackageCount and PackageCounter 2 each, and ContentBuffer
            // 14, all read from CharacteristicByteSize.
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.Direction));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.PackageCount));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.PackageCounter));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ContentBuffer));
        }
    }
}
