// Part of the phone stand-in: the phone's screen as text, and what on it a finger can touch.
// The page in front (the top modal, or the navigation page's current page; on a master-detail
// page the master pane's, then the detail pane's) is printed with its title, then each visible
// element (its title view's first) in tree order, one a line: a label's text, [Button text],
// [image.png] for an image button or an image that a tap gesture reaches, <placeholder: text>
// for an entry, (on)/(off) for a switch, "- row" for list rows, "web: ADDRESS" for a web view,
// (busy) for a running activity indicator, • for a badge dot (a small round box). Open dialogs
// and the fingerprint prompt come last.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Screen
    {
        private static readonly ConditionalWeakTable<object, Dictionary<object, View>> RealizedItems = new ConditionalWeakTable<object, Dictionary<object, View>>();

        /// <summary>The page in front.</summary>
        public static Page CurrentPage => UiThread.Invoke(() => FormsHost.CurrentPage);

        /// <summary>The screen as text, one element a line.</summary>
        public static string Dump() => UiThread.Invoke(() => string.Join(Environment.NewLine, Lines()));

        private static List<string> Lines()
        {
            var lines = new List<string>();
            if (!Phone.IsRunning)
            {
                lines.Add("(the app is not running)");
                return lines;
            }
            if (!Phone.InForeground)
            {
                lines.Add("(the app is in the background)");
                return lines;
            }
            var panes = FormsHost.Panes();
            if (panes.Count == 0)
            {
                lines.Add("(blank screen)");
                return lines;
            }
            foreach (var page in panes)
            {
                lines.Add("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? string.Empty : ": " + page.Title) + " ==");
                lines.AddRange(Items(page).Where(i => i.Line != null).Select(i => i.Line));
            }
            lines.AddRange(Dialogs.Pending.Select(d => d.ToString()));
            if (FingerprintSensor.Display != null)
                lines.Add(FingerprintSensor.Display);
            return lines;
        }

        /// <summary>Everything on the page in front, in tree order.</summary>
        internal static List<Item> Items(Page page)
        {
            var walker = new Walker(page);
            foreach (var toolbarItem in page.ToolbarItems)
            {
                var icon = ImageName(toolbarItem.IconImageSource);
                walker.Add(new Item
                {
                    Line = "[" + (string.IsNullOrEmpty(toolbarItem.Text) ? icon : toolbarItem.Text) + "]",
                    Keys = { toolbarItem.Text, icon, walker.NameOf(toolbarItem) },
                    Tap = () => ((IMenuItemController)toolbarItem).Activate(),
                    Enabled = toolbarItem.IsEnabled
                });
            }
            var titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
                walker.Walk(titleView, null, true, false);
            walker.Walk(page, null, true, false);
            return walker.Items;
        }

        /// <summary>The first element matching text (its text, image file, x:Name or placeholder): exactly, then ignoring case, then as part.</summary>
        internal static Item Find(IEnumerable<Item> items, string text, Func<Item, bool> filter)
        {
            var list = items.Where(filter).ToList();
            Item Match(Func<string, bool> test) => list.FirstOrDefault(i => i.Keys.Any(k => !string.IsNullOrEmpty(k) && test(k)));
            return Match(k => k == text)
                ?? Match(k => string.Equals(k, text, StringComparison.OrdinalIgnoreCase))
                ?? Match(k => k.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return font.Glyph;
                case null: return null;
                default: return "image";
            }
        }

        private static string OneLine(string text) => Regex.Replace(text ?? string.Empty, @"\s*[\r\n]+\s*", " ").Trim();

        internal sealed class Item
        {
            public string Line;
            public List<string> Keys = new List<string>();
            public Action Tap;
            public bool Enabled = true;
            public InputView Input;

            public string Describe => Line ?? Keys.FirstOrDefault(k => !string.IsNullOrEmpty(k));
        }

        private sealed class Walker
        {
            private readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            private readonly HashSet<object> scanned = new HashSet<object>(ReferenceEqualityComparer.Instance);
            private readonly HashSet<Action> gestureTaps = new HashSet<Action>();

            public Walker(Page page)
            {
                ScanNames(page);
            }

            public List<Item> Items { get; private set; } = new List<Item>();

            public void Add(Item item) => Items.Add(item);

            public string NameOf(object element) => element != null && names.TryGetValue(element, out var name) ? name : null;

            /// <summary>x:Names: the fields of the page and of the app's own controls.</summary>
            private void ScanNames(object owner)
            {
                if (!scanned.Add(owner))
                    return;
                for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!typeof(BindableObject).IsAssignableFrom(field.FieldType) || field.Name.Contains('<'))
                            continue;
                        var value = field.GetValue(owner);
                        if (value != null && !names.ContainsKey(value))
                            names[value] = field.Name;
                    }
                }
            }

            public void Walk(Element element, Action inheritedTap, bool enabled, bool transparent)
            {
                if (element is VisualElement visual)
                {
                    if (!visual.IsVisible)
                        return;
                    enabled &= visual.IsEnabled;
                    transparent |= visual.InputTransparent;
                }
                if (element.GetType().Assembly != typeof(Element).Assembly)
                    ScanNames(element);
                var tap = inheritedTap;
                if (!transparent && element is View view)
                {
                    // Only the first TapGestureRecognizer is used, and its NumberOfTapsRequired is
                    // ignored: one tap here fires a recognizer that on Android waits for a double
                    // tap.
                    var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (gesture != null)
                    {
                        tap = () => gesture.SendTapped(view);
                        gestureTaps.Add(tap);
                    }
                }
                var name = NameOf(element);

                switch (element)
                {
                    case Label label:
                        var text = OneLine(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                        if (text.Length > 0 || name != null)
                            Add(new Item { Line = text.Length > 0 ? text : null, Keys = { text, name }, Tap = tap, Enabled = enabled });
                        foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        {
                            var spanGesture = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                            if (spanGesture != null && !transparent)
                                Add(new Item { Keys = { OneLine(span.Text), NameOf(span) }, Tap = () => spanGesture.SendTapped(label), Enabled = enabled });
                        }
                        return;
                    case Button button:
                        Add(new Item { Line = "[" + OneLine(button.Text) + "]", Keys = { OneLine(button.Text), name }, Tap = transparent ? tap : () => Click(button), Enabled = enabled });
                        return;
                    case ImageButton imageButton:
                        var buttonImage = ImageName(imageButton.Source);
                        Add(new Item { Line = "[" + buttonImage + "]", Keys = { buttonImage, StripExtension(buttonImage), name }, Tap = transparent ? tap : () => Click(imageButton), Enabled = enabled });
                        return;
                    case InputView input when input is Entry || input is Editor:
                        var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                        // Android masks a password with a dot for each character; here each
                        // character becomes a star.
                        var shown = (input as Entry)?.IsPassword == true ? new string('*', (input.Text ?? string.Empty).Length) : input.Text;
                        Add(new Item { Line = "<" + placeholder + ": " + OneLine(shown) + ">", Keys = { placeholder, name }, Tap = tap, Enabled = enabled, Input = input });
                        return;
                    case Switch toggle:
                        Add(new Item { Line = toggle.IsToggled ? "(on)" : "(off)", Keys = { name }, Tap = transparent ? tap : () => toggle.IsToggled = !toggle.IsToggled, Enabled = enabled });
                        return;
                    case CheckBox check:
                        Add(new Item { Line = check.IsChecked ? "[x]" : "[ ]", Keys = { name }, Tap = transparent ? tap : () => check.IsChecked = !check.IsChecked, Enabled = enabled });
                        return;
                    case ActivityIndicator indicator:
                        if (indicator.IsRunning)
                            Add(new Item { Line = "(busy)", Keys = { name } });
                        return;
                    case BoxView dot when dot.WidthRequest > 0 && dot.WidthRequest <= 16 && dot.CornerRadius.TopLeft * 2 >= dot.WidthRequest:
                        Add(new Item { Line = "•", Keys = { name } });
                        return;
                    case WebView web:
                        Add(new Item { Line = "web: " + WebLine(web), Keys = { name }, Tap = tap, Enabled = enabled });
                        return;
                    case Image image:
                        var file = ImageName(image.Source);
                        // Printed when a tap gesture, its own or an enclosing element's, reaches it.
                        Add(new Item { Line = tap != null && gestureTaps.Contains(tap) ? "[" + file + "]" : null, Keys = { file, StripExtension(file), name }, Tap = tap, Enabled = enabled });
                        return;
                    case ListView list:
                        ListRows(list, tap, enabled, transparent);
                        return;
                    case CollectionView collection:
                        CollectionRows(collection, tap, enabled, transparent);
                        return;
                }

                if (name != null)
                    Add(new Item { Keys = { name }, Tap = tap, Enabled = enabled });
                foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                    Walk(child, tap, enabled, transparent);
            }

            private void ListRows(ListView list, Action tap, bool enabled, bool transparent)
            {
                var rows = (ITemplatedItemsList<Cell>)list.TemplatedItems;
                if (!list.IsGroupingEnabled)
                {
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var index = i;
                        var cell = rows[i];
                        Row(cell, transparent ? tap : () => list.NotifyRowTapped(index, cell), enabled, transparent);
                    }
                    return;
                }
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    var header = group.HeaderContent;
                    if (header != null)
                        Row(header, null, enabled, true);
                    for (var i = 0; i < group.Count; i++)
                    {
                        var groupIndex = g;
                        var index = i;
                        var cell = group[i];
                        Row(cell, transparent ? tap : () => list.NotifyRowTapped(groupIndex, index, cell), enabled, transparent);
                    }
                }
            }

            private void Row(Cell cell, Action rowTap, bool enabled, bool transparent)
            {
                switch (cell)
                {
                    case TextCell text:
                        var parts = new[] { OneLine(text.Text), OneLine(text.Detail) }.Where(p => p.Length > 0).ToList();
                        Add(new Item { Line = "- " + string.Join(" | ", parts), Keys = parts, Tap = rowTap, Enabled = enabled && cell.IsEnabled });
                        break;
                    case ViewCell viewCell when viewCell.View != null:
                        RowView(viewCell.View, cell, rowTap, enabled && cell.IsEnabled, transparent);
                        break;
                    default:
                        Add(new Item { Line = "- " + cell, Keys = { cell.ToString() }, Tap = rowTap, Enabled = enabled });
                        break;
                }
            }

            /// <summary>A row: one line with its texts; what is inside can be tapped by itself.</summary>
            private void RowView(View view, Element row, Action rowTap, bool enabled, bool transparent)
            {
                var outer = Items;
                Items = new List<Item>();
                Walk(view, rowTap, enabled, transparent);
                var inner = Items;
                Items = outer;
                if (inner.All(i => i.Line == null) && !view.IsVisible)
                    return;
                var texts = inner.Where(i => i.Line != null).Select(i => i.Line).ToList();
                Add(new Item { Line = "- " + string.Join(" | ", texts), Keys = texts.Concat(inner.SelectMany(i => i.Keys)).ToList(), Tap = rowTap, Enabled = enabled });
                foreach (var item in inner.Where(i => i.Tap != null && i.Tap != rowTap))
                {
                    item.Line = null;
                    Add(item);
                }
            }

            private void CollectionRows(CollectionView collection, Action tap, bool enabled, bool transparent)
            {
                if (!(collection.ItemsSource is IEnumerable source))
                    return;
                var realized = RealizedItems.GetOrCreateValue(collection);
                // Every item gets a view, made once per collection and item and reused on later
                // walks; Android's CollectionView builds views only for the rows in sight.
                foreach (var item in source.Cast<object>().ToList())
                {
                    if (!realized.TryGetValue(item, out var view))
                    {
                        var template = collection.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, collection) : collection.ItemTemplate;
                        var content = template?.CreateContent();
                        view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                        view.BindingContext = item;
                        view.Parent = collection;
                        realized[item] = view;
                    }
                    var rowItem = item;
                    Action select = null;
                    // In Multiple mode a tap only adds the item, so tapping a row twice adds it
                    // twice; Android's CollectionView removes an item that is already selected
                    // instead.
                    if (collection.SelectionMode == SelectionMode.Single)
                        select = () => collection.SelectedItem = rowItem;
                    else if (collection.SelectionMode == SelectionMode.Multiple)
                        select = () => collection.SelectedItems.Add(rowItem);
                    RowView(view, collection, transparent ? tap : select ?? tap, enabled, transparent);
                }
            }

            private static string WebLine(WebView web)
            {
                if (web.Source is HtmlWebViewSource html)
                {
                    var words = OneLine(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html.Html ?? string.Empty, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]+>", " ")));
                    words = Regex.Replace(words, @"\s+", " ");
                    return words.Length == 0 ? "(blank)" : words.Length > 60 ? words.Substring(0, 60) + "..." : words;
                }
                var control = (Platform.GetRenderer(web) as WebViewRenderer)?.Control;
                if (control?.Url != null)
                    return control.Url + (string.IsNullOrEmpty(control.Title) || control.Title == control.Url ? string.Empty : " \"" + control.Title + "\"");
                return web.Source is UrlWebViewSource url ? url.Url + " (loading)" : "(blank)";
            }

            private static string StripExtension(string file) => file == null ? null : System.IO.Path.GetFileNameWithoutExtension(file);

            private static void Click(Button button)
            {
                var controller = (IButtonController)button;
                controller.SendPressed();
                controller.SendReleased();
                controller.SendClicked();
            }

            private static void Click(ImageButton button)
            {
                var controller = (IButtonController)button;
                controller.SendPressed();
                controller.SendReleased();
                controller.SendClicked();
            }
        }
    }
}
