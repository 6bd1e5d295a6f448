/*
 * A list cell for one channel's day. Each time it appears, it adds a relay-state layout for the
 * model's channel and date, or refreshes that layout if it already exists. On Android, toggling
 * the model's Expanded property builds or removes a table of time-command rows and resizes the
 * cell to match. Taps on those rows are passed on through Clicked. The table lives in _table
 * between AddTimeCommands and RemoveTimeCommands.
 */
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Controls;
using Welnodex.V16.Mobile.ViewModels.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views.Helper
{
    public partial class ChannelDayViewCell : ViewCell
    {
        private readonly ChannelDayCellViewModel _model;
        public CalendarDayRelaisStateLayout CalendarDayRelaisState;
        /// <summary>
        /// Set by AddTimeCommands and removed from slContainer by RemoveTimeCommands; each
        /// expansion creates a new table.
        /// </summary>
        private TableView _table;

        /// <summary>
        /// Builds the cell for one channel's day. A null model leaves the channel name unset, and
        /// skips the subscription below.
        /// </summary>
        public ChannelDayViewCell(ChannelDayCellViewModel model)
        {
            InitializeComponent();
            if (model != null)
            {
                BindingContext = _model = model;
                lbChannelName.Text = _model.Channel.Name;
            }

            // Expansion is only followed on Android, so on other platforms this cell never adds
            // the time-command table.
            if (Device.RuntimePlatform == Device.Android && _model != null)
                _model.PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Raised with the tapped TimeCommandViewCell as sender, not this cell.
        /// </summary>
        public event System.EventHandler Clicked;


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Errors while building the relay layout are logged and not rethrown, so the cell can
            // still appear.
            try
            {
                ReplaceDurationIndicators();
            }
            catch (System.Exception e)
            {
                Logger.Write(Level.Error,
                    string.Format("{0}->{1}: {2}", "ChannelDayViewCell", nameof(OnAppearing), e));
            }
        }

        private void ReplaceDurationIndicators()
        {
            // The first appearance creates and places the layout; later appearances only recompute
            // DayRelaisState, so a reappearing cell does not stack duplicate layouts.
            if (CalendarDayRelaisState == null)
            {
                CalendarDayRelaisState = new CalendarDayRelaisStateLayout
                {
                    SunriseMinute = _model.SunriseMinute,
                    SunsetMinute = _model.SunsetMinute,
                    DayRelaisState = _model.CalBuilder.RelaisStateForDate(_model.Channel.ChannelIdWithOffset, _model.Date)
                };
                // Placed 1 unit in from the left and sized to the parent's full width and height.
                rlContainer.Children.Add(CalendarDayRelaisState,
                    Constraint.Constant(1),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
            else
            {
                CalendarDayRelaisState.DayRelaisState = _model.CalBuilder.RelaisStateForDate(_model.Channel.ChannelIdWithOffset, _model.Date);
            }
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; only Expanded adds or removes the rows.
            if (e.PropertyName == ChannelDayCellViewModel.ExpandedProperty.PropertyName)
                if (_model.Expanded)
                    AddTimeCommands();
                else
                    RemoveTimeCommands();
        }

        private void AddTimeCommands()
        {
            _table = new TableView
            {
                BackgroundColor = new Color(255, 255, 255, 0.5)
            };
            TableSection section = new TableSection()
            {
                Title = null
            };
            _table.RowHeight = 40;
            _table.HasUnevenRows = false;
            _table.TranslationY = -3;
            _table.Root.Add(section);
            slContainer.Children.Add(_table);
            double height = 0;
            // Each command counts 42 toward the height, a 40 row height plus margin. For example,
            // three commands give 3 × 42 + 50 = 176, and collapsing sets the height back to 50.
            foreach (ITimeCommand command in _model.TimeCommands)
            {
                var commandViewCell = new TimeCommandViewCell(command);
                commandViewCell.Clicked += OnTimeCommandTapped;
                // Rows go into the single section added above.
                _table.Root.ElementAt(0).Add(commandViewCell);
                height += 42;
            }

            Height = height + 50;
        }

        private void OnTimeCommandTapped(object sender, System.EventArgs e)
        {
            // Forwards the row's own sender, so listeners get the tapped command cell.
            Clicked?.Invoke(sender, e);
        }

        private void RemoveTimeCommands()
        {
            slContainer.Children.Remove(_table);
            Height = 50;
        }
    }
}
