// Stand-in for the phone's screen and touch input, not a defect: the top page is shown as text, and
// each command is the touch or key that the Android renderers turn into a Xamarin.Forms event.
// Elements are found by x:Name or shown text; the host fires what a touch fires and never calls
// the app's handlers by name. Commands, one a line:
//   screen                       the top page, its visible elements, list rows and open alert
//   tap <x:Name or text>         a tap; "tap <list>#<row> <x:Name or text>" taps inside one row
//   pick <list x:Name> <row>     a tap on a list row (SelectedItem and ItemTapped)
//   set <x:Name> <value>         moves a Slider or types into an Entry or Editor
//   answer <button text>         a button of the open alert or action sheet
//   say <text>                   what the learner says to the listening speech recogniser
//   back | wait <seconds> | quit the hardware back key, letting time pass, stopping

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    sealed class Screen
    {
        static readonly MethodInfo NameOfMethod = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly Host _host;

        sealed class Node
        {
            public Element Element;
            public string Name, Text, Value;
            public bool Tappable;
            public int Depth, Row = -1;
            public ListView List;
        }

        public Screen(Host host) { _host = host; }

        #region Commands

        public void Run(string line)
        {
            line = line.Trim();
            if (Host.Current != _host) throw new HostException("the phone host has stopped");
            if (line.Length == 0) return;
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "wait":
                    if (!double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0) throw new HostException("wait <seconds>");
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case "quit": _host.Dispose(); return;
                case "screen": OnMain(() => _host.Print(Render())); break;
                case "tap": OnMain(() => Tap(Find(Required(arg, "tap <x:Name or text>")))); break;
                case "pick": OnMain(() => Pick(arg)); break;
                case "set": OnMain(() => Set(arg)); break;
                case "answer": OnMain(() => Answer(Required(arg, "answer <button text>"))); break;
                case "say": OnMain(() => Say(Required(arg, "say <text>"))); break;
                case "back": OnMain(Back); break;
                default: throw new HostException($"unknown command \"{verb}\" (screen, tap, pick, set, answer, say, back, wait, quit)");
            }
            // The work that the command queued, and the page change after it, run before it returns.
            OnMain(() => { });
        }

        void OnMain(Action action) => _host.Loop.Invoke(action);

        static string Required(string arg, string usage) => arg.Length > 0 ? arg : throw new HostException(usage);

        void NoDialog()
        {
            if (_host.Dialogs.Count > 0) throw new HostException("an alert is open; answer it first");
        }

        /// <summary>
        /// The touch goes to the innermost element that takes it: a button, a menu item, a view
        /// with tap gestures, else the list row. A disabled element on the way stops it.
        /// </summary>
        void Tap(Node node)
        {
            NoDialog();
            for (var element = node.Element; element != null && !(element is Page); element = element.Parent)
            {
                // A disabled element makes the command throw here, whereas on a phone a touch on
                // it would simply have no effect.
                if (element is VisualElement { IsEnabled: false } || element is MenuItem { IsEnabled: false }) throw new HostException($"{Label(node)} is disabled");
                switch (element)
                {
                    case MenuItem item:
                        ((IMenuItemController)item).Activate();
                        return;
                    case Button button:
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                        return;
                    case Cell cell when cell.Parent is ListView list:
                        if (!list.IsEnabled) throw new HostException($"{Label(node)} is disabled");
                        list.NotifyRowTapped(list.TemplatedItems.ToList().IndexOf(cell), cell);
                        return;
                }
                var taps = Taps(element);
                if (taps.Count == 0 || element is VisualElement { InputTransparent: true }) continue;
                foreach (var tap in taps) tap.SendTapped((View)element);
                return;
            }
            throw new HostException($"{Label(node)} does not react to a tap");
        }

        void Pick(string arg)
        {
            NoDialog();
            var space = arg.LastIndexOf(' ');
            if (space < 0 || !int.TryParse(arg.Substring(space + 1), out var row)) throw new HostException("pick <list x:Name> <row>");
            var name = arg.Substring(0, space).Trim();
            var lists = Collect().Where(n => n.Element is ListView).ToList();
            var list = lists.FirstOrDefault(n => n.Name == name)?.Element as ListView
                ?? throw new HostException($"no list \"{name}\" on the screen (lists: {string.Join(", ", lists.Select(n => n.Name ?? "unnamed"))})");
            if (!list.IsEnabled) throw new HostException("the list is disabled");
            var cells = list.TemplatedItems;
            if (row < 0 || row >= cells.Count) throw new HostException($"the list has {cells.Count} rows");
            list.NotifyRowTapped(row, cells[row]);
        }

        void Set(string arg)
        {
            NoDialog();
            var space = arg.IndexOf(' ');
            if (space < 0) throw new HostException("set <x:Name> <value>");
            var node = Find(arg.Substring(0, space));
            var value = arg.Substring(space + 1).Trim();
            if (node.Element is VisualElement { IsEnabled: false }) throw new HostException($"{Label(node)} is disabled");
            // A Slider jumps to the number inside a single drag start and completion. An Entry or
            // Editor gets the whole value at once, so TextChanged fires once rather than once per
            // typed key, and Completed is not raised, unlike typing on the phone's keyboard.
            if (node.Element is Slider slider)
            {
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) throw new HostException($"\"{value}\" is not a number");
                ((ISliderController)slider).SendDragStarted();
                slider.Value = number;
                ((ISliderController)slider).SendDragCompleted();
            }
            else if (node.Element is InputView input) input.Text = value;
            else throw new HostException($"{Label(node)} takes no value");
        }

        void Answer(string button)
        {
            var dialog = _host.Dialogs.LastOrDefault() ?? throw new HostException("no alert is open");
            bool Is(string text) => text != null && string.Equals(text.Trim(), button, StringComparison.OrdinalIgnoreCase);
            if (dialog is AlertArguments alert && (Is(alert.Accept) || Is(alert.Cancel)))
            {
                _host.Dialogs.Remove(dialog);
                alert.SetResult(Is(alert.Accept));
            }
            else if (dialog is ActionSheetArguments sheet && Buttons(sheet).FirstOrDefault(Is) is string chosen)
            {
                _host.Dialogs.Remove(dialog);
                sheet.SetResult(chosen);
            }
            else throw new HostException($"the alert has no button \"{button}\": {DescribeDialog(dialog)}");
        }

        void Say(string text)
        {
            var listener = _host.Listener ?? throw new HostException("the speech recogniser is not listening");
            _host.Listener = null;
            listener.Heard(text);
        }

        /// <summary>
        /// Cancels an open dialog as Android does (false, or null for an action sheet); otherwise the
        /// key goes to the top modal page or the main page, whose NavigationPage pops if unhandled.
        /// </summary>
        void Back()
        {
            var dialog = _host.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                _host.Dialogs.Remove(dialog);
                (dialog as AlertArguments)?.SetResult(false);
                (dialog as ActionSheetArguments)?.SetResult(null);
                return;
            }
            var root = Application.Current?.MainPage ?? throw new HostException("no page is shown");
            var modal = root.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) root.Navigation.PopModalAsync();
            }
            else if (!root.SendBackButtonPressed()) _host.Print("[host] back: the app went to the background");
        }

        #endregion

        #region Finding elements

        Node Find(string arg)
        {
            var nodes = Collect();
            var space = arg.IndexOf(' ');
            var scope = (space < 0 ? arg : arg.Substring(0, space)).Split('#');
            if (scope.Length == 2 && int.TryParse(scope[1], out var row) && nodes.FirstOrDefault(n => n.Element is ListView && n.Name == scope[0]) is Node list)
            {
                nodes = nodes.Where(n => n.List == list.Element && n.Row == row).ToList();
                if (nodes.Count == 0) throw new HostException($"{scope[0]} has no row {row}");
                arg = space < 0 ? "" : arg.Substring(space + 1).Trim();
                if (arg.Length == 0) return nodes[0];
            }
            return nodes.FirstOrDefault(n => n.Name == arg)
                ?? nodes.FirstOrDefault(n => n.Text?.Trim() == arg)
                ?? nodes.FirstOrDefault(n => string.Equals(n.Text?.Trim(), arg, StringComparison.OrdinalIgnoreCase))
                ?? nodes.FirstOrDefault(n => n.Text != null && n.Text.IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? nodes.FirstOrDefault(n => n.Element is Image && n.Value?.IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new HostException($"nothing named or showing \"{arg}\" on the screen");
        }

        /// <summary>Single-tap recognizers; a view with only double-tap ones takes the tap as its double tap.</summary>
        static List<TapGestureRecognizer> Taps(Element element)
        {
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            // Here a view with only double-tap recognizers fires them on one tap, whereas on the
            // phone they fire only after the number of taps they require.
            return taps.Any(t => t.NumberOfTapsRequired <= 1) ? taps.Where(t => t.NumberOfTapsRequired <= 1).ToList() : taps;
        }

        #endregion

        #region Reading the screen

        /// <summary>The visible elements of the top page in tree order, toolbar items and list rows included.</summary>
        List<Node> Collect()
        {
            var page = _host.TopPage ?? throw new HostException("no page is shown");
            var nodes = page.ToolbarItems.Select(item => new Node { Element = item, Text = item.Text, Tappable = true }).ToList();
            Collect(page, 0, nodes, new Dictionary<Element, string>(), null, -1);
            return nodes;
        }

        void Collect(Element element, int depth, List<Node> nodes, Dictionary<Element, string> fields, ListView list, int row)
        {
            if (element is VisualElement { IsVisible: false }) return;
            Host.Enable(element);
            // Fields of the app's own pages and views name the elements they hold (x:Name makes one).
            for (var type = element.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(Fields).Where(f => typeof(Element).IsAssignableFrom(f.FieldType)))
                {
                    if (field.GetValue(element) is Element value && !fields.ContainsKey(value))
                        fields[value] = field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
                }
            }
            var node = new Node { Element = element, List = list, Row = row, Depth = depth, Name = NameOf(element, fields), Text = TextOf(element), Value = ValueOf(element) };
            node.Tappable = element is Button || Taps(element).Count > 0 || (element is Cell && list != null);
            var shown = !(element is Page) && (node.Name != null || node.Text != null || node.Value != null || node.Tappable || element is ListView);
            if (shown) nodes.Add(node);
            if (shown) depth++;
            switch (element)
            {
                case ListView listView:
                    var cells = listView.TemplatedItems;
                    for (var i = 0; i < cells.Count; i++) Collect(cells[i], depth, nodes, fields, listView, i);
                    break;
                case ViewCell cell:
                    if (cell.View != null) Collect(cell.View, depth, nodes, fields, list, row);
                    break;
                default:
                    foreach (var child in element.LogicalChildren) Collect(child, depth, nodes, fields, list, row);
                    break;
            }
        }

        static string NameOf(Element element, Dictionary<Element, string> fields)
        {
            for (var scope = element; scope != null; scope = scope.Parent)
            {
                if (NameScope.GetNameScope(scope) is NameScope names && NameOfMethod?.Invoke(names, new object[] { element }) is string name) return name;
            }
            return fields.TryGetValue(element, out var field) ? field : null;
        }

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                case Button button: return button.Text;
                case InputView input: return input.Text;
                default: return null;
            }
        }

        static string ValueOf(Element element)
        {
            switch (element)
            {
                case Slider slider: return $"value {F(slider.Value)} ({F(slider.Minimum)}..{F(slider.Maximum)})";
                case Entry entry when string.IsNullOrEmpty(entry.Text): return $"placeholder \"{entry.Placeholder}\"";
                case Image image when image.Source != null: return "source " + Source(image.Source);
                case ActivityIndicator indicator when indicator.IsRunning: return "running";
                case ProgressBar bar: return $"progress {F(bar.Progress)}";
                default: return null;
            }
        }

        static string F(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case StreamImageSource stream: return Resource(stream.Stream?.Target, 3) ?? "stream";
                default: return source.GetType().Name;
            }
        }

        /// <summary>
        /// ImageSource.FromResource keeps the resource name and assembly (or type) in the closures
        /// behind the stream. A name that the assembly lacks is marked: the phone would show nothing.
        /// </summary>
        static string Resource(object closure, int depth)
        {
            if (closure == null || depth == 0) return null;
            var values = closure.GetType().GetFields(Fields).Select(f => f.GetValue(closure)).ToList();
            if (values.OfType<string>().FirstOrDefault() is string name)
            {
                var assembly = values.Select(v => v as Assembly ?? (v as Type)?.Assembly).FirstOrDefault(a => a != null);
                return assembly != null && assembly.GetManifestResourceInfo(name) == null ? name + " (missing)" : name;
            }
            return values.OfType<Delegate>().Select(d => Resource(d.Target, depth - 1)).FirstOrDefault(s => s != null);
        }

        string Render()
        {
            var text = new StringBuilder("page " + DescribePage(_host.TopPage ?? throw new HostException("no page is shown")));
            foreach (var node in Collect())
            {
                text.Append('\n').Append(' ', 2 + node.Depth * 2).Append(Label(node));
                if (node.Value != null) text.Append(' ').Append(node.Value);
                if (node.Tappable) text.Append(" (tap)");
                if (node.Element is VisualElement { IsEnabled: false }) text.Append(" (disabled)");
                if (node.Element is VisualElement { Opacity: <= 0 }) text.Append(" (transparent)");
            }
            if (_host.Listener != null) text.Append("\n  (the speech recogniser is listening)");
            foreach (var dialog in _host.Dialogs) text.Append(dialog is AlertArguments ? "\nalert " : "\naction sheet ").Append(DescribeDialog(dialog));
            return text.ToString();
        }

        static string Label(Node node)
        {
            var label = (node.Row >= 0 && node.Element is Cell ? $"#{node.Row} " : "") + node.Element.GetType().Name;
            if (node.Name != null) label += " " + node.Name;
            return node.Text != null ? label + $" \"{node.Text.Replace("\n", "\\n")}\"" : label;
        }

        public string DescribePage(Page page) =>
            page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"") + (page.IsBusy ? " (busy)" : "");

        public string DescribeDialog(object dialog) =>
            dialog is AlertArguments alert
                ? $"\"{alert.Title}\" \"{alert.Message}\"" + string.Concat(new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $" [{b}]"))
                : dialog is ActionSheetArguments sheet ? $"\"{sheet.Title}\"" + string.Concat(Buttons(sheet).Select(b => $" [{b}]")) : "";

        static IEnumerable<string> Buttons(ActionSheetArguments sheet) =>
            (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null);

        #endregion
    }
}
