/*
 * Gives Xamarin.Forms date pickers on Android the app's design text color and default background
 * color. Both are applied to the native TextView after the base renderer has created it.
 */
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Welnodex.V16.Mobile.Definitions;
using Android.Graphics;

namespace Welnodex.V16.Mobile.Droid.Renderer
{
    public class MeldatoDatePickerRenderer : DatePickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);

            Color textColor = Design.TextColor.ToAndroid();
            Color backgroundColor = Design.BackgroundColorDefault.ToAndroid();

            ((TextView)Control).SetTextColor(textColor);
            ((TextView)Control).SetBackgroundColor(backgroundColor);
        }
    }
}
