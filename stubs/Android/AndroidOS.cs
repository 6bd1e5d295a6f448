// Stand-in for Mono.Android: Android.OS, Android.Runtime and Android.Util, and the main thread's message queue.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Saved instance state; nothing is saved off-device.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>
    /// Persistent instance state; nothing is saved off-device.
    /// </summary>
    public class PersistableBundle : Java.Lang.Object
    {
    }

    /// <summary>
    /// An object that can go into an intent's extras.
    /// </summary>
    public interface IParcelable
    {
    }

    /// <summary>
    /// Android API levels.
    /// </summary>
    public enum BuildVersionCodes
    {
        R = 30,
        Tiramisu = 33
    }

    /// <summary>
    /// The build of the system.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// The system version.
        /// </summary>
        public static class VERSION
        {
            /// <summary>
            /// The stand-in phone runs Android 13.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>
    /// The shared storage: the folder "sdcard" in the user's home.
    /// </summary>
    public static class Environment
    {
        /// <summary>
        /// The public downloads folder's name.
        /// </summary>
        public const string DirectoryDownloads = "Download";

        /// <summary>
        /// The root of the shared storage.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "sdcard"));

        /// <summary>
        /// A public folder of the shared storage, created when missing.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var folder = new Java.IO.File(System.IO.Path.Combine(ExternalStorageDirectory.Path, type));
            folder.Mkdirs();
            return folder;
        }
    }

    /// <summary>
    /// Development checks of the runtime; none run off-device.
    /// </summary>
    public static class StrictMode
    {
        /// <summary>
        /// Sets the checks of the process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        /// <summary>
        /// Process-wide checks.
        /// </summary>
        public sealed class VmPolicy
        {
            /// <summary>
            /// Builds a policy.
            /// </summary>
            public sealed class Builder
            {
                /// <summary>
                /// The policy built.
                /// </summary>
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }

    /// <summary>
    /// The main (UI) thread's message queue. Work posted from any thread waits here until the thread
    /// that pumps the queue runs it; that thread is the main thread and gets this looper as its
    /// SynchronizationContext, so awaits started on it resume on it.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        /// <summary>
        /// The main thread's looper.
        /// </summary>
        public static Looper MainLooper { get; } = new Looper();

        /// <summary>
        /// Queues work for the main thread.
        /// </summary>
        public void Post(Action action)
        {
            _queue.Add(action);
        }

        /// <summary>
        /// Queues a continuation for the main thread.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            Post(() => callback(state));
        }

        /// <summary>
        /// On the calling thread, which becomes the main thread, runs the next queued work, waiting
        /// up to the timeout for some; false when none came. Exceptions of the work are passed on.
        /// </summary>
        public bool RunNext(TimeSpan timeout)
        {
            SetSynchronizationContext(this);
            if (!_queue.TryTake(out var action, timeout))
            {
                return false;
            }

            action();
            return true;
        }

        /// <summary>
        /// Runs queued work, including work queued meanwhile, until the queue is empty.
        /// </summary>
        public void RunPending()
        {
            while (RunNext(TimeSpan.Zero))
            {
            }
        }
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// The runtime's hooks.
    /// </summary>
    public static class AndroidEnvironment
    {
        /// <summary>
        /// Raised for unhandled Java exceptions; there are none off-device.
        /// </summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    /// <summary>
    /// An unhandled Java exception.
    /// </summary>
    public class RaiseThrowableEventArgs : EventArgs
    {
        /// <summary>
        /// The exception.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Set by a handler that dealt with it.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Fixes up resource ids of referenced libraries; the ids here are already final.
    /// </summary>
    public static class ResourceIdManager
    {
        /// <summary>
        /// Updates the resource ids.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Logcat, written to the standard error stream as "D/tag: message".
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Writes a debug line.
        /// </summary>
        public static int Debug(string tag, string message) => Write("D", tag, message);

        /// <summary>
        /// Writes an info line.
        /// </summary>
        public static int Info(string tag, string message) => Write("I", tag, message);

        /// <summary>
        /// Writes a warning line.
        /// </summary>
        public static int Warn(string tag, string message) => Write("W", tag, message);

        /// <summary>
        /// Writes an error line.
        /// </summary>
        public static int Error(string tag, string message) => Write("E", tag, message);

        private static int Write(string priority, string tag, string message)
        {
            var line = $"{priority}/{tag}: {message}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    /// <summary>
    /// Units of a dimension.
    /// </summary>
    public enum ComplexUnitType
    {
        Dip = 1,
        Sp = 2
    }

    /// <summary>
    /// The stand-in phone's screen: 1080 x 1920 pixels at 420 dpi.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Pixels per density-independent pixel.
        /// </summary>
        public float Density => 420f / 160f;

        /// <summary>
        /// Pixels per scaled pixel, at the default font scale.
        /// </summary>
        public float ScaledDensity => Density;

        public int WidthPixels => 1080;

        public int HeightPixels => 1920;

        public float Xdpi => 420f;

        public float Ydpi => 420f;
    }
}
