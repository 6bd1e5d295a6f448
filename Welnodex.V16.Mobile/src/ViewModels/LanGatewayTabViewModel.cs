/*
 * Builds the gateway tab's three child view models from the Unity container, one each for
 * settings, network configuration and connection. Page parameters, when given, reach only the
 * settings view model.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Unity;
using Unity.Resolution;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class LanGatewayTabViewModel : BaseViewModel
    {
        public LanGatewayTabViewModel(IUnityContainer container, FormParameters parameters = null)
        {
            // The override name must match the settings view model's constructor parameter
            // "parameters", and OnType limits it to that type.
            LanGatewaySettingsViewModel = parameters != null
                ? container.Resolve<LanGatewaySettingsViewModel>(new ParameterOverrides
                    {{"parameters", parameters}}.OnType<LanGatewaySettingsViewModel>())
                : container.Resolve<LanGatewaySettingsViewModel>();

            LanGatewayNetworkConfigViewModel = container.Resolve<LanGatewayNetworkConfigViewModel>();

            LanGatewayConnectionViewModel = container.Resolve<LanGatewayConnectionViewModel>();
        }
        
        public LanGatewaySettingsViewModel LanGatewaySettingsViewModel { get; }
        public LanGatewayNetworkConfigViewModel LanGatewayNetworkConfigViewModel { get; }
        public LanGatewayConnectionViewModel LanGatewayConnectionViewModel { get; }

        public string Title => Localisation.Translate("lanGateway");

        public object SelectedItem { get; set; }
    }
}
