using Android.OS;
using Android.Content;
using Android.Provider;
using Android.Net;
using Android.Database;

using System.Threading.Tasks;
using System.IO;

using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.EmailAttachmentFileHandler))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class EmailAttachmentFileHandler : IEmailAttachmentHandler
    {
        #region IEmailAttachmentHandler implementation      // -------------------------------

        public async Task<string> OpenEmailAttachment(string filePath)
        {
            string readString = "";
            var contentResoler = MainActivity.Context.ContentResolver;

            if (filePath.StartsWith("file://"))       // Converted File-Path
            {
                // The extension check is case-sensitive, so a name ending in ".XML" is not read.
                if (filePath.EndsWith(".tsml") || filePath.EndsWith(".xml"))    // File reader only supports tsml and xml files
                {
                    Logger.Write(Level.Debug, "File extension is supported");

                    // If GetPath yields null, File.OpenRead throws ArgumentNullException and the
                    // exception reaches the caller.
                    using (var fs = File.OpenRead(GetPath(MainActivity.Context, Uri.Parse(filePath))))
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        readString = await reader.ReadToEndAsync();
                    }
                }
            }

            // A separate if rather than else: the two prefixes exclude each other, so at most one
            // branch runs.
            if (filePath.StartsWith("content://"))    // Original File-URI
            {
                Logger.Write(Level.Debug, "File content is supported");
                // This route has no extension filter; whatever the resolver opens is read as text.
                using (Stream stream = contentResoler.OpenInputStream(Uri.Parse(filePath)))
                using (StreamReader reader = new StreamReader(stream))
                {
                    readString = await reader.ReadToEndAsync();
                }
            }

            return readString;
        }

        /// <summary>
        /// Returns the full path of the written file, e.g. "&lt;Downloads&gt;/report.tsml" for
        /// fileName "report.tsml". File.CreateText overwrites an existing file of the same name.
        /// </summary>
        public async Task<string> SaveEmailAttachment(string fileName, string fileContents)
        {
            var documentsPath = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).Path;
            var filePath = Path.Combine(documentsPath, fileName);
            using (StreamWriter outputFile = File.CreateText(filePath))
            {
                await outputFile.WriteAsync(fileContents);
            }
            return filePath;
        }

        #endregion      // -----------------------------------------------------------------

        #region FileUtils - URI-Path

        /// <summary>
        /// Resolves a URI to a filesystem path, or null. On API 19 and above, document URIs are
        /// dispatched by provider authority. Other content URIs go straight to the _data column,
        /// and file URIs return their path component.
        /// </summary>
        public static string GetPath(Context context, Uri uri)
        {
            if ((int)Build.VERSION.SdkInt >= 19 && DocumentsContract.IsDocumentUri(context, uri))
            {
                if (IsExternalStorageDocument(uri))
                {
                    var docId = DocumentsContract.GetDocumentId(uri);
                    // Document ids have the form "type:rest". For example,
                    // "primary:Download/a.tsml" gives type "primary" and split[1]
                    // "Download/a.tsml".
                    var split = docId.Split(':');
                    var type = split[0];

                    // Only the primary volume is mapped; any other volume type falls through to
                    // the final return null.
                    if ("primary" == type.ToLower())
                        return Environment.ExternalStorageDirectory + "/" + split[1];
                }
                else if (IsDownloadsDocument(uri))
                {
                    var id = DocumentsContract.GetDocumentId(uri);
                    // The downloads document id is parsed as a numeric row id, so a non-numeric id
                    // makes long.Parse throw FormatException.
                    var contentUri = ContentUris.WithAppendedId(Uri.Parse("content://downloads/public_downloads"), long.Parse(id));
                    return GetDataColumn(context, contentUri, null, null);
                }
                else if (IsMediaDocument(uri))
                {
                    var docId = DocumentsContract.GetDocumentId(uri);
                    var split = docId.Split(':');
                    var type = split[0];
                    // Stays null for any type other than image, video or audio, and is passed on
                    // as null to GetDataColumn.
                    Uri contentUri = null;
                    if ("image" == type)
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video" == type)
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio" == type)
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }
                    // Selects the single media row whose _id equals the part of the document id
                    // after the colon.
                    var selection = "_id=?";
                    var selectionArgs = new string[] { split[1] };
                    return GetDataColumn(context, contentUri, selection, selectionArgs);
                }
            } // MediaStore (and general)
            else if ("content" == uri.Scheme.ToLower())
            {
                return GetDataColumn(context, uri, null, null);
            }
            // File
            else if ("file" == uri.Scheme.ToLower())
            {
                return uri.Path;
            }

            return null;
        }

        /// <summary>
        /// Returns the _data value of the first row the query yields, or null when the cursor is
        /// null or empty. The cursor is closed on every path, including exceptions.
        /// </summary>
        public static string GetDataColumn(Context context, Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null; string _data = "_data";
            string[] projection = { _data };
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    // Throws if the provider's result has no _data column.
                    int column_index = cursor.GetColumnIndexOrThrow(_data);
                    return cursor.GetString(column_index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        private static bool IsExternalStorageDocument(Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        private static bool IsDownloadsDocument(Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        private static bool IsMediaDocument(Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        #endregion
    }
}
