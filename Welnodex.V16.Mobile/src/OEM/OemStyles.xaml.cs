using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.OEM
{
    /// <summary>
    /// The resources the three OEM styles share. Each OEM style uses an instance of it as its own
    /// Resources and adds its brand colours, so every key sits in that dictionary itself
    /// (App.GetResource uses ContainsKey, which does not look into merged dictionaries).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OemStyles : ResourceDictionary
    {
        public OemStyles()
        {
            InitializeComponent();
        }
    }
}
