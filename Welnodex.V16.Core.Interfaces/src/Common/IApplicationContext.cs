/*
 * Exposes application-wide state: firmware listings for timers, channel extensions, LAN gateway
 * and B10, plus the OEM version, file system and settings. Initialize takes the same OEMVersion
 * and IFileSystem types the properties return. Settings has a setter, a SettingsChanged event and
 * SaveApplicationSettings beside it.
 */
using System;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface IApplicationContext
  {
	FirmwareInfos FirmwareTimer { get; }

	FirmwareInfos FirmwareChannelExtensions { get; }
	FirmwareInfos FirmwareLanGateway { get; }
	FirmwareInfos FirmwareB10 { get; }

    string ApplicationName { get; }

    OEMVersion OemVersion { get; }

    IFileSystem FileSystem { get; }

    IApplicationSettings Settings { get; set; }

    event EventHandler<EventArgs> SettingsChanged;

    void Initialize(OEMVersion version, IFileSystem fileSystem);

    void SaveApplicationSettings();
  }
}
