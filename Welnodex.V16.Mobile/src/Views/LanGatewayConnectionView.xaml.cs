/*
 * Page for moving a LAN gateway into or out of the cloud through its bound view model. It first
 * checks the shared settings for AWS consent and stored credentials.
 */
using Welnodex.V16.Core.Base;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using System;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LanGatewayConnectionView : BaseContentPage
    {
        public LanGatewayConnectionView(LanGatewayConnectionViewModel model)
        {
            InitializeComponent();
            BindingContext = model;
            PageName = Localisation.Translate("Connection");
        }

        /// <summary>
        /// This is a direct cast, so a BindingContext of any other type throws InvalidCastException
        /// instead of yielding null.
        /// </summary>
        private LanGatewayConnectionViewModel Model => (LanGatewayConnectionViewModel)BindingContext;

        private async void OnAddLanGatewayToCloudClicked(object sender, EventArgs e)
        {
            if (ApplicationContext.Instance.Settings.IsAwsAllowed)
            {
                // Both username and password must be present; otherwise the login page opens and
                // nothing is added.
                if (string.IsNullOrEmpty(ApplicationContext.Instance.Settings.Username) || string.IsNullOrEmpty(ApplicationContext.Instance.Settings.Password))
                    EventOpenNewPage(PageType.Login, PageFunction.View, null, false);
                else
                {
                    await Model.HandleAddToCloud();
                }
            }
            else
            {
                // Without AWS consent, only a long alert is shown through the platform IMessage
                // service, and no way to grant consent is offered here.
                await DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).LongAlert(Localisation.Translate("activateAwsIot"));
            }
        }

        private async void OnRemoveLanGatewayFromCloudClicked(object sender, EventArgs e)
        {
            // Removal skips the AWS consent check and only requires stored credentials.
            if (string.IsNullOrEmpty(ApplicationContext.Instance.Settings.Username) || string.IsNullOrEmpty(ApplicationContext.Instance.Settings.Password))
                EventOpenNewPage(PageType.Login, PageFunction.View, null, false);
            else
            {
                await Model.HandleRemoveFromCloud();
            }
        }
    }
}
