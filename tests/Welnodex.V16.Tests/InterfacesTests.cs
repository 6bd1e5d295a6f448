/*
 * Unit checks of the core interface types, with no app set up: date range order and validity,
 * GUIDs built by the timer connection protocol, the firmware list's newest version and download
 * name, version comparison, and the mapping from OEM timer types to families.
 */
using System;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols;
using Welnodex.V16.Core.Interfaces.Utils.Sorting;
using Xunit;

namespace Welnodex.V16.Tests
{
    public class InterfacesTests
    {
        [Fact]
        public void DateRangesKeepTheirOrderAndWildcardsLeaveOutTheirPart()
        {
            // SortedAdd places ranges by start date, so spring lands first even though it is added
            // second.
            var ranges = new SortedObservableCollection<DateRange>();
            var summer = new DateRange { StartDate = new DateTime(2027, 7, 1), EndDate = new DateTime(2027, 8, 31) };
            var spring = new DateRange { StartDate = new DateTime(2027, 3, 1), EndDate = new DateTime(2027, 3, 1) };
            ranges.SortedAdd(summer);
            ranges.SortedAdd(spring);

            Assert.Same(spring, ranges[0]);
            Assert.True(spring.IsSingleDate);
            Assert.False(summer.IsSingleDate);
            Assert.True(summer.CheckDateRange());

            // The end lies before the start, so the range is invalid.
            var reversed = new DateRange { StartDate = new DateTime(2027, 5, 20), EndDate = new DateTime(2026, 6, 10) };
            Assert.False(reversed.CheckDateRange());
            reversed.StartYearIsWildcard = reversed.EndYearIsWildcard = true;
            // With both years wildcarded only month and day count, and the end's month falls after
            // the start's.
            Assert.True(reversed.CheckDateRange());
            reversed.StartMonthIsWildcard = reversed.EndMonthIsWildcard = true;
            // With the months wildcarded too only the days remain, and 20 comes after 10.
            Assert.False(reversed.CheckDateRange());

            // Changing the clone leaves the original's end date as it was.
            var clone = summer.Clone();
            clone.EndDate = clone.EndDate.AddDays(1);
            Assert.Equal(new DateTime(2027, 8, 31), summer.EndDate);
        }

        [Fact]
        public void ProtocolBuildsGuidsFromPrefixAndPostfixAndRejectsUnknownTypes()
        {
            // Each id is built as prefix, short id, then postfix, here the tail of the Bluetooth
            // base UUID.
            var protocol = new TimerConnectionProtocol("0000", "0000-1000-8000-00805f9b34fb");

            Assert.Equal(Guid.Parse("0000000A-0000-1000-8000-00805f9b34fb"), protocol.MemoryService);
            Assert.Equal(Guid.Parse("00000016-0000-1000-8000-00805f9b34fb"),
                protocol.GetCharacteristic(CharacteristicType.DeviceName).UUID);
            Assert.Equal(16, protocol.GetCharacteristic(CharacteristicType.DeviceName).Bytes);
            // Assert.Throws needs the exact type, so this pins a plain Exception for a
            // characteristic the protocol does not know.
            Assert.Throws<Exception>(() => protocol.GetCharacteristic(CharacteristicType.VendorRegistered));
        }

        [Fact]
        public void FirmwareInfosPicksTheNewestVersionAndBuildsItsUrl()
        {
            var ble = new FirmwareInfos("files/timer/list.xml") { SoftwarePartNumber = "123" };
            ble.AddVersion(new FirmwareVersion("7", 1, "e"));
            ble.AddVersion(new FirmwareVersion("12", 2, "e"));
            ble.AddVersion(new FirmwareVersion("9", 3, "e"));
            // Versions compare as numbers, so 12 beats 9 even though "9" sorts after "12" as text.
            Assert.Equal(12, ble.NewestVersion.BleNumber);
            Assert.Equal("12", ble.ServerFirmwareVersion);
            // This list gives names made of part number, version and _eeprom.zip, while the list
            // below gives part number and version only.
            Assert.EndsWith("123_12_eeprom.zip", ble.GetDownloadUrl());

            var lan = new FirmwareInfos("files/lan/list.xml") { SoftwarePartNumber = "780701937" };
            lan.AddVersion(new FirmwareVersion("2.10", 1, "e"));
            // By dotted parts, 2.10 is newer than 2.9.
            lan.AddVersion(new FirmwareVersion("2.9", 2, "e"));
            Assert.Equal("2.10", lan.NewestVersion.LanNumber);
            Assert.EndsWith("780701937_2.10.zip", lan.GetDownloadUrl());
            // With no versions added, the server version is "-1".
            Assert.Equal("-1", new FirmwareInfos("a/b").ServerFirmwareVersion);
        }

        [Fact]
        public void FirmwareVersionsCompareByTheirDottedParts()
        {
            var v210 = new FirmwareVersion("2.10", 0, "");
            Assert.True(v210.IsGreaterThen(new FirmwareVersion("2.9", 0, "")));
            // Equality needs the same parts, so the extra .0 makes 2.10.0 differ from 2.10.
            Assert.True(v210.IsEqual("2.10.0") == false && v210.IsEqual("2.10"));
            Assert.False(new FirmwareVersion("7", 0, "").IsGreaterThen("1.0"));
        }

        [Fact]
        public void DeviceInfoMapsOemTypesToTheirFamily()
        {
            Assert.Equal(TimerType.Compact_Exclusiv, DeviceInfo.GetDeviceTypeByOemTimerType(OemTimerType.Exclusiv));
            Assert.Equal(TimerType.Unknown, DeviceInfo.GetDeviceTypeByOemTimerType(OemTimerType.Feig));
            var types = DeviceInfo.GetOemTimerTypesListByOemVersion(OEMVersion.Talento);
            // Removing from this list must not touch the list returned later for the other OEM
            // version.
            types.RemoveAll(x => x == OemTimerType.B10T2D1);
            Assert.Contains(OemTimerType.B10T2D1, DeviceInfo.GetOemTimerTypesListByOemVersion(OEMVersion.Welnodex));
        }
    }
}
