/*
 * Stores a longitude/latitude pair that the constructor rounds to whole numbers with Math.Round,
 * so 2.5 becomes 2. The setters accept unrounded values, which Clone rounds again. ToJSON writes
 * [latitude, longitude] as ints. FromJSON reads the same order back: index 1 as longitude and
 * index 0 as latitude.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welnodex.V16.Core.Interfaces.Common
{
	public class GeoPoint
	{
      public GeoPoint(double longitude, double latitude)
      {
        Longitude = Math.Round(longitude);
        Latitude = Math.Round(latitude);
      }

      public double Longitude { get; set; }

      public double Latitude { get; set; }

      public GeoPoint Clone()
      {
        return new GeoPoint(Longitude, Latitude);
      }

      public bool Equals(GeoPoint obj)
      {
        bool ToReturn = obj != null;
        if (ToReturn)
        {
          ToReturn = Longitude == obj.Longitude && Latitude.Equals(obj.Latitude);
        }
        return ToReturn;
      }

      public JArray ToJSON()
      {
        JArray jArray = new JArray();
		jArray.Add(new JValue((int)Latitude));
		jArray.Add(new JValue((int)Longitude));
        return jArray;
      }

      public static GeoPoint FromJSON(JArray array)
      {
        return new GeoPoint((double)array[1], (double)array[0]);
      }
	}
}
