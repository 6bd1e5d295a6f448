using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.OEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleDalvera : Application
    {
        public StyleDalvera()
        {
            // Loads the XAML-defined styles; without it no resources exist.
            InitializeComponent();
        }
    }
}
