// The phone stand-in: its touch screen and keyboard. Each command does what a finger or the keyboard does on
// Android: a tap goes to the button, tappable view or list row under it, typing focuses an entry, sets its
// text and leaves it, a picker dialog sets the chosen item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace AndroidDevice
{
    /// <summary>
    /// Touch and keyboard input to the elements on the screen. Each method returns an error, null when done.
    /// </summary>
    internal static class Touch
    {
        /// <summary>
        /// Taps the element: the element itself when it takes taps, else the first one inside it that does, else
        /// the nearest one around it, else its list row.
        /// </summary>
        public static string Tap(Target target)
        {
            if (target == null)
            {
                return "no such element on the screen";
            }

            if (target.Element is Picker || target.Element is InputView)
            {
                return "use pick or enter for this element";
            }

            var row = target.Element is Cell && target.List != null && target.Row >= 0;
            var hit = row ? null : Descendants(target.Element).FirstOrDefault(TakesTap);
            for (var outer = target.Element.Parent; hit == null && !row && outer != null && !(outer is Page) && !(outer is Cell); outer = outer.Parent)
            {
                hit = TakesTap(outer) ? outer : null;
            }

            if (hit is VisualElement visual && !IsEnabled(visual))
            {
                return "the element is disabled";
            }

            switch (hit)
            {
                case IButtonController button:
                    button.SendClicked();
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case View view:
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        recognizer.SendTapped(view);
                    }

                    return null;
            }

            if (target.List == null)
            {
                return "nothing to tap there";
            }

            if (target.Row < 0)
            {
                return "a group header takes no taps";
            }

            target.List.NotifyRowTapped(target.Group, target.Row, target.Cell);
            return null;
        }

        /// <summary>
        /// Types into an entry or editor (focus, text, done key, leave), or sets a date, time or slider.
        /// </summary>
        public static string Enter(Target target, string text)
        {
            if (!(target?.Element is VisualElement element))
            {
                return "no such element on the screen";
            }

            if (!IsEnabled(element))
            {
                return "the element is disabled";
            }

            switch (element)
            {
                case InputView input:
                    Focus(input, true);
                    input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
                    (input as Entry)?.SendCompleted();
                    Focus(input, false);
                    return null;
                case DatePicker date when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day):
                    return Dialog(date, () => date.Date = day.Date);
                case TimePicker time when TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var clock):
                    return Dialog(time, () => time.Time = clock);
                case Slider slider when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value):
                    slider.Value = value;
                    return null;
                default:
                    return $"cannot enter \"{text}\" there";
            }
        }

        /// <summary>
        /// Chooses a picker item by its text (exact, then in part) or its number, as the picker dialog does.
        /// </summary>
        public static string Pick(Target target, string item)
        {
            if (!(target?.Element is Picker picker))
            {
                return "no such picker on the screen";
            }

            if (!IsEnabled(picker))
            {
                return "the picker is disabled";
            }

            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase)));
            if (index < 0 && int.TryParse(item, out var number) && number >= 1 && number <= picker.Items.Count)
            {
                index = number - 1;
            }

            if (index < 0)
            {
                index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => i.IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0));
            }

            return index < 0 ? $"the picker has no item \"{item}\"" : Dialog(picker, () => picker.SelectedIndex = index);
        }

        /// <summary>
        /// Flips a switch; any other element is tapped.
        /// </summary>
        public static string Toggle(Target target)
        {
            switch (target?.Element)
            {
                case Switch toggle when IsEnabled(toggle):
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                default:
                    return Tap(target);
            }
        }

        /// <summary>
        /// Taps the toolbar item of that number, text or icon.
        /// </summary>
        public static string Toolbar(List<ToolbarItem> items, string key)
        {
            var item = (int.TryParse(key, out var number) && number >= 1 && number <= items.Count ? items[number - 1] : null)
                       ?? items.FirstOrDefault(i => string.Equals(i.Text, key, StringComparison.OrdinalIgnoreCase))
                       ?? items.FirstOrDefault(i => Screen.Source(i.IconImageSource).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                       ?? items.FirstOrDefault(i => i.Text?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            if (item == null)
            {
                return $"no toolbar item \"{key}\"";
            }

            if (!item.IsEnabled)
            {
                return "the toolbar item is disabled";
            }

            ((IMenuItemController)item).Activate();
            return null;
        }

        /// <summary>
        /// Chooses the tab of that number or title.
        /// </summary>
        public static string Tab(TabbedPage tabs, string key)
        {
            if (tabs == null)
            {
                return "the screen has no tabs";
            }

            var tab = (int.TryParse(key, out var number) && number >= 1 && number <= tabs.Children.Count ? tabs.Children[number - 1] : null)
                      ?? tabs.Children.FirstOrDefault(t => string.Equals(t.Title, key, StringComparison.OrdinalIgnoreCase))
                      ?? tabs.Children.FirstOrDefault(t => t.Title?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            if (tab == null)
            {
                return $"no tab \"{key}\"";
            }

            tabs.CurrentPage = tab;
            return null;
        }

        private static bool TakesTap(Element element)
        {
            return element is VisualElement visual && visual.IsVisible && !visual.InputTransparent
                   && (element is IButtonController || element is Switch || Screen.HasTap(element));
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            if (element is ListView || element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Descendants))
            {
                yield return child;
            }
        }

        private static bool IsEnabled(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A value chosen in the platform's dialog: the view is focused while the dialog is open.
        /// </summary>
        private static string Dialog(VisualElement element, Action choose)
        {
            Focus(element, true);
            choose();
            Focus(element, false);
            return null;
        }

        private static void Focus(VisualElement element, bool focused)
        {
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }
    }
}
