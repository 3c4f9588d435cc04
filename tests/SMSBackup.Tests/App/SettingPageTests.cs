/*
 * Checks the settings page options against the main list they change, and checks the About page.
 * Times pulls every listed timestamp out of a screen, so tests can compare list order without
 * matching row text. Options change through picks, checks and slider sets, and back returns to the
 * main screen. The storage test quits and restarts the app inside one session to check that values
 * persist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SMSBackup.Core;
using Xunit;

namespace SMSBackup.Tests.App
{
    /// <summary>The settings page's options, their effect on the list, and the About page.</summary>
    public class SettingPageTests
    {
        /// <summary>
        /// Matches the date-time column between two-space separators and parses it month first with
        /// the invariant culture. Lines without that column are skipped.
        /// </summary>
        static List<DateTime> Times(string screen)
        {
            return Regex.Matches(screen, @"  (\d\d/\d\d/\d{4} \d\d:\d\d:\d\d)  ").Cast<Match>()
                .Select(m => DateTime.ParseExact(m.Groups[1].Value, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)).ToList();
        }

        [Fact]
        public void SortOption_ByTimeListsNewestFirst_ByConversationGroupsAgain()
        {
            using (var s = new PhoneSession())
            {
                string byConversation = s.Host.Screen();
                // The default grouping by conversation is not in strict newest-first order, which
                // is what lets the sort change show.
                Assert.NotEqual(Times(byConversation).OrderByDescending(t => t), Times(byConversation));
                s.Do("tap Settings");
                s.Do("pick LPSortingOption 1");
                string byTime = s.Do("back");
                // Page one still holds 50 rows after re-sorting.
                Assert.Equal(50, Times(byTime).Count);
                Assert.Equal(Times(byTime).OrderByDescending(t => t), Times(byTime));
                Assert.Contains("    45: [msg_receive.png]  Alice Smith  11/03/2026 09:39:00  Good night", byTime);
                s.Do("tap Settings");
                s.Do("pick LPSortingOption 0");
                // Switching back to by-conversation restores the exact first screen.
                Assert.Equal(byConversation, s.Do("back"));
            }
        }

        [Fact]
        public void DisplayLanguage_NamesSentMessagesInThatLanguage()
        {
            using (var s = new PhoneSession())
            {
                s.Do("tap Settings");
                // Language index 1 changes the label shown for sent messages, and index 0 below
                // restores Me.
                s.Do("pick LPLanguages 1");
                s.Do("back");
                string chinese = s.Do("tap Next");
                Assert.Contains("[msg_send.png]  我  ", chinese);
                Assert.DoesNotContain("  Me  ", chinese);
                s.Do("tap Settings");
                s.Do("pick LPLanguages 0");
                s.Do("back");
                Assert.Contains("[msg_send.png]  Me  ", s.Do("tap First"));
            }
        }

        [Fact]
        public void SettingsPage_StoresEachValue_AndTheyOutliveARestart()
        {
            using (var s = new PhoneSession())
            {
                s.Do("tap Settings");
                s.Do("check tsExportOption");
                s.Do("check cbTryFixTime");
                Assert.Contains("Max File Operation Time (5~200)  57", s.Do("set sliderMaxFileOperationTime 57.9"));
                Assert.Contains("Update Frequency (5~20)  15", s.Do("set sliderUpdateFrequency 15"));
                // Do returns null once the host has stopped running after quit.
                Assert.Null(s.Do("quit"));

                // Try fix time: the import after the restart reads the delivery time.
                Assert.Contains("    0: [msg_receive.png]  Alice Smith;Carol White  11/08/2026 16:47:00  Bring dessert", s.Start());
                string page = s.Do("tap Settings");
                Assert.Contains("[x] Apply filter when Export <tsExportOption>", page);
                Assert.Contains("[x] Try Fix Time (5~20) <cbTryFixTime>", page);
                Assert.Contains("Max File Operation Time (5~200)  57\nslider 57 (5..200) <sliderMaxFileOperationTime>", page);
                Assert.Contains("Update Frequency (5~20)  15\nslider 15 (5..20) <sliderUpdateFrequency>", page);
                Assert.Equal(57, SMSSetting.Instance.MaxFileOperationTime);
            }
        }

        [Fact]
        public void About_ShowsVersionIntroductionAndTheLastImport()
        {
            using (var s = new PhoneSession())
            {
                string about = s.Do("tap About");
                Assert.Contains("Version 1.0.0.0\nIntroduction\n", about);
                // The import at start stamps the last import time, so it falls within the last
                // minute.
                Assert.True(SMSSetting.Instance.LastImportTime > DateTime.Now.AddMinutes(-1));
                Assert.Contains("Last Update: " + SMSSetting.Instance.LastImportTime.ToString("yyyy-MM-dd HH:mm:ss"), about);
            }
        }
    }
}
