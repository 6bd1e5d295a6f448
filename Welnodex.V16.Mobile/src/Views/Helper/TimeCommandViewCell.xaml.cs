/*
 * Shows one time command as a list cell and reports taps on it through the Clicked event. The
 * constructor stores the command, builds the XAML controls and then fills them; filling passes the
 * command to the indicator view, sets a translated label and reveals cycle, sun or moon icons.
 */
using System;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views.Helper
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeCommandViewCell : ViewCell
    {
        #region Properties

        public ITimeCommand TimeCommand;

        #endregion

        #region Constructor

        public TimeCommandViewCell(ITimeCommand timeCommand)
        {
            TimeCommand = timeCommand;

            // Must run before the update, which writes to the controls created here.
            InitializeComponent();

            UpdateTimeCommandCellViewContent();
        }

        #endregion

        #region Event

        public event EventHandler Clicked;

        #endregion

        #region Methods

        public void UpdateTimeCommandCellViewContent()
        {
            TimeCommandIndicatorContentView.TimeCommand = TimeCommand;

            // A null command still reaches the indicator view; the label and icons keep their XAML
            // state.
            if (TimeCommand == null)
            {
                return;
            }

            lbText.Text = NameByType(TimeCommand.Type);

            if (TimeCommand.Type == CommandType.Cycle)
            {
                imgCycle.IsVisible = true;
            }

            // This check is independent of the type check, so a cycle command can also show a sun
            // or moon icon.
            if (TimeCommand.TimeType == TimeType.Sun)
            {
                imgSun.IsVisible = true;
            }

            if (TimeCommand.TimeType == TimeType.Moon)
            {
                imgMoon.IsVisible = true;
            }
        }

        #endregion

        #region Helper

        string NameByType(CommandType type)
        {
            switch (type)
            {
                case CommandType.On:
                    return Localisation.Translate("on");

                case CommandType.Off:
                    return Localisation.Translate("off");

                case CommandType.Impulse:
                    return Localisation.Translate("impulse");

                case CommandType.Cycle:
                    return Localisation.Translate("cycle");

                case CommandType.RandomOn:
                    return Localisation.Translate("randomOn");

                case CommandType.RandomOff:
                    return Localisation.Translate("randomOff");

                // Any type without a case gets an empty label.
                default:
                    return "";
            }
        }

        void OnTappedCell(object sender, EventArgs e)
        {
            // Does nothing when no handler is attached; the tap's event args pass through
            // unchanged.
            Clicked?.Invoke(this, e);
        }

        #endregion
    }
}
