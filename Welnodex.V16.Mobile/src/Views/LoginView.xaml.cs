/*
 * Drives one page that switches between login, sign-up, sign-up confirmation and password reset,
 * based on the model's IsLogin and ShowVerification flags. Each button handler first checks its
 * required fields and, if any is empty, shows a localized alert. It then awaits the matching
 * Handle method on the model and inspects the result's Successful flag and Message. Failed results
 * and thrown exceptions are both shown through ShowErrorMessage. ChangeName keeps the page title
 * in step with IsLogin. OnPasswordChanged enables the sign-up and confirm-reset buttons only for
 * passwords meeting every rule it colours.
 */
using System;
using System.Linq;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LoginView : BaseContentPage
    {
        public LoginView(LoginViewModel model)
        {
            InitializeComponent();

            BindingContext = model;

            PageName = Localisation.Translate("login");
        }
        
        private LoginViewModel Model => (LoginViewModel) BindingContext;

        private IApplicationSettings Settings => ApplicationContext.Instance.Settings;
        
        private async void LoginClicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Model.Username) || string.IsNullOrEmpty(Model.Password))
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("fillEntry"));
                    return;
                }

                // IsWaiting is set only after validation passes. It is reset on every non-success
                // path, but the success path leaves it set and closes the page.
                Model.IsWaiting = true;
                
                var result = await Model.HandleLogin(Model.Username, Model.Password);

                if (result.Successful)
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("loginSuccessful"));
                    EventCloseCurrentPage();
                }
                else if(!string.IsNullOrEmpty(result.Message) && result.Message.Contains("User is not confirmed"))
                {
                    Model.IsLogin = false;
                    Model.ShowVerification = true;
                    Model.IsWaiting = false;
                }
                else
                {
                    ShowErrorMessage(result.Message);
                    Model.IsWaiting = false;
                }
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
                Model.IsWaiting = false;
            }
        }
        
        private async void ConfirmSignUpClicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Model.VerificationCode))
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("enterCode"));
                    return;
                }
                
                // The code is confirmed against the username already entered, so that field must
                // still hold the address used at sign-up.
                var result = await Model.HandleConfirmSignUp(Model.Username, Model.VerificationCode);

                if (result.Successful)
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("signUpSuccessful"));
                    // ChangeName recomputes the title from the current IsLogin value and resets
                    // the navigation bar.
                    ChangeName();
                }
                else
                {
                    ShowErrorMessage(result.Message);
                }
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
            }
        }
        
        private async void ResendConfirmationCodeClicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Model.Username))
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("enterMailAddress"));
                    return;
                }
                
                var result = await Model.HandleResendConfirmationCode(Model.Username);

                if (!result.Successful)
                {
                    ShowErrorMessage(result.Message);
                }
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
            }
        }
        
        private async void ConfirmForgotPasswordClicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Model.VerificationCode))
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("enterCode"));
                    return;
                }
                
                // The password field supplies the new password here, which is why the confirm
                // button is gated by the password rules.
                var result = await Model.HandleConfirmForgotPassword(Model.Username, Model.Password, Model.VerificationCode);

                if (result.Successful)
                {
                    ChangeName();
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("changePasswordSuccessful"));
                }
                else
                {
                    ShowErrorMessage(result.Message);
                }
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
            }
        }

        private async void SignUpClicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Model.Username) || string.IsNullOrEmpty(Model.Password))
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("fillEntry"));
                    return;
                }
                
                var result = await Model.HandleSignUp(Model.Username, Model.Password);

                if (!result.Successful)
                {
                    ShowErrorMessage(result.Message);
                }
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
            }
        }
        
        private void GoToSignUpClicked(object sender, EventArgs e)
        {
            // Toggling IsLogin flips between login and sign-up mode. The password is then cleared
            // and the sign-up button disabled, so a password must be typed again and pass the
            // rules.
            Model.IsLogin = !Model.IsLogin;

            ChangeName();

            Model.Password = string.Empty;

            btSignUp.InputTransparent = true;
        }
        
        private void ChangeName()
        {
            PageName = Model.IsLogin ? Localisation.Translate("login") : Localisation.Translate("signUp");
            EventResetNavigationItemBar();
        }
        
        private async void ForgotPasswordClicked(object sender, EventArgs e)
        {  
            try
            {
                // The confirm button is disabled before the username check, so it stays disabled
                // even on an early return until OnPasswordChanged re-enables it.
                btConfirmForgotPassword.InputTransparent = true;
                    
                if (string.IsNullOrEmpty(Model.Username))
                {
                    await DependencyService.Get<IMessage>().LongAlert(Localisation.Translate("enterMailAddress"));
                    return;
                }
                
                var result = await Model.HandleForgotPassword(Model.Username);

                if (!result.Successful)
                {
                    ShowErrorMessage(result.Message);
                }
            }
            catch (Exception exception)
            {
                ShowErrorMessage(exception.Message);
            }
        }
        
        private void OnPasswordChanged(object sender, EventArgs e)
        {
            var password = txtPassword.Text;
            // The character checks use Unicode categories, so accented letters count as upper or
            // lower case.
            var upper = password.Any(char.IsUpper);
            var lower = password.Any(char.IsLower);
            var number = password.Any(char.IsDigit);
            var length = password.Length;
            
            lbUpperCase.TextColor = upper ? Design.LanGatewayOnlineColor : Design.LanGatewayOfflineColor;
            lbLowerCase.TextColor = lower ? Design.LanGatewayOnlineColor : Design.LanGatewayOfflineColor;
            lbNumber.TextColor = number ? Design.LanGatewayOnlineColor : Design.LanGatewayOfflineColor;
            // The length rule needs at least eight characters: "Abcdefg1" turns every label
            // online-coloured and enables both buttons, while "Abcdef1" fails on length alone.
            lbLength.TextColor = length > 7 ? Design.LanGatewayOnlineColor : Design.LanGatewayOfflineColor;
            
            if (upper && lower && number && length > 7)
            {
                btSignUp.InputTransparent = false;
                btConfirmForgotPassword.InputTransparent = false;
            }
            else
            {
                btSignUp.InputTransparent = true;
                btConfirmForgotPassword.InputTransparent = true;
            }
        }
    }
}
