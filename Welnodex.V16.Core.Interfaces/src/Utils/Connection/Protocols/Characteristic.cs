/*
 * Describes one GATT characteristic by UUID and byte size, tagged with either a CharacteristicType
 * or a FirmwareCharacteristicType.
 */
using System;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols
{
    public class Characteristic
    {
        public Characteristic(CharacteristicType type)
        {
            Type = type;
            FirmwareCharacteristicTypes = FirmwareCharacteristicType.None;
        }

        /// <summary>
        /// Sets Type to AstroCorrection, so a firmware entry in a list also matches a
        /// CharacteristicType lookup for AstroCorrection.
        /// </summary>
        public Characteristic(FirmwareCharacteristicType type)
        {
            Type = CharacteristicType.AstroCorrection;
            FirmwareCharacteristicTypes = type;
        }

        public CharacteristicType Type { get; set; }

        public FirmwareCharacteristicType FirmwareCharacteristicTypes { get; set; }

        public int Bytes { get; set; }

        public Guid UUID { get; set; }
    }
}
