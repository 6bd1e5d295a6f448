/*
 * Derives from the Xamarin.Forms Picker without adding members, so it behaves exactly like Picker.
 */
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    public class ColoredPicker : Picker {}
}
