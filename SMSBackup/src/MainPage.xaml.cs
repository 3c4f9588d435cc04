/*
 * Binds the main page to the shared view model and routes the user's actions to it. The
 * message-type picker sets its MessageType, the four app bar buttons change its PageIndex, and the
 * menu items either navigate to other pages or call BeginImportSMS after a confirmation. AddButton
 * and AddMenuItem wrap plain actions as click handlers, so the whole bar is built as one list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SMSBackup.Core;

namespace SMSBackup
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
            PageTransitionService.AddSlideTransition(this);

            DataContext = MainViewModel.Instance;

            // The picker's index is cast to MessageType, so its items are the enum's values in order;
            // it is wired after the current box is picked, so opening the page changes nothing.
            this.LPMessageType.ItemsSource = Enum.GetValues(typeof(MessageType));
            this.LPMessageType.SelectedIndex = (int)MainViewModel.Instance.MessageType;
            this.LPMessageType.SelectionChanged += (o, e) =>
                {
                    // SelectedIndex is -1 when the selection is cleared, and -1 casts to a
                    // MessageType with no named value.
                    MainViewModel.Instance.MessageType = (MessageType)this.LPMessageType.SelectedIndex;
                };

            BuildApplicationBar();
        }

        private void BuildApplicationBar()
        {
            ApplicationBar = new ApplicationBar();

            // Out-of-range page indexes are ignored by the view model.
            AddButton(AppResources.AppBarIcon_First, "First", () => MainViewModel.Instance.PageIndex = 0);
            // From index 0, Back asks for -1; from the last page, Next asks for PageCount.
            AddButton(AppResources.AppBarIcon_Back, "Back", () => MainViewModel.Instance.PageIndex--);
            AddButton(AppResources.AppBarIcon_Next, "Next", () => MainViewModel.Instance.PageIndex++);
            // PageCount minus one is the last index; when PageCount is 0 this asks for -1.
            AddButton(AppResources.AppBarIcon_Last, "Last", () => MainViewModel.Instance.PageIndex = MainViewModel.Instance.PageCount - 1);

            AddMenuItem(AppResources.AppBarMenu_About, () => Navigate("/AboutPage.xaml"));
            AddMenuItem(AppResources.AppBarMenu_ExportBackup, () => Navigate("/BackupRestorePage.xaml"));
            AddMenuItem(AppResources.AppBarMenu_Filter, () => Navigate("/FilterPage.xaml"));
            AddMenuItem(AppResources.AppBarMenu_Refresh, () =>
                {
                    // The import starts only on OK; any other result does nothing.
                    if (MessageBox.Show(AppResources.Confirm_Refresh, AppResources.Confirm_Refresh_Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        MainViewModel.Instance.BeginImportSMS(true);
                    }
                });
            AddMenuItem(AppResources.AppBarMenu_Setting, () => Navigate("/SettingPage.xaml"));
            AddMenuItem(AppResources.AppBarMenu_TestFeature, () => Navigate("/StatPage.xaml"));
        }

        private void AddButton(string icon, string text, Action click)
        {
            // The icon resource string is taken as a relative URI.
            ApplicationBarIconButton button = new ApplicationBarIconButton(new Uri(icon, UriKind.Relative));
            button.Text = text;
            // The handler ignores the sender and the event arguments and just runs the action.
            button.Click += (o, e) => click();
            ApplicationBar.Buttons.Add(button);
        }

        private void AddMenuItem(string text, Action click)
        {
            ApplicationBarMenuItem item = new ApplicationBarMenuItem(text);
            item.Click += (o, e) => click();
            ApplicationBar.MenuItems.Add(item);
        }

        private void Navigate(string page)
        {
            // Page strings are rooted paths such as /FilterPage.xaml and are passed as relative
            // URIs.
            NavigationService.Navigate(new Uri(page, UriKind.Relative));
        }
    }
}
