/*
 * Builds display text for a bound LAN gateway from the shared detail-text helper, optionally
 * prefixed by a translated manufacturer line; a null gateway gives an empty string.
 */
using Welnodex.V16.Core.Interfaces.Devices;
using System;
using System.Globalization;
using Xamarin.Forms;
using Welnodex.V16.Mobile.Helper;

namespace Welnodex.V16.Mobile.Common.Converter
{
    class LanGatewayToDetailTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string returnValue = string.Empty;

            if (value == null)
            {
                return returnValue;
            }

            ILanGateway lg = (ILanGateway)value;
            // The parameter must be non-null, and only a string form exactly equal to True turns
            // the manufacturer line on.
            bool showManufacture = parameter.ToString() == "True" ? true : false;

            var newLine = "\r\n";
            returnValue = StringHelper.LanGatewayDetailText(lg);
            if (showManufacture)
            {
                string manufacturer = string.Empty;
                if (lg.LanGatewayProperties != null)
                {
                    manufacturer = "manufacturer".Translate() + ": " + lg.LanGatewayProperties.Manufacturer;
                }

                // Without gateway properties the manufacturer text stays empty, so the result
                // starts with a bare line break.
                returnValue = manufacturer + newLine + returnValue;
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
