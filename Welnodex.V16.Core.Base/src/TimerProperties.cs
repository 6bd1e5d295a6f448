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
            return p == null ? null : new XElement(nameof(TimerProperties), XmlHelper.Attr("ChannelCount", p.ChannelCount),
                XmlHelper.Attr("TimerTypeName", p.TimerTypeName), XmlHelper.Attr("TimerType", (int)p.TimerType),
                XmlHelper.Attr("OemTimerType", (int)p.OemTimerType), XmlHelper.Attr("AdvancedMode", p.AdvancedMode), XmlHelper.Attr("Astro", p.Astro),
                XmlHelper.Attr("MemorySpaces", p.MemorySpaces), XmlHelper.Attr("MaxTotalNumberOfPrograms", p.MaxTotalNumberOfPrograms),
                XmlHelper.Attr("MaxNumberProgramsWithDate", p.MaxNumberProgramsWithDate), XmlHelper.Attr("MaxChannelExtensions", p.MaxChannelExtensions),
                XmlHelper.Attr("Bluetooth", p.Bluetooth), XmlHelper.Attr("FirmwareVersion", p.FirmwareVersion), XmlHelper.Attr("ModelName", p.ModelName),
                XmlHelper.Attr("Manufacturer", p.Manufacturer), XmlHelper.Attr("OEMVersion", (int)p.OEMVersion));
        }

        internal static TimerProperties FromXml(XElement e)
        {
            return e == null ? null : new TimerProperties
            {
                ChannelCount = e.ReadInt("ChannelCount"), TimerTypeName = e.ReadString("TimerTypeName"), TimerType = (TimerType)e.ReadInt("TimerType"),
                OemTimerType = (OemTimerType)e.ReadInt("OemTimerType"), AdvancedMode = e.ReadBool("AdvancedMode"), Astro = e.ReadBool("Astro"),
                MemorySpaces = e.ReadInt("MemorySpaces"), MaxTotalNumberOfPrograms = e.ReadInt("MaxTotalNumberOfPrograms"),
                MaxNumberProgramsWithDate = e.ReadInt("MaxNumberProgramsWithDate"), MaxChannelExtensions = e.ReadInt("MaxChannelExtensions"),
                Bluetooth = e.ReadBool("Bluetooth"), FirmwareVersion = e.ReadInt("FirmwareVersion"), ModelName = e.ReadString("ModelName"),
                Manufacturer = e.ReadString("Manufacturer"), OEMVersion = (OEMVersion)e.ReadInt("OEMVersion")
            };
        }
    }
}
