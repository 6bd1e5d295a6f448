namespace Welnodex.V16.Core.Interfaces.Enums
{
    /// <summary>
    /// Protocol ids of the BLE characteristics. The numbers are wire values, so never renumber
    /// them. Several ids are shared: ChannelName and Characteristic are both 0x12, and
    /// AstroCorrection and ConstCharacteristicType are both 0x22. Lookup by value therefore returns
    /// only one of each pair.
    /// </summary>
    public enum CharacteristicType
    { 
        // Standard BLE

        /// <summary>
        /// Vendor specific, not registered characteristic
        /// </summary>
        VendorUnregistered = 0,

        /// <summary>
        /// Vendor specific, registered characteristic
        /// </summary>
        VendorRegistered = 0x1a,

        /// <summary>
        /// Serial number, only readable via BLE
        /// </summary>
        SerialNumber = 0x01,

        /// <summary>
        /// Device name, r/w
        /// </summary>
        DeviceName = 0x16,

        /// <summary>
        /// Displaylight time, r/w
        /// </summary>
        DisplaylightTime = 0x02,

        /// <summary>
        /// Used Memory, r/w
        /// </summary>
        UsedMemory = 0x03,

        /// <summary>
        /// Channel Id, r/w
        /// </summary>
        ChannelId = 0x04,

        /// <summary>
        /// Total hour counter, r/w
        /// </summary>
        TotalHourCounter = 0x05,

        /// <summary>
        /// Service hour counter desired value, r/w
        /// </summary>
        ServiceHourCounterDesiredValue = 0x06,

        /// <summary>
        /// Service counter actual value, r/w
        /// </summary>
        ServiceHourCounterActual = 0x07,
        /// <summary>
        /// Channel state, r/w
        /// </summary>
        ChannelState = 0x08,
        /// <summary>
        /// Channel name, r/w
        /// </summary>
        ChannelName = 0x12,

        /// <summary>
        /// Available Channels, r/w
        /// </summary>
        AvailableChannels = 0x1b,

        /// <summary>
        /// Daylight saving time, r/w
        /// </summary>
        DaylightSavingTime = 0x09,

        /// <summary>
        /// Extension channel ids, r/w
        /// </summary>
        Extensions = 0x1c,

        /// <summary>
        /// Time, r/w
        /// </summary>
        Time = 0x10,

        /// <summary>
        /// Time zone offset, r/w
        /// </summary>
        TimeZoneOffset = 0x13,

        /// <summary>
        /// TimeFormat, r/w
        /// </summary>
        TimeFormat = 0x14,

        /// <summary>
        /// First day of week, r/w
        /// </summary>
        FirstDayOfWeek = 0x15,

        /// <summary>
        /// Gps, r/w
        /// </summary>
        Gps = 0x0f,

        /// <summary>
        /// Version EEPROM type, only readable via BLE
        /// </summary>
        VersionEEPROMType = 0x11,

        /// <summary>
        /// Same value as ChannelName.
        /// </summary>
        Characteristic = 0x12,
        /// <summary>
        /// Vendor PIN
        /// </summary>
        Pin = 0x17,

        /// <summary>
        /// Display language
        /// </summary>
        Language = 0x19,

        /// <summary>
        /// astro
        /// </summary>
        AstroCorrection = 0x22,

        // legacy

        /// <summary>
        /// Direction, r/w
        /// </summary>
        Direction = 0x0B,

        /// <summary>
        /// PackageCount
        /// </summary>
        PackageCount = 0x0C,

        /// <summary>
        /// PackageCounter
        /// </summary>
        PackageCounter = 0x0D,

        /// <summary>
        /// ContentBuffer for timer program, timer template and time settings, r/w
        /// </summary>
        ContentBuffer = 0x0E,
        /// <summary>
        /// device Id
        /// </summary>
        DeviceId = 0x21,
        /// <summary>
        /// Same value as AstroCorrection.
        /// </summary>
        ConstCharacteristicType = 0x22
    }
}
