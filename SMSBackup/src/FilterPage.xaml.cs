/*
 * Lets the user pick a recipient, a time range and a keyword, and hands these to the shared view
 * model as its filter before going back. The recipient list and the default dates come from shared
 * state that the import fills in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using SMSBackup.Core;

namespace SMSBackup
{
    public partial class FilterPage : PhoneApplicationPage
    {
        public FilterPage()
        {
            InitializeComponent();
            PageTransitionService.AddSlideTransition(this);

            // "All" comes first; the recipients are there only once messages have been imported.
            Recipient.All.DisplayName = AppResources.Text_All;
            // Recipient.All is a single shared instance, so the name set above is the one every
            // other holder of it sees.
            List<Recipient> recipients = new List<Recipient> { Recipient.All };
            if (G.Recipients != null)
            {
                recipients.AddRange(G.Recipients.OrderBy(r => r.DisplayName));
            }
            this.LPContact.ItemsSource = recipients;

            this.DPBegin.Value = SMSSetting.Instance.EarliestSMSTime;
            this.DPEnd.Value = SMSSetting.Instance.LatestSMSTime;

            this.BTApply.Click += (o, e) =>
                {
                    // Value.Value throws if a date picker has no date.
                    MainViewModel.Instance.Filter = new SMSFilter
                    {
                        Recipient = (Recipient)this.LPContact.SelectedItem,
                        BeginTime = this.DPBegin.Value.Value,
                        EndTime = this.DPEnd.Value.Value,
                        KeyWords = this.TBKeyWord.Text ?? string.Empty
                    };
                    NavigationService.GoBack();
                };

            this.BTNoFilter.Click += (o, e) =>
                {
                    MainViewModel.Instance.Filter = null;
                    NavigationService.GoBack();
                };
        }
    }
}
