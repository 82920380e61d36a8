// Stand-in for the phone's screen and the person using it: starts the app as Android does
// (MainApplication, then MainActivity), prints the page in front as text, and does what a finger
// would (type, pick, set a date, toggle, tap, switch tab, go back, answer a dialog), plus what the
// push service delivers (a new token, a message) and a tap on the notification. Tests drive the app
// through the same methods.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Runtime;
using CommunityToolkit.Maui.Views;
using Firebase.Messaging;
using Handset;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using solver.mandi.app.ui;

namespace Device;

public sealed class TextScreen
{
    public const string Help = """
        commands (a target is a name, text, placeholder or title on the screen; #N is row N, "#N text" a button or tap target in it):
          type <target> = <text>     type into an entry, editor or search bar
          pick <target> = <option>   choose an option of a picker
          date <target> = <date>     set a date picker (yyyy-mm-dd)
          toggle <target>            flip a switch or check box
          tap <target>               tap a button, tap target, swipe item, toolbar item or row (#N)
          tab <title>                switch the shell's tab
          pull [target]              pull a list down to refresh it (the one holding the target, else the first)
          back                       the phone's back button
          answer <text>              answer the open alert (its button text, yes/ok or no/cancel) or prompt (the text)
          cancel                     cancel the open alert, prompt or action sheet
          token <token>              the push service gives the app a new token
          push <title>|<text>|k=v,.. the push service delivers a message with data
          open                       tap the newest notification
          wait <ms>                  let the phone run for a while (timers, network)
          screen                     print the screen again
          help                       this list
          quit                       end
        """;

    private static readonly FieldInfo NameScopeValues =
        typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic)!;

    private static readonly MethodInfo SendTapped =
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    private readonly ConditionalWeakTable<Element, Dictionary<object, Element>> _rowViews = new();
    private readonly Dictionary<object, string> _names = new(ReferenceEqualityComparer.Instance);
    private readonly List<Node> _nodes = new();
    private MyFirebaseMessagingService? _push;
    private VisualElement? _focused;
    private readonly List<string> _near = new();
    private int _rowCount;

    private TextScreen()
    {
    }

    // A command that cannot be done on the screen as it is (nothing by that name, a dialog open...).
    public sealed class ScreenException(string message) : InvalidOperationException(message);

    // One line of the screen: a view, what it shows, and the words that find it.
    public sealed class Node
    {
        public required Element View { get; init; }
        public required string Kind { get; init; }
        public required string Text { get; init; }
        public required List<string> Keys { get; init; }
        public int Depth { get; init; }
        public int Row { get; init; }
        public bool InRow { get; init; }
        public string? Near { get; init; }
        public object? Item { get; init; }
        public Element? List { get; init; }
        public int Index { get; init; }
    }

    public Page? Page => Screen.CurrentPage;

    // Starts the phone on a data folder and the app on it, as Android starts an app from its launcher.
    public static TextScreen Start(string dataFolder)
    {
        // Each start is a new process on a phone: App's static fields (its database among them) start empty.
        foreach (var field in typeof(App).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (!field.IsInitOnly && !field.IsLiteral)
                field.SetValue(null, null);
        Phone.Start(dataFolder);
        var screen = new TextScreen();
        Phone.Looper.Invoke(() =>
        {
            var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            // Only OnCreate is run for the application and the activity. Android would go on to
            // call the activity's OnStart and OnResume, which this method does not call.
            new Instrumentation().CallActivityOnCreate(new MainActivity(), null);
        });
        screen.WaitIdle();
        return screen;
    }

    public void WaitIdle() => Phone.Looper.WaitIdle(TimeSpan.FromSeconds(30));

    // Runs one text command; returns what it has to say (an error, the help), "" otherwise.
    public string Run(string command)
    {
        var (verb, rest) = Split(command.Trim(), ' ');
        var (target, value) = Split(rest, '=');
        try
        {
            switch (verb.ToLowerInvariant())
            {
                case "": case "screen": break;
                case "help": return Help;
                case "type": Type(target, value); break;
                case "pick": Pick(target, value); break;
                case "date": SetDate(target, DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "toggle": Toggle(rest); break;
                case "tap": Tap(rest); break;
                case "tab": Tab(rest); break;
                case "pull": Pull(rest); break;
                case "back": Back(); break;
                case "answer": Answer(rest); break;
                case "cancel": Cancel(); break;
                case "token": Token(rest); break;
                case "push":
                    var parts = rest.Split('|');
                    Push(parts[0], parts.ElementAtOrDefault(1) ?? "", parts.ElementAtOrDefault(2) ?? "");
                    break;
                case "open": if (!Open()) return "no notification to open"; break;
                case "wait": Thread.Sleep(int.Parse(rest)); WaitIdle(); break;
                default: return $"unknown command '{verb}' (help lists them)";
            }
            return "";
        }
        catch (Exception ex) when (ex is ScreenException or FormatException)
        {
            return ex.Message;
        }
        catch (Exception ex)
        {
            // What the app threw in the handler of a touch: on a phone the app would end here.
            return $"[crash] {ex}";
        }
    }

    public void Type(string target, string text) => Do(() =>
    {
        var view = (InputView)Find(target, n => n.View is InputView).View;
        Focus(view);
        // The whole text is set in one step and replaces what was there, so the field sees a
        // single change. Typing on a phone changes it one keystroke at a time.
        view.Text = text;
    });

    public void Pick(string target, string option) => Do(() =>
    {
        var picker = (Picker)Find(target, n => n.View is Picker).View;
        Focus(picker);
        var index = IndexOf(picker.Items, option);
        if (index < 0)
            throw new ScreenException($"'{option}' is not an option of the picker (options: {string.Join(" | ", picker.Items)})");
        picker.SelectedIndex = index;
    });

    public void SetDate(string target, DateTime date) => Do(() =>
    {
        var picker = (DatePicker)Find(target, n => n.View is DatePicker).View;
        Focus(picker);
        picker.Date = date.Date;
    });

    public void Toggle(string target) => Do(() =>
    {
        var node = Find(target, n => n.View is Switch or CheckBox);
        Focus(null);
        if (node.View is Switch s)
            s.IsToggled = !s.IsToggled;
        else
            ((CheckBox)node.View).IsChecked = !((CheckBox)node.View).IsChecked;
    });

    public void Tap(string target) => Do(() =>
    {
        var node = Find(target, n => n.Kind is "button" or "tap" or "swipe" or "tool" or "row" or "check" or "switch" or "radio");
        Focus(null);
        // A tap on a disabled control gives an error here, where on a phone the tap would simply
        // be ignored.
        if (node.View is VisualElement { IsEnabled: false })
            throw new ScreenException($"'{target}' is disabled");
        switch (node.View)
        {
            case Button button: button.SendClicked(); break;
            case ImageButton imageButton: imageButton.SendClicked(); break;
            case CheckBox check: check.IsChecked = !check.IsChecked; break;
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
            case RadioButton radio: radio.IsChecked = true; break;
            case SwipeItem swipe: ((Microsoft.Maui.ISwipeItem)swipe).OnInvoked(); break;
            case ToolbarItem tool: ((IMenuItemController)tool).Activate(); break;
            default:
                if (node.Kind == "row")
                    TapRow(node);
                else
                    TapView((View)node.View);
                break;
        }
    });

    public void Tab(string title) => Do(() =>
    {
        var shell = Screen.Shown.OfType<Shell>().FirstOrDefault() ?? throw new ScreenException("no tabs on the screen");
        var section = shell.CurrentItem.Items.FirstOrDefault(s => Same(s.Title, title))
            ?? throw new ScreenException($"no tab '{title}'");
        Focus(null);
        if (shell.CurrentItem.CurrentItem == section)
            _ = section.Navigation.PopToRootAsync();    // the tab in front, tapped again: back to its first page
        else
            shell.CurrentItem.CurrentItem = section;
    });

    // The finger pulls a RefreshView down: the platform sets it refreshing, which runs its command.
    public void Pull(string target = "") => Do(() =>
    {
        var views = target.Length == 0 ? _nodes.Select(n => n.View) : new[] { Find(target, _ => true).View };
        var pulled = views.Select(RefreshHolder).FirstOrDefault(r => r != null) ?? throw new ScreenException("nothing on the screen to pull down");
        Focus(null);
        pulled.IsRefreshing = true;
    });

    private static RefreshView? RefreshHolder(Element? element)
    {
        while (element != null && element is not RefreshView)
            element = element.Parent;
        return element as RefreshView;
    }

    public void Back() => Do(dialog: true, action: () =>
    {
        Focus(null);
        if (Screen.Dialogs.Count > 0)
        {
            CancelDialog();
            return;
        }
        if (Screen.Popups.LastOrDefault() is { } popup)
        {
            if (popup.CanBeDismissedByTappingOutsideOfPopup)
                popup.Close();
            return;
        }
        if (!((IWindow)Screen.Window!).BackButtonClicked())
            throw new ScreenException("nothing to go back to (the phone would leave the app)");
    });

    // Answers the open dialog: an alert with its button text (or yes/ok, no/cancel), a prompt with
    // the text typed, an action sheet with a button.
    public void Answer(string answer) => Do(dialog: true, action: () =>
    {
        switch (Screen.Dialogs.FirstOrDefault())
        {
            case AlertArguments alert:
                if (Same(answer, alert.Accept) || (alert.Accept != null && answer.ToLowerInvariant() is "yes" or "ok" or "accept"))
                    Screen.AnswerAlert(true);
                else if (Same(answer, alert.Cancel) || answer.ToLowerInvariant() is "no" or "ok" or "cancel")
                    Screen.AnswerAlert(false);
                else
                    throw new ScreenException($"the alert's buttons are [{alert.Accept}] [{alert.Cancel}]");
                break;
            case PromptArguments:
                Screen.AnswerPrompt(answer);
                break;
            case ActionSheetArguments sheet:
                Screen.AnswerActionSheet(sheet.Buttons.FirstOrDefault(b => Same(b, answer))
                    ?? new[] { sheet.Cancel, sheet.Destruction }.FirstOrDefault(b => Same(b, answer))
                    ?? throw new ScreenException($"the sheet's buttons are {string.Join(" | ", sheet.Buttons)}"));
                break;
            default:
                throw new ScreenException("no alert or prompt is open");
        }
    });

    public void Cancel() => Do(dialog: true, action: () =>
    {
        if (Screen.Dialogs.Count == 0)
            throw new ScreenException("no alert or prompt is open");
        CancelDialog();
    });

    // The push service hands the app a new registration token.
    public void Token(string token) => Do(dialog: true, action: () => PushService().OnNewToken(token));

    // The push service delivers a message: title, text and data pairs "k=v,k=v".
    public void Push(string title, string text, string data) => Do(dialog: true, action: () =>
    {
        var pairs = data.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => Split(p, '='))
            .ToDictionary(p => p.Item1, p => p.Item2);
        PushService().OnMessageReceived(new RemoteMessage(title, text, pairs));
    });

    // Taps the newest notification in the phone's shade.
    public bool Open()
    {
        var opened = Phone.Looper.Invoke(Phone.OpenNotification);
        WaitIdle();
        return opened;
    }

    // Finds a view on the screen by name, text, placeholder or title ("#N" a row, "#N text" inside it).
    public Element Find(string target) => Phone.Looper.Invoke(() =>
    {
        Build();
        return Find(target, _ => true).View;
    });

    public string Render() => Phone.Looper.Invoke(() =>
    {
        Build();
        var page = Screen.CurrentPage;
        var text = new StringBuilder();
        var title = Screen.Popups.LastOrDefault() is { } popup ? $"Popup {popup.GetType().Name} over {Title(page)}" : Title(page);
        text.AppendLine($"=== {title} ===");
        if (Screen.Shown.OfType<Shell>().FirstOrDefault() is { CurrentItem: { } item })
            text.AppendLine("tabs: " + string.Join("  ", item.Items.Select(s => s == item.CurrentItem ? $"[{s.Title}]" : s.Title)));
        foreach (var node in _nodes.Where(n => !n.InRow))
        {
            var line = node.Kind == "row"
                ? string.Join("  ", new[] { node.Text }.Concat(_nodes.Where(n => n.InRow && n.Row == node.Row).Select(n => n.Text)))
                : node.Text;
            text.Append(' ', 2 * node.Depth).AppendLine(line);
        }
        foreach (var dialog in Screen.Dialogs)
        {
            text.AppendLine(dialog switch
            {
                AlertArguments a => $"!! alert \"{a.Title}\": {a.Message}  " + Buttons(a.Accept, a.Cancel),
                PromptArguments p => $"!! prompt \"{p.Title}\": {p.Message}{Quoted(p.Placeholder)}  " + Buttons(p.Accept, p.Cancel),
                ActionSheetArguments s => $"!! sheet \"{s.Title}\": " + Buttons(s.Buttons.Append(s.Destruction).Append(s.Cancel).ToArray()),
                _ => "",
            });
        }
        return text.ToString();
    });

    // Runs a finger's action on the main thread; an open dialog takes every touch until it is answered.
    private void Do(Action action, bool dialog = false)
    {
        Phone.Looper.Invoke(() =>
        {
            if (!dialog && Screen.Dialogs.Count > 0)
                throw new ScreenException("a dialog is open: answer it first (answer, cancel or back)");
            Build();
            action();
        });
        WaitIdle();
    }

    private MyFirebaseMessagingService PushService() => _push ??= new MyFirebaseMessagingService();

    private static void CancelDialog()
    {
        switch (Screen.Dialogs[0])
        {
            case AlertArguments: Screen.AnswerAlert(false); break;
            case PromptArguments: Screen.AnswerPrompt(null); break;
            case ActionSheetArguments sheet: Screen.AnswerActionSheet(sheet.Cancel); break;
        }
    }

    // A finger on a field focuses it; the field that had the focus loses it first.
    private void Focus(VisualElement? view)
    {
        if (_focused == view)
            return;
        if (_focused != null)
            ((IView)_focused).IsFocused = false;
        _focused = view;
        if (view != null)
            ((IView)view).IsFocused = true;
    }

    private static void TapView(View view)
    {
        foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            SendTapped.Invoke(recognizer, new object?[] { view, null });
    }

    // A row's tap: its own tap recognizer, else the list's selection (CollectionView) or item tap (ListView).
    private static void TapRow(Node row)
    {
        var view = row.View as View ?? (row.View as ViewCell)?.View;
        if (view != null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            TapView(view);
        else if (row.List is SelectableItemsView { SelectionMode: not SelectionMode.None } selectable)
            selectable.SelectedItem = row.Item;
        else if (row.List is ListView list && row.View is Cell cell)
            list.NotifyRowTapped(row.Index, cell);
        else if (view != null && FirstTapTarget(view) is { } inner)
            TapView(inner);
        else
            throw new ScreenException($"row #{row.Row} does not answer a tap");
    }

    private static View? FirstTapTarget(Element element) =>
        element is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
            ? v
            : ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().Select(FirstTapTarget).FirstOrDefault(t => t != null);

    private Node Find(string target, Func<Node, bool> fits)
    {
        target = target.Trim();
        IEnumerable<Node> nodes = _nodes;
        if (target.StartsWith('#'))
        {
            var (number, inner) = Split(target[1..], ' ');
            if (!int.TryParse(number, out var row) || _nodes.All(n => n.Row != row))
                throw new ScreenException($"no row {target} on the screen");
            if (inner.Length == 0)
                return _nodes.First(n => n.Kind == "row" && n.Row == row);
            nodes = _nodes.Where(n => n.Row == row && n.Kind != "row");
            target = inner;
        }
        var candidates = nodes.Where(fits).ToList();
        return candidates.FirstOrDefault(n => n.Keys.Any(k => Same(k, target)))
            ?? candidates.FirstOrDefault(n => n.Keys.Any(k => k.Contains(target, StringComparison.OrdinalIgnoreCase)))
            ?? candidates.FirstOrDefault(n => n.Near?.Contains(target, StringComparison.OrdinalIgnoreCase) == true)
            ?? throw new ScreenException($"nothing called '{target}' on the screen to do that with");
    }

    // Walks the page in front and makes its lines (on the main thread).
    private void Build()
    {
        _nodes.Clear();
        _names.Clear();
        _rowCount = 0;
        _near.Clear();
        var page = Screen.CurrentPage;
        if (page == null)
            return;
        if (Screen.Popups.LastOrDefault() is { } popup)
        {
            Walk(popup, 0, 0, false);
            return;
        }
        foreach (var tool in page.ToolbarItems)
            Add(tool, "tool", $"<{tool.Text}>", 0, 0, false, tool.Text);
        Walk(page, 0, 0, false);
    }

    private void Walk(Element element, int depth, int row, bool inRow)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        Names(element);
        var name = _names.GetValueOrDefault(element);
        var named = name != null ? " " + name : "";

        if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
        {
            var texts = Texts(element).ToList();
            var label = name ?? texts.FirstOrDefault() ?? element.GetType().Name;
            Add(element, "tap", $"<tap {label}>", depth, row, inRow, texts.Prepend(name).Append(label).ToArray());
            if (element is Label)
                return;
            depth += inRow ? 0 : 1;
        }

        switch (element)
        {
            case Label label:
                var text = LabelText(label);
                if (text.Length > 0)
                {
                    Add(element, "label", $"\"{text}\"", depth, row, inRow, name, text);
                }
                return;
            case Entry entry:
                Add(element, "entry", $"[entry{named}{Quoted(entry.Placeholder)}] = \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"",
                    depth, row, inRow, name, entry.Placeholder);
                return;
            case Editor editor:
                Add(element, "entry", $"[editor{named}{Quoted(editor.Placeholder)}] = \"{editor.Text}\"", depth, row, inRow, name, editor.Placeholder);
                return;
            case SearchBar search:
                Add(element, "entry", $"[search{named}{Quoted(search.Placeholder)}] = \"{search.Text}\"", depth, row, inRow, name, search.Placeholder);
                return;
            case Picker picker:
                Add(element, "picker", $"[picker{named}{Quoted(picker.Title)}] = \"{(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}\"  options: {string.Join(" | ", picker.Items)}",
                    depth, row, inRow, name, picker.Title);
                return;
            case DatePicker date:
                Add(element, "date", $"[date{named}] = {date.Date:yyyy-MM-dd}", depth, row, inRow, name);
                return;
            case TimePicker time:
                Add(element, "time", $"[time{named}] = {time.Time}", depth, row, inRow, name);
                return;
            case Switch toggle:
                Add(element, "switch", $"[switch{named}] {(toggle.IsToggled ? "on" : "off")}", depth, row, inRow, name);
                return;
            case CheckBox check:
                Add(element, "check", $"[check{named}] {(check.IsChecked ? "[x]" : "[ ]")}", depth, row, inRow, name);
                return;
            case RadioButton radio:
                Add(element, "radio", $"({(radio.IsChecked ? "o" : " ")}) {radio.Content}", depth, row, inRow, name, radio.Content?.ToString());
                return;
            case Button button:
                Add(element, "button", $"<{button.Text}>{(button.IsEnabled ? "" : " (disabled)")}", depth, row, inRow, name, button.Text);
                return;
            case ImageButton imageButton:
                Add(element, "button", $"<{name ?? imageButton.Source?.ToString()}>", depth, row, inRow, name);
                return;
            case ActivityIndicator busy:
                if (busy.IsRunning)
                    Add(element, "busy", "(busy)", depth, row, inRow);
                return;
            case ItemsView items:
                Rows(items, items.ItemsSource, items.ItemTemplate, items.EmptyView, depth, inRow);
                return;
            case ListView list:
                Rows(list, list.ItemsSource, list.ItemTemplate, null, depth, inRow);
                return;
            case SwipeView swipe:
                foreach (var item in swipe.LeftItems.Concat(swipe.RightItems).Concat(swipe.TopItems).Concat(swipe.BottomItems).OfType<SwipeItem>())
                    if (item.IsVisible)
                        Add(item, "swipe", $"{{swipe {item.Text}}}", depth, row, inRow, item.Text);
                break;
        }

        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Walk(child, depth, row, inRow);
    }

    // A list's rows: each item realized from the item template, with the item as its binding context.
    private void Rows(Element list, IEnumerable? source, DataTemplate? template, object? empty, int depth, bool inRow)
    {
        var items = source?.Cast<object>().ToList() ?? new List<object>();
        // As the platform's list adapter does, the header and footer join the list (their bindings and commands).
        if (list is StructuredItemsView { Header: View header })
        {
            if (header.Parent == null)
                list.AddLogicalChild(header);
            Walk(header, depth, 0, inRow);
        }
        if (items.Count == 0)
        {
            if (empty is View emptyView)
                Walk(emptyView, depth, 0, inRow);
            else if (empty != null)
                Add(list, "label", $"\"{empty}\"", depth, 0, inRow, empty.ToString());
        }
        var views = _rowViews.GetOrCreateValue(list);
        foreach (var gone in views.Keys.Where(k => !items.Contains(k)).ToList())
            views.Remove(gone);
        // Every item gets a realized row with its bindings. A CollectionView or ListView on a
        // phone creates views only for the rows in view.
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (!views.TryGetValue(item, out var view))
            {
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
                view = chosen?.CreateContent() as Element ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                view.Parent = list;
                views[item] = view;
            }
            var number = ++_rowCount;
            _nodes.Add(new Node
            {
                View = view, Kind = "row", Text = $"#{number}", Keys = new List<string> { $"#{number}" },
                Depth = depth, Row = number, Item = item, List = list, Index = i,
            });
            _near.Clear();
            var content = view switch
            {
                ViewCell cell => cell.View,
                TextCell cell => new Label { Text = $"{cell.Text} {cell.Detail}".Trim() },
                _ => view,
            };
            if (content != null)
                Walk(content, depth, number, true);
        }
        if (list is StructuredItemsView { Footer: View footer })
        {
            if (footer.Parent == null)
                list.AddLogicalChild(footer);
            Walk(footer, depth, 0, inRow);
        }
    }

    // A view's line; Near is the labels shown since the last field or button, which find a field or
    // button that has no name or placeholder of its own (or shares its text with others).
    private void Add(Element view, string kind, string text, int depth, int row, bool inRow, params string?[] keys)
    {
        _nodes.Add(new Node
        {
            View = view, Kind = kind, Text = text, Depth = depth, Row = row, InRow = inRow,
            Near = kind == "label" ? null : string.Join(" / ", _near),
            Keys = keys.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k!.Trim()).ToList(),
        });
        if (kind == "label")
            _near.Add(text.Trim('"'));
        else
            _near.Clear();
    }

    // Names given by x:Name (the name scope) or by the field that holds the view (pages built in code).
    private void Names(Element element)
    {
        if (element.GetType().Assembly == typeof(Element).Assembly)
            return;
        if (NameScope.GetNameScope(element) is NameScope scope)
            foreach (var (value, name) in (Dictionary<object, string>)NameScopeValues.GetValue(scope)!)
                _names.TryAdd(value, name);
        for (var type = element.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (field.GetValue(element) is Element value && value != element)
                    _names.TryAdd(value, field.Name.Replace("k__BackingField", "").Trim('<', '>'));
    }

    private static IEnumerable<string> Texts(Element element)
    {
        var own = element switch
        {
            Label label => LabelText(label),
            Button button => button.Text,
            _ => null,
        };
        if (!string.IsNullOrWhiteSpace(own))
            yield return own.Trim();
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            if (child is not VisualElement { IsVisible: false })
                foreach (var text in Texts(child))
                    yield return text;
    }

    private static string LabelText(Label label) =>
        (label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text ?? "")
            .Replace("\r", "").Replace('\n', ' ').Trim();

    private static string Title(Page? page)
    {
        if (page == null)
            return "(no page)";
        var title = page.Title;
        if (string.IsNullOrEmpty(title) && Screen.Shown.OfType<Shell>().FirstOrDefault() is { CurrentItem.CurrentItem: { } section })
            title = section.Title;
        return string.IsNullOrEmpty(title) ? page.GetType().Name : $"{title} ({page.GetType().Name})";
    }

    private static string Quoted(string? text) => string.IsNullOrEmpty(text) ? "" : $" \"{text}\"";

    private static string Buttons(params string?[] buttons) =>
        string.Join(" ", buttons.Where(b => !string.IsNullOrEmpty(b)).Select(b => $"[{b}]"));

    private static int IndexOf(IList<string> options, string option)
    {
        for (var i = 0; i < options.Count; i++)
            if (Same(options[i], option))
                return i;
        for (var i = 0; i < options.Count; i++)
            if (options[i].Contains(option.Trim(), StringComparison.OrdinalIgnoreCase))
                return i;
        return -1;
    }

    private static bool Same(string? a, string? b) =>
        a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    private static (string, string) Split(string text, char separator)
    {
        var at = text.IndexOf(separator);
        return at < 0 ? (text.Trim(), "") : (text[..at].Trim(), text[(at + 1)..].Trim());
    }
}
