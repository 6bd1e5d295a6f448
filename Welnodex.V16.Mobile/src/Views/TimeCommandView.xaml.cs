/*
 * A Xamarin.Forms page that edits one time command of a switching program: its command type, time
 * type (fixed time, sunrise or sunset), astro correction, channels, weekdays and offsets, with
 * everything read from and saved through the TimeCommandViewModel set as BindingContext. The
 * constructor needs a fixed order: binding context first, then the button lists, then the channel
 * buttons, and only then the styles that walk those lists. The click handlers change no data
 * themselves; they read the current selection back from Model.TimeCommand and restyle the buttons
 * and swap their images to match. The toolbar save actions validate, save through the model, and
 * then close the page or keep it open for another entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Xamarin.Forms;

using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;

using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.Views.Controls;
using Welnodex.V16.Mobile.Definitions;

using ImageButton = XLabs.Forms.Controls.ImageButton;

namespace Welnodex.V16.Mobile.Views
{
	public partial class TimeCommandView : BaseContentPage
	{
		#region Members

		/// <summary>
		/// Public delegate field rather than an event, so any code holding the page can assign or
		/// invoke it directly.
		/// </summary>
		public EventHandler SaveTimeCommandEventHandler;

		#endregion

		public TimeCommandView(TimeCommandViewModel model){
			
			InitializeComponent();
			// Must be set before the other calls, because Model, Timer and TimerProgram all cast
			// BindingContext.
			BindingContext = model;
            InitForm();
            InitToolbar();
            // Runs before InitButtonStyles because UpdateChannelButtonStyles enumerates
            // ChannelButtons, which only exists after this call.
            AddChannelsToForm();
            InitButtonStyles();
            DeviceOrientation = XLabs.Enums.Orientation.None;

            Model.UpdateOffsetValues();
        }

        /// <summary>
        /// Each list holds XAML controls whose CommandParameter is matched against model values to
        /// decide which button shows as active.
        /// </summary>
        private List<CustomIconButton> CommandTypeButtons { get; set; }
        private List<CustomIconButton> TimeTypeButtons { get; set; }
        private List<Button> ChannelButtons { get; set; }
        private List<ImageButton> WeekDayButtons { get; set; }
        private List<Button> WeekDayShortCutButtons { get; set; }

        /// <summary>
        /// Casts BindingContext on every access; any other binding context type throws
        /// InvalidCastException here.
        /// </summary>
        private TimeCommandViewModel Model
        {
            get
            {
                return (TimeCommandViewModel)BindingContext;
            }
        }
        private ITimer Timer
        {
            get
            {
                return ((TimeCommandViewModel)BindingContext).Timer;
            }
        }
        private int TimeCommandCounter
        {
            get
            {
                return ((TimeCommandViewModel)BindingContext).SwitchingProgram.TimeCommands.Count;
            }
        }

        /// <summary>
        /// Each style is looked up from the application resources by key on every access, not
        /// cached.
        /// </summary>
        public Style LabelChapter
        {
            get { return App.GetResource<Style>("LabelBorderChapter"); }
        }

        public Style ButtonStyleActive
        {
            get { return App.GetResource<Style>("OemBorderImageButtonActive"); }
        }

        public Style ButtonStyleInactive
        {
            get { return App.GetResource<Style>("OemBorderImageButtonInactive"); }
        }

        public Style IconButtonStyleActive
        {
            get { return App.GetResource<Style>("OemIconButtonActive"); }
        }

        public Style IconButtonStyleInactive
        {
            get { return App.GetResource<Style>("OemIconButtonInactive"); }
        }
        private ITimerProgram TimerProgram
        {
            get
            {
                return ((TimeCommandViewModel)BindingContext).TimerProgram;
            }
        }

        public XLabs.Enums.Orientation DeviceOrientation { get; set; }

        /// <summary>
        /// Refreshes the storage text each time the page is shown, so it is current after returning
        /// from another page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateStorageInfo();
            EventResetNavigationItemBar();
        }

        /// <summary>
        /// Add mode gets two toolbar items and edit mode one; if neither flag is set the list stays
        /// empty.
        /// </summary>
        private void InitToolbar()
		{
			BarItems = new List<ToolbarItem> ();

			if (Model.AddModus)
			{
				ToolbarItem saveAndNew = new ToolbarItem(
					"saveAndNew",
					ImageHelper.SOURCE_SAVE_AND_NEW,
					() =>
					{
						TimeCommandSaveEvent(NextStep.SaveAndNew);
					});

				ToolbarItem saveAndExit = new ToolbarItem(
					"saveAndExit",
					ImageHelper.SOURCE_SAVE,
					() =>
					{
						TimeCommandSaveEvent(NextStep.SaveAndExit);
					});

				BarItems.Add(saveAndNew);
				BarItems.Add(saveAndExit);
			}
			else if (Model.EditModus)
			{
				ToolbarItem save = new ToolbarItem(
					"save",
					ImageHelper.SOURCE_SAVE,
					() =>
					{
                        TimeCommandSaveEvent(NextStep.SaveAndExit);
                    });

				BarItems.Add(save);
			}
		}
		private void UpdateStorageInfo()
		{
			PageName = Mobile.Helper.StringHelper.GetStorageSpaceInfo(TimerProgram, Timer);
			// Raised explicitly so views bound to PageName pick up the new text.
			OnPropertyChanged("PageName");
		}

        private void InitButtonStyles()
		{
			UpdateChannelButtonStyles ();
			UpdateTimeCommandButtons ();
			UpdateTimeTypeButtons ();
			UpdateWeekDayButtonStyles ();
			UpdateWeekDayShortCutButtonStyles ();
		}

        private void InitForm()
        {
            WeekDayButtons = new List<ImageButton>
                {
                    btnMonday,
                    btnTuesday,
                    btnWednesday,
                    btnThursday,
                    btnFriday,
                    btnSaturday,
                    btnSunday
                };
            WeekDayShortCutButtons = new List<Button>
                {
                    btnAllDays,
                    btnWorkdays,
                    btnWeekendDays
                };
            CommandTypeButtons = new List<CustomIconButton>
                {
                    btnOn,
                    btnOff,
                    btnImpulse,
                    btnCycle,
                    btnRandomOn,
                    btnRandomOff
                };
            TimeTypeButtons = new List<CustomIconButton>
                {
                    btnTime,
                    btnSunrise,
                    btnSunset
                };

            // All time type buttons start inactive; UpdateTimeTypeButtons later activates the one
            // matching the model.
            LayoutHelper.UpdateButtonsStyle(TimeTypeButtons, IconButtonStyleInactive);

            // The stored AstroCorrection value is used directly as the picker index.
            cbxAstroCorrection.SelectedIndex = Model.TimeCommand.AstroCorrection;
        }

        /// <summary>
        /// Builds one button per configured channel under a heading label; a single channel is
        /// preselected and its section hidden.
        /// </summary>
        private void AddChannelsToForm()
        {
            ChannelButtons = new List<Button>();
            var channels = Timer.TimerSettings.Channels;
            // With no channel list the method ends with ChannelButtons empty and no heading, so
            // later style updates loop zero times.
            if (channels == null)
                return;
            foreach (var ch in channels)
            {
                // The button id is Id plus Offset, e.g. Id 2 with Offset 10 gives 12, and
                // IsChannelSelected later looks that id up in Model.TimeCommand.Channels.
                var channelButton = GetChannelButton(ch.Id + ch.Offset, ch.Name);
                ChannelButtons.Add(channelButton);
                stkChannels.Children.Add(ChannelButtons.Last());
            }
            var channelLabel = new BorderLabel
            {
                Text = Common.Localisation.Translate("channels"),
                Style = LabelChapter,
            };
            // Inserted after the buttons at index 0 so the label heads the stack.
            stkChannels.Children.Insert(0, channelLabel);

            // autoselect channel if count is 1
            if (channels.Count == 1)
            {
                int id = channels[0].Id;
                // Checked first so a command already holding this id does not get it a second
                // time.
                if (!Model.TimeCommand.Channels.Contains(id))
                {
                    Model.TimeCommand.Channels.SortedAdd(id);
                }
                stkChannels.IsVisible = false;
            }
        }

        /// <summary>
        /// CommandParameter carries the id as a boxed int, which IsChannelSelected unboxes; the
        /// active style set here is replaced by UpdateChannelButtonStyles according to the model.
        /// </summary>
        private Button GetChannelButton(int id, string name)
		{
			ImageButton btn = new ImageButton 
			{ 
				Text = name,
				CommandParameter = id,
			};
			btn.Clicked += ChannelButtonClicked;
			btn.Command = (BindingContext as TimeCommandViewModel).ChannelButtonCommand;
			btn.CommandParameter = id;
			btn.Style = ButtonStyleActive;
			return btn;
		}

		public void CommandTypeButtonClicked(object sender, EventArgs e)
		{
			UpdateTimeCommandButtons();
		}

		private void UpdateTimeCommandButtons()
		{
			// CommandParameter of each command type button must be a CommandType for this cast;
			// with no match button is null and no image branch below applies.
			var button = CommandTypeButtons.Where (x => (CommandType)x.CommandParameter == Model.TimeCommand.Type).FirstOrDefault ();
			LayoutHelper.UpdateButtonsStyle (new List<CustomIconButton> { button }, IconButtonStyleActive);
			LayoutHelper.UpdateButtonsStyle(CommandTypeButtons.FindAll(x => x != button), IconButtonStyleInactive);
			UpdateCommandTypeButtonSources (button);
		}


		/// <summary>
		/// Compares file names and assigns only when they differ; the button's current Source must
		/// be a FileImageSource or the cast throws.
		/// </summary>
		private void UpdateSourceIfNew(CustomIconButton btn, FileImageSource src)
		{
			if (!((FileImageSource)btn.Source).File.Equals(src.File))
				btn.Source = src;
		}

		/// <summary>
		/// Compared by reference: the matching button gets its active image and the other five
		/// their inactive images.
		/// </summary>
		private void UpdateCommandTypeButtonSources(object src)
		{
			if (src == btnOn)
			{
				UpdateSourceIfNew (btnOn, ImageHelper.SOURCE_SWITCH_CLOSED);
				UpdateSourceIfNew (btnOff, ImageHelper.SOURCE_SWITCH_OPEN_INACTIVE);
				UpdateSourceIfNew (btnImpulse, ImageHelper.SOURCE_IMPULSE_INACTIVE);
				UpdateSourceIfNew (btnCycle, ImageHelper.SOURCE_CYCLE_INACTIVE);
				UpdateSourceIfNew (btnRandomOn, ImageHelper.SOURCE_RANDOM_ON_INACTIVE);
				UpdateSourceIfNew (btnRandomOff, ImageHelper.SOURCE_RANDOM_OFF_INACTIVE);
			}
			else if(src == btnOff)
			{
				UpdateSourceIfNew (btnOn, ImageHelper.SOURCE_SWITCH_CLOSED_INACTIVE);
				UpdateSourceIfNew (btnOff, ImageHelper.SOURCE_SWITCH_OPEN);
				UpdateSourceIfNew (btnImpulse, ImageHelper.SOURCE_IMPULSE_INACTIVE);
				UpdateSourceIfNew (btnCycle, ImageHelper.SOURCE_CYCLE_INACTIVE);
				UpdateSourceIfNew (btnRandomOn, ImageHelper.SOURCE_RANDOM_ON_INACTIVE);
				UpdateSourceIfNew (btnRandomOff, ImageHelper.SOURCE_RANDOM_OFF_INACTIVE);
			}
			else if(src == btnImpulse)
			{
				UpdateSourceIfNew (btnOn, ImageHelper.SOURCE_SWITCH_CLOSED_INACTIVE);
				UpdateSourceIfNew (btnOff, ImageHelper.SOURCE_SWITCH_OPEN_INACTIVE);
				UpdateSourceIfNew (btnImpulse, ImageHelper.SOURCE_IMPULSE);
				UpdateSourceIfNew (btnCycle, ImageHelper.SOURCE_CYCLE_INACTIVE);
				UpdateSourceIfNew (btnRandomOn, ImageHelper.SOURCE_RANDOM_ON_INACTIVE);
				UpdateSourceIfNew (btnRandomOff, ImageHelper.SOURCE_RANDOM_OFF_INACTIVE);
			}
			else if(src == btnCycle)
			{
				UpdateSourceIfNew (btnOn, ImageHelper.SOURCE_SWITCH_CLOSED_INACTIVE);
				UpdateSourceIfNew (btnOff, ImageHelper.SOURCE_SWITCH_OPEN_INACTIVE);
				UpdateSourceIfNew (btnImpulse, ImageHelper.SOURCE_IMPULSE_INACTIVE);
				UpdateSourceIfNew (btnCycle, ImageHelper.SOURCE_CYCLE);
				UpdateSourceIfNew (btnRandomOn, ImageHelper.SOURCE_RANDOM_ON_INACTIVE);
				UpdateSourceIfNew (btnRandomOff, ImageHelper.SOURCE_RANDOM_OFF_INACTIVE);
			}
			else if(src == btnRandomOn)
			{
				UpdateSourceIfNew (btnOn, ImageHelper.SOURCE_SWITCH_CLOSED_INACTIVE);
				UpdateSourceIfNew (btnOff, ImageHelper.SOURCE_SWITCH_OPEN_INACTIVE);
				UpdateSourceIfNew (btnImpulse, ImageHelper.SOURCE_IMPULSE_INACTIVE);
				UpdateSourceIfNew (btnCycle, ImageHelper.SOURCE_CYCLE_INACTIVE);
				UpdateSourceIfNew (btnRandomOn, ImageHelper.SOURCE_RANDOM_ON);
				UpdateSourceIfNew (btnRandomOff, ImageHelper.SOURCE_RANDOM_OFF_INACTIVE);
			}
			else if(src == btnRandomOff)
			{
				UpdateSourceIfNew (btnOn, ImageHelper.SOURCE_SWITCH_CLOSED_INACTIVE);
				UpdateSourceIfNew (btnOff, ImageHelper.SOURCE_SWITCH_OPEN_INACTIVE);
				UpdateSourceIfNew (btnImpulse, ImageHelper.SOURCE_IMPULSE_INACTIVE);
				UpdateSourceIfNew (btnCycle, ImageHelper.SOURCE_CYCLE_INACTIVE);
				UpdateSourceIfNew (btnRandomOn, ImageHelper.SOURCE_RANDOM_ON_INACTIVE);
				UpdateSourceIfNew (btnRandomOff, ImageHelper.SOURCE_RANDOM_OFF);
			}
		}

        public void SetClickedButtonDesign(Button button, CommandType type, bool active)
        {
            // Only the active flag decides the style; button and type are not otherwise used.
            button.Style = active ? ButtonStyleActive : ButtonStyleInactive;
        }

		public void TimeTypeButtonClicked(object sender, EventArgs e)
		{
			UpdateTimeTypeButtons();
		}

		private void UpdateTimeTypeButtons()
		{
			// Same pattern as the command type buttons, matching CommandParameter against the
			// model's TimeType.
			var button = TimeTypeButtons.Where (x => (TimeType)x.CommandParameter == Model.TimeCommand.TimeType).FirstOrDefault ();
			LayoutHelper.UpdateButtonsStyle (new List<CustomIconButton> { button }, IconButtonStyleActive);
			LayoutHelper.UpdateButtonsStyle(TimeTypeButtons.FindAll(x => x != button), IconButtonStyleInactive);
			UpdateTimeButtonSources (button);
		}

		/// <summary>
		/// An offset entry left empty gets "0" when it loses focus, so it never stays blank.
		/// </summary>
		private void OffsetfieldsFocusLost(object sender, FocusEventArgs e)
		{
			if(string.IsNullOrEmpty(((Entry)sender).Text))
				((Entry)sender).Text = "0";
		}

		/// <summary>
		/// Same file name check as above, for XLabs ImageButton controls.
		/// </summary>
		private void UpdateSourceIfNew(ImageButton btn, FileImageSource src)
		{
			if (!((FileImageSource)btn.Source).File.Equals(src.File))
				btn.Source = src;
		}

		/// <summary>
		/// Exactly one of the three time type buttons shows its active image; any other src leaves
		/// all images unchanged.
		/// </summary>
		private void UpdateTimeButtonSources(object src)
		{
			if (src == btnTime)
			{
				UpdateSourceIfNew (btnTime, ImageHelper.SOURCE_TIME);
				UpdateSourceIfNew (btnSunrise, ImageHelper.SOURCE_SUNRISE_INACTIVE);
				UpdateSourceIfNew (btnSunset, ImageHelper.SOURCE_SUNSET_INACTIVE);

			}
			else if(src == btnSunrise)
			{
				UpdateSourceIfNew (btnTime, ImageHelper.SOURCE_TIME_INACTIVE);
				UpdateSourceIfNew (btnSunrise, ImageHelper.SOURCE_SUNRISE);
				UpdateSourceIfNew (btnSunset, ImageHelper.SOURCE_SUNSET_INACTIVE);
			}
			else if(src == btnSunset)
			{
				UpdateSourceIfNew (btnTime, ImageHelper.SOURCE_TIME_INACTIVE);
				UpdateSourceIfNew (btnSunrise, ImageHelper.SOURCE_SUNRISE_INACTIVE);
				UpdateSourceIfNew (btnSunset, ImageHelper.SOURCE_SUNSET);
			}
		}

		/// <summary>
		/// Both sets are restyled, because toggling one day can complete or break a shortcut's day
		/// set.
		/// </summary>
		public void WeekDayButtonClicked(object sender, EventArgs e)
		{
			UpdateWeekDayButtonStyles();
			UpdateWeekDayShortCutButtonStyles ();
		}

		private void UpdateWeekDayShortCutButtonStyles()
		{
			foreach (var button in WeekDayShortCutButtons)
			{
				// Each shortcut's CommandParameter is expected to be a List<DayOfWeek>; any other
				// value reaches Model.AllDaysSelected as null through the as cast.
				UpdateButtonStyle(button, (c) => AllDaysSelected(button.CommandParameter as List<DayOfWeek>));
			}
		}

		private void UpdateWeekDayButtonStyles()
		{
			foreach (var button in WeekDayButtons)
			{
				// The lambda ignores its argument and uses the captured button, which is the same
				// control.
				UpdateButtonStyle(button, (c) => IsWeekdaySelected((ImageButton)button));
				button.Padding = new Thickness(0);
			}
		}

		private void ChannelButtonClicked(object sender, EventArgs e)
		{
			UpdateChannelButtonStyles();
		}

		private void UpdateChannelButtonStyles()
		{
			foreach (var button in ChannelButtons)
			{
				UpdateButtonStyle(button, (c) => IsChannelSelected(button));
			}
		}

		/// <summary>
		/// The predicate is called with the button itself, and its result chooses the active or
		/// inactive style.
		/// </summary>
		private void UpdateButtonStyle(Button button, Func<Button,bool> func)
		{
			button.Style = func(button) ? ButtonStyleActive : ButtonStyleInactive;
		}

		private bool AllDaysSelected(List<DayOfWeek> dayOfWeeks) 
		{
			return Model.AllDaysSelected(dayOfWeeks);
		}

		/// <summary>
		/// Codes 0 to 6 map to Sunday through Saturday, the same numbering as System.DayOfWeek;
		/// e.g. a parameter of 3 gives Wednesday, and any other value throws.
		/// </summary>
		private bool IsWeekdaySelected(Button dayOfWeekButton)
		{
			// Convert.ToUInt16 accepts the parameter as a number or a numeric string.
			ushort code = Convert.ToUInt16(dayOfWeekButton.CommandParameter);
			DayOfWeek day;
			switch(code)
			{
				case 0:
					day = DayOfWeek.Sunday;
					break;
				case 1:
					day = DayOfWeek.Monday;
					break;
				case 2:
					day = DayOfWeek.Tuesday;
					break;
				case 3:
					day = DayOfWeek.Wednesday;
					break;
				case 4:
					day = DayOfWeek.Thursday;
					break;
				case 5:
					day = DayOfWeek.Friday;
					break;
				case 6:
					day = DayOfWeek.Saturday;
					break;
				default:
					throw new System.Exception("Unknown Weekday Exception");
			}
			return Model.TimeCommand.WeekDays.Contains(day);
		}
		private bool IsChannelSelected(Button channelButton)
		{
			// Unboxing needs a boxed int, which GetChannelButton supplies.
			int id = (int)channelButton.CommandParameter;
			return Model.TimeCommand.Channels.Contains(id);	
		}
			
		/// <summary>
		/// True only for sunrise or sunset time types.
		/// </summary>
		public bool IsAstroFunctionUsed()
		{
			return Model.TimeCommand.TimeType == TimeType.Sunrise 
				|| Model.TimeCommand.TimeType == TimeType.Sunset
			;
		}

        /// <summary>
        /// Nothing is saved unless validation passes; otherwise only a message is shown.
        /// </summary>
        private void TimeCommandSaveEvent(NextStep nextStep)
        {
            if (Model.AreInputFieldsValide())
            {
                Model.SaveTimeCommand();

                // Save and new keeps the page open for the next entry, unless less than one memory
                // slot is left, in which case the user is alerted and the page closes.
                if (nextStep == NextStep.SaveAndNew)
                {
                    if (Model.MemoryLeft < 1)
                    {
                        string error = Common.Localisation.Translate("noMemory");
                        DependencyService.Get<IMessage>().LongAlert(error);
                        EventCloseCurrentPage(null);
                    }
                }
                else if (nextStep == NextStep.SaveAndExit)
                {
                    EventCloseCurrentPage(null);
                }

                // Runs after both branches, so the storage text and navigation bar reflect the new
                // save.
                UpdateStorageInfo();
                EventResetNavigationItemBar();
                // Not awaited; the scroll back to the top proceeds on its own.
                svwMain.ScrollToAsync(0, 0, false);
            }
            else
            {
                ShowInfoMessage(Common.Localisation.Translate("timeCommandRequiredValues"));
            }
        }

        private void OnTappedTime(object sender, EventArgs e)
        {
            // Tapping the time area focuses the picker so it opens.
            pkrTime.Focus();
        }
    }
}
