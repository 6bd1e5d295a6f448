using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// What a timer type can do: channels, memory, program limits and features.
    /// </summary>
    public class TimerProperties : ITimerProperties
    {
        /// <summary>Number of channels.</summary>
        public int ChannelCount { get; set; }

        /// <summary>Name of the timer type.</summary>
        public string TimerTypeName { get; set; }

        /// <summary>Timer family.</summary>
        public TimerType TimerType { get; set; }

        /// <summary>OEM timer type.</summary>
        public OemTimerType OemTimerType { get; set; }

        /// <summary>Impulse, cycle and random commands are allowed.</summary>
        public bool AdvancedMode { get; set; }

        /// <summary>Astro commands are allowed.</summary>
        public bool Astro { get; set; }

        /// <summary>Memory spaces of the timer.</summary>
        public int MemorySpaces { get; set; }

        /// <summary>Most programs in total.</summary>
        public int MaxTotalNumberOfPrograms { get; set; }

        /// <summary>Most programs with date ranges.</summary>
        public int MaxNumberProgramsWithDate { get; set; }

        /// <summary>Most channel extension modules.</summary>
        public int MaxChannelExtensions { get; set; }

        /// <summary>The timer has Bluetooth.</summary>
        public bool Bluetooth { get; set; }

        /// <summary>Firmware version.</summary>
        public int FirmwareVersion { get; set; }

        /// <summary>Model name.</summary>
        public string ModelName { get; set; }

        /// <summary>Manufacturer.</summary>
        public string Manufacturer { get; set; }

        /// <summary>OEM version the type belongs to.</summary>
        public OEMVersion OEMVersion { get; set; }

        /// <summary>A copy of the properties.</summary>
        public ITimerProperties Clone()
        {
            return (ITimerProperties)MemberwiseClone();
        }

        /// <summary>True when every value is the same.</summary>
        public bool IsEqual(ITimerProperties other)
        {
            return other != null && ToXml(this).ToString() == ToXml(other).ToString();
        }

        internal static XElement ToXml(ITimerProperties p)
        {
            return p == null ? null : new XElement(nameof(TimerProperties), XmlHelper.A("ChannelCount", p.ChannelCount),
                XmlHelper.A("TimerTypeName", p.TimerTypeName), XmlHelper.A("TimerType", (int)p.TimerType),
                XmlHelper.A("OemTimerType", (int)p.OemTimerType), XmlHelper.A("AdvancedMode", p.AdvancedMode), XmlHelper.A("Astro", p.Astro),
                XmlHelper.A("MemorySpaces", p.MemorySpaces), XmlHelper.A("MaxTotalNumberOfPrograms", p.MaxTotalNumberOfPrograms),
                XmlHelper.A("MaxNumberProgramsWithDate", p.MaxNumberProgramsWithDate), XmlHelper.A("MaxChannelExtensions", p.MaxChannelExtensions),
                XmlHelper.A("Bluetooth", p.Bluetooth), XmlHelper.A("FirmwareVersion", p.FirmwareVersion), XmlHelper.A("ModelName", p.ModelName),
                XmlHelper.A("Manufacturer", p.Manufacturer), XmlHelper.A("OEMVersion", (int)p.OEMVersion));
        }

        internal static TimerProperties FromXml(XElement e)
        {
            return e == null ? null : new TimerProperties
            {
                ChannelCount = e.I("ChannelCount"), TimerTypeName = e.S("TimerTypeName"), TimerType = (TimerType)e.I("TimerType"),
                OemTimerType = (OemTimerType)e.I("OemTimerType"), AdvancedMode = e.B("AdvancedMode"), Astro = e.B("Astro"),
                MemorySpaces = e.I("MemorySpaces"), MaxTotalNumberOfPrograms = e.I("MaxTotalNumberOfPrograms"),
                MaxNumberProgramsWithDate = e.I("MaxNumberProgramsWithDate"), MaxChannelExtensions = e.I("MaxChannelExtensions"),
                Bluetooth = e.B("Bluetooth"), FirmwareVersion = e.I("FirmwareVersion"), ModelName = e.S("ModelName"),
                Manufacturer = e.S("Manufacturer"), OEMVersion = (OEMVersion)e.I("OEMVersion")
            };
        }
    }
}
