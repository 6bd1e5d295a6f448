/*
 * Shows a calendar for the selected timer. CalendarBuilder produces the cell list for
 * SelectedDate, and the view model exposes it, optionally narrowed to one channel. CalendarList
 * holds data only after Init has finished, and channel selection is handed to the
 * IChannelSelectionHandler found through DependencyService.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels.Helper;
using Xamarin.Forms;
using Unity;
using IUnityContainer = Unity.IUnityContainer;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class CalendarViewModel : BaseViewModel
    {
        private readonly CalendarBuilder _calendarBuilder;
        private readonly IDataService _dataService;
        private ObservableCollection<object> _calendarList;
        private int _channelFilter;
        private IUnityContainer _container;
        private bool _isLoading;

        public CalendarViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) : base(container, dataService, parameters)
        {
            _container = container;
            _dataService = dataService;
            SelectedDate = DateTime.Now;
            _calendarBuilder = new CalendarBuilder(_dataService);
            // A value of -1 means there is no channel filter.
            _channelFilter = -1;
        }

        /// <summary>
        /// Read through on every access, so it follows the currently selected timer.
        /// </summary>
        public ITimerSettings TimerSettings => _dataService.SelectedTimer.TimerSettings;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public DateTime SelectedDate { get; set; }

        public ObservableCollection<object> CalendarList
        {
            // The getter filters on every read, so a ChannelFilter change takes effect without
            // rebuilding the stored list.
            get => FilterCalenderList(_channelFilter);
            set
            {
                if (_calendarList != value)
                {
                    _calendarList = value;
                    OnPropertyChanged(nameof(CalendarList));
                }
            }
        }

        public int ChannelFilter
        {
            get => _channelFilter;
            set
            {
                _channelFilter = value;
                // Raises CalendarList rather than ChannelFilter, so the bound list re-reads
                // through the filter.
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        private ObservableCollection<object> FilterCalenderList(int channelFilter)
        {
            if (channelFilter == -1)
            {
                return _calendarList;
            }

            // Items that are not ChannelDayCellViewModel are always kept. With a filter of 3, a
            // channel cell stays only if its ChannelIdWithOffset is 3, and each call returns a new
            // collection.
            return new ObservableCollection<object>(_calendarList.Where(obj => obj is ChannelDayCellViewModel
                ? (obj as ChannelDayCellViewModel).Channel.ChannelIdWithOffset == channelFilter
                : true));
        }

        public async Task Init()
        {
            IsLoading = true;
            // The list is assigned only after the builder has finished for SelectedDate.
            await _calendarBuilder.SetDate(SelectedDate);
            CalendarList = _calendarBuilder.CalendarList;
        }

        public void LoadCalendarForDate(DateTime date)
        {
            SelectedDate = date;
            // Init is started without being awaited, so this method returns before the calendar
            // has loaded.
            Init();
        }

        internal void OnChannelSelected(ObservableCollection<object> calendarList,
            ChannelDayCellViewModel selectedChannel)
        {
            // Resolved again on every call.
            var channelSelectionHandlers = DependencyService.Get<IChannelSelectionHandler>();
            channelSelectionHandlers.OnChannelSelected(calendarList, selectedChannel);
        }
    }
}
