// Stand-in for the phone itself: the emulator loads the app, makes its storage folder the current
// directory, creates its Application, raises Launching, opens the manifest's NavigationPage, then
// takes one typed touch per line and prints the screen as plain text once the UI thread is idle.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public static class Emulator
    {
        static readonly StringBuilder messages = new StringBuilder();
        static bool closed;

        /// <summary>Usage: Microsoft.Phone.exe APP.dll [STORAGE-FOLDER], then touches on standard input.</summary>
        public static int Main(string[] args)
        {
            var app = Assembly.LoadFrom(args[0]);
            Console.WriteLine(Start(app, args.Length > 1 ? args[1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app.GetName().Name)));
            for (string line; (line = Console.ReadLine()) != null;)
            {
                try { Console.WriteLine(Touch(line)); }
                catch (ArgumentException e) { Console.WriteLine("? " + e.Message); }
                if (closed) return 0;
            }
            Touch("quit");
            return 0;
        }

        internal static void Say(string caption, string text) => messages.AppendLine("message: " + caption + "\n" + text);

        public static string Start(Assembly app, string storageFolder)
        {
            Directory.CreateDirectory(storageFolder);
            Directory.SetCurrentDirectory(storageFolder);
            IsolatedStorageSettings.Unload(false);
            SystemTray.ProgressIndicator = null;
            Dispatcher.UI.Timers.Clear();
            closed = false;
            return Run(() =>
            {
                Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.OnLaunching();
                var manifest = XDocument.Load(Application.OpenResource(new Uri("/Properties/WMAppManifest.xml", UriKind.Relative)));
                var page = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
                PhoneApplicationFrame.Current.Navigate(new Uri("/" + page, UriKind.Relative));
            });
        }

        /// <summary>
        /// type NAME TEXT | tap TEXT [N] | doubletap TEXT [N] | back | quit; returns the screen after it.
        /// </summary>
        public static string Touch(string line)
        {
            var words = line.Trim().Split(' ');
            var rest = string.Join(" ", words.Skip(1));
            int n;
            if (words.Length > 2 && words[0] != "type" && int.TryParse(words.Last(), out n)) rest = string.Join(" ", words.Skip(1).Take(words.Length - 2));
            else n = 1;
            var frame = PhoneApplicationFrame.Current;
            switch (words[0])
            {
                case "type":
                    var name = words.Length > 1 ? words[1] : "";
                    var box = frame.FindPage().FindName(name) as AutoCompleteBox;
                    if (box == null) throw new ArgumentException("no text box named " + name);
                    return Run(() => TypeInto(box, string.Join(" ", words.Skip(2))));
                case "tap":
                    return Run(Find(Tappable(frame.FindPage()), rest, n));
                case "doubletap":
                    return Run(Find(Walk(frame.FindPage()).Where(e => e.HasDoubleTap).Select(e => Target(0, Texts(e), e.OnDoubleTap)), rest, n));
                case "back":
                    return Run(() => { if (!frame.GoBack()) Close(); });
                case "quit":
                    return Run(Close);
                default:
                    throw new ArgumentException("touches: type NAME TEXT, tap TEXT [N], doubletap TEXT [N], back, quit");
            }
        }

        // One key at a time through KeyDown; a key the handler marks handled is not entered.
        static void TypeInto(AutoCompleteBox box, string text)
        {
            box.Text = "";
            foreach (var c in text)
            {
                // Only digits and ASCII letters get their own Key, so every other character, space
                // included, arrives as Key.Unknown, where the phone's keyboard reports keys such
                // as Space.
                var key = char.IsDigit(c) ? Key.D0 + (c - '0') : c < 128 && char.IsLetter(c) ? Key.A + (char.ToUpper(c) - 'A') : Key.Unknown;
                var e = new KeyEventArgs(key);
                box.OnKeyDown(e);
                if (!e.Handled) box.Text += c;
            }
        }

        static void Close()
        {
            PhoneApplicationService.Current.OnClosing();
            IsolatedStorageSettings.Unload(true);
            closed = true;
            messages.AppendLine("(the app has closed)");
        }

        /// <summary>Runs the action on the UI thread, then the thread until idle; returns the screen.</summary>
        public static string Run(Action action)
        {
            Dispatcher.UI.BeginInvoke(action);
            Dispatcher.UI.RunUntilIdle();
            return Screen();
        }

        // What a touch can hit: its kind (the order in which kinds are matched), the texts it answers to, what it does.
        static Tuple<int, IEnumerable<string>, Action> Target(int kind, IEnumerable<string> keys, Action act) => Tuple.Create(kind, keys, act);

        static Action Find(IEnumerable<Tuple<int, IEnumerable<string>, Action>> targets, string text, int n)
        {
            var found = targets.Where(t => t.Item2.Contains(text)).OrderBy(t => t.Item1).Skip(n - 1).FirstOrDefault();
            if (found == null) throw new ArgumentException("nothing shown to touch: " + text + " " + n);
            return found.Item3;
        }

        // Buttons, app-bar buttons, switches, pivot headers, suggestions, list items.
        static IEnumerable<Tuple<int, IEnumerable<string>, Action>> Tappable(PhoneApplicationPage page)
        {
            foreach (var e in Walk(page))
            {
                var button = e as Button;
                var toggle = e as ToggleSwitch;
                var pivot = e as Pivot;
                var box = e as AutoCompleteBox;
                var list = e as ItemsControl;
                if (button != null) yield return Target(0, new[] { button.Name, button.Content as string }, button.OnClick);
                else if (toggle != null) yield return Target(2, new[] { toggle.Header as string, toggle.Content as string },
                    () => { toggle.IsChecked = toggle.IsChecked != true; toggle.OnClick(); });
                else if (pivot != null)
                    for (int i = 0; i < pivot.Containers.Count; i++) { var index = i; yield return Target(3, new[] { ((PivotItem)pivot.Containers[i]).Header as string }, () => pivot.SelectedIndex = index); }
                else if (box != null)
                    foreach (var s in box.Suggestions.ToList()) yield return Target(4, new[] { s }, () => box.Text = s);
                else if (list != null)
                    foreach (var item in Shown(list).ToList()) yield return Target(5, Texts(item), () => Select(list, item.DataContext));
            }
            foreach (ApplicationBarIconButton b in Bar(page)) yield return Target(1, new[] { b.Text }, b.OnClick);
        }

        // A tap selects a list item, or checks it while its list is in selection mode.
        static void Select(ItemsControl list, object item)
        {
            var multi = list as MultiselectList;
            if (list is ListBox) ((ListBox)list).SelectedItem = item;
            else if (multi != null && multi.IsSelectionEnabled)
            {
                if (multi.SelectedItems.Contains(item)) multi.SelectedItems.Remove(item);
                else multi.SelectedItems.Add(item);
            }
        }

        static PhoneApplicationPage FindPage(this PhoneApplicationFrame frame) => (PhoneApplicationPage)frame.Content;

        static IEnumerable<object> Bar(PhoneApplicationPage page) => page.ApplicationBar != null && page.ApplicationBar.IsVisible
            ? page.ApplicationBar.Buttons.Cast<object>() : Enumerable.Empty<object>();

        // The shown children: a pivot shows its selected item only.
        static IEnumerable<FrameworkElement> Shown(FrameworkElement e)
        {
            var pivot = e as Pivot;
            var children = pivot == null ? e.LogicalChildren : pivot.Containers.Skip(pivot.SelectedIndex).Take(pivot.SelectedIndex < 0 ? 0 : 1);
            return children.Where(c => c.Visibility == Visibility.Visible);
        }

        static IEnumerable<FrameworkElement> Walk(FrameworkElement e) => new[] { e }.Concat(Shown(e).SelectMany(Walk));

        static IEnumerable<string> Texts(FrameworkElement e) => Walk(e).OfType<TextBlock>().Select(t => t.Text).Concat(new[] { e.Name });

        /// <summary>The message boxes shown since the last screen, then the page as plain text.</summary>
        public static string Screen()
        {
            var screen = new StringBuilder(messages.ToString());
            messages.Clear();
            var page = PhoneApplicationFrame.Current?.FindPage();
            if (page == null || closed) return screen.ToString();
            screen.AppendLine("== " + page.GetType().Name + " ==");
            foreach (var line in Render(page)) screen.AppendLine(line);
            var buttons = Bar(page).Cast<ApplicationBarIconButton>().Select(b => "[" + b.Text + "]").ToList();
            if (buttons.Any()) screen.AppendLine("app bar: " + string.Join(" ", buttons));
            var progress = SystemTray.ProgressIndicator;
            if (progress != null && progress.IsVisible) screen.AppendLine("progress: " + progress.Text);
            return screen.ToString();
        }

        static List<string> Render(FrameworkElement e)
        {
            var shown = Shown(e).ToList();
            var children = shown.Select(Render).ToList();
            var lines = children.SelectMany(l => l).ToList();
            var text = e as TextBlock;
            var box = e as AutoCompleteBox;
            var toggle = e as ToggleSwitch;
            var image = e as Image;
            var pivot = e as Pivot;
            var list = e as ItemsControl;
            var stack = e as StackPanel;
            var brush = (e as Border)?.BorderBrush as SolidColorBrush;
            if (text != null && !string.IsNullOrEmpty(text.Text)) lines.Add(text.Text);
            else if (box != null) lines.Add(box.Name + ": [" + box.Text + "]" + (box.Suggestions.Any() ? "  suggestions: " + string.Join(" ", box.Suggestions) : ""));
            else if (toggle != null) return new List<string> { toggle.Header + ": (" + toggle.Content + ")" };
            else if (e is Button) return new List<string> { "[" + (((Button)e).Content as string ?? string.Join(" ", new[] { e.Name }.Concat(lines))) + "]" };
            else if (image != null) lines.Add((image.Source as BitmapImage)?.UriSource.OriginalString);
            else if (pivot != null)
                lines.Insert(0, "pivot: " + string.Join(" ", pivot.Containers.Select((c, i) => i == pivot.SelectedIndex ? "<" + ((PivotItem)c).Header + ">" : ((PivotItem)c).Header)));
            else if (list != null)
            {
                var multi = list as MultiselectList;
                lines = shown.Zip(children, (c, item) => item.Select((l, i) =>
                    (i > 0 ? "    " : multi != null && multi.IsSelectionEnabled ? (multi.SelectedItems.Contains(c.DataContext) ? "[x] " : "[ ] ") : "  - ") + l))
                    .SelectMany(l => l).ToList();
            }
            else if (stack != null && stack.Orientation == Orientation.Horizontal && lines.Any()) lines = new List<string> { string.Join(" ", lines) };
            else if (brush != null && brush.Color.A != 0 && lines.Any())
                lines[0] = "{" + typeof(Colors).GetProperties().First(p => p.GetValue(null).Equals(brush.Color)).Name + "} " + lines[0];
            return lines;
        }
    }
}
