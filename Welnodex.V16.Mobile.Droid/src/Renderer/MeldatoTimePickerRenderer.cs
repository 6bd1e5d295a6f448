/*
 * Styles time pickers on Android with dark gray text at 20 dp on a transparent background, after
 * the base renderer has created the native TextView.
 */
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Content;
using Android.Util;

namespace Welnodex.V16.Mobile.Droid.Renderer
{
    public class MeldatoTimePickerRenderer : TimePickerRenderer
    {   
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);
            // The text size set below uses Dip units, so it does not follow the user's font scale
            // the way Sp units would.
            Color textColor = Color.DarkGray;
            ((TextView)Control).SetTextColor(textColor);
            ((TextView)Control).SetBackgroundColor(Color.Transparent);
            
            ((TextView)Control).SetTextSize(ComplexUnitType.Dip,20);
        }   
    }
}
