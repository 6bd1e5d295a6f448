/*
 * Wraps one time command and its switching program id as a table row for display. Each property
 * reads the wrapped command on every access and formats it through StringHelper or ImageHelper, so
 * nothing is cached and the row always shows the command's current values. Days also reads the
 * first-day-of-week setting from ApplicationContext. Channels reads the static ChannelList, so
 * that list must be assigned before any row's Channels is read.
 */
using System;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Helper;
using CommandAstroCorrection = Welnodex.V16.Core.Interfaces.Enums.AstroCorrection;

namespace Welnodex.V16.Mobile.GridModels
{
    /// <summary>
    /// Table row that wraps a time command. ChannelList and ChannelCount are static, so every row
    /// shares one channel set.
    /// </summary>
    public class OTimeCommand
    {
        #region fields

        /// <summary>
        /// ChannelCount has a public setter, so it can be changed on its own and then differ from
        /// ChannelList.Length.
        /// </summary>
        public static int ChannelCount { get; set; }
        public ITimeCommand TimeCommand { get; }
        private static int[] _channelList;

        #endregion

        public static int[] ChannelList
        {
            get { return _channelList; }
            set
            {
                // Setting the same array reference again does nothing. Setting a new array also
                // updates ChannelCount, and a null array throws here.
                if (_channelList != value)
                {
                    _channelList = value;
                    ChannelCount = _channelList.Length;
                }
            }
        }

        #region constructor

        /// <summary>
        /// No null check here; a null timeCommand fails at the first property read, such as Id.
        /// </summary>
        public OTimeCommand(ITimeCommand timeCommand, Guid switchingProgramId)
        {
            TimeCommand = timeCommand;
            SwitchingProgramId = switchingProgramId;
        }

        #endregion

        #region properties

        public Guid Id => TimeCommand.Id;
        public Guid SwitchingProgramId { get; }

        public string Type => StringHelper.ConvertTimeCommandTypeToString(TimeCommand.Type);

        public TimeType TimeType => TimeCommand.TimeType;

        /// <summary>
        /// StringHelper prints "hh:mm" for TimeOfDay and the raw Offset value for every other time
        /// type.
        /// </summary>
        public string Time => StringHelper.GetFormatedTimeString(TimeCommand);

        public string Days
        {
            get
            {
                return StringHelper
                    .ConvertListOfWeekdaysToString(TimeCommand.WeekDays, ApplicationContext.Instance.Settings.FirstDayOfWeek);
            }
        }

        /// <summary>
        /// A null ChannelList throws in the loop of ConvertListOfChannelsToString. Example:
        /// channels {0, 2} with ChannelList [0, 1, 2, 3] gives "1_3_".
        /// </summary>
        public string Channels => StringHelper.ConvertListOfChannelsToString(TimeCommand.Channels, ChannelList);

        public string Duration
        {
            get
            {
                // Only Cycle and Impulse have a duration. Other types show an empty cell.
                if (TimeCommand.Type != CommandType.Cycle && TimeCommand.Type != CommandType.Impulse)
                {
                    return string.Empty;
                }

                return StringHelper.ConvertTimeSpanToString(TimeCommand.Duration);
            }
        }

        /// <summary>
        /// Impulse has a duration but no pause, so its Pause cell stays empty. Example: a 90-second
        /// cycle pause prints "1m30s".
        /// </summary>
        public string Pause
        {
            get
            {
                if (TimeCommand.Type != CommandType.Cycle)
                {
                    return string.Empty;
                }

                return StringHelper.ConvertTimeSpanToString(TimeCommand.Pause);
            }
        }

        public string TimeImage
        {
            get
            {
                // Time of day commands fall to the default and show no time icon.
                switch (TimeCommand.TimeType)
                {
                    case TimeType.Sunrise: return ImageHelper.SOURCE_TABLE_SUNRISE;
                    case TimeType.Sunset: return ImageHelper.SOURCE_TABLE_SUNSET;
                    default: return null;
                }
            }
        }

        public string AstroCorrectionImage
        {
            get
            {
                // Only time of day commands show an astro correction icon, the reverse of
                // TimeImage.
                if (TimeCommand.TimeType.Equals(TimeType.TimeOfDay))
                {
                    return GetImageByAstroCorrection(TimeCommand.AstroCorrection);
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// The stored value is one higher than the CommandAstroCorrection values, hence astro-1.
        /// </summary>
        private string GetImageByAstroCorrection(int astro)
        {
            switch (astro-1)
            {
                case (int)CommandAstroCorrection.SunrisePre:
                    return ImageHelper.SOURCE_SUNRISE_PRE_INACTIVE;
                case (int)CommandAstroCorrection.SunrisePost:
                    return ImageHelper.SOURCE_SUNRISE_POST_INACTIVE;
                case (int)CommandAstroCorrection.SunsetPre:
                    return ImageHelper.SOURCE_SUNSET_PRE_INACTIVE;
                case (int)CommandAstroCorrection.SunsetPost:
                    return ImageHelper.SOURCE_SUNSET_POST_INACTIVE;
                // Any value matching none of the four cases gives null, so the cell shows no
                // image.
                default:
                    return null;
            }
        }
    }
}
