// Stand-in for Mono.Android: Android.Net, Android.Net.Wifi, Android.Locations, Android.Provider and Android.Database.
using System;
using Android.Content;

namespace Android.Net
{
    /// <summary>
    /// A URI, kept as written.
    /// </summary>
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The scheme, e.g. "file".
        /// </summary>
        public string Scheme => Parsed?.Scheme;

        /// <summary>
        /// The authority, e.g. the host.
        /// </summary>
        public string Authority => Parsed?.Authority;

        /// <summary>
        /// The decoded path.
        /// </summary>
        public string Path => Parsed == null ? null : System.Uri.UnescapeDataString(Parsed.AbsolutePath);

        private System.Uri Parsed => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri : null;

        /// <summary>
        /// The URI of the text.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>
        /// The file URI of the file.
        /// </summary>
        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        /// <summary>
        /// The URI "scheme:ssp#fragment".
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri($"{scheme}:{ssp}" + (fragment == null ? string.Empty : $"#{fragment}"));
        }

        /// <summary>
        /// The URI as written.
        /// </summary>
        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Android.Net.Wifi
{
    /// <summary>
    /// The Wi-Fi service.
    /// </summary>
    public class WifiManager : Java.Lang.Object
    {
        /// <summary>
        /// A lock that keeps multicast packets coming.
        /// </summary>
        public MulticastLock CreateMulticastLock(string tag)
        {
            return new MulticastLock();
        }

        /// <summary>
        /// A multicast lock; off-device multicast packets come without one.
        /// </summary>
        public class MulticastLock : Java.Lang.Object
        {
            /// <summary>
            /// Takes the lock.
            /// </summary>
            public void Acquire()
            {
            }

            /// <summary>
            /// Gives the lock back.
            /// </summary>
            public void Release()
            {
            }
        }
    }
}

namespace Android.Locations
{
    /// <summary>
    /// The location service.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        /// <summary>The GPS provider's name.</summary>
        public const string GpsProvider = "gps";

        /// <summary>
        /// Whether the provider is on: GPS is when the environment variable GPS_POSITION
        /// ("latitude,longitude") gives this machine a position.
        /// </summary>
        public bool IsProviderEnabled(string provider)
        {
            return provider == GpsProvider && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GPS_POSITION"));
        }
    }
}

namespace Android.Provider
{
    /// <summary>
    /// URIs of document providers.
    /// </summary>
    public static class DocumentsContract
    {
        private const string DocumentPath = "/document/";

        /// <summary>
        /// Whether the URI names a document: content://(authority)/document/(id).
        /// </summary>
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            return uri.Scheme == "content" && uri.Path.StartsWith(DocumentPath);
        }

        /// <summary>
        /// The document id of a document URI.
        /// </summary>
        public static string GetDocumentId(Android.Net.Uri uri)
        {
            return uri.Path.Substring(DocumentPath.Length);
        }
    }

    /// <summary>
    /// URIs of the media store.
    /// </summary>
    public static class MediaStore
    {
        /// <summary>Images.</summary>
        public static class Images
        {
            /// <summary>Image files.</summary>
            public static class Media
            {
                /// <summary>The images in the shared storage.</summary>
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }

        /// <summary>Videos.</summary>
        public static class Video
        {
            /// <summary>Video files.</summary>
            public static class Media
            {
                /// <summary>The videos in the shared storage.</summary>
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        /// <summary>Audio.</summary>
        public static class Audio
        {
            /// <summary>Audio files.</summary>
            public static class Media
            {
                /// <summary>The audio files in the shared storage.</summary>
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }

    /// <summary>
    /// Actions of the settings app.
    /// </summary>
    public static class Settings
    {
        /// <summary>Shows the app's details.</summary>
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        /// <summary>Shows the location settings.</summary>
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Database
{
    /// <summary>
    /// Rows returned by a content provider.
    /// </summary>
    public interface ICursor
    {
        /// <summary>
        /// Moves to the first row; false when there is none.
        /// </summary>
        bool MoveToFirst();

        /// <summary>
        /// The index of the named column.
        /// </summary>
        int GetColumnIndexOrThrow(string columnName);

        /// <summary>
        /// The text in the column of the current row.
        /// </summary>
        string GetString(int columnIndex);

        /// <summary>
        /// Releases the rows.
        /// </summary>
        void Close();
    }
}
