/*
 * Measures how wide a string is drawn at a given font size.
 */
using Welnodex.V16.Mobile.Interfaces;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Android.Util;


[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.TextWidth))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class TextWidth : ITextWidth
    {

        /// <summary>
        /// A throwaway TextView supplies a Paint set to fontsize in sp. The pixel width of the
        /// text's tight bounds is divided by the scaled density to give sp units, e.g. 60 px at
        /// density 3 yields 20.
        /// </summary>
        public double GetTextWidth(string text, float fontsize)
        {
            var toMeasure = new Rect();

            using (var tv = new TextView(Xamarin.Forms.Forms.Context))
            {
                tv.SetTextSize(ComplexUnitType.Sp, fontsize);
                tv.Paint.GetTextBounds(text, 0, text.Length, toMeasure);
                return (toMeasure.Width()) / Android.Content.Res.Resources.System.DisplayMetrics.ScaledDensity;
            }
        }
    }
}
