/*
 * Describes the time-command table's columns, each with a translated short header, a weight and a
 * visibility flag, and turns weights into widths. A column's share is its weight divided by the
 * sum of the visible weights, and its width is that share times 95 % of the width given to the
 * constructor.
 */
using Welnodex.V16.Mobile.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welnodex.V16.Mobile.Definitions
{
    public class TimeCommandColumn
    {
        public TimeCommandColumn(Column column, double weight = 0)
        {
            Type = column;
            Text = GetTimeCommandColumnText(column);
            Weight = weight;
            IsVisible = true;
        }

        public Column Type { get; set; }

        public double Weight { get; set; }

        public string Text { get; set; }

        public bool IsVisible { get; set; }

        private static string GetTimeCommandColumnText(Column column)
        {
            // The key is built from the enum name, for example timeCommandColumn_Time_Short.
            return Localisation.Translate("timeCommandColumn_" + column.ToString() + "_Short");
        }
    }

    public class TimeCommandTable
    {
        /// <summary>
        /// Weights sum to 80, so with all columns visible Time takes 20 / 80 = 25 % of MaxWidth.
        /// </summary>
        public List<TimeCommandColumn> Columns = new List<TimeCommandColumn>()
        {
            new TimeCommandColumn(Column.Function,  10),
            new TimeCommandColumn(Column.Time,      20),
            new TimeCommandColumn(Column.WeekDays,  20),
            new TimeCommandColumn(Column.Channels,  10),
            new TimeCommandColumn(Column.Duration,  10),
            new TimeCommandColumn(Column.Pause,     10),

        };

        public TimeCommandTable(double summaryWidth)
        {
            MaxWidth = summaryWidth * 0.95;
        }

        public double MaxWidth { get; set; }

        public TimeCommandColumn GetColumn(Column type)
        {
            return Columns.FirstOrDefault(x => x.Type == type);
        }

        public bool IsColumnVisible(Column type)
        {
            // A visible column also counts as hidden if its weight or MaxWidth is 0.
            return GetColumnWidth(type) > 0;
        }

        /// <summary>
        /// The type must be listed in Columns, otherwise GetColumn yields null and the IsVisible
        /// check throws. The ratio cancels the total, leaving weight over visible weight: hiding
        /// Pause makes Time 20 / 70 ≈ 28.6 %; a hidden column gets 0.
        /// </summary>
        public double GetColumnWidthInPercent(Column type)
        {
            var column = GetColumn(type);
            var value = 0.0;
            if (column.IsVisible)
            {
                var summaryWeights_All = Columns.Sum(x => x.Weight);
                var summaryWeights_Visible = Columns.Where(x => x.IsVisible).Sum(x => x.Weight);
                var ratio = summaryWeights_All / summaryWeights_Visible;
                return (column.Weight / summaryWeights_All) * ratio;
            }

            return value;
        }

        public double GetColumnWidth(Column type)
        {
            return GetColumnWidthInPercent(type) * MaxWidth;
        }
    }
}
