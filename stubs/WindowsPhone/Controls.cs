// Stand-in for the controls, phone shell, phone toolkit, interactivity, media, input and
// navigation types of Silverlight for Windows Phone, with only the members SuzhouBus calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    /// <summary>
    /// Carries no AddedItems or RemovedItems, which the Silverlight arguments provide.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public enum SelectionMode { Single, Multiple }
    public enum Orientation { Vertical, Horizontal }

    public class TextBlock : FrameworkElement { public string Text { get; set; } }
    public class Image : FrameworkElement { public ImageSource Source { get; set; } }

    public class TextBox : FrameworkElement
    {
        public event RoutedEventHandler GotFocus;
        /// <summary>
        /// Does nothing in this stub, whereas Silverlight's TextBox selects all of its text.
        /// </summary>
        public void SelectAll() { }
    }

    public class ContentControl : FrameworkElement
    {
        object content;
        public object Content
        {
            get { return content; }
            set { Orphan(content); content = value; Adopt(value); }
        }
        internal override IEnumerable<FrameworkElement> LogicalChildren => (content as FrameworkElement) == null
            ? Enumerable.Empty<FrameworkElement>() : new[] { (FrameworkElement)content };
    }

    public class UserControl : ContentControl { }
    public class ScrollViewer : ContentControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    // Holds its child as Content.
    public class Border : ContentControl { public Brush BorderBrush { get; set; } }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new OwnedCollection<UIElement>(Adopt, null); }
        public Collection<UIElement> Children { get; }
        internal override IEnumerable<FrameworkElement> LogicalChildren => Children.OfType<FrameworkElement>();
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { public Orientation Orientation { get; set; } }

    /// <summary>
    /// Items that are elements are their own containers; other items get one built from
    /// ItemTemplate, with the item as its DataContext.
    /// </summary>
    public class ItemsControl : FrameworkElement
    {
        IEnumerable itemsSource;
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();

        public ItemsControl()
        {
            Items = new OwnedCollection<object>(item =>
            {
                var container = item as FrameworkElement ?? (FrameworkElement)ItemTemplate.LoadContent();
                if (container != item) container.DataContext = item;
                Containers.Add(container);
                Adopt(container);
            }, () => { Containers.ForEach(Orphan); Containers.Clear(); });
        }

        public Collection<object> Items { get; }
        public DataTemplate ItemTemplate { get; set; }

        public virtual IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                Items.Clear();
                foreach (var item in value ?? new object[0]) Items.Add(item);
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren => Containers;
    }

    public class ListBox : ItemsControl
    {
        object selectedItem;
        public SelectionMode SelectionMode { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem == value) return;
                selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        internal static Color FromArgb(uint argb) => new Color { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb };
    }

    public static class Colors
    {
        public static Color Purple => Color.FromArgb(0xFF800080);
        public static Color Yellow => Color.FromArgb(0xFFFFFF00);
        public static Color Transparent => Color.FromArgb(0x00FFFFFF);
    }

    public class Brush { }
    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; private set; }
    }

    public class ImageSource { }
    public class Transform { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; private set; }
    }

    // Screen capture: there is no screen to capture here.
    public class WriteableBitmap : ImageSource
    {
        /// <summary>
        /// Ignores the element and the transform, so nothing is rendered and both pixel sizes stay
        /// 0, unlike Silverlight, which draws the element into the bitmap.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform) { }
        public int PixelWidth { get; }
        public int PixelHeight { get; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Always throws in this stub; the phone's SaveJpeg encodes the bitmap as a JPEG into the
        /// stream.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
            => throw new NotSupportedException("no screen capture on the emulator");
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        Unknown, D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    public class GestureEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
    public class NavigationFailedEventArgs : EventArgs { }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}

namespace System.Windows.Interactivity
{
    public abstract class Behavior
    {
        internal abstract void Attach(DependencyObject associatedObject);
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }
        protected virtual void OnAttached() { }
        internal override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }
    }

    public class BehaviorCollection : Collection<Behavior>
    {
        readonly DependencyObject owner;
        internal BehaviorCollection(DependencyObject owner) { this.owner = owner; }
        protected override void InsertItem(int index, Behavior item) { base.InsertItem(index, item); item.Attach(owner); }
    }

    public static class Interaction
    {
        public static BehaviorCollection GetBehaviors(DependencyObject obj) => obj.Behaviors ?? (obj.Behaviors = new BehaviorCollection(obj));
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The app's settings, kept as "key TAB value" lines in a file of the storage folder (the
    /// current directory); the emulator saves them when the app closes.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings settings;
        readonly Dictionary<string, object> values;

        IsolatedStorageSettings()
        {
            // Every value read back from the file is a string, whatever type was saved, while the
            // phone's settings give back each value with its own type.
            values = File.Exists(FileName)
                ? File.ReadAllLines(FileName).Select(l => l.Split(new[] { '\t' }, 2)).ToDictionary(kv => kv[0], kv => (object)kv[1])
                : new Dictionary<string, object>();
        }

        public static IsolatedStorageSettings ApplicationSettings => settings ?? (settings = new IsolatedStorageSettings());
        public bool Contains(string key) => values.ContainsKey(key);
        public bool Remove(string key) => values.Remove(key);
        public object this[string key] { get { return values[key]; } set { values[key] = value; } }
        public void Save() => File.WriteAllLines(FileName, values.Select(kv => kv.Key + "\t" + kv.Value));

        // Saved when the app closes; dropped unsaved when it is ended without closing.
        internal static void Unload(bool save)
        {
            if (save) settings?.Save();
            settings = null;
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    // The phone's picture library: there is none here.
    public class MediaLibrary
    {
        /// <summary>
        /// Throws instead of saving, and returns nothing, where the phone's MediaLibrary returns
        /// the saved Picture.
        /// </summary>
        public void SavePicture(string name, Stream source) => throw new NotSupportedException("no picture library on the emulator");
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public Shell.ApplicationBar ApplicationBar { get; set; }
    }

    /// <summary>
    /// Navigates by XAML path (the page class is the file's x:Class) and keeps a back stack; its
    /// content is the page on screen.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame() { Current = this; }
        internal static PhoneApplicationFrame Current { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Loads and shows the page before it returns, whereas the phone navigates asynchronously
        /// and raises Navigated later.
        /// </summary>
        public bool Navigate(Uri source)
        {
            var xaml = Application.OpenResource(source);
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            var type = Application.Current.GetType().Assembly.GetType(XamlLoader.ClassOf(xaml));
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            if (Content != null) backStack.Push((PhoneApplicationPage)Content);
            Show(page);
            return true;
        }

        /// <summary>
        /// With an empty back stack this returns false, while the phone's GoBack throws
        /// InvalidOperationException.
        /// </summary>
        internal bool GoBack()
        {
            if (backStack.Count == 0) return false;
            Show(backStack.Pop());
            return true;
        }

        void Show(PhoneApplicationPage page)
        {
            page.NavigationService = new NavigationService(this);
            Content = page;
            Navigated?.Invoke(this, new NavigationEventArgs());
        }
    }

    public class PivotItem : ContentControl { public object Header { get; set; } }

    /// <summary>
    /// Selects its first item when first shown, raising SelectionChanged, as the phone does.
    /// </summary>
    public class Pivot : ItemsControl
    {
        int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; SelectionChanged?.Invoke(this, new SelectionChangedEventArgs()); }
        }

        internal override void RaiseLoaded()
        {
            base.RaiseLoaded();
            if (selectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }
    }

    public class AutoCompleteBox : FrameworkElement
    {
        public string Text { get; set; } = "";
        public IEnumerable ItemsSource { get; set; }

        // The drop-down: items that start with the text, while there is text.
        internal IEnumerable<string> Suggestions => Text == "" || ItemsSource == null ? Enumerable.Empty<string>()
            : ItemsSource.Cast<object>().Select(i => i.ToString()).Where(s => s.StartsWith(Text, StringComparison.Ordinal));
    }

    public class WrapPanel : Panel { }

    public class ToggleSwitch : ContentControl
    {
        public object Header { get; set; }
        /// <summary>
        /// Starts null here, while the toolkit's ToggleSwitch starts false.
        /// </summary>
        public bool? IsChecked { get; set; }
        public event RoutedEventHandler Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class MultiselectList : ItemsControl
    {
        bool isSelectionEnabled;
        public IList SelectedItems { get; } = new List<object>();

        public bool IsSelectionEnabled
        {
            get { return isSelectionEnabled; }
            set { isSelectionEnabled = value; if (!value) SelectedItems.Clear(); }
        }

        public override IEnumerable ItemsSource
        {
            get { return base.ItemsSource; }
            set { SelectedItems.Clear(); base.ItemsSource = value; }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }
    public enum IdleDetectionMode { Enabled, Disabled }
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ProgressIndicator
    {
        public string Text { get; set; }
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
    }

    public static class SystemTray
    {
        public static ProgressIndicator ProgressIndicator { get; set; }
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}
