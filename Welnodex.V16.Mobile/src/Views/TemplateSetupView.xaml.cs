using System;
using System.Collections.Generic;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageButton = XLabs.Forms.Controls.ImageButton;

namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplateSetupView : BaseContentPage
    {
        #region private variables

        /// <summary>
        /// Stays false unless next was pressed. While it is false, leaving the page calls
        /// Model.CleanUp.
        /// </summary>
        private bool _isTemplateCreated;

        #endregion private variables

        #region constructor

        public TemplateSetupView(TemplateSetupViewModel model)
        {
            // constructor call
            InitializeComponent();

            // set binding context to the given view model
            BindingContext = model;

            // set page title
            PageName = Localisation.Translate("template") + " - " + Localisation.Translate("name");

            // show the channel count selection only if its required
            StkChannelCountSelection.IsVisible = Model.IsTimerTypeS25;
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// The cast fails if BindingContext is replaced with another type.
        /// </summary>
        private TemplateSetupViewModel Model => (TemplateSetupViewModel) BindingContext;

        public Style ButtonStyleActive => App.GetResource<Style>("OemImageButtonSelected");

        public Style ButtonStyleInactive => App.GetResource<Style>("OemImageButtonUnselected");

        #endregion properties

        #region page status events

        protected override void OnDisappearing()
        {
            // check if we are leaving this page in order to open the create timer page
            // in this case we do not need to cleanup the view
            if (_isTemplateCreated)
                OnDisappearing(true);
            // check if are leaving this page because the user is going back
            // we must remove all templates now
            else
            {
                // Reached only when the next button was not pressed, so back navigation discards
                // the unfinished templates. The base OnDisappearing is not called on this path.
                Model.CleanUp();
            }
        }

        #endregion page status events

        #region event methods

        /// <summary>
        /// Runs alongside the bound UpdateChannelExtensionsCommand, which receives the count from
        /// CommandParameter. This handler only restyles the buttons: the pressed one becomes active
        /// and the other three inactive, so exactly one stays highlighted. The XAML marks 2 as
        /// selected at start.
        /// </summary>
        private void BtnChannelCountClicked(object sender, EventArgs e)
        {
            // check if a valid sender is given
            if (!(sender is ImageButton imgBtn))
                return;

            // collect all buttons
            var buttons = new List<ImageButton>
            {
                BtnChannelCount2,
                BtnChannelCount4,
                BtnChannelCount6,
                BtnChannelCount8
            };

            // update style
            imgBtn.Style = ButtonStyleActive;
            LayoutHelper.UpdateObjectStyle(buttons.FindAll(x => x != imgBtn), ButtonStyleInactive);
        }

        /// <summary>
        /// The flag must be set before navigating: the page disappears during the navigation, and
        /// OnDisappearing reads the flag to decide whether to clean up.
        /// </summary>
        private void BtnCreateTemplateClicked(object sender, EventArgs e)
        {
            // set flag so that the view will nor be disposed
            _isTemplateCreated = true;

            // open timer settings without adding it to the backstack
            EventOpenNewPageAfterClosingCurrentPage(PageType.TimerSettings, PageFunction.Add, Model.Timer.TimerID, false);
        }

        #endregion event methods
    }
}
