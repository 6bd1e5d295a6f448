/*
 * Resolves the home screen's child view models from the Unity container. Two TimerViewModel
 * instances differ only in the PageParameter.Modus entry of their injected FormParameters, Device
 * or Template. The LAN gateway and settings view models are resolved without overrides.
 */
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Unity;
using Unity.Resolution;
using XLabs.Ioc;

namespace Welnodex.V16.Mobile.ViewModels
{
  public class HomeViewModel : BaseViewModel
  {
    public HomeViewModel(IUnityContainer container)
    {
      DeviceViewModel = container.Resolve<TimerViewModel>(GetOverrideParameter(TimerType.Device).OnType<TimerViewModel>());
      LanGatewayViewModel = container.Resolve<LanGatewayViewModel>();
      TemplateViewModel = container.Resolve<TimerViewModel>(GetOverrideParameter(TimerType.Template).OnType<TimerViewModel>());
      SettingsViewModel = container.Resolve<ApplicationSettingsViewModel>();
    }

    public ApplicationSettingsViewModel SettingsViewModel { get; }

    public TimerViewModel TemplateViewModel { get; }

    public TimerViewModel DeviceViewModel { get; }

    public LanGatewayViewModel LanGatewayViewModel { get; }

    private ParameterOverrides GetOverrideParameter(TimerType type)
    {
      // The override replaces the constructor argument named "parameters", so TimerViewModel's
      // constructor must keep a parameter with exactly that name.
      return new ParameterOverrides {{"parameters", new FormParameters {{PageParameter.Modus, type}}}};
    }
  }
}
