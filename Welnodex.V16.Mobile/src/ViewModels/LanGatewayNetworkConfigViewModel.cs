/*
 * Exposes the selected gateway's network configuration for binding. It reads
 * DataService.SelectedLanGateway on every access instead of keeping its own copy. When the data
 * service reports a new selection, SelectedLanGateway, NetConfig and Dhcp are all re-announced so
 * bound views refresh together.
 */
using System.ComponentModel;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Unity;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class LanGatewayNetworkConfigViewModel : BaseViewModel
    {
        public LanGatewayNetworkConfigViewModel(IUnityContainer container, IDataService dataService) : base(container,
            dataService, null)
        {
            DataService.PropertyChanged += DataServiceOnPropertyChanged;
        }

        public ILanGateway SelectedLanGateway => DataService.SelectedLanGateway;
        public INetConfig NetConfig => SelectedLanGateway?.NetConfig;

        #region public

        public bool Dhcp
        {
            // Like NetConfig, this reads as false when no gateway is selected.
            get => SelectedLanGateway?.NetConfig?.Dhcp ?? false;
            set
            {
                // Writes without null checks, so a selected gateway with a NetConfig is required.
                // Change notification is raised even when the value is unchanged.
                SelectedLanGateway.NetConfig.Dhcp = value;
                OnPropertyChanged(nameof(Dhcp));
            }
        }

        #endregion

        private void DataServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DataService.SelectedLanGateway)))
            {
                OnPropertyChanged(nameof(SelectedLanGateway));
                OnPropertyChanged(nameof(NetConfig));
                OnPropertyChanged(nameof(Dhcp));
            }
        }
    }
}
