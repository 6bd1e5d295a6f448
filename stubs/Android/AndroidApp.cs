// Stand-in for Mono.Android: Android.App and Android.Content. Activities run in one task on the main
// thread's looper (Android.OS.Looper.MainLooper), as Android's activity manager would run them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Locations;
using Android.Net.Wifi;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Declares an activity of the app.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>
        /// The title shown for the activity.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The icon resource.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// The theme resource.
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// Whether the activity is finished as soon as another one starts over it.
        /// </summary>
        public bool NoHistory { get; set; }

        /// <summary>
        /// Whether the launcher starts the app with this activity.
        /// </summary>
        public bool MainLauncher { get; set; }

        /// <summary>
        /// How a start of a running activity is handled.
        /// </summary>
        public LaunchMode LaunchMode { get; set; }

        /// <summary>
        /// Whether other apps may start the activity.
        /// </summary>
        public bool Exported { get; set; }

        /// <summary>
        /// The configuration changes the activity handles itself.
        /// </summary>
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>
    /// Declares the implicit intents an activity handles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// Handles intents with one of these actions.
        /// </summary>
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        /// <summary>
        /// The actions handled.
        /// </summary>
        public string[] Actions { get; }

        /// <summary>
        /// The categories handled.
        /// </summary>
        public string[] Categories { get; set; }

        /// <summary>
        /// The data types handled.
        /// </summary>
        public string DataMimeType { get; set; }

        /// <summary>
        /// The data hosts handled.
        /// </summary>
        public string DataHost { get; set; }

        /// <summary>
        /// The pattern of the data paths handled, "." any character, "*" repeating, "\\" escaping.
        /// </summary>
        public string DataPathPattern { get; set; }

        /// <summary>
        /// The data scheme handled.
        /// </summary>
        public string DataScheme { get; set; }

        internal bool Matches(Intent intent)
        {
            var path = intent.Data?.Path;
            return Actions.Contains(intent.Action)
                   && (DataScheme == null || DataScheme == intent.Data?.Scheme)
                   && (DataPathPattern == null || path != null && Regex.IsMatch(path, "^" + DataPathPattern.Replace(@"\\", @"\") + "$"));
        }
    }

    /// <summary>
    /// The application: its context, and its identity taken from the assembly of the first activity started.
    /// </summary>
    public class Application : Context
    {
        /// <summary>
        /// The installed app's assembly, whose activities answer intents: set by the phone that installs
        /// the app, else the assembly of the first activity started.
        /// </summary>
        public static Assembly AppAssembly { get; set; }

        /// <summary>
        /// The application's context.
        /// </summary>
        public static Context Context { get; } = new Application();
    }

    /// <summary>
    /// A screen of the app. Started activities form one task; the last one is in front.
    /// </summary>
    public class Activity : Context
    {
        private static readonly List<Activity> _task = new List<Activity>();
        private static bool _inBackground;

        /// <summary>
        /// The activity in front, null once every activity has finished.
        /// </summary>
        public static Activity Foreground => _inBackground ? null : _task.LastOrDefault();

        /// <summary>
        /// The intent that started the activity.
        /// </summary>
        public Intent Intent { get; set; }

        /// <summary>
        /// The activity's window.
        /// </summary>
        public Window Window { get; } = new Window();

        /// <summary>
        /// Called when the activity is created.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Called when an activity that persists its state is created; goes on to OnCreate(Bundle).
        /// </summary>
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Called when the activity comes to the front.
        /// </summary>
        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// Called when the activity leaves the front.
        /// </summary>
        protected virtual void OnPause()
        {
        }

        /// <summary>
        /// The home key: the task goes to the background and the activity in front is paused.
        /// </summary>
        public static void Home()
        {
            var activity = Foreground;
            _inBackground = activity != null;
            activity?.OnPause();
        }

        /// <summary>
        /// Called when a single-task activity that runs already is started again.
        /// </summary>
        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// Called with the user's answers to a permission request.
        /// </summary>
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Called when the user presses back; finishes the activity.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Asks the user for permissions; every one is granted, the answer comes on the main thread.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        /// <summary>
        /// Whether to explain a permission before asking; never, as every one is granted.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission)
        {
            return false;
        }

        /// <summary>
        /// Finishes the activity.
        /// </summary>
        public void Finish()
        {
            _task.Remove(this);
        }

        /// <summary>
        /// Finishes this activity and all below it.
        /// </summary>
        public void FinishAffinity()
        {
            _task.Clear();
        }

        /// <summary>
        /// Finishes every activity of the task and removes the task.
        /// </summary>
        public void FinishAndRemoveTask()
        {
            _task.Clear();
        }

        /// <summary>
        /// Starts the activity that the intent names or whose intent filter matches it: a single-task
        /// activity that runs already gets the intent in OnNewIntent, any other is created and resumed.
        /// </summary>
        internal static void Launch(Intent intent)
        {
            var type = intent.Component ?? Application.AppAssembly?.GetTypes().FirstOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)));
            if (type == null)
            {
                Console.WriteLine($"[Android] to another app: {intent}");
                return;
            }

            if (_inBackground && type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
            {
                // The launcher icon brings a task in the background to the front as it was.
                _inBackground = false;
                Foreground.OnResume();
                return;
            }

            var running = _task.FirstOrDefault(a => a.GetType() == type);
            if (running != null && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTask)
            {
                _task.RemoveRange(_task.IndexOf(running) + 1, _task.Count - _task.IndexOf(running) - 1);
                running.OnNewIntent(intent);
                running.OnResume();
                return;
            }

            if (Foreground?.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                Foreground.Finish();
            }

            Application.AppAssembly = Application.AppAssembly ?? type.Assembly;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _task.Add(activity);
            activity.OnCreate(null);
            activity.OnResume();
        }
    }

    /// <summary>
    /// A dialog, written to the console as "[AlertDialog] title: message [button] ...".
    /// </summary>
    public class AlertDialog : Java.Lang.Object
    {
        /// <summary>
        /// Builds and shows a dialog.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly List<string> _buttons = new List<string>();
            private string _title;
            private string _message;

            /// <summary>
            /// Starts a dialog in the given context.
            /// </summary>
            public Builder(Context context)
            {
            }

            /// <summary>
            /// Sets the title.
            /// </summary>
            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            /// <summary>
            /// Sets the message.
            /// </summary>
            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            /// <summary>
            /// Sets whether back closes the dialog.
            /// </summary>
            public Builder SetCancelable(bool cancelable)
            {
                return this;
            }

            /// <summary>
            /// Adds the confirming button.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.Add(text);
                return this;
            }

            /// <summary>
            /// Adds the dismissing button.
            /// </summary>
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.Add(text);
                return this;
            }

            /// <summary>
            /// Shows the dialog.
            /// </summary>
            public AlertDialog Show()
            {
                Console.WriteLine($"[AlertDialog] {_title}: {_message} {string.Concat(_buttons.Select(b => $"[{b}]"))}");
                return new AlertDialog();
            }
        }
    }
}

namespace Android.Content
{
    /// <summary>
    /// Access to the app's environment. The app's folders lie in the shared storage under
    /// Android/data/(package name), as on a device.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        /// <summary>
        /// Name of the location service.
        /// </summary>
        public const string LocationService = "location";

        /// <summary>
        /// Name of the Wi-Fi service.
        /// </summary>
        public const string WifiService = "wifi";

        /// <summary>
        /// The application's context.
        /// </summary>
        public Context ApplicationContext => Android.App.Application.Context;

        /// <summary>
        /// The app's asset files.
        /// </summary>
        public AssetManager Assets { get; } = new AssetManager();

        /// <summary>
        /// Access to content by URI.
        /// </summary>
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// The app's package name: the name of its assembly in lower case.
        /// </summary>
        public string PackageName => Android.App.Application.AppAssembly?.GetName().Name.ToLowerInvariant() ?? "app";

        /// <summary>
        /// The installed packages.
        /// </summary>
        public PackageManager PackageManager => new PackageManager();

        /// <summary>
        /// The app's cache folder in the shared storage.
        /// </summary>
        public Java.IO.File ExternalCacheDir => AppFolder("cache");

        /// <summary>
        /// The app's files folder of the given type in the shared storage.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            return AppFolder(Path.Combine("files", type ?? string.Empty));
        }

        /// <summary>
        /// Whether the app holds the permission; every one is granted.
        /// </summary>
        public Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }

        /// <summary>
        /// The system service of that name, null for one the stand-in lacks.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LocationService:
                    return new LocationManager();
                case WifiService:
                    return new WifiManager();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Starts the activity for the intent, on the main thread after the current work.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Looper.MainLooper.Post(() => Android.App.Activity.Launch(intent));
        }

        private Java.IO.File AppFolder(string name)
        {
            var folder = new Java.IO.File(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, name));
            folder.Mkdirs();
            return folder;
        }
    }

    /// <summary>
    /// A request to start an activity.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        /// <summary>Shows the data.</summary>
        public const string ActionView = "android.intent.action.VIEW";

        /// <summary>Edits the data.</summary>
        public const string ActionEdit = "android.intent.action.EDIT";

        /// <summary>Sends the data to someone.</summary>
        public const string ActionSend = "android.intent.action.SEND";

        /// <summary>The default category.</summary>
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        /// <summary>May be started from a browser.</summary>
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        /// <summary>The URI of the data sent.</summary>
        public const string ExtraStream = "android.intent.extra.STREAM";

        /// <summary>The text sent.</summary>
        public const string ExtraText = "android.intent.extra.TEXT";

        /// <summary>The subject of the data sent.</summary>
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        private string _type;

        /// <summary>
        /// An intent with the action, for the activity whose intent filter matches.
        /// </summary>
        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// An intent for the given activity.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>
        /// The action.
        /// </summary>
        public string Action { get; }

        /// <summary>
        /// The data URI.
        /// </summary>
        public Android.Net.Uri Data { get; private set; }

        internal Type Component { get; }

        /// <summary>
        /// A chooser of the app that handles the target intent.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser._extras["android.intent.extra.INTENT"] = target;
            chooser._extras["android.intent.extra.TITLE"] = title;
            return chooser;
        }

        /// <summary>
        /// Sets the data type.
        /// </summary>
        public Intent SetType(string type)
        {
            _type = type;
            return this;
        }

        /// <summary>
        /// Sets the data URI.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        /// <summary>
        /// Adds a text extra.
        /// </summary>
        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        /// <summary>
        /// Adds an object extra.
        /// </summary>
        public Intent PutExtra(string name, IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        /// <summary>
        /// Adds launch flags; a single task has no use for them.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        /// <summary>
        /// Sets launch flags; a single task has no use for them.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags)
        {
            return this;
        }

        /// <summary>
        /// The intent with its action, component, type, data and extras.
        /// </summary>
        public override string ToString()
        {
            return $"Intent {{ {Action ?? Component?.Name} type={_type} data={Data} {string.Join(" ", _extras.Select(e => $"{e.Key}={e.Value}"))} }}";
        }
    }

    /// <summary>
    /// Launch flags of an intent.
    /// </summary>
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    /// <summary>
    /// A click on a dialog button.
    /// </summary>
    public class DialogClickEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Access to content by URI. There are no content providers here: file URIs are read from disk.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Opens the content to read.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme != "file")
            {
                throw new FileNotFoundException($"No content provider for {uri}");
            }

            return File.OpenRead(uri.Path);
        }

        /// <summary>
        /// Queries a content provider; null, as there is none.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }
    }

    /// <summary>
    /// Builds content URIs.
    /// </summary>
    public static class ContentUris
    {
        /// <summary>
        /// The URI with the id appended as its last segment.
        /// </summary>
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            return Android.Net.Uri.Parse($"{contentUri}/{id}");
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// The answer to a permission check.
    /// </summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    /// <summary>
    /// How a start of a running activity is handled.
    /// </summary>
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTask = 2
    }

    /// <summary>
    /// Configuration changes.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    /// <summary>
    /// The installed packages: only this app.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The app's package information; its version is the assembly version of the app.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = Android.App.Application.AppAssembly?.GetName().Version?.ToString(3) };
        }
    }

    /// <summary>
    /// Information on a package.
    /// </summary>
    public class PackageInfo : Java.Lang.Object
    {
        /// <summary>
        /// The version shown to users.
        /// </summary>
        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's asset files, read from a folder.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>
        /// The assets folder: ANDROID_ASSETS when set, else "Assets" beside the running program.
        /// </summary>
        public static string Folder { get; set; } =
            System.Environment.GetEnvironmentVariable("ANDROID_ASSETS") ?? Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// The names of the files and folders in an assets folder, empty when it is none.
        /// </summary>
        public string[] List(string path)
        {
            var folder = Path.Combine(Folder, path);
            return Directory.Exists(folder)
                ? Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                : new string[0];
        }

        /// <summary>
        /// Opens an asset file to read.
        /// </summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(Folder, fileName));
        }
    }

    /// <summary>
    /// System resources.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// The system's resources.
        /// </summary>
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// The screen's metrics.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}
