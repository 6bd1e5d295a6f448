/*
 * Code-behind for a timer settings page that gets its settings, time zones and selected timer from
 * the bound view model. The constructor binds the model and fills the backlight picker, then
 * clears _initialize so handlers that check it ignore events raised while the form is built. Tap
 * handlers pass taps on rows to the matching picker or switch, and change handlers mark the
 * settings as changed. Button handlers open firmware, PIN or astro export pages. Unfocus handlers
 * restore default entry text, and leaving the page in add mode opens the timer's details unless an
 * astro export is running.
 */
using Xamarin.Forms;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.MeldatoForms;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;

namespace Welnodex.V16.Mobile.Views
{
	public partial class TimerSettingsView : BaseContentPage
	{
		/// <summary>
		/// Set just before an astro export starts, so that OnDisappearing skips the details
		/// navigation during the export; OnDisappearing clears it again in its else branch.
		/// </summary>
		private bool _exportingAstro;

		/// <summary>
		/// True only while the constructor runs; OnDatePicked ignores date changes raised while the
		/// form is being filled, because they are not user edits.
		/// </summary>
		private readonly bool _initialize = true;

		public TimerSettingsView(TimerSettingsViewModel model)
		{
			InitializeComponent();
			BindingContext = model;

			// Must follow the BindingContext assignment, because InitForm reads TimerSettings
			// through Model.
			InitForm();

            PageName = Localisation.Translate("timerSettings");

			_initialize = false;
		}

		#region Properties

		/// <summary>
		/// The style resource is looked up again on each access.
		/// </summary>
		private static Style ButtonInProgressStyle => App.GetResource<Style>(Const.STYLE_IN_PROGRESS);

		private TimerSettingsViewModel Model => (TimerSettingsViewModel) BindingContext;

		private ITimerSettings TimerSettings => Model.TimerSettings;

		private Core.Base.TimeZone[] TimeZones => Model.TimeZones;

		#endregion

		#region BaseContentPage overrides

		protected override void OnDisappearing()
		{
			OnDisappearing(true);
			// In add mode a normal leave closes all pages and opens the timer's details. In every
			// other case the export flag is reset, so the next disappearance is handled normally.
			if (Model.IsFormInAddModus && !_exportingAstro)
			{
				EventOpenNewPageAfterClosingAllPages(PageType.Timer, PageFunction.Details, Model.SelectedTimer.TimerID);
			}
			else
			{
				_exportingAstro = false;

			}

		}

		#endregion

		#region Control event handlers

		private void OnTappedBacklight(object sender, System.EventArgs e)
		{
			pkrBacklight.Focus();
		}

		private void OnTappedTimeMode(object sender, System.EventArgs e)
		{
			timeMode.IsToggled = !timeMode.IsToggled;
		}

		private void OnTappedSummerWinterTime(object sender, System.EventArgs e)
		{
			pkrSommerWinterSwitch.Focus();
		}

		private void OnTappedFrom(object sender, System.EventArgs e)
		{
			pkrSummerWinterFrom.Focus();
		}

		private void OnTappedTo(object sender, System.EventArgs e)
		{
			pkrSummerWinterTo.Focus();
		}

		private void OnTappedAstroCorrection(object sender, System.EventArgs e)
		{
			swAstroCorrection.IsToggled = !swAstroCorrection.IsToggled;
		}

		private void OnTappedTimezone(object sender, System.EventArgs e)
		{
			pkrTimeZone.Focus();
		}

		private void OnTappedFirstDayOfWeek(object sender, System.EventArgs e)
		{
			pkrFirstWeekday.Focus();
		}

		private void OnStartFirmwareClicked(object sender, System.EventArgs e)
		{
			EventOpenNewPage(PageType.Timer, PageFunction.FirmwareUpdate, Model.FirmwareDevices);
		}

		#endregion

		#region Methods

		private void InitForm()
		{
			FillBackLightPicker();
		}

		private void FillBackLightPicker()
		{
			LayoutHelper.FillBackLightPicker(pkrBacklight, TimerSettings.DisplayLight);
			// Runs after the picker has been filled, so the model's backlight index refers to
			// items that exist.
			Model.UpdateSelectedBacklightIndex();
		}

		#endregion

		#region Events

		private void OnTextPropertyChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// A null old value marks the entry's first text assignment, which is not treated as an
			// edit, so HasChanged stays untouched.
			if (e.OldTextValue == null)
			{
				return;
			}

			Model.TimerSettings.HasChanged = true;
		}

		private void OnDatePicked(object sender, DateChangedEventArgs e)
		{
			if (_initialize)
			{
				return;
			}

			Model.TimerSettings.HasChanged = true;
		}

		private void GPSSearchingButton_OnClicked(object sender, System.EventArgs e)
		{
			// Raising these notifications makes the bindings read both GPS properties from the
			// model again.
			Model.OnPropertyChanged("ShowGPSSearchingButton");
			Model.OnPropertyChanged("IsGPSAvailable");
		}

		private void ListViewOnItemTabbed(object sender, ItemTappedEventArgs e)
		{
			// Clearing the selection after a real tap keeps the tapped row from staying selected.
			if (e.Item == null)
			{
				return;
			}

			((ListView)sender).SelectedItem = null;
		}

		private async void ExportAstroButton_Clicked(object sender, System.EventArgs e)
		{
			// SelectedIndex -1 means no year is picked, so nothing is exported.
			if (exportAstroYearPicker.SelectedIndex != -1)
			{
				_exportingAstro = true;
				await Model.ExportAstro();
			}
		}

		private async void ExportAstroYear_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void OnChangePinButtonClicked(object sender, System.EventArgs e)
		{
			// LAN timers open the gateway PIN page with a mode and the system count: Change when
			// the PIN is both protected and stored, otherwise Set. Other timers choose Change or
			// Set from IsPinProtected alone.
			if (Model.SelectedTimer.IsLanTimer)
			{
				if (Model.SelectedTimer.IsPinProtected && Model.SelectedTimer.IsPinStored)
				{
					FormParameters parameter = new FormParameters { { PageParameter.Modus, PinModus.Change }, { PageParameter.SystemCount, Model.SelectedTimer.SystemCount } };
					EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, parameter);
				}
				else
				{
					FormParameters parameter = new FormParameters { { PageParameter.Modus, PinModus.Set }, { PageParameter.SystemCount, Model.SelectedTimer.SystemCount } };
					EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, parameter);
				}
			}
			else
			{
				if(Model.SelectedTimer.IsPinProtected)
				{
					EventOpenNewPage(PageType.Timer, PageFunction.Pin, PinModus.Change);
				}
				else
				{
					EventOpenNewPage(PageType.Timer, PageFunction.Pin, PinModus.Set);
				}
			}
		}

		private void OnRemovePinButtonClicked(object sender, System.EventArgs e)
		{
			// For a LAN timer without PIN protection no page opens, while other timers always open
			// the Remove page.
			if (Model.SelectedTimer.IsLanTimer)
			{
				if (Model.SelectedTimer.IsPinProtected)
				{
					FormParameters parameter = new FormParameters { { PageParameter.Modus, PinModus.Remove }, { PageParameter.SystemCount, Model.SelectedTimer.SystemCount } };
					EventOpenNewPage(PageType.LanGateway, PageFunction.Pin, parameter);
				}

			}
			else
			{
				EventOpenNewPage(PageType.Timer, PageFunction.Pin, PinModus.Remove);
			}
		}

		/// <summary>
		/// Only switches the tapped button to the in-progress style.
		/// </summary>
		private void OnChannelStateButtonClicked(object sender, System.EventArgs e)
		{
			((sender as Controls.CustomIconButton)).Style = ButtonInProgressStyle;
		}

		#endregion
		#region TextEntry Handling 
		private void TxtName_Unfocused(object sender, FocusEventArgs e)
		{
			// An empty name or "0" becomes "Talento" plus the type name, followed by a space and
			// the serial number's last four characters when a serial exists; with serial
			// "AB123456" the offset is 4 and the suffix is "3456".
			if (string.IsNullOrEmpty(((Entry)sender).Text) || ((Entry)sender).Text=="0")
			{
				if (string.IsNullOrEmpty(Model.SelectedTimer.SerialNumber))
				{
					((Entry)sender).Text = "Talento" + Model.SelectedTimer.TimerProperties.TimerTypeName;
					return;
				}
				int linkssOffset = Model.SelectedTimer.SerialNumber.Length-4;
				var lastFour= Model.SelectedTimer.SerialNumber.Substring(linkssOffset);
				((Entry)sender).Text = "Talento" + Model.SelectedTimer.TimerProperties.TimerTypeName +" "+ lastFour;
			}
		}
		private void ChannelTxtName_Unfocused(object sender, FocusEventArgs e)
		{
			// Channel names are cut to 11 characters first, and an empty name then becomes "Ch".
			if (((Entry)sender).Text.Length > 11)
			{
				((Entry)sender).Text = ((Entry)sender).Text.Substring(0, 11);
			}
			if(string.IsNullOrEmpty(((Entry)sender).Text))
			{			
				((Entry)sender).Text = "Ch";
			}
		}
		private void Numeric_Unfocused(object sender, FocusEventArgs e)
		{
			// Numeric entries are cut to 5 characters, so "1234567" becomes "12345", and an empty
			// entry becomes "0".
			if (((Entry)sender).Text.Length > 5)
			{
				((Entry)sender).Text = ((Entry)sender).Text.Substring(0, 5);
			}
			if (string.IsNullOrEmpty(((Entry)sender).Text))
			{
				((Entry)sender).Text = "0";
			}
		}
		#endregion
	}
}
