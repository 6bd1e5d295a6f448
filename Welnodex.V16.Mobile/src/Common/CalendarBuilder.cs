/*
 * Builds, in a background task, a window of about a year around a chosen date: for each channel of
 * the selected timer it computes per-day switching commands and a relay state map, then a flat
 * calendar list in which each date is followed by one cell view model per channel. SetDate must
 * complete before CommandsForDate or RelaisStateForDate are called, because both look up the
 * dictionaries it fills and index them by days since _startDate. Each cell gets a reference back
 * to this builder.
 */
using Welnodex.V16.Core.Base.Astro;
using Welnodex.V16.Core.Base.Draw.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.ViewModels.Helper;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Extensions;
using Welnodex.V16.Mobile.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Mobile.Common
{
    public class CalendarBuilder
    {
        private readonly IDataService _dataService;

        private Dictionary<int, List<ITimeCommand>[]> _commandList;
        private DateTime _endDate;
        private Dictionary<int, int[,]> _relaisStateMap;
        private DateTime _startDate;

        public CalendarBuilder(IDataService dataService)
        {
            _dataService = dataService;
        }

        private ITimerSettings TimerSettings => _dataService.SelectedTimer.TimerSettings;

        public ObservableCollection<object> CalendarList { get; internal set; }

        public async Task<bool> SetDate(DateTime date)
        {
            return await Task.Factory.StartNew(() =>
            {
                // Fresh dictionaries on each call, so channels from a previously selected timer do
                // not linger.
                _commandList = new Dictionary<int, List<ITimeCommand>[]>();
                _relaisStateMap = new Dictionary<int, int[,]>();
                try
                {
                    // Six months and one day before the given date, truncated to midnight; this
                    // day is index 0.
                    _startDate = date.AddMonths(-6).AddDays(-1).Date;
                    _endDate = date.AddMonths(+6).Date;
                    // Extends the last day to 23:59:59 so that whole day falls inside the computed
                    // range.
                    _endDate = new DateTime(_endDate.Year, _endDate.Month, _endDate.Day, 23, 59, 59);
                    foreach (var channel in _dataService.SelectedTimer.TimerSettings.Channels)
                    {
                        _commandList[channel.ChannelIdWithOffset] =
                            SwitchingMapCreator.CreateListOfCommandsPerDay(channel.ChannelIdWithOffset,
                                _dataService.SelectedTimer.TimerProgram, _dataService.SelectedTimer.TimerSettings,
                                _startDate, _endDate);

                        _relaisStateMap[channel.ChannelIdWithOffset] =
                            SwitchingMapCreator.CalculateMap(channel.ChannelIdWithOffset,
                                _dataService.SelectedTimer.TimerProgram, _dataService.SelectedTimer.TimerSettings,
                                _startDate, _endDate, false);
                    }

                    GenerateCalendarList();
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so CalendarList may keep its previous
                    // contents.
                    Core.Interfaces.Utils.Logging.Logger.Write(Level.Error, $"{nameof(CalendarBuilder)}->{nameof(SetDate)}: {ex}");
                }

                return _commandList != null && _relaisStateMap != null;
            });
        }

        public List<ITimeCommand> CommandsForDate(int channelId, DateTime date)
        {
            // The dictionary indexer throws for a channel id not filled by SetDate; the null check
            // only covers a null per-day array.
            return _commandList[channelId]?[IndexOfDate(date)];
        }

        public ArraySlice2D<int> RelaisStateForDate(int channelId, DateTime date)
        {
            var map = _relaisStateMap[channelId];
            // Uses the same day index as CommandsForDate on this channel's map.
            return map?.Slice(IndexOfDate(date));
        }

        public int SunriseForDate(DateTime date)
        {
            // A new calculator per call reads the current timer settings each time.
            var calculator = new AstroHelper(TimerSettings.Gps, TimerSettings.TimeZone);
            return calculator.CalculateSunrise(date, TimerSettings.DaylightSavingTime);
        }

        public int SunsetForDate(DateTime date)
        {
            var calculator = new AstroHelper(TimerSettings.Gps, TimerSettings.TimeZone);
            return calculator.CalculateSunset(date, TimerSettings.DaylightSavingTime);
        }

        private int IndexOfDate(DateTime date)
        {
            // The cast truncates, so any time within a day yields that day's index.
            return (int) (date - _startDate).TotalDays;
        }

        private void GenerateCalendarList()
        {
            // A new collection is built on every call; holders of the previous instance keep the
            // old contents.
            CalendarList = new ObservableCollection<object>();
            // The difference is N days plus 23:59:59, which truncates to N; adding one gives N+1
            // entries, including both end days.
            var numberOfDays = (int) (_endDate - _startDate).TotalDays + 1;
            for (var i = 0; i < numberOfDays; i++)
            {
                var date = _startDate.AddDays(i);
                CalendarList.Add(date);
                // Computed once per date and shared by every channel's cell.
                var sunset = SunsetForDate(date);
                var sunrise = SunriseForDate(date);
                foreach (var channel in _dataService.SelectedTimer.TimerSettings.Channels)
                {
                    CalendarList.Add(new ChannelDayCellViewModel
                    {
                        Channel = channel,
                        Date = date,
                        CalBuilder = this,
                        SunriseMinute = sunrise,
                        SunsetMinute = sunset
                    });
                }
            }
        }
    }
}
