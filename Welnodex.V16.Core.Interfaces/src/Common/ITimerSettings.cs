using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Interface to let a <see cref="ITimer"/> object have all its settings
    /// </summary>
    public interface ITimerSettings
    {
        /// <summary>
        /// Gets or sets the daylight saving time mode
        /// </summary>
        DaylightSavingTime DaylightSavingTime { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ICustomerInfo"/>
        /// </summary>
        ICustomerInfo CustomerInfo { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ITimeZone"/>
        /// </summary>
        ITimeZone TimeZone { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="CultureInfo"/> language
        /// </summary>
        CultureInfo Language { get; set; }

        /// <summary>
        /// Gets or sets the first day of the week
        /// </summary>
        int FirstDayOfWeek { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="GeoPoint"/>
        /// </summary>
        GeoPoint Gps { get; set; }

        /// <summary>
        /// Gets or sets the list of <see cref="IChannel"/> for the timer. Will be appended
        /// by any <see cref="IChannelExtension"/> automatically.
        /// </summary>
        ObservableCollection<IChannel> TimerChannels { get; set; }

        /// <summary>
        /// Gets the list of <see cref="IChannel"/> for the whole system.
        /// Gets updated at <see cref="UpdateChannels"/>.
        /// </summary>
        ObservableCollection<IChannel> Channels { get; }

        /// <summary>
        /// Gets or sets the list of <see cref="IChannelExtension"/>
        /// </summary>
        List<IExtension> Extensions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer is configurated with 24hour mode
        /// </summary>
        bool Time24hMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether astro is enabled
        /// </summary>
        bool IsAstroActive { get; set; }

        /// <summary>
        /// Gets or sets the displaylight time value
        /// </summary>
        int DisplayLight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer uses the time sync with the tablet
        /// </summary>
        bool TimeSync { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the timer settings have changed
        /// </summary>
        bool HasChanged { get; set; }

        /// <summary>
        /// Makes a full copy of the whole settings object
        /// </summary>
        /// <returns>The copied instance of <see cref="ITimerSettings"/></returns>
        ITimerSettings Clone();

        /// <summary>
        /// Copies all the settings from one instance into another (except extension settings)
        /// </summary>
        /// <param name="timerSettings">The source instance of <see cref="ITimerSettings"/></param>
        void CopyFrom(ITimerSettings timerSettings);

        /// <summary>
        /// Updates the list of all available timer extension channels. Note that this does
        /// not connect to any device!
        /// </summary>
        void UpdateChannels();

        /// <summary>
        /// Overwrites the matching settings with values held by a LAN gateway. It sits next to
        /// CopyFrom because gateway-backed timers take their settings from the gateway instead of
        /// from a Bluetooth read.
        /// </summary>
        void UpdateSettingsFromLanGateway(ILanGatewaySettings lanGatewaySettings);
    }
}
