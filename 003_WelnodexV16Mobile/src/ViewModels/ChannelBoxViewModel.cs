namespace Welnodex.V16.Mobile.ViewModels
{
    public class ChannelBoxViewModel : BaseViewModel
    {
        private string _data;

        public ChannelBoxViewModel()
        {
        }

        public string ChannelData
        {
            get => _data;
            set
            {
                _data = value;
                // Change is raised only under these two names, never as ChannelData.
                OnPropertyChanged("swtStatus");
                OnPropertyChanged("lblTotalCounter");
            }
        }
    }
}
