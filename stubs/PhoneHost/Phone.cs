// Stand-in for the phone itself: starts the app, shows the current page as text and takes typed
// taps, the way a user works the phone. Commands name controls by their x:Name, and app-bar
// buttons and menu items by their text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost {
    public class Phone {
        public const string Help = "commands: tap <name or app-bar text> | pick <name> <index> | check <name> | uncheck <name> | set <name> <value> | back | quit";

        PhoneApplicationFrame frame;

        /// <summary>Starts the app on the phone: Launching, then the start page.</summary>
        public static Phone Start(TextReader input, TextWriter output) {
            Device.Input = input;
            Device.Output = output;
            Deployment.Current.Dispatcher.Attach();
            Phone phone = new Phone();
            Application app = new SMSBackup.App();
            PhoneApplicationService.Current.OnLaunching();
            phone.frame = (PhoneApplicationFrame)app.RootVisual;
            // The start page is fixed here, while the phone opens the one named in the app's
            // manifest.
            phone.frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            return phone;
        }

        public bool Running {
            get { return frame != null; }
        }

        public bool Idle {
            get { return Deployment.Current.Dispatcher.IsIdle; }
        }

        PhoneApplicationPage Page {
            get { return (PhoneApplicationPage)frame.Content; }
        }

        /// <summary>Runs the app's queued work until nothing is queued and no worker runs.</summary>
        public void WaitIdle() {
            Deployment.Current.Dispatcher.RunUntilIdle();
        }

        public void Quit() {
            PhoneApplicationService.Current.OnClosing();
            frame = null;
        }

        /// <summary>Carries out one typed command; says what went wrong, if anything.</summary>
        public string Do(string command) {
            string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
            // On the phone, leaving by the Start button raises Deactivated instead; quit here
            // closes the app with Closing, as back on the first page does.
            if (verb == "quit") {
                Quit();
                return null;
            }
            if (verb == "back") {
                // Unlike the phone, no BackKeyPress reaches the page first, so a page cannot
                // cancel back.
                if (frame.CanGoBack) {
                    frame.GoBack();
                } else {
                    Quit();
                }
                return null;
            }
            if (words.Length < 2) {
                return Help;
            }
            string name = command.Trim().Substring(words[0].Length).Trim();
            object control = Page.FindName(words[1]);
            string value = words.Length > 2 ? words[2] : null;
            int index;
            double number;
            DateTime date;
            // Unlike the phone, where a list picker or date picker first opens its own list or
            // page, each verb here sets the control's value at once.
            if (verb == "tap" && control is ButtonBase) {
                ((ButtonBase)control).OnClick();
            } else if (verb == "tap") {
                ApplicationBarMenuItem item = AppBarItems().FirstOrDefault(i => string.Equals(i.Text, name, StringComparison.OrdinalIgnoreCase));
                if (item == null) {
                    return "nothing to tap named " + name;
                }
                item.OnClick();
            } else if (control == null) {
                return "no control named " + words[1];
            } else if (verb == "pick" && control is Selector && int.TryParse(value, out index)
                && index >= 0 && index < ((Selector)control).Containers.Count) {
                ((Selector)control).SelectedIndex = index;
            } else if ((verb == "check" || verb == "uncheck") && control is ToggleButton) {
                ((ToggleButton)control).IsChecked = verb == "check";
            } else if (verb == "set" && control is RangeBase && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                ((RangeBase)control).Value = number;
            } else if (verb == "set" && control is TextBox) {
                ((TextBox)control).Text = value ?? string.Empty;
            } else if (verb == "set" && control is DatePicker && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) {
                ((DatePicker)control).Value = date;
            } else {
                return Help;
            }
            return null;
        }

        IEnumerable<ApplicationBarMenuItem> AppBarItems() {
            IApplicationBar bar = Page.ApplicationBar;
            return bar == null ? Enumerable.Empty<ApplicationBarMenuItem>()
                : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>());
        }

        /// <summary>
        /// The current page as text: the slides that opened it, the first time only, each visible
        /// element that shows something, then the app bar.
        /// </summary>
        public string Screen() {
            StringBuilder screen = new StringBuilder();
            screen.AppendLine("==== " + Page.GetType().Name + " ====");
            TransitionFrame transitions = frame as TransitionFrame;
            if (transitions != null) {
                // The slides of the navigation that opened the page, shown once, as they play once.
                List<string> slides = new List<string>();
                if (transitions.PlayedOut != null) {
                    slides.Add("out " + transitions.PlayedOut.Mode);
                }
                if (transitions.PlayedIn != null) {
                    slides.Add("in " + transitions.PlayedIn.Mode);
                }
                if (slides.Count > 0) {
                    screen.AppendLine("(slide " + string.Join(", ", slides) + ")");
                }
                transitions.PlayedOut = transitions.PlayedIn = null;
            }
            Print(Page.Content, screen);
            IApplicationBar bar = Page.ApplicationBar;
            if (bar != null) {
                screen.AppendLine("---- app bar: " + string.Join(" ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => "[" + b.Text + "]")));
                screen.AppendLine("---- menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)));
            }
            return screen.ToString();
        }

        static void Print(object element, StringBuilder screen) {
            UIElement ui = element as UIElement;
            if (element == null || (ui != null && ui.Visibility == Visibility.Collapsed)) {
                return;
            }
            string name = element is FrameworkElement ? " <" + ((FrameworkElement)element).Name + ">" : string.Empty;
            if (element is ItemsControl) {
                ItemsControl items = (ItemsControl)element;
                Selector selector = element as Selector;
                object header = element is ListPicker ? ((ListPicker)element).Header : null;
                screen.AppendLine((header != null ? Line(header) + " " : string.Empty) + "list" + name + ":");
                for (int i = 0; i < items.Containers.Count; i++) {
                    bool picked = selector != null && selector.SelectedIndex == i;
                    screen.AppendLine((picked ? "  > " : "    ") + i + ": " + Line(items.Containers[i]));
                }
            } else if (element is ToggleButton) {
                ToggleButton toggle = (ToggleButton)element;
                object caption = element is ToggleSwitch ? ((ToggleSwitch)element).Header : toggle.Content;
                screen.AppendLine((toggle.IsChecked == true ? "[x] " : "[ ] ") + Line(caption) + name);
            } else if (element is ButtonBase) {
                screen.AppendLine("[ " + Line(((ButtonBase)element).Content) + " ]" + name);
            } else if (element is ProgressBar) {
                screen.AppendLine("(working...)");
            } else if (element is RangeBase) {
                RangeBase range = (RangeBase)element;
                screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "slider {0} ({1}..{2}){3}", range.Value, range.Minimum, range.Maximum, name));
            } else if (element is TextBox) {
                screen.AppendLine("text [" + ((TextBox)element).Text + "]" + name);
            } else if (element is DatePicker) {
                DatePicker date = (DatePicker)element;
                screen.AppendLine(Line(date.Header) + " " + (date.Value.HasValue ? date.Value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "-") + name);
            } else if (element is RichTextBox) {
                foreach (Paragraph paragraph in ((RichTextBox)element).Blocks.OfType<Paragraph>()) {
                    foreach (Inline inline in paragraph.Inlines) {
                        screen.Append(inline is Run ? ((Run)inline).Text : inline is LineBreak ? Environment.NewLine : string.Empty);
                    }
                }
            } else if (element is StackPanel && ((StackPanel)element).Orientation == Orientation.Horizontal) {
                string line = Line(element);
                if (line.Length > 0) {
                    screen.AppendLine(line);
                }
            } else if (element is Panel) {
                foreach (UIElement child in ((Panel)element).Children) {
                    Print(child, screen);
                }
            } else if (element is ContentControl || element is UserControl || element is Border) {
                Print(element is ContentControl ? ((ContentControl)element).Content
                    : element is UserControl ? ((UserControl)element).Content : ((Border)element).Child, screen);
            } else {
                string line = Line(element);
                if (line.Length > 0) {
                    screen.AppendLine(line);
                }
            }
        }

        /// <summary>What an element shows, on one line.</summary>
        static string Line(object element) {
            UIElement ui = element as UIElement;
            if (element == null || (ui != null && ui.Visibility == Visibility.Collapsed)) {
                return string.Empty;
            }
            if (element is TextBlock) {
                return Flat(((TextBlock)element).Text);
            }
            if (element is Image) {
                BitmapImage image = ((Image)element).Source as BitmapImage;
                return image == null ? string.Empty : "[" + image.UriSource + "]";
            }
            if (element is Panel) {
                return string.Join("  ", ((Panel)element).Children.Select(Line).Where(s => s.Length > 0));
            }
            if (element is ContentControl) {
                return Line(((ContentControl)element).Content);
            }
            if (element is Border) {
                return Line(((Border)element).Child);
            }
            return element is UIElement ? string.Empty : Flat(Convert.ToString(element, CultureInfo.CurrentCulture));
        }

        static string Flat(string text) {
            return text == null ? string.Empty : text.Replace("\r", string.Empty).Replace("\n", " ").Trim();
        }
    }
}
