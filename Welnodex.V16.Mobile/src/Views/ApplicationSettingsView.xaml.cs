/*
 * Code-behind for the application settings page, bound to an ApplicationSettingsViewModel. Tapping
 * a row flips that row's switch or focuses its picker, so the whole row acts as the control.
 * OnAppearing and the GPS button raise property-changed notifications so bindings re-read values
 * that may have changed elsewhere, such as after login. Login, user deletion and the privacy
 * policy open other pages, prompts or popups.
 */
using System;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Mobile.Views.Controls;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views
{
    /// <summary>
    ///     Account settings view
    /// </summary>
    public partial class ApplicationSettingsView
    {
        /// <summary>
        /// Starts true. SelectedLanguageChanged sets it to false, and nothing here resets it.
        /// </summary>
        private bool LanguageChanged = true;

        /// <summary>
        ///     Account settings view
        /// </summary>
        public ApplicationSettingsView(ApplicationSettingsViewModel model)
        {
            InitializeComponent();
            BindingContext = model;
            // Next the language picker is preset to the saved language's position in AppLanguages.
            // If the language is not in that list, IndexOf gives -1, which leaves the picker with
            // no selection.
            PageName = PageManager.ApplicationName;

            // Set start value for Language in the Picker
            pkrLanguage.SelectedIndex = Languages.Instance.AppLanguages.ToList().IndexOf(model.Settings.Language);
        }

        /// <summary>
        /// A direct cast, so replacing BindingContext with another type makes every use of Model
        /// throw InvalidCastException.
        /// </summary>
        private ApplicationSettingsViewModel Model => (ApplicationSettingsViewModel)BindingContext;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Forces bindings to re-read these values each time the page reappears, for example
            // after returning from the login page.
            Model.OnPropertyChanged(nameof(Model.IsAwsAllowed));
            Model.OnPropertyChanged(nameof(Model.Username));
            Model.OnPropertyChanged(nameof(Model.ExistsLogin));
        }

        private void OnTappedBluetooth(object sender, EventArgs e)
        {
            // Flipping IsToggled lets the switch's own binding carry the new value to the model,
            // as if the switch itself had been tapped.
            swtBluetooth.IsToggled = !swtBluetooth.IsToggled;
        }

        private void OnTappedBacklight(object sender, EventArgs e)
        {
            pkrBacklight.Focus();
        }

        private void OnTappedHourMode(object sender, EventArgs e)
        {
            swtHourMode.IsToggled = !swtHourMode.IsToggled;
        }

        private void OnTappedSummerWinterTime(object sender, EventArgs e)
        {
            pkrSommerWinterSwitch.Focus();
        }

        private void OnTappedFrom(object sender, EventArgs e)
        {
            pkrSummerWinterFrom.Focus();
        }

        private void OnTappedTo(object sender, EventArgs e)
        {
            pkrSummerWinterTo.Focus();
        }

        private void OnTappedTimezone(object sender, EventArgs e)
        {
            pkrTimeZone.Focus();
        }

        private void OnTappedFirstDayOfWeek(object sender, EventArgs e)
        {
            pkrFirstWeekday.Focus();
        }

        private void OnTappedShowNotification(object sender, EventArgs e)
        {
            swtNotification.IsToggled = !swtNotification.IsToggled;
        }

        /// <summary>
        /// The colour picker size is updated on every size request, before the base measurement
        /// runs.
        /// </summary>
        protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
        {
            Model.UpdateColorPickerSize();
            return base.OnSizeRequest(widthConstraint, heightConstraint);
        }

        /// <summary>
        /// Marks the selected Language as changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedLanguageChanged(object sender, EventArgs e)
        {
            LanguageChanged = false;
        }

        private void OnTappedAws(object sender, EventArgs e)
        {
            swtAws.IsToggled = !swtAws.IsToggled;
        }

        private void GPSSearchingButton_OnClicked(object sender, EventArgs e)
        {
            Model.OnPropertyChanged(nameof(Model.IsGPSSearchInProgress));
            Model.OnPropertyChanged(nameof(Model.IsGPSAvailable));
        }

        private void LoginClicked(object sender, EventArgs e)
        {
            EventOpenNewPage(PageType.Login, PageFunction.View);
        }

        private async void DeleteUserClicked(object sender, EventArgs e)
        {
            // DisplayPromptAsync returns null on cancel and an empty string when nothing is typed.
            // Both skip the deletion below.
            var password = await DisplayPromptAsync(Localisation.Translate("warning"), Localisation.Translate("deleteUserQuestion"), Localisation.Translate("ok"), Localisation.Translate("cancel"));

            if (!string.IsNullOrEmpty(password))
            {
                Model.DeleteUser(password);
            }
        }

        private void ShowPrivacyPolicy_OnClicked(object sender, EventArgs e)
        {
            // A new view model is built from the settings model's container on each click.
            PrivacyPolicyViewModel privacyPolicyViewModel = new PrivacyPolicyViewModel(Model.Container);

            Navigation.PushPopupAsync(new PrivacyPolicyView(privacyPolicyViewModel));
        }
    }
}
