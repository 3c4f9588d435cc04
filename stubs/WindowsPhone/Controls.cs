// Stand-in for the phone's app framework: the controls, documents and images that the project's
// code and XAML use, with the members they use. No rendering.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls {
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement { }

    [ContentProperty("Content")]
    public class ContentControl : Control {
        object content;

        public object Content {
            get { return content; }
            set {
                Adopt(content, value);
                content = value;
            }
        }

        internal override IEnumerable LogicalChildren {
            get { yield return content; }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control {
        UIElement content;

        public UIElement Content {
            get { return content; }
            set {
                Adopt(content, value);
                content = value;
            }
        }

        internal override IEnumerable LogicalChildren {
            get { yield return content; }
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement {
        UIElement child;

        public UIElement Child {
            get { return child; }
            set {
                Adopt(child, value);
                child = value;
            }
        }

        internal override IEnumerable LogicalChildren {
            get { yield return child; }
        }
    }

    /// <summary>The children of a panel; adding sets the child's parent, removing clears it.</summary>
    public class UIElementCollection : Collection<UIElement> {
        readonly Panel owner;

        internal UIElementCollection(Panel owner) {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item) {
            owner.Adopt(null, item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index) {
            owner.Adopt(this[index], null);
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement {
        public Panel() {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable LogicalChildren {
            get { return Children; }
        }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel {
        public Orientation Orientation { get; set; }
    }

    public class TextBlock : FrameworkElement {
        /// <summary>
        /// Text starts as null here, while the phone's TextBlock starts with an empty string.
        /// </summary>
        public string Text { get; set; }
    }

    public class TextBox : Control {
        /// <summary>
        /// Text starts as null here, unlike the phone's TextBox, which starts empty and raises
        /// TextChanged on each change.
        /// </summary>
        public string Text { get; set; }
    }

    public class Image : FrameworkElement {
        public ImageSource Source { get; set; }
    }

    public class Button : ButtonBase { }

    public class CheckBox : ToggleButton { }

    public class Slider : RangeBase { }

    public class ProgressBar : RangeBase { }

    [ContentProperty("Blocks")]
    public class RichTextBox : Control {
        public RichTextBox() {
            Blocks = new BlockCollection();
        }

        public BlockCollection Blocks { get; private set; }
    }

    /// <summary>
    /// Shows its items: the ones given in XAML, or ItemsSource's, each made through ItemTemplate
    /// with the item as its DataContext.
    /// </summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control {
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        readonly List<object> containers = new List<object>();

        public ItemsControl() {
            Items = new ObservableCollection<object>();
            Items.CollectionChanged += (o, e) => OnItemsChanged();
        }

        public ObservableCollection<object> Items { get; private set; }

        /// <summary>
        /// Unlike the phone's ItemsControl, setting this while Items holds entries does not throw,
        /// and a later change inside the source collection is not picked up until ItemsSource is
        /// set again.
        /// </summary>
        public IEnumerable ItemsSource {
            get { return itemsSource; }
            set {
                itemsSource = value;
                OnItemsChanged();
            }
        }

        public DataTemplate ItemTemplate {
            get { return itemTemplate; }
            set {
                itemTemplate = value;
                OnItemsChanged();
            }
        }

        internal IList ShownItems {
            get {
                if (itemsSource == null) {
                    return Items;
                }
                List<object> items = new List<object>();
                foreach (object item in itemsSource) {
                    items.Add(item);
                }
                return items;
            }
        }

        /// <summary>What shows each item: the element itself, its template's tree, or the item.</summary>
        internal IList<object> Containers {
            get { return containers; }
        }

        internal override IEnumerable LogicalChildren {
            get { return containers; }
        }

        protected virtual void OnItemsChanged() {
            foreach (object old in containers) {
                Adopt(old, null);
            }
            containers.Clear();
            foreach (object item in ShownItems) {
                object container = item;
                if (!(item is UIElement) && itemTemplate != null) {
                    FrameworkElement root = (FrameworkElement)itemTemplate.LoadContent();
                    root.DataContext = item;
                    container = root;
                }
                Adopt(null, container);
                containers.Add(container);
            }
        }
    }

    /// <summary>
    /// Unlike the phone's, these arguments carry no AddedItems or RemovedItems.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : Selector { }
}

namespace System.Windows.Controls.Primitives {
    public class ButtonBase : ContentControl {
        public event RoutedEventHandler Click;

        internal void OnClick() {
            if (Click != null) {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    /// <summary>
    /// Derives from ContentControl here, while the phone's ToggleButton derives from ButtonBase; so
    /// this one has no Click event and is not a ButtonBase.
    /// </summary>
    public class ToggleButton : ContentControl {
        bool? isChecked = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked {
            get { return isChecked; }
            set {
                if (isChecked == value) {
                    return;
                }
                isChecked = value;
                // Setting null raises Unchecked here; the phone raises Indeterminate.
                RoutedEventHandler handler = value == true ? Checked : Unchecked;
                if (handler != null) {
                    handler(this, new RoutedEventArgs());
                }
            }
        }
    }

    /// <summary>A value kept between Minimum and Maximum; a change raises ValueChanged.</summary>
    public class RangeBase : Control {
        double value;

        public RangeBase() {
            Maximum = 1;
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public double Value {
            get { return value; }
            set {
                double old = this.value;
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != this.value && ValueChanged != null) {
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>());
                }
            }
        }
    }

    /// <summary>An items control with one picked item; a change of index raises SelectionChanged.</summary>
    public class Selector : ItemsControl {
        int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex {
            get { return selectedIndex; }
            set {
                if (value < -1 || value >= ShownItems.Count) {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (selectedIndex != value) {
                    selectedIndex = value;
                    if (SelectionChanged != null) {
                        SelectionChanged(this, new SelectionChangedEventArgs());
                    }
                }
            }
        }

        public object SelectedItem {
            get { return selectedIndex < 0 ? null : ShownItems[selectedIndex]; }
        }

        protected override void OnItemsChanged() {
            base.OnItemsChanged();
            if (selectedIndex >= ShownItems.Count) {
                SelectedIndex = -1;
            }
        }
    }
}

namespace System.Windows.Documents {
    public class TextElement : DependencyObject { }

    public class Block : TextElement { }

    public class Inline : TextElement { }

    public class BlockCollection : Collection<Block> { }

    public class InlineCollection : Collection<Inline> { }

    [ContentProperty("Inlines")]
    public class Paragraph : Block {
        public Paragraph() {
            Inlines = new InlineCollection();
        }

        public InlineCollection Inlines { get; private set; }
    }

    [ContentProperty("Text")]
    public class Run : Inline {
        public string Text { get; set; }
    }

    public class LineBreak : Inline { }

    /// <summary>
    /// The phone's Hyperlink is a Span that holds inlines and raises Click; this one holds only its
    /// address.
    /// </summary>
    public class Hyperlink : Inline {
        public Uri NavigateUri { get; set; }
    }
}

namespace System.Windows.Media {
    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging {
    public class BitmapImage : ImageSource {
        public BitmapImage(Uri uriSource) {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}
