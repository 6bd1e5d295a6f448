using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using System;
using System.Xml.Linq;

namespace Welnodex.V16.Core.Interfaces.Devices
{
    /// <summary>
    /// Interface to let an object be a typical heating timer
    /// </summary>
    public interface ITimer : ITalentoDevice
    {
        /// <summary>
        /// Gets or sets the timer name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the timer device id
        /// </summary>
        Guid TimerID { get; set; }

        /// <summary>
        /// Gets the distinct id for the internal type detection
        /// </summary>
        int TypeID { get; }

        /// <summary>
        /// Gets or sets the timestamp the last time the timer was modified at app level (programming etc.)
        /// </summary>
        long LastModified { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the last transmission to the live timer
        /// </summary>
        long LastTransmitted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer is online
        /// </summary>
        bool OnlineState { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ITimerProgram"/>
        /// </summary>
        ITimerProgram TimerProgram { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ITimerProperties"/>
        /// </summary>
        ITimerProperties TimerProperties { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ITimerSettings"/>
        /// </summary>
        ITimerSettings TimerSettings { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the timer
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is time of template.
        /// Can only be TRUE of the timer got imported from a file!
        /// </summary>
        bool IsTimerTemplate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is  LTimer
        /// </summary>
        bool IsLanTimer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer is a Talento 15/25 CE2 LAN
        /// </summary>
        bool IsCE2 { get; set; }

        /// <summary>
        /// Gets or sets the systemcount of this timer
        /// </summary>
        int SystemCount { get; set; }

        /// <summary>
        /// Gets or sets the pincode
        /// </summary>
        string Pin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer should use the new ble pin handling
        /// </summary>
        bool UseNewPinHandling { get; set; }

        /// <summary>
        /// Property for distinct pin handling via "old" ERR respond package or "new" ERR respond package (since v2.6.0.2253)
        /// </summary>
        int RotationCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a pincode is set
        /// </summary>
        bool IsPinProtected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the pin is stored
        /// so no dialog is needed to ask for the pin at first connecting
        /// </summary>
        bool IsPinStored { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this timer was obtained
        /// by bluetooth scan
        /// </summary>
        bool IsFromStatus { get; set; }

        /// <summary>
        /// Gets a value indicating if the timer is in bootloader mode
        /// </summary>
        bool IsBootloaderActive { get;}

        /// <summary>
        /// Gets or sets a value indicating if it is necessary to update the firmware
        /// </summary>
        bool IsDeviceUpToDate { get; set; }

        /// <summary>
        /// bootloader Character or null
        /// </summary>
        string BootloaderVersion { get; set; }

        /// <summary>
        /// Derived status of the timer (online, offline, template or LAN). It is read-only, so it
        /// follows other flags instead of being set directly.
        /// </summary>
        TimerStatus TimerStatus { get; }

        /// <summary>
        /// Writes all content to a xml element
        /// </summary>
        XElement ToXml();

        /// <summary>
        /// Reads all content from a xml element
        /// </summary>
        ITimer FromXml(string xmlContent);

        /// <summary>
        /// Makes a full copy of the timer
        /// </summary>
        /// <returns>The copied instance of <see cref="ITimer"/></returns>
        ITimer Clone();

        /// <summary>
        /// Clone the timer as a template
        /// </summary>
        ITimer CloneTimerAsTemplate();

        /// <summary>
        /// Updates the settings of the provided timer template
        /// </summary>
        void ApplyTimerTemplate(ITimer timer);

        /// <summary>
        /// Overrides the current settings by settings from the new
        /// parameter object
        /// </summary>
        void OverrideSettings(ITimer newTimer);

    }
}
