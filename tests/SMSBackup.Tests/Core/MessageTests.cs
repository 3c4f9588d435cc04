/*
 * Checks the message model outside the app: writing text and XML exports, ordering messages, and
 * saving and loading SMSSetting. Sms builds messages from three fixed recipients, one with a
 * contact name and two with bare numbers, all at the same clock time, so the day alone sets their
 * order. Each test runs inside a TestPhone, and exports and the settings file are read back
 * through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using SMSBackup.Core;
using Xunit;

namespace SMSBackup.Tests.Core
{
    public class MessageTests
    {
        static readonly Recipient Alice = new Recipient { PhoneNumber = "+15550100001", Contact = new SMSContact { DisplayName = "Alice Smith" } };
        static readonly Recipient Stranger = new Recipient { PhoneNumber = "+15550100006" };
        static readonly Recipient Other = new Recipient { PhoneNumber = "+15550100007" };

        static SMS Sms(string text, int day, SMSDirection direction, params Recipient[] recipients)
        {
            return new SMS { Content = text, Time = new DateTime(2026, 11, day, 8, 15, 0), Direction = direction, Recipients = recipients.ToList() };
        }

        [Fact]
        public void SMSWriter_WritesEveryMessageToTxtAndXml()
        {
            using (new TestPhone())
            {
                var msgs = new[] { Sms("See you at 7", 3, SMSDirection.Send, Alice), Sms("Who is this?", 4, SMSDirection.Receive, Stranger, Other) };

                SMSWriter.WriteSMSListToTxt(msgs, "sms_export.txt");
                // Each text entry is a header line of time, bracketed direction and recipients,
                // then the content and a blank line. A named recipient shows as name then number
                // in parentheses, and bare numbers are joined with a semicolon. Line endings are
                // normalized before the comparison.
                Assert.Equal(
                    "2026-11-03 08:15:00 [Send] Alice Smith (+15550100001)\nSee you at 7\n\n" +
                    "2026-11-04 08:15:00 [Receive] +15550100006;+15550100007\nWho is this?\n\n",
                    TestPhone.ReadStoreFile("sms_export.txt").Replace("\r\n", "\n"));

                SMSWriter.WriteSMSListToXml(msgs, "sms_export.xml");
                // Each Message element carries time, direction and recipients as attributes and
                // holds the content as its text.
                var written = XElement.Parse(TestPhone.ReadStoreFile("sms_export.xml")).Elements("Message")
                    .Select(m => string.Join("|", (string)m.Attribute("Time"), (string)m.Attribute("Direction"), (string)m.Attribute("Recipients"), m.Value));
                Assert.Equal(new[] {
                    "2026-11-03 08:15:00|Send|Alice Smith (+15550100001)|See you at 7",
                    "2026-11-04 08:15:00|Receive|+15550100006;+15550100007|Who is this?" }, written);
            }
        }

        [Fact]
        public void OrderMessage_GroupsByConversationOrSortsByTime()
        {
            using (new TestPhone())
            {
                var msgs = new List<SMS> { Sms("a1", 2, SMSDirection.Send, Alice), Sms("s1", 3, SMSDirection.Receive, Stranger), Sms("a2", 4, SMSDirection.Receive, Alice) };

                // Grouped by conversation, the group holding the newest message comes first with
                // its two messages newest first, then the other number's message.
                Assert.Equal(new[] { "a2", "a1", "s1" }, SMS.OrderMessage(msgs).Select(m => m.Content));
                SMSSetting.Instance.SortingOption = SMSSortingOption.SortByTimeDesending;
                // Sorted by time, newest first, the two conversations interleave.
                Assert.Equal(new[] { "a2", "s1", "a1" }, SMS.OrderMessage(msgs).Select(m => m.Content));
            }
        }

        [Fact]
        public void SMSSetting_SavedLoadsBackAndDefaultsWithoutAFile()
        {
            using (new TestPhone())
            {
                var s = SMSSetting.Instance;
                var stamp = new DateTime(2026, 11, 5, 9, 0, 0);
                s.SortingOption = SMSSortingOption.SortByTimeDesending;
                s.DisplayLanguage = 1;
                s.ApplyFilterWhenExport = s.TryFixTime = s.IsFullUnlock = true;
                s.MaxFileOperationTime = 120;
                s.UpdateFrequency = 15;
                s.LastImportTime = stamp;
                s.LastFileWriteTime = stamp.AddHours(1);
                s.EarliestSMSTime = stamp.AddDays(-3);
                s.LatestSMSTime = stamp.AddDays(-1);
                // Joins every setting into one string so a whole round trip is compared at once.
                Func<string> all = () => string.Join(",", s.SortingOption, s.DisplayLanguage, s.ApplyFilterWhenExport, s.TryFixTime, s.IsFullUnlock,
                    s.MaxFileOperationTime, s.UpdateFrequency, s.LastImportTime, s.LastFileWriteTime, s.EarliestSMSTime, s.LatestSMSTime);
                string saved = all();
                s.SaveSetting();

                var changed = new List<string>();
                PropertyChangedEventHandler record = (o, e) => changed.Add(e.PropertyName);
                s.PropertyChanged += record;
                s.SortingOption = SMSSortingOption.SortByConversation;
                s.MaxFileOperationTime = 5;
                // This drops the events raised by the two assignments above, so only events raised
                // by loading are recorded.
                changed.Clear();
                s.LoadSetting();
                Assert.Equal(saved, all());
                s.PropertyChanged -= record;
                // Loading raises a change event only for the two properties whose values differ
                // from the file.
                Assert.Equal(new[] { "SortingOption", "MaxFileOperationTime" }, changed);

                IOUtils.DeleteFile("SMSSetting.xml");
                s.LoadSetting();
                // With the file deleted, loading resets every setting to its default: sort by
                // conversation, language 0, all flags off, 30 and 10 for the two limits, and the
                // minimum date for each time.
                Assert.Equal(string.Join(",", SMSSortingOption.SortByConversation, 0, false, false, false, 30, 10,
                    DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue), all());
            }
        }
    }
}
