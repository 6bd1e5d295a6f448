/*
 * Exposes the currently selected LAN gateway, its settings and its reachability, and lets the user
 * add it to or remove it from the cloud. Changes to DataService's SelectedLanGateway are forwarded
 * as changes of the properties derived from it. The add and remove methods call the AWS
 * connection, update the gateway's AwsOnlineState on success, save the gateway and show an alert
 * in every outcome.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Interfaces;
using Unity;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class LanGatewayConnectionViewModel : BaseViewModel
    {
        private readonly ConnectionManagerMobile _connectionManager;

        public LanGatewayConnectionViewModel(IUnityContainer container, IDataService dataService)
            : base(container, dataService, null)
        {
            _connectionManager = ConnectionManagerMobile.Instance;

            // Removing the handler before adding it keeps at most one subscription of this
            // instance's handler.
            DataService.PropertyChanged -= DataServiceOnPropertyChanged;
            DataService.PropertyChanged += DataServiceOnPropertyChanged;
        }

        public ILanGateway SelectedLanGateway => DataService.SelectedLanGateway;

        public string LanGatewayId => SelectedLanGateway?.LanGatewayId.ToString();

        public bool AwsAllowed => ApplicationContext.Instance.Settings.IsAwsAllowed;

        /// <summary>
        /// Requires a selected gateway, since it reads SelectedLanGateway without a null check;
        /// true if the gateway is reachable on the LAN or connected to AWS.
        /// </summary>
        public bool IsConnectionAvailable => SelectedLanGateway.LanOnlineState || SelectedLanGateway.ConnectedToAws;

        public ILanGatewaySettings LanGatewaySettings => SelectedLanGateway?.LanGatewaySettings;

        /// <summary>
        /// Only a change of SelectedLanGateway matters; other DataService property changes are
        /// ignored.
        /// </summary>
        private void DataServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("SelectedLanGateway")) return;
            OnPropertyChanged(nameof(SelectedLanGateway));
            OnPropertyChanged(nameof(LanGatewaySettings));
            OnPropertyChanged(nameof(AwsAllowed));
        }

        /// <summary>
        /// Returns true only when the AWS add reports success. On failure the service message is
        /// shown after the translated error prefix, and exceptions are shown the same way.
        /// </summary>
        public async Task<bool> HandleAddToCloud()
        {
            var success = false;

            try
            {
                var result = await _connectionManager.ConnectionManager.AwsConnection.TryAddThingByGuid(SelectedLanGateway.LanGatewayId);

                if (result.Successful)
                {
                    success = true;
                    // The online state is set locally, raised to the view and then saved, without
                    // being read back from the cloud.
                    SelectedLanGateway.AwsOnlineState = true;
                    OnPropertyChanged(nameof(SelectedLanGateway));
                    DataService.SaveSelectedLanGateway();
                    await DependencyService.Get<IMessage>()
                        .LongAlert(Localisation.Translate("thingAddSuccess"));
                }
                else
                {
                    await DependencyService.Get<IMessage>()
                        .LongAlert(Localisation.TranslateAndAddColon("awsError") + "\r\n" + result.Message);
                }
            }
            catch (System.Exception ex)
            {
                await DependencyService.Get<IMessage>()
                    .LongAlert(Localisation.TranslateAndAddColon("awsError") + "\r\n" + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Same pattern as HandleAddToCloud. On an unsuccessful result the service message is shown
        /// without the error prefix, while exceptions do get the prefix.
        /// </summary>
        public async Task<bool> HandleRemoveFromCloud()
        {
            var success = false;

            try
            {
                var result = await _connectionManager.ConnectionManager.AwsConnection.TryRemoveThingByGuid(SelectedLanGateway.LanGatewayId);

                if (result.Successful)
                {
                    success = true;
                    DataService.SelectedLanGateway.AwsOnlineState = false;
                    OnPropertyChanged(nameof(SelectedLanGateway));
                    DataService.SaveSelectedLanGateway();
                    await DependencyService.Get<IMessage>()
                        .LongAlert(Localisation.Translate("cloudRemoveSuccess"));
                }
                else
                {
                    await DependencyService.Get<IMessage>()
                        .LongAlert(result.Message);
                }
            }
            catch (System.Exception ex)
            {
                await DependencyService.Get<IMessage>()
                    .LongAlert(Localisation.TranslateAndAddColon("awsError") + "\r\n" + ex.Message);
            }

            return success;
        }
    }
}
