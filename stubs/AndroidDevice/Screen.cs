// The phone stand-in: its screen. It shows the page in front as text, one element per line with an index, tells
// pages when they come to the front or leave it (as the Android renderers do), and finds the elements that typed
// commands name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.App;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace AndroidDevice
{
    /// <summary>
    /// An element shown on its own line, which commands can name by index, x:Name or text.
    /// </summary>
    internal sealed class Target
    {
        /// <summary>The number shown before the line.</summary>
        public int Index;

        /// <summary>The line's position on the screen.</summary>
        public int Line;

        /// <summary>The element.</summary>
        public Element Element;

        /// <summary>The element's x:Name, null when it has none.</summary>
        public string Name;

        /// <summary>The text shown in quotes, or the texts of a list row.</summary>
        public string Text;

        /// <summary>The list whose row holds the element, null outside lists.</summary>
        public ListView List;

        /// <summary>The group of that row.</summary>
        public int Group;

        /// <summary>The row in its group, -1 for a group header.</summary>
        public int Row;

        /// <summary>The cell of that row.</summary>
        public Cell Cell;
    }

    /// <summary>
    /// What the phone's screen shows: the pages in front, their elements and the open dialog.
    /// </summary>
    internal sealed class Screen
    {
        private const int MaxItemsShown = 8;

        /// <summary>
        /// The screen of the phone that XLabs describes (1080 x 1920 pixels at 420 dpi), in device-independent units.
        /// </summary>
        private const double ScreenWidth = 411;
        private const double ScreenHeight = 731;
        private static readonly MethodInfo NameOfInScope = typeof(NameScope).GetMethod("NameOf", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly List<Target> _targets = new List<Target>();
        private readonly List<string> _lines = new List<string>();
        private List<Page> _visible = new List<Page>();
        private Target _row;

        /// <summary>
        /// The open dialogs.
        /// </summary>
        public Dialogs Dialogs { get; } = new Dialogs();

        /// <summary>
        /// The toolbar items shown at the last drawing.
        /// </summary>
        public List<ToolbarItem> Toolbar { get; } = new List<ToolbarItem>();

        /// <summary>
        /// The tabbed page shown at the last drawing, null when none.
        /// </summary>
        public TabbedPage Tabs { get; private set; }

        /// <summary>
        /// Whether a popup covered the screen, toolbar and tabs included, at the last drawing.
        /// </summary>
        public bool PopupInFront { get; private set; }

        /// <summary>
        /// Whether the activity in front hosts the Xamarin.Forms application.
        /// </summary>
        public static bool ShowsApp => Activity.Foreground != null && Activity.Foreground == Forms.Context && Application.Current?.MainPage != null;

        /// <summary>
        /// Sends Disappearing to the pages that left the screen and Appearing to those that came onto it;
        /// true when any did. A popup leaves the page under it on the screen, a modal page covers it.
        /// </summary>
        public bool SyncAppearing()
        {
            var now = new List<Page>();
            if (ShowsApp)
            {
                var layers = new List<Page> { Application.Current.MainPage };
                layers.AddRange(Application.Current.MainPage.Navigation.ModalStack);
                foreach (var layer in layers.Skip(layers.FindLastIndex(p => !(p is PopupPage))))
                {
                    for (var page = layer; page != null; page = Inner(page))
                    {
                        now.Add(page);
                    }
                }
            }

            var gone = _visible.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !_visible.Contains(p)).ToList();
            _visible = now;
            gone.ForEach(p => p.SendDisappearing());
            foreach (var page in come)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }

            return gone.Count + come.Count > 0;
        }

        /// <summary>
        /// Gives a page on the screen the screen's size and places its views, those added since included.
        /// </summary>
        private static void LayOut(Page page)
        {
            foreach (var element in Elements(page).OfType<VisualElement>())
            {
                element.IsPlatformEnabled = true;
            }

            if (page.Width <= 0)
            {
                page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            }
            else
            {
                page.ForceLayout();
            }
        }

        private static IEnumerable<Element> Elements(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Elements));
        }

        /// <summary>
        /// Draws the screen as text and numbers its elements.
        /// </summary>
        public string Draw()
        {
            _targets.Clear();
            _lines.Clear();
            Toolbar.Clear();
            Tabs = null;
            PopupInFront = false;
            var activity = Activity.Foreground;
            if (activity == null)
            {
                return "== launcher: no app in front ==";
            }

            if (!ShowsApp)
            {
                return $"== {activity.GetType().Name} \"{activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label}\" (no Forms page: a splash or native screen) ==";
            }

            var layers = new List<Page> { Application.Current.MainPage };
            layers.AddRange(Application.Current.MainPage.Navigation.ModalStack);
            var bottom = layers[layers.FindLastIndex(p => !(p is PopupPage))];
            var shown = bottom is NavigationPage navigation ? navigation.CurrentPage : bottom;
            var content = shown;
            _lines.Add($"== {shown.GetType().Name} \"{shown.Title}\"{(bottom.Navigation.NavigationStack.Count > 1 ? " (back)" : string.Empty)} ==");
            if (shown is TabbedPage tabbed)
            {
                Tabs = tabbed;
                content = tabbed.CurrentPage;
                _lines.Add("tabs:" + string.Concat(tabbed.Children.Select((t, i) => $" [{i + 1}] {t.Title}{(t == tabbed.CurrentPage ? "*" : string.Empty)}")));
            }

            Toolbar.AddRange(shown.ToolbarItems.Concat(content?.ToolbarItems ?? Enumerable.Empty<ToolbarItem>()).Distinct());
            if (Toolbar.Count > 0)
            {
                _lines.Add("toolbar:" + string.Concat(Toolbar.Select((t, i) => $" [{i + 1}] \"{t.Text}\"{Source(t.IconImageSource)}{(t.IsEnabled ? string.Empty : " (disabled)")}")));
            }

            var top = layers.Last();
            PopupInFront = top is PopupPage;
            if (PopupInFront)
            {
                _lines.Add($"-- popup {top.GetType().Name} \"{top.Title}\" --");
                content = top;
            }

            if (content?.IsBusy == true)
            {
                _lines.Add("(busy)");
            }

            LayOut(content);
            Walk((content as ContentPage)?.Content, 0);
            var dialog = Dialogs.Describe();
            if (dialog != null)
            {
                _lines.Add(dialog);
            }

            return string.Join(Environment.NewLine, _lines);
        }

        /// <summary>
        /// The element named by index, x:Name or text (exact, then in part), preferring those the filter accepts;
        /// for a field, a label names the field on the next lines.
        /// </summary>
        public Target Find(string key, Func<Element, bool> accept, bool field = false)
        {
            var targets = _targets.Where(t => accept(t.Element)).Concat(_targets.Where(t => !accept(t.Element))).ToList();
            var target = (int.TryParse(key, out var index) && index >= 1 && index <= _targets.Count ? _targets[index - 1] : null)
                         ?? targets.FirstOrDefault(t => string.Equals(t.Name, key, StringComparison.OrdinalIgnoreCase))
                         ?? targets.FirstOrDefault(t => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase))
                         ?? targets.FirstOrDefault(t => t.Text?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
            return field && target?.Element is Label
                ? _targets.Skip(target.Index).Take(2).FirstOrDefault(t => accept(t.Element)) ?? target
                : target;
        }

        /// <summary>
        /// The picture's name: images have no files here.
        /// </summary>
        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return string.Empty;
                case FileImageSource file:
                    return string.IsNullOrEmpty(file.File) ? string.Empty : $" <{file.File}>";
                case UriImageSource uri:
                    return $" <{uri.Uri}>";
                case FontImageSource font:
                    return $" <{font.Glyph}>";
                default:
                    return " <stream>";
            }
        }

        /// <summary>
        /// The x:Name of the element, null when it has none.
        /// </summary>
        public static string NameOf(Element element)
        {
            for (var scope = element; scope != null; scope = scope.Parent)
            {
                if (NameScope.GetNameScope(scope) is NameScope names && NameOfInScope.Invoke(names, new object[] { element }) is string name)
                {
                    return name;
                }
            }

            return string.IsNullOrEmpty(element.StyleId) ? null : element.StyleId;
        }

        /// <summary>
        /// Whether a tap on the element does something of its own.
        /// </summary>
        public static bool HasTap(Element element)
        {
            return element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        private static Page Inner(Page page)
        {
            return (page as IPageContainer<Page>)?.CurrentPage ?? (page as FlyoutPage)?.Detail;
        }

        private void Walk(Element element, int depth, List<string> row = null)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            var leaf = true;
            var line = Describe(element, row, ref leaf);
            var target = line == null ? null : Add(depth, element, line);
            if (element is ListView list)
            {
                Rows(list, depth + 1);
                return;
            }

            foreach (var cell in (element as TableView)?.Root.SelectMany(section => section) ?? Enumerable.Empty<Cell>())
            {
                Row(null, cell, depth + 1, "row", 0, -1);
            }

            if (!leaf)
            {
                foreach (var child in ((IElementController)element).LogicalChildren)
                {
                    Walk(child, target == null ? depth : depth + 1, row);
                }
            }
        }

        private string Describe(Element element, List<string> row, ref bool leaf)
        {
            var name = NameOf(element) is string n ? " " + n : string.Empty;
            var disabled = element is VisualElement visual && !visual.IsEnabled ? " (disabled)" : string.Empty;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (string.IsNullOrWhiteSpace(text) && !HasTap(label))
                    {
                        return null;
                    }

                    if (row != null && !HasTap(label))
                    {
                        row.Add(text.Trim());
                        return null;
                    }

                    return $"label{name} \"{text}\"{(HasTap(label) ? " (tap)" : string.Empty)}";
                case Button button:
                    return $"button{name} \"{button.Text}\"{Source(button.ImageSource)}{disabled}";
                case ImageButton imageButton:
                    return $"image button{name}{Source(imageButton.Source)}{disabled}";
                case Entry entry:
                    return $"entry{name} = \"{entry.Text}\"{(string.IsNullOrEmpty(entry.Placeholder) ? string.Empty : $" (hint \"{entry.Placeholder}\")")}{(entry.IsPassword ? " (password)" : string.Empty)}{disabled}";
                case InputView input:
                    return $"{input.GetType().Name.ToLowerInvariant()}{name} = \"{input.Text}\"{disabled}";
                case Switch toggle:
                    return $"switch{name} {(toggle.IsToggled ? "on" : "off")}{disabled}";
                case Picker picker:
                    var items = picker.Items.Count > MaxItemsShown
                        ? $"{picker.Items.Count} items: show lists them"
                        : string.Join(", ", picker.Items.Select((item, i) => $"{i + 1}:{item}"));
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
                    return $"picker{name} = \"{selected}\" [{items}]{disabled}";
                case DatePicker date:
                    return $"date{name} = {date.Date:yyyy-MM-dd}{disabled}";
                case TimePicker time:
                    return $"time{name} = {time.Time:hh\\:mm}{disabled}";
                case Slider slider:
                    return $"slider{name} = {slider.Value} ({slider.Minimum}..{slider.Maximum}){disabled}";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? $"busy{name}" : null;
                case WebView web:
                    var html = (web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url ?? string.Empty;
                    var plain = Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ").Trim();
                    return $"web{name} \"{(plain.Length > 200 ? plain.Substring(0, 200) + "..." : plain)}\"";
                case Image image:
                    if (row != null && !HasTap(image))
                    {
                        row.Add(Source(image.Source).Trim());
                        return null;
                    }

                    return $"image{name}{Source(image.Source)}{(HasTap(image) ? " (tap)" : string.Empty)}";
                case ListView list:
                    return $"list{name}{(list.IsRefreshing ? " (refreshing)" : string.Empty)}";
                case TableView table:
                    return $"table{name}";
                default:
                    leaf = false;
                    return HasTap(element) ? $"tap area{name}{disabled}" : null;
            }
        }

        private void Rows(ListView list, int depth)
        {
            var controller = (IListViewController)list;
            Walk(controller.HeaderElement, depth);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    Row(list, group.HeaderContent, depth, $"group {g + 1}", g, -1);
                    for (var i = 0; i < group.Count; i++)
                    {
                        Row(list, group[i], depth + 1, $"row {g + 1}.{i + 1}", g, i);
                    }
                }
            }
            else
            {
                for (var i = 0; i < items.Count; i++)
                {
                    Row(list, items[i], depth, $"row {i + 1}", 0, i);
                }
            }

            Walk(controller.FooterElement, depth);
        }

        private void Row(ListView list, Cell cell, int depth, string label, int group, int row)
        {
            if (cell == null)
            {
                return;
            }

            var texts = new List<string>();
            var target = Add(depth, cell, label);
            target.List = list;
            target.Group = group;
            target.Row = row;
            var outer = _row;
            _row = target;
            switch (cell)
            {
                case ViewCell view:
                    Walk(view.View, depth + 1, texts);
                    break;
                case TextCell text:
                    texts.Add(text.Text);
                    texts.Add(text.Detail);
                    break;
                case SwitchCell toggle:
                    texts.Add($"{toggle.Text} {(toggle.On ? "on" : "off")}");
                    break;
                case EntryCell entry:
                    texts.Add($"{entry.Label} = \"{entry.Text}\"");
                    break;
            }

            _row = outer;
            target.Text = Flat(string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t))));
            _lines[target.Line] += ": " + target.Text;
        }

        private static string Flat(string text)
        {
            return Regex.Replace(text, @"\s*\r?\n\s*", " / ");
        }

        private Target Add(int depth, Element element, string line)
        {
            line = Flat(line);
            var target = new Target
            {
                Index = _targets.Count + 1,
                Line = _lines.Count,
                Element = element,
                Name = NameOf(element),
                Text = Regex.Match(line, "\"(.*)\"").Groups[1].Value,
                List = _row?.List,
                Group = _row?.Group ?? 0,
                Row = _row?.Row ?? 0,
                Cell = _row?.Cell ?? element as Cell
            };
            _targets.Add(target);
            _lines.Add($"{new string(' ', 2 * depth)}[{target.Index}] {line}");
            return target;
        }
    }
}
