/*
 * Shows a Xamarin.Forms page for choosing holidays from a HolidayWizardViewModel, which it uses as
 * its binding context. It draws the view model's HolidayList as tappable rows in grdHolidayList
 * and shades the rows whose holiday is in SelectedHolidays. A tap passes the holiday to the view
 * model, then repaints the row colours and the three shortcut buttons from WizardStatus.
 * RefreshHolidayList and OnCountryOrRegionSelected rebuild the rows between GoToUpdateFormMode and
 * ReturnFromUpdateFormMode, which disable and re-enable the input controls around the rebuild. The
 * two toolbar items save the selection only when the view model reports it valid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = Xamarin.Forms.MenuItem;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    public partial class HolidayWizardView : BaseContentPage
    {
        /// <summary>
        /// Backing field for Controls, filled on first access and reused after that.
        /// </summary>
        private List<View> _controls;

        /// <summary>
        /// Set by GoToUpdateFormMode and cleared by ReturnFromUpdateFormMode, so a second rebuild
        /// is refused while the first is still waiting in Task.Delay.
        /// </summary>
        private bool _isUpdatingForm;

        /// <summary>
        /// Replaced with a new map by each UpdateHolidayListOnForm call and null before the first
        /// one; UpdateSelectedElements walks it to recolour rows.
        /// </summary>
        public Dictionary<IHolidayCalculation, StackLayout> ReferenceHolidayObjectToVisibleElement;

        /// <summary>
        /// InitializeComponent runs first so the named XAML controls exist before anything touches
        /// them.
        /// </summary>
        public HolidayWizardView(HolidayWizardViewModel model)
        {
            InitializeComponent();
            BindingContext = model;
            InitToolbar();
            PageName = Localisation.Translate("holidayWizard");
        }

        /// <summary>
        /// Each access casts BindingContext again, so these throw InvalidCastException if the
        /// context is not a HolidayWizardViewModel.
        /// </summary>
        public List<IHolidayCalculation> HolidayList => ((HolidayWizardViewModel)BindingContext).HolidayList;
        public List<IHolidayCalculation> SelectedHolidays => ((HolidayWizardViewModel)BindingContext).SelectedHolidays;
        public HolidayWizardType WizardStatus => ((HolidayWizardViewModel)BindingContext).WizardStatus;

        private static Style ButtonDefaultStyle => App.GetResource<Style>("OemImageButtonUnselected");

        private static Style ButtonSelectedStyle => App.GetResource<Style>("OemImageButtonSelected");

        public static Style StackLayoutSelectedDataRow => App.GetResource<Style>("StackLayoutSelectedDataRow");

        public static Style StackLayoutUnselectedDataRow => App.GetResource<Style>("StackLayoutUnselectedDataRow");

        /// <summary>
        /// These seven controls are disabled together while the holiday list is rebuilt.
        /// </summary>
        private List<View> Controls => _controls ?? (_controls = new List<View>
                                           {
                                               PkrStartYear,
                                               PkrEndYear,
                                               PkrCountry,
                                               PkrRegion,
                                               BtnAll,
                                               BtnFix,
                                               BtnFloating
                                           });

        private void InitToolbar()
        {
            var saveToolbar = new ToolbarItem()
            {
                Text = Localisation.Translate("save"),
                Icon = ImageHelper.SOURCE_SAVE
            };
            saveToolbar.Clicked += SaveHolidaysClicked;
            var saveAndNewToolbar = new ToolbarItem()
            {
                Text = Localisation.Translate("saveAndNew"),
                Icon = ImageHelper.SOURCE_SAVE_AND_NEW
            };
            saveAndNewToolbar.Clicked += SaveAndNewHolidaysClicked;
            BarItems = new List<ToolbarItem> { saveAndNewToolbar, saveToolbar };
        }

        /// <summary>
        /// This handler changes neither the selection nor WizardStatus; it only repaints from the
        /// view model's current values.
        /// </summary>
        private void WizardShortCutButtonClicked(object sender, EventArgs e)
        {
            UpdateSelectedElements();
            UpdateShortcutButtons();
        }

        private void UpdateShortcutButtons()
        {
            // At most one button gets the selected style; a WizardStatus other than these three
            // leaves all three unselected.
            BtnAll.Style = WizardStatus == HolidayWizardType.All ? ButtonSelectedStyle : ButtonDefaultStyle;
            BtnFix.Style = WizardStatus == HolidayWizardType.Fix ? ButtonSelectedStyle : ButtonDefaultStyle;
            BtnFloating.Style = WizardStatus == HolidayWizardType.Floating ? ButtonSelectedStyle : ButtonDefaultStyle;
            // Zero padding is assigned after each style, so it is in place whichever style was
            // just applied.
            BtnAll.Padding = new Thickness(0);
            BtnFix.Padding = new Thickness(0);
            BtnFloating.Padding = new Thickness(0);
        }

        private void UpdateHolidayListOnForm()
        {
            // wipe out the existing display
            grdHolidayList.Children.Clear();
            // Row definitions are cleared too, so no rows are left over from an earlier, longer
            // list.
            grdHolidayList.RowDefinitions.Clear();

            ReferenceHolidayObjectToVisibleElement = new Dictionary<IHolidayCalculation, StackLayout>();
            var rowCount = 0;

            // Each item is cast to HolidayCalculation, and Dictionary.Add throws ArgumentException
            // if the same holiday appears twice.
            foreach (HolidayCalculation holidayCalculation in HolidayList)
            {
                var row = GetHolidayTextRow(holidayCalculation);

                ReferenceHolidayObjectToVisibleElement.Add(holidayCalculation, row);
                // Rows go into column 0 in list order; three holidays land in rows 0, 1 and 2.
                grdHolidayList.Children.Add(row, 0, rowCount++);
            }
        }

        private StackLayout GetHolidayTextRow(HolidayCalculation definition)
        {
            var textRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50
            };

            // **********************
            // gesture: click
            // **********************
            var gestureRecognizer = new TapGestureRecognizer();
            // The lambda captures this row's definition, so each tap reports the holiday it was
            // built for.
            gestureRecognizer.Tapped += (sender, e) => HolidayDateClicked(sender, new ControlEventArgs { Item = definition });
            textRow.GestureRecognizers.Add(gestureRecognizer);

            // Renders as the name followed by the date in parentheses, using the date's default
            // string form.
            var holidayText = new Label
            {
                Text = $"{definition.Name} ({definition.Date})",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            textRow.Children.Add(holidayText);

            return textRow;
        }

        private void UpdateSelectedElements()
        {
            // Silver marks selected rows; membership uses SelectedHolidays.Contains, so it depends
            // on how the holiday type defines equality.
            foreach (var holidayObject in ReferenceHolidayObjectToVisibleElement)
                holidayObject.Value.BackgroundColor = SelectedHolidays.Contains(holidayObject.Key)
                                                          ? Color.Silver
                                                          : Color.Transparent;
        }

        private async Task<bool> GoToUpdateFormMode()
        {
            // Returning false tells the caller to skip its rebuild; the running update keeps
            // ownership of the flag.
            if (_isUpdatingForm)
            {
                Logger.Write(Level.ERROR, "Updating the form is already in progress");
                return false;
            }

            _isUpdatingForm = true;
            LockControls();

            var notificationMessage = Localisation.Translate("updateForm");
            (BindingContext as HolidayWizardViewModel)?.SetNotificationMessage(notificationMessage);
            // Awaiting returns control to the UI loop for 500 ms before the caller's synchronous
            // rebuild starts.
            await Task.Delay(500);
            return true;
        }

        /// <summary>
        /// Clears the notification with an empty string and releases the guard flag only after the
        /// controls are enabled again.
        /// </summary>
        private void ReturnFromUpdateFormMode()
        {
            (BindingContext as HolidayWizardViewModel)?.SetNotificationMessage("");
            UnlockControls();
            _isUpdatingForm = false;
        }

        private void HolidayDateClicked(object sender, ControlEventArgs controlEventArgs)
        {
            // The as-cast gives null when Item is not an IHolidayCalculation, and that null is
            // passed on unchanged.
            var holidayCalculationClicked = controlEventArgs.Item as IHolidayCalculation;

            ((HolidayWizardViewModel)BindingContext).UpdateSelectedHolidays(holidayCalculationClicked);
            UpdateSelectedElements();
            UpdateShortcutButtons();
        }

        private void SaveAndNewHolidaysClicked(object sender, EventArgs e)
        {
            var wizardViewModel = BindingContext as HolidayWizardViewModel;
            // On an invalid selection the "noMemory" message is shown and the page stays open.
            if (wizardViewModel.IsHolidaySelectionValid == false)
            {
                var notificationMessage = Localisation.Translate("noMemory");
                wizardViewModel.SetNotificationMessage(notificationMessage);
                return;
            }

            wizardViewModel.SaveHolidaySelectionToSwitchingProgram();
            // Closes one page; SaveHolidaysClicked closes two.
            EventCloseCurrentPage(null);
        }

        private void SaveHolidaysClicked(object sender, EventArgs e)
        {
            var wizardViewModel = BindingContext as HolidayWizardViewModel;
            if (wizardViewModel.IsHolidaySelectionValid == false)
            {
                var notificationMessage = Localisation.Translate("noMemory");
                wizardViewModel.SetNotificationMessage(notificationMessage);
                return;
            }

            wizardViewModel.SaveHolidaySelectionToSwitchingProgram();
            EventCloseCurrentPage(null);
            // The second call closes the page below this one as well.
            EventCloseCurrentPage(null);

            // If the switching program has no time commands yet, a page for adding one opens next,
            // given the program's id.
            if (wizardViewModel.SwitchingProgram.TimeCommands.Count == 0)
            {
                var switchingProgramId = wizardViewModel.SwitchingProgram.Id;
                EventOpenNewPage(PageType.TimeCommand, PageFunction.Add, switchingProgramId);
            }
        }

        /// <summary>
        /// async void, so an exception thrown after the await is not returned to any caller.
        /// </summary>
        private async void RefreshHolidayList(object sender, EventArgs e)
        {
            var isUpdating = await GoToUpdateFormMode();
            if (!isUpdating)
                return;

            // reset the appropriate holiday wizard status
            var wizardViewModel = BindingContext as HolidayWizardViewModel;
            // The wizard type is reset before the list reloads, so the shortcut buttons match the
            // new list.
            wizardViewModel.ResetHolidayWizardType();

            // update the view model and force refresh
            var viewModel = BindingContext as HolidayWizardViewModel;
            viewModel.UpdateHolidayList();

            // update the form (reset)
            UpdateHolidayListOnForm();
            // Re-applies selection shading to the rebuilt rows; OnCountryOrRegionSelected skips
            // this step.
            UpdateSelectedElements();
            UpdateShortcutButtons();

            ReturnFromUpdateFormMode();
        }

        private async void OnCountryOrRegionSelected(object sender, EventArgs e)
        {
            var isUpdating = await GoToUpdateFormMode();
            if (!isUpdating)
                return;

            // reset the appropriate holiday wizard status
            var wizardViewModel = BindingContext as HolidayWizardViewModel;
            wizardViewModel.ResetHolidayWizardType();

            // update the view model and force refresh
            var viewModel = BindingContext as HolidayWizardViewModel;
            // Unlike RefreshHolidayList, no UpdateSelectedElements call follows, so the new rows
            // keep their default background.
            viewModel.UpdateHolidayList();

            // update the form (reset)
            UpdateHolidayListOnForm();
            UpdateShortcutButtons();

            ReturnFromUpdateFormMode();
        }

        private void LockControls()
        {
            AreControlsEnabled(false);
        }

        private void UnlockControls()
        {
            AreControlsEnabled(true);
        }

        /// <summary>
        /// Sets IsEnabled on every control in Controls to the same value.
        /// </summary>
        private void AreControlsEnabled(bool state)
        {
            foreach (var control in Controls)
                control.IsEnabled = state;
        }
    }
}
