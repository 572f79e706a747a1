// Stand-in for Silverlight's XAML parser, behind Application.LoadComponent and DataTemplate: creates
// the elements, sets simple properties, wires events to the component's handlers by name, registers
// x:Names, keeps keyed resources, {StaticResource}, one-way {Binding Path[, Converter=...]} and
// attached behaviors. Attributes and property elements with no property here (layout, style) are
// skipped; an element type it cannot find is an error.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows
{
    class XamlContext
    {
        public object Component;                      // owns the event handlers
        public ResourceDictionary Resources;          // the component's own
        public Dictionary<string, object> Names = new Dictionary<string, object>();

        /// <summary>
        /// Keys are looked up only in the component's and the application's dictionaries, not in
        /// the resources of elements between them as in Silverlight; a key in neither throws
        /// KeyNotFoundException.
        /// </summary>
        public object Resource(string key) => Resources.ContainsKey(key) ? Resources[key] : Application.Current.Resources[key];
    }

    static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static string ClassOf(Stream xaml) => (string)XDocument.Load(xaml).Root.Attribute(X + "Class");

        internal static void Load(object component, Uri uri)
        {
            var element = component as FrameworkElement;
            var context = new XamlContext
            {
                Component = component,
                Resources = element != null ? element.Resources : ((Application)component).Resources
            };
            using (var xaml = Application.OpenResource(uri)) Apply(component, XDocument.Load(xaml).Root, context);
            if (element != null) element.NameScope = context.Names;
        }

        internal static DependencyObject LoadTemplate(DataTemplate template)
        {
            var context = new XamlContext { Component = template.Context.Component, Resources = template.Context.Resources };
            var root = (FrameworkElement)Create(template.Content, context);
            root.NameScope = context.Names;
            return root;
        }

        static object Create(XElement xaml, XamlContext context)
        {
            var type = Resolve(xaml.Name);
            if (type == typeof(DataTemplate)) return new DataTemplate { Content = xaml.Elements().Single(), Context = context };
            var obj = Activator.CreateInstance(type);
            Apply(obj, xaml, context);
            return obj;
        }

        static Type Resolve(XName name)
        {
            var ns = name.NamespaceName;
            var platform = typeof(Application).Assembly;
            var type = ns.StartsWith("clr-namespace:")
                ? new[] { Application.Current.GetType().Assembly, platform }
                    .Select(a => a.GetType(ns.Substring(14).Split(';')[0] + "." + name.LocalName)).FirstOrDefault(t => t != null)
                : platform.GetExportedTypes().FirstOrDefault(t => t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            if (type == null) throw new InvalidOperationException("XAML element type not found: " + name);
            return type;
        }

        static void Apply(object obj, XElement xaml, XamlContext context)
        {
            var type = obj.GetType();
            foreach (var attribute in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name;
                if (name == X + "Name")
                {
                    context.Names[attribute.Value] = obj;
                    ((FrameworkElement)obj).Name = attribute.Value;
                    continue;
                }
                if (name.Namespace != XNamespace.None || name.LocalName.Contains('.')) continue;
                var ev = type.GetEvent(name.LocalName);
                if (ev != null)
                {
                    var handler = context.Component.GetType().GetMethod(attribute.Value, Instance);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, context.Component, handler));
                    continue;
                }
                var property = type.GetProperty(name.LocalName);
                if (property == null) continue;
                if (attribute.Value.StartsWith("{Binding"))
                    ((FrameworkElement)obj).Bindings.Add(ParseBinding((FrameworkElement)obj, property, attribute.Value, context));
                else
                    property.SetValue(obj, Value(attribute.Value, property.PropertyType, context));
            }

            foreach (var child in xaml.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(obj, Create(child, context), child);
                    continue;
                }
                // A property element: a collection to fill, an attached collection (Interaction.Behaviors), or a value.
                var propertyName = child.Name.LocalName.Substring(dot + 1);
                var property = type.GetProperty(propertyName);
                var getter = property != null ? null
                    : Resolve(child.Name.Namespace + child.Name.LocalName.Substring(0, dot)).GetMethod("Get" + propertyName);
                if (property == null && getter == null) continue;
                var current = getter != null ? getter.Invoke(null, new[] { obj }) : property.GetValue(obj);
                if (current is IList || current is IDictionary)
                    foreach (var item in child.Elements()) AddContent(current, Create(item, context), item);
                else
                    property.SetValue(obj, Create(child.Elements().Single(), context));
            }
        }

        static void AddContent(object parent, object child, XElement xaml)
        {
            var dictionary = parent as IDictionary;
            if (dictionary != null) { dictionary[(string)xaml.Attribute(X + "Key")] = child; return; }
            if (parent is IList) { ((IList)parent).Add(child); return; }
            var type = parent.GetType();
            var items = type.GetProperty("Children") ?? type.GetProperty("Items") ?? type.GetProperty("Buttons");
            if (items != null) ((IList)items.GetValue(parent)).Add(child);
            else type.GetProperty("Content").SetValue(parent, child);
        }

        static object Value(string text, Type type, XamlContext context)
        {
            // Only StaticResource markup, enums, Uri, object and IConvertible types are converted;
            // strings that Silverlight's type converters accept, such as Width="Auto", throw here.
            if (text.StartsWith("{StaticResource ")) return context.Resource(text.Substring(16).TrimEnd('}').Trim());
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(object)) return text;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        // {Binding Name}, {Binding Path=Name}, {Binding Converter={StaticResource Key}}
        static Binding ParseBinding(FrameworkElement target, PropertyInfo property, string text, XamlContext context)
        {
            var binding = new Binding { Target = target, Property = property, Path = "" };
            int depth = 0, start = 8;
            for (int i = 8; i < text.Length - 1; i++)
            {
                if (text[i] == '{') depth++;
                if (text[i] == '}') depth--;
                // Only Converter is understood; any other key, such as Mode or ConverterParameter,
                // is taken as the path, so Mode=TwoWay would bind to a property named TwoWay.
                if (depth == 0 && (text[i + 1] == ',' || i + 1 == text.Length - 1))
                {
                    var part = text.Substring(start, i + 1 - start).Trim().Split(new[] { '=' }, 2);
                    if (part[0] == "Converter") binding.Converter = (IValueConverter)Value(part[1].Trim(), typeof(object), context);
                    else binding.Path = part[part.Length - 1].Trim();
                    start = i + 2;
                }
            }
            return binding;
        }
    }

    /// <summary>
    /// One-way from the target's inherited DataContext, refreshed when the source raises
    /// PropertyChanged for the bound property.
    /// </summary>
    class Binding
    {
        public FrameworkElement Target;
        public PropertyInfo Property;
        public string Path;
        public IValueConverter Converter;
        INotifyPropertyChanged source;

        public void Update()
        {
            var context = Target.DataContext;
            if (source != null) source.PropertyChanged -= Changed;
            source = context as INotifyPropertyChanged;
            if (source != null) source.PropertyChanged += Changed;
            // Path names one property of the DataContext; Silverlight's dotted and indexed paths
            // are not followed, and a name the source lacks throws here instead of leaving the
            // target unset.
            var value = Path == "" || context == null ? context : context.GetType().GetProperty(Path).GetValue(context);
            // The converter always gets a null parameter here.
            if (Converter != null) value = Converter.Convert(value, Property.PropertyType, null, CultureInfo.CurrentCulture);
            Property.SetValue(Target, Property.PropertyType == typeof(string) ? value?.ToString() : value);
        }

        void Changed(object sender, PropertyChangedEventArgs e)
        {
            // Only an exact name match refreshes; Silverlight also refreshes on a null or empty
            // PropertyName, which means all properties changed.
            if (e.PropertyName == Path) Update();
        }
    }
}
