/*
 * Picks a tab's background from the app's OEM color resources: true gives "OemColorMain", false
 * gives "OemColorSecondary".
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class TabBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type throws at the cast.
            return ((bool) value) 
                ? App.GetResource<Color>("OemColorMain") 
                : App.GetResource<Color>("OemColorSecondary");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
