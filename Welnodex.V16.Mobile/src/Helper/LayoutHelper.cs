using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.MeldatoForms;
using Welnodex.V16.Mobile.Views.Controls;
using XLabs.Forms.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = XLabs.Platform.Device.IDevice;
using Grid = Xamarin.Forms.Grid;
using StackLayout = Xamarin.Forms.StackLayout;
using ImageButton = XLabs.Forms.Controls.ImageButton;

namespace Welnodex.V16.Mobile.Helper
{
    /// <summary>
    /// Class with extensions and help functions for Xamarin.Forms layout manipulation
    /// </summary>
    public static class LayoutHelper
    {
        /// <summary>
        /// The standard line for the views
        /// </summary>
        public static Style LineStyleDefault => App.GetResource<Style>("SeperatorLineHigh");

        /// <summary>
        /// The standard line for the views
        /// </summary>
        public static Style LineStyleThin => App.GetResource<Style>("SeperatorLineLow");

        /// <summary>
        /// The Line with thin style
        /// </summary>
        public static BoxView LineWithThinStyle => 
            new BoxView { Style = LineStyleThin };

        /// <summary>
        /// The Line with default style
        /// </summary>
        public static BoxView LineWithDefaultStyle => 
            new BoxView { Style = LineStyleDefault };
        
        /// <summary>
        /// Gets the color by command type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static Color GetColorByCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.On:
                    return Design.TimeCommandOnColor;
                case CommandType.Off:
                    return Design.TimeCommandOffColor;
                case CommandType.Impulse:
                    return Design.TimeCommandImpulseColor;
                case CommandType.Cycle:
                    return Design.TimeCommandCycleColor;
                default:
                    // Any command type not listed above falls back to the random colour.
                    return Design.TimeCommandRandomColor;
            }
        }

        /// <summary>
        /// Colors the <see cref="Color"/> by <see cref="ConnectionState"/>
        /// </summary>
        /// <param name="isConnected">if set to <c>true</c> [is connected].</param>
        /// <returns></returns>
        public static Color GetColorByOnlineType(bool isConnected) =>
            isConnected ? Design.TimerBackgroundColorConnected : Design.TimerBackgroundColorDisconnected;

        /// <summary>
        /// Updates the style of all buttons.
        /// </summary>
        /// <param name="buttons">The buttons.</param>
        /// <param name="style">The style.</param>
        public static void UpdateButtonsStyle(IEnumerable<CustomIconButton> buttons, Style style)
        {
            foreach (var button in buttons)
            {
                // The setters are read by position, not by property. The style must declare
                // exactly these seven setters in this order and with these value types, or the
                // casts throw.
                button.BackgroundColor = (Color)style.Setters[0].Value;
                button.Orientation = (XLabs.Enums.ImageOrientation)style.Setters[1].Value;
                button.FontAttributes = (FontAttributes)style.Setters[2].Value;
                button.FontSize = (double)style.Setters[3].Value;
                button.TextColor = (Color)style.Setters[4].Value;
                button.IconBackgroundColor = (Color)style.Setters[5].Value;
                button.BorderColor = (Color)style.Setters[6].Value;
            }
        }

        /// <summary>
        /// Updates the object style.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <param name="style">The style.</param>
        public static void UpdateObjectStyle(IEnumerable<object> objs, Style style)
        {
            foreach (var obj in objs)
            {
                // Any object with a public settable Style property is styled by reflection.
                // Objects without one are skipped silently.
                var styleProperty = obj.GetType().GetProperty("Style")?.GetSetMethod();
                if (styleProperty == null)
                    continue;
                styleProperty.Invoke(obj, new object[] { style });
            }
        }

        /// <summary>
        /// Adds to picker.
        /// </summary>
        /// <param name="picker">The picker.</param>
        /// <param name="startNumber">The start number.</param>
        /// <param name="endNumber">The end number.</param>
        public static void AddElementsToPicker(Xamarin.Forms.Picker picker, int startNumber, int endNumber)
        {
            // Both bounds are inclusive and numbers are padded to two digits, so 0 to 23 gives
            // "00" to "23". Nothing is added when start is greater than end.
            for (var i = startNumber; i <= endNumber; i++)
                picker.Items.Add(i.ToString("D2"));
        }

        /// <summary>
        /// Gets the view for command type container.
        /// </summary>
        /// <returns></returns>
        public static StackLayout GetViewContainerForTimeCommand(double width)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                MinimumHeightRequest = Const.DATA_COLUMN_HEIGHT,
                WidthRequest = width,
                Spacing = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Start
            };
        }
        
        /// <summary>
        /// Gets the view for command type.
        /// </summary>
        /// <param name="timeCommand">The dataset.</param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static View GetViewForTimeCommandType(ITimeCommand timeCommand, double width)
        {
            var container = GetViewContainerForTimeCommand(width);
            var commandType = new Xamarin.Forms.Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = GetColorByCommandType(timeCommand.Type),
                Text = timeCommand.Type.ToString(),
            };
            container.Children.Add(commandType);
            return container;
        }

        /// <summary>
        /// Gets the time command time column.
        /// </summary>
        /// <param name="witdh">The witdh.</param>
        /// <returns></returns>
        public static StackLayout GetTimeCommandTimeColumn(double witdh, bool bindAstroCorrectionImage)
        {
            var container = GetViewContainerForTimeCommand(witdh);
            // Unlike the other column containers, the time column expands to take the remaining
            // horizontal space.
            container.HorizontalOptions = LayoutOptions.StartAndExpand;

            var astroImage = new Xamarin.Forms.Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // These bindings resolve against the BindingContext that the row inherits. Its
            // properties must be named AstroCorrectionImage, TimeImage and Time.
            astroImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "AstroCorrectionImage");
            var timeImage = new Xamarin.Forms.Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            timeImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "TimeImage");
            var time = new Xamarin.Forms.Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            time.SetBinding(Xamarin.Forms.Label.TextProperty, "Time");

            // The astro image is only added when requested, so the time image comes first
            // otherwise.
            if (bindAstroCorrectionImage)
                container.Children.Add(astroImage);
            container.Children.Add(timeImage);
            container.Children.Add(time);
            return container;
        }

        /// <summary>
        /// Gets the time command data column.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static Xamarin.Forms.Label GetTimeCommandDataColumn(string key, double width)
        {
            var container = GetViewContainerForTimeCommand(width);
            var dataColumn = new Xamarin.Forms.Label
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = width
            };
            // The key is used as the binding path on the row's BindingContext.
            dataColumn.SetBinding(Xamarin.Forms.Label.TextProperty, key);
            container.Children.Add(dataColumn);
            return dataColumn;
        }

        /// <summary>
        /// Adds the separator block.
        /// </summary>
        /// <param name="stackLayout">The stack layout.</param>
        public static void AddSeparatorBlock(StackLayout stackLayout)
        {
            // The height is fixed at one unit while the colour comes from the default line style.
            var seperator = new BoxView {HeightRequest = 1, Style = LineStyleDefault};
            stackLayout.Children.Add(seperator);
        }

        /// <summary>
        /// Disables the column.
        /// </summary>
        /// <param name="tableDefinition"></param>
        /// <param name="columnsToDisable"></param>
        public static void DisableColumns(TimeCommandTable tableDefinition, List<Column> columnsToDisable)
        {
            // Columns are only ever hidden here. Ones not in the list keep their current
            // visibility.
            foreach (var column in tableDefinition.Columns)
                if (columnsToDisable.Contains(column.Type))
                    column.IsVisible = false;
        }

        /// <summary>
        /// Gets the height by device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static double GetHeightByDevice(this Device device, float height)
        {
            // if the device is large enough, the height is multiplied by the zoom factor
            if (CalculateDeviceSize(device) > Const.LARGE_DEVICE_MINIMUM_SIZE)
                height *= Const.ZOOM_FACTOR_FOR_LARGE_DEVICES;
            return height;
        }

        /// <summary>
        /// Calculates the size of the device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private static double CalculateDeviceSize(Device device)
        {
            // Pixels divided by dots per inch gives inches, so the result is the diagonal in
            // inches. For example, 1080 x 1920 pixels at 420 dpi gives about 2.57 and 4.57 inches,
            // a diagonal of about 5.24.
            var diagonalDerivation = device.Display.Width / device.Display.Xdpi;
            var hightDerivation = device.Display.Height / device.Display.Ydpi;
            return Math.Sqrt(Math.Pow(diagonalDerivation, 2) + Math.Pow(hightDerivation, 2));
        }

        /// <summary>
        /// Determines whether [is device large device] [the specified this device size].
        /// </summary>
        /// <param name="device">The this device size.</param>
        /// <returns>
        ///   <c>true</c> if [is device large device] [the specified this device size]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDeviceLargeDevice(Device device)
        {
            // A diagonal exactly equal to the minimum size already counts as large here.
            return CalculateDeviceSize(device) >= Const.LARGE_DEVICE_MINIMUM_SIZE;
        }

        /// <summary>
        /// Gets the separator line.
        /// </summary>
        /// <param name="thinLine">if set to <c>true</c> [thin line].</param>
        /// <returns></returns>
        public static BoxView GetSeparatorLine(bool thinLine = false)
        {
            // Each call returns a new BoxView, because a view can only have one parent.
            return thinLine ? LineWithThinStyle : LineWithDefaultStyle;
        }

        /// <summary>
        /// Fills the picker with winter sommer settings.
        /// </summary>
        /// <param name="picker">The picker.</param>
        /// <param name="selectedIndex">Index of the selected.</param>
        public static void FillPickerWithWinterSommerSettings(Picker picker, int selectedIndex = -1)
        {
            // Clearing first keeps repeated calls from duplicating the entries.
            picker.Items.Clear();
            foreach (var item in Const.SommerWinterSwitchValues)
                picker.Items.Add(item);
            // The default of -1 leaves the picker with no selection after it is refilled.
            picker.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Fills the first day of week picker.
        /// </summary>
        /// <param name="picker">The picker.</param>
        /// <param name="selectedIndex">Index of the selected.</param>
        public static void FillFirstDayOfWeekPicker(Picker picker, int selectedIndex = -1)
        {
            picker.Items.Clear();
            foreach (var item in Const.FirstDayOfWeekValues)
                picker.Items.Add(item);
            picker.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Fills the time zone picker.
        /// </summary>
        /// <param name="picker">The picker.</param>
        /// <param name="selectedTimeZone">The selected time zone.</param>
        public static void FillTimeZonePicker(Picker picker, string selectedTimeZone = null)
        {
        }

        /// <summary>
        /// Fills the back light picker.
        /// </summary>
        /// <param name="picker">Backlight.</param>
        /// <param name="backlightDuration">Index of the selected.</param>
        public static void FillBackLightPicker(Picker picker, int backlightDuration)
        {
            picker.Items.Clear();
            var selectedIndex = 0;

            // If several entries share the duration, the last one is selected. If none matches,
            // the first entry stays selected.
            foreach (var keyValuePair in Const.BacklightValues)
            {
                picker.Items.Add(keyValuePair.Key);
                if (backlightDuration == keyValuePair.Value)
                {
                    selectedIndex = picker.Items.Count - 1;
                }
            }

            // Any exception from setting the selection is swallowed, so the picker keeps whatever
            // selection it had.
            try
            {
                picker.SelectedIndex = selectedIndex;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Gets the state of the backlight by seconds.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static int GetBacklightStateBySeconds(int value)
        {
            // The argument is used as a position in BacklightStates, not as seconds. Outside 0 to
            // Count - 1 ElementAt throws ArgumentOutOfRangeException.
            return Const.BacklightStates.ElementAt(value).Value;
        }

        /// <summary>
        /// Gets the state of the backlight index by seconds.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static int GetBacklightStateIndexBySeconds(int value)
        {
            // Returns the position of the first state whose value equals the argument, or -1 if
            // none does.
            var iterator = 0;
            var retIndex = -1;
            foreach (var keyValuePair in Const.BacklightStates)
            {
                if (keyValuePair.Value == value)
                {
                    retIndex = iterator;
                    break;
                }
                iterator++;
            }

            return retIndex;
        }
        
        /// <summary>
        /// Updates the row and column definition.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        public static void UpdateRowAndColumnDefinition(Grid grid, int columns, int rows)
        {
            var gridLenth = new GridLength(1, GridUnitType.Star);
            // New collections replace any existing definitions, so the old row and column counts
            // are discarded. Every cell gets an equal star share.
            grid.ColumnDefinitions = new ColumnDefinitionCollection();
            grid.RowDefinitions = new RowDefinitionCollection();

            for (var i = 0; i < columns; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridLenth });

            for (var i = 0; i < rows; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = gridLenth });
        }

        /// <summary>
        /// Resets the form element width.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="deviceWidth">Width of the device.</param>
        /// <param name="deviceHeight">Height of the device.</param>
        public static void ResetFormElementWidth(IEnumerable<object> elements, double deviceWidth, double deviceHeight)
        {
            var deviceSizeList = new List<double> { deviceWidth, deviceHeight };
            var landscape = deviceWidth > deviceHeight;
            // In landscape each element gets half of the longer side, and in portrait the full
            // shorter side. For example, 800 x 480 gives 400 and 480 x 800 gives 480.
            var rebuildSize = (deviceWidth > deviceHeight) ? deviceSizeList.Max() / 2 : deviceSizeList.Min();
            var rebuildAlignment = landscape ? LayoutOptions.Start : LayoutOptions.StartAndExpand;
            foreach (var element in elements)
            {
                var elementType = element.GetType();
                // Types are compared exactly, so a subclass that is not listed here is skipped and
                // keeps its size.
                if (elementType == typeof(ImageButton))
                {
                    var imageButton = element as ImageButton;
                    imageButton.WidthRequest = rebuildSize;
                    imageButton.HorizontalOptions = rebuildAlignment;
                }
                else if (elementType == typeof(Xamarin.Forms.Entry) || elementType == typeof(ExtendedEntry) || elementType == typeof(MeldatoExtendedEntry))
                {
                    var entry = element as Xamarin.Forms.Entry;
                    entry.WidthRequest = rebuildSize;
                    entry.HorizontalOptions = rebuildAlignment;
                }
                else if (elementType == typeof(Xamarin.Forms.Picker) || elementType == typeof(ExtendedPicker))
                {
                    var picker = element as Xamarin.Forms.Picker;
                    picker.WidthRequest = rebuildSize;
                    picker.HorizontalOptions = rebuildAlignment;
                }
                else if (elementType == typeof(StackLayout))
                {
                    var stackLayout = element as StackLayout;
                    stackLayout.WidthRequest = rebuildSize;
                    stackLayout.HorizontalOptions = rebuildAlignment;
                }
            }
        }

        /// <summary>
        /// Resets the form button width.
        /// </summary>
        /// <param name="buttons">The buttons.</param>
        /// <param name="deviceWidth">Width of the device.</param>
        /// <param name="deviceHeight">Height of the device.</param>
        public static void ResetFormButtonWidth(List<ImageButton> buttons, double deviceWidth, double deviceHeight)
        {
            // The button list is passed through unchanged, so buttons follow the same landscape
            // and portrait sizing as other form elements.
            ResetFormElementWidth(buttons, deviceWidth, deviceHeight);
        }

        /// <summary>
        /// Converts the date to string.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="yearWildcard">if set to <c>true</c> [year wildcard].</param>
        /// <param name="monthWildcard">The month wildcard.</param>
        /// <returns></returns>
        public static string ConvertDateToString(this DateTime date, bool yearWildcard, bool monthWildcard)
        {
            var sb = new StringBuilder();
            // Produces day.month.year. For example, 5 March 2024 with a month wildcard gives
            // "05.**.2024", and with both wildcards gives "05.**.****". The day is never masked.
            sb.Append(date.Day.ToString("d2"));
            sb.Append(".");
            sb.Append(monthWildcard ? "**" : date.Month.ToString("d2"));
            sb.Append(".");
            sb.Append(yearWildcard ? "****" : date.Year.ToString("d4"));
            return sb.ToString();
        }

        /// <summary>
        /// Gets the formated date range row.
        /// </summary>
        /// <param name="dateRange">The date range.</param>
        /// <returns></returns>
        public static StackLayout GetFormatedDateRangeRow(DateRange dateRange)
        {
            var dateRangeStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var dataStackLayout = GetTableDataStackLayout();

            var sDate  = ConvertDateToString(dateRange.StartDate, dateRange.StartYearIsWildcard, dateRange.StartMonthIsWildcard);
            var eDate  = ConvertDateToString(dateRange.EndDate, dateRange.EndYearIsWildcard, dateRange.EndMonthIsWildcard);

            var dateInterval = sDate + " - " + eDate;
            // A named range shows only its name and start date, for example "Easter (01.04.****)".
            // The end date is left out.
            if (!string.IsNullOrEmpty(dateRange.Name))
                dateInterval = dateRange.Name + " (" + sDate + ")";
            dataStackLayout.Children.Add(new Xamarin.Forms.Label
            {
                Text = dateInterval,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });

            dateRangeStackLayout.Children.Add(dataStackLayout);
            // Every date range row ends with a thin separator line.
            dateRangeStackLayout.Children.Add(GetSeparatorLine(true));

            return dateRangeStackLayout;
        }

        /// <summary>
        /// Gets the formated date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="wildcard">if set to <c>true</c> [wildcard].</param>
        /// <returns></returns>
        private static string GetFormatedDate(DateTime date, bool wildcard)
        {
            var holidayCalculation = new HolidayCalculation { Year = date.Year, Month = date.Month, Day = date.Day, FixedFlag = wildcard ? 1 : 0};
            return holidayCalculation.Date;
        }

        /// <summary>
        /// Gets the table headline stack layout.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static StackLayout GetTableHeadlineStackLayout(double height)
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = height,
                Spacing = Const.TABLE_TIME_COMMAND_SPACING,
                Padding = Const.TABLE_TIME_COMMAND_PADDING
            };
        }

        /// <summary>
        /// Gets the time command table data row.
        /// </summary>
        /// <returns></returns>
        private static StackLayout GetTableDataStackLayout()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0
            };
        }

        /// <summary>
        /// Adds the no data row.
        /// </summary>
        /// <param name="parentLayout">The parent layout.</param>
        /// <param name="text">The text.</param>
        public static void AddNoDataRow(StackLayout parentLayout, string text)
        {
            var dataStackLayout = GetTableDataStackLayout();
            // The row is fixed at 100 units high so the centred message has room.
            dataStackLayout.HeightRequest = 100;
            // text must not be null, because Equals is called on it. An empty string is replaced
            // by the translated "noData" text.
            if (text.Equals(string.Empty))
                text = Localisation.Translate("noData");
            dataStackLayout.Children.Add(new Xamarin.Forms.Label
            {
                Text = text,
                FontSize = 20,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            parentLayout.Children.Add(dataStackLayout);
        }

        /// <summary>
        /// Updates the background.
        /// </summary>
        /// <param name="selectedElements">The selected ids.</param>
        /// <param name="layouts">The layouts.</param>
        public static void UpdateBackground<T>(List<T> selectedElements, Dictionary<T, StackLayout> layouts)
        {
            foreach (var keyValuePair in layouts)
            {
                // Every layout is set to either the highlight or the default colour, so rows that
                // are no longer selected are reset too. Equality of keys follows T's Equals.
                if (selectedElements.Contains(keyValuePair.Key))
                    keyValuePair.Value.BackgroundColor = Design.BackgroundColorHighlightedRow;
                else
                    keyValuePair.Value.BackgroundColor = Design.BackgroundColorDefault;
            }
        }

        /// <summary>
        /// Uses the appropriate font color.
        /// </summary>
        /// <param name="error">if set to <c>true</c> [error].</param>
        /// <returns></returns>
        public static Color GetFormTextColor(bool error)
        {
            return App.GetResource<Color>((error) ? "TextColorError" : "TextColorStandard");
        }

        /// <summary>
        /// Uses the appropriate font color.
        /// </summary>
        /// <param name="error">if set to <c>true</c> [error].</param>
        /// <returns></returns>
        public static Color GetFormBackgroundColor(bool error)
        {
            return App.GetResource<Color>((error)
                ? "InputElementBackgroundErrorColor"
                : "InputElementBackgroundColor");
        }

        /// <summary>
        /// Update the entry appearance depending on the input
        /// </summary>
        /// <param name="entry">The input that should be checked</param>
        /// <returns></returns>
        public static bool IsEntryInputValide(Xamarin.Forms.Entry entry)
        {
            // Validity is read from the background colour. An entry counts as valid unless it
            // currently shows the error background.
            return entry.BackgroundColor != GetFormBackgroundColor(true);
        }

        public static ShareFileRequest ShareFileRequest(string message, string targetPath)
        {
            // The bounds rectangle is where the share popover is anchored on platforms that use
            // one.
            var retValue = new ShareFileRequest
            {
                Title = message,
                File = new ShareFile(targetPath),
                PresentationSourceBounds = new System.Drawing.Rectangle(50, 50, 300, 300)
            };
            return retValue;
        }
    }
}
