/*
 * Connection protocol for a channel extension, using service codes 001A for config and 000A for
 * memory between the shared prefix and postfix.
 */
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols
{
    public class ChannelExtensionConnectionProtocol : AConnectionProtocol
    {
        private const string CONFIG_STRING = "001A";
        private const string MEMORY_STRING = "000A";

        public ChannelExtensionConnectionProtocol(string prefix, string postfix) : base(prefix, postfix, CONFIG_STRING, MEMORY_STRING)
        {
        }

        /// <summary>
        /// Runs from the base constructor and adds six characteristics, all with byte sizes in
        /// CharacteristicByteSize; looking up any other type, such as DeviceName, makes
        /// GetCharacteristic throw.
        /// </summary>
        public override void FillCharacteristicList()
        {
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ChannelId));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ChannelState));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.ChannelName));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.Pin));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.DeviceId));
            Characteristics.Add(GetCharacteristicByType(CharacteristicType.VersionEEPROMType));
        }
    }
}
