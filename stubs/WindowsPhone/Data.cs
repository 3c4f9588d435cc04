// Stand-in for the phone's app framework: data binding. A binding reads its path from its Source,
// or else from the element's inherited DataContext, through its converter, and reads it again when
// an object on the path raises PropertyChanged for the next step of the path.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data {
    public interface IValueConverter {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding {
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object Source { get; set; }
    }

    internal class BindingExpression {
        readonly FrameworkElement target;
        readonly PropertyInfo property;
        readonly Binding binding;
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> watched =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();

        public BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding) {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        public void Refresh() {
            foreach (KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler> w in watched) {
                w.Key.PropertyChanged -= w.Value;
            }
            watched.Clear();
            object value = binding.Source ?? target.DataContext;
            string[] steps = string.IsNullOrEmpty(binding.Path) ? new string[0] : binding.Path.Split('.');
            bool resolved = value != null;
            foreach (string step in steps) {
                if (value == null) {
                    resolved = false;
                    break;
                }
                Watch(value as INotifyPropertyChanged, step);
                try {
                    value = value.GetType().GetProperty(step).GetValue(value, null);
                } catch (TargetInvocationException) {
                    // As on the phone, a getter that throws leaves the binding without a value.
                    value = null;
                    resolved = false;
                }
            }
            // As on the phone, a path that cannot be followed gives no value and skips the converter.
            if (resolved && binding.Converter != null) {
                value = binding.Converter.Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            }
            if (value == null && property.PropertyType.IsValueType) {
                return;
            }
            if (value != null && !property.PropertyType.IsInstanceOfType(value)) {
                value = property.PropertyType == typeof(string)
                    ? System.Convert.ToString(value, CultureInfo.CurrentCulture)
                    : System.Convert.ChangeType(value, property.PropertyType, CultureInfo.CurrentCulture);
            }
            property.SetValue(target, value, null);
        }

        void Watch(INotifyPropertyChanged source, string step) {
            if (source == null) {
                return;
            }
            PropertyChangedEventHandler handler = (o, e) => {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step) {
                    Threading.Dispatcher dispatcher = Deployment.Current.Dispatcher;
                    if (dispatcher.CheckAccess()) {
                        Refresh();
                    } else {
                        dispatcher.BeginInvoke(Refresh);
                    }
                }
            };
            source.PropertyChanged += handler;
            watched.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(source, handler));
        }
    }
}
