/*
 * Draws Xamarin.Forms pickers on Android with black text on a near-white background of RGB 250,
 * 250, 250.
 */
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Welnodex.V16.Mobile.Droid.Renderer
{
    public class MeldatoPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            ((TextView)Control).SetTextColor(Color.Black);
            ((TextView)Control).SetBackgroundColor(Color.Rgb(250, 250, 250));
        }
    }
}
