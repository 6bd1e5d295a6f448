namespace Welnodex.V16.Mobile.Enums
{
    /// <summary>
    /// The keys of the parameters a page is opened with.
    /// </summary>
    public enum PageParameter
    {
        Action,
        ChannelList,
        Devices,
        GroupId,
        LanGatewayId,
        Modus,
        SaveCommand,
        SecondAction,
        ShowGroups,
        ShowKeepPin,
        SwitchingProgramId,
        SystemCount,
        TimeCommandId,
        TimerId,
        Value,
        View
    }
}
