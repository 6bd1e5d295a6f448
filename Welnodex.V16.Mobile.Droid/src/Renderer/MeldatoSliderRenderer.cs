/*
 * Subclasses the stock slider renderer without changing its behaviour; it only calls the base
 * implementation.
 */
using Xamarin.Forms.Platform.Android;

namespace Welnodex.V16.Mobile.Droid.Renderer
{
    public class MeldatoSliderRenderer : SliderRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Slider> e)
        {
            base.OnElementChanged(e);
        }
    }
}
