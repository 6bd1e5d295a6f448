using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// A LAN gateway with its network configuration, properties, settings and timers.
    /// Stored as one XML file with the root element "LanGateway".
    /// </summary>
    public class LanGateway : ILanGateway
    {
        /// <summary>
        /// A gateway with a new id and empty parts.
        /// </summary>
        public LanGateway()
        {
            LanGatewayId = Guid.NewGuid();
            BluetoothAddress = "";
            NetConfig = new NetConfig();
            LanGatewayProperties = new LanGatewayProperties();
            LanGatewaySettings = new LanGatewaySettings();
        }

        /// <summary>App-side identity of the device.</summary>
        public Guid Id { get; set; }

        /// <summary>Bluetooth address; empty, never null, when unknown.</summary>
        public string BluetoothAddress { get; set; }

        /// <summary>Raw MAC address.</summary>
        public string NativeMac { get; set; }

        /// <summary>Advertised Bluetooth name.</summary>
        public string BluetoothName { get; set; }

        /// <summary>Type information read from the device.</summary>
        public DeviceInfo DeviceInfo { get; set; }

        /// <summary>Name of the gateway.</summary>
        public string Name { get; set; }

        /// <summary>Network configuration.</summary>
        public INetConfig NetConfig { get; set; }

        /// <summary>Key of the gateway and its file name.</summary>
        public Guid LanGatewayId { get; set; }

        /// <summary>True while the gateway answers on the LAN.</summary>
        public bool LanOnlineState { get; set; }

        /// <summary>True while the cloud reports the gateway online.</summary>
        public bool AwsOnlineState { get; set; }

        /// <summary>Time of the last synchronisation.</summary>
        public DateTime LastSync { get; set; }

        /// <summary>Firmware versions and features.</summary>
        public ILanGatewayProperties LanGatewayProperties { get; set; }

        /// <summary>Settings and timers.</summary>
        public ILanGatewaySettings LanGatewaySettings { get; set; }

        /// <summary>Serial number.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Stored PIN.</summary>
        public string Pin { get; set; }

        /// <summary>PIN of this session.</summary>
        public string TemporaryPin { get; set; }

        /// <summary>The gateway has a PIN.</summary>
        public bool IsPinProtected { get; set; }

        /// <summary>Built from a status report.</summary>
        public bool IsFromStatus { get; set; }

        /// <summary>Linked to the cloud.</summary>
        public bool ConnectedToAws { get; set; }

        /// <summary>The firmware is up to date.</summary>
        public bool IsDeviceUpToDate { get; set; }

        /// <summary>Ticks of the last change in the app.</summary>
        public long LastModified { get; set; }

        /// <summary>Ticks of the last transmission.</summary>
        public long LastTransmitted { get; set; }

        /// <summary>The gateway as XML text.</summary>
        public string ToXml()
        {
            return new XElement(nameof(LanGateway), XmlHelper.Attr("Name", Name), XmlHelper.Attr("LanGatewayId", LanGatewayId),
                XmlHelper.Attr("Id", Id), XmlHelper.Attr("BluetoothAddress", BluetoothAddress), XmlHelper.Attr("NativeMac", NativeMac),
                XmlHelper.Attr("BluetoothName", BluetoothName), XmlHelper.Attr("SerialNumber", SerialNumber), XmlHelper.Attr("Pin", Pin),
                XmlHelper.Attr("IsPinProtected", IsPinProtected), XmlHelper.Attr("ConnectedToAws", ConnectedToAws),
                XmlHelper.Attr("IsDeviceUpToDate", IsDeviceUpToDate), XmlHelper.Attr("LastSync", LastSync),
                XmlHelper.Attr("LastModified", LastModified), XmlHelper.Attr("LastTransmitted", LastTransmitted),
                NetConfig?.ToXml(), LanGatewayProperties?.ToXml(), LanGatewaySettings?.ToXml()).ToString();
        }

        /// <summary>Reads the gateway from XML text.</summary>
        public void FromXml(string xmlContent)
        {
            var e = XElement.Parse(xmlContent);
            Name = e.ReadString("Name");
            LanGatewayId = e.ReadGuid("LanGatewayId");
            Id = e.ReadGuid("Id");
            BluetoothAddress = e.ReadString("BluetoothAddress") ?? "";
            NativeMac = e.ReadString("NativeMac");
            BluetoothName = e.ReadString("BluetoothName");
            SerialNumber = e.ReadString("SerialNumber");
            Pin = e.ReadString("Pin");
            IsPinProtected = e.ReadBool("IsPinProtected");
            ConnectedToAws = e.ReadBool("ConnectedToAws");
            IsDeviceUpToDate = e.ReadBool("IsDeviceUpToDate");
            LastSync = e.ReadDateTime("LastSync");
            LastModified = e.ReadLong("LastModified");
            LastTransmitted = e.ReadLong("LastTransmitted");
            NetConfig = new NetConfig();
            NetConfig.FromXml(e.Element(nameof(NetConfig)) ?? new XElement(nameof(NetConfig)));
            LanGatewayProperties = new LanGatewayProperties();
            LanGatewayProperties.FromXml(e.Element(nameof(LanGatewayProperties)) ?? new XElement(nameof(LanGatewayProperties)));
            LanGatewaySettings = new LanGatewaySettings();
            LanGatewaySettings.FromXml(e.Element(nameof(LanGatewaySettings)) ?? new XElement(nameof(LanGatewaySettings)));
        }

        /// <summary>A full copy with the same ids.</summary>
        public ILanGateway Clone()
        {
            var clone = (LanGateway)MemberwiseClone();
            clone.NetConfig = NetConfig?.Clone();
            clone.LanGatewayProperties = LanGatewayProperties?.Clone();
            clone.LanGatewaySettings = LanGatewaySettings?.Clone();
            return clone;
        }

        /// <summary>
        /// The gateway as JSON: name, settings and netconfig; for the cloud shadow wrapped in state.desired.
        /// </summary>
        public JObject ToJSON(bool isShadow)
        {
            var settings = LanGatewaySettings;
            var json = new JObject
            {
                ["name"] = Name ?? "",
                ["settings"] = new JObject
                {
                    ["timezone"] = settings.TimeZone?.UTCOffsetInQuarterHours ?? 0,
                    ["dst"] = (int)(settings.DaylightSavingTime?.Mode ?? 0),
                    ["dstSummer"] = settings.DaylightSavingTime?.FixedDateSummer.ToString("yyyy-MM-dd"),
                    ["dstWinter"] = settings.DaylightSavingTime?.FixedDateWinter.ToString("yyyy-MM-dd"),
                    ["firstDayOfWeek"] = settings.FirstDayOfWeek,
                    ["gps"] = settings.Gps?.ToJSON(),
                    ["time24h"] = settings.Time24hMode,
                    ["displayLight"] = settings.DisplayLight,
                    ["aws"] = settings.Aws,
                    ["language"] = settings.Language?.TwoLetterISOLanguageName
                },
                ["netconfig"] = NetConfig?.ToJSON()
            };
            return isShadow ? new JObject { ["state"] = new JObject { ["desired"] = json } } : json;
        }

        /// <summary>Takes name, network, properties, settings and timers of another instance.</summary>
        public void OverrideSettings(ILanGateway newLanGateway)
        {
            Name = newLanGateway.Name ?? Name;
            SerialNumber = newLanGateway.SerialNumber ?? SerialNumber;
            IsPinProtected = newLanGateway.IsPinProtected;
            NetConfig = newLanGateway.NetConfig?.Clone() ?? NetConfig;
            LanGatewayProperties = newLanGateway.LanGatewayProperties?.Clone() ?? LanGatewayProperties;
            if (newLanGateway.LanGatewaySettings != null)
            {
                LanGatewaySettings.OverrideSettings(newLanGateway.LanGatewaySettings);
            }
        }

        /// <summary>Takes the live state of a status report; stored settings stay.</summary>
        public void ApplyStatus(ILanGatewayStatus lanGatewayStatus)
        {
            Name = string.IsNullOrEmpty(lanGatewayStatus.Name) ? Name : lanGatewayStatus.Name;
            IsPinProtected = lanGatewayStatus.IsPinProtected;
            NetConfig.MacAddress = lanGatewayStatus.MacAddress ?? NetConfig.MacAddress;
            NetConfig.Address = lanGatewayStatus.IpAddress ?? NetConfig.Address;
            NetConfig.Url = lanGatewayStatus.Url ?? NetConfig.Url;
            NetConfig.Port = lanGatewayStatus.Port ?? NetConfig.Port;
            (LanGatewaySettings as Base.LanGatewaySettings)?.MergeTimers(lanGatewayStatus.Systems, false);
        }

        /// <summary>Takes the live state of another instance; stored settings stay.</summary>
        public void ApplyStatus(ILanGateway lanGateway)
        {
            Name = string.IsNullOrEmpty(lanGateway.Name) ? Name : lanGateway.Name;
            IsPinProtected = lanGateway.IsPinProtected;
            LanOnlineState = lanGateway.LanOnlineState || LanOnlineState;
            NetConfig = lanGateway.NetConfig?.Clone() ?? NetConfig;
            (LanGatewaySettings as Base.LanGatewaySettings)?.MergeTimers(lanGateway.LanGatewaySettings?.ConnectedTimers, false);
        }
    }
}
