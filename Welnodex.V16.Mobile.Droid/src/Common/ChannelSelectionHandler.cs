/*
 * Keeps at most one channel cell in a calendar list expanded, and a second tap on the same cell
 * collapses it. Each call first collapses every expanded cell. It then expands the tapped cell,
 * unless that cell is the one remembered from the previous call. The remembered cell is stored on
 * the handler instance, so toggling depends on the same instance receiving every selection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels.Helper;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.ChannelSelectionHandler))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class ChannelSelectionHandler : IChannelSelectionHandler
    {
        /// <summary>
        /// Cell expanded by the last call, or null after a toggle-off. It is compared by reference
        /// to detect a repeat tap.
        /// </summary>
        private ChannelDayCellViewModel PreviousSelectedChannel;

        public void OnChannelSelected(ObservableCollection<object> calendarList, ChannelDayCellViewModel selectedChannel)
        {
            // Runs before the toggle so that, for example, tapping B while A is open closes A and
            // opens B in a single call.
            CollapseAllEvents(calendarList);

            if (selectedChannel != null)
            {
                // On a repeat tap the cell stays collapsed (CollapseAllEvents already closed it)
                // and is forgotten, so a third tap expands it again.
                if (this.PreviousSelectedChannel != selectedChannel)
                {
                    selectedChannel.Expanded = true;
                    this.PreviousSelectedChannel = selectedChannel;
                }
                else
                {
                    selectedChannel.Expanded = false;
                    this.PreviousSelectedChannel = null;
                }
            }
        }

        private void CollapseAllEvents(ObservableCollection<object> channelGroups)
        {
            // Items that are not ChannelDayCellViewModel fail the as-cast and are skipped. ToList
            // takes a snapshot of the matches before Expanded is changed.
            foreach (
                var group in
                    channelGroups.Where(e => (e as ChannelDayCellViewModel)?.Expanded ?? false)
                        .Cast<ChannelDayCellViewModel>()
                        .ToList())
            {
                group.Expanded = false;
            }
        }
    }
}
