/*
 * Central data contract for the app. It exposes collections of timers, devices, templates, LAN
 * gateways and groups, along with the currently selected timer and gateway. Switching programs,
 * time commands, timers, groups and gateways are looked up, saved and deleted by Guid. Connection
 * objects are passed in through the Subscribe methods. Changes are announced through the
 * PropertyChanged event, which UpdateProperty drives by property name.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Welnodex.V16.Core.Interfaces.Services
{
    public interface IDataService
    {
        /// <summary>
        /// These collections are get-only, so callers can change their contents but cannot replace
        /// them through this interface.
        /// </summary>
        ObservableCollection<ITimer> Timer { get; }

        ObservableCollection<ITimer> Devices { get; }

        ObservableCollection<ITimer> Templates { get; }

        ObservableCollection<ILanGateway> LanGateways { get; }

        ObservableCollection<IGroup> Groups { get; }

        List<ITimer> TemplateTimer { get; }

        /// <summary>
        /// No setter is declared here; the selection changes only through SetSelectedTimer with a
        /// timer Guid.
        /// </summary>
        ITimer SelectedTimer { get; }

        /// <summary>
        /// Changed only through SetSelectedLanGateway with a gateway Guid.
        /// </summary>
        ILanGateway SelectedLanGateway { get; }

        int UsedMemorySpace { get; }

        int MemoryLeft { get; }

        int UsedProgramsWithoutDate { get; }

        int UsedProgramsWithDate { get; }

        int UsedTotalPrograms { get; }

        /// <summary>
        /// Read-only capacity flags, one each for programs with a date and programs without a date.
        /// </summary>
        bool IsNewSwitchingProgramWithDateAllowed { get; }

        bool IsNewSwitchingProgramWithoutDateAllowed { get; }

        /// <summary>
        /// Settable by callers, unlike most members here; ResetLastChangedInfo is the interface's
        /// reset call for this information.
        /// </summary>
        Guid LastChangedTimeCommandId { get; set; }

        DateRange LastChangedDateRange { get; set; }

        void Initialize();

        void SetSelectedTimer(Guid timerId);

        IGroup NewGroup(string groupName);

        void SetSelectedLanGateway(Guid lanGatewayId);

        Guid CreateTimerTemplate(ITimer templateTimer);

        void CreateTemplateFromTimer(ITimer timer);

        ITimeCommand GetTimeCommandById(Guid timeCommandId);

        /// <summary>
        /// The target switching program is named by Guid, and the bool result reports the outcome.
        /// </summary>
        bool SaveTimeCommandToSwitchingProgram(ITimeCommand timeCommand, Guid switchingProgramId);

        bool DeleteTimeCommand(Guid timeCommandId);

        bool DeleteDateRange(Guid switchingProgramId, DateRange dateRange);

        ISwitchingProgram GetSwitchingProgramById(Guid switchingProgramId);

        /// <summary>
        /// The newProgram flag tells the implementation whether the program is new or already
        /// stored.
        /// </summary>
        bool SaveSwitchingProgram(ISwitchingProgram switchingProgram, bool newProgram);

        void UpdateSwitchingProgramPriority(ISwitchingProgram switchingProgram);

        bool CopySwitchingProgramToChannel(Guid switchingProgramId, int channelId,
            string programNameShort);

        bool DeleteSwitchingProgram(Guid switchingProgramId);

        ISwitchingProgram GetSwitchingProgramByTimeCommandId(Guid timeCommandId);

        bool SaveTimer(ITimer timer);

        bool SaveGroup(IGroup group);

        bool SaveLanGateway(ILanGateway lanGateway);

        bool SaveSelectedTimer();

        bool SaveSelectedLanGateway();

        /// <summary>
        /// Both SaveAstro overloads take the same path, year and column names; one reads timer
        /// settings, the other gateway settings.
        /// </summary>
        bool SaveAstro(string filePath, int year, string[] columnNames, ITimerSettings timerSettings);

        bool SaveAstro(string filePath, int year, string[] columnNames, ILanGatewaySettings lanGatewaySettings);

        bool AddTimer(ITimer timer);

        void AddGroup(IGroup group);

        bool IsTimerInGroup(Guid timerId);

        /// <summary>
        /// Unlike AddTimer, which returns bool, this returns the ITimer that was added.
        /// </summary>
        ITimer AddTimerCopy(ITimer timer);

        void DeleteTimer(Guid timerId);

        void DeleteGroup(Guid groupId);

        void DeleteBootloader();

        void UpdateChannelNames();

        ITimer GetTimerById(Guid timerId);

        IGroup GetGroupById(Guid groupId);

        IGroup GetGroupByTimerId(Guid timerId);

        List<IHolidayCalculation> GetFixedHolidaysByCountry(string countryName, string region);

        List<IHolidayCalculation> GetFloatingHolidaysByCountry(int startYear, int endYear,
            string countryName, string region);

        List<string> GetCountries();

        List<string> GetRegionsForCountry(string country);

        void SubscribeToBluetoothConnection(ITimerConnection connection);

        /// <summary>
        /// Overload for ITimerConnectionNew, whose events, such as TimerConnected and
        /// TimerProgramReceived, are what a subscriber can attach to.
        /// </summary>
        void SubscribeToBluetoothConnection(ITimerConnectionNew connection);

        void SubscribeToLanConnection(ILanConnection connection);

        void SubscribeToAwsConnection(IAwsConnection connection);

        void LanGatewayUpdated(ILanGateway selectedLanGateway);

        void SetSelectedTimerType(DeviceInfo type);

        bool IsConnectionAvailable();
        /// <summary>
        /// Declared here directly rather than inherited from INotifyPropertyChanged, so an
        /// IDataService reference is not statically that interface.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        bool HasTimerSettingsChanged();

        void SetTimerSettingsChanged(bool changed);

        ITimer ImportTemplate(string xmlContent);

        string DefaultProgramName(string programName, ObservableCollection<ISwitchingProgram> switchingPrograms);

        /// <summary>
        /// Async; takes a connection manager and a Bluetooth address, and handles a whole channel
        /// collection, while UpdateChannelData below handles one channel.
        /// </summary>
        Task UpdateChannelsData(IConnectionManager connection, string bluetoothAddress,
            ObservableCollection<IChannel> channels);

        Task UpdateChannelData(IConnectionManager connection, string bluetoothAddress, IChannel channel);

        void UpdateChannelExtensions(ITimer timer, int channelCount);

        void UpdateLanGatewayList();

        bool CheckTimerType(ITimer timer, TimerType type);

        void ResetLastChangedInfo();

        void UpdateProperty(string propertyName);

        bool AddLanGateway(ILanGateway lanGateway);

        ILanGateway GetLanGatewayById(Guid lanGatewayId);

        ILanGateway GetLanGatewayByTimerId(Guid timerId);

        bool DeleteLanGateway(Guid lanGatewayId);

        /// <summary>
        /// Takes an int type id, such as ITimer.TypeID, and returns an OemTimerType, numbered 0 to
        /// 52.
        /// </summary>
        OemTimerType GetOemTypeFromId(int typeID);
    }
}
