/*
 * Backs a date picker whose month and year can be set to a wildcard. The constructor fills the
 * day, month and year string lists. The Selected* properties hold indices into those lists, and
 * setting one recomputes its wildcard flag and rewrites DateAsString from the three indices.
 * CurrentDate, Year, Month and Day are separate bindable values that the selection code never
 * reads or writes. Every setter raises its notification only when the new value differs.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace Welnodex.V16.Mobile.ViewModels.Controls
{
	public class DateWildcardPickerViewModel : BaseViewModel
	{
        #region Fields

        /// <summary>
        /// Marker placed at both the first and last positions of MonthList; SelectedMonth compares
        /// the entry at the chosen index against it to set IsMonthWildcard.
        /// </summary>
        private const string WILDCARD_MONTH = "**";
        /// <summary>
        /// Marker placed only at index 0 of YearList, so IsYearWildcard becomes true only for
        /// SelectedYear 0.
        /// </summary>
        private const string WILDCARD_YEAR = "****";
        private DateTime _date;
        private string _dateAsString;
        private int _day;
        private string _month;
        private bool _monthWildcard = false;
        private int _selectedDay;
        private int _selectedMonth;
        private int _selectedYear;
        private string _year;
        private bool _yearWildcard = false;

        private const int JANUARY = 1;
        private const int FEBRUARY = 2;
        private const int DECEMBER = 12;
        private const int INCREASE = 1;
        private const int DECREASE = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// The lists must exist before any Selected* setter runs, because those setters index
        /// MonthList and YearList.
        /// </summary>
        public DateWildcardPickerViewModel()
        {
            InitDayList();
            InitMonthList();
            InitYearList();
        }
        #endregion



        #region Properties

        public DateTime CurrentDate
        {
            get { return _date; }
            set
            {
                if (CurrentDate != value)
                {
                    _date = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Year 
        { 
            get{ return _year; } 
            set{
                if (Year != value)
                {
                    _year = value;
                    OnPropertyChanged();
                }
            } 
        }

        public string Month 
        { 
            get { return _month; } 
            set
            {
                if (Month != value)
                {
                    _month = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Day 
        { 
            get { return _day; } 
            set{
                if (Day != value)
                {
                    _day = value;
                    OnPropertyChanged();
                }
            } 
        }

        public bool IsMonthWildcard
		{
            get { return _monthWildcard; }
            set
            {
                if (IsMonthWildcard != value)
                {
                    _monthWildcard = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsYearWildcard
        {
            get { return _yearWildcard; }
            set
            {
                if (IsYearWildcard != value)
                {
                    _yearWildcard = value;
                    OnPropertyChanged();
                }
            }
        }

        public int SelectedYear
        {
            get { return _selectedYear; }
            set{
                if (SelectedYear != value)
                {
                    _selectedYear = value;
                    // This runs before UpdateDateString and this property's own notification, so
                    // handlers already see the updated flag. An index outside 0..25 makes the list
                    // indexer throw after _selectedYear has already been stored.
                    IsYearWildcard = YearList[value].Equals(WILDCARD_YEAR);
                    UpdateDateString();
                    OnPropertyChanged();
                }
            }
        }

        public int SelectedMonth
        {
            get { return _selectedMonth; }
            set
            {
                if(SelectedMonth != value)
                {
                    _selectedMonth = value;
                    // Index 0 or 13 gives a wildcard, and 1..12 map to the month with the same
                    // number, e.g. index 3 holds "3".
                    IsMonthWildcard = MonthList[value].Equals(WILDCARD_MONTH);
                    UpdateDateString();
                    OnPropertyChanged();
                }
            }
        }

        public int SelectedDay
        {
            get { return _selectedDay; }
            set
            {
                if (SelectedDay != value)
                {
                    _selectedDay = value;
                    UpdateDateString();
                    OnPropertyChanged();
                    // A change of day always changes the string, so DateAsString listeners receive
                    // this notification as well as the one from its own setter.
                    OnPropertyChanged(nameof(DateAsString));
                }
            }
        }

        public ObservableCollection<string> MonthList { get; private set; }

        public ObservableCollection<string> DayList { get; private set; }

        public ObservableCollection<string> YearList { get; private set; }

        public string DateAsString
        {
            get { return _dateAsString; }
            set 
            { 
                if(DateAsString != value )
                {
                    _dateAsString = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Holds "1" to "31" with no wildcard, so index i is day i+1 whatever the month.
        /// </summary>
        private void InitDayList()
        {
            DayList = new ObservableCollection<string>();
            for (int i = 1; i <= 31; i++)
            {
                DayList.Add(i.ToString());
            }
        }

        /// <summary>
        /// Builds 14 entries: "**", then "1" to "12", then "**" again.
        /// </summary>
        private void InitMonthList()
        {
            MonthList = new ObservableCollection<string> 
                { WILDCARD_MONTH };

            for (int i = 1; i <= DECEMBER; i++)
            {
                MonthList.Add(i.ToString());
            }

            MonthList.Add(WILDCARD_MONTH);
        }

		/// <summary>
		/// Yields 26 entries: "****" followed by 25 consecutive years starting at the year when the
		/// view model is built. If that year is Y, index 1 is Y and index 25 is Y+24.
		/// </summary>
		private void InitYearList()
		{
            YearList = new ObservableCollection<string> { WILDCARD_YEAR };
            DateTime currentDate = DateTime.Today;

            for (int i = 0; i < 25; i++)
			{
                YearList.Add((currentDate.Year + i).ToString());
            }
        }

        /// <summary>
        /// Joins the stored indices with dots, not the list entries. Day index 4, month index 3 and
        /// year index 1 give "4.3.1", although day index 4 displays "5" and year index 1 displays
        /// the current year.
        /// </summary>
        private void UpdateDateString()
        {
            DateAsString = $"{_selectedDay}.{_selectedMonth}.{_selectedYear}";
        }

		#endregion
	}
}
