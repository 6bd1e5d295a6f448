/*
 * Provides the page for entering a date range, with its view model as binding context. The top
 * toolbar is rebuilt when the page appears and after every model property change. Toolbar actions
 * route into one save routine. That routine checks remaining memory outside change mode, saves,
 * and then closes the page, opens a time-command page, or shows the last saved record. A shared
 * `_isSetting` flag makes the save and holiday-wizard handlers return early while it is set.
 */
using Welnodex.V16.Core.Interfaces;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XLabs.Enums;

namespace Welnodex.V16.Mobile.Views
{
    public partial class DateRangeView : BaseContentPage
    {
        #region Fields

        /// <summary>
        /// Captured once from the model at construction; in the save routine, FormModus.Change
        /// skips the memory-space check.
        /// </summary>
        private readonly FormModus _modus;
        public Orientation DeviceOrientation;
        /// <summary>
        /// While true, the save and holiday-wizard handlers return without doing anything.
        /// </summary>
        private bool _isSetting;

        #endregion Fields

        #region Constructors

        public DateRangeView(DateRangeViewModel model)
        {
            // Set before InitializeComponent so bindings created there resolve against the model,
            // and so the Model property returns it.
            BindingContext = model;
            InitializeComponent();
            _modus = model.Modus;
            // Sets the title and builds the toolbar before the page first appears.
            UpdateStorageInfo();
            model.PropertyChanged += OnViewModelPropertyChanged;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Yields null if BindingContext holds anything other than a DateRangeViewModel; the
        /// methods below dereference it unchecked.
        /// </summary>
        private DateRangeViewModel Model { get { return BindingContext as DateRangeViewModel; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reacts to every property change regardless of its name, so toolbar items follow AddModus
        /// and IsWizardModus.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, EventArgs eventArgs)
        {
            UpdateStorageInfo();
        }

        /// <summary>
        /// Überschreibt das Ereignis
        /// Beim Anzeigen wird die obere Toolbar neu aufgebaut
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ResetNavigationItemBar();
        }

        private void ResetNavigationItemBar()
        {
            // A new list replaces the previous items, so repeated rebuilds do not accumulate
            // duplicates.
            BarItems = new List<ToolbarItem>();
            // In add mode the save-and-new item is added before the plain save item.
            if (Model.AddModus)
            {
                var saveAndNew = new ToolbarItem("saveAndNew", ImageHelper.SOURCE_SAVE_AND_NEW,
                () =>
                {
                    DateRangeSaveEvent(NextStep.SaveAndNew);
                })
                { CommandParameter = NextStep.SaveAndNew };

                BarItems.Add(saveAndNew);
            }

            var save = new ToolbarItem("save", ImageHelper.SOURCE_SAVE,
            () =>
            {
                // The lambda reads IsWizardModus at click time, while CommandParameter keeps the
                // value from build time; rebuilding on each property change keeps both in step.
                DateRangeSaveEvent(Model.IsWizardModus ? NextStep.AddTimeCommand : NextStep.SaveAndExit);
            })
            { CommandParameter = Model.IsWizardModus ? NextStep.AddTimeCommand : NextStep.SaveAndExit };

            BarItems.Add(save);
        }

        /// <summary>
        /// Seitentitel wird gesetzt und die obere Toolbar neu aufgebaut
        /// </summary>
        private void UpdateStorageInfo()
        {
            PageName = Localisation.Translate("dateRangeInput", -1);
            ResetNavigationItemBar();
        }

        /// <summary>
        /// Speichern der Daten
        /// </summary>
        /// <param name="nextStep">Next Action</param>
        private void DateRangeSaveEvent(NextStep nextStep)
        {
            if (_isSetting)
            {
                return;
            }

            // For example, outside Change mode with IsMemorySpaceRemaining false, only a
            // notification is shown and nothing is saved.
            if (!_modus.Equals(FormModus.Change) && !Model.IsMemorySpaceRemaining)
            {
                var tooManyTimeCommands = Localisation.Translate("tooManyTimeCommands", -1);
                Model.SetNotificationMessage(tooManyTimeCommands);
                return;
            }

            Model.SaveDateRange();
            if (nextStep == NextStep.AddTimeCommand)
            {
                // The current page is closed first, then the time-command page opens with the
                // switching program's Id as parent.
                EventCloseCurrentPage(null);

                var parentId = Model.SwitchingProgram.Id;
                EventOpenNewPage(PageType.TimeCommand, PageFunction.Add, parentId, false);
                return;
            }

            if (nextStep == NextStep.SaveAndExit)
            {
                EventCloseCurrentPage(null);
                return;
            }

            if (nextStep == NextStep.SaveAndNew)
            {
                // Save-and-new keeps the page open and only refreshes the last-saved display.
                UpdateLastModifiedOnForm();
            }
        }

        /// <summary>
        /// Updates Anzeigefelder des letzten Datensatzes
        /// </summary>
        private void UpdateLastModifiedOnForm()
        {
            var lastSaved = Model.LastChange;
            if (lastSaved != null)
            {
                // Cleared first so only the most recent record's row is shown.
                stkLastChanged.Children.Clear();
                stkLastChanged.Children.Add(LayoutHelper.GetFormatedDateRangeRow(lastSaved));
            }

            UpdateStorageInfo();
            // Hidden when there is no last change.
            stkLastChanged.IsVisible = lastSaved != null;
        }

        private void OpenHolidayWizardClicked(object sender, EventArgs e)

        {
            if (_isSetting)
            {
                return;
            }

            // The parent id comes from the clicked button's CommandParameter; the cast throws if
            // the sender is not a Button.
            var parentId = ((Button)sender).CommandParameter;
            EventOpenNewPage(PageType.HolidayWizard, PageFunction.Add, parentId, false);
        }

        private void StartDatePickerValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_isSetting)
            {
                return;
            }

            _isSetting = true;

            _isSetting = false;
        }

        private void EndDatePickerValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_isSetting)
            {
                return;
            }

            _isSetting = true;

            _isSetting = false;
        }

        #endregion Methods
    }
}
