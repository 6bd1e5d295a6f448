/*
 * Backs a page for adding or editing one time command of a switching program. The constructor's
 * Init call picks edit mode when a TimeCommandId parameter is present: it then loads the result of
 * Clone(-1) on the stored command; otherwise it starts a new TimeCommand for the given
 * SwitchingProgramId. CheckCommandTypeFields then derives the visibility flags from the command
 * and time types. Bound setters write time, offsets, duration, pause, weekdays, channels and astro
 * correction into TimeCommand. SaveTimeCommand copies the active offset into the command, hands it
 * to DataService and records it as LastChange. The private flags _editModus, _isOffsetLoaded and
 * _isFirstCallSliderOffset decide how the first values written to Offset and SliderOffset are
 * treated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Unity;
using Xamarin.Forms;
using static Welnodex.V16.Mobile.Helper.ImageHelper;
using Const = Welnodex.V16.Core.Interfaces.Utils.Definitions.Const;
using Welnodex.V16.Core.Base.Draw.Helper;

namespace Welnodex.V16.Mobile.ViewModels
{
    /// <summary>
    /// Most setters write straight through to the object in TimeCommand and then raise change
    /// notifications for every property whose value is derived from the changed part.
    /// </summary>
    public class TimeCommandViewModel : BaseViewModel
    {
        private List<DayOfWeek> _allDaysOfWeek;

        /// <summary>
        /// Starts at 2. It changes only through ButtonColumnSpan, whose setter raises no change
        /// notification.
        /// </summary>
        private int _buttonColumnSpan = 2;

        private int _buttonOnRow;

        private ICommand _channelButtonCommand;

        private bool _durationVisible;

        private bool _editModus;

        private bool _hasAstroCorrection;

        /// <summary>
        /// Starts false. The first zero written to SliderOffset outside the edit-load case sets the
        /// slider to 60 and flips this to true. Later zeros become 1 or -1.
        /// </summary>
        private bool _isFirstCallSliderOffset;

        /// <summary>
        /// Shared by Offset and SliderOffset. It is only ever set to true, so the stored offset is
        /// loaded at most once per view model, by whichever of the two setters runs first in edit
        /// mode.
        /// </summary>
        private bool _isOffsetLoaded;

        private bool _isNotEditForm;

        /// <summary>
        /// The command most recently saved by SaveTimeCommand. The Last* summary properties and
        /// ShowTimeIcon read from it.
        /// </summary>
        private ITimeCommand _lastChanged;

        /// <summary>
        /// Working value for the offset field used with non-clock time types. It is written into
        /// TimeCommand.Offset only by SaveTimeCommand.
        /// </summary>
        private int _offset;
        private ICommand _offSetCommand;

        private bool _offsetVisible;

        private bool _pauseVisible;

        private int _selectedAstroCorrectionIndex;

        private bool _showLastChanged;

        /// <summary>
        /// Working value for the slider used with Dim and Sequence commands. Like _offset, it
        /// reaches the command only in SaveTimeCommand.
        /// </summary>
        private int _sliderOffset;

        private bool _sliderOffsetVisible;

        private ITimeCommand _timeCommand;

        private int _timeCommandCount;

        private ICommand _timeTypeButtonCommand;

        private bool _timeVisible;

        private ICommand _typeButtonCommand;
        private ICommand _weekdayButtonCommand;
        private ICommand _weekdayShortCutButtonCommand;
        private List<DayOfWeek> _weekendDays;
        private List<DayOfWeek> _workingDays;

        /// <summary>
        /// Init must run first: it assigns Timer, and the three day lists below read
        /// Timer.TimerSettings.FirstDayOfWeek to order their days.
        /// </summary>
        public TimeCommandViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) :
            base(container, dataService, parameters)
        {
            Init(parameters);
            AllDaysOfWeek = DataHelper.AllDaysOfWeek(Timer.TimerSettings.FirstDayOfWeek);
            WorkingDays = DataHelper.WorkingDays(Timer.TimerSettings.FirstDayOfWeek);
            WeekendDays = DataHelper.WeekendDays(Timer.TimerSettings.FirstDayOfWeek);
        }

        public ISwitchingProgram SwitchingProgram { get; private set; }
        public int MemoryLeft => DataService.MemoryLeft;
        /// <summary>
        /// True on every platform other than Android, not only on iOS.
        /// </summary>
        public bool IsDeviceIos => !(Device.RuntimePlatform == Device.Android);
        public bool IsDeviceAndroid => Device.RuntimePlatform == Device.Android;
        public ITimer Timer { get; private set; }
        /// <summary>
        /// True only in edit mode with at least one channel and one weekday selected.
        /// </summary>
        public bool ShowEditFormSaveButtons => EditModus && IsSavingPosible;

        #region binding properties

        #region IsNotEditForm

        /// <summary>
        /// Shares _editModus with AddModus, which is its inverse. Setting either changes both
        /// values, but each setter raises only its own name.
        /// </summary>
        public bool EditModus
        {
            get => _editModus;
            set
            {
                if (EditModus != value)
                {
                    _editModus = value;
                    OnPropertyChanged(nameof(EditModus));
                }
            }
        }

        #endregion

        /// <summary>
        /// Assigning a different command refreshes every summary string, icon and type text derived
        /// from the last saved command.
        /// </summary>
        public ITimeCommand LastChange
        {
            get => _lastChanged;
            set
            {
                if (LastChange != value)
                {
                    _lastChanged = value;
                    OnPropertyChanged("LastClickedChannel");
                    OnPropertyChanged(nameof(LastTime));
                    OnPropertyChanged(nameof(LastDays));
                    OnPropertyChanged(nameof(LastChannels));
                    OnPropertyChanged(nameof(LastTimeImage));
                    OnPropertyChanged(nameof(ShowTimeIcon));
                    OnPropertyChanged(nameof(TimeCommandType));
                }
            }
        }

        /// <summary>
        /// Null when nothing has been saved yet; otherwise the text StringHelper produces for the
        /// last saved command's type.
        /// </summary>
        public string TimeCommandType => LastChange?.Type == null ? null : StringHelper.ConvertTimeCommandTypeToString(LastChange.Type);

        public bool ShowLastChanged
        {
            get => _showLastChanged;
            set
            {
                if (ShowLastChanged != value)
                {
                    _showLastChanged = value;
                    OnPropertyChanged(nameof(ShowLastChanged));
                }
            }
        }

        /// <summary>
        /// Inverse view of _editModus: writing true here sets _editModus to false.
        /// </summary>
        public bool AddModus
        {
            get => !_editModus;
            set
            {
                if (AddModus != value)
                {
                    _editModus = !value;
                    OnPropertyChanged(nameof(AddModus));
                }
            }
        }

        /// <summary>
        /// Writes the time straight into TimeCommand. The offset bounds depend on the hour, so the
        /// bounds and both offset properties are re-raised. The stored offsets are only clamped
        /// again the next time they are set.
        /// </summary>
        public TimeSpan XTime
        {
            get => TimeCommand.Time;
            set
            {
                TimeCommand.Time = value;

                OnPropertyChanged(nameof(XTime));
                OnPropertyChanged(nameof(MinOffset));
                OnPropertyChanged(nameof(MaxOffset));
                OnPropertyChanged(nameof(Offset));
                OnPropertyChanged(nameof(SliderOffset));
            }
        }

        /// <summary>
        /// Notifications are raised even when the same instance is assigned, so re-assigning it
        /// refreshes the offset bounds.
        /// </summary>
        public ITimeCommand TimeCommand
        {
            get => _timeCommand;
            set
            {
                if (TimeCommand != value)
                    _timeCommand = value;

                OnPropertyChanged(nameof(MinOffset));
                OnPropertyChanged(nameof(MaxOffset));
                OnPropertyChanged(nameof(SliderOffset));
                OnPropertyChanged(nameof(Offset));
                OnPropertyChanged(nameof(TimeCommand));
            }
        }

        public int Offset
        {
            get => _offset;
            set
            {
                // In edit mode, the first set after the offset field is shown loads the stored
                // offset and ignores the incoming value. It then marks the offset as loaded, so
                // every later set is clamped normally.
                if (_editModus && HasCommandTypeOffsetValue && !_isOffsetLoaded)
                {
                    _offset = TimeCommand.Offset;
                    _isOffsetLoaded = true;
                    // This path returns before OnPropertyChanged, so no notification is raised for
                    // the loaded value.
                    return;
                }

                // Out-of-range values snap to the nearer bound. For example, at 01:30 MinOffset is
                // -90, so writing -120 stores -90.
                if (value < MinOffset || value > MaxOffset)
                    _offset = value < MinOffset ? MinOffset : MaxOffset;
                else
                    _offset = value;

                OnPropertyChanged(nameof(Offset));
            }
        }

        /// <summary>
        /// Zero is treated as a special input; any other value is clamped to MinOffset..MaxOffset,
        /// like Offset.
        /// </summary>
        public int SliderOffset
        {
            get => _sliderOffset;
            set
            {
                if (value == 0)
                {
                    // In edit mode, the first zero loads the stored offset and marks it as
                    // loaded, like Offset does.
                    if (_editModus && HasCommandTypeSliderOffsetValue && !_isOffsetLoaded)
                    {
                        _sliderOffset = TimeCommand.Offset;
                        _isOffsetLoaded = true;
                    }
                    else
                    {
                        // After the first zero has been handled, a zero becomes 1, or -1 when
                        // MaxOffset is below 1, so the slider does not stay at zero here.
                        if (_isFirstCallSliderOffset)
                        {
                            if (MaxOffset >= 1)
                                _sliderOffset = 1;
                            else
                                _sliderOffset = -1;
                        }
                        else
                        {
                            // The first zero outside the edit-load case sets the slider to 60 and
                            // records that this has happened.
                            _sliderOffset = 60;
                            _isFirstCallSliderOffset = true;
                        }
                    }
                }
                else
                {
                    // Same clamping as Offset. For example, at 01:30 MinOffset is -90, so a slider
                    // value of -120 is stored as -90.
                    if (value < MinOffset || value > MaxOffset)
                        _sliderOffset = value < MinOffset ? MinOffset : MaxOffset;
                    else
                        _sliderOffset = value;
                }

                OnPropertyChanged(nameof(SliderOffset));
            }
        }

        /// <summary>
        /// For a clock time before 02:00, the lower bound shrinks to minus the minutes since
        /// midnight, so time plus offset cannot go below 00:00. At 01:30 it is -90; from 02:00 on
        /// it is Const.OFFSET_MIN.
        /// </summary>
        public int MinOffset
        {
            get
            {
                if (HasCommandTypeTimeValue)
                {
                    if (TimeCommand.Time.Hours >= 2)
                        return Const.OFFSET_MIN;

                    return -1 * GetMinutes(TimeCommand.Time);
                }

                return OffsetMinimum;
            }
        }

        /// <summary>
        /// From 22:00 on, the upper bound becomes the minutes left in the day minus one, so time
        /// plus offset stays within the same day. At 23:10 it is MINUTES_PER_DAY minus 1390 minus
        /// 1. Before 22:00 it is Const.OFFSET_MAX.
        /// </summary>
        public int MaxOffset
        {
            get
            {
                if (HasCommandTypeTimeValue)
                {
                    if (TimeCommand.Time.Hours <= 21)
                        return Const.OFFSET_MAX;

                    return SwitchingMapCreator.MINUTES_PER_DAY - GetMinutes(TimeCommand.Time) - 1;
                }

                return OffsetMaximum;
            }
        }

        /// <summary>
        /// Fixed bounds used whenever the time type is not Clock.
        /// </summary>
        public int OffsetMinimum => Const.OFFSET_MIN;
        public int OffsetMaximum => Const.OFFSET_MAX;

        public int TimeCommandCount
        {
            get => _timeCommandCount;
            set
            {
                if (TimeCommandCount != value)
                {
                    _timeCommandCount = value;
                    OnPropertyChanged(nameof(TimeCommandCount));
                }
            }
        }

        public bool IsNotEditForm
        {
            get => _isNotEditForm;
            private set
            {
                if (IsNotEditForm != value)
                {
                    _isNotEditForm = value;
                    OnPropertyChanged(nameof(IsNotEditForm));
                }
            }
        }

        /// <summary>
        /// Set by UpdateOffsetField. It is true for any time type other than Clock, unless the
        /// command is Dim or Sequence. A notification is raised even when the value does not
        /// change.
        /// </summary>
        public bool HasCommandTypeOffsetValue
        {
            get => _offsetVisible;
            set
            {
                if (HasCommandTypeOffsetValue != value)
                    _offsetVisible = value;
                OnPropertyChanged(nameof(HasCommandTypeOffsetValue));
            }
        }

        /// <summary>
        /// Set by UpdateOffsetField; true for Dim and Sequence commands whatever the time type.
        /// </summary>
        public bool HasCommandTypeSliderOffsetValue
        {
            get => _sliderOffsetVisible;
            set
            {
                if (HasCommandTypeSliderOffsetValue != value)
                    _sliderOffsetVisible = value;
                OnPropertyChanged(nameof(HasCommandTypeSliderOffsetValue));
            }
        }


        /// <summary>
        /// True only for TimeType.Clock. MinOffset and MaxOffset depend on it, so they and
        /// SliderOffset are re-raised with it.
        /// </summary>
        public bool HasCommandTypeTimeValue
        {
            get => _timeVisible;
            set
            {
                if (HasCommandTypeTimeValue != value)
                    _timeVisible = value;
                OnPropertyChanged(nameof(MinOffset));
                OnPropertyChanged(nameof(MaxOffset));
                OnPropertyChanged(nameof(SliderOffset));
                OnPropertyChanged(nameof(HasCommandTypeTimeValue));
            }
        }

        /// <summary>
        /// True only for Pulse commands, as set in CheckCommandTypeFields.
        /// </summary>
        public bool HasCommandTypePauseValue
        {
            get => _pauseVisible;
            set
            {
                if (HasCommandTypePauseValue != value)
                    _pauseVisible = value;
                OnPropertyChanged(nameof(HasCommandTypePauseValue));
            }
        }

        /// <summary>
        /// True for Pulse and Permanent commands.
        /// </summary>
        public bool HasCommandTypeDurationValue
        {
            get => _durationVisible;
            private set
            {
                if (HasCommandTypeDurationValue != value)
                    _durationVisible = value;
                OnPropertyChanged(nameof(HasCommandTypeDurationValue));
            }
        }

        /// <summary>
        /// Computed in CheckCommandTypeFields. Setting it also refreshes
        /// IsAstroCorrectionActivated, which depends on it.
        /// </summary>
        public bool HasAstroCorrection
        {
            get => _hasAstroCorrection;
            private set
            {
                if (_hasAstroCorrection != value)
                    _hasAstroCorrection = value;
                OnPropertyChanged(nameof(HasAstroCorrection));
                OnPropertyChanged(nameof(IsAstroCorrectionActivated));
                OnPropertyChanged(nameof(MinOffset));
                OnPropertyChanged(nameof(MaxOffset));
                OnPropertyChanged(nameof(SliderOffset));
            }
        }

        /// <summary>
        /// Also needs astro to be active in the timer settings. If Timer or its settings are null,
        /// that part counts as active.
        /// </summary>
        public bool IsAstroCorrectionActivated => HasAstroCorrection && (Timer?.TimerSettings?.IsAstroActive ?? true);

        /// <summary>
        /// Translated text for the command's correction value; 0 and unknown values give the
        /// astro_None text.
        /// </summary>
        public string AstroText => GetTextByAstroCorrection(TimeCommand.AstroCorrection);

        /// <summary>
        /// Each command object is created lazily on first read and kept. The setter can replace it.
        /// </summary>
        public ICommand CommandTypeButtonCommand
        {
            get
            {
                if (_typeButtonCommand == null)
                    _typeButtonCommand = new Command<CommandType>(HandleCommandTypeCommand);
                return _typeButtonCommand;
            }
            set => _typeButtonCommand = value;
        }

        public ICommand TimeTypeButtonCommand
        {
            get
            {
                if (_timeTypeButtonCommand == null)
                    _timeTypeButtonCommand = new Command<TimeType>(HandleTimeTypeCommand);
                return _timeTypeButtonCommand;
            }
            set => _timeTypeButtonCommand = value;
        }

        /// <summary>
        /// The parameter is a weekday's numeric value as a string, which GetValueByString turns
        /// back into a DayOfWeek.
        /// </summary>
        public ICommand WeekdayButtonCommand
        {
            get
            {
                if (_weekdayButtonCommand == null)
                    _weekdayButtonCommand = new Command<string>(HandleWeekdayCommand);
                return _weekdayButtonCommand;
            }
            set => _weekdayButtonCommand = value;
        }

        /// <summary>
        /// The parameter is a whole day set, such as working days, weekend or all days; see
        /// HandleWeekdayShortCutCommand.
        /// </summary>
        public ICommand WeekdayShortCutButtonCommand
        {
            get
            {
                if (_weekdayShortCutButtonCommand == null)
                    _weekdayShortCutButtonCommand = new Command<List<DayOfWeek>>(HandleWeekdayShortCutCommand);
                return _weekdayShortCutButtonCommand;
            }
            set => _weekdayShortCutButtonCommand = value;
        }

        /// <summary>
        /// The parameter is a channel id, which is toggled in the command's channel list.
        /// </summary>
        public ICommand ChannelButtonCommand
        {
            get
            {
                if (_channelButtonCommand == null)
                    _channelButtonCommand = new Command<int>(HandleChannelCommand);
                return _channelButtonCommand;
            }
            set => _channelButtonCommand = value;
        }

        public int ButtonOnRow
        {
            get => _buttonOnRow;
            set
            {
                if (ButtonOnRow != value)
                {
                    _buttonOnRow = value;
                    OnPropertyChanged(nameof(ButtonOnRow));
                }
            }
        }

        /// <summary>
        /// The setter raises no change notification, so bound views only see a new value when they
        /// read it again.
        /// </summary>
        public int ButtonColumnSpan
        {
            get => _buttonColumnSpan;
            set
            {
                if (ButtonColumnSpan != value)
                    _buttonColumnSpan = value;
            }
        }

        /// <summary>
        /// Reads DataService.SelectedTimer each time rather than the Timer captured in Init.
        /// </summary>
        public ITimerProgram TimerProgram => DataService.SelectedTimer.TimerProgram;

        /// <summary>
        /// Each duration setter changes one component through UpdateDuration. That method rebuilds
        /// the span from the other current components and raises all four properties.
        /// </summary>
        public int DurationDays
        {
            get => TimeCommand.Duration.Days;
            set => UpdateDuration(TimeUnit.Days, value);
        }

        public int DurationHours
        {
            get => TimeCommand.Duration.Hours;
            set => UpdateDuration(TimeUnit.Hours, value);
        }

        public int DurationMinutes
        {
            get
            {
                return TimeCommand.Duration.Minutes;
            }

            set
            {
                UpdateDuration(TimeUnit.Minutes, value);
            }
        }

        public int DurationSeconds
        {
            get
            {
                return TimeCommand.Duration.Seconds;
            }

            set
            {
                UpdateDuration(TimeUnit.Seconds, value);
            }
        }

        /// <summary>
        /// Pause components work like the duration components, through UpdatePause.
        /// </summary>
        public int PauseDays
        {
            get => TimeCommand.Pause.Days;
            set => UpdatePause(TimeUnit.Days, value);
        }

        public int PauseHours
        {
            get => TimeCommand.Pause.Hours;
            set => UpdatePause(TimeUnit.Hours, value);
        }

        public int PauseMinutes
        {
            get
            {
                return TimeCommand.Pause.Minutes;
            }

            set
            {
                UpdatePause(TimeUnit.Minutes, value);
            }
        }

        public int PauseSeconds
        {
            get
            {
                return TimeCommand.Pause.Seconds;
            }

            set
            {
                UpdatePause(TimeUnit.Seconds, value);
            }
        }

        public string LastTime => LastChange != null ? StringHelper.GetFormatedTimeString(LastChange) : string.Empty;
        /// <summary>
        /// Orders days by the application-wide FirstDayOfWeek setting, not by the timer's own
        /// setting used for the day lists.
        /// </summary>
        public string LastDays => LastChange != null ? StringHelper.ConvertListOfWeekdaysToString(LastChange.WeekDays, ApplicationContext.Instance.Settings.FirstDayOfWeek) : string.Empty;

        public string LastChannels
        {
            get => LastChange != null ? StringHelper.ConvertListOfChannelsToString(LastChange.Channels, ChannelList) : string.Empty;
        }

        /// <summary>
        /// Each configured channel's Id plus its Offset, in settings order. StringHelper uses these
        /// to format the channel summary.
        /// </summary>
        private int[] ChannelList
        {
            get
            {
                return Timer.TimerSettings.Channels.Select(ch => ch.Id + ch.Offset).ToArray();
            }
        }

        /// <summary>
        /// Empty when no icon should show. A clock time uses the astro-correction image, which is
        /// null for out-of-range values. Sunrise and sunset use their fixed inactive images.
        /// </summary>
        public string LastTimeImage
        {
            get
            {
                string timeImg = string.Empty;
                if (!ShowTimeIcon)
                    return timeImg;

                switch (LastChange.TimeType)
                {
                    case TimeType.Clock:
                        timeImg = GetImageByAstroCorrection(LastChange.AstroCorrection);
                        break;
                    case TimeType.SunRise:
                        timeImg = SOURCE_SUNRISE_INACTIVE;
                        break;
                    case TimeType.SunSet:
                        timeImg = SOURCE_SUNSET_INACTIVE;
                        break;
                    default:
                        break;
                }

                return timeImg;
            }
        }

        /// <summary>
        /// AstroCorrection - 1 != -1 means a correction other than 0. Non-clock times always show
        /// an icon. A clock time shows one only with a correction such as 2 and astro active in the
        /// timer settings.
        /// </summary>
        public bool ShowTimeIcon => LastChange != null && (LastChange.TimeType != TimeType.Clock || LastChange.AstroCorrection - 1 != -1 && Timer.TimerSettings.IsAstroActive);

        /// <summary>
        /// Same test as AreInputFieldsValide: at least one channel and one weekday must be
        /// selected.
        /// </summary>
        public bool IsSavingPosible => _timeCommand.Channels.Count > 0 && _timeCommand.WeekDays.Count > 0;

        public string WorkingDaysText => StringHelper.GetFormatedWeekdayRange(WorkingDays);
        public string WeekendDaysText => StringHelper.GetFormatedWeekdayRange(WeekendDays);
        public string AllDaysText => StringHelper.GetFormatedWeekdayRange(AllDaysOfWeek);

        public List<DayOfWeek> WeekendDays
        {
            get => _weekendDays;
            set
            {
                if (_weekendDays != value)
                {
                    _weekendDays = value;
                    OnPropertyChanged(nameof(WeekendDays));
                    OnPropertyChanged(nameof(WeekendDaysText));
                }
            }
        }

        public List<DayOfWeek> WorkingDays
        {
            get => _workingDays;
            set
            {
                if (_workingDays != value)
                {
                    _workingDays = value;
                    OnPropertyChanged(nameof(WorkingDays));
                    OnPropertyChanged(nameof(WorkingDaysText));
                }
            }
        }

        /// <summary>
        /// Setting a new list also raises "AllWeekDaysText" alongside the list itself.
        /// </summary>
        public List<DayOfWeek> AllDaysOfWeek
        {
            get => _allDaysOfWeek;
            set
            {
                if (_allDaysOfWeek != value)
                {
                    _allDaysOfWeek = value;
                    OnPropertyChanged(nameof(AllDaysOfWeek));
                    OnPropertyChanged("AllWeekDaysText");
                }
            }
        }

        public int FirstDayOfWeek => Timer.TimerSettings.FirstDayOfWeek;

        #endregion

        #region Device

        /// <summary>
        /// Room for three rows of buttons in advanced mode and one otherwise; for example, three
        /// times DEFAULT_BUTTON_HEIGHT.
        /// </summary>
        public int TableCommandTypeHeight => (Timer.TimerProperties.AdvancedMode ? 3 : 1) * DefaultButtonHeight;
        public int DefaultButtonHeight => Definitions.Const.DEFAULT_BUTTON_HEIGHT;

        #endregion

        #region AstroCorrection

        /// <summary>
        /// List position equals the AstroCorrection value: 0 for none, then 1 and 2 for before and
        /// after sunrise, and 3 and 4 for before and after sunset. This matches
        /// GetImageByAstroCorrection and GetTextByAstroCorrection. A new list is built on each
        /// read.
        /// </summary>
        public List<string> AstroCorrectionItemsActive => new List<string>
        {
            SOURCE_ASTRO_CORRECTION_ACTIVE, SOURCE_SUNRISE_PRE_ACTIVE, SOURCE_SUNRISE_POST_ACTIVE,
            SOURCE_SUNSET_PRE_ACTIVE, SOURCE_SUNSET_POST_ACTIVE
        };

        public List<string> AstroCorrectionItemsInactive => new List<string>
        {
            SOURCE_ASTRO_CORRECTION_INACTIVE, SOURCE_SUNRISE_PRE_INACTIVE, SOURCE_SUNRISE_POST_INACTIVE,
            SOURCE_SUNSET_PRE_INACTIVE, SOURCE_SUNSET_POST_INACTIVE
        };

        /// <summary>
        /// The picker index is stored unchanged as TimeCommand.AstroCorrection, so both use the
        /// numbering of the image lists above.
        /// </summary>
        public int SelectedAstroCorrectionIndex
        {
            get => _selectedAstroCorrectionIndex;
            set
            {
                if (_selectedAstroCorrectionIndex != value)
                {
                    _selectedAstroCorrectionIndex = value;
                    TimeCommand.AstroCorrection = _selectedAstroCorrectionIndex;
                    OnPropertyChanged(nameof(SelectedAstroCorrectionIndex));
                    OnPropertyChanged(nameof(AstroText));
                }
            }
        }

        #endregion

        #region Init

        /// <summary>
        /// Edit mode is chosen only by whether the TimeCommandId key exists. In add mode a
        /// SwitchingProgramId parameter must be present, because its value is read and cast without
        /// a check.
        /// </summary>
        private void Init(FormParameters parameters)
        {
            EditModus = parameters.Parameters.ContainsKey(PageParameter.TimeCommandId);
            Timer = DataService.SelectedTimer;
            if (EditModus)
            {
                var timeCommandId = (Guid) parameters.Parameters[PageParameter.TimeCommandId];
                // Edits work on the object returned by Clone(-1); it becomes the stored command
                // only through SaveTimeCommand.
                TimeCommand = DataService.GetTimeCommandById(timeCommandId)?.Clone(-1);
                SwitchingProgram = DataService.GetSwitchingProgramByTimeCommandId(TimeCommand.Id);
                // Writes the backing field directly, so the setter does not write the value back
                // into the command or raise notifications during construction.
                _selectedAstroCorrectionIndex = TimeCommand.AstroCorrection;
            }
            else
            {
                TimeCommand = new TimeCommand();
                var switchingId = (Guid) parameters.Parameters[PageParameter.SwitchingProgramId];
                SwitchingProgram = DataService.GetSwitchingProgramById(switchingId);
            }

            // Runs last so the visibility flags and offset bounds reflect the loaded or new
            // command's types.
            CheckCommandTypeFields();
        }

        #endregion

        /// <summary>
        /// Ignores seconds and days: 01:30:45 gives 90.
        /// </summary>
        private int GetMinutes(TimeSpan time)
        {
            return time.Hours * 60 + time.Minutes;
        }

        #region Update Pause

        /// <summary>
        /// All four component properties are raised, because clamping, the two-hour rule and the
        /// one-second floor can change parts other than the one edited.
        /// </summary>
        private void UpdatePause(TimeUnit changedPart, int changedValue)
        {
            var newTimeSpan = CalculateNewTimeSpan(changedPart, changedValue, TimeCommand.Pause);

            if (newTimeSpan != TimeCommand.Pause)
                TimeCommand.Pause = newTimeSpan;

            OnPropertyChanged(nameof(PauseDays));
            OnPropertyChanged(nameof(PauseHours));
            OnPropertyChanged(nameof(PauseMinutes));
            OnPropertyChanged(nameof(PauseSeconds));
        }

        #endregion

        #region Update Duration

        /// <summary>
        /// Same flow as UpdatePause, applied to TimeCommand.Duration.
        /// </summary>
        private void UpdateDuration(TimeUnit changedPart, int changedValue)
        {
            var newTimeSpan = CalculateNewTimeSpan(changedPart, changedValue, TimeCommand.Duration);

            if (newTimeSpan != TimeCommand.Duration)
                TimeCommand.Duration = newTimeSpan;

            OnPropertyChanged(nameof(DurationDays));
            OnPropertyChanged(nameof(DurationHours));
            OnPropertyChanged(nameof(DurationMinutes));
            OnPropertyChanged(nameof(DurationSeconds));
        }

        #endregion

        #region Calculate and Check new TimeSpan

        /// <summary>
        /// Keeps the old days, hours, minutes and seconds, then replaces only the edited part after
        /// passing it through DataHelper.CheckValue. The bounds are 0 and 2 for hours and 0 and 59
        /// for minutes and seconds. A days edit leaves every part as it was.
        /// </summary>
        private TimeSpan CalculateNewTimeSpan(TimeUnit changedPart, int changedValue, TimeSpan oldTimeSpan)
        {
            int tmpDays = oldTimeSpan.Days;
            int tmpHours = oldTimeSpan.Hours;
            int tmpMinutes = oldTimeSpan.Minutes;
            int tmpSeconds = oldTimeSpan.Seconds;

            switch (changedPart)
            {
                case TimeUnit.Days:
                    // At the moment no handling. Example: Value real 47:60:59:59
                    // 47 hours is correkt but it should normaly be 1:23:60:59:59
                    break;
                case TimeUnit.Hours:
                    tmpHours = DataHelper.CheckValue(changedValue, 0, 2);
                    break;
                case TimeUnit.Minutes:
                    tmpMinutes = DataHelper.CheckValue(changedValue, 0, 59);
                    break;
                case TimeUnit.Seconds:
                    tmpSeconds = DataHelper.CheckValue(changedValue, 0, 59);
                    break;
            }

            // Force to be equal and lower than 2 hours.
            if (tmpHours == 2)
            {
                // Example: from 00:30:00, setting hours to 2 gives 2:30:00, which is reduced to
                // 1:30:00. A span of exactly 2:00:00 stays.
                if (tmpMinutes > 0 || tmpSeconds > 0)
                    tmpHours = 1;
            }

            var newTimeSpan = new TimeSpan(tmpDays, tmpHours, tmpMinutes, tmpSeconds);

            // Minimum timeSpan is one second
            var oneSecondTimeSpan = new TimeSpan(0, 0, 0, 1);
            // A span that ends up as zero, such as 0:00:00, becomes 0:00:01.
            return newTimeSpan < oneSecondTimeSpan ? oneSecondTimeSpan : newTimeSpan;
        }

        #endregion

        #region Save Time Command

        /// <summary>
        /// The stored offset comes from the field input for non-clock times, from the slider for
        /// Dim and Sequence, and is 0 otherwise. It must be written before the command goes to
        /// DataService.
        /// </summary>
        public void SaveTimeCommand()
        {
            _timeCommand.Offset = HasCommandTypeOffsetValue ? _offset : HasCommandTypeSliderOffsetValue ? _sliderOffset : 0;
            // LastChange is set before saving, so the summary shows this command and
            // ShowLastChanged reveals it.
            LastChange = TimeCommand;
            DataService.LastChangedTimeCommandId = TimeCommand.Id;
            DataService.SaveTimeCommandToSwitchingProgram(TimeCommand, SwitchingProgram.Id);
            ShowLastChanged = true;
            DisplayTimeCommandAddedMessage();
            // In add mode, a new object from Copy replaces the working command, so the next entry
            // starts with the same settings. The count is refreshed from the switching program. In
            // edit mode the saved object stays bound.
            if (AddModus)
            {
                TimeCommand = TimeCommand.Copy();
                TimeCommandCount = SwitchingProgram.TimeCommands.Count;
            }
        }

        private void DisplayTimeCommandAddedMessage()
        {
            SetNotification(Localisation.Translate("TimeCommandSuccessfullAdded"));
        }

        /// <summary>
        /// Writes NotificationMessage, a member of the base class.
        /// </summary>
        public void SetNotification(string msg)
        {
            NotificationMessage = msg;
        }

        #endregion

        #region Binding Handler

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        private void HandleCommandTypeCommand(CommandType commandType)
        {
            if (TimeCommand.Type != commandType)
            {
                TimeCommand.Type = commandType;
                CheckCommandTypeFields();
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        private void HandleTimeTypeCommand(TimeType timeType)
        {
            if (TimeCommand.TimeType != timeType)
            {
                TimeCommand.TimeType = timeType;
                CheckCommandTypeFields();
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        private void CheckCommandTypeFields()
        {
            UpdateOffsetField();

            var commandType = TimeCommand.Type;
            var timeType = TimeCommand.TimeType;
            var isAstroActive = Timer?.TimerProperties.Astro ?? false;

            HasCommandTypeTimeValue = timeType == TimeType.Clock;
            HasCommandTypeDurationValue = commandType == CommandType.Pulse || commandType == CommandType.Permanent;
            HasCommandTypePauseValue = commandType == CommandType.Pulse;
            HasAstroCorrection = commandType != CommandType.Permanent && commandType != CommandType.Pulse &&
                                 commandType != CommandType.Dim && commandType != CommandType.Sequence &&
                                 timeType != TimeType.SunRise &&
                                 timeType != TimeType.SunSet && isAstroActive;
        }

        /// <summary>
        /// Dim and Sequence always get the slider. Other command types get the offset field only
        /// with a non-clock time. A clock time with any other type gets neither.
        /// </summary>
        private void UpdateOffsetField()
        {
            var hasTimeType = (int) TimeCommand.TimeType != (int) TimeType.Clock;
            var hasDimmOrSequenz = TimeCommand.Type == CommandType.Dim || TimeCommand.Type == CommandType.Sequence;
            HasCommandTypeOffsetValue = hasTimeType && !hasDimmOrSequenz;
            HasCommandTypeSliderOffsetValue = hasDimmOrSequenz;
        }

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        private void HandleWeekdayCommand(string strDay)
        {
            DayOfWeek selectedDay = GetValueByString<DayOfWeek>(strDay);
            UpdateListElements(TimeCommand.WeekDays, selectedDay);
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        private void HandleWeekdayShortCutCommand(List<DayOfWeek> days)
        {
            if (AllDaysSelected(days))
            {
                TimeCommand.WeekDays.Clear();
                return;
            }

            TimeCommand.WeekDays.Clear();
            foreach (var day in days)
            {
                TimeCommand.WeekDays.Add(day);
            }
        }

        /// <summary>
        /// Compares the key with each enum value's numeric value as text. With DayOfWeek, "1" gives
        /// Monday. A key that matches no value throws.
        /// </summary>
        private T GetValueByString<T>(string key)
        {
            foreach (T day in Enum.GetValues(typeof(T)))
            {
                if (Convert.ToInt16(day).ToString().Equals(key))
                {
                    return day;
                }
            }

            throw new Exception(string.Format("Key not found in {0}", typeof(T)));
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        private void HandleChannelCommand(int channelId)
        {
            UpdateListElements(TimeCommand.Channels, channelId);
        }

        /// <summary>
        /// Toggles membership: an existing element is removed and a missing one is added. Because
        /// the collections are ObservableCollections, bound lists see each change.
        /// </summary>
        private void UpdateListElements<T>(ObservableCollection<T> data, T element)
        {
            if (data.Contains(element))
            {
                data.Remove(element);
            }
            else
            {
                data.Add(element);
            }
        }

        #endregion

        #region Validate DayOfWeek and Time Commands

        /// <summary>
        /// True when the given days and the selected days have the same count and every given day
        /// is selected. Order does not matter.
        /// </summary>
        public bool AllDaysSelected(List<DayOfWeek> dayOfWeeks)
        {
            return dayOfWeeks.Count == TimeCommand.WeekDays.Count &&
                   dayOfWeeks.All(day => TimeCommand.WeekDays.Contains(day));
        }

        /// <summary>
        /// Same condition as IsSavingPosible.
        /// </summary>
        public bool AreInputFieldsValide()
        {
            return TimeCommand.WeekDays.Count > 0 && TimeCommand.Channels.Count > 0;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Correction values 1 to 4 map to cases 0 to 3. A value of 0, meaning no correction, or
        /// any other value returns null.
        /// </summary>
        private string GetImageByAstroCorrection(int astro)
        {
            switch (astro - 1)
            {
                case 0:
                    return SOURCE_SUNRISE_PRE_INACTIVE;
                case 1:
                    return SOURCE_SUNRISE_POST_INACTIVE;
                case 2:
                    return SOURCE_SUNSET_PRE_INACTIVE;
                case 3:
                    return SOURCE_SUNSET_POST_INACTIVE;
                default:
                    //out of bonds
                    return null;
            }
        }

        /// <summary>
        /// Uses the same 1-to-4 mapping as GetImageByAstroCorrection and falls back to the
        /// astro_None text.
        /// </summary>
        private string GetTextByAstroCorrection(int astro)
        {
            switch (astro - 1)
            {
                case 0:
                    return Localisation.Translate("astro_BeforeSunrise");
                case 1:
                    return Localisation.Translate("astro_AfterSunrise");
                case 2:
                    return Localisation.Translate("astro_BeforeSunset");
                case 3:
                    return Localisation.Translate("astro_AfterSunset");
                default:
                    return Localisation.Translate("astro_None");
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Names the component that a duration or pause setter changes when it calls
        /// CalculateNewTimeSpan.
        /// </summary>
        public enum TimeUnit
        {
            Days,
            Hours,
            Minutes,
            Seconds
        }

        #endregion

        #region Other Methods

        public void UpdateOffsetValues()
        {
        }

        #endregion
    }
}
