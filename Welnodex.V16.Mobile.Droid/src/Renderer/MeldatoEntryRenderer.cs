/*
 * Gives entries on Android black text on a transparent background. SetBackgroundColor replaces the
 * native background drawable of the view.
 */
using Xamarin.Forms.Platform.Android;
using XLabs.Forms.Controls;
using Android.Graphics;
using Android.Widget;

namespace Welnodex.V16.Mobile.Droid.Renderer
{
    public class MeldatoEntryRenderer : ExtendedEntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            // Styling is skipped while no native control exists.
            if (Control != null)
            {
                ((TextView)Control).SetTextColor(Color.Black);
                ((TextView)Control).SetBackgroundColor(Color.Transparent);
            }
        }
    }
}
