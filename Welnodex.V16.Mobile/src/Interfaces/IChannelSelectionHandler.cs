using System.Collections.ObjectModel;
using Welnodex.V16.Mobile.ViewModels.Helper;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Reacts to a channel picked in the calendar.
    /// </summary>
    public interface IChannelSelectionHandler
    {
        void OnChannelSelected(ObservableCollection<object> calendarList, ChannelDayCellViewModel selectedChannel);
    }
}
