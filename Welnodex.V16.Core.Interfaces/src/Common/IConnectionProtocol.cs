/*
 * Declares the layout a connection protocol works with: two service ids plus a list of
 * characteristics, which FillCharacteristicList populates and GetCharacteristic queries.
 */
using System;
using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface IConnectionProtocol
    {
        #region Services
        Guid ConfigService { get; }
        Guid MemoryService { get; }
        #endregion

        #region characteristics
        List<Characteristic> Characteristics { get; }
        #endregion

        void FillCharacteristicList();
        /// <summary>
        /// The two overloads select a characteristic by either a regular or a firmware
        /// characteristic type.
        /// </summary>
        Characteristic GetCharacteristic(CharacteristicType type);
        Characteristic GetCharacteristic(FirmwareCharacteristicType type);
    }
}
