// Stand-in for the phone's app framework (Silverlight for Windows Phone 7): the System.Windows
// types that the project calls. No rendering, no animation; the phone stand-in (stubs/PhoneHost)
// prints the element tree instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Markup;

namespace System.Windows.Markup {
    /// <summary>Names the property that a XAML element's content goes to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows.Ink {
    // The pages import this namespace; nothing in it is called.
    internal static class NamespaceAnchor { }
}

namespace System.Windows.Media.Animation {
    // The pages import this namespace; nothing in it is called.
    internal static class NamespaceAnchor { }
}

namespace System.Windows {
    /// <summary>The phone the stand-in runs on: where it prints, what it reads, and its files.</summary>
    internal static class Device {
        public const string FolderVariable = "SMSBACKUP_PHONE_FOLDER";
        public static TextReader Input = Console.In;
        public static TextWriter Output = Console.Out;

        /// <summary>The folder that holds the phone's own files, named by an environment variable.</summary>
        public static string Folder {
            get {
                string folder = Environment.GetEnvironmentVariable(FolderVariable);
                if (string.IsNullOrEmpty(folder)) {
                    throw new InvalidOperationException(FolderVariable + " must name the phone folder");
                }
                return folder;
            }
        }
    }

    public enum Visibility { Visible, Collapsed }

    public class DependencyObject { }

    public class UIElement : DependencyObject {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement {
        object dataContext;
        bool hasDataContext;
        internal Dictionary<string, object> NameScope;
        internal readonly List<Data.BindingExpression> Bindings = new List<Data.BindingExpression>();

        public FrameworkElement() {
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }
        public ResourceDictionary Resources { get; private set; }
        public DependencyObject Parent { get; private set; }

        /// <summary>Inherited from the parent unless set here.</summary>
        public object DataContext {
            get {
                if (hasDataContext) {
                    return dataContext;
                }
                FrameworkElement parent = Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            set {
                dataContext = value;
                hasDataContext = true;
                RefreshBindings();
            }
        }

        public object FindName(string name) {
            for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement) {
                object found;
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out found)) {
                    return found;
                }
            }
            return null;
        }

        internal virtual IEnumerable LogicalChildren {
            get { yield break; }
        }

        internal void RefreshBindings() {
            foreach (Data.BindingExpression binding in Bindings) {
                binding.Refresh();
            }
            foreach (object child in LogicalChildren) {
                FrameworkElement element = child as FrameworkElement;
                if (element != null) {
                    element.RefreshBindings();
                }
            }
        }

        /// <summary>
        /// Moves a child from the old value of a one-child slot to the new: an element can have only
        /// one parent, so one that already has another throws.
        /// </summary>
        internal void Adopt(object oldChild, object newChild) {
            FrameworkElement old = oldChild as FrameworkElement;
            if (old != null && old.Parent == this) {
                old.Parent = null;
            }
            FrameworkElement child = newChild as FrameworkElement;
            if (child != null) {
                if (child.Parent != null && child.Parent != this) {
                    throw new InvalidOperationException("Element is already the child of another element.");
                }
                object inherited = child.DataContext;
                child.Parent = this;
                // Bindings follow the DataContext, so they are read again only when it changes here.
                if (inherited != child.DataContext) {
                    child.RefreshBindings();
                }
            }
        }
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs { }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ResourceDictionary : Dictionary<object, object> { }

    /// <summary>A piece of XAML that makes a new element tree each time it is loaded.</summary>
    public class DataTemplate : DependencyObject {
        internal Func<object> Factory;

        public DependencyObject LoadContent() {
            return (DependencyObject)Factory();
        }
    }

    public class Application {
        public Application() {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }

        /// <summary>Builds the element tree of the XAML at that address onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator) {
            Xaml.XamlLoader.Load(component, resourceLocator);
        }
    }

    public class Deployment : DependencyObject {
        static readonly Deployment current = new Deployment();

        Deployment() {
            Dispatcher = new Threading.Dispatcher();
        }

        public static Deployment Current {
            get { return current; }
        }

        public Threading.Dispatcher Dispatcher { get; private set; }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>Prints the message; with OK/Cancel the next input line answers ("ok" or anything else).</summary>
    public static class MessageBox {
        public static MessageBoxResult Show(string messageBoxText) {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) {
            Device.Output.WriteLine("+-- message box " + caption);
            Device.Output.WriteLine("| " + messageBoxText.Replace("\n", "\n| "));
            if (button == MessageBoxButton.OK) {
                Device.Output.WriteLine("+-- [ok]");
                return MessageBoxResult.OK;
            }
            Device.Output.WriteLine("+-- [ok] [cancel]: answer ok or cancel");
            string answer = Device.Input.ReadLine();
            Device.Output.WriteLine("> " + answer);
            return answer != null && answer.Trim().ToLowerInvariant() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}
