using System;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// One GATT write: device, service, characteristic and bytes.
    /// </summary>
    public class CharacteristicWriteCommand : ICharacteristicWriteCommand
    {
        /// <summary>Device id.</summary>
        public Guid Id { get; set; }

        /// <summary>Device address.</summary>
        public string BluetoothAddress { get; set; }

        /// <summary>Service to write to.</summary>
        public Guid ServiceUUID { get; set; }

        /// <summary>Characteristic to write to.</summary>
        public Guid CharacteristicUUID { get; set; }

        /// <summary>Bytes to write.</summary>
        public byte[] Data { get; set; }
    }
}
