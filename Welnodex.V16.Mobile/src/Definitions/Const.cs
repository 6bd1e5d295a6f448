/*
 * Holds the layout sizes, style names, timing values and picker lists shared by the mobile UI.
 * Each grid height exists both as an int and as a GridLength built from it, so the two stay equal.
 * Members written with => or a getter build a new collection and call Localisation.Translate on
 * every read. BacklightStates and TimeZones are computed once, when the class is first used. The
 * date pickers take their wildcard entries and their last year from the core constants.
 */
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Xamarin.Forms;
using CoreConst = Welnodex.V16.Core.Interfaces.Utils.Definitions.Const;

namespace Welnodex.V16.Mobile.Definitions
{
    public static class Const
    {
        //Heights for the Grid cells in the settings
        /// <summary>
        /// The headline height in the settings grid.
        /// </summary>
        public static readonly int HEADLINE_HEIGHT_SMALL = 25;

        /// <summary>
        /// Static field initializers run in the order they are written, so this must stay below
        /// HEADLINE_HEIGHT_SMALL; placed above it, it would be built from 0.
        /// </summary>
        public static readonly GridLength HEADLINE_HEIGHT_SMALL_GRID = new GridLength(HEADLINE_HEIGHT_SMALL);

        /// <summary>
        /// The headline height in the settings grid.
        /// </summary>
        public static readonly int HEADLINE_HEIGHT_LARGE = 50;

        public static readonly GridLength HEADLINE_HEIGHT_LARGE_GRID = new GridLength(HEADLINE_HEIGHT_LARGE);

        /// <summary>
        /// The data column height in the settings grid.
        /// </summary>
        public static readonly int DATA_COLUMN_HEIGHT = 35;

        public static readonly GridLength DATA_COLUMN_HEIGHT_GRID = new GridLength(DATA_COLUMN_HEIGHT);

        public static readonly int TABLE_TIME_COMMAND_SPACING = 0;
        public static readonly int TABLE_TIME_COMMAND_PADDING = 0;

        public static readonly float DATA_COLUMN_HEIGHT_IN_INCH = .08f;
        public static readonly float HEADLINE_HEIGHT_SMALL_IN_INCH = .1f;
        public static readonly float HEADLINE_HEIGHT_LARGE_IN_INCH = .12f;

        public static readonly int HEADLINE_DEFAULT_HEIGHT = 50;

public static readonly float LARGE_DEVICE_MINIMUM_SIZE = 6.9f;
/// <summary>
/// Not readonly, so any code may change it at run time, and every later reader sees the new value.
/// </summary>
public static float ZOOM_FACTOR_FOR_LARGE_DEVICES = .9f;

        public static int DEFAULT_BUTTON_HEIGHT = 85;

        public static int FIRMWARE_CHANNEL_HEIGHT = 100;
        public static int COUNTER_CHANNEL_HEIGHT = 180;
        public static int COUNTER_CHANNEL_HEIGHT_TEMPLATE = 120;
        public static int COUNTER_CHANNEL_HEIGHT_LAN = 450;

        #region ButtonStyles

        public static string STYLE_ACTIVE = "OemIconButtonActive";

        public static string STYLE_INACTIVE = "OemIconButtonInactive";

        public static string STYLE_IN_PROGRESS = "OemIconButtonInProgress";

        #endregion

        public static int NOTIFICATION_DISPLAY_TIME = 5000;

        /// <summary>
        /// Each read builds a new list with freshly translated texts, so one caller can change the
        /// list without affecting others.
        /// </summary>
        public static IList<string> SommerWinterSwitchValues => new List<string>
        {
            Localisation.Translate("autoEU"),
            Localisation.Translate("autoUS"),
            Localisation.Translate("kalib1"),
            Localisation.Translate("kalib2"),
            Localisation.Translate("noChange")
        };

        public static IList<string> FirstDayOfWeekValues => new List<string>
        {
            Localisation.Translate("sunday"),
            Localisation.Translate("monday")
        };

        /// <summary>
        /// Rebuilt on every read. The indexer initializer means that two keys translating to the
        /// same text keep the last value instead of throwing.
        /// </summary>
        public static Dictionary<string, int> BacklightValues => new Dictionary<string, int>
        {
            [Localisation.Translate("alwaysOn")] = 255,
            [Localisation.Translate("twoMin")] = 120
        };

        /// <summary>
        /// Unlike BacklightValues, this is built once at type initialization, so its keys keep
        /// whatever Translate returned at that moment.
        /// </summary>
        public static Dictionary<string, int> BacklightStates = new Dictionary<string, int>
        {
            [Localisation.Translate("alwaysOn")] = 255,
            [Localisation.Translate("twoMin")] = 120
        };

        public static int TIMER_BLUETOOTH_SEARCH_TIME = 10000;
        public static int TIMER_BLUETOOTH_SEARCH_DELAY = 1000;
        public static int TIMER_STATE_BUTTON_DISABLE_TIME = 2000;

        /// <summary>
        /// Computed once when Const is first used; every read returns the same list instance.
        /// </summary>
        public static List<ITimeZone> TimeZones { get; } = new TimeZone().GetTimeZoneList();

        /// <summary>
        /// Rebuilt from TimeZones on each read in the same order, so an index into this list also
        /// addresses TimeZones.
        /// </summary>
        public static List<string> TimeZoneList => TimeZones.Select(timeZone => timeZone.Name).ToList();

        public static int GetTimeZoneIndex(ITimeZone timeZone)
        {
            // Matches by name only. It gives the first zone with that name, gives -1 when none
            // matches, and throws on a null argument.
            return TimeZoneList.IndexOf(timeZone.Name);
        }

        public static List<int> ManualCalibrationModes => new List<int> {2, 3};

        public static List<string> ListOfDays
        {
            get
            {
                var list = new List<string>();
                for (var i = 1; i <= 31; i++)
                {
                    list.Add(i.ToString());
                }

                return list;
            }
        }

        public static List<string> ListOfMonths
        {
            get
            {
                // The wildcard both opens and closes the list, giving 14 entries in which indexes
                // 1 to 12 equal the month number.
                var list = new List<string> {CoreConst.WILDCARD_MONTH};
                for (var i = 1; i <= 12; i++)
                {
                    list.Add(i.ToString());
                }

                list.Add(CoreConst.WILDCARD_MONTH);

                return list;
            }
        }


        public static List<string> ListOfYears => GetListOfYears(false);

        public static List<string> ListOfYearsWithWildcards => GetListOfYears(true);

        private static List<string> GetListOfYears(bool wildcard)
        {
            var list = new List<string>();
            if (wildcard)
            {
                list.Add(CoreConst.WILDCARD_YEAR);
            }

            // The loop body is empty because the add runs in the increment part. Years run from
            // today's year up to MAXIMUM_YEAR inclusive, so a current year beyond the maximum
            // leaves only the optional wildcard.
            for (var i = System.DateTime.Today.Year; i <= CoreConst.MAXIMUM_YEAR; list.Add(i++.ToString()))
            {
            }

            return list;
        }

        public static int MaxTimerChannels => 8;

        public static Dictionary<string, Color> DiconaryOfColors
        {
            get
            {
                var dic = new Dictionary<string, Color>();
                for (var i = 1; i <= 10; i++)
                {
                    var colorName = "GraphColor_" + i;
                    // Each access reads the resources GraphColor_1 to GraphColor_10 again and keys
                    // each colour by that name, in that order.
                    dic.Add(colorName, App.GetResource<Color>(colorName));
                }

                return dic;
            }
        }

        public static object TIMER_FILE_EXTENSION { get; internal set; }
    }


}
