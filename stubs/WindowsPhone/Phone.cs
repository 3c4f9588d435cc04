// Stand-in for the phone's app framework: pages, navigation, the application bar, the lifetime
// service, the browser task, the phone's contacts, and the picker, switch and date controls and the
// page transitions of the phone's control toolkit. No rendering, no animation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Controls {
    public class Page : UserControl {
        public NavigationService NavigationService { get; internal set; }
    }
}

namespace System.Windows.Navigation {
    public class NavigationService {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) {
            this.frame = frame;
        }

        public bool Navigate(Uri source) {
            return frame.Navigate(source);
        }

        public void GoBack() {
            frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls {
    public class PhoneApplicationPage : Page {
        public IApplicationBar ApplicationBar { get; set; }
    }

    /// <summary>
    /// Shows one page at a time: Navigate opens the page whose XAML is at that path (its x:Class),
    /// GoBack returns to the page before it.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl {
        readonly Stack<Page> backStack = new Stack<Page>();
        readonly NavigationService service;

        public PhoneApplicationFrame() {
            service = new NavigationService(this);
        }

        public bool CanGoBack {
            get { return backStack.Count > 0; }
        }

        public bool Navigate(Uri source) {
            Assembly app = Application.Current.GetType().Assembly;
            XElement xaml = System.Windows.Xaml.XamlLoader.Read(app, source.OriginalString.Split('?')[0]);
            string type = (string)xaml.Attribute(System.Windows.Xaml.XamlLoader.X + "Class");
            Page page = (Page)Activator.CreateInstance(app.GetType(type, true));
            page.NavigationService = service;
            Page left = (Page)Content;
            if (left != null) {
                backStack.Push(left);
            }
            Content = page;
            OnNavigated(left, page, true);
            return true;
        }

        public void GoBack() {
            Page left = (Page)Content;
            Content = backStack.Pop();
            OnNavigated(left, (Page)Content, false);
        }

        internal virtual void OnNavigated(Page left, Page opened, bool forward) { }
    }

    public enum SlideTransitionMode { SlideLeftFadeIn, SlideLeftFadeOut, SlideRightFadeIn, SlideRightFadeOut }

    public class SlideTransition {
        public SlideTransitionMode Mode { get; set; }
    }

    /// <summary>The transitions of one side of a navigation, for each way it goes.</summary>
    public class NavigationTransition {
        public SlideTransition Backward { get; set; }
        public SlideTransition Forward { get; set; }
    }

    public class NavigationInTransition : NavigationTransition { }

    public class NavigationOutTransition : NavigationTransition { }

    /// <summary>Holds the transitions that a page plays when a navigation opens or leaves it.</summary>
    public static class TransitionService {
        static readonly ConditionalWeakTable<UIElement, NavigationTransition> ins = new ConditionalWeakTable<UIElement, NavigationTransition>();
        static readonly ConditionalWeakTable<UIElement, NavigationTransition> outs = new ConditionalWeakTable<UIElement, NavigationTransition>();

        public static void SetNavigationInTransition(UIElement element, NavigationInTransition value) {
            ins.AddOrUpdate(element, value);
        }

        public static void SetNavigationOutTransition(UIElement element, NavigationOutTransition value) {
            outs.AddOrUpdate(element, value);
        }

        /// <summary>The slide that a page plays when a navigation opens or leaves it, for the way it goes.</summary>
        internal static SlideTransition Slide(UIElement page, bool opened, bool forward) {
            NavigationTransition transition;
            if (page == null || !(opened ? ins : outs).TryGetValue(page, out transition)) {
                return null;
            }
            return forward ? transition.Forward : transition.Backward;
        }
    }

    /// <summary>
    /// The frame that plays the pages' transitions. No animation: each navigation takes the out
    /// transition of the page it leaves and the in transition of the page it opens, Forward on
    /// Navigate and Backward on GoBack, and keeps them until the phone host has shown them.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame {
        internal SlideTransition PlayedOut;
        internal SlideTransition PlayedIn;

        internal override void OnNavigated(Page left, Page opened, bool forward) {
            PlayedOut = TransitionService.Slide(left, false, forward);
            PlayedIn = TransitionService.Slide(opened, true, forward);
        }
    }

    public class ListPickerItem : ContentControl { }

    /// <summary>Always has an item picked while it has items.</summary>
    public class ListPicker : Selector {
        public object Header { get; set; }

        protected override void OnItemsChanged() {
            base.OnItemsChanged();
            if (SelectedIndex == -1 && ShownItems.Count > 0) {
                SelectedIndex = 0;
            }
        }
    }

    public class ToggleSwitch : ToggleButton {
        public object Header { get; set; }
    }

    public class DatePicker : Control {
        public object Header { get; set; }
        public DateTime? Value { get; set; }
    }
}

namespace Microsoft.Phone.Shell {
    public interface IApplicationBar {
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar {
        public ApplicationBar() {
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem {
        public ApplicationBarMenuItem(string text) {
            Text = text;
        }

        public string Text { get; set; }
        public event EventHandler Click;

        internal void OnClick() {
            if (Click != null) {
                Click(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem {
        public ApplicationBarIconButton(Uri iconUri) : base(null) {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    /// <summary>Raises Launching when the app starts and Closing when it quits.</summary>
    public class PhoneApplicationService {
        public PhoneApplicationService() {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching() {
            if (Launching != null) {
                Launching(this, new LaunchingEventArgs());
            }
        }

        internal void OnClosing() {
            if (Closing != null) {
                Closing(this, new ClosingEventArgs());
            }
        }
    }
}

namespace Microsoft.Phone.Tasks {
    /// <summary>Prints the address the phone's browser would open.</summary>
    public class WebBrowserTask {
        public Uri Uri { get; set; }

        public void Show() {
            Device.Output.WriteLine("[browser opens " + Uri + "]");
        }
    }
}

namespace Microsoft.Phone.UserData {
    public enum FilterKind { None }

    public class ContactPhoneNumber {
        public string PhoneNumber { get; internal set; }
    }

    public class ContactEmailAddress {
        public string EmailAddress { get; internal set; }
    }

    public class Contact {
        public string DisplayName { get; internal set; }
        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; internal set; }
        public IEnumerable<ContactEmailAddress> EmailAddresses { get; internal set; }
    }

    public class ContactsSearchEventArgs : EventArgs {
        public IEnumerable<Contact> Results { get; internal set; }
    }

    /// <summary>
    /// The phone's contacts, read from contacts.xml in the phone folder; the search answers on the
    /// UI thread, as on the phone.
    /// </summary>
    public class Contacts {
        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        public void SearchAsync(string filter, FilterKind filterKind, object state) {
            XDocument file = XDocument.Load(Path.Combine(Device.Folder, "contacts.xml"));
            List<Contact> results = file.Root.Elements("Contact").Select(c => new Contact {
                DisplayName = (string)c.Attribute("DisplayName"),
                PhoneNumbers = c.Elements("PhoneNumber").Select(n => new ContactPhoneNumber { PhoneNumber = n.Value }).ToList(),
                EmailAddresses = c.Elements("EmailAddress").Select(n => new ContactEmailAddress { EmailAddress = n.Value }).ToList()
            }).ToList();
            Deployment.Current.Dispatcher.BeginInvoke(() => {
                if (SearchCompleted != null) {
                    SearchCompleted(this, new ContactsSearchEventArgs { Results = results });
                }
            });
        }
    }
}
