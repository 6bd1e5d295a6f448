/*
 * Page offering four ways to add a LAN gateway: to the cloud, to the local network, directly, or
 * by a network scan. Adding to the cloud requires AWS to be allowed in the shared settings and a
 * username to be stored. Otherwise the login page or a consent dialog is shown first.
 */
using Welnodex.V16.Core.Base;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LanGatewayAddSelectionView : BaseContentPage
    {
        public LanGatewayAddSelectionView(LanGatewayAddSelectionViewModel viewModel)
        {
            // BindingContext and Model are set before InitializeComponent, so the XAML bindings
            // resolve against the view model when the page loads.
            BindingContext = viewModel;
            Model = viewModel;
            InitializeComponent();
            PageName = Localisation.Translate("addGateway");
        }

        private LanGatewayAddSelectionViewModel Model { get; }

        private async void AddToAwsClicked(object sender, EventArgs e)
        {
            if (ApplicationContext.Instance.Settings.IsAwsAllowed)
            {
                if (string.IsNullOrEmpty(ApplicationContext.Instance.Settings.Username))
                {
                    EventOpenNewPage(PageType.Login, PageFunction.View, null, false);
                }
                else
                {
                    Model.HandleAddToAws();
                }
            }
            else
            {
                // If the user accepts, the flag is set and the handler calls itself again. The
                // second pass takes the allowed branch, so it recurses at most once.
                bool isOkayClicked = await DisplayAlert(Localisation.Translate("awsSettings"), Localisation.Translate("awsIsNotAllowedYet"), Localisation.Translate("allowAws"), Localisation.Translate("cancel"));
                if (isOkayClicked)
                {
                    ApplicationContext.Instance.Settings.IsAwsAllowed = true;
                    AddToAwsClicked(sender, e);
                }
            }
        }

        private void AddToNetworkClicked(object sender, EventArgs e)
        {
            Model.HandleAddToNetwork();
        }

        private async void AddClicked(object sender, EventArgs e)
        {
            await Model.HandleAdd();
            // After adding, the page stays open with the spinner for three seconds and then
            // closes.
            await ShowMeYourActivityIndicator();
            EventCloseCurrentPage(null);
        }

        private async void ScanNetworkClicked(object sender, EventArgs e)
        {
            Model.HandleScanNetwork();
            await ShowMeYourActivityIndicator();
            EventCloseCurrentPage(null);
        }

        /// <summary>
        /// Shows the aI indicator for a fixed 3000 ms, whatever work is in progress, and then hides
        /// it.
        /// </summary>
        private async Task ShowMeYourActivityIndicator()
        {
            aI.IsRunning = true;
            aI.IsVisible = true;
            await Task.Delay(3000);
            aI.IsRunning = false;
            aI.IsVisible = false;
        }
    }
}
