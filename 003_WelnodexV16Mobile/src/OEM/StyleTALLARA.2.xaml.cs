using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.OEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleTALLARA : Application
    {
        private void __InitComponentRuntime() {
            // Parses and applies this type's XAML at runtime instead of using the compiled form.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(StyleTALLARA));
        }
    }
}
