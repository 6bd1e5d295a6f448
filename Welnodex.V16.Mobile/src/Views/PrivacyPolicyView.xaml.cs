/*
 * Shows the privacy policy as a popup bound to the supplied view model, with a localized title.
 * Closing it with the back button or a background tap before the policy is accepted ends the app,
 * while the Accepted handler just closes the popup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;

using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.ViewModels;
using Rg.Plugins.Popup.Pages;

namespace Welnodex.V16.Mobile.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PrivacyPolicyView : Rg.Plugins.Popup.Pages.PopupPage  {

        public PrivacyPolicyView(PrivacyPolicyViewModel model) {

            InitializeComponent();

            BindingContext = model;

            this.Title = Localisation.Translate("privacyPolicy");

        }

        public PrivacyPolicyViewModel Model { get; private set; }

        protected override bool OnBackButtonPressed() {
            // An unaccepted policy stops the app instead of dismissing: Android exits the process
            // with code 0 and other platforms abort the current thread, so the base call runs only
            // once the setting is true.
            if (! Welnodex.V16.Core.Base.ApplicationContext.Instance.Settings.PrivacyPolicyAccepted) {
                if (Device.RuntimePlatform == Device.Android) {
                    System.Environment.Exit(0);
                }
                else {
                    System.Threading.Thread.CurrentThread.Abort();
                }
            }
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked() {
            // Same gate as the back button, applied to taps outside the popup.
            if (! Welnodex.V16.Core.Base.ApplicationContext.Instance.Settings.PrivacyPolicyAccepted) {
                if (Device.RuntimePlatform == Device.Android) {
                    System.Environment.Exit(0);
                }
                else {
                    System.Threading.Thread.CurrentThread.Abort();
                }
            }
            return base.OnBackgroundClicked();
        }

        public void Accepted(object sender, EventArgs e) {
            // Removes the topmost popup without awaiting it, and does not itself set
            // PrivacyPolicyAccepted.
            Navigation.PopPopupAsync();
        }

    }
}
