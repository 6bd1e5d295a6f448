// Stand-in for Mono.Android and Google Material: Android.Manifest, Android.Resource, Android.Graphics,
// Android.Views, Android.Widget and the Snackbar. Nothing is drawn: toasts and snackbars are written
// to the console, text is measured with an average glyph width.
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android
{
    /// <summary>
    /// Names from the app manifest.
    /// </summary>
    public static class Manifest
    {
        /// <summary>
        /// Permission names.
        /// </summary>
        public static class Permission
        {
            /// <summary>Approximate location.</summary>
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";

            /// <summary>Precise location.</summary>
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";

            /// <summary>Reading the shared storage.</summary>
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";

            /// <summary>Writing the shared storage.</summary>
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";

            /// <summary>Scanning for Bluetooth devices.</summary>
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";

            /// <summary>Connecting to Bluetooth devices.</summary>
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }

    /// <summary>
    /// The system's resource ids.
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// View ids.
        /// </summary>
        public static class Id
        {
            /// <summary>The content view of a window.</summary>
            public const int Content = 16908290;
        }
    }
}

namespace Android.Graphics
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        private readonly int _argb;

        private Color(int argb)
        {
            _argb = argb;
        }

        /// <summary>Black.</summary>
        public static Color Black => new Color(unchecked((int)0xFF000000));

        /// <summary>Dark grey.</summary>
        public static Color DarkGray => new Color(unchecked((int)0xFF444444));

        /// <summary>Transparent.</summary>
        public static Color Transparent => new Color(0);

        /// <summary>
        /// An opaque colour from its red, green and blue parts (0-255).
        /// </summary>
        public static Color Rgb(int red, int green, int blue)
        {
            return Argb(255, red, green, blue);
        }

        /// <summary>
        /// A colour from its alpha, red, green and blue parts (0-255).
        /// </summary>
        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | blue & 255);
        }

        /// <summary>
        /// A colour from "#RRGGBB" or "#AARRGGBB".
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var argb = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            return new Color(unchecked((int)(colorString.Length == 7 ? argb | 0xFF000000 : argb)));
        }
    }

    /// <summary>
    /// A rectangle in pixels.
    /// </summary>
    public class Rect : Java.Lang.Object
    {
        /// <summary>The left edge.</summary>
        public int Left { get; set; }

        /// <summary>The top edge.</summary>
        public int Top { get; set; }

        /// <summary>The right edge.</summary>
        public int Right { get; set; }

        /// <summary>The bottom edge.</summary>
        public int Bottom { get; set; }

        /// <summary>
        /// The width.
        /// </summary>
        public int Width()
        {
            return Right - Left;
        }
    }

    /// <summary>
    /// How text is drawn.
    /// </summary>
    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// The text size in pixels.
        /// </summary>
        public float TextSize { get; set; }

        /// <summary>
        /// The bounds of the text from start to end, with an average glyph 0.55 times the text size wide.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Left = 0;
            bounds.Top = (int)-TextSize;
            bounds.Right = (int)Math.Ceiling((end - start) * TextSize * 0.55f);
            bounds.Bottom = 0;
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// A view; nothing is drawn.
    /// </summary>
    public class View : Java.Lang.Object
    {
        /// <summary>
        /// Creates the view in the context.
        /// </summary>
        public View(Context context)
        {
        }

        /// <summary>
        /// The view with the id in this view's tree: this view, as nothing is laid out inside it.
        /// </summary>
        public View FindViewById(int id)
        {
            return this;
        }
    }

    /// <summary>
    /// An activity's window.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// The window's top view.
        /// </summary>
        public View DecorView { get; } = new View(null);
    }
}

namespace Android.Widget
{
    /// <summary>
    /// A text view.
    /// </summary>
    public class TextView : View
    {
        /// <summary>
        /// Creates the view with the default text size of 14 sp.
        /// </summary>
        public TextView(Context context) : base(context)
        {
            SetTextSize(ComplexUnitType.Sp, 14);
        }

        /// <summary>
        /// How the text is drawn.
        /// </summary>
        public Paint Paint { get; } = new Paint();

        /// <summary>
        /// Sets the text size.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            var metrics = new DisplayMetrics();
            Paint.TextSize = size * (unit == ComplexUnitType.Sp ? metrics.ScaledDensity : metrics.Density);
        }

        /// <summary>
        /// Sets the text colour; nothing is drawn.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        /// <summary>
        /// Sets the background colour; nothing is drawn.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
        }
    }

    /// <summary>
    /// How long a toast shows.
    /// </summary>
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// A short message, written to the console as "[Toast] text".
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Makes a toast with the text.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        /// <summary>
        /// Shows the toast.
        /// </summary>
        public void Show()
        {
            Console.WriteLine($"[Toast] {_text}");
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>
    /// A message bar with an action, written to the console as "[Snackbar] text [action]".
    /// </summary>
    public class Snackbar : Java.Lang.Object
    {
        /// <summary>Shows the bar for a long time.</summary>
        public const int LengthLong = 0;

        private readonly string _text;
        private string _action;

        private Snackbar(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Makes a bar with the text.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration)
        {
            return new Snackbar(text);
        }

        /// <summary>
        /// Adds the action button.
        /// </summary>
        public Snackbar SetAction(string text, Action<View> listener)
        {
            _action = text;
            return this;
        }

        /// <summary>
        /// Sets the action's colour; nothing is drawn.
        /// </summary>
        public Snackbar SetActionTextColor(Color color)
        {
            return this;
        }

        /// <summary>
        /// Shows the bar.
        /// </summary>
        public void Show()
        {
            Console.WriteLine($"[Snackbar] {_text}" + (_action == null ? string.Empty : $" [{_action}]"));
        }
    }
}
