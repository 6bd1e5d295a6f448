/*
 * Edits a LAN gateway's network settings by binding the page to its view model and relaying DHCP
 * taps to it.
 */
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.ViewModels;
using System;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LanGatewayNetworkConfigView
    {
        public LanGatewayNetworkConfigView(LanGatewayNetworkConfigViewModel model)
        {
            InitializeComponent();

            BindingContext = model;
            PageName = Localisation.Translate(nameof(DbWords.networkConfiguration));
        }

        LanGatewayNetworkConfigViewModel Model => (LanGatewayNetworkConfigViewModel)BindingContext;

        void OnTappedDhcp(object sender, EventArgs e)
        {
            dhcp.IsToggled = !dhcp.IsToggled;
            // Flips the switch, then raises a change on the model for the dotted path
            // "Netconfig.Dhcp".
            Model.OnPropertyChanged("Netconfig." + nameof(Model.SelectedLanGateway.NetConfig.Dhcp));
        }
    }
}
