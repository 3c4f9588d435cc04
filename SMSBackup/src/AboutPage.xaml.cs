/*
 * Fills the about page's intro paragraph with a version line, the introduction text and line
 * breaks. It also shows the last import time from the shared settings and opens any tapped
 * hyperlink in the phone's web browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using SMSBackup.Core;

namespace SMSBackup
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
            PageTransitionService.AddSlideTransition(this);

            pIntro.Inlines.Add(new Run()
            {
                Text = string.Format("Version {0}", G.Version)
            });
            pIntro.Inlines.Add(new LineBreak());
            pIntro.Inlines.Add(new Run()
            {
                Text = AppResources.Text_Introduction
            });
            pIntro.Inlines.Add(new LineBreak());

            // The time comes from the shared settings object and is formatted year first with a
            // 24-hour clock, after a localized label.
            TBLastImportTime.Text = string.Format("{0}: {1:yyyy-MM-dd HH:mm:ss}", AppResources.Text_LastUpdateTime, SMSSetting.Instance.LastImportTime);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            // The cast gives null for any sender that is not a Hyperlink, so this handler serves
            // only hyperlinks; each link supplies its own NavigateUri.
            webBrowserTask.Uri = (sender as Hyperlink).NavigateUri;
            webBrowserTask.Show();
        }
    }
}
