// The phone stand-in: plays Android's part for the Android head and no more. It installs the app, starts the
// activity marked MainLauncher (or, for a file named on the command line, the activity whose intent filter takes
// it), runs the main thread that executes posted work and timers, prints the screen after each step and reads
// touch commands from standard input. User data lies under HOME.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Application = Android.App.Application;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace AndroidDevice
{
    /// <summary>
    /// The phone: launcher, main thread, screen and touch.
    /// </summary>
    internal static class Program
    {
        private const string Help = @"commands (one a line; an element is its [index], x:Name or text):
  tap <element>              tap a button, a tappable view or a list row
  enter <element> <text>     type into an entry (or set a date yyyy-MM-dd, time hh:mm, slider value)
  pick <element> <item>      choose a picker item by its text or number (1 = first)
  toggle <element>           flip a switch
  toolbar <text|icon|index>  tap a toolbar item
  tab <title|index>          choose a tab
  answer <button|text>       answer the alert, action sheet or popup in front; for a prompt, type the text and accept
  back                       the back key (cancels a dialog in front)
  home                       the home key: the app goes to the background
  launch                     tap the app's launcher icon: starts it, or brings it back from the background
  open <path>                open a file (an ActionView intent, as a file manager sends it)
  show [<element>]           draw the screen again, or list all items of a picker
  wait <seconds> [<text>]    let the phone run that long (a scan, a timeout), or until the screen shows the text,
                             then draw the screen
  help                       this list
  quit                       end (also at the end of the input)";

        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan MaxSettle = TimeSpan.FromSeconds(10);
        private static readonly BlockingCollection<string> _commands = new BlockingCollection<string>();
        private static readonly Screen _screen = new Screen();
        private static Activity _foreground;
        private static Type _launcher;
        private static string _shown;
        private static bool _quitting;

        private static int Main(string[] args)
        {
            // Installing the app: its private folders exist from then on, as on Android (.NET names none that is missing).
            foreach (var folder in new[] { System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolder.MyDocuments })
            {
                System.Environment.GetFolderPath(folder, System.Environment.SpecialFolderOption.Create);
            }

            Application.AppAssembly = Assembly.Load("Welnodex.V16.Mobile.Droid");
            var launcher = _launcher = Application.AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Console.WriteLine($"[phone] HOME={System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile)}; type \"help\" for commands");
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                if (!_quitting)
                {
                    Console.WriteLine("[phone] the app ended its process");
                }
            };
            new Thread(ReadCommands) { IsBackground = true }.Start();
            Application.Context.StartActivity(args.Length > 0 ? FileIntent(args[0]) : new Intent(Application.Context, launcher));
            Settle();
            Show(true);
            while (true)
            {
                var line = NextCommand()?.Trim();
                if (line == null || line == "quit")
                {
                    Console.WriteLine(line == null ? "> (end of input)" : "> quit");
                    _quitting = true;
                    System.Environment.Exit(0);
                }

                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                Console.WriteLine("> " + line);
                if (line == "help" || line.StartsWith("show "))
                {
                    Console.WriteLine(line == "help" ? Help : ShowItems(line.Substring(5).Trim().Trim('"')));
                    continue;
                }

                var error = Run(line);
                if (error != null)
                {
                    Console.WriteLine("?? " + error);
                    continue;
                }

                Settle();
                Show(true);
            }
        }

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                _commands.Add(line);
            }

            _commands.Add(null);
        }

        /// <summary>
        /// Waits for the next command, running the main thread meanwhile and showing what changes on the screen.
        /// </summary>
        private static string NextCommand()
        {
            while (true)
            {
                if (_commands.TryTake(out var line))
                {
                    return line;
                }

                if (Pump(TimeSpan.FromMilliseconds(50)))
                {
                    Settle();
                    Show(false);
                }
            }
        }

        /// <summary>
        /// Runs the main thread until no work came for a while and the app shows a page (or none runs), at most 10 s.
        /// </summary>
        private static void Settle()
        {
            var clock = Stopwatch.StartNew();
            var lastWork = TimeSpan.Zero;
            while (clock.Elapsed < MaxSettle)
            {
                if (Pump(TimeSpan.FromMilliseconds(50)))
                {
                    lastWork = clock.Elapsed;
                }
                else if (clock.Elapsed - lastWork >= Quiet && (Activity.Foreground == null || Screen.ShowsApp))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Runs one piece of main-thread work, waiting up to the timeout for it, then brings the screen up to date;
        /// true when anything happened. An exception on the main thread ends the app, as on Android.
        /// </summary>
        private static bool Pump(TimeSpan timeout)
        {
            bool ran;
            try
            {
                // Unlike Android, where the main looper runs all the time on its own thread,
                // posted work and timers here run only inside Pump, called from Settle,
                // NextCommand and wait, so nothing queued on the main thread runs while a command
                // is being carried out.
                ran = Looper.MainLooper.RunNext(timeout) | _screen.SyncAppearing();
            }
            catch (Exception e)
            {
                // As on Android, an uncaught exception on the main thread prints the FATAL
                // EXCEPTION header and ends the process, but no crash dialog appears and the
                // process exits with code 1.
                Console.WriteLine($"FATAL EXCEPTION: main{System.Environment.NewLine}{e}");
                _quitting = true;
                System.Environment.Exit(1);
                throw;
            }

            if (Activity.Foreground != _foreground)
            {
                _foreground = Activity.Foreground;
                Console.WriteLine(_foreground == null ? "[phone] back on the launcher" : $"[phone] activity {_foreground.GetType().Name} in front");
                if (_foreground != null && !Screen.ShowsApp)
                {
                    Show(false);
                }

                ran = true;
            }

            return ran;
        }

        private static void Show(bool always)
        {
            var screen = _screen.Draw();
            if (always || screen != _shown)
            {
                Console.WriteLine(screen);
                _shown = screen;
            }
        }

        private static Intent FileIntent(string path)
        {
            return new Intent(Intent.ActionView).SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(path))));
        }

        /// <summary>
        /// Runs one command; returns an error, null when done.
        /// </summary>
        private static string Run(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            var verb = parts[0].ToLowerInvariant();
            switch (verb)
            {
                case "show":
                    return null;
                case "wait":
                    var clock = Stopwatch.StartNew();
                    var until = rest.Split(new[] { ' ' }, 2);
                    while (clock.Elapsed.TotalSeconds < (double.TryParse(until[0], out var seconds) ? seconds : 1)
                        && (until.Length < 2 || !_screen.Draw().Contains(until[1])))
                    {
                        Pump(TimeSpan.FromMilliseconds(50));
                    }

                    return null;
                case "back":
                    if (_screen.Dialogs.IsOpen)
                    {
                        _screen.Dialogs.Cancel();
                    }
                    else
                    {
                        Activity.Foreground?.OnBackPressed();
                    }

                    return null;
                case "answer":
                    return !_screen.Dialogs.IsOpen && _screen.PopupInFront ? Touch.Tap(_screen.Find(rest, e => e is Button)) : _screen.Dialogs.Answer(rest);
                case "open":
                    Application.Context.StartActivity(FileIntent(rest));
                    return null;
                case "home":
                    Activity.Home();
                    return null;
                case "launch":
                    Application.Context.StartActivity(new Intent(Application.Context, _launcher));
                    return null;
            }

            if (_screen.Dialogs.IsOpen && new[] { "tap", "enter", "pick", "toggle", "toolbar", "tab" }.Contains(verb))
            {
                return "a dialog is in front: answer it or go back";
            }

            if (_screen.PopupInFront && (verb == "toolbar" || verb == "tab"))
            {
                return "a popup covers the toolbar and tabs";
            }

            switch (verb)
            {
                case "tap":
                    return Touch.Tap(_screen.Find(rest, e => e is Button || Screen.HasTap(e) || e is Cell));
                case "enter":
                    return WithText(rest, (key, text) => Touch.Enter(_screen.Find(key, e => e is InputView || e is DatePicker || e is TimePicker || e is Slider, true), text));
                case "pick":
                    return WithText(rest, (key, text) => Touch.Pick(_screen.Find(key, e => e is Picker, true), text));
                case "toggle":
                    return Touch.Toggle(_screen.Find(rest, e => e is Switch, true));
                case "toolbar":
                    return Touch.Toolbar(_screen.Toolbar, rest);
                case "tab":
                    return Touch.Tab(_screen.Tabs, rest);
                default:
                    return $"unknown command \"{parts[0]}\" (help lists them)";
            }
        }

        /// <summary>
        /// Splits "element text": the element is the first word, or a quoted name or text.
        /// </summary>
        private static string WithText(string rest, Func<string, string, string> command)
        {
            var quoted = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : -1;
            var end = quoted > 0 ? quoted + 1 : rest.IndexOf(' ');
            var key = (end < 0 ? rest : rest.Substring(0, end)).Trim('"');
            return key.Length == 0 ? "name an element" : command(key, end < 0 ? string.Empty : rest.Substring(end).Trim());
        }

        /// <summary>
        /// All items of a picker, one a line.
        /// </summary>
        private static string ShowItems(string key)
        {
            return _screen.Find(key, e => e is Picker, true)?.Element is Picker picker
                ? string.Join(System.Environment.NewLine, picker.Items.Select((item, i) => $"  {i + 1}: {item}"))
                : $"?? no picker \"{key}\"";
        }
    }
}
