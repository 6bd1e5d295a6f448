/*
 * An observable list of timers that carries a group title, a short title and a localised title,
 * which is translated once in the constructor and not updated afterwards.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using System.Collections.ObjectModel;

namespace Welnodex.V16.Mobile.Common
{
    public class TimerGroup : ObservableCollection<ITimer>
    {
        public TimerGroup(string title, string shortTitle)
        {
            Title = title;
            ShortTitle = shortTitle;
            LocalisationTitle = title.Translate();
        }

        public string Title { get; }
        public string ShortTitle { get; }
        public string LocalisationTitle { get; }
    }
}
