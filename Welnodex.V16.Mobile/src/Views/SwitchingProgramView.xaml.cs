/*
 * Xamarin.Forms page that shows a switching program from its view model and fills a priority
 * picker with the translated name of each PriorityId value. The save buttons close the page. When
 * the page is not in edit mode, saving then opens an add page for the same program: either a time
 * command page or a date range page, depending on the button's NextStep parameter.
 */
using System;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using XLabs.Platform.Device;
namespace Welnodex.V16.Mobile.Views
{
    public partial class SwitchingProgramView : BaseContentPage
    {
        public SwitchingProgramView(SwitchingProgramViewModel model)
        {
            // BindingContext must be a SwitchingProgramViewModel before InitForm runs, because
            // InitForm casts it and reads its members.
            InitializeComponent();

            BindingContext = model;

            PageName = $"{Localisation.Translate("switchingProgram")} - {model.SwitchingProgram.Name}";

            IsEditForm = model.EditModus;

            InitForm();
        }

        bool IsEditForm { get; }

        public IDevice Device => (BindingContext as BaseViewModel).FirmwareDevice;

        ISwitchingProgram SwitchingProgram => ((SwitchingProgramViewModel)BindingContext).SwitchingProgram;

        protected override void OnDisappearing()
        {
            // In add mode, the base disappearing handling is skipped entirely.
            if (IsEditForm)
            {
                base.OnDisappearing(true);
            }
        }

        void InitForm()
        {
            bool isNewSwitchingProgramWithDateAllowed = (BindingContext as SwitchingProgramViewModel).IsNewSwitchingProgramWithDateAllowed;

            //new switching programm with new date range allowed
            btnSaveAndNewInAddModus.InputTransparent = !isNewSwitchingProgramWithDateAllowed;

            // Enum.GetValues returns the values sorted by their underlying value, so picker items
            // follow that order; ResetSelectedPriority runs once all items exist.
            foreach (var v in Enum.GetValues(typeof(PriorityId)))
            {
                string item = Localisation.Translate($"priority_{v}");

                pckPriority.Items.Add(item);
            }

            (BindingContext as SwitchingProgramViewModel).ResetSelectedPriority();
        }

        void SaveSwitchingProgramClicked(object sender, EventArgs e)
        {
            // The page closes first; in edit mode nothing else happens.
            EventCloseCurrentPage();

            // handle next steps
            NextStep nextStep = (NextStep)(sender as Button).CommandParameter;


            if (!IsEditForm)
            {

                PageType pageType = PageType.TimeCommand;

                bool showStandardButton = false;

                // Any step other than AddTimeCommand opens the date range page with the standard
                // button shown.
                if (nextStep != NextStep.AddTimeCommand)
                {
                    pageType = PageType.DateRange;

                    showStandardButton = true;
                }

                EventOpenNewPage(pageType, PageFunction.Add, SwitchingProgram.Id, showStandardButton);
            }
        }
    }
}
