/*
 * Drives the filter page through PhoneSession by typing taps, picks and field values, then checks
 * the count header, the filter summary and the list lines on the screen that comes back. Each test
 * starts a fresh session on a copy of the sample phone, so a filter set in one test never reaches
 * another. The contact, date and keyword filters are checked one at a time. The export test turns
 * on the option that applies the filter to the export, then counts the entries written to the text
 * file.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SMSBackup.Core;
using SMSBackup.Tests.Core;
using Xunit;

namespace SMSBackup.Tests.App
{
    /// <summary>The filter page's contact, dates and keyword, and the export of the filtered list.</summary>
    public class FilterPageTests
    {
        [Fact]
        public void Contact_KeepsEitherNumberOfTheContact_OrOnlyAnUnmappedNumber()
        {
            using (var s = new PhoneSession())
            {
                string page = s.Do("tap Filter");
                // The picker lists [All] first, then an entry with no name, then display names.
                // The same name appears at both 3 and 4, and the test picks the second of these.
                Assert.Contains("Contact list <LPContact>:\n  > 0: [All]\n    1: +15550100006\n    2: Alice Smith\n    3: Bob Jones\n    4: Bob Jones\n", page);
                s.Do("pick LPContact 4");
                string bob = s.Do("tap BTApply");
                Assert.Contains("There are 18 SMS messages", bob);
                // The summary shows the picked contact and the date range the page starts with.
                // The no-filter test shows that this same range keeps all 60 messages.
                Assert.Contains("[Filter this Conversation] Person:Bob Jones, 11/02/2026~11/08/2026", bob);
                Assert.DoesNotContain("Alice", bob);

                s.Do("tap Filter");
                s.Do("pick LPContact 1");
                string unmapped = s.Do("tap BTApply");
                Assert.Contains("There are 6 SMS messages", unmapped);
                // Each kept line shows either the unmapped number or Me in its sender column. So
                // six matches, equal to the header count, show that every kept message belongs to
                // that number.
                Assert.Equal(6, Regex.Matches(unmapped, @"  (\+15550100006|Me)  ").Count);
            }
        }

        [Fact]
        public void DatesKeepWholeDays_AndTheKeywordKeepsMessagesThatContainIt()
        {
            using (var s = new PhoneSession())
            {
                s.Do("tap Filter");
                s.Do("set DPBegin 2026-11-05");
                s.Do("set DPEnd 2026-11-06");
                // Both picked days are kept whole, so messages at any hour of the end day still
                // pass, giving 17.
                string days = s.Do("tap BTApply");
                Assert.Contains("There are 17 SMS messages", days);
                // No listed time may fall on a day other than the two picked.
                Assert.DoesNotMatch(@"  11/0[^56]/2026 ", days);

                s.Do("tap Filter");
                s.Do("set TBKeyWord dinner");
                string dinner = s.Do("tap BTApply");
                Assert.Contains("There are 6 SMS messages", dinner);
                Assert.Contains(", Key Word:\"dinner\"", dinner);
                // Every one of the six list lines holds the keyword, so the count of lines equals
                // the header's count.
                Assert.Equal(6, Regex.Matches(dinner, @"  [^\n]*dinner[^\n]*\n").Count);
            }
        }

        [Fact]
        public void Keyword_PassesOverAMessageWithNoText()
        {
            using (var s = new PhoneSession(phone =>
            {
                XElement store = XElement.Load(phone.PathOf(G.StoreVol_System));
                // Before the app starts, this removes the first content property found in the
                // store volume, which leaves one message with no text. The keyword filter must
                // pass over that message and still find the same 6.
                store.Descendants("Property").First(p => (string)p.Attribute("Id") == SMS.CONTENT_FIELD).Remove();
                store.Save(phone.PathOf(G.StoreVol_System));
            }))
            {
                s.Do("tap Filter");
                s.Do("set TBKeyWord dinner");
                Assert.Contains("There are 6 SMS messages", s.Do("tap BTApply"));
            }
        }

        [Fact]
        public void AllWithTheDefaults_AndNoFilter_ListEverythingFromPageOne()
        {
            using (var s = new PhoneSession())
            {
                // This screen is kept so the screen after clearing the filter can be compared with
                // it whole.
                string start = s.Host.Screen();
                s.Do("tap Next");
                s.Do("tap Filter");
                string all = s.Do("tap BTApply");
                Assert.Contains("There are 60 SMS messages", all);
                // With 50 rows per page, 60 messages fill two pages.
                Assert.Contains("1  /  2", all);
                Assert.Contains("[Filter this Conversation] Person:[All], 11/02/2026~11/08/2026", all);

                // Moving to page two first checks that No Filter both restores the full list and
                // returns to page one.
                s.Do("tap Next");
                s.Do("tap Filter");
                Assert.Equal(start, s.Do("tap BTNoFilter"));
            }
        }

        [Fact]
        public void Export_WithApplyFilterOn_WritesOnlyTheFilteredMessages()
        {
            using (var s = new PhoneSession())
            {
                s.Do("tap Settings");
                // With this option on, the export writes only the filtered list.
                s.Do("check tsExportOption");
                s.Do("back");
                s.Do("tap Filter");
                s.Do("set TBKeyWord dinner");
                s.Do("tap BTApply");
                s.Do("tap Export Backup ....");
                // The ok answer is fed to the message box that the export raises.
                s.Do("tap BTExport", "ok");
                string txt = TestPhone.ReadStoreFile("sms_export.txt");
                // Each entry opens with a timestamp and a bracketed direction, so these lines
                // count the exported messages. Both counts must be 6.
                Assert.Equal(6, Regex.Matches(txt, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[", RegexOptions.Multiline).Count);
                Assert.Equal(6, Regex.Matches(txt, "dinner").Count);
            }
        }
    }
}
