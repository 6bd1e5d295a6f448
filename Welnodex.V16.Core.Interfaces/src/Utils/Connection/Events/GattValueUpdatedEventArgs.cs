/*
 * Event data pairing the UUID of a GATT characteristic with the byte array value reported for it,
 * both set once at construction.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class GattValueUpdatedEventArgs : EventArgs
    {
        public GattValueUpdatedEventArgs(Guid characteristicUUID, byte[] value)
        {
            CharacteristicUUID = characteristicUUID;
            Value = value;
        }

        public Guid CharacteristicUUID { get; }

        public byte[] Value { get; }

    }
}
