// Stands in for the Android renderer: prints the shown page on the console and carries out the user's commands on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Headless
{
    public class ConsoleScreen
    {
        const string Help = "commands: tap N, type N text (or a number for a slider), pick N k, date N dd.MM.yyyy, toggle N, row N k, refresh N, toolbar k, tab k, menu, back, draw N x,y x,y ..., push title|text|key=value..., notification, quit";

        public static ConsoleScreen Current { get; private set; }

        readonly TextReader input;
        readonly TextWriter output;
        Application app;
        List<Page> shown = new List<Page>();
        readonly List<Element> items = new List<Element>();
        readonly List<ToolbarItem> tools = new List<ToolbarItem>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly HashSet<Cell> seenCells = new HashSet<Cell>();
        StringBuilder screen;
        readonly AutoResetEvent idle = new AutoResetEvent(false);

        /// <summary>The screen printed last.</summary>
        public string Text { get; private set; }

        public ConsoleScreen(TextReader input, TextWriter output)
        {
            Current?.Detach();
            Current = this;
            this.input = input;
            this.output = output;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
                Open(a.Title, a.Message, null, (a.Accept, () => a.SetResult(true)), (a.Cancel, () => a.SetResult(false))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
                Open(a.Title, null, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Select(b => (b, (Action)(() => a.SetResult(b)))).ToArray()));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) =>
                Open(a.Title, a.Message + "\ntype the text" + (string.IsNullOrEmpty(a.Placeholder) ? "" : " (" + a.Placeholder + ")")
                    + (a.Cancel == null ? "" : ", or " + a.Cancel), a.SetResult, (a.Cancel, () => a.SetResult(null))));
            MainLoop.Idle += Refresh;
        }

        void Detach()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MainLoop.Idle -= Refresh;
        }

        public void Attach(Application app) => this.app = app;

        /// <summary>
        /// Reads the commands on another thread and posts each to the main loop once the work before it is done; the end of
        /// input switches the phone off.
        /// </summary>
        public void Start()
        {
            var queue = MainLoop.Queue;
            new Thread(() =>
            {
                for (var line = input.ReadLine(); line != null; line = input.ReadLine())
                {
                    var command = line;
                    idle.WaitOne();
                    if (!MainLoop.Post(queue, () => Command(command)))
                        return;
                }
                MainLoop.Post(queue, Quit);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Switches the phone off: the app's activities finish, then the main loop ends.</summary>
        public void Quit()
        {
            foreach (var activity in AndroidHost.Stack.ToArray().Reverse())
                AndroidHost.Finish(activity);
            Phone.Print("(the phone is off)");
            MainLoop.Stop();
        }

        void Open(string title, string message, Action<string> typed, params (string, Action)[] buttons)
        {
            var d = new Dialog { Typed = typed };
            d.Buttons.AddRange(buttons.Where(b => b.Item1 != null));
            d.Text = "--- " + title + (message == null ? "" : "\n" + message) + "\n"
                + (typed != null ? "" : string.Join("  ", d.Buttons.Select((b, i) => i + 1 + ". " + b.Item1)) + "\n");
            MainLoop.Post(() => dialogs.Add(d));
        }

        void Answer(Dialog d, string line)
        {
            var text = line.Trim();
            var k = d.Buttons.FindIndex(b => string.Equals(b.Item1, text, StringComparison.OrdinalIgnoreCase));
            if (k < 0 && d.Typed == null && int.TryParse(text, out var n) && n >= 1 && n <= d.Buttons.Count)
                k = n - 1;
            if (k < 0 && d.Typed == null && d.Buttons.Count > 1)
            {
                Phone.Print("(answer with a number or a button's text)");
                return;
            }
            dialogs.Remove(d);
            if (k >= 0)
                d.Buttons[k].Item2();
            else if (d.Typed != null)
                d.Typed(line);
            else if (d.Buttons.Count > 0)
                d.Buttons[0].Item2();
        }

        void Command(string line)
        {
            if (dialogs.Count > 0)
            {
                Answer(dialogs[0], line);
                return;
            }
            if (app == null)
            {
                if (line.Trim() == "quit")
                    Quit();
                return;
            }
            var words = line.Trim().Split(' ', 2);
            // Once the app has finished its last activity it is gone from the screen: only the phone's own commands work.
            if (AndroidHost.Stack.Count == 0 && words[0] != "quit" && words[0] != "push" && words[0] != "notification")
            {
                Phone.Print("(the app is closed)");
                return;
            }
            if (AndroidHost.Stack.LastOrDefault()?.Started == false)
                AndroidHost.Start();
            var rest = words.Length > 1 ? words[1].Trim().Split(' ', 2) : new[] { "" };
            var arg = rest.Length > 1 ? rest[1] : "";
            int.TryParse(rest[0], out var n);
            int.TryParse(arg, out var k);
            // tab and toolbar take the number of a tab or a toolbar item, not of an element.
            var e = words[0] != "tab" && words[0] != "toolbar" && n >= 1 && n <= items.Count ? items[n - 1] : null;
            var chain = Chain();
            var flyout = chain.OfType<FlyoutPage>().FirstOrDefault();
            var tabs = chain.OfType<TabbedPage>().FirstOrDefault();
            var cells = (e as ListView)?.TemplatedItems;
            var points = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(',')).Select(p => p.Length == 2
                && double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y) ? new Point(x, y) : (Point?)null).ToList();
            var done = Enabled(e);
            switch (done ? words[0] : null)
            {
                case "":
                    Text = null;
                    break;
                case "tap":
                    done = Tap(e);
                    break;
                case "type":
                    if (e is Entry entry)
                    {
                        // The whole text arrives at once and Completed follows straight away; on
                        // Android TextChanged fires per keystroke and Completed only when the
                        // keyboard's action key is pressed.
                        entry.Text = arg;
                        entry.SendCompleted();
                    }
                    else if (e is Editor editor)
                        editor.Text = arg;
                    else if (e is Slider slider && double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        slider.Value = value;
                    else if (e is Stepper stepper && double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        stepper.Value = value;
                    else
                        done = false;
                    break;
                case "pick":
                    if (e is Picker picker && k >= 1 && k <= picker.Items.Count)
                        picker.SelectedIndex = k - 1;
                    else
                        done = false;
                    break;
                case "date":
                    if (e is DatePicker datePicker && DateTime.TryParseExact(arg.Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        datePicker.Date = date;
                    else
                        done = false;
                    break;
                case "toggle":
                    if (e is Switch sw)
                        sw.IsToggled = !sw.IsToggled;
                    else if (e is CheckBox box)
                        box.IsChecked = !box.IsChecked;
                    else
                        done = false;
                    break;
                case "row":
                    if (cells != null && k >= 1 && k <= cells.Count)
                        ((ListView)e).NotifyRowTapped(k - 1, cells[k - 1]);
                    else
                        done = false;
                    break;
                case "refresh":
                    if (e is ListView list && list.IsPullToRefreshEnabled)
                        list.BeginRefresh();
                    else
                        done = false;
                    break;
                case "toolbar":
                    if (done = n >= 1 && n <= tools.Count)
                        ((IMenuItemController)tools[n - 1]).Activate();
                    break;
                case "tab":
                    if (done = tabs != null && n >= 1 && n <= tabs.Children.Count)
                        tabs.CurrentPage = tabs.Children[n - 1];
                    break;
                case "menu":
                    if (done = flyout != null)
                        flyout.IsPresented = !flyout.IsPresented;
                    break;
                case "back":
                    Back(flyout);
                    break;
                case "draw":
                    if (e is SignaturePad.Forms.SignaturePadView pad && points.Count > 0 && points.All(p => p != null))
                        pad.AddStroke(points.Select(p => p.Value).ToList());
                    else
                        done = false;
                    break;
                case "push":
                    var parts = words.Length > 1 ? words[1].Split('|') : new string[0];
                    AndroidHost.DeliverPush(parts.ElementAtOrDefault(0), parts.ElementAtOrDefault(1),
                        parts.Skip(2).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.ElementAtOrDefault(1)))
                        .ContinueWith(t => Phone.Print("error: " + t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
                    break;
                case "notification":
                    done = AndroidHost.TapLastNotification();
                    break;
                case "quit":
                    Quit();
                    break;
                case null:
                    break;
                default:
                    Phone.Print(Help);
                    break;
            }
            if (!done)
                Phone.Print("(can't do that: " + line + ")");
        }

        /// <summary>As on Android, an element takes no input while it or a layout or page around it is disabled.</summary>
        static bool Enabled(Element e) => !(e is VisualElement v) || v.IsEnabled && Enabled(v.Parent);

        /// <summary>A tap on a button, or on the nearest element (the element or a layout around it) that takes taps.</summary>
        bool Tap(Element e)
        {
            if (e is Button button)
            {
                // Only Clicked and the button's command run; a real tap on Android also raises the
                // button's Pressed and Released events.
                button.SendClicked();
                return true;
            }
            for (; e is View view; e = e.Parent)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                // Each recognizer fires on one tap whatever its NumberOfTapsRequired; on Android
                // one that needs two taps waits for a double tap.
                foreach (var t in taps)
                    t.SendTapped(view);
                if (taps.Count > 0)
                    return true;
            }
            return false;
        }

        void Back(FlyoutPage flyout)
        {
            if (flyout != null && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return;
            }
            var modals = app.MainPage.Navigation.ModalStack;
            var top = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            if (top.SendBackButtonPressed())
                return;
            if (modals.Count > 0)
            {
                app.MainPage.Navigation.PopModalAsync();
                return;
            }
            Phone.Print("(the app went to the background; the next command brings it back)");
            // Here the app goes to the background and stays alive; on Android 10, which
            // Build.VERSION reports in this stub, the back key at the root activity finishes it
            // instead.
            AndroidHost.ToBack();
        }

        /// <summary>The pages shown, from the main page (or the top modal page) down to the page that fills the screen.</summary>
        List<Page> Chain()
        {
            var chain = new List<Page>();
            var modals = app?.MainPage?.Navigation.ModalStack;
            for (var p = modals?.Count > 0 ? modals[modals.Count - 1] : app?.MainPage; p != null;)
            {
                chain.Add(p);
                p = p is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : p is NavigationPage nav ? nav.CurrentPage : (p as TabbedPage)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>The pages a phone has on its screen (a flyout's menu too): they get Appearing and Disappearing.</summary>
        static void Shown(Page p, List<Page> into)
        {
            if (p == null)
                return;
            into.Add(p);
            if (p is FlyoutPage f)
            {
                Shown(f.Flyout, into);
                Shown(f.Detail, into);
            }
            else
                Shown(p is NavigationPage nav ? nav.CurrentPage : (p as TabbedPage)?.CurrentPage, into);
        }

        void Refresh()
        {
            idle.Set();
            if (app == null)
                return;
            var chain = Chain();
            var now = new List<Page>();
            Shown(chain.FirstOrDefault(), now);
            foreach (var p in shown.Except(now).Reverse())
                p.SendDisappearing();
            foreach (var p in now.Except(shown))
                p.SendAppearing();
            shown = now;

            items.Clear();
            tools.Clear();
            screen = new StringBuilder();
            var title = chain.Where(p => !(p.Parent is TabbedPage) && !string.IsNullOrEmpty(p.Title)).Select(p => p.Title).LastOrDefault();
            screen.AppendLine("=== " + (title ?? chain.LastOrDefault()?.GetType().Name) + (chain.OfType<FlyoutPage>().Any(f => f.IsPresented) ? " (menu)" : "") + " ===");
            var tabs = chain.OfType<TabbedPage>().FirstOrDefault();
            if (tabs != null)
                screen.AppendLine("tabs: " + string.Join("  ", tabs.Children.Select((c, i) => i + 1 + (c == tabs.CurrentPage ? " [" + c.Title + "]" : " " + c.Title))));
            tools.AddRange(chain.SelectMany(p => p.ToolbarItems));
            if (tools.Count > 0)
                screen.AppendLine("toolbar: " + string.Join("  ", tools.Select((t, i) => i + 1 + " " + (string.IsNullOrEmpty(t.Text) ? (t.IconImageSource as FileImageSource)?.File : t.Text))));
            if (chain.Count > 0)
                Walk(chain[chain.Count - 1], false);
            if (dialogs.Count > 0)
                screen.Append(dialogs[0].Text);
            var text = screen.ToString();
            if (text == Text)
                return;
            Text = text;
            lock (output)
            {
                output.WriteLine();
                output.Write(text);
                output.Flush();
            }
        }

        /// <summary>Numbers the shown elements under e in order; a layout that takes taps marks what it holds.</summary>
        void Walk(Element e, bool tappable)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            var tap = e is View view && !(e is Button) && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            tappable |= tap;
            var shown = Show(e);
            if (shown == "")
                return;
            if (shown != null)
            {
                items.Add(e);
                var interactive = !(e is Label || e is Image || e is ActivityIndicator);
                screen.AppendLine($"{items.Count,2}. {shown}" + (tappable ? " (tap)" : "")
                    + (interactive && !Enabled(e) ? " (disabled)" : ""));
                if (e is ListView list)
                    Rows(list);
                return;
            }
            var count = items.Count;
            foreach (var child in ((IElementController)e).LogicalChildren)
                Walk(child, tappable);
            if (tap && items.Count == count)
            {
                items.Add(e);
                screen.AppendLine($"{items.Count,2}. (tap)");
            }
        }

        void Rows(ListView list)
        {
            var cells = list.TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                if (seenCells.Add(cell))
                    list.SendCellAppearing(cell);
                var texts = new List<string>();
                if (cell is TextCell t)
                    texts.AddRange(new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s)));
                else if (cell is ViewCell vc)
                    Texts(vc.View, texts);
                screen.AppendLine($"      {i + 1}) " + string.Join(" | ", texts));
            }
        }

        static void Texts(Element e, List<string> into)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            var shown = Show(e);
            if (shown == null)
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Texts(child, into);
            else if (shown != "")
                into.Add(shown);
        }

        /// <summary>How an element looks on the console: null for a layout (its children are shown), "" for nothing.</summary>
        static string Show(Element e)
        {
            switch (e)
            {
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text ?? "";
                case Entry entry:
                    return "[" + entry.Placeholder + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "]";
                case Editor editor:
                    return "[" + editor.Placeholder + ": " + editor.Text + "]";
                case Button button:
                    return "<" + button.Text + ">";
                case Switch sw:
                    return "switch " + (sw.IsToggled ? "on" : "off");
                case Plugin.InputKit.Shared.Controls.CheckBox kitBox:
                    return (kitBox.IsChecked ? "[x] " : "[ ] ") + kitBox.Text;
                case CheckBox box:
                    return box.IsChecked ? "[x]" : "[ ]";
                case Picker picker:
                    return picker.Title + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + "  ("
                        + string.Join("; ", picker.Items.Select((s, i) => i + 1 + " " + s)) + ")";
                case DatePicker datePicker:
                    return "date " + datePicker.Date.ToString("dd.MM.yyyy");
                case Slider slider:
                    return "slider " + slider.Value.ToString(CultureInfo.InvariantCulture);
                case Stepper stepper:
                    return "stepper " + stepper.Value.ToString(CultureInfo.InvariantCulture);
                case ListView list:
                    return "list" + (list.IsRefreshing ? " (refreshing)" : "") + ":";
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(loading)" : "";
                case FormsPlugin.Iconize.IconImage icon:
                    return "(image " + icon.Icon + ")";
                case Image image:
                    return "(image" + (image.Source is FileImageSource file ? " " + file.File : "") + ")";
                case SignaturePad.Forms.SignaturePadView pad:
                    return "(signature pad: " + pad.StrokeCount + " strokes)";
                case BoxView _:
                    return "";
                case Layout _:
                    return null;
                case View view:
                    return "(" + view.GetType().Name + ")";
                default:
                    return null;
            }
        }

        class Dialog
        {
            public string Text;
            public readonly List<(string, Action)> Buttons = new List<(string, Action)>();
            public Action<string> Typed;
        }
    }
}
