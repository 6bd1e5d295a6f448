/*
 * Names each page and tab the app navigates to; IPageManager.ChangeTabOnHomeView takes one of
 * these to pick the home tab.
 */
namespace Welnodex.V16.Mobile.Enums
{
    /// <summary>
    /// The app's pages and tabs.
    /// </summary>
    public enum PageType
    {
        /// <summary>
        /// Undefined comes first, so it is the value 0 and the default of any PageType field that
        /// was never set.
        /// </summary>
        Undefined,
        ApplicationSettings,
        Broadcast,
        Calendar,
        ChannelFilter,
        DateRange,
        EditGroup,
        Groups,
        HolidayWizard,
        LanGateway,
        LanGatewayConnection,
        LanGatewayNetworkConfig,
        LanGatewaySettings,
        LanGatewaysList,
        Login,
        Notification,
        PrivacyPolicy,
        Settings,
        SwitchingProgram,
        SwitchingProgramList,
        Template,
        TemplateList,
        TimeCommand,
        Timer,
        TimerList,
        TimerProgram,
        TimerSettings,
        View
    }
}
