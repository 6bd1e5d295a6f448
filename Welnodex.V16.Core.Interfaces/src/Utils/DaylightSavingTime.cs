using System;

namespace Welnodex.V16.Core.Interfaces.Utils
{
    /// <summary>
    /// The daylight saving rule of a timer or gateway. The fixed dates are used by the manual modes.
    /// </summary>
    public class DaylightSavingTime
    {
        public DaylightSavingTimeMode Mode { get; set; }

        public DateTime FixedDateSummer { get; set; }

        public DateTime FixedDateWinter { get; set; }
    }
}
