// Stand-in for MR.Gestures: the gesture-aware views and event data this app uses. Nothing recognises
// touches off-device, so the gesture events are raised by no one here.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    /// <summary>
    /// Data of a gesture.
    /// </summary>
    public class BaseGestureEventArgs : EventArgs
    {
        /// <summary>
        /// The centre of the touches.
        /// </summary>
        public Point Center { get; set; }
    }

    /// <summary>
    /// Data of a pinch.
    /// </summary>
    public class PinchEventArgs : BaseGestureEventArgs
    {
        /// <summary>The scale since the pinch began.</summary>
        public double TotalScale { get; set; }

        /// <summary>The horizontal scale since the pinch began.</summary>
        public double TotalScaleX { get; set; }

        /// <summary>The vertical scale since the pinch began.</summary>
        public double TotalScaleY { get; set; }
    }

    /// <summary>
    /// Data of a pan.
    /// </summary>
    public class PanEventArgs : BaseGestureEventArgs
    {
        /// <summary>The distance since the pan began.</summary>
        public Point TotalDistance { get; set; }

        /// <summary>The distance since the last pan event.</summary>
        public Point DeltaDistance { get; set; }
    }

    /// <summary>
    /// A content view that recognises gestures.
    /// </summary>
    public class ContentView : Xamarin.Forms.ContentView
    {
    }

    /// <summary>
    /// A stack layout that recognises gestures.
    /// </summary>
    public class StackLayout : Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// Raised while two fingers pinch.
        /// </summary>
        public event EventHandler<PinchEventArgs> Pinching;

        /// <summary>
        /// Raised while a finger pans.
        /// </summary>
        public event EventHandler<PanEventArgs> Panning;
    }
}

namespace MR.Gestures.Android
{
    /// <summary>
    /// Settings of MR.Gestures.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The licence key.
        /// </summary>
        public static string LicenseKey { get; set; }
    }
}
