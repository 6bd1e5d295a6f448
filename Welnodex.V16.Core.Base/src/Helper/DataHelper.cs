using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base.Helper
{
    /// <summary>
    /// Helpers of the data layer: names, paths, templates and channels.
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// Imports a .tsml file's content as a new template with a unique name; null when it cannot be read or stored.
        /// </summary>
        public static ITimer ImportTemplate(string xmlContent, IDataService dataService)
        {
            try
            {
                var template = new Timer().FromXml(xmlContent).CloneTimerAsTemplate();
                template.Name = DefaultTimerName(template.Name, dataService.Templates);
                return dataService.AddTimer(template) ? template : null;
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, $"{nameof(DataHelper)}->{nameof(ImportTemplate)}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The name followed by the first number no program uses, e.g. "P1", "P2".
        /// </summary>
        public static string DefaultProgramName(string programName, ObservableCollection<ISwitchingProgram> switchingPrograms)
        {
            var i = 1;
            while (switchingPrograms.Any(x => x.Name == $"{programName}{i}"))
            {
                i++;
            }
            return $"{programName}{i}";
        }

        /// <summary>
        /// The name if no timer uses it, else the name with the first free " (n)".
        /// </summary>
        public static string DefaultTimerName(string timerName, ObservableCollection<ITimer> timers)
        {
            var name = timerName;
            for (var i = 1; timers.Any(x => x.Name == name); i++)
            {
                name = $"{timerName} ({i})";
            }
            return name;
        }

        /// <summary>File of a timer or template.</summary>
        public static string GetTimerPathById(Guid timerId)
        {
            return Path.Combine(ApplicationContext.Instance.FileSystem.TimerFolderPath, timerId + Const.TIMER_FILE_EXTENSION);
        }

        /// <summary>File of a group.</summary>
        public static string GetGroupsPathById(Guid groupId)
        {
            return Path.Combine(ApplicationContext.Instance.FileSystem.GroupsFolderPath, groupId + ".xml");
        }

        /// <summary>File of a LAN gateway.</summary>
        public static string GetLanGatewayPathById(Guid lanGatewayId)
        {
            return Path.Combine(ApplicationContext.Instance.FileSystem.LanGatewayFolderPath, lanGatewayId + ".xml");
        }

        /// <summary>The gateway a LAN timer is connected to, or null.</summary>
        public static ILanGateway GetLanGatewayByTimerId(Guid timerId)
        {
            return LanGatewayManager.Instance.GetLanGatewayByTimerId(timerId);
        }

        /// <summary>Id of the gateway a LAN timer is connected to, or Guid.Empty.</summary>
        public static Guid GetLanGatewayIdByTimerId(Guid timerId)
        {
            return GetLanGatewayByTimerId(timerId)?.LanGatewayId ?? Guid.Empty;
        }

        /// <summary>Gives timer settings the app's clock, place, language and display settings.</summary>
        public static void ApplyAppSettingsToTimerSettings(ITimerSettings timerSettings, IApplicationSettings settings)
        {
            if (timerSettings == null || settings == null)
            {
                return;
            }
            timerSettings.DaylightSavingTime = TimerSettings.Copy(settings.DaylightSavingTime);
            timerSettings.TimeZone = settings.TimeZone?.Clone();
            timerSettings.Language = settings.Language;
            timerSettings.FirstDayOfWeek = settings.FirstDayOfWeek;
            timerSettings.Gps = settings.GeoData?.Clone();
            timerSettings.Time24hMode = settings.Time24hMode;
            timerSettings.IsAstroActive = settings.IsAstroActive;
            timerSettings.DisplayLight = settings.DisplayLightSwitchOff;
            timerSettings.TimeSync = settings.TimeSync;
        }

        /// <summary>
        /// Properties of an unknown timer: no channels yet, 100 memory spaces, 10 programs of which 1 with date, no extras.
        /// </summary>
        public static TimerProperties DefaultTimerProperties()
        {
            return new TimerProperties
            {
                TimerType = TimerType.Unknown, OemTimerType = OemTimerType.Unknown, TimerTypeName = "", ModelName = "", Manufacturer = "",
                MemorySpaces = 100, MaxTotalNumberOfPrograms = 10, MaxNumberProgramsWithDate = 1, Bluetooth = true,
                OEMVersion = ApplicationContext.Instance.OemVersion
            };
        }

        /// <summary>
        /// Sets the extension modules (two channels each) so that the timer has channelCount channels, within MaxChannelExtensions.
        /// </summary>
        public static void UpdateChannelExtensions(ITimer timer, int channelCount)
        {
            var settings = timer.TimerSettings;
            var own = settings.TimerChannels.Count;
            var count = Math.Max(0, Math.Min((channelCount - own) / 2, timer.TimerProperties.MaxChannelExtensions));
            var extensions = settings.Extensions.Take(count).ToList();
            for (var i = extensions.Count; i < count; i++)
            {
                extensions.Add(new ChannelExtension(own + 2 * i));
            }
            settings.Extensions = extensions;
            settings.UpdateChannels();
            timer.TimerProperties.ChannelCount = settings.Channels.Count;
        }

        /// <summary>
        /// True when the timer is of the type: TimerWithExtensions for timers that take extensions,
        /// LanController for LAN timers, otherwise by TimerType or its name.
        /// </summary>
        public static bool CheckTimerType(ITimer timer, TimerType type)
        {
            var properties = timer?.TimerProperties;
            switch (type)
            {
                case TimerType.TimerWithExtensions:
                    return properties?.MaxChannelExtensions > 0;
                case TimerType.LanController:
                    return timer?.IsLanTimer == true || properties?.TimerType == type;
                default:
                    return properties?.TimerType == type || properties?.TimerTypeName == type.ToString();
            }
        }

        /// <summary>The date in the current year; 29 February becomes 28 February outside leap years.</summary>
        public static DateTime DateWithCurrentYear(DateTime date)
        {
            var year = DateTime.Now.Year;
            return new DateTime(year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(year, date.Month)));
        }

        /// <summary>Reads the state of each channel through the connection manager.</summary>
        public static async Task UpdateChannelsData(IConnectionManager connection, string bluetoothAddress, ObservableCollection<IChannel> channels)
        {
            foreach (var channel in channels)
            {
                await UpdateChannelData(connection, bluetoothAddress, channel);
            }
        }

        /// <summary>Reads the state of a channel through the connection manager.</summary>
        public static async Task UpdateChannelData(IConnectionManager connection, string bluetoothAddress, IChannel channel)
        {
            Apply(channel, await connection.BluetoothConnection.ReadChannelState(bluetoothAddress, channel.ChannelNr));
        }

        /// <summary>Reads the state of a channel through the connection manager.</summary>
        public static async Task UpdateChannelData(IConnectionManagerNew connection, Guid id, IChannel channel)
        {
            Apply(channel, await connection.BluetoothConnection.ReadChannelState(id, channel.ChannelNr));
        }

        private static void Apply(IChannel channel, ChannelState state)
        {
            if (state == null)
            {
                return;
            }
            channel.State = state.Type;
            channel.RelaisStatus = state.Relais;
            channel.LastStateUpdate = DateTime.Now.ToString("g");
        }
    }
}
