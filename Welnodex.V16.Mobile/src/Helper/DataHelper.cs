/*
 * Static, stateless helpers for channel labels, calendar-day comparison, clamping, week-day lists
 * built from Const.ALL_DAYS and inclusive coordinate bounds checks.
 */
using System;
using System.Collections.Generic;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;

namespace Welnodex.V16.Mobile.Helper
{
    public static class DataHelper
    {
        /// <summary>
        /// The label adds the offset to the id, so id 3 with offset 10 gives a channel named CH13.
        /// </summary>
        public static IChannel GetChannel(int channelId, int channelOffset) {
            return new Channel(channelId)
            {
                Name = $"CH{channelOffset + channelId}"
            };
        }

        /// <summary>
        /// Only the calendar day counts and the time of day is ignored, so 00:00 and 23:59 of one
        /// day compare equal.
        /// </summary>
        public static bool CompareDates(DateTime first, DateTime last)
        {
            return first.Year == last.Year && first.Month == last.Month && first.Day == last.Day;
        }

        /// <summary>
        /// Clamps into [min, max]: with min 0 and max 10, an input of 15 yields 10 and -3 yields 0.
        /// </summary>
        public static int CheckValue(int changedValue, int min, int max)
        {
            if (changedValue < min) {
                changedValue = min;
            } else if (changedValue > max) {
               changedValue = max;
            }
            return changedValue;
        }


        /// <summary>
        /// For 0, the result starts with Sunday and drops the last entry of ALL_DAYS, so it keeps
        /// the same length; any other value returns the Const.ALL_DAYS instance itself, which
        /// callers must not modify.
        /// </summary>
        public static List<DayOfWeek> AllDaysOfWeek(int firstDayOfWeek) {
            var weekDays = new List<DayOfWeek>();
            
			if (firstDayOfWeek == 0) {
                weekDays.Add(DayOfWeek.Sunday);
                weekDays.AddRange(Const.ALL_DAYS);
				weekDays.RemoveAt(weekDays.Count - 1);
			}
			else {
				weekDays = Const.ALL_DAYS;
			}

			return weekDays;
        }


		public static List<DayOfWeek> WorkingDays(int firstDayOfWeek) {
			// The first five days of Const.ALL_DAYS count as working days, whatever day the week starts on.
			return Const.ALL_DAYS.GetRange(0, 5);
		}


		public static List<DayOfWeek> WeekendDays(int firstDayOfWeek) {
			// Days six and seven of Const.ALL_DAYS count as the weekend, whatever day the week
			// starts on.
			return Const.ALL_DAYS.GetRange(5, 2);
		}


		public static bool CheckGeoCoordinates(GeoPoint point) {
            return point.Latitude >= Const.GEO_COORDINATES_LATITUDE_MIN && point.Latitude <= Const.GEO_COORDINATES_LATITUDE_MAX &&
                   point.Longitude >= Const.GEO_COORDINATES_LONGITUDE_MIN && point.Longitude <= Const.GEO_COORDINATES_LONGITUDE_MAX ;
		}

	}
}
