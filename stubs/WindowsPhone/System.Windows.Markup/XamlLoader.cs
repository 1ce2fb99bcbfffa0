// Stand-in for the Windows Phone 8 SDK's XAML reader behind Application.LoadComponent: creates the elements by
// reflection, sets plain attribute values, wires event attributes to the root's methods, registers x:Name names in the
// root's name scope, and fills content, children, items and property elements. A plain "{Binding}" (a path, Path=,
// Mode=, Source={StaticResource key} of the application's resources) on an element's property is bound; other markup
// extensions are skipped. Templates, styles and storyboards are kept and their content is created only by
// DataTemplate.LoadContent. A property or value that the stand-in does not have is left out (nothing is drawn); an
// unknown element type, event or handler is an error.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }
    }

    internal class XamlLoader
    {
        private const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes" };
        /// <summary>
        /// Styles, control templates, items panel templates and storyboards are created empty here,
        /// while the SDK's reader fills in their setters, template trees and animations; a
        /// DataTemplate keeps its inner markup as text, and only LoadContent creates it.
        /// </summary>
        private static readonly string[] Inert = { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate", "Style", "Storyboard" };
        private static readonly Regex PlainBinding = new Regex(@"^\{Binding(\s+(Path=)?(?<path>[\w.]+))?"
            + @"(\s*,\s*(Path=(?<path>[\w.]+)|Mode=(?<mode>\w+)|Source=\{StaticResource\s+(?<key>\w+)\}))*\s*\}$");

        private readonly object _root;
        private readonly Assembly _assembly;

        private XamlLoader(object root, Assembly assembly)
        {
            _root = root;
            _assembly = assembly;
        }

        public static void Load(object component, Uri resourceLocator)
        {
            string s = resourceLocator.OriginalString;
            int c = s.IndexOf(";component/");
            string assemblyName = s.Substring(1, c - 1);
            Assembly assembly = component.GetType().Assembly;
            if (assembly.GetName().Name != assemblyName)
                assembly = Assembly.Load(assemblyName);
            using (Stream stream = assembly.GetManifestResourceStream(s.Substring(c + 11)))
            {
                if (stream == null)
                    throw new XamlParseException("No XAML resource " + s);
                new XamlLoader(component, assembly).Fill(component, XDocument.Load(stream).Root);
            }
        }

        private void Fill(object obj, XElement e)
        {
            foreach (XAttribute a in e.Attributes())
            {
                string ns = a.Name.NamespaceName;
                if (a.IsNamespaceDeclaration || (ns != "" && ns != X && !ns.StartsWith("clr-namespace:")))
                    continue;
                if (ns == X)
                {
                    if (a.Name.LocalName == "Name")
                        Register(a.Value, obj);
                    continue;
                }
                string value = a.Value;
                if (value.StartsWith("{}"))
                    value = value.Substring(2);
                else if (value.StartsWith("{"))
                {
                    // Any markup extension other than a plain Binding, such as {StaticResource} or
                    // {TemplateBinding}, leaves the property unset here, while the SDK's reader
                    // resolves it.
                    Bind(obj as FrameworkElement, Property(obj.GetType(), a.Name.LocalName), value);
                    continue;
                }
                string name = a.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    MethodInfo set = Resolve(a.Name.Namespace + name.Substring(0, dot)).GetMethod("Set" + name.Substring(dot + 1));
                    if (set != null)
                        Try(() => set.Invoke(null, new[] { obj, Convert(value, set.GetParameters()[1].ParameterType) }));
                    continue;
                }
                EventInfo ev = obj.GetType().GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = _root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null)
                        throw new XamlParseException(_root.GetType() + " has no handler " + value + " for " + name);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, _root, handler));
                    continue;
                }
                if (name == "Name")
                    Register(value, obj);
                PropertyInfo p = Property(obj.GetType(), name);
                if (p != null && p.CanWrite)
                    Try(() => p.SetValue(obj, Convert(value, p.PropertyType)));
            }
            foreach (XElement child in e.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    string content = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
                    if (content == null)
                        throw new XamlParseException(obj.GetType() + " takes no content (" + local + ")");
                    Set(obj, Property(obj.GetType(), content), new[] { child });
                    continue;
                }
                string prop = local.Substring(dot + 1);
                PropertyInfo p = Property(obj.GetType(), prop);
                if (p != null)
                {
                    Set(obj, p, child.Elements());
                    continue;
                }
                Type owner = Resolve(child.Name.Namespace + local.Substring(0, dot));
                MethodInfo get = owner.GetMethod("Get" + prop);
                MethodInfo set = owner.GetMethod("Set" + prop);
                object list = get != null ? get.Invoke(null, new[] { obj }) : null;
                if (list is IList)
                {
                    foreach (XElement item in child.Elements())
                        ((IList)list).Add(Create(item));
                }
                else if (set != null && child.Elements().Any())
                {
                    set.Invoke(null, new[] { obj, Create(child.Elements().First()) });
                }
            }
            if (!e.HasElements && e.Value.Trim() != "")
            {
                string content = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
                PropertyInfo p = content == null ? null : Property(obj.GetType(), content);
                if (p != null)
                    Try(() => p.SetValue(obj, Convert(e.Value.Trim(), p.PropertyType)));
            }
        }

        /// <summary>Puts the elements' objects into the property: sets it, or adds them to the collection it holds.</summary>
        private void Set(object obj, PropertyInfo p, IEnumerable elements)
        {
            foreach (XElement element in elements)
            {
                object value = Create(element);
                object current = p.GetValue(obj);
                var dictionary = current as IDictionary;
                if (dictionary != null && value is IDictionary)
                {
                    foreach (DictionaryEntry entry in (IDictionary)value)
                        dictionary[entry.Key] = entry.Value;
                }
                else if (dictionary != null)
                {
                    // A dictionary entry takes its key from x:Key, or from x:Name when there is no
                    // x:Key.
                    dictionary[(string)element.Attribute(XName.Get("Key", X)) ?? (string)element.Attribute(XName.Get("Name", X))] = value;
                }
                else if (p.CanWrite && (value == null || p.PropertyType.IsInstanceOfType(value)))
                {
                    p.SetValue(obj, value);
                }
                else if (current is IList)
                {
                    ((IList)current).Add(value);
                }
                else if (current != null && current.GetType().GetMethod("Add", new[] { typeof(object) }) != null)
                {
                    current.GetType().GetMethod("Add", new[] { typeof(object) }).Invoke(current, new[] { value });
                }
                else
                {
                    throw new XamlParseException("Cannot put " + element.Name.LocalName + " into " + obj.GetType() + "." + p.Name);
                }
            }
        }

        private object Create(XElement e)
        {
            Type type = Resolve(e.Name);
            string name = (string)e.Attribute(XName.Get("Name", X));
            if (Inert.Contains(type.Name))
            {
                object inert = Activator.CreateInstance(type);
                var template = inert as DataTemplate;
                if (template != null)
                {
                    template.Xaml = string.Concat(e.Elements());
                    template.Loader = xaml => Create(XElement.Parse(xaml));
                }
                if (name != null)
                    Register(name, inert);
                return inert;
            }
            if (type == typeof(string) || type.IsValueType || type.GetConstructor(Type.EmptyTypes) == null)
                return Convert(e.Value.Trim(), type);
            object obj = Activator.CreateInstance(type);
            Fill(obj, e);
            return obj;
        }

        /// <summary>Binds the element's property to a plain binding; any other markup extension is skipped.</summary>
        private static void Bind(FrameworkElement element, PropertyInfo p, string text)
        {
            Match m = PlainBinding.Match(text);
            if (element == null || p == null || !p.CanWrite || !m.Success)
                return;
            var binding = new Binding(m.Groups["path"].Value) { TwoWay = m.Groups["mode"].Value == "TwoWay" };
            if (m.Groups["key"].Success)
                binding.Source = Application.Current.Resources[m.Groups["key"].Value];
            element.Bind(new BindingExpression(element, p.Name, p.PropertyType, v => p.SetValue(element, v), binding));
        }

        private void Register(string name, object obj)
        {
            var element = obj as FrameworkElement;
            if (element != null)
                element.Name = name;
            var root = _root as FrameworkElement;
            if (root != null)
                root.RegisterName(name, obj);
        }

        private Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            Assembly stub = typeof(XamlLoader).Assembly;
            Type type = null;
            if (ns == Presentation || ns == "")
            {
                type = DefaultNamespaces.Select(n => stub.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring(14).Split(';');
                string full = parts[0] + "." + name.LocalName;
                type = parts.Length == 1 ? _assembly.GetType(full) : stub.GetType(full) ?? typeof(object).Assembly.GetType(full) ?? Type.GetType(full + ", " + parts[1].Substring(9));
            }
            if (type == null)
                throw new XamlParseException("Unknown XAML type " + name);
            return type;
        }

        private static PropertyInfo Property(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                    return p;
            }
            return null;
        }

        /// <summary>Leaves out a value the stand-in cannot read.</summary>
        internal static void Try(Action set)
        {
            try
            {
                set();
            }
            catch (NotSupportedException)
            {
            }
            catch (FormatException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidCastException)
            {
            }
        }

        /// <summary>A bound value for a property of that type: kept if it fits, else converted as the XAML values are.</summary>
        internal static object Convert(object value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || t.IsInstanceOfType(value))
                return value;
            if (value is string || t == typeof(string))
                return Convert(System.Convert.ToString(value, CultureInfo.InvariantCulture), type);
            return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        private static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(double) && text == "Auto")
                return double.NaN;
            // "Auto" for a double becomes NaN, as in the SDK.
            if (type.IsPrimitive)
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Color))
                return Color.Parse(text);
            if (type.IsAssignableFrom(typeof(SolidColorBrush)))
                return new SolidColorBrush(Color.Parse(text));
            if (type.IsAssignableFrom(typeof(BitmapImage)))
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(GridLength))
                return GridLength.Parse(text);
            if (type == typeof(Thickness))
            {
                double[] v = text.Split(',', ' ').Where(t => t != "").Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            // Brushes other than solid colours, geometries, transforms, fonts and other types
            // throw here; Try then drops the value, while the SDK parses them.
            throw new NotSupportedException("No XAML value of type " + type);
        }
    }
}
