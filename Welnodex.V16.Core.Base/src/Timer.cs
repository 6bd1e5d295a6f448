using System;
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// A timer device or template with its properties, settings and program.
    /// Stored as one XML file (the .tsml format) with the root element "Timer".
    /// </summary>
    public class Timer : ITimer
    {
        /// <summary>
        /// A timer with a new id, empty settings and program.
        /// </summary>
        public Timer() : this(null)
        {
        }

        /// <summary>
        /// A named timer with a new id, empty settings and program.
        /// </summary>
        public Timer(string name)
        {
            Name = name;
            BluetoothAddress = "";
            TimerID = Guid.NewGuid();
            TimerProgram = new TimerProgram();
            TimerSettings = new TimerSettings();
            TimerProperties = DataHelper.DefaultTimerProperties();
        }

        /// <summary>App-side identity of the device.</summary>
        public Guid Id { get; set; }

        /// <summary>Bluetooth address; empty, never null, for timers without one.</summary>
        public string BluetoothAddress { get; set; }

        /// <summary>Raw MAC address.</summary>
        public string NativeMac { get; set; }

        /// <summary>Advertised Bluetooth name.</summary>
        public string BluetoothName { get; set; }

        /// <summary>Type information read from the device.</summary>
        public DeviceInfo DeviceInfo { get; set; }

        /// <summary>Name of the timer.</summary>
        public string Name { get; set; }

        /// <summary>Key of the timer in the app and its file name.</summary>
        public Guid TimerID { get; set; }

        /// <summary>Type id the device advertises.</summary>
        public int TypeID { get; set; }

        /// <summary>Ticks of the last change in the app.</summary>
        public long LastModified { get; set; }

        /// <summary>Ticks of the last transmission to the device.</summary>
        public long LastTransmitted { get; set; }

        /// <summary>True while the device is in reach.</summary>
        public bool OnlineState { get; set; }

        /// <summary>The switching programs.</summary>
        public ITimerProgram TimerProgram { get; set; }

        /// <summary>What the timer type can do.</summary>
        public ITimerProperties TimerProperties { get; set; }

        /// <summary>The settings.</summary>
        public ITimerSettings TimerSettings { get; set; }

        /// <summary>Serial number.</summary>
        public string SerialNumber { get; set; }

        /// <summary>True for a template.</summary>
        public bool IsTimerTemplate { get; set; }

        /// <summary>True for a timer behind a LAN gateway.</summary>
        public bool IsLanTimer { get; set; }

        /// <summary>True for a timer that carries a CE2 channel extension.</summary>
        public bool IsCE2 { get; set; }

        /// <summary>Number of the timer behind its gateway.</summary>
        public int SystemCount { get; set; }

        /// <summary>PIN of the timer.</summary>
        public string Pin { get; set; }

        /// <summary>The device uses the new PIN handling.</summary>
        public bool UseNewPinHandling { get; set; }

        /// <summary>Rotation count of the PIN handling.</summary>
        public int RotationCount { get; set; }

        /// <summary>The device has a PIN.</summary>
        public bool IsPinProtected { get; set; }

        /// <summary>The PIN is kept in the app.</summary>
        public bool IsPinStored { get; set; }

        /// <summary>The timer was built from a scan.</summary>
        public bool IsFromStatus { get; set; }

        /// <summary>True while a bootloader version is known.</summary>
        public bool IsBootloaderActive => !string.IsNullOrEmpty(BootloaderVersion);

        /// <summary>The firmware is up to date.</summary>
        public bool IsDeviceUpToDate { get; set; }

        /// <summary>Bootloader version, or null.</summary>
        public string BootloaderVersion { get; set; }

        /// <summary>Template, LAN, online or offline.</summary>
        public TimerStatus TimerStatus => IsTimerTemplate ? TimerStatus.Template : IsLanTimer ? TimerStatus.Lan
            : OnlineState ? TimerStatus.Online : TimerStatus.Offline;

        /// <summary>The timer as XML, the content of its .tsml file.</summary>
        public XElement ToXml()
        {
            return new XElement(nameof(Timer), XmlHelper.Attr("Name", Name), XmlHelper.Attr("TimerID", TimerID), XmlHelper.Attr("Id", Id),
                XmlHelper.Attr("TypeID", TypeID), XmlHelper.Attr("BluetoothAddress", BluetoothAddress), XmlHelper.Attr("NativeMac", NativeMac),
                XmlHelper.Attr("BluetoothName", BluetoothName), XmlHelper.Attr("SerialNumber", SerialNumber),
                XmlHelper.Attr("LastModified", LastModified), XmlHelper.Attr("LastTransmitted", LastTransmitted),
                XmlHelper.Attr("IsTimerTemplate", IsTimerTemplate), XmlHelper.Attr("IsLanTimer", IsLanTimer), XmlHelper.Attr("IsCE2", IsCE2),
                XmlHelper.Attr("SystemCount", SystemCount), XmlHelper.Attr("Pin", IsPinStored ? Pin : null),
                XmlHelper.Attr("UseNewPinHandling", UseNewPinHandling), XmlHelper.Attr("RotationCount", RotationCount),
                XmlHelper.Attr("IsPinProtected", IsPinProtected), XmlHelper.Attr("IsPinStored", IsPinStored),
                XmlHelper.Attr("BootloaderVersion", BootloaderVersion), XmlHelper.Attr("IsDeviceUpToDate", IsDeviceUpToDate),
                Base.TimerProperties.ToXml(TimerProperties), Base.TimerSettings.ToXml(TimerSettings), Base.TimerProgram.ToXml(TimerProgram));
        }

        /// <summary>Reads the timer from XML into this instance and returns it.</summary>
        public ITimer FromXml(string xmlContent)
        {
            return FromXml(XElement.Parse(xmlContent));
        }

        internal Timer FromXml(XElement e)
        {
            Name = e.ReadString("Name");
            TimerID = (Guid?)e.Attribute("TimerID") ?? Guid.NewGuid();
            Id = e.ReadGuid("Id");
            TypeID = e.ReadInt("TypeID");
            BluetoothAddress = e.ReadString("BluetoothAddress") ?? "";
            NativeMac = e.ReadString("NativeMac");
            BluetoothName = e.ReadString("BluetoothName");
            SerialNumber = e.ReadString("SerialNumber");
            LastModified = e.ReadLong("LastModified");
            LastTransmitted = e.ReadLong("LastTransmitted");
            IsTimerTemplate = e.ReadBool("IsTimerTemplate");
            IsLanTimer = e.ReadBool("IsLanTimer");
            IsCE2 = e.ReadBool("IsCE2");
            SystemCount = e.ReadInt("SystemCount");
            Pin = e.ReadString("Pin");
            UseNewPinHandling = e.ReadBool("UseNewPinHandling");
            RotationCount = e.ReadInt("RotationCount");
            IsPinProtected = e.ReadBool("IsPinProtected");
            IsPinStored = e.ReadBool("IsPinStored");
            BootloaderVersion = e.ReadString("BootloaderVersion");
            IsDeviceUpToDate = e.ReadBool("IsDeviceUpToDate");
            TimerProperties = Base.TimerProperties.FromXml(e.Element(nameof(TimerProperties))) ?? DataHelper.DefaultTimerProperties();
            TimerSettings = Base.TimerSettings.FromXml(e.Element(nameof(TimerSettings))) ?? new TimerSettings();
            TimerProgram = Base.TimerProgram.FromXml(e.Element(nameof(TimerProgram)));
            return this;
        }

        /// <summary>A full copy with a new TimerID.</summary>
        public ITimer Clone()
        {
            var clone = (Timer)MemberwiseClone();
            clone.TimerID = Guid.NewGuid();
            clone.TimerProperties = TimerProperties?.Clone();
            clone.TimerSettings = TimerSettings?.Clone();
            clone.TimerProgram = TimerProgram?.Clone();
            return clone;
        }

        /// <summary>A copy as a template: new TimerID and no device identity.</summary>
        public ITimer CloneTimerAsTemplate()
        {
            var template = (Timer)Clone();
            template.IsTimerTemplate = true;
            template.IsLanTimer = false;
            template.OnlineState = false;
            template.Id = Guid.Empty;
            template.BluetoothAddress = "";
            template.NativeMac = template.BluetoothName = template.SerialNumber = template.Pin = null;
            template.IsPinProtected = template.IsPinStored = false;
            template.LastTransmitted = 0;
            return template;
        }

        /// <summary>Takes the program and settings of a template; the extensions and the channels they add stay.</summary>
        public void ApplyTimerTemplate(ITimer timer)
        {
            var channelCount = TimerSettings?.Channels.Count ?? 0;
            TimerProgram = timer.TimerProgram.Clone(channelCount > 0 ? channelCount : -1);
            TimerProgram.HasChanged = true;
            var extensions = TimerSettings?.Extensions;
            TimerSettings = timer.TimerSettings.Clone();
            if (extensions != null)
            {
                TimerSettings.Extensions = extensions;
                TimerSettings.UpdateChannels();
            }
            TimerSettings.HasChanged = true;
            LastModified = DateTime.Now.Ticks;
        }

        /// <summary>Takes name, type, settings and program of another instance of this timer.</summary>
        public void OverrideSettings(ITimer newTimer)
        {
            Name = newTimer.Name;
            SerialNumber = newTimer.SerialNumber ?? SerialNumber;
            TypeID = newTimer.TypeID;
            IsPinProtected = newTimer.IsPinProtected;
            RotationCount = newTimer.RotationCount;
            OnlineState = newTimer.OnlineState;
            TimerProperties = newTimer.TimerProperties?.Clone() ?? TimerProperties;
            TimerSettings = newTimer.TimerSettings?.Clone() ?? TimerSettings;
            TimerProgram = newTimer.TimerProgram?.Clone() ?? TimerProgram;
        }
    }
}
