/*
 * Four timer statuses; Available and TimerTemplate alias Online and Template.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum TimerStatus
    {
        Online,
        Offline,
        Template,
        Lan,
        Available = Online,
        TimerTemplate = Template,
    }
}
