using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welnodex.V16.Mobile.Pages;

namespace Welnodex.V16.Mobile.OEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleWelnodex : Application
    {
        /// <summary>
        /// Resources declared in the paired XAML exist only after InitializeComponent runs.
        /// </summary>
        public StyleWelnodex()
        {
            // Must run before any page reads this class's styles.
            InitializeComponent();
        }
    }
}
