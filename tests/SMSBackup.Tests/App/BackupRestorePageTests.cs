/*
 * Drives the app through a phone session with commands such as tap, pick and back, sometimes with
 * an answer line for a confirmation box, then checks the printed screen and the files in the app's
 * store and on the phone. Each test opens its own session in a using block, so the session is
 * disposed even when an assertion fails. Export is checked in both formats that the type picker
 * offers. Backup and restore copy the two volume files in each direction. The last test checks
 * that going back prints the earlier page again.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SMSBackup.Core;
using SMSBackup.Tests.Core;
using Xunit;

namespace SMSBackup.Tests.App
{
    /// <summary>Export, backup and restore of the volumes, and the SkyDrive page.</summary>
    public class BackupRestorePageTests
    {
        [Fact]
        public void Export_WritesTheCurrentBoxOnOk_AndNothingOnCancel()
        {
            using (var s = new PhoneSession())
            {
                s.Do("tap Export Backup ....");
                // Answering cancel must leave no export file behind, which is checked before the
                // ok run writes one.
                s.Do("tap BTExport", "cancel");
                Assert.False(IOUtils.FileExist("sms_export.txt"));

                s.Do("tap BTExport", "ok");
                Assert.Contains("| Your message has been successfully exported to sms_export.txt in the isolated storage.", s.Printed);
                Assert.Contains(@"Path: \Applications\Data\" + G.AppID + @"\Data\IsolatedStore\sms_export.txt", s.Printed);
                string txt = TestPhone.ReadStoreFile("sms_export.txt");
                // Each exported message starts a line with its timestamp and [Send] or [Receive],
                // so counting those line starts gives 60, the same count as the Message elements
                // in the XML export below.
                Assert.Equal(60, Regex.Matches(txt, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \[(Send|Receive)\] ", RegexOptions.Multiline).Count);
                Assert.Contains("2026-11-08 16:43:00 [Receive] Alice Smith (+15550100001);Carol White (+15550100004)\nBring dessert\n", txt);

                // Item 1 of the type picker switches the export to XML, as the .xml name and the
                // parsed Message elements show.
                s.Do("pick LPExportType 1");
                s.Do("tap BTExport", "ok");
                Assert.Contains("exported to sms_export.xml", s.Printed);
                Assert.Equal(60, XDocument.Parse(TestPhone.ReadStoreFile("sms_export.xml")).Root.Elements("Message").Count());
            }
        }

        [Fact]
        public void Backup_CopiesEachVolumeWithTheLoadingPanelUp_AndReportsAMissingOne()
        {
            using (var s = new PhoneSession())
            {
                Assert.DoesNotContain("(working...)", s.Do("tap Export Backup ...."));
                // The screen returned by Begin still shows the loading panel; after Host.WaitIdle
                // the panel is gone, so later checks read the screen only once the backup has
                // settled.
                Assert.Contains("(working...)", s.Begin("tap BTBackupStoreVol", "ok"));
                s.Host.WaitIdle();
                Assert.DoesNotContain("(working...)", s.Host.Screen());
                Assert.Contains("| Sure to backup?", s.Printed);
                Assert.Contains("| Backup Success", s.Printed);
                Assert.Equal(File.ReadAllText(s.Phone.PathOf(G.StoreVol_System)), TestPhone.ReadStoreFile(G.StoreVol_Relative));

                s.Do("tap BTBackupPimIndexVol", "ok");
                Assert.Equal(File.ReadAllText(s.Phone.PathOf(G.PimIndexVol_System)), TestPhone.ReadStoreFile(G.PimIndexVol_Relative));

                // With the phone's store volume deleted, the same backup must report failure
                // through the message box.
                File.Delete(s.Phone.PathOf(G.StoreVol_System));
                s.Do("tap BTBackupStoreVol", "ok");
                Assert.Contains("| Escape Error, Failed to provision xml", s.Printed);
            }
        }

        [Fact]
        public void Restore_NeedsABackupCopy_AndWritesItOverThePhonesFile()
        {
            using (var s = new PhoneSession())
            {
                s.Do("tap Export Backup ....");
                s.Do("tap BTRestoreStoreVol");
                // The expected text keeps the &apos; entity exactly as printed, and no
                // confirmation box may appear because there is no copy to restore.
                Assert.Contains("| Error: There&apos;s no File to restore!", s.Printed);
                Assert.DoesNotContain("Sure to restore?", s.Printed);

                // Copies in the store under the relative names give both restores something to
                // write back over the phone's volume files.
                TestPhone.WriteStoreFile(G.StoreVol_Relative, "<Volume>store</Volume>");
                TestPhone.WriteStoreFile(G.PimIndexVol_Relative, "<Volume>index</Volume>");
                s.Do("tap BTRestoreStoreVol", "ok");
                s.Do("tap BTRestorePimIndexVol", "ok");
                // The {0} stays unformatted in the printed text, and the line must appear twice in
                // total, once for each restore.
                Assert.Equal(2, Regex.Matches(s.Printed, @"\| Restore Success! \{0\} SMS messages restored").Count);
                Assert.Equal("<Volume>store</Volume>", File.ReadAllText(s.Phone.PathOf(G.StoreVol_System)));
                Assert.Equal("<Volume>index</Volume>", File.ReadAllText(s.Phone.PathOf(G.PimIndexVol_System)));
            }
        }

        [Fact]
        public void SkyDrive_OpensItsPageAndBackReturns()
        {
            using (var s = new PhoneSession())
            {
                string page = s.Do("tap Export Backup ....");
                string skyDrive = s.Do("tap BTSkyDrive");
                Assert.StartsWith("==== SkyDrivePage ====", skyDrive);
                // Substring(20) skips the first 20 characters, which hold the SkyDrive in the
                // heading, so the match must come from later in the page.
                Assert.Contains("SkyDrive", skyDrive.Substring(20));
                Assert.Equal(page, s.Do("back"));
            }
        }
    }
}
