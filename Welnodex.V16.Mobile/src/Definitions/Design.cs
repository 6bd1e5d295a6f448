/*
 * Holds the app's shared colours and button styles as static fields. Several come from application
 * resources through App.GetResource, which runs when the class is first used, so those resources
 * have to be available by then. Fields initialise in the order written: fields such as
 * TextColorActive, TextColorInactive and the derived header colours copy the value an earlier
 * field held at that moment, and the button styles read colours declared above them.
 */
using System;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Definitions
{
    public static class Design
    {
        public static readonly string BACKGROUND_IMAGE = "background.png";
        public static readonly double BACKGROUND_OPACITY = 0.1;
        public static Color HeadlineTextColor = App.GetResource<Color>("TextColorChapter");
        public static Color ChapterTextColor = App.GetResource<Color>("TextColorChapter");
        /// <summary>
        /// These four use the field's own name as the resource key, so renaming a field changes
        /// which resource it loads.
        /// </summary>
        public static Color BackgroundColorApplication = App.GetResource<Color>(nameof(BackgroundColorApplication));
        public static Color OemColorButtonText = App.GetResource<Color>(nameof(OemColorButtonText));
        public static Color OemColorMain = App.GetResource<Color>(nameof(OemColorMain));
        public static Color OemColorSecondary = App.GetResource<Color>(nameof(OemColorSecondary));
        public static Color TextColor = Color.FromRgb(99, 102, 106);
        /// <summary>
        /// Color is a struct, so this copies TextColor's value at start-up; assigning TextColor
        /// later leaves TextColorActive unchanged.
        /// </summary>
        public static Color TextColorActive = TextColor;
        public static Color TextColorInactive = ChapterTextColor;
        public static Color BackgroundColorActive = Color.FromRgb(235, 235, 235);
        public static Color BarBackgroundColor = Color.White;
        public static Color BarTextColor = Color.Black;
        public static Color BackgroundColorActiveHighlighted = Color.FromRgb(99, 102, 106);
        public static Color BackgroundColorSwitchingProgramHeader = BackgroundColorActiveHighlighted;
        public static Color BackgroundColorTimeCommandHeader = BackgroundColorActive;
        public static Color BackgroundColorDateRangeHeader = BackgroundColorActive;

        public static Color BackgroundColorTimeCommandTableHeader = BackgroundColorActiveHighlighted;

        public static Color BackgroundColorHighlightedRow = Color.FromRgb(218, 218, 218);
        /// <summary>
        /// Also the starting value in the relay indicator's colour mapping.
        /// </summary>
        public static Color BackgroundColorDefault = Color.Transparent;
        public static Color TextColorDefault = Color.Black;
        public static Color BackgroundColorInactive = Color.White;

        public static Color TableDataRowLineColor = Color.Silver;
        public static Color TableHeaderRowLineColor = Color.Black;

        /// <summary>
        /// Built from BackgroundColorInactive, TextColorInactive, BackgroundColorActive and
        /// TextColorActive, which must stay declared above; moved below, the styles would read them
        /// before they are set and get the default Color.
        /// </summary>
        public static Style InactiveButtonStyle = GetInactiveButtonStyle();
        public static Style ActiveButtonStyle = GetActiveButtonStyle();

        public static Color ButtonBorderColorInactive = Color.Black;
        public static Color ButtonBorderColorActive = Color.Black;

        public static Color TimerBackgroundColorConnected = Color.Green;
        public static Color TimerBackgroundColorDisconnected = Color.Red;

        public static Color LanGatewayOnlineColor = Color.Green;
        public static Color LanGatewayOfflineColor = Color.Red;

        public static Color TimerBackgroundColorTemplate = Color.Blue;

        public static Color OptionButtonTypeOne = Color.FromRgb(234, 153, 153);
        public static Color OptionButtonTypeTwo = Color.FromRgb(182, 215, 168);
        public static Color OptionButtonTypeThree = Color.FromRgb(153, 204, 255);

        public static Color TimeCommandOnColor = Color.FromRgb(182, 215, 168);
        public static Color TimeCommandOffColor = Color.FromRgb(255, 132, 132);
        public static Color TimeCommandImpulseColor = Color.FromRgb(241, 167, 56);
        public static Color TimeCommandCycleColor = Color.FromRgb(153, 204, 255);
        public static Color TimeCommandRandomColor = Color.FromRgb(128, 57, 123);

        /// <summary>
        /// White background, inactive text colour, corner radius 5 and height 42; a later change to
        /// those colour fields does not reach the built style.
        /// </summary>
        private static Style GetInactiveButtonStyle()
        {
            var inactiveButton = new Style(typeof(Button))
            {
                Setters = {
                                new Setter { Property = Button.BackgroundColorProperty, Value = BackgroundColorInactive },
                                new Setter { Property = Button.TextColorProperty, Value = TextColorInactive },
                                new Setter { Property = Button.BorderRadiusProperty, Value = 5 },
                                new Setter {
                                    Property = Button.HeightRequestProperty, Value = 42
                                }
                            }
            };
            // Only iOS gets a width request of 200.
            if (Device.RuntimePlatform == "iOS")
            {
                inactiveButton.Setters.Add(new Setter() { Property = Button.WidthRequestProperty, Value = 200 });
            }

            return inactiveButton;
        }

        /// <summary>
        /// Same setters as the inactive style but with the active colours, so the two states differ
        /// only in colour.
        /// </summary>
        private static Style GetActiveButtonStyle()
        {
            var activeButtonStyle = new Style(typeof(Button))
            {
                Setters = {
                                new Setter { Property = Button.BackgroundColorProperty, Value = BackgroundColorActive },
                                new Setter { Property = Button.TextColorProperty, Value = TextColorActive },
                                new Setter { Property = Button.BorderRadiusProperty, Value = 5 },
                                new Setter { Property = Button.HeightRequestProperty, Value = 42 }
                }
            };

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                activeButtonStyle.Setters.Add(new Setter() { Property = Button.WidthRequestProperty, Value = 200 });
            }

            return activeButtonStyle;
        }
    }
}
