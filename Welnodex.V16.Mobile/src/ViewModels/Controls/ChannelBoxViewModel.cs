/*
 * Holds a channel's data string; assigning ChannelData raises change notifications named swtStatus
 * and lblTotalCounter so those bindings refresh.
 */
using Welnodex.V16.Mobile.ViewModels;

namespace Welnodex.V16.Mobile.ViewModels.Controls
{
    public class ChannelBoxViewModel:BaseViewModel
    {
        private string _data;

        public string ChannelData
        {
            get { return _data; }
            set
            {
                _data = value;
                OnPropertyChanged("swtStatus");
                OnPropertyChanged("lblTotalCounter");
            }
        }
    }
}
