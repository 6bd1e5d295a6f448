/*
 * Edits one date range of a switching program: a new range in add or wizard mode, or a copy of an
 * existing one in edit mode, as set by the modus in the form parameters. Start and end are shown
 * as culture short dates, in which month or year become asterisks when the matching wildcard is
 * toggled; the toggles also set the wildcard flags on the range itself. SaveDateRange puts the
 * range into the program's sorted list and saves the program through the data service. A message
 * from the holiday wizard marks the program's last range as the last change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Xamarin.Forms;
using Unity;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class DateRangeViewModel : BaseViewModel
    {
        /// <summary>
        /// Runs from today to today; in add mode the page edits this very instance until the first
        /// save replaces it with a clone.
        /// </summary>
        private readonly DateRange _defaultDateRange = new DateRange
        {
            StartDate = DateTime.Today,
            EndDate = DateTime.Today
        };

        private readonly ISwitchingProgram _switchingProgram;
        private DateRange _dateRange;
        /// <summary>
        /// In edit mode this is the range as it sits in the program's list; each save removes it
        /// and puts the edited copy in its place.
        /// </summary>
        private DateRange _dateRangeRef;
        private bool _isDateValide;
        private bool _isWildcardMonthElected;
        private bool _isWildcardYearElected;
        private DateRange _lastChanged;
        private bool _showLastChanged;
        private ICommand _toggleWildcardMonth;
        private ICommand _toggleWildcardYear;
        private readonly Color _welnodexGrey = Color.FromRgba(99, 102, 106, 255);
        private readonly Color _welnodexRed = Color.FromRgba(134, 31, 65, 255);

        public DateRangeViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters)
            : base(container, dataService, parameters)
        {
            // Both casts require these keys to be present with exactly these types.
            Modus = (FormModus)parameters.Parameters[PageParameter.Modus];
            var switchingProgramId = (Guid)parameters.Parameters[PageParameter.SwitchingProgramId];
            _switchingProgram = DataService.GetSwitchingProgramById(switchingProgramId);

            InitDateRange(parameters);

            // Saves in the holiday wizard report back here with a message string.
            MessagingCenter.Subscribe<HolidayWizardViewModel, string>(this,
                "SaveHolidays",
                HolidaysAdded);
        }

        public DateRange DateRange
        {
            get => _dateRange;
            set
            {
                if (DateRange != value)
                {
                    _dateRange = value;
                    OnPropertyChanged(nameof(DateRange));
                }
            }
        }

        public FormModus Modus { get; }

        public ISwitchingProgram SwitchingProgram => _switchingProgram;

        public ITimerProgram TimerProgram => DataService.SelectedTimer.TimerProgram;

        public ITimer Timer => DataService.SelectedTimer;

        public bool AddModus => Modus != FormModus.Edit;

        public bool IsWizardModus => Modus == FormModus.AddWizard;


        public DateRange LastChange
        {
            get => _lastChanged;
            set
            {
                _lastChanged = value;
                OnPropertyChanged(nameof(LastChange));
            }
        }

        public bool ShowLastChanged
        {
            get => _showLastChanged;
            set
            {
                if (_showLastChanged != value)
                {
                    _showLastChanged = value;
                    OnPropertyChanged(nameof(ShowLastChanged));
                }
            }
        }

        public DateTime StartDate
        {
            get => DateRange.StartDate;
            set
            {
                // The date setters change the range object in place, so they raise their own
                // notifications and refresh the matching display string.
                if (DateRange.StartDate != value)
                {
                    DateRange.StartDate = value;
                    OnPropertyChanged(nameof(StartDate));
                    StartDateString = SetDate(DateRange.StartDate);
                }
            }
        }

        public DateTime EndDate
        {
            get => DateRange.EndDate;
            set
            {
                if (DateRange.EndDate != value)
                {
                    DateRange.EndDate = value;
                    OnPropertyChanged(nameof(EndDate));
                    EndDateString = SetDate(DateRange.EndDate);
                }
            }
        }

        public bool IsMemorySpaceRemaining
        {
            get
            {
                // Free slots are the timer's memory spaces minus those in use: 40 total and 40
                // used gives 0, so the result is false.
                int free = DataService.SelectedTimer.TimerProperties.MemorySpaces - DataService.UsedMemorySpace;
                return 0 < free;
            }
        }

        public Color WildcardMonthColor
        {
            get => _isWildcardMonthElected ? _welnodexRed : _welnodexGrey;
            // The setter ignores its value and only notifies; the toggles assign the property to
            // itself to refresh the colour.
            set => OnPropertyChanged(nameof(WildcardMonthColor));
        }

        public Color WildcardYearColor
        {
            get => _isWildcardYearElected ? _welnodexRed : _welnodexGrey;
            set => OnPropertyChanged(nameof(WildcardYearColor));
        }

        public ICommand ToggleWildcardMonth => _toggleWildcardMonth ?? (_toggleWildcardMonth = new Command(OnWildcardMonthToggle));
        public ICommand ToggleWildcardYear => _toggleWildcardYear ?? (_toggleWildcardYear = new Command(OnWildcardYearToggle));

        // ReSharper disable once InconsistentNaming
        public string StartDateString
        {
            // Recomputed from the range on every read; the setter, like the colour setters, only
            // notifies.
            get => SetDate(DateRange.StartDate);
            set => OnPropertyChanged(nameof(StartDateString));
        }

        // ReSharper disable once InconsistentNaming
        public string EndDateString
        {
            get => SetDate(DateRange.EndDate);
            set => OnPropertyChanged(nameof(EndDateString));
        }

        // Get Current Culture info: contains default data like date and time separator
        // used to transform wildcards
        public CultureInfo CultureInfo => CultureInfo.CurrentCulture;

        private void InitDateRange(FormParameters parameters)
        {
            // Add modes start from the default range, while edit mode keeps the passed range as
            // the reference and edits a clone, so the program's list stays untouched until a save.
            if (AddModus)
            {
                _dateRange = _defaultDateRange;
                return;
            }

            _dateRangeRef = (DateRange)parameters.Parameters[PageParameter.Value];
            _dateRange = _dateRangeRef.Clone();
        }

        private void HolidaysAdded(HolidayWizardViewModel arg1, string arg2)
        {
            // Takes the program's last range as the last change; Last() throws if the list is
            // empty.
            LastChange = SwitchingProgram.DateRanges.Last();
            DataService.LastChangedDateRange = LastChange;
            ShowLastChanged = true;

            NotificationMessage = arg2;
        }


        /// <summary>
        ///     Startdate needs to be &lt; enddate
        /// </summary>
        /// <param name="date">The date that is checked for validity</param>
        /// <returns>True if valid, false otherwise</returns>
        private bool CheckDates(DateRange date)
        {
            return date.CheckDateRange();
        }

        public void SaveDateRange()
        {
            // The last change is the very object being saved.
            LastChange = DateRange;
            DataService.LastChangedDateRange = LastChange;
            ShowLastChanged = true;

            if (AddModus)
            {
                _switchingProgram.DateRanges.SortedAdd(DateRange);
                DataService.SaveSwitchingProgram(_switchingProgram, false);
                // Replaced with a clone, so further edits on the page do not alter the range just
                // added to the list.
                DateRange = DateRange.Clone();

                if (IsWizardModus)
                {
                    DataService.UpdateSwitchingProgramPriority(_switchingProgram);
                }
                NotificationMessage = Localisation.Translate("dateAdded");
            }
            else
            {
                // An edit replaces the original reference with the edited clone, which then
                // stands as the original, so a second save replaces it and adds no duplicate.
                _switchingProgram.DateRanges.Remove(_dateRangeRef);
                _switchingProgram.DateRanges.SortedAdd(DateRange);
                _dateRangeRef = DateRange;
                DataService.SaveSwitchingProgram(_switchingProgram, false);
                NotificationMessage = Localisation.Translate("dateModified");
            }
        }

        public void SetNotificationMessage(string message)
        {
            NotificationMessage = message;
        }

        private void OnWildcardMonthToggle()
        {
            // The month wildcard applies to both ends at once.
            _isWildcardMonthElected = !_isWildcardMonthElected;

            WildcardMonthColor = WildcardMonthColor;

            DateRange.StartMonthIsWildcard = _isWildcardMonthElected;
            DateRange.EndMonthIsWildcard = _isWildcardMonthElected;

            StartDateString = SetDate(DateRange.StartDate);
            EndDateString = SetDate(DateRange.EndDate);

            OnPropertyChanged(nameof(StartDateString));
            OnPropertyChanged(nameof(EndDateString));
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public void OnWildcardYearToggle()
        {
            _isWildcardYearElected = !_isWildcardYearElected;

            WildcardYearColor = WildcardYearColor;

            DateRange.StartYearIsWildcard = _isWildcardYearElected;
            DateRange.EndYearIsWildcard = _isWildcardYearElected;

            StartDateString = SetDate(DateRange.StartDate);
            EndDateString = SetDate(DateRange.EndDate);

            OnPropertyChanged(nameof(StartDateString));
            OnPropertyChanged(nameof(EndDateString));
        }

        private string SetDate(DateTime dateTime)
        {
            // Formats the date as a culture short date, then masks the month and the year
            // according to their toggles.
            var dateString = DateToString(dateTime);
            if (_isWildcardMonthElected)
                dateString = MonthToWildcard(dateString);
            if (_isWildcardYearElected)
                dateString = YearToWildcard(dateString);
            return dateString;
        }

        private string DateToString(DateTime value)
        {
            return value.ToString("d", CultureInfo);
        }

        private string MonthToWildcard(string dateString)
        {
            // Splits by the culture's date separator, which Convert.ToChar requires to be one
            // character, and replaces the part at the helper's month index: with '.' and index 1,
            // "24.12.2024" becomes "24.**.2024".
            var separator = Convert.ToChar(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
            var dateFormat = dateString.Split(separator);

            var monthPosition = WildcardStringHelper.MonthPosition();

            dateFormat[monthPosition] = "**";
            dateString = string.Join(separator.ToString(), dateFormat);
            return dateString;
        }

        private string YearToWildcard(string dateString)
        {
            var separator = Convert.ToChar(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
            var dateFormat = dateString.Split(separator);
            var yearPosition = WildcardStringHelper.YearPosition();
            // The year part becomes four asterisks, so with index 2 "24.12.2024" becomes
            // "24.12.****".
            dateFormat[yearPosition] = "****";
            dateString = string.Join(separator.ToString(), dateFormat);
            return dateString;
        }
    }
}
