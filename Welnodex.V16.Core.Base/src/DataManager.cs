using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// The data in memory: timers and templates, the base timer types, LAN gateways, groups and the selection.
    /// </summary>
    public class DataManager
    {
        /// <summary>The data of the app; empty until Initialize.</summary>
        public static DataManager Instance { get; private set; } = new DataManager();

        /// <summary>Timers and templates (one file each in the timer folder).</summary>
        public ObservableCollection<ITimer> TimerList { get; } = new ObservableCollection<ITimer>();

        /// <summary>The base timer types of TimerTypes.csv that templates start from.</summary>
        public List<ITimer> TemplateTimerList { get; } = new List<ITimer>();

        /// <summary>LAN gateways with their timers.</summary>
        public ObservableCollection<ILanGateway> LanGatewayList { get; } = new ObservableCollection<ILanGateway>();

        /// <summary>Groups of LAN timers.</summary>
        public ObservableCollection<IGroup> GroupList { get; } = new ObservableCollection<IGroup>();

        /// <summary>The timer being worked on.</summary>
        public ITimer SelectedTimer { get; set; }

        /// <summary>The gateway being worked on.</summary>
        public ILanGateway SelectedLanGateway { get; set; }

        /// <summary>True when the phone supports the timer connection.</summary>
        public bool ConnectionAvailable { get; set; }

        private static IFileSystem FileSystem => ApplicationContext.Instance.FileSystem;

        /// <summary>
        /// Reads everything anew from the folders and files of ApplicationContext.FileSystem.
        /// </summary>
        public static void Initialize()
        {
            var manager = new DataManager();
            manager.TemplateTimerList.AddRange(ReadTimerTypes(FileSystem.LoadFile(FileSystem.TemplateTimerPath)));
            foreach (var timer in Read(FileSystem.GetPathsOfTimerFiles(), c => new Timer().FromXml(c)))
            {
                if (manager.TimerList.All(x => x.TimerID != timer.TimerID))
                {
                    manager.TimerList.Add(timer);
                }
            }
            foreach (var lanGateway in Read(FileSystem.GetPathsOfLanGatewayFiles(), c => { var x = new LanGateway(); x.FromXml(c); return x; }))
            {
                manager.LanGatewayList.Add(lanGateway);
            }
            foreach (var group in Read(FileSystem.GetPathsOfGroupFiles(), c => { var x = new Group(); x.FromXml(c); return x; }))
            {
                manager.GroupList.Add(group);
            }
            Instance = manager;
        }

        /// <summary>Countries of the holiday data.</summary>
        public List<string> GetCountries()
        {
            return HolidaysForCountry.GetCountries(FileSystem);
        }

        /// <summary>Regions of a country in the holiday data.</summary>
        public List<string> GetRegionsForCountry(string country)
        {
            return HolidaysForCountry.GetRegions(FileSystem, country);
        }

        /// <summary>
        /// The base timer types, one per line after the header:
        /// Name;OEMVersion;OemTimerType;TimerType;ChannelCount;MaxChannelExtensions;MemorySpaces;MaxTotalNumberOfPrograms;MaxNumberProgramsWithDate;AdvancedMode;Astro;Manufacturer
        /// </summary>
        internal static IEnumerable<ITimer> ReadTimerTypes(string content)
        {
            foreach (var line in (content ?? "").Split('\n').Skip(1).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var p = line.Split(';');
                var properties = new TimerProperties
                {
                    ModelName = p[0], TimerTypeName = p[3], OEMVersion = Enum.Parse<OEMVersion>(p[1]), OemTimerType = Enum.Parse<OemTimerType>(p[2]),
                    TimerType = Enum.Parse<TimerType>(p[3]), ChannelCount = int.Parse(p[4]), MaxChannelExtensions = int.Parse(p[5]),
                    MemorySpaces = int.Parse(p[6]), MaxTotalNumberOfPrograms = int.Parse(p[7]), MaxNumberProgramsWithDate = int.Parse(p[8]),
                    AdvancedMode = bool.Parse(p[9]), Astro = bool.Parse(p[10]), Manufacturer = p[11], Bluetooth = true
                };
                var timer = new Timer(p[0]) { IsTimerTemplate = true, TimerProperties = properties };
                for (var i = 0; i < properties.ChannelCount; i++)
                {
                    timer.TimerSettings.TimerChannels.Add(new Channel(i));
                }
                timer.TimerSettings.UpdateChannels();
                yield return timer;
            }
        }

        private static IEnumerable<T> Read<T>(IEnumerable<string> paths, Func<string, T> read)
        {
            foreach (var path in paths)
            {
                var content = FileSystem.LoadFile(path);
                if (string.IsNullOrWhiteSpace(content))
                {
                    continue;
                }
                T item;
                try
                {
                    item = read(content);
                }
                catch (Exception ex)
                {
                    Logger.Write(Level.Error, $"{nameof(DataManager)}->{nameof(Initialize)}: {path}: {ex.Message}");
                    continue;
                }
                yield return item;
            }
        }
    }
}
