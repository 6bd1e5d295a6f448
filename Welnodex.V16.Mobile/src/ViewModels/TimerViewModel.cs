using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using TimerType = Welnodex.V16.Mobile.Enums.TimerType;
using Unity;
using Xamarin.Forms;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.ViewModels
{
    /// <summary>
    /// View model for timers list.
    /// </summary>
    /// <seealso cref="T:Welnodex.V16.Mobile.ViewModels.BaseViewModel" />
    public class TimerViewModel : BaseViewModel
    {
        #region Fields

        private TimerGroup[] _groupedTimerData;
        private bool _isBluetoothSearchBusy;
        private ICommand _refreshTimerListCommand;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container"></param>
        /// <param name="dataService"></param>
        /// <param name="parameters"></param>
        public TimerViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) : base(container, dataService, parameters)
        {
            // The handler is attached before the first grouping, so a "Timer" change from the
            // service also rebuilds the groups.
            InitServices();

            // The cast throws if the Modus entry is missing or not a TimerType. PageType must be
            // set before UpdateGroupedTimerData, because the grouping and AvailableTimers branch
            // on it.
            PageType = (TimerType)parameters.Parameters[PageParameter.Modus];
            UpdateGroupedTimerData();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        /// <value>
        /// The copyright.
        /// </value>
        public string Copyright
        {
            get { return ApplicationContext.Instance.CopyrightText; }
        }

        /// <summary>
        /// Available Timers
        /// a flat list of timers
        /// </summary>
        private ObservableCollection<ITimer> AvailableTimers
        {
            get
            {
                if (PageType == TimerType.Device)
                {
                    // Special auslsiting for Android and CE2 :
                    // Firmware Version CE2 < 5.0.0.0 refused these timers
                    if (Device.RuntimePlatform.Equals(nameof(Device.Android)) && (FirmwareDevice.FirmwareVersion.StartsWith("4.")))
                    {
                        const string regex = "^TalentoCE2 [0-9ABCDEF]{4}$";
                        // Names that are null are dropped; the rest are kept only if they do not
                        // fully match the pattern. The result is a new copy, so changes to
                        // DataService.Devices after this call do not reach it.
                        return new ObservableCollection<ITimer>(DataService.Devices.Where(x => x.Name != null && !Regex.IsMatch(x.Name,regex)));
                    }
                    else
                    {
                        // The live service collection is returned as is, not a copy, so callers
                        // read the current device list.
                        return DataService.Devices;
                    }
                }
                else
                    return DataService.Templates;
            }
        }

        /// <summary>
        /// Page type timer / template.
        /// </summary>
        public TimerType PageType { get; }

        /// <summary>
        /// Headline shown if no data.
        /// </summary>
        public string NoDataHeadline
        {
            get { return Localisation.Translate(PageType == TimerType.Device ? "online" : "templates"); }
        }

        /// <summary>
        /// The graphic source shown if no data.
        /// </summary>
        public string NoDataImageSource
        {
            get { return IsPageTypeDevice ? ImageHelper.SOURCE_TABLE_START_SEARCH_DEVICES : ImageHelper.SOURCE_TABLE_ADD_TEMPLATE; }
        }

        /// <summary>
        /// Text shown, if no data.
        /// </summary>
        public string NoDataText
        {
            get { return Localisation.Translate(PageType == TimerType.Device ? "noDataDevices" : "noDataTemplates"); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has form data.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has form data; otherwise, <c>false</c>.
        /// </value>
        public bool HasFormData
        {
            // This counts the raw filtered timers, not the groups. It matches the grouped list
            // only because empty groups are never added, so the list is empty exactly when this
            // count is zero.
            get { return AvailableTimers.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is page type device.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is page type timer; otherwise, <c>false</c>.
        /// </value>
        public bool IsPageTypeDevice
        {
            get { return PageType == TimerType.Device; }
        }

        /// <summary>
        /// Data for the list view.
        /// Devices or templates grouped by online status or type.
        /// </summary>
        public TimerGroup[] GroupedTimerData
        {
            get => _groupedTimerData;
            private set
            {
                // The check compares references. Each rebuild produces a new array, so in practice
                // every update raises the change events.
                if (_groupedTimerData != value)
                {
                    _groupedTimerData = value;
                    OnPropertyChanged(nameof(GroupedTimerData));
                    // HasFormData has no setter of its own, so it is raised here to let bindings
                    // on the empty hint refresh together with the list.
                    OnPropertyChanged(nameof(HasFormData));
                }
            }
        }

        /// <summary>
        /// Command for refreshing data model -> the list view.
        /// </summary>
        public ICommand RefreshTimerListCommand

        {
            // The command is created once on first access and reused afterwards.
            get { return _refreshTimerListCommand ?? (_refreshTimerListCommand = new Command(() => HandleRefreshTimerList())); }
        }

        /// <summary>
        /// The flag used to display of an ActivityIndicator.
        /// A search for a timer is performed with Bluetooth library.
        /// </summary>
        public bool IsBluetoothSearchBusy
        {
            get { return _isBluetoothSearchBusy; }
            private set
            {
                // The value is always set and the event is always raised, even when the value is
                // the same as before.
                _isBluetoothSearchBusy = value;
                OnPropertyChanged(nameof(IsBluetoothSearchBusy));
            }
        }

        #endregion Properties

        /// <summary>
		/// Checks the Bluetooth connection status.
		/// </summary>
		/// <returns>True, if the Bluetooth connection on iOS device is enabled, otherwise False.</returns>
		public async Task<bool> IsBluetoothOnDeviceEnable()
        {
            return await ConnectionManagerMobile.Instance.ConnectionManager.BluetoothConnection.IsConnectionEnabled();
        }

        /// <summary>
		/// Reset/clean of all existing connection data left over from a previous incomplete search event.
		/// </summary>
		public void ResetBluetoothConnections()
        {
            // Only Cleanup if Bluetooth timer is present. If not, no cleanup needed.
            if (ConnectionManagerMobile.Instance.Timer != null && (ConnectionManagerMobile.Instance.IsCleaningUpBluetoothConnection == false))
            {
                ConnectionManagerMobile.Instance.CleanUp();
            }
            IsBluetoothSearchBusy = false;
        }

        /// <summary>
        /// Handles the pull to refresh.
        /// Starts a new search for timer devices.
        /// </summary>
        public void HandleRefreshTimerList()
        {
            //Check if any Bluetooth activity busy
            if (IsBluetoothSearchBusy)
            {
                return;
            }

            // This only sets the busy flag; the flag is cleared again by StopSearchingTimer,
            // ResetBluetoothConnections or the scan timeout.
            IsBluetoothSearchBusy = true;
        }

        /// <summary>
        /// Initializes the services.
        /// </summary>
        private void InitServices()
        {
            DataService.PropertyChanged += OnDataServicePropertyChanged;
        }

        /// <summary>
        /// Adds callback when search timeouts.
        /// </summary>
        /// <param name="timeoutEvent">The callback.</param>
        public void AddScanTimeoutCallback(EventHandler<EventArgs> timeoutEvent)
        {
            // Handlers added here are never removed by RemoveSearchDeviceEvents, so each call adds
            // one more subscription.
            ConnectionManagerMobile.Instance.ConnectionManager.BluetoothConnection.ScanTimeoutElapsed += timeoutEvent;
        }

        /// <summary>
        /// Starts the timer search.
        /// The search result can be asynchronous be removed from the search list.
        /// </summary>
        public void StartSearchingTimer()
        {
            // delete all timers with OemType USB from search
            foreach (var item in DataService.Devices.ToList())
            {
                if (item.TimerProperties.OemTimerType.Equals(OemTimerType.USB))
                {
                    DataService.DeleteTimer(item.TimerID);
                }
            }

            // The catch only covers DeleteBootloader and starting the task. Exceptions raised
            // inside Task.Run end up on the unobserved task and are not logged here.
            try
            {
                DataService.DeleteBootloader();
                var task = Task.Run(() =>
                {
                    // The handler is removed before it is added so that repeated searches keep at
                    // most one subscription of OnScanTimerTimeoutElapsed.
                    RemoveSearchDeviceEvents();
                    AddSearchDeviceEvents();
                    ConnectionManagerMobile.Instance.ConnectionManager.BluetoothConnection.StartBluetoothScan();
                });
            }
            catch (Exception e)
            {
                Logger.Write(Level.Error, "TimerViewModel->StartSearchingTimer: Error searching for timer | " + e.Message);
            }
        }

        /// <summary>
        /// Stops timer search and cleans up the search event's callback.
        /// </summary>
        public void StopSearchingTimer()
        {
            try
            {
                // The busy flag is cleared first, so the indicator goes off even if stopping the
                // scan throws.
                IsBluetoothSearchBusy = false;
                RemoveSearchDeviceEvents();
                ConnectionManagerMobile.Instance.ConnectionManager.BluetoothConnection.StopBluetoothScan();
            }
            catch (Exception e)
            {
                Logger.Write(Level.Error, "TimerViewModel->StopSearchingTimer: Error stopping the search for timer | " + e.Message);
            }
        }

        /// <summary>
        /// Adds the device search events.
        /// </summary>
        private void AddSearchDeviceEvents()
        {
            ConnectionManagerMobile.Instance.ConnectionManager.BluetoothConnection.ScanTimeoutElapsed += OnScanTimerTimeoutElapsed;
        }

        /// <summary>
        /// Removes the device search events.
        /// </summary>
        private void RemoveSearchDeviceEvents()
        {
            ConnectionManagerMobile.Instance.ConnectionManager.BluetoothConnection.ScanTimeoutElapsed -= OnScanTimerTimeoutElapsed;
        }

        /// <summary>
        /// Called when scan timer timeout elapsed. Cleaning up events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScanTimerTimeoutElapsed(object sender, EventArgs e)
        {
            // The handler unsubscribes itself, so each timeout runs it only once per search.
            RemoveSearchDeviceEvents();
            IsBluetoothSearchBusy = false;
        }

        /// <summary>
        /// Deletes the timer.
        /// </summary>
        /// <param name="timer">The timer.</param>
        public void DeleteTimer(ITimer timer)
        {
            DataService.DeleteTimer(timer.TimerID);
        }

        /// <summary>
        /// Data service property changed handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        public void OnDataServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Timer" changes trigger a rebuild. A null PropertyName, which means all
            // properties changed, throws here.
            if (e.PropertyName.Equals("Timer"))
            {
                UpdateGroupedTimerData();
            }
        }

        /// <summary>
        /// Updates grouped timer date for data source.
        /// </summary>
        public void UpdateGroupedTimerData()
        {
            Logger.Write(Level.Debug, "TimerViewModel->UpdateGroupedTimerData");

            GroupedTimerData = IsPageTypeDevice ? GetGroupedDevicesData() : GetGroupedTemplatesData();
        }

        /// <summary>
        /// Gets the grouped data for all timer devices listed.
        /// One for AvailableTimers and one for OfflineTimers
        /// </summary>
        /// <returns></returns>
        private TimerGroup[] GetGroupedDevicesData()
        {
            // Group order is fixed: online timers come first, then offline timers, and each group
            // keeps the order of AvailableTimers.
            var availableTimers = new TimerGroup("available", "on");
            var offlineTimers = new TimerGroup("offline", "off");

            foreach (var item in AvailableTimers)
            {
                if (item.OnlineState)
                    availableTimers.Add(item);
                else
                    offlineTimers.Add(item);
            }

            var list = new List<TimerGroup>();
            // Empty groups are skipped, so the array holds zero, one or two groups. For example, 3
            // online and 0 offline timers gives one group.
            AddGroup(list, availableTimers);
            AddGroup(list, offlineTimers);
            return list.ToArray();
        }

        /// <summary>
        /// Gets the templates views grouped data.
        /// </summary>
        /// <returns></returns>
        private TimerGroup[] GetGroupedTemplatesData()
        {
            var templates = new TimerGroup("templates", "t");
            foreach (var item in AvailableTimers)
            {
                templates.Add(item);
            }

            var list = new List<TimerGroup>();
            // The result is either an empty array or one group holding all templates.
            AddGroup(list, templates);
            return list.ToArray();
        }

        /// <summary>
        /// Adds the group to the list if the group has members.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="group">The group.</param>
        private void AddGroup(List<TimerGroup> list, TimerGroup group)
        {
            if (group.Count > 0)
                list.Add(group);
        }
    }
}
