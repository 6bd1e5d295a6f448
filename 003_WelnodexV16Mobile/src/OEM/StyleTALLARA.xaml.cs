using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.OEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleTALLARA : Application
    {
        /// <summary>
        /// Loads style definitions compiled ahead of time from the paired markup.
        /// </summary>
        public StyleTALLARA()
        {
            InitializeComponent();
        }
    }
}
