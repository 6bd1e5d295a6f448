/*
 * Shares a file with other apps through the Android chooser. Show copies the source file to the
 * target path, and returns false if the copy fails or the result is missing. It then picks a MIME
 * type from the extension and starts an ACTION_SEND chooser carrying the file URI, subject and
 * text. GetTempPath returns the app's external cache directory.
 */
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Interfaces;

namespace Welnodex.V16.Mobile.Droid.Common
{
    public class Share : IShareMobile, IShare
    {
        private readonly Context _context;

        public Share()
        {
            _context = global::Android.App.Application.Context;
        }

        #region IShare implementation

        public async Task<bool> Show(string subject, string message, string source, string targetPath)
        {
            // The copy step returns "" on IO or access errors. File.Exists("") is false, so that
            // case returns false.
            var file = CopyFileToUsableFolder(source, targetPath);
            if (!File.Exists(file) || file.Equals(string.Empty))
            {
                return false;
            }

            // The extension is the text after the last dot, lower-cased, e.g. "Report.PDF" gives
            // "pdf". Unknown extensions fall back to application/octet-stream.
            var ext = file.Substring(file.LastIndexOf(".") + 1).ToLower();
            var type = string.Empty;
            switch (ext)
            {
                case "pdf":
                    type = "application/pdf";
                    break;
                case "png":
                    type = "image/png";
                    break;
                case "csv":
                    type = "text/csv";
                    break;
                case "tsml":
                    type = "application/xml";
                    break;
                default:
                    type = "application/octet-stream";
                    break;
            }

            // Create Content-Send-Stream
            var intent = new Intent(Intent.ActionSend);
            intent.SetType(type);
            var sharedFile = new Java.IO.File(file);
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(sharedFile.AbsoluteFile));

            // Add Description-Text
            intent.PutExtra(Intent.ExtraText, message ?? string.Empty);
            intent.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);

            // Create Content-Share-Intent
            var chooserIntent = Intent.CreateChooser(intent, subject ?? string.Empty);
            // SetFlags replaces the whole flag set, so after the next line only NewTask is set.
            // NewTask is required when starting an activity from the application context.
            chooserIntent.SetFlags(ActivityFlags.ClearTop);
            chooserIntent.SetFlags(ActivityFlags.NewTask);
            _context.StartActivity(chooserIntent);

            // Returns true once the chooser is launched, not once the user has actually shared
            // anything.
            return await Task.FromResult(true);
        }

        public string GetTempPath()
        {
            return _context.ExternalCacheDir.AbsolutePath;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies only when source and target differ, overwriting any existing target. Returns the
        /// target path, or "" on IO or access errors; other exceptions propagate.
        /// </summary>
        private string CopyFileToUsableFolder(string filename, string targetPath)
        {
            try
            {
                if (filename != targetPath)
                {
                    File.Copy(filename, targetPath, true);
                }
            }
            catch (IOException)
            {
                return string.Empty;
            }
            catch (System.UnauthorizedAccessException)
            {
                return string.Empty;
            }

            return targetPath;
        }

        #endregion
    }
}
