/*
 * Subclasses XLabs ExtendedEntry without adding or changing behaviour.
 */
using Xamarin.Forms;
using XLabs.Forms.Controls;
using ExtendedEntry = XLabs.Forms.Controls.ExtendedEntry;

namespace Welnodex.V16.Mobile.MeldatoForms
{
    public class MeldatoExtendedEntry : ExtendedEntry
    {
    
    }
}
