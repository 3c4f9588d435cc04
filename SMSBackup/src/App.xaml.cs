using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SMSBackup.Core;

namespace SMSBackup
{
    public partial class App : Application
    {
        /// <summary>
        /// The frame that hosts the application's pages.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();

            // The toolkit's frame, so that the pages' transitions play.
            RootFrame = new TransitionFrame();
            RootVisual = RootFrame;
        }

        // Loads the settings, then imports the contacts and the messages.
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            SMSSetting.Instance.LoadSetting();
            MainViewModel.Instance.Init();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SMSSetting.Instance.SaveSetting();
        }
    }
}
