// Stand-in for Silverlight for Windows Phone's System.Windows core: the application, the element
// tree with inherited DataContext, bindings and Loaded, and the one UI thread's dispatcher and timers.
// Only the members that SuzhouBus calls are here.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    /// <summary>
    /// Silverlight for Windows Phone also has OKCancel, and its MessageBoxResult also has None,
    /// Cancel, Yes and No; this stub has only OK.
    /// </summary>
    public enum MessageBoxButton { OK }
    public enum MessageBoxResult { OK }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Application
    {
        public Application()
        {
            Current = this;
            // This theme resource is fixed to the dark theme's Collapsed, whereas on a phone it
            // follows the user's light or dark theme.
            Resources["PhoneLightThemeVisibility"] = Visibility.Collapsed;   // the dark theme
        }
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var stream = OpenResource(uriResource);
            return stream == null ? null : new StreamResourceInfo { Stream = stream };
        }

        // "/Assembly;component/path" or, for the app itself, "/path".
        internal static Stream OpenResource(Uri uri)
        {
            var path = uri.OriginalString.TrimStart('/');
            var at = path.IndexOf(";component/", StringComparison.Ordinal);
            var assembly = at < 0 ? Current.GetType().Assembly
                : AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == path.Substring(0, at));
            return assembly.GetManifestResourceStream(at < 0 ? path : path.Substring(at + 11));
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        /// <summary>
        /// Unlike the phone's modal dialog, this returns OK at once, with no wait and no choice for
        /// the user.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Microsoft.Phone.Emulator.Say(caption, messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class DependencyObject
    {
        internal BehaviorCollection Behaviors;
        public Dispatcher Dispatcher => Dispatcher.UI;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<GestureEventArgs> DoubleTap;

        internal void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        internal bool HasDoubleTap => DoubleTap != null;
        internal void OnDoubleTap() => DoubleTap?.Invoke(this, new GestureEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        bool hasDataContext;
        internal readonly List<Binding> Bindings = new List<Binding>();
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public double Width { get; set; }
        public FrameworkElement Parent { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event RoutedEventHandler Loaded;

        // Inherited from the parent unless set here.
        public object DataContext
        {
            get { return hasDataContext ? dataContext : Parent?.DataContext; }
            set { dataContext = value; hasDataContext = true; RefreshBindings(); }
        }

        public object FindName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                if (e.NameScope != null)
                {
                    object found;
                    return e.NameScope.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren => Enumerable.Empty<FrameworkElement>();

        // Shown when its root is the frame, which holds only the page on screen.
        internal bool IsShown => Parent != null ? Parent.IsShown : this is Microsoft.Phone.Controls.PhoneApplicationFrame;

        internal void Adopt(object child)
        {
            var element = child as FrameworkElement;
            if (element == null) return;
            element.Parent = this;
            element.RefreshBindings();
            if (IsShown) element.RaiseLoaded();
        }

        internal void Orphan(object child)
        {
            var element = child as FrameworkElement;
            if (element != null) element.Parent = null;
        }

        internal virtual void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
            foreach (var child in LogicalChildren.ToList()) child.RaiseLoaded();
        }

        void RefreshBindings()
        {
            foreach (var binding in Bindings) binding.Update();
            foreach (var child in LogicalChildren.Where(c => !c.hasDataContext)) child.RefreshBindings();
        }
    }

    public class DataTemplate
    {
        internal Xml.Linq.XElement Content;
        internal XamlContext Context;

        public DependencyObject LoadContent() => XamlLoader.LoadTemplate(this);
    }

    // A collection that tells its owner of each item added, and when it is cleared.
    class OwnedCollection<T> : Collection<T>
    {
        readonly Action<T> added;
        readonly Action cleared;
        public OwnedCollection(Action<T> added, Action cleared) { this.added = added; this.cleared = cleared; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); added(item); }
        protected override void ClearItems() { base.ClearItems(); cleared?.Invoke(); }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost { public Settings Settings { get; } = new Settings(); }
    /// <summary>
    /// Setting EnableFrameRateCounter only stores the flag here; no counter is drawn.
    /// </summary>
    public class Settings { public bool EnableFrameRateCounter { get; set; } }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo { public Stream Stream { get; internal set; } }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread's queue, which is also its SynchronizationContext: WebClient completions come
    /// back here, and its operation count says when replies are still due.
    /// </summary>
    public class Dispatcher : SynchronizationContext
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        int repliesDue;

        /// <summary>
        /// Returns nothing, whereas Silverlight's BeginInvoke returns a DispatcherOperation; the
        /// call runs only when RunUntilIdle drains the queue.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue) { queue.Enqueue(a); Monitor.PulseAll(queue); }
        }

        public override void Post(SendOrPostCallback d, object state) => BeginInvoke(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref repliesDue);
        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref repliesDue);
            lock (queue) Monitor.PulseAll(queue);
        }
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs queued calls and due timers on the calling thread until idle: queue empty, no reply
        /// due and no timer due within a second. An exception goes to Application.UnhandledException;
        /// one left unhandled stops the app, and is thrown from here.
        /// </summary>
        internal void RunUntilIdle()
        {
            var old = Current;
            SetSynchronizationContext(this);
            try
            {
                while (true)
                {
                    Action next = null;
                    lock (queue)
                    {
                        var timer = Timers.OrderBy(t => t.Due).FirstOrDefault();
                        var now = DateTime.Now;
                        if (queue.Count > 0) next = queue.Dequeue();
                        else if (timer != null && timer.Due <= now) next = timer.Fire;
                        else if (repliesDue == 0 && (timer == null || timer.Due > now.AddSeconds(1))) return;
                        else Monitor.Wait(queue, timer == null ? Timeout.InfiniteTimeSpan : timer.Due - now);
                    }
                    if (next != null) Invoke(next);
                }
            }
            finally { SetSynchronizationContext(old); }
        }

        static void Invoke(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                Console.Error.WriteLine("exception on the UI thread: " + e);
                var args = new ApplicationUnhandledExceptionEventArgs(e);
                Application.Current?.OnUnhandledException(args);
                if (!args.Handled) throw;
            }
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        /// <summary>
        /// Ticks come only while RunUntilIdle runs, and a timer due more than a second ahead lets
        /// that loop return, so a long Interval may not tick before the next run.
        /// </summary>
        public void Start()
        {
            Due = DateTime.Now + Interval;
            if (!Dispatcher.UI.Timers.Contains(this)) Dispatcher.UI.Timers.Add(this);
        }

        public void Stop() => Dispatcher.UI.Timers.Remove(this);

        internal void Fire()
        {
            Due = DateTime.Now + Interval;
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
