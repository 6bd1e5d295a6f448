// The phone stand-in: its dialogs. Xamarin.Forms asks the platform for alerts, action sheets and prompts through
// MessagingCenter; the phone keeps them open, shows the top one and answers it with the button the user names.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    /// <summary>
    /// The open alerts, action sheets and prompts; the last one opened is in front.
    /// </summary>
    internal sealed class Dialogs
    {
        private readonly List<object> _open = new List<object>();

        /// <summary>
        /// Starts listening for the dialogs that pages ask for.
        /// </summary>
        public Dialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _open.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _open.Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => _open.Add(args));
        }

        /// <summary>
        /// Whether a dialog is open.
        /// </summary>
        public bool IsOpen => _open.Count > 0;

        /// <summary>
        /// The dialog in front as one line, null when none is open.
        /// </summary>
        public string Describe()
        {
            var more = _open.Count > 1 ? $" (+{_open.Count - 1} behind)" : string.Empty;
            switch (_open.LastOrDefault())
            {
                case AlertArguments alert:
                    return $"!! alert \"{alert.Title}\": {alert.Message}{Buttons(alert.Accept, alert.Cancel)}{more}";
                case ActionSheetArguments sheet:
                    return $"!! action sheet \"{sheet.Title}\":{Buttons(sheet.Buttons?.ToArray() ?? new string[0])}{Buttons(sheet.Destruction, sheet.Cancel)}{more}";
                case PromptArguments prompt:
                    return $"!! prompt \"{prompt.Title}\": {prompt.Message} (text \"{prompt.InitialValue}\", hint \"{prompt.Placeholder}\"){Buttons(prompt.Accept, prompt.Cancel)}{more}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Answers the dialog in front: an alert or action sheet with the button of that text (or number),
        /// a prompt with that text and its accept button. Returns an error, null when answered.
        /// </summary>
        public string Answer(string text)
        {
            switch (_open.LastOrDefault())
            {
                case AlertArguments alert:
                    var buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();
                    var button = Choose(buttons, text);
                    if (button == null)
                    {
                        return $"no button \"{text}\" in the alert";
                    }

                    Close(alert, () => alert.SetResult(button == alert.Accept));
                    return null;
                case ActionSheetArguments sheet:
                    var choice = Choose((sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToList(), text);
                    if (choice == null)
                    {
                        return $"no button \"{text}\" in the action sheet";
                    }

                    Close(sheet, () => sheet.SetResult(choice));
                    return null;
                case PromptArguments prompt:
                    var value = string.IsNullOrEmpty(text) ? prompt.InitialValue : text;
                    Close(prompt, () => prompt.SetResult(prompt.MaxLength >= 0 && value.Length > prompt.MaxLength ? value.Substring(0, prompt.MaxLength) : value));
                    return null;
                default:
                    return "no dialog is open";
            }
        }

        /// <summary>
        /// Back on the dialog in front: cancels it as its cancel button would.
        /// </summary>
        public void Cancel()
        {
            switch (_open.LastOrDefault())
            {
                case AlertArguments alert:
                    Close(alert, () => alert.SetResult(false));
                    break;
                case ActionSheetArguments sheet:
                    Close(sheet, () => sheet.SetResult(sheet.Cancel));
                    break;
                case PromptArguments prompt:
                    Close(prompt, () => prompt.SetResult(null));
                    break;
            }
        }

        private void Close(object dialog, Action answer)
        {
            _open.Remove(dialog);
            answer();
        }

        private static string Choose(IList<string> buttons, string text)
        {
            return buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase))
                   ?? (int.TryParse(text, out var number) && number >= 1 && number <= buttons.Count ? buttons[number - 1] : null)
                   ?? buttons.FirstOrDefault(b => b.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string Buttons(params string[] buttons)
        {
            return string.Concat(buttons.Where(b => b != null).Select(b => $" [{b}]"));
        }
    }
}
