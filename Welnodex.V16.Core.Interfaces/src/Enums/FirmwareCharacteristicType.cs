namespace Welnodex.V16.Core.Interfaces.Enums
{
    /// <summary>
    /// Firmware update ids. The trailing comments mark that only the last two digits vary.
    /// </summary>
    public enum FirmwareCharacteristicType
    {
        /// <summary>
        /// Firmware update service.
        /// </summary>
        DeviceFirmwareUpdateService = 0x5FA,   // last 2 rolling
        /// <summary>
        /// Control point of the update service.
        /// </summary>
        DFUControlPoint = 0x5FB,   // last 2 rolling
        /// <summary>
        /// Data packets of the firmware image.
        /// </summary>
        DFUPacket = 0x5FC,   // last 2 rolling
        /// <summary>
        /// Version of the update service.
        /// </summary>
        DFUVersion = 0x5FE,   // last 2 rolling
        /// <summary>
        /// Timer type as read during the update, see FWUpdateReadTimerType.
        /// </summary>
        TimerType = 0x600,   // last 2 rolling
        /// <summary>
        /// No firmware characteristic.
        /// </summary>
        None = 0x00
    }
}
