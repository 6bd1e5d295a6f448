/*
 * Writes log messages to Android logcat and appends them to a text file. The constructor makes
 * sure the logging folder and log.txt exist, and replaces the file with an empty one once it is
 * larger than 10 MB. It also records whether the file could be set up. Write sends Info, Warning
 * and Error messages to logcat. If setup succeeded, it then appends the message as one line to the
 * file.
 */
using Android.Util;
using Welnodex.V16.Mobile.Interfaces;
using System.IO;
using Welnodex.V16.Core.Interfaces.Common;

[assembly: Xamarin.Forms.Dependency(typeof(Welnodex.V16.Mobile.Droid.Common.LoggerMobile))]
namespace Welnodex.V16.Mobile.Droid.Common
{
    public class LoggerMobile : ILoggerMobile
    {
        private static readonly string TAG = "Welnodex";
        private readonly FileSystemHandler _fileHandler;
        private string _logFilePath;
        /// <summary>
        /// Fixed at construction; when false, Write skips the file for the whole lifetime of the
        /// instance.
        /// </summary>
        private readonly bool _loggerInitialized;
        private readonly string _logFilename = "log.txt";
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes. Size is checked only at construction, so the file
        /// can grow past this while an instance is alive.
        /// </summary>
        private readonly long _maxLogFileSize = 10 * 1024 * 1024; // 10 MB

        public LoggerMobile()
        {
            _fileHandler = new FileSystemHandler();
            _loggerInitialized = this.CheckFolderAndFile();
        }

        private bool CheckFolderAndFile()
        {
            _fileHandler.CreateDirectory(_fileHandler.LoggingFilePath);
            _logFilePath = Path.Combine(_fileHandler.LoggingFilePath, _logFilename);

            using (var file = new Java.IO.File(_logFilePath))
            {
                if (file.Exists())
                {
                    // Rotation discards the old content: an 11 MB file is deleted and recreated
                    // empty rather than trimmed.
                    if (new FileInfo(_logFilePath).Length > _maxLogFileSize)
                    {
                        file.Delete();
                        file.CreateNewFile();
                    }
                }
                else
                    file.CreateNewFile();

                // Reports whether the file exists after the create step; this result becomes
                // _loggerInitialized.
                return file.Exists();
            }
        }

        public void Write(Level level, string message)
        {
            // Other levels, such as Debug, produce no logcat output but are still appended to the
            // file.
            switch (level)
            {
                case Level.Info:
                    Log.Info(LoggerMobile.TAG, message);
                    break;

                case Level.Warning:
                    Log.Warn(LoggerMobile.TAG, message);
                    break;

                case Level.Error:
                    Log.Error(LoggerMobile.TAG, message);
                    break;
            }

            if (_loggerInitialized)
                this.LogToFile(message);
        }

        private void LogToFile(string text)
        {
            using (var file = new Java.IO.File(_logFilePath))
            {
                // Recreates the file if it was removed after construction. If that fails, the
                // error goes to logcat and the message is dropped.
                if (!file.Exists())
                {
                    try
                    {
                        file.CreateNewFile();
                    }
                    catch (Java.IO.IOException ex)
                    {
                        Log.Error(TAG, ex.Message);
                        return;
                    }
                }

                Java.IO.BufferedWriter writer = null;
                try
                {
                    // The true argument opens the FileWriter in append mode, so existing lines are
                    // kept.
                    writer = new Java.IO.BufferedWriter(new Java.IO.FileWriter(file, true));
                    writer.Append(text);
                    writer.NewLine();
                }
                catch (Java.IO.IOException ex)
                {
                    Log.Error(TAG, ex.Message);
                }
                finally
                {
                    // Closing flushes the buffered text; without it, the appended line might never
                    // reach the file.
                    if (writer != null)
                        writer.Close();
                }
            }
        }
    }
}
