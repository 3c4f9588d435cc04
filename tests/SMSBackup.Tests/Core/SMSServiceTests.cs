/*
 * Checks the three message sources: a direct read of the phone's store volume, a read of a private
 * copy of it, and a read of a backup XML file. Each test writes its input with TestPhone.Write
 * before loading. Sms and OneRecipient give a one-recipient volume of numbered messages, and Load
 * keeps only the short-message list. SMSSetting is changed between loads to check the time-fix
 * option and when the private copy is refreshed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SMSBackup.Core;
using Xunit;

namespace SMSBackup.Tests.Core
{
    public class SMSServiceTests
    {
        static readonly DateTime T1 = new DateTime(2026, 11, 3, 8, 15, 0);
        static readonly DateTime T2 = new DateTime(2026, 11, 4, 19, 30, 0);

        static XElement[] OneRecipient = { Vol.Rcp(1, "+15550100001", 0) };

        static XElement Sms(int n)
        {
            // Message n is sent n hours after T1, with a second time three minutes later, which is
            // the time TryFixTime picks.
            return Vol.Msg("IPM.SMStext", 1, 1, "text " + n, T1.AddHours(n), T1.AddHours(n).AddMinutes(3));
        }

        static List<SMS> Load(ISMSService service, bool retry)
        {
            Recipient[] recipients;
            List<SMS> shortMsgs, messengerMsgs;
            service.LoadSMS(retry, out recipients, out shortMsgs, out messengerMsgs);
            return shortMsgs;
        }

        [Fact]
        public void DirectLoadSMS_LinksRecipientsAndSplitsMessages()
        {
            using (var phone = new TestPhone())
            {
                phone.Write(G.StoreVol_System, Vol.Of(new[] {
                        Vol.Rcp(1, "+15550100001", 0),
                        Vol.Rcp(1, "+15550100002", 0),   // later row with kind 0: left out
                        Vol.Rcp(1, "+15550100003", 2),
                        Vol.Rcp(1, "+15550100003", 2),   // already listed
                        Vol.Rcp(2, "+15550100001", 0),
                        Vol.Rcp(3, "+15550100009", 0) }, // no message links to it
                    Vol.Msg("IPM.SMStext", 1, 0x21, "sent", T1, T1.AddMinutes(4)),
                    Vol.Msg("IPM.Note", 1, 1, "other class", T1, T1),
                    Vol.Msg("IPM.SMStext", 2, 1, "received", T2, T2.AddMinutes(2)),
                    Vol.Msg("IPM.MSG", 2, 0x21, "chat", T2, T2),
                    Vol.Msg("IPM.SMStext", 9, 1, "no link", T2, T2)));

                Recipient[] recipients;
                List<SMS> shortMsgs, messengerMsgs;
                new DirectSMSService().LoadSMS(false, out recipients, out shortMsgs, out messengerMsgs);

                // Only IPM.SMStext messages with a linked recipient row become short messages, so
                // the other-class message and the unlinked one are dropped.
                Assert.Equal(new[] { "sent", "received" }, shortMsgs.Select(m => m.Content));
                // The first message keeps two of its four rows, joined with a semicolon.
                Assert.Equal("+15550100001;+15550100003", shortMsgs[0].PhoneNumber);
                Assert.Equal(SMSDirection.Send, shortMsgs[0].Direction);
                Assert.Equal(T1, shortMsgs[0].Time);
                Assert.Equal(SMSDirection.Receive, shortMsgs[1].Direction);
                // The same number in two messages yields one shared Recipient object.
                Assert.Same(shortMsgs[0].Recipients[0], shortMsgs[1].Recipients.Single());
                // The IPM.MSG message goes to the messenger list instead.
                Assert.Equal("chat", messengerMsgs.Single().Content);
                Assert.Equal(SMSDirection.Send, messengerMsgs[0].Direction);
                // Recipients holds only numbers that some message links to, each once.
                Assert.Equal(new[] { "+15550100001", "+15550100003" }, recipients.Select(r => r.PhoneNumber).OrderBy(n => n));

                SMSSetting.Instance.TryFixTime = true;
                new DirectSMSService().LoadSMS(false, out recipients, out shortMsgs, out messengerMsgs);
                // With TryFixTime on, each message takes its second time: 4 and 2 minutes after
                // the first.
                Assert.Equal(new[] { T1.AddMinutes(4), T2.AddMinutes(2) }, shortMsgs.Select(m => m.Time));
            }
        }

        [Fact]
        public void IsolateStorageLoadSMS_CopiesOnlyWhenNeeded()
        {
            using (var phone = new TestPhone())
            {
                var setting = SMSSetting.Instance;
                phone.Write(G.StoreVol_System, Vol.Of(OneRecipient, Sms(1)));
                DateTime before = DateTime.Now;
                Assert.Single(Load(new IsolateStorageSMSService(), false));
                Assert.True(setting.LastImportTime >= before);
                // The first load makes the copy and stamps both the import time and the copy's
                // write time.
                Assert.Equal(IOUtils.GetLastWriteTime(G.StoreVol_Relative), setting.LastFileWriteTime);

                // A recent copy is read as it is, and the times stay.
                phone.Write(G.StoreVol_System, Vol.Of(OneRecipient, Sms(1), Sms(2)));
                DateTime recent = DateTime.Now.AddHours(-1), written = new DateTime(2000, 1, 1);
                setting.LastImportTime = recent;
                setting.LastFileWriteTime = written;
                // Still one message, because the copy was not refreshed and the second message is
                // not seen.
                Assert.Single(Load(new IsolateStorageSMSService(), false));
                Assert.Equal(recent, setting.LastImportTime);
                Assert.Equal(written, setting.LastFileWriteTime);

                // Older than UpdateFrequency hours: copied again.
                setting.LastImportTime = DateTime.Now.AddHours(-setting.UpdateFrequency - 1);
                // Two messages show the copy was made again, and the import time is stamped anew.
                Assert.Equal(2, Load(new IsolateStorageSMSService(), false).Count);
                Assert.True(setting.LastImportTime >= before);

                // Retry copies even a fresh copy, and the copy is made while another holder has the
                // phone's volume, which the direct read cannot mount then.
                phone.Write(G.StoreVol_System, Vol.Of(OneRecipient, Sms(1), Sms(2), Sms(3)));
                using (new FileStream(phone.PathOf(G.StoreVol_System), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // While the volume is held, the direct service throws IOException.
                    Assert.Throws<IOException>(() => Load(new DirectSMSService(), false));
                    // Retry ignores the import time just stamped and copies again, reading all 3
                    // messages.
                    Assert.Equal(3, Load(new IsolateStorageSMSService(), true).Count);
                }
            }
        }

        [Fact]
        public void CommsBackupXmlLoadSMS_CopiesAndReadsTheMessages()
        {
            using (var phone = new TestPhone())
            {
                // Builds a backup Message element of Property children keyed by the SMS field ids,
                // with a delivery time five minutes after the sent time.
                Func<string, uint, string, DateTime, XElement> message = (number, flags, text, time) =>
                    new XElement("Message", new[] {
                        new[] { SMS.PHONE_NUMBER_FIELD, number }, new[] { SMS.DIRECTION_FIELD, flags.ToString() }, new[] { SMS.CONTENT_FIELD, text },
                        new[] { SMS.TIME_FIELD, time.ToString("s") }, new[] { SMS.TIME_FIELD_DELIVERY, time.AddMinutes(5).ToString("s") } }
                        .Select(p => new XElement("Property", new XAttribute("Id", p[0]), p[1])));
                phone.Write(G.CommsBackupXml_System, new XElement("Messages",
                    message("+15550100001", 0x21, "See you at 7", T1),
                    message("+15550100002", 1, "OK", T2),
                    message("+15550100001", 1, "Late", T2.AddHours(1))));

                Recipient[] recipients;
                List<SMS> shortMsgs, messengerMsgs;
                new CommsBackupXmlSMSService().LoadSMS(false, out recipients, out shortMsgs, out messengerMsgs);

                // This source yields no messenger list, so it comes back null.
                Assert.Null(messengerMsgs);
                Assert.Equal(new[] { "See you at 7", "OK", "Late" }, shortMsgs.Select(m => m.Content));
                Assert.Equal(new[] { SMSDirection.Send, SMSDirection.Receive, SMSDirection.Receive }, shortMsgs.Select(m => m.Direction));
                Assert.Equal(new[] { T1, T2, T2.AddHours(1) }, shortMsgs.Select(m => m.Time));
                Assert.Equal(new[] { "+15550100001", "+15550100002", "+15550100001" }, shortMsgs.Select(m => m.PhoneNumber));
                // Two messages from one number share a Recipient, so 3 messages give 2 recipients.
                Assert.Same(shortMsgs[0].Recipients[0], shortMsgs[2].Recipients[0]);
                Assert.Equal(2, recipients.Length);

                SMSSetting.Instance.TryFixTime = true;
                new CommsBackupXmlSMSService().LoadSMS(false, out recipients, out shortMsgs, out messengerMsgs);
                // With TryFixTime, the delivery time, five minutes later, replaces the sent time.
                Assert.Equal(T1.AddMinutes(5), shortMsgs[0].Time);
            }
        }
    }
}
