/*
 * Binds any value as its ToString text; it is one-way only, since ConvertBack throws.
 */
using Xamarin.Forms;
using System;
using DevExpress.Mobile.DataGrid.Theme;
using Welnodex.V16.Mobile.Helper;

namespace Welnodex.V16.Mobile.Common.Converter
{

    class ValueToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value throws NullReferenceException here rather than giving an empty string.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
