/*
 * Checks the main page as the app first shows it and as taps change it: the count header, the page
 * indicator, the list rows and the menu. Some sessions use a prepare step that holds or deletes
 * the phone's store volume before the app starts. Screens captured early are compared whole with
 * screens reached later, so each move must land on exactly the same text. The refresh test edits
 * the store volume while the app runs, then reimports it.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SMSBackup.Core;
using Xunit;

namespace SMSBackup.Tests.App
{
    /// <summary>The start, the message list, paging, the message box, refresh and the menu.</summary>
    public class MainPageTests
    {
        [Fact]
        public void Start_ListsTheFirstPageNewestConversationFirst()
        {
            using (var s = new PhoneSession())
            {
                string screen = s.Host.Screen();
                Assert.Contains("There are 60 SMS messages on your phone'", screen);
                Assert.Contains("1  /  2", screen);
                // The group chat holds the newest message; each group's messages follow, newest first.
                Assert.Contains("    0: [msg_receive.png]  Alice Smith;Carol White  11/08/2026 16:43:00  Bring dessert", screen);
                Assert.Contains("    1: [msg_send.png]  Me  11/08/2026 13:46:00  Me too, dinner at my place", screen);
                // A number with no contact appears as the bare number, not as a name.
                Assert.Contains("    5: [msg_receive.png]  +15550100006  11/07/2026 16:52:00  You are unsubscribed", screen);
                // A number that only ends with the contact's number still maps to the contact.
                Assert.Contains("    45: [msg_receive.png]  Bob Jones  11/03/2026 08:25:00  Can you send the report?", screen);
                // Rows are numbered from 0 on each page, so a page of 50 ends at row 49.
                Assert.DoesNotContain("    50: ", screen);
            }
        }

        [Fact]
        public void Import_FallsBackToThePrivateCopyWhileTheStoreIsHeld_AndFailsWithoutAStore()
        {
            string held = null;
            FileStream holder = null;
            using (var s = new PhoneSession(phone =>
            {
                held = phone.PathOf(G.StoreVol_System);
                // The stream opens the volume with read-only sharing and stays open through the
                // session, so the volume is held while the app imports.
                holder = new FileStream(held, FileMode.Open, FileAccess.Read, FileShare.Read);
            }))
            using (holder)
            {
                // The import still lists all 60 messages while the volume is held, and the test
                // expects full unlock to stay off.
                Assert.Contains("There are 60 SMS messages", s.Host.Screen());
                Assert.False(SMSSetting.Instance.IsFullUnlock);
            }
            // This session deletes the store volume before the app starts, so the import has
            // nothing to read.
            using (var s = new PhoneSession(phone => File.Delete(phone.PathOf(G.StoreVol_System))))
            {
                Assert.Contains("No importable SMS. There is no vowel file or no SMS in it", s.Host.Screen());
                // Printed collects the message box text, so the import error is checked there as
                // well as on the screen.
                Assert.Contains("| Import Error, Failed to provision xml", s.Printed);
            }
        }

        [Fact]
        public void Paging_MovesBetweenPagesAndStopsAtEitherEnd()
        {
            using (var s = new PhoneSession())
            {
                string first = s.Host.Screen();
                string second = s.Do("tap Next");
                Assert.Contains("2  /  2", second);
                Assert.Contains("    0: [msg_receive.png]  Alice Smith  11/03/2026 02:18:00  Perfect", second);
                // Page two holds the remaining 10 of the 60 messages, as rows 0 to 9.
                Assert.Contains("    9: [msg_send.png]  Me  11/02/2026 10:41:00  See you at 7", second);
                Assert.DoesNotContain("    10: ", second);
                // Next on the last page leaves the screen unchanged, and likewise Back on page one
                // below. Paging stops at the ends rather than wrapping.
                Assert.Equal(second, s.Do("tap Next"));
                Assert.Equal(first, s.Do("tap First"));
                Assert.Equal(first, s.Do("tap Back"));
                Assert.Equal(second, s.Do("tap Last"));
                Assert.Equal(first, s.Do("tap Back"));
            }
        }

        [Fact]
        public void MessageBoxPicker_ShowsTheMessengerMessagesAndBack()
        {
            using (var s = new PhoneSession())
            {
                string sms = s.Host.Screen();
                // Picker index 1 switches the list to Messenger messages, while the header keeps
                // its SMS wording.
                string messenger = s.Do("pick LPMessageType 1");
                Assert.Contains("There are 6 SMS messages", messenger);
                Assert.Contains("  > 1: Messenger", messenger);
                Assert.Contains("    5: ", messenger);
                Assert.DoesNotContain("    6: ", messenger);
                Assert.DoesNotContain("Bring dessert", messenger);
                // Picking index 0 again gives back the exact starting screen.
                Assert.Equal(sms, s.Do("pick LPMessageType 0"));
            }
        }

        [Fact]
        public void Refresh_ReimportsOnOkOnly()
        {
            using (var s = new PhoneSession())
            {
                string store = s.Phone.PathOf(G.StoreVol_System);
                XDocument volume = XDocument.Load(store);
                // A new record is added to the first sibling element after Database. Its time is
                // later than every sample message, so after a reimport it lands at row 0.
                volume.Root.Element("Database").ElementsAfterSelf().First().Add(new XElement("Record",
                    new XElement("Property", new XAttribute("Id", "0x1a001f"), "IPM.SMStext"),
                    new XElement("Property", new XAttribute("Id", "0x10066"), "106"),
                    new XElement("Property", new XAttribute("Id", "0xe070013"), "1"),
                    new XElement("Property", new XAttribute("Id", "0x37001f"), "Just arrived"),
                    new XElement("Property", new XAttribute("Id", "0x550040"), "2026-11-09T08:00:00")));
                volume.Save(store);

                // Answering cancel to the confirmation keeps the count at 60, so no reimport took
                // place.
                Assert.Contains("There are 60 SMS messages", s.Do("tap Refresh db", "cancel"));
                Assert.Contains("| Sure to refresh?", s.Printed);
                // Answering ok reimports the volume: the count rises to 61 and the added message
                // comes first.
                string screen = s.Do("tap Refresh db", "ok");
                Assert.Contains("There are 61 SMS messages", screen);
                Assert.Contains("    0: [msg_receive.png]  +15550100006  11/09/2026 08:00:00  Just arrived", screen);
            }
        }

        [Fact]
        public void Menu_OpensEachPageAndBackReturns()
        {
            using (var s = new PhoneSession())
            {
                string main = s.Host.Screen();
                Assert.Contains("---- menu: About | Export Backup .... | Filter | Refresh db | Settings | Test Feature", main);
                // Each entry joins a menu label and the page title it opens, split at the colon.
                foreach (var item in new[] { "About:AboutPage", "Export Backup ....:BackupRestorePage", "Filter:FilterPage", "Settings:SettingPage", "Test Feature:StatPage" })
                {
                    string[] parts = item.Split(':');
                    // Each page slides in from the right going forward and back out the other way.
                    Assert.StartsWith("==== " + parts[1] + " ====\n(slide out SlideLeftFadeOut, in SlideLeftFadeIn)\n", s.Begin("tap " + parts[0]));
                    // Begin returns at once, so the slide line is still on the screen before the
                    // app goes idle.
                    Assert.StartsWith("==== MainPage ====\n(slide out SlideRightFadeOut, in SlideRightFadeIn)\n", s.Begin("back"));
                    // After waiting for idle, the main screen must equal the start, so opening a
                    // page changes nothing here.
                    Assert.Equal(main, s.Host.Screen());
                }
            }
        }
    }
}
