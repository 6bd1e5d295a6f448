/*
 * Shows a chart from ChartPageViewModel that the user can zoom by pinching and move by panning,
 * with a collapsible settings panel and a channel picker. Gesture handlers give the view model the
 * drawing area's size and its margin-free dimensions; the model zooms or pans, and UpdateView
 * swaps the model's ChartImageSource into stkView on the main thread. IsDrawing works as a gate:
 * each handled gesture sets it and UpdateView clears it once the new chart is placed, so gestures
 * arriving in between are dropped.
 */
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GrPoint = NGraphics.Point;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Core.Interfaces.Helper;

namespace Welnodex.V16.Mobile.Views
{
    public partial class ChartPageView : BaseContentPage
    {
        #region Members

        private readonly ChartPageViewModel _model;

        #endregion
        #region Porperties

        /// <summary>
        /// InitChannels iterates this array, so the view model must supply a non-null one.
        /// </summary>
        private string[] ChannelNames => ((ChartPageViewModel)BindingContext).ChannelNames;

        #endregion

        public ChartPageView(ChartPageViewModel model)
        {
            // The XAML controls must exist before InitForm fills the picker and resizes the
            // settings panel.
            InitializeComponent();
            BindingContext = _model = model;
            PageName = Localisation.Translate("charts");
            InitForm();
        }

        private void InitForm()
        {
            InitChannels();
            ShowSettings();
        }

        private void InitChannels()
        {
            // Clearing first keeps repeated calls from duplicating entries, and the selected index
            // is updated only after the items exist.
            pkrChannels.Items.Clear();

            foreach (var channelName in ChannelNames)
            {
                pkrChannels.Items.Add(channelName);
            }

            ((ChartPageViewModel)BindingContext).UpdateSelectedChannelIndex();
        }

        private void OnPinching(object sender, MR.Gestures.PinchEventArgs e)
        {
            if (_model.IsDrawing) return;
            _model.IsDrawing = true;
            (BindingContext as ChartPageViewModel).ControlSize = SizeOfControl(stkView);
            // A total scale above 1 zooms in around the chart centre; exactly 1 or less zooms out,
            // without a centre.
            if (e.TotalScale > 1.0D)
            { 
                (BindingContext as ChartPageViewModel).ZoomIn(CenterOfChart(), new Xamarin.Forms.Point(GetChartWidthWithoutMargin(), GetChartHeightWithoutMargin()), e.TotalScaleX, e.TotalScaleY);
            }
            else
            {
                (BindingContext as ChartPageViewModel).ZoomOut(new Xamarin.Forms.Point(GetChartWidthWithoutMargin(), GetChartHeightWithoutMargin()), e.TotalScaleX, e.TotalScaleY);
            }
            UpdateView();
        }

        private void OnPanning(object sender, MR.Gestures.PanEventArgs e)
        {
            // An empty total distance means no movement, so nothing is drawn.
            if (e.TotalDistance.IsEmpty || _model.IsDrawing) return;
            _model.IsDrawing = true;
            (BindingContext as ChartPageViewModel).ControlSize = SizeOfControl(stkView);
            // The start point is the centre minus this step's delta; MoveChart uses only their
            // difference. Centre (200,100) with delta (10,-5) gives start (190,105) and end
            // (200,100).
            MoveChart(new Xamarin.Forms.Point((e.Center.X - e.DeltaDistance.X), (e.Center.Y - e.DeltaDistance.Y)), e.Center);
        }

        private Point CenterOfChart()
        {
            // The centre is measured within the area left after margins.
            var centerX = GetChartWidthWithoutMargin() / 2;
            var centerY = GetChartHeightWithoutMargin() / 2;

            return new Xamarin.Forms.Point(centerX, centerY);
        }

        private void UpdateView()
            => Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                stkView.Children.Clear();
                var gridView = new MR.Gestures.ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = ((ChartPageViewModel)BindingContext).ChartImageSource,
                };
                stkView.Children.Add(gridView);
                _model.IsDrawing = false;
            });

        private void DrawGraphClicked(object sender, EventArgs e)
        {
            _model.IsDrawing = false;
            HideSettings();
            UpdateView();
        }

        private void CloseFormularClicked(object sender, EventArgs e)
            => EventCloseCurrentPage(null);

        private void OptionsAreaTapped(object sender, EventArgs e)
        {
            if (svSettings.IsVisible)
            {
                HideSettings();
            }
            else
            {
                ShowSettings();
            }
        }

        private void ShowSettings()
        {
            imgArrow.Source = ImageHelper.SOURCE_TABLE_ARROW_UP;

            // Height is -1 before layout. A container under 350 gets the panel 50 less than its
            // height, so 300 gives 250; -1 or 400 gives 350.
            if (stkContainer.Height != -1 && stkContainer.Height < 350)
            {
                svSettings.HeightRequest = stkContainer.Height - 50;
            }
            else
            {
                svSettings.HeightRequest = 350;
            }

            svSettings.IsVisible = true;
        }

        private void HideSettings()
        {
            imgArrow.Source = ImageHelper.SOURCE_TABLE_ARROW_DOWN;
            // Zero height and hidden together collapse the panel fully.
            svSettings.HeightRequest = 0;
            svSettings.IsVisible = false;
        }

        private double GetChartWidthWithoutMargin()
        { 
            var margin = (BindingContext as ChartPageViewModel).ChartMargin;
            return stkView.Width - margin.Right - margin.Left;
        }

        private double GetChartHeightWithoutMargin()
        {
            var margin = (BindingContext as ChartPageViewModel).ChartMargin;
            return stkView.Height - margin.Top - margin.Bottom;
        }

        private GrPoint SizeOfControl(MR.Gestures.StackLayout stkView) 
        {  
            // Carries the layout's width and height in an NGraphics point for the view model.
            return new GrPoint(stkView.Width, stkView.Height);
        }

        private void MoveChart (Point startPoint, Point endPoint)
        {
            // The gesture's offset is re-anchored at the chart centre. Start (190,105) and end
            // (200,100) give delta (-10,5); with centre (200,100) the end becomes (210,95), and
            // SetPan receives that end and the centre.
            var delta = new Point((startPoint.X - endPoint.X), (startPoint.Y - endPoint.Y));
            startPoint = CenterOfChart();
            endPoint.X = startPoint.X - delta.X;
            endPoint.Y = startPoint.Y - delta.Y;

            (BindingContext as ChartPageViewModel).SetPan(endPoint, startPoint);
            UpdateView();
        }
    }
}
