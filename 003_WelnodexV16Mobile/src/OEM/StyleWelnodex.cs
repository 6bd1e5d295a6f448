using Xamarin.Forms;

// Resharper disable InconsistentNaming

namespace Welnodex.V16.Mobile.OEM
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class StyleWelnodex : Application
	{
	}
}
