// Stand-in for Xamarin.Essentials (the members this app calls; Platform.Init lives in the Mono.Android
// stand-in). Files live in the user's home: the cache in "cache", shared files are copied to "outbox".
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's folders.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// The cache folder, "cache" in the user's home, created when missing.
        /// </summary>
        public static string CacheDirectory => HomeFolder("cache");

        internal static string HomeFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), name)).FullName;
        }
    }

    /// <summary>
    /// Shares files with other apps.
    /// </summary>
    public static class Share
    {
        /// <summary>
        /// Shares the file: copies it to the folder "outbox" in the user's home and names the copy on the console.
        /// </summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            var target = Path.Combine(FileSystem.HomeFolder("outbox"), Path.GetFileName(request.File.FullPath));
            File.Copy(request.File.FullPath, target, true);
            Console.WriteLine($"[Share] {request.Title}: {target}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A file to share.
    /// </summary>
    public class ShareFile
    {
        /// <summary>
        /// The file at the path.
        /// </summary>
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        /// <summary>
        /// The file's path.
        /// </summary>
        public string FullPath { get; }
    }

    /// <summary>
    /// A request to share a file.
    /// </summary>
    public class ShareFileRequest
    {
        /// <summary>
        /// The title of the share dialog.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The file shared.
        /// </summary>
        public ShareFile File { get; set; }

        /// <summary>
        /// Where a share popover is anchored, on platforms that show one.
        /// </summary>
        public Rectangle PresentationSourceBounds { get; set; }
    }

    /// <summary>
    /// The answer to a permission check.
    /// </summary>
    public enum PermissionStatus
    {
        Granted
    }

    /// <summary>
    /// Runtime permissions; on this machine every permission is granted.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Whether the permission is granted: it is.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePlatformPermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// Asks for the permission: it is granted.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePlatformPermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// Whether to explain the permission before asking: never, as it is granted.
        /// </summary>
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePlatformPermission, new()
        {
            return false;
        }

        /// <summary>
        /// A permission made of Android permissions.
        /// </summary>
        public class BasePlatformPermission
        {
            /// <summary>
            /// The Android permissions needed, and whether each is asked for at run time.
            /// </summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];
        }
    }

    /// <summary>
    /// The main thread.
    /// </summary>
    public static class MainThread
    {
        /// <summary>
        /// Runs the action on the main thread, through Xamarin.Forms.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Runs the function on the main thread and hands on its result, through Xamarin.Forms.
        /// </summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(funcTask);
        }
    }
}
