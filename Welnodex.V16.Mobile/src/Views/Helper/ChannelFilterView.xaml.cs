/*
 * A page that lets the user pick a channel to filter by. It copies the channel list passed in its
 * parameters and appends an extra entry named by the translated "all" key. Tapping a row, or the
 * label inside it, runs the save command from the parameters with that channel's
 * ChannelIdWithOffset.
 */
using System.Collections.ObjectModel;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views.Helper
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelFilterView : BaseContentPage
    {
        private readonly Command<int> _saveCommand;

        public ChannelFilterView(FormParameters parameters)
        {
            _saveCommand = (Command<int>)parameters.Parameters[PageParameter.SaveCommand];
            InitializeComponent();
            // The collection initializer runs after the copy, so the "all" entry comes last and
            // the caller's collection is left unchanged.
            var channels = new ObservableCollection<IChannel>((ObservableCollection<IChannel>)parameters.Parameters[PageParameter.ChannelList])
            {
                new Channel(-1, 0)
                {
                    Name = Localisation.Translate("all", -1)
                }
            };
            this.lstChannels.ItemsSource = channels;
        }

        private void ChannelSelected(object sender, ItemTappedEventArgs e)
        {
            // If no save command was passed, tapping does nothing.
            _saveCommand?.Execute((e.Item as IChannel).ChannelIdWithOffset);
        }

        private void OnLabelTabbed(object sender, System.EventArgs e)
        {
            Label l = (Label) sender;
            // A label tap uses the label's binding context, which is the channel of its row.
            _saveCommand?.Execute((l.BindingContext as IChannel).ChannelIdWithOffset);
        }
    }
}
