/*
 * Shows a scrolling calendar list, backed by CalendarViewModel, whose items are DateTime day
 * headers and ChannelDayCellViewModel cells. Each time the model raises a change for CalendarList,
 * the page waits a second, scrolls to the model's SelectedDate, and clears the IsLoading and
 * _channelFiltered flags. Item-appearing events are ignored while either flag is set. Outside that
 * window, a cell that scrolls into view with the date of the first or last cell asks the model to
 * load the calendar for that date, extending the list at either end. The toolbar opens a hidden
 * date picker, a channel filter page or the chart page, and visible cells refresh the background
 * view's markers.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Helper;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Controls;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.ViewModels.Helper;
using Welnodex.V16.Mobile.Views.Helper;
using NControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views
{
    public partial class CalendarView : BaseContentPage
    {
        #region Members

        private readonly IDataService _dataService;
        private readonly CalendarViewModel _model;
        /// <summary>
        /// Set when the filter page returns a channel choice and cleared by the next CalendarList
        /// change; while true, OnItemAppearing returns at once, so items appearing during the
        /// rebuild don't trigger edge loading.
        /// </summary>
        private bool _channelFiltered;

        #endregion

        #region Porperties

        /// <summary>
        /// Each read builds a fresh ToolbarItem, so InitToolbar gets new instances every time it
        /// fills BarItems.
        /// </summary>
        private ToolbarItem ToolbarItemCalendar
            => new ToolbarItem
            {
                Text = "Date",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(ShowDatePicker),
                IsDestructive = true,
                Icon = (FileImageSource)ImageHelper.SOURCE_CALENDAR,
            };

        private ToolbarItem ToolbarItemChartSelection
            => new ToolbarItem
            {
                Text = "showChart",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(OpenChartSelectionPage),
                IsDestructive = true,
                Icon = (FileImageSource)ImageHelper.SOURCE_CHART,
            };

        private ToolbarItem ToolbarItemChannelFilter
            => new ToolbarItem
            {
                Text = "Filter",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(FilterPage),
                IsDestructive = true,
                Icon = (FileImageSource)ImageHelper.SOURCE_FILTER,
            };

        #endregion

        public CalendarView(IDataService dataService, CalendarViewModel model)
        {
            _dataService = dataService;
            BindingContext = _model = model;
            // Set before any loading so that the first CalendarList change scrolls to today.
            _model.SelectedDate = DateTime.Now;

            InitializeComponent();

            // Clearing SelectedItem lets the same row be tapped again; the extra ItemSelected it
            // raises carries null, which OnSelection ignores.
            clvCalendarList.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
                OnSelection(sender, e);
            };

            // Removing before adding keeps a single subscription of the handler.
            clvCalendarList.ItemAppearing -= OnItemAppearing;
            clvCalendarList.ItemAppearing += OnItemAppearing;

            _model.PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName == nameof(_model.CalendarList))
                {
                    // The one-second wait gives the ListView time to build the new rows before
                    // scrolling, and IsLoading stays true until then, so rows appearing meanwhile
                    // are not treated as list edges.
                    await Task.Delay(1000);
                    ScrollToDate(_model.SelectedDate);
                    _model.IsLoading = false;
                    _channelFiltered = false;
                }
            };

            // InitToolbar reads _model.TimerSettings, so the model must already hold it when the
            // page is constructed.
            InitToolbar();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The background view gets TimerSettings only after Init completes.
            await _model.Init();
            cbvBackground.TimerSettings = _model.TimerSettings;
        }

        protected override void OnDisappearing()
            => OnDisappearing(false);

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // An empty list has no edges to extend.
            if (_channelFiltered || _model.IsLoading || _model.CalendarList.Count == 0)
            {
                return;
            }

            if ((e.Item is ChannelDayCellViewModel channelDayCell) && CheckIfFirstOrLastElement(_model.CalendarList, channelDayCell))
            {
                _model.LoadCalendarForDate(channelDayCell.Date);
            }

            // DateTime headers cast to null here, and VisibilityChanged skips them.
            VisibilityChanged(e.Item as ChannelDayCellViewModel);
        }

        /// <summary>
        /// Matches by date rather than by reference, so every cell sharing the first or last cell's
        /// date counts. For cells dated on days one through seven, every channel's cell on day one
        /// or day seven returns true. The exact type check skips headers and subclasses, and the
        /// full DateTime, time included, must match.
        /// </summary>
        private bool CheckIfFirstOrLastElement(System.Collections.ObjectModel.ObservableCollection<object> list, ChannelDayCellViewModel element)
        {
            if (list == null || list.Count == 0 || element == null)
                return false;

            // check beginning of list (shown on top)
            var firstElement = list.FirstOrDefault(channelDayCell => channelDayCell.GetType() == typeof(ChannelDayCellViewModel)) as ChannelDayCellViewModel;
            // check end of list (shown on bottom)
            var lastElement = list.LastOrDefault(channelDayCell => channelDayCell.GetType() == typeof(ChannelDayCellViewModel)) as ChannelDayCellViewModel;

            // With no cell in the list the null-conditional yields null, which is not 0, so the
            // check falls through.
            if (lastElement?.Date.CompareTo(element.Date) == 0)
            {
                return true;
            }
            if (firstElement != null && firstElement.Date.CompareTo(element.Date) == 0)
            {
                return true;
            }

            return false;
        }

        private void InitToolbar()
        {
            UpdateStorageInfo();
            BarItems = null;

            // Exactly one channel leaves out the filter item; null or any other count gets all
            // three items.
            if (_model.TimerSettings.TimerChannels != null && _model.TimerSettings.TimerChannels.Count == 1)
            {
                BarItems = new List<ToolbarItem>
                {
                    ToolbarItemCalendar,
                    ToolbarItemChartSelection,
                };
                return;
            }

            BarItems = new List<ToolbarItem>
            {
                ToolbarItemCalendar,
                ToolbarItemChannelFilter,
                ToolbarItemChartSelection,
            };
        }

        // UI
        private void ShowDatePicker()
        {
            // The picker is added invisible so that Focus opens the platform dialog without
            // showing a control; it removes itself on Unfocused.
            var datePicker = NewDatePicker();
            slContainer.Children.Add(datePicker);
            datePicker.Focus();
        }

        private void OpenChartSelectionPage()
        {
            var parameter = new ChartParameter();
            parameter.Add(ChartParameterType.ChannelIndex, -1);

            EventOpenNewPage(PageType.View, PageFunction.View, parameter);
        }

        private void FilterPage()
        {
            // The flag is set before ChannelFilter changes, so appearing items are ignored until
            // the next CalendarList change clears it.
            var onChannelSelected = new Command<int>((channels) =>
            {
                _channelFiltered = true;
                _model.ChannelFilter = channels;
                EventCloseCurrentPage(null);
            });

            var filterParameterForm = new FormParameters
            {
                { PageParameter.ChannelList, _dataService.SelectedTimer.TimerSettings.Channels },
                { PageParameter.SaveCommand, onChannelSelected }
            };

            EventOpenNewPage(PageType.ChannelFilter, PageFunction.View, filterParameterForm);
        }

        private void UpdateStorageInfo()
            => PageName = StringHelper.GetStorageSpaceInfo(_dataService.SelectedTimer.TimerProgram, _dataService.SelectedTimer);

        // Scrolling
        private bool ScrollToDate(DateTime date)
        {
            // Headers are compared to date.Date exactly, so a headers must hold midnight values; a
            // picked time of 14:30 matches that day's midnight header. A date not yet in the list
            // returns false.
            var item = _model?.CalendarList?.Where(element => element is DateTime).FirstOrDefault(dayHeader => ((DateTime)dayHeader).CompareTo(date.Date) == 0);

            if (item != null)
            {
                // Puts the header at the top without animation.
                clvCalendarList.ScrollTo(item, ScrollToPosition.Start, false);
                return true;
            }

            return false;
        }

        protected DatePicker NewDatePicker()
        {
            var datePicker = new DatePicker
            {
                MaximumDate = DateTime.Now.AddYears(100),
                MinimumDate = DateTime.Now.AddYears(-100),
                VerticalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
            };

            datePicker.DateSelected += (sender, e) =>
            {
                // A day already loaded is scrolled to directly; otherwise the model loads it, and
                // the CalendarList handler then scrolls to _model.SelectedDate.
                if (!ScrollToDate(e.NewDate))
                {
                    _model.LoadCalendarForDate(e.NewDate);
                }
            };

            // Workaround for not being able to close the picker manually
            datePicker.Unfocused += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Unfocused is thrown only after a certain time
                    await Task.Delay(100);
                    // The removal runs on the main thread 100 ms later, so each picker takes
                    // itself out of slContainer after it loses focus.
                    slContainer.Children.Remove((View)sender);
                });
            };

            return datePicker;
        }

        // CalendarBackgroundView
        private void VisibilityChanged(ChannelDayCellViewModel channelDayCell)
        {
            // A null cell leaves the background unchanged.
            DateTime? date = channelDayCell?.Date;
            if (date != null)
            {
                cbvBackground.UpdateAstroMarkers((DateTime)date);
            }
        }

        // Callback
        public void OnCellClicked(object sender, EventArgs e)
        {
            // A sender that isn't a TimeCommandViewCell, or has no TimeCommand, opens the page
            // with a null id.
            var timeCommand = (sender as TimeCommandViewCell)?.TimeCommand;

            EventOpenNewPage(PageType.View, PageFunction.View, timeCommand?.Id);
        }

        private void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ChannelDayCellViewModel channelDayCell)
            {
                // The list is null when the sender isn't a ListView or its ItemsSource isn't an
                // ObservableCollection<object>.
                var list = (sender as ListView)?.ItemsSource as System.Collections.ObjectModel.ObservableCollection<object>;

                ((CalendarViewModel)BindingContext).OnChannelSelected(list, channelDayCell);
            }
        }
    }
}
