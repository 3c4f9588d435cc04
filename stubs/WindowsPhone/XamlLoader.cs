// Stand-in for the phone's XAML loader: builds an element tree from a page's XAML (embedded in the
// app's assembly under its path) by reflection. Elements come from the presentation namespace or
// clr-namespace mappings; attributes set properties (attributes with no such property are
// skipped) or hook events to the page's methods; content goes to the content property;
// {StaticResource} and {Binding} are resolved.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Xaml {
    internal class XamlLoader {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationNamespaces = {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents"
        };

        readonly object root;
        readonly Assembly app;
        readonly Dictionary<string, object> names;
        readonly List<object> scope;

        XamlLoader(object root, Assembly app, Dictionary<string, object> names, IEnumerable<object> scope) {
            this.root = root;
            this.app = app;
            this.names = names;
            this.scope = new List<object>(scope);
        }

        /// <summary>Reads "/Assembly;component/path" onto the component.</summary>
        public static void Load(object component, Uri resourceLocator) {
            string path = resourceLocator.OriginalString;
            int marker = path.IndexOf(";component", StringComparison.Ordinal);
            if (marker >= 0) {
                path = path.Substring(marker + ";component".Length);
            }
            Assembly app = component.GetType().Assembly;
            Dictionary<string, object> names = new Dictionary<string, object>();
            FrameworkElement element = component as FrameworkElement;
            if (element != null) {
                element.NameScope = names;
            }
            new XamlLoader(component, app, names, new object[0]).Fill(component, Read(app, path));
        }

        /// <summary>The XAML embedded in the assembly under its path, such as "/MainPage.xaml".</summary>
        public static XElement Read(Assembly app, string path) {
            Stream stream = app.GetManifestResourceStream(path);
            if (stream == null) {
                throw new InvalidOperationException("No XAML at " + path);
            }
            using (stream) {
                return XDocument.Load(stream).Root;
            }
        }

        void Fill(object target, XElement element) {
            scope.Add(target);
            foreach (XAttribute attribute in element.Attributes()) {
                if (attribute.IsNamespaceDeclaration) {
                    continue;
                }
                // Attributes with a dot in their name, such as attached properties like Grid.Row,
                // are never applied in this stub; Silverlight sets attached properties on the
                // element.
                if (attribute.Name == X + "Name") {
                    names[attribute.Value] = target;
                    if (target is FrameworkElement) {
                        ((FrameworkElement)target).Name = attribute.Value;
                    }
                } else if (attribute.Name.Namespace == XNamespace.None && !attribute.Name.LocalName.Contains(".")) {
                    SetMember(target, attribute.Name.LocalName, attribute.Value);
                }
            }
            foreach (XElement child in element.Elements()) {
                string name = child.Name.LocalName;
                if (!name.Contains(".")) {
                    AddContent(target, Create(child), child);
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                // A property element whose property the type lacks is skipped here, while
                // Silverlight's parser fails the load with a XamlParseException.
                if (property == null) {
                    continue;
                }
                object value = property.GetValue(target, null);
                if (value is IList || value is IDictionary) {
                    foreach (XElement item in child.Elements()) {
                        AddTo(value, Create(item), item);
                    }
                } else {
                    property.SetValue(target, Create(child.Elements().First()), null);
                }
            }
            if (!element.HasElements && element.Value.Trim().Length > 0) {
                AddContent(target, element.Value.Trim(), element);
            }
            scope.RemoveAt(scope.Count - 1);
        }

        object Create(XElement element) {
            if (element.Name == Presentation + "DataTemplate") {
                XElement content = element.Elements().First();
                XamlLoader loader = new XamlLoader(root, app, new Dictionary<string, object>(), scope);
                return new DataTemplate { Factory = () => loader.Create(content) };
            }
            Type type = ResolveType(element.Name);
            if (type == typeof(string)) {
                return element.Value;
            }
            object created = Activator.CreateInstance(type);
            Fill(created, element);
            return created;
        }

        Type ResolveType(XName name) {
            string ns = name.NamespaceName;
            IEnumerable<string> candidates;
            if (name.Namespace == Presentation) {
                candidates = PresentationNamespaces.Select(n => n + "." + name.LocalName);
            } else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal)) {
                candidates = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName };
            } else {
                throw new InvalidOperationException("Unknown XAML namespace " + ns);
            }
            Assembly[] assemblies = { app, typeof(XamlLoader).Assembly, typeof(object).Assembly };
            foreach (string candidate in candidates) {
                foreach (Assembly assembly in assemblies) {
                    Type type = assembly.GetType(candidate);
                    if (type != null) {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        void AddContent(object target, object child, XElement element) {
            if (target is IList || target is IDictionary) {
                AddTo(target, child, element);
                return;
            }
            ContentPropertyAttribute content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(ContentPropertyAttribute));
            if (content == null) {
                throw new InvalidOperationException(target.GetType() + " takes no content");
            }
            PropertyInfo property = target.GetType().GetProperty(content.Name);
            object value = property.GetValue(target, null);
            if (value is IList && property.PropertyType != typeof(object)) {
                ((IList)value).Add(child);
            } else {
                property.SetValue(target, child, null);
            }
        }

        static void AddTo(object collection, object child, XElement element) {
            if (collection is IDictionary) {
                ((IDictionary)collection).Add((string)element.Attribute(X + "Key"), child);
            } else {
                ((IList)collection).Add(child);
            }
        }

        void SetMember(object target, string name, string text) {
            Type type = target.GetType();
            EventInfo evt = type.GetEvent(name);
            if (evt != null) {
                MethodInfo handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }
            PropertyInfo property = type.GetProperty(name);
            if (property == null || !property.CanWrite) {
                return;
            }
            object value;
            if (text.StartsWith("{Binding", StringComparison.Ordinal)) {
                BindingExpression binding = new BindingExpression((FrameworkElement)target, property, ParseBinding(text));
                ((FrameworkElement)target).Bindings.Add(binding);
                binding.Refresh();
                return;
            } else if (text.StartsWith("{StaticResource ", StringComparison.Ordinal)) {
                value = FindResource(text.Substring("{StaticResource ".Length).TrimEnd('}').Trim());
                // A StaticResource key that no dictionary holds leaves the property unset in this
                // stub, while Silverlight fails the load with a XamlParseException.
                if (value == null) {
                    return;
                }
            } else {
                value = FromString(text, property.PropertyType);
            }
            property.SetValue(target, value, null);
        }

        /// <summary>{Binding Path[, Path=…][, Converter={StaticResource …}][, Source={StaticResource …}]}</summary>
        Binding ParseBinding(string text) {
            Binding binding = new Binding();
            string body = text.Substring("{Binding".Length, text.Length - "{Binding".Length - 1);
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < body.Length; i++) {
                if (body[i] == '{') depth++;
                else if (body[i] == '}') depth--;
                else if (body[i] == ',' && depth == 0) {
                    parts.Add(body.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(body.Substring(start));
            foreach (string part in parts.Select(p => p.Trim()).Where(p => p.Length > 0)) {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? "Path" : part.Substring(0, eq).Trim();
                string value = eq < 0 ? part : part.Substring(eq + 1).Trim();
                object resource = value.StartsWith("{StaticResource ", StringComparison.Ordinal)
                    ? FindResource(value.Substring("{StaticResource ".Length).TrimEnd('}').Trim()) : null;
                // Only Path, Converter and Source are read, and any other part throws;
                // Silverlight's Binding also takes parts such as Mode, ElementName and
                // ConverterParameter.
                if (key == "Path") binding.Path = value;
                else if (key == "Converter") binding.Converter = (IValueConverter)resource;
                else if (key == "Source") binding.Source = resource;
                else throw new InvalidOperationException("Unknown binding part " + key);
            }
            return binding;
        }

        /// <summary>The nearest resource of that key: up the elements being built, then the application's.</summary>
        object FindResource(string key) {
            for (int i = scope.Count - 1; i >= 0; i--) {
                ResourceDictionary resources = scope[i] is FrameworkElement ? ((FrameworkElement)scope[i]).Resources
                    : scope[i] is Application ? ((Application)scope[i]).Resources : null;
                if (resources != null && resources.ContainsKey(key)) {
                    return resources[key];
                }
            }
            object found;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out found) ? found : null;
        }

        static object FromString(string text, Type type) {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            // Anything else goes through Convert.ChangeType, so only IConvertible targets such as
            // numbers and bool parse; Silverlight uses type converters, which also read text for
            // values like Thickness or Brush.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
