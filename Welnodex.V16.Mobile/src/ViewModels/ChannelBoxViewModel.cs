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
                // Change is raised as ChannelData and also under these two names.
                OnPropertyChanged("ChannelData");
                OnPropertyChanged("swtStatus");
                OnPropertyChanged("lblTotalCounter");
            }
        }
    }
}
