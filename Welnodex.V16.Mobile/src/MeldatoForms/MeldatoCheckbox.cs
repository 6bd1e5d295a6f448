/*
 * Subclasses the XLabs CheckBox without adding or changing behaviour.
 */
using Welnodex.V16.Mobile.Helper;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace Welnodex.V16.Mobile.MeldatoForms
{
    public class MeldatoCheckbox : CheckBox
    {
    }
}
