using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Core.Interfaces.Utils.Sorting;

namespace Welnodex.V16.Core.Services
{
    /// <summary>
    /// Service layer for data.
    /// </summary>
    public class DataService : IDataService, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the timer.
        /// </summary>
        /// <value>The timer.</value>
        public ObservableCollection<ITimer> Timer
        {
            get
            {
                // Each read builds a new sorted snapshot. Adding to or removing from the returned
                // collection does not change DataManager.TimerList, so views have to read it again
                // after a "Timer" notification.
                return new ObservableCollection<ITimer>(DataManager.Instance.TimerList.OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <value>The devices.</value>
        public ObservableCollection<ITimer> Devices
        {
            get
            {
                return new ObservableCollection<ITimer>(DataManager.Instance.TimerList.Where(x => x.IsTimerTemplate == false).OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// Gets the timer templates.
        /// </summary>
        /// <value>The timer templates.</value>
        public ObservableCollection<ITimer> Templates
        {
            get
            {
                return new ObservableCollection<ITimer>(DataManager.Instance.TimerList.Where(x => x.IsTimerTemplate).OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// Gets the connected lan gateways.
        /// </summary>
        /// <value>
        /// The connected lan gateways.
        /// </value>
        public ObservableCollection<ILanGateway> LanGateways
        {
            get
            {
                while (DataManager.Instance.LanGatewayList.Contains(null)) DataManager.Instance.LanGatewayList.Remove(null);
                return new ObservableCollection<ILanGateway>(DataManager.Instance.LanGatewayList.OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public ObservableCollection<IGroup> Groups
        {
            get
            {
                return new ObservableCollection<IGroup>(DataManager.Instance.GroupList.OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// Gets the list of templates for supported timer types.
        /// </summary>
        /// <value>The list of templates for supported timer types.</value>
        public List<ITimer> TemplateTimer { get { return DataManager.Instance.TemplateTimerList; } }

        /// <summary>
        /// Gets the selected timer.
        /// </summary>
        /// <value>The selected timer.</value>
        public ITimer SelectedTimer
        {
            get { return DataManager.Instance.SelectedTimer; }
        }

        /// <summary>
        /// Gets the selected LAN gateway.
        /// </summary>
        /// <value>The selected LAN gateway.</value>
        public ILanGateway SelectedLanGateway
        {
            get { return DataManager.Instance.SelectedLanGateway; }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            DataManager.Initialize();
        }

        /// <summary>
        /// Sets the selected timer.
        /// </summary>
        /// <param name="timerId">Timer identifier</param>
        public void SetSelectedTimer(Guid timerId)
        {
            try
            {
                Logger.Write(Level.Trace, "DataService->SetSelectedTimer: Setting selected timer to " + timerId);
                DataManager.Instance.SelectedTimer = TimerByGuid(timerId);
                // A LAN timer also selects its gateway, so gateway views follow the timer. Any
                // exception is logged and not passed on, and the notification is then skipped.
                if (DataManager.Instance.SelectedTimer != null && DataManager.Instance.SelectedTimer.IsLanTimer)
                {
                    SetSelectedLanGateway(DataHelper.GetLanGatewayIdByTimerId(DataManager.Instance.SelectedTimer.TimerID));
                }
                NotifyPropertyChanged("SelectedTimer");
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, "DataService->SetSelectedTimer: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets a timer by its id.
        /// </summary>
        /// <param name="timerId">Timer identifier.</param>
        /// <returns>
        /// Returns the timer.
        /// </returns>
        public ITimer GetTimerById(Guid timerId)
        {
            return TimerByGuid(timerId);
        }

        /// <summary>
        /// Gets a group by its id.
        /// </summary>
        /// <param name="groupId">Group identifier.</param>
        /// <returns>
        /// Returns the group.
        /// </returns>
        public IGroup GetGroupById(Guid groupId)
        {
            return GroupByGuid(groupId);
        }

        /// <summary>
        /// Gets the group by timer identifier.
        /// </summary>
        /// <param name="timerId">The timer identifier.</param>
        public IGroup GetGroupByTimerId(Guid timerId)
        {
            // Groups builds a new sorted snapshot on every call, and the first group holding the
            // timer is returned.
            return Groups.FirstOrDefault(x => x.TimerList.Any(y => y.Equals(timerId)));
        }

        /// <summary>
        /// Creates a new group.
        /// </summary>
        /// <param name="groupName">The name for the group.</param>
        /// <returns>
        /// Returns a new group with default values.
        /// </returns>
        public IGroup NewGroup(string groupName)
        {
            return new Group
            {
                GroupId = Guid.NewGuid(),
                TimerList = new ObservableCollection<Guid>(),
                Name = GetUniqueGroupName(Groups, groupName)
            };
        }

        /// <summary>
        /// Sets the selected LAN gateway.
        /// </summary>
        /// <param name="lanGatewayId">LAN gateway identifier.</param>
        public void SetSelectedLanGateway(Guid lanGatewayId)
        {
            try
            {
                Logger.Write(Level.Trace, "DataService->SetSelectedLanGateway: Setting selected lan gateway to " + lanGatewayId);
                DataManager.Instance.SelectedLanGateway = LanGatewayByGuid(lanGatewayId);
                NotifyPropertyChanged("SelectedLanGateway");
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, "DataService->SetSelectedLanGateway: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates a new timer template.
        /// </summary>
        /// <param name="templateTimer">The timer to copy into the template.</param>
        /// <returns>
        /// Returns the id of the new template.
        /// </returns>
        public Guid CreateTimerTemplate(ITimer templateTimer)
        {
            var timerTemplate = templateTimer.Clone();
            timerTemplate.IsTimerTemplate = true;
            // Current app settings are written into the template's settings before it is stored.
            // Only "Templates" is raised, not "Timer".
            DataHelper.ApplyAppSettingsToTimerSettings(timerTemplate.TimerSettings, ApplicationContext.Instance.Settings);
            DataManager.Instance.TimerList.Add(timerTemplate);
            TimerManager.Instance.SaveTimer(timerTemplate);
            NotifyPropertyChanged("Templates");
            return timerTemplate.TimerID;
        }

        /// <summary>
        /// Creates a template from timer.
        /// </summary>
        /// <param name="timer">The timer.</param>
        public void CreateTemplateFromTimer(ITimer timer)
        {
            var template = timer.CloneTimerAsTemplate();
            // The name is made unique among the templates before the clone joins them, so it is
            // not compared with itself.
            template.Name = DataHelper.DefaultTimerName(template.Name, Templates);
            AddTimer(template);
            SaveTimer(template);
        }

        /// <summary>
        /// Gets the time command by id.
        /// </summary>
        /// <param name="timeCommandId">The time command identifier.</param>
        public ITimeCommand GetTimeCommandById(Guid timeCommandId)
        {
            // Only the selected timer's programs are searched.
            return SelectedTimer.TimerProgram.SwitchingPrograms.SelectMany(program => program.TimeCommands).FirstOrDefault(command => command.Id.Equals(timeCommandId));
        }

        /// <summary>
        /// Saves a single time command to the given switching program.
        /// </summary>
        /// <param name="timeCommand">The time command.</param>
        /// <param name="switchingProgramId">The switching program id.</param>
        public bool SaveTimeCommandToSwitchingProgram(ITimeCommand timeCommand, Guid switchingProgramId)
        {
            bool result = false;
            ISwitchingProgram switchingProgram = GetSwitchingProgramById(switchingProgramId);
            if (switchingProgram != null)
            {
                ITimeCommand existingTimeCommand = switchingProgram.TimeCommands.FirstOrDefault(x => x.Id.Equals(timeCommand.Id));
                if (existingTimeCommand == null)
                {
                    // New time command has to be added
                    switchingProgram.TimeCommands.Add(timeCommand);
                }
                else
                {
                    // Time command already exists, overwrite it
                    var commandIndex = switchingProgram.TimeCommands.IndexOf(existingTimeCommand);
                    switchingProgram.TimeCommands[commandIndex] = timeCommand;
                }
                result = true;
                NotifyPropertyChanged("SelectedTimer");
            }
            SelectedTimer.TimerProgram.HasChanged = true;
            return result;
        }

        /// <summary>
        /// Deletes the time command.
        /// </summary>
        /// <param name="timeCommandId">The time command identifier.</param>
        public bool DeleteTimeCommand(Guid timeCommandId)
        {
            bool result = false;
            ISwitchingProgram switchingProgram = GetSwitchingProgramByTimeCommandId(timeCommandId);
            if (switchingProgram != null)
            {
                // The break right after Remove is required, because moving the foreach on after
                // the collection changes would throw.
                foreach (ITimeCommand timeCommand in switchingProgram.TimeCommands)
                {
                    if (timeCommand.Id.Equals(timeCommandId))
                    {
                        switchingProgram.TimeCommands.Remove(timeCommand);
                        result = true;
                        NotifyPropertyChanged("SelectedTimer");
                        // The remembered command may be the one just deleted, so it is cleared.
                        LastChangedTimeCommandId = Guid.Empty;
                        break;
                    }
                }
            }
            SelectedTimer.TimerProgram.HasChanged = true;
            return result;
        }

        /// <summary>
        /// Deletes the date range.
        /// </summary>
        /// <param name="switchingProgramId">The switching program identifier.</param>
        /// <param name="dateRange">The date range.</param>
        public bool DeleteDateRange(Guid switchingProgramId, DateRange dateRange)
        {
            bool result = false;
            ISwitchingProgram switchingProgram = GetSwitchingProgramById(switchingProgramId);
            if (switchingProgram != null)
            {
                // Only the first equal range is removed. If none is equal, nothing is removed and
                // the priority is still recomputed.
                switchingProgram.DateRanges.Remove(switchingProgram.DateRanges.FirstOrDefault(x => x.Equals(dateRange)));
                // Priority is recomputed because it depends on the remaining ranges. Removing the
                // last range drops it to 0.
                UpdateSwitchingProgramPriority(switchingProgram);
                NotifyPropertyChanged("SelectedTimer");
                result = true;
            }
            SelectedTimer.TimerProgram.HasChanged = true;
            return result;
        }

        /// <summary>
        /// Gets the switching program by id.
        /// </summary>
        /// <param name="switchingProgramId">The switching program id.</param>
        public ISwitchingProgram GetSwitchingProgramById(Guid switchingProgramId)
        {
            ITimerProgram timerProgram = SelectedTimer.TimerProgram;
            if (timerProgram == null)
            {
                return null;
            }
            return timerProgram.SwitchingPrograms.FirstOrDefault(x => x.Id.Equals(switchingProgramId));
        }

        /// <summary>
        /// Saves the switching program.
        /// </summary>
        /// <param name="switchingProgram">The switching program.</param>
        /// <param name="newProgram">if set to <c>true</c> [new program].</param>
        public bool SaveSwitchingProgram(ISwitchingProgram switchingProgram, bool newProgram)
        {
            ISwitchingProgram existingSwitchingProgram = GetSwitchingProgramById(switchingProgram.Id);
            if (existingSwitchingProgram == null)
            {
                // New program has to be added
                if (newProgram)
                {
                    UpdateSwitchingProgramPriority(switchingProgram);
                }
                SelectedTimer.TimerProgram.SwitchingPrograms.Add(switchingProgram);
            }
            else
            {
                // Program already exists, overwrite it
                var programIndex = SelectedTimer.TimerProgram.SwitchingPrograms.IndexOf(existingSwitchingProgram);
                SelectedTimer.TimerProgram.SwitchingPrograms[programIndex] = switchingProgram;
            }
            NotifyPropertyChanged("SelectedTimer");
            SelectedTimer.TimerProgram.HasChanged = true;
            return true;
        }

        /// <summary>
        /// Updates the switching program priority.
        /// </summary>
        /// <param name="program">The program.</param>
        public void UpdateSwitchingProgramPriority(ISwitchingProgram program)
        {
            // Priority comes only from the date ranges: 0 for none, 3 if any range is a single
            // date, otherwise 2. A single date outranks ordinary ranges whatever their order.
            if (program.DateRanges.Count == 0)
            {
                program.Priority = 0;
                return;
            }
            if (program.DateRanges.FirstOrDefault(x => x.IsSingleDate) != null)
            {
                program.Priority = 3;
                return;
            }
            program.Priority = 2;
        }

        /// <summary>
        /// Copies the switching program to channel.
        /// </summary>
        /// <param name="switchingProgramId">The switching program identifier.</param>
        /// <param name="channelId">The channel identifier.</param>
        /// <param name="programNameShort">The new program names short version.</param>
        public bool CopySwitchingProgramToChannel(Guid switchingProgramId, int channelId, string programNameShort)
        {
            // The limit is checked before anything is copied, so a refused copy leaves the timer
            // unchanged.
            if (UsedTotalPrograms >= SelectedTimer.TimerProperties.MaxTotalNumberOfPrograms) return false;
            var program = GetSwitchingProgramById(switchingProgramId).CopyAsNewObject();
            foreach (ITimeCommand timeCommand in program.TimeCommands)
            {
                // Each command gets its own new list that holds only the target channel, so the
                // copies never share a channel list and are moved wholly to that channel.
                var channelList = new SortedObservableCollection<int>(new Interfaces.Utils.Sorting.Comparer.IntegerComparer());
                channelList.SortedAdd(channelId);
                timeCommand.Channels = channelList;
            }
            SelectedTimer.TimerProgram.HasChanged = true;
            // The name is made unique against the programs the selected timer already has.
            program.Name = DataHelper.DefaultProgramName(programNameShort, SelectedTimer.TimerProgram.SwitchingPrograms);
            return SaveSwitchingProgram(program, false);
        }

        /// <summary>
        /// Deletes the switching program.
        /// </summary>
        /// <param name="switchingProgramId">The switching program identifier.</param>
        public bool DeleteSwitchingProgram(Guid switchingProgramId)
        {
            bool result = false;
            ISwitchingProgram switchingProgram = GetSwitchingProgramById(switchingProgramId);
            if (switchingProgram != null)
            {
                SelectedTimer.TimerProgram.SwitchingPrograms.Remove(switchingProgram);
                result = true;
                NotifyPropertyChanged("SelectedTimer");
            }
            SelectedTimer.TimerProgram.HasChanged = true;
            return result;
        }

        /// <summary>
        /// Gets the switching program by time command id.
        /// </summary>
        /// <param name="timeCommandId">The time command id.</param>
        public ISwitchingProgram GetSwitchingProgramByTimeCommandId(Guid timeCommandId)
        {
            ISwitchingProgram result = null;
            // The scan does not stop at the first hit. If an id appears in more than one program,
            // the last program found is returned.
            foreach (ISwitchingProgram switchingProgram in SelectedTimer.TimerProgram.SwitchingPrograms)
            {
                foreach (ITimeCommand timeCommand in switchingProgram.TimeCommands)
                {
                    if (timeCommand.Id.Equals(timeCommandId))
                    {
                        result = switchingProgram;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the timer.
        /// </summary>
        /// <param name="timer">The timer.</param>
        public bool SaveTimer(ITimer timer)
        {
            bool ok;
            // A LAN timer is stored inside its gateway's connected timers, the same place
            // TimerByGuid searches, so it is saved by saving that gateway.
            if (timer.IsLanTimer)
            {
                ok = LanGatewayManager.Instance.SaveLanGateway(DataHelper.GetLanGatewayByTimerId(timer.TimerID));
            }
            else
            {
                ok = TimerManager.Instance.SaveTimer(timer);
            }

            // The changed flag is cleared only after a successful save, so a failed save still
            // shows unsaved changes.
            if (timer.TimerSettings != null & ok)
            {
                timer.TimerSettings.HasChanged = false;
            }

            if (SelectedTimer != null)
            {
                if (timer.TimerID.Equals(SelectedTimer.TimerID))
                {
                    NotifyPropertyChanged("SelectedTimer");
                }
            }
            return ok;
        }

        /// <summary>
        /// Saves the lan gateway.
        /// </summary>
        /// <param name="lanGateway">The lan gateway.</param>
        public bool SaveLanGateway(ILanGateway lanGateway)
        {
            bool ok = LanGatewayManager.Instance.SaveLanGateway(lanGateway);
            // Settings are cleared only after a successful save. Both the selection and the list
            // are refreshed, whichever gateway was saved.
            if (lanGateway.LanGatewaySettings != null & ok)
            {
                lanGateway.LanGatewaySettings.HasChanged = false;
            }
            NotifyPropertyChanged("SelectedLanGateway");
            NotifyPropertyChanged("LanGateways");
            return ok;
        }

        /// <summary>
        /// Saves the group.
        /// </summary>
        /// <param name="group">The group.</param>
        public bool SaveGroup(IGroup group)
        {
            try
            {
                var content = group.ToXml();
                return ApplicationContext.Instance.FileSystem.SaveFile(DataHelper.GetGroupsPathById(group.GroupId), content);
            }
            catch (Exception)
            {
                // Any failure is logged and turned into false, so callers never see the exception.
                Logger.Write(Level.Error, $"{nameof(DataService)}->{nameof(SaveGroup)}: Error saving Group {group})");
                return false;
            }
        }

        /// <summary>
        /// Saves the selected timer.
        /// </summary>
        public bool SaveSelectedTimer()
        {
            if (SelectedTimer == null) return false;
            return SaveTimer(SelectedTimer);
        }

        /// <summary>
        /// Saves the selected LAN gateway.
        /// </summary>
        public bool SaveSelectedLanGateway()
        {
            if (SelectedLanGateway == null) return false;
            return SaveLanGateway(SelectedLanGateway);
        }

        /// <summary>
        /// Saves the astro.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="year">The year.</param>
        /// <param name="columnNames">The column names.</param>
        /// <param name="timerSettings">The timer settings.</param>
        public bool SaveAstro(string filePath, int year, string[] columnNames, ITimerSettings timerSettings)
        {
            return CSVHelper.SaveAstro(filePath, year, columnNames, timerSettings);
        }

        /// <summary>
        /// Saves the astro.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="year">The year.</param>
        /// <param name="columnNames">The column names.</param>
        /// <param name="lanGatewaySettings">The lan gateway settings.</param>
        public bool SaveAstro(string filePath, int year, string[] columnNames, ILanGatewaySettings lanGatewaySettings)
        {
            return CSVHelper.SaveAstro(filePath, year, columnNames, lanGatewaySettings);
        }

        /// <summary>
        /// Adds a copy of the given timer.
        /// </summary>
        public ITimer AddTimerCopy(ITimer timer)
        {
            ITimer copiedTimer = timer.Clone();
            if (!AddTimer(copiedTimer))
            {
                return null;
            }
            return copiedTimer;
        }

        /// <summary>
        /// Adds a new timer.
        /// </summary>
        public bool AddTimer(ITimer timer)
        {
            // The timer is written to storage first and is added to the in-memory list only if
            // that write succeeded. The notification is raised either way.
            bool ok = TimerManager.Instance.SaveTimer(timer);
            if (ok)
            {
                ok = TimerManager.Instance.AddTimer(timer);
            }
            NotifyPropertyChanged("Timer");
            return ok;
        }

        /// <summary>
        /// Adds a new lan gateway.
        /// </summary>
        /// <param name="lanGateway">The lan gateway.</param>
        public bool AddLanGateway(ILanGateway lanGateway)
        {
            bool ok = LanGatewayManager.Instance.SaveLanGateway(lanGateway);
            if (ok)
            {
                ok = LanGatewayManager.Instance.AddLanGateway(lanGateway);
            }
            NotifyPropertyChanged("LanGateways");
            return ok;
        }

        /// <summary>
        /// Gets the lan gateway by guid.
        /// </summary>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        public ILanGateway GetLanGatewayById(Guid lanGatewayId)
        {
            return LanGatewayManager.Instance.GetLanGatewayById(lanGatewayId);
        }

        /// <summary>
        /// Gets the lan gateway by timer id.
        /// </summary>
        /// <param name="timerId">The timer id.</param>
        public ILanGateway GetLanGatewayByTimerId(Guid timerId)
        {
            return LanGatewayManager.Instance.GetLanGatewayByTimerId(timerId);
        }

        /// <summary>
        /// Adds a new group.
        /// </summary>
        /// <param name="group">The group.</param>
        public void AddGroup(IGroup group)
        {
            // The group joins the list only after its file has been written.
            if (SaveGroup(group))
            {
                DataManager.Instance.GroupList.Add(group);
                NotifyPropertyChanged("Groups");
                NotifyPropertyChanged("LanGateways");
            }
        }

        /// <summary>
        /// Determines whether [is timer in group] [the specified timer id].
        /// </summary>
        /// <param name="timerId">The timer id.</param>
        public bool IsTimerInGroup(Guid timerId)
        {
            return Groups.Any(x => x.TimerList.Any(y => y.Equals(timerId)));
        }

        /// <summary>
        /// Deletes a Timer.
        /// </summary>
        public void DeleteTimer(Guid timerId)
        {
            TimerManager.Instance.DeleteTimer(timerId);
            NotifyPropertyChanged("Timer");
        }

        /// <summary>
        /// Deletes the lan gateway.
        /// </summary>
        /// <param name="lanGatewayId">The lan gateway id.</param>
        public bool DeleteLanGateway(Guid lanGatewayId)
        {
            // The selection is cleared before deleting, so no view keeps showing the deleted
            // gateway.
            if (SelectedLanGateway != null)
            {
                if (SelectedLanGateway.LanGatewayId.Equals(lanGatewayId))
                {
                    SetSelectedLanGateway(Guid.Empty);
                }
            }
            var deleteResult = LanGatewayManager.Instance.DeleteLanGateway(lanGatewayId);
            NotifyPropertyChanged("LanGateways");
            return deleteResult;
        }

        /// <summary>
        /// Deletes a group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        public void DeleteGroup(Guid groupId)
        {
            // The group stays in the list when its file could not be deleted.
            if (ApplicationContext.Instance.FileSystem.DeleteFile(DataHelper.GetGroupsPathById(groupId)))
            {
                DataManager.Instance.GroupList.Remove(GroupByGuid(groupId));
                NotifyPropertyChanged("Groups");
                NotifyPropertyChanged("LanGateways");
            }
        }

        /// <summary>
        /// Deletes the bootloader.
        /// </summary>
        public void DeleteBootloader()
        {
            // Only non-template devices with exactly this name are removed. The loop runs over the
            // snapshot built by Devices, not over the shared list.
            foreach (ITimer timer in Devices.Where(x => x.Name.Equals("TimerUpdate")))
            {
                TimerManager.Instance.DeleteTimer(timer.TimerID);
            }

            NotifyPropertyChanged("Timer");
        }

        /// <summary>
        /// Updates the channel names.
        /// </summary>
        public void UpdateChannelNames()
        {
            NotifyPropertyChanged("SelectedTimer");
        }

        /// <summary>
        /// Gets the fixed holidays by country.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        /// <param name="regionName">Name of the region.</param>
        /// <returns>List of holidays.</returns>
        public List<IHolidayCalculation> GetFixedHolidaysByCountry(string countryName, string regionName)
        {
            // Fixed holidays are always computed for the current year.
            return new HolidaysForCountry(DateTime.Now.Year, countryName, regionName).GetHolidays(true);
        }

        /// <summary>
        /// Gets the floating holidays by country.
        /// </summary>
        /// <param name="startYear">The start year.</param>
        /// <param name="endYear">The end year.</param>
        /// <param name="countryName">Name of the country.</param>
        /// <param name="regionName">Name of the region.</param>
        /// <returns>List of holidays.</returns>
        public List<IHolidayCalculation> GetFloatingHolidaysByCountry(int startYear, int endYear, string countryName, string regionName)
        {
            var gesBy = new List<IHolidayCalculation>();
            // Both ends are included, so 2024 to 2026 gives three years of holidays. A start year
            // after the end year returns an empty list.
            for (int i = startYear; i <= endYear; i++)
            {
                var helper = new HolidaysForCountry(i, countryName, regionName);
                gesBy.AddRange(helper.GetHolidays(false));
            }
            return gesBy;
        }

        /// <summary>
        /// Gets the countries.
        /// </summary>
        public List<string> GetCountries()
        {
            return DataManager.Instance.GetCountries();
        }

        /// <summary>
        /// Gets the regions for country.
        /// </summary>
        /// <param name="country">The country.</param>
        public List<string> GetRegionsForCountry(string country)
        {
            return DataManager.Instance.GetRegionsForCountry(country);
        }

        /// <summary>
        /// Determines whether [is connection available].
        /// </summary>
        public bool IsConnectionAvailable()
        {
            return DataManager.Instance.ConnectionAvailable;
        }

        /// <summary>
        /// Subscribes to bluetooth connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public void SubscribeToBluetoothConnection(ITimerConnection connection)
        {
            DataManager.Instance.ConnectionAvailable = connection.CheckConnectionSupport();

            // If the platform has no support, nothing is subscribed and ConnectionAvailable stays
            // false. Handlers attached by an earlier call stay attached.
            if (!DataManager.Instance.ConnectionAvailable)
            {
                return;
            }

            // Handlers are removed before they are added, so repeated calls never attach them
            // twice. Removing a handler that was never attached does nothing.
            connection.TimerDiscovered -= OnTimerDiscovered;
            connection.TimerProgramReceived -= OnTimerProgramReceived;
            connection.TimerOffline -= OnTimerOffline;
            connection.TimerDisconnected -= OnTimerDisconnected;

            connection.TimerDiscovered += OnTimerDiscovered;
            connection.TimerProgramReceived += OnTimerProgramReceived;
            connection.TimerOffline += OnTimerOffline;
            connection.TimerDisconnected += OnTimerDisconnected;
        }

        /// <summary>
        /// Subscribes to bluetooth connection for implementation of bluetooth discovery
        /// and connection with the new approach.
        /// </summary>
        /// <param name="connection">The new connection.</param>
        public void SubscribeToBluetoothConnection(ITimerConnectionNew connection)
        {
            DataManager.Instance.ConnectionAvailable = connection.CheckConnectionSupport();

            if (!DataManager.Instance.ConnectionAvailable)
            {
                return;
            }

            connection.TimerDiscovered -= OnTimerDiscovered;
            connection.TimerProgramReceived -= OnTimerProgramReceived;
            connection.TimerOffline -= OnTimerOffline;
            connection.TimerDisconnected -= OnTimerDisconnected;

            connection.TimerDiscovered += OnTimerDiscovered;
            connection.TimerProgramReceived += OnTimerProgramReceived;
            connection.TimerOffline += OnTimerOffline;
            connection.TimerDisconnected += OnTimerDisconnected;
        }

        /// <summary>
        /// Subscribes to lan connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public void SubscribeToLanConnection(ILanConnection connection)
        {
            connection.LanGatewayDiscovered -= OnLanGatewayDiscovered;
            connection.LanGatewayDiscovered += OnLanGatewayDiscovered;
        }

        /// <summary>
        /// Subscribes to aws connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public void SubscribeToAwsConnection(IAwsConnection connection)
        {
            connection.AddSuccessful -= OnAwsAddSuccessful;
            connection.AddSuccessful += OnAwsAddSuccessful;
            connection.DeviceOffline -= OnAwsDeviceOffline;
            connection.DeviceOffline += OnAwsDeviceOffline;
        }

        /// <summary>
        /// Gets the used memory space.
        /// </summary>
        /// <value>The used memory space.</value>
        public int UsedMemorySpace
        {
            get
            {
                // The count is -1 when no timer or program is selected. The three counts below
                // follow the same rule.
                int result = -1;
                if (SelectedTimer?.TimerProgram != null)
                {
                    result = SelectedTimer.TimerProgram.UsedMemory;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the used switching programs without date.
        /// </summary>
        /// <value>
        /// The used switching programs without date.
        /// </value>
        public int UsedProgramsWithoutDate
        {
            get
            {
                int result = -1;
                if (SelectedTimer?.TimerProgram != null)
                {
                    result = SelectedTimer.TimerProgram.SwitchingProgramsWithoutDate;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the used switching programs with date.
        /// </summary>
        /// <value>The used switching programs with date.</value>
        public int UsedProgramsWithDate
        {
            get
            {
                int result = -1;
                if (SelectedTimer?.TimerProgram != null)
                {
                    result = SelectedTimer.TimerProgram.SwitchingProgramsWithDate;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the used total programs.
        /// </summary>
        /// <value>
        /// The used total programs.
        /// </value>
        public int UsedTotalPrograms
        {
            get
            {
                int result = -1;
                if (SelectedTimer?.TimerProgram != null)
                {
                    result = SelectedTimer.TimerProgram.TotalSwitchingPrograms;
                }
                return result;
            }
        }

        /// <summary>
        /// Imports the template.
        /// </summary>
        /// <param name="xmlContent">Content of the XML.</param>
        /// <returns>The imported template timer.</returns>
        public ITimer ImportTemplate(string xmlContent)
        {
            return DataHelper.ImportTemplate(xmlContent, this);
        }

        /// <summary>
        /// Defaults the name of the program.
        /// </summary>
        /// <param name="programName">Name of the program.</param>
        /// <param name="switchingPrograms">The switching programs.</param>
        public string DefaultProgramName(string programName, ObservableCollection<ISwitchingProgram> switchingPrograms)
        {
            return DataHelper.DefaultProgramName(programName, switchingPrograms);
        }

        /// <summary>
        /// Updates the channels data.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="bluetoothAddress">The bluetooth address.</param>
        /// <param name="channels">The channels.</param>
        public async Task UpdateChannelsData(IConnectionManager connection, string bluetoothAddress, ObservableCollection<IChannel> channels)
        {
            await DataHelper.UpdateChannelsData(connection, bluetoothAddress, channels);
        }

        /// <summary>
        /// Updates a channel's data.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="bluetoothAddress">The bluetooth address.</param>
        /// <param name="channel">The channel.</param>
        public async Task UpdateChannelData(IConnectionManager connection, string bluetoothAddress, IChannel channel)
        {
            await DataHelper.UpdateChannelData(connection, bluetoothAddress, channel);
        }

        /// <summary>
        /// Updates the channel extensions.
        /// </summary>
        /// <param name="timer">The timer.</param>
        /// <param name="channelCount">The channel count.</param>
        public void UpdateChannelExtensions(ITimer timer, int channelCount)
        {
            DataHelper.UpdateChannelExtensions(timer, channelCount);
        }

        /// <summary>
        /// Updates the lan gateway list.
        /// </summary>
        public void UpdateLanGatewayList()
        {
            NotifyPropertyChanged("LanGateways");
        }

        /// <summary>
        /// Checks the type of the timer.
        /// </summary>
        /// <param name="timer">The timer.</param>
        /// <param name="type">The type.</param>
        public bool CheckTimerType(ITimer timer, TimerType type)
        {
            return DataHelper.CheckTimerType(timer, type);
        }

        /// <summary>
        /// Gets the oem timer type by id.
        /// </summary>
        /// <param name="typeID">The type id.</param>
        public OemTimerType GetOemTypeFromId(int typeID)
        {
            // The device type sits above the low four bits of the type id, and those low bits are
            // ignored. Example: 0x93 (147) >> 4 = 9, which gives Premium. Values 6, 7, 13 and
            // above, and negative ids, give Invalid. This mapping must match the one in
            // GetPropertiesByOemType.
            int type = typeID >> 4;
            switch (type)
            {
                case 1:
                    return OemTimerType.Essential;

                case 2:
                    return OemTimerType.Exclusiv;

                case 3:
                    return OemTimerType.Plus;

                case 4:
                    return OemTimerType.Compact;

                case 5:
                    return OemTimerType.Trend;

                case 8:
                    return OemTimerType.Easy;

                case 9:
                    return OemTimerType.Premium;

                case 10:
                    return OemTimerType.Premium2Channel;

                case 11:
                    return OemTimerType.Premium3PlusChannel;

                case 12:
                    return OemTimerType.TasuEssential;

                default:
                    return OemTimerType.Invalid;
            }
        }

        /// <summary>
        /// Sets the type of the selected timer.
        /// </summary>
        /// <param name="device">The device.</param>
        public void SetSelectedTimerType(DeviceInfo device)
        {
            if (SelectedTimer != null)
            {
                var sb = new StringBuilder();
                sb.Append(Environment.NewLine + " BASE TEMPLATES " + Environment.NewLine);
                foreach (ITimer templateFile in TemplateTimer)
                {
                    sb.Append(
                        $"[Name: {templateFile.TimerProperties.ModelName}, Type: {templateFile.TimerProperties.TimerType}, OEMType: {templateFile.TimerProperties.OemTimerType}]{Environment.NewLine}");
                }

                Logger.Write(Level.Trace, $"{sb}");

                var timerProperties =
                    TemplateTimer.FirstOrDefault(
                        timer => timer.TimerProperties.OemTimerType == device.OemTimerType);
                if (timerProperties != null)
                {
                    // A ChannelCount of 0 means the properties were never filled in. Only then are
                    // the template's properties copied over, with the device's own type name,
                    // type, OEM type and manufacturer laid on top. Properties that are already
                    // filled in are kept.
                    if (SelectedTimer.TimerProperties.ChannelCount == 0)
                    {
                        SelectedTimer.TimerProperties = timerProperties.TimerProperties.Clone();
                        SelectedTimer.TimerProperties.TimerTypeName = device.TimerShortName;
                        SelectedTimer.TimerProperties.TimerType = device.TimerType;
                        SelectedTimer.TimerProperties.OemTimerType = device.OemTimerType;
                        SelectedTimer.TimerProperties.Manufacturer = device.Manufacturer;
                    }

                    // Versions are refreshed on every call, even when the properties were already
                    // filled in.
                    SelectedTimer.TimerProperties.OEMVersion = device.OemVersion;
                    SelectedTimer.TimerProperties.FirmwareVersion = device.FirmwareVersion;

                    if (SelectedTimer.TimerSettings == null)
                    {
                        SelectedTimer.TimerSettings = timerProperties.TimerSettings.Clone();
                    }
                    else
                    {
                        // Channels are filled in only when the list is empty, so channels the user
                        // has already set up are kept. Each channel is cloned so the timer never
                        // shares channel objects with the template.
                        if (SelectedTimer.TimerSettings.TimerChannels.Count == 0)
                        {
                            foreach (IChannel chan in timerProperties.TimerSettings.TimerChannels)
                            {
                                SelectedTimer.TimerSettings.TimerChannels.Add(chan.Clone());
                            }
                            // Runs once after all template channels have been added.
                            SelectedTimer.TimerSettings.UpdateChannels();
                        }
                    }
                    SaveSelectedTimer();
                    Logger.Write(Level.Trace,
                        $"{nameof(DataService)}->{nameof(SetSelectedTimerType)}: {SelectedTimer.TimerProperties.OemTimerType}");
                }
                else
                {
                    Logger.Write(Level.Error,
                        $"{nameof(DataService)}->{nameof(SetSelectedTimerType)}: Unkown timertype");
                }
            }
        }

        /// <summary>
        /// Determines whether [has timer settings changed].
        /// </summary>
        public bool HasTimerSettingsChanged()
        {
            // This is false when no timer or no settings are selected.
            return SelectedTimer?.TimerSettings != null && SelectedTimer.TimerSettings.HasChanged;
        }

        /// <summary>
        /// Sets the timer settings changed.
        /// </summary>
        /// <param name="changed">if set to <c>true</c> [changed].</param>
        public void SetTimerSettingsChanged(bool changed)
        {
            if (SelectedTimer?.TimerSettings != null)
            {
                SelectedTimer.TimerSettings.HasChanged = changed;
            }
        }

        /// <summary>
        /// Updates the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public void UpdateProperty(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True if a new switching program with date is still allowed.
        /// </summary>
        public bool IsNewSwitchingProgramWithDateAllowed
        {
            get
            {
                // A dated program also counts toward the total, so both limits must have room
                // left. Example for Plus, with limits of 50 and 50: 50 programs in total blocks
                // new ones with or without a date.
                if (!IsNewSwitchingProgramWithoutDateAllowed) return false;
                return UsedProgramsWithDate < SelectedTimer.TimerProperties.MaxNumberProgramsWithDate;
            }
        }

        /// <summary>
        /// True if a new switching program without date is still allowed.
        /// </summary>
        public bool IsNewSwitchingProgramWithoutDateAllowed
        {
            get
            {
                if (SelectedTimer?.TimerProperties == null) return false;
                return UsedTotalPrograms < SelectedTimer.TimerProperties.MaxTotalNumberOfPrograms;
            }
        }

        /// <summary>
        /// Gets the memory left.
        /// </summary>
        public int MemoryLeft
        {
            get
            {
                if (SelectedTimer?.TimerProperties == null) return 0;
                // Example: 500 memory spaces with 120 used leaves 380.
                return SelectedTimer.TimerProperties.MemorySpaces - UsedMemorySpace;
            }
        }

        /// <summary>
        /// Gets the last changed time command identifier.
        /// </summary>
        public Guid LastChangedTimeCommandId { get; set; }

        /// <summary>
        /// Gets the last changed date range.
        /// </summary>
        public DateRange LastChangedDateRange { get; set; }

        /// <summary>
        /// Resets the last changed information.
        /// </summary>
        public void ResetLastChangedInfo()
        {
            LastChangedDateRange = null;
            LastChangedTimeCommandId = Guid.Empty;
        }

        /// <summary>
        /// Called when [lan gateway updated].
        /// </summary>
        /// <param name="lanGateway">The lan gateway.</param>
        public void LanGatewayUpdated(ILanGateway lanGateway)
        {
            // Stamped with local time. Views are refreshed only if this gateway is the selected
            // one.
            lanGateway.LastSync = DateTime.Now;
            LanGatewayManager.Instance.SaveLanGateway(lanGateway);
            if (SelectedLanGateway != null && SelectedLanGateway.LanGatewayId.Equals(lanGateway.LanGatewayId))
            {
                NotifyPropertyChanged("SelectedLanGateway");
            }
        }

        /// <summary>
        /// Gets the unique name of the group.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <param name="name">The name.</param>
        private string GetUniqueGroupName(ObservableCollection<IGroup> groups, string name)
        {
            string resultName = name;
            int i = 0;
            // The counter is added to the original name and does not build up on earlier tries.
            // Example: with "Room" and "Room1" taken, "Room" becomes "Room2". The match is
            // case-sensitive.
            while (groups.Any(x => x.Name.Equals(resultName)))
            {
                resultName = $"{name}{(i = i + 1)}";
            }
            return resultName;
        }

        /// <summary>
        /// Helper function to get a timer by having its guid.
        /// </summary>
        /// <param name="timerId">Id of the timer</param>
        private ITimer TimerByGuid(Guid timerId)
        {
            // An empty id never matches, so SetSelectedTimer(Guid.Empty) clears the selection.
            if (timerId.Equals(Guid.Empty)) return null;

            // Check in the normal timer list
            foreach (ITimer t in DataManager.Instance.TimerList)
            {
                var id = t.TimerID;
                if (id.Equals(timerId))
                {
                    return t;
                }
            }

            // Check in the template timer list
            foreach (ITimer t in DataManager.Instance.TemplateTimerList)
            {
                var id = t.TimerID;
                if (id.Equals(timerId))
                {
                    return t;
                }
            }

            // Check in the lan gateway timer list
            foreach (ILanGateway lanGateway in DataManager.Instance.LanGatewayList)
            {
                foreach (ITimer t in lanGateway.LanGatewaySettings.ConnectedTimers)
                {
                    var id = t.TimerID;
                    if (id.Equals(timerId))
                    {
                        return t;
                    }
                }
            }

            // No timer found, so return null
            return null;
        }

        /// <summary>
        /// Helper function to get a lan gateway by having its guid.
        /// </summary>
        /// <param name="lanGatewayId">Id of the lan gateway</param>
        private ILanGateway LanGatewayByGuid(Guid lanGatewayId)
        {
            if (lanGatewayId.Equals(Guid.Empty)) return null;

            // Check in the lan gateway list
            foreach (ILanGateway lanGateway in DataManager.Instance.LanGatewayList)
            {
                if (lanGateway.LanGatewayId.Equals(lanGatewayId))
                {
                    return lanGateway;
                }
            }

            // No lan gateway found, so return null
            return null;
        }

        /// <summary>
        /// Helper function to get a group by having its guid.
        /// </summary>
        /// <param name="groupId">Id of the group</param>
        private IGroup GroupByGuid(Guid groupId)
        {
            if (groupId.Equals(Guid.Empty)) return null;

            // Check in the group list
            foreach (IGroup group in DataManager.Instance.GroupList)
            {
                if (group.GroupId.Equals(groupId))
                {
                    return group;
                }
            }

            // No group found, so return null
            return null;
        }

        /// <summary>
        /// Binded event to timer discovered.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments with the new discovered timer.</param>
        private void OnTimerDiscovered(object sender, Interfaces.Utils.Connection.Events.DeviceDiscoveredEventArgs e)
        {
            // Known timers are matched only by Bluetooth address.
            var timer = Timer.FirstOrDefault(x => x.BluetoothAddress.Equals(e.Address));

            Logger.Write(Level.Trace, $"DataService->OnTimerDiscovered: {e.DeviceName} - {e.Address}");
            if (timer == null)
            {
                TimerProperties timerProperties = GetPropertiesByOemType(e.TypeID);
                timer = new Timer(WelnodexCharacterHelper.RemoveInvalidWelnodexChars(e.DeviceName))
                {
                    Id = e.Id,
                    BluetoothAddress = e.Address,
                    NativeMac = e.NativeMac,
                    OnlineState = true,
                    TimerProperties = timerProperties
                };
                Logger.Write(Level.Trace, $"DataService->OnTimerDiscovered: Timer added: Name: {e.DeviceName}, Address: {e.Address}");
                // The renaming below happens after AddTimer, so the stored file keeps the device
                // name until the timer is saved again.
                AddTimer(timer);

                if (timer.TimerProperties.OemTimerType == OemTimerType.TasuEssential)
                {
                    if (timer.Name.Contains("Tasu"))
                    {
                        // The last four characters of the serial are used. Example: "A1234567"
                        // gives "4567", and an empty serial gives an empty suffix.
                        string serial = string.IsNullOrEmpty(timer.SerialNumber)
                            ? ""
                            : timer.SerialNumber.Substring(timer.SerialNumber.Length - 4, 4);

                        timer.Name = "Topica" + timer.TimerProperties.TimerTypeName + " " + serial;
                    }

                    NotifyPropertyChanged("Timer");
                }
            }
            else
            {
                Logger.Write(Level.Trace, $"DataService->OnTimerDiscovered: Timer set online: Name: {e.DeviceName}, Address: {e.Address}");
                // A timer that is found again is marked online and its native MAC is refreshed.
                // Its stored properties are not replaced.
                timer.OnlineState = true;
                timer.NativeMac = e.NativeMac;
                if (timer.Name == "Unknown Name")
                {
                    string serial = string.IsNullOrEmpty(timer.SerialNumber)
                        ? ""
                        : timer.SerialNumber.Substring(timer.SerialNumber.Length - 4, 4);
                    timer.Name = "Talento" + timer.TimerProperties.TimerTypeName + " " + serial;
                }

                if (timer.TimerProperties.OemTimerType == OemTimerType.TasuEssential)
                {
                    if (timer.Name.Contains("Tasu"))
                    {
                        string serial = string.IsNullOrEmpty(timer.SerialNumber)
                            ? ""
                            : timer.SerialNumber.Substring(timer.SerialNumber.Length - 4, 4);

                        timer.Name = "Topica" + timer.TimerProperties.TimerTypeName + " " + serial;
                    }
                }

                NotifyPropertyChanged("Timer");
                if (SelectedTimer != null)
                {
                    if (timer.TimerID.Equals(SelectedTimer.TimerID))
                    {
                        NotifyPropertyChanged("SelectedTimer");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the default timer properties based on the oem type.
        /// </summary>
        /// <param name="typeID">The type id.</param>
        public static TimerProperties GetPropertiesByOemType(int typeID)
        {
            var timerProperties = DataHelper.DefaultTimerProperties();
            // Same mapping as GetOemTypeFromId, which must be kept in step. Example: 0x52 >> 4 =
            // 5, which gives Trend.
            int type = typeID >> 4;
            switch (type)
            {
                case 1:
                    timerProperties.OemTimerType = OemTimerType.Essential;
                    break;
                case 2:
                    timerProperties.OemTimerType = OemTimerType.Exclusiv;
                    break;
                case 3:
                    timerProperties.OemTimerType = OemTimerType.Plus;
                    break;
                case 4:
                    timerProperties.OemTimerType = OemTimerType.Compact;
                    break;
                case 5:
                    timerProperties.OemTimerType = OemTimerType.Trend;
                    break;
                case 8:
                    timerProperties.OemTimerType = OemTimerType.Easy;
                    break;
                case 9:
                    timerProperties.OemTimerType = OemTimerType.Premium;
                    break;
                case 10:
                    timerProperties.OemTimerType = OemTimerType.Premium2Channel;
                    break;
                case 11:
                    timerProperties.OemTimerType = OemTimerType.Premium3PlusChannel;
                    break;
                case 12:
                    timerProperties.OemTimerType = OemTimerType.TasuEssential;
                    break;
                default:
                    timerProperties.OemTimerType = OemTimerType.Invalid;
                    break;
            }

            // Invalid types keep the plain defaults, with no manufacturer and no limits set.
            if (timerProperties.OemTimerType == OemTimerType.Invalid) return timerProperties;

            timerProperties.Manufacturer = "Grässlin GmbH";

            timerProperties.TimerType = DeviceInfo.GetDeviceTypeByOemTimerType(timerProperties.OemTimerType);
            timerProperties.TimerTypeName = timerProperties.TimerType.ToString();

            // Timer types without a case here keep the limits from DefaultTimerProperties.
            // MaxNumberProgramsWithDate never exceeds MaxTotalNumberOfPrograms, so the total limit
            // is always the one reached first.
            switch (timerProperties.TimerType)
            {
                case TimerType.Easy:
                    timerProperties.ChannelCount = 1;
                    timerProperties.MaxNumberProgramsWithDate = 1;
                    timerProperties.MaxTotalNumberOfPrograms = 10;
                    timerProperties.MaxChannelExtensions = 0;
                    timerProperties.MemorySpaces = 100;
                    timerProperties.AdvancedMode = false;
                    timerProperties.Astro = false;
                    break;

                case TimerType.Essential:
                    timerProperties.ChannelCount = 1;
                    timerProperties.MaxNumberProgramsWithDate = 1;
                    timerProperties.MaxTotalNumberOfPrograms = 10;
                    timerProperties.MaxChannelExtensions = 0;
                    timerProperties.MemorySpaces = 100;
                    timerProperties.AdvancedMode = false;
                    timerProperties.Astro = false;
                    break;

                case TimerType.Compact_Exclusiv:
                    timerProperties.ChannelCount = 2;
                    timerProperties.MaxNumberProgramsWithDate = 2;
                    timerProperties.MaxTotalNumberOfPrograms = 10;
                    timerProperties.MaxChannelExtensions = 0;
                    timerProperties.MemorySpaces = 100;
                    timerProperties.AdvancedMode = false;
                    timerProperties.Astro = false;
                    break;
                case TimerType.Plus:
                    timerProperties.ChannelCount = 1;
                    timerProperties.MaxNumberProgramsWithDate = 50;
                    timerProperties.MaxTotalNumberOfPrograms = 50;
                    timerProperties.MaxChannelExtensions = 0;
                    timerProperties.MemorySpaces = 500;
                    timerProperties.AdvancedMode = true;
                    timerProperties.Astro = true;
                    break;
                case TimerType.Premium_2_channel:
                    timerProperties.ChannelCount = 2;
                    timerProperties.MaxNumberProgramsWithDate = 50;
                    timerProperties.MaxTotalNumberOfPrograms = 50;
                    timerProperties.MaxChannelExtensions = 0;
                    timerProperties.MemorySpaces = 500;
                    timerProperties.AdvancedMode = true;
                    timerProperties.Astro = true;
                    break;
                case TimerType.Premium_3_plus_channel:
                    timerProperties.ChannelCount = 2;
                    timerProperties.MaxNumberProgramsWithDate = 80;
                    timerProperties.MaxTotalNumberOfPrograms = 80;
                    timerProperties.MaxChannelExtensions = 3;
                    timerProperties.MemorySpaces = 800;
                    timerProperties.AdvancedMode = true;
                    timerProperties.Astro = true;
                    break;
            }

            return timerProperties;
        }

        /// <summary>
        /// Binded event to timer offline event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments with disconnected timer information.</param>
        private void OnTimerOffline(object sender, Interfaces.Utils.Connection.Events.DeviceDisconnectedEventArgs e)
        {
            // Offline timers are matched by address or by id.
            ITimer onlineTimer = Timer.FirstOrDefault(x => x.BluetoothAddress.Equals(e.Address) || x.Id.Equals(e.Id));
            if (onlineTimer != null)
            {
                onlineTimer.OnlineState = false;
                NotifyPropertyChanged("Timer");
                NotifyPropertyChanged("SelectedTimer");
            }
        }

        /// <summary>
        /// Binded event to timer disconnected event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments with disconnected timer information.</param>
        private void OnTimerDisconnected(object sender, Interfaces.Utils.Connection.Events.DeviceDisconnectedEventArgs e)
        {
            // The online state is left as it is here. Views are only asked to refresh.
            ITimer disconnectedTimer = Timer.FirstOrDefault(x => x.BluetoothAddress.Equals(e.Address) || x.Id.Equals(e.Id));
            if (disconnectedTimer != null)
            {
                NotifyPropertyChanged("Timer");
                NotifyPropertyChanged("SelectedTimer");
            }
        }

        /// <summary>
        /// Binded event for lan gateway discoverd.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Contains the discoverd lan gateway.</param>
        private void OnLanGatewayDiscovered(object sender, Interfaces.Utils.Connection.Events.LanGatewayDiscoveredEventArgs e)
        {
            if (e.LanGateway == null) return;

            // The match is by gateway id first, then by Bluetooth address ignoring case.
            ILanGateway lanGateway = LanGateways.FirstOrDefault(x => x.LanGatewayId.Equals(e.LanGateway.LanGatewayId));

            if (lanGateway == null)
            {
                lanGateway = LanGateways.FirstOrDefault(x => x.BluetoothAddress.ToLower().Equals(e.LanGateway.BluetoothAddress.ToLower()));
            }

            Logger.Write(Level.Trace, $"DataService->OnLanGatewayDiscovered: {e.LanGateway.Name} - {e.LanGateway.LanGatewayId}");

            if (lanGateway == null)
            {
                Logger.Write(Level.Trace, $"DataService->OnLanGatewayDiscovered: Add new lan gateway");
                // The online flag is set before AddLanGateway, so the first save already stores
                // it.
                e.LanGateway.LanOnlineState = true;
                AddLanGateway(e.LanGateway);
            }
            else
            {
                Logger.Write(Level.Trace, $"DataService->OnLanGatewayDiscovered: Set lan gateway online");
                if (e.LanGateway.NetConfig != null)
                {
                    // A clone is stored, so the known gateway never shares the NetConfig object
                    // held in the event.
                    lanGateway.NetConfig = (Interfaces.Common.INetConfig)e.LanGateway.NetConfig.Clone();
                }
                lanGateway.LanOnlineState = true;
                lanGateway.BluetoothAddress = e.LanGateway.BluetoothAddress;
                // Status messages go through ApplyStatus, and full discoveries replace the
                // settings through OverrideSettings.
                if (e.LanGateway.IsFromStatus)
                {
                    lanGateway.ApplyStatus( e.LanGateway);
                } else
                {
                    lanGateway.OverrideSettings(e.LanGateway);
                }
                NotifyPropertyChanged("LanGateways");
                if (SelectedLanGateway != null)
                {
                    if (lanGateway.LanGatewayId.Equals(SelectedLanGateway.LanGatewayId))
                    {
                        NotifyPropertyChanged("SelectedLanGateway");
                    }
                }
            }
        }

        /// <summary>
        /// Binded event for aws discovery.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Contains the discoverd lan gateway.</param>
        private void OnAwsAddSuccessful(object sender, Interfaces.Utils.Connection.Events.AddSuccessfulEventArgs e)
        {
            if (e.LanGateway == null) return;

            // Only the gateway id is used here. Unlike LAN discovery, there is no fallback to the
            // Bluetooth address.
            ILanGateway lanGateway = GetLanGatewayById(e.LanGateway.LanGatewayId);

            Logger.Write(Level.Trace, $"DataService->OnLanGatewayDiscovered: {e.LanGateway.Name} - {e.LanGateway.LanGatewayId}");

            if (lanGateway == null)
            {
                Logger.Write(Level.Trace, $"DataService->OnLanGatewayDiscovered: Add new lan gateway");
                e.LanGateway.AwsOnlineState = true;
                e.LanGateway.ConnectedToAws = true;
                AddLanGateway(e.LanGateway);
            }
            else
            {
                Logger.Write(Level.Trace, $"DataService->OnLanGatewayDiscovered: Set lan gateway online");
                lanGateway.AwsOnlineState = true;
                lanGateway.ConnectedToAws = true;
                lanGateway.OverrideSettings(e.LanGateway);
                NotifyPropertyChanged("LanGateways");

                if (SelectedLanGateway != null)
                {
                    if (lanGateway.LanGatewayId.Equals(SelectedLanGateway.LanGatewayId))
                    {
                        NotifyPropertyChanged("SelectedLanGateway");
                    }
                }
            }
        }

        /// <summary>
        /// Binded event for aws device offline.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Contains the id of the lan gateway gone offline.</param>
        private void OnAwsDeviceOffline(object sender, Interfaces.Utils.Connection.Events.DeviceOfflineEventArgs e)
        {
            ILanGateway lanGateway = GetLanGatewayById(e.LanGatewayId);

            Logger.Write(Level.Trace, $"DataService->OnAwsDeviceOffline: {e.LanGatewayId}");

            if (lanGateway != null)
            {
                lanGateway.AwsOnlineState = false;
                lanGateway.ConnectedToAws = false;
                NotifyPropertyChanged("LanGateways");

                if (SelectedLanGateway != null)
                {
                    if (lanGateway.LanGatewayId.Equals(SelectedLanGateway.LanGatewayId))
                    {
                        NotifyPropertyChanged("SelectedLanGateway");
                    }
                }
            }
        }

        /// <summary>
        /// Binded event for timer program received.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Contains the timer program.</param>
        private void OnTimerProgramReceived(object sender, Interfaces.Utils.Connection.Events.TimerProgramReceivedEventArgs e)
        {
            ITimerProgram program = e.TimerProgram;
            // A null program is ignored and nothing is saved.
            if (program == null) return;
            if (DataManager.Instance.SelectedTimer == null) return;
            // The received programs always go to the selected timer, whichever device sent them.
            // The whole collection is replaced, not merged.
            DataManager.Instance.SelectedTimer.TimerProgram.SwitchingPrograms = program.SwitchingPrograms;
            SaveSelectedTimer();
            NotifyPropertyChanged("SelectedTimer");
        }

        /// <summary>
        /// Helper function to notify whenever a property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
