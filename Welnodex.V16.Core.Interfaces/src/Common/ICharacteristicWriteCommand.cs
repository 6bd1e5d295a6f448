/*
 * Describes one write: the target device by Id or BluetoothAddress, the service and characteristic
 * UUIDs, and the bytes.
 */
using System;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface ICharacteristicWriteCommand
  {
    Guid Id { get; set; }

    string BluetoothAddress { get; set; }

    Guid ServiceUUID { get; set; }

    Guid CharacteristicUUID { get; set; }

    byte[] Data { get; set; }
  }
}
