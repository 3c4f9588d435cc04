/*
 * Writes a sequence of messages to a named file in isolated storage, either as plain text or as
 * XML. Both writers use the same time format and the same recipient text, and they create or
 * truncate the file before writing.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml;

namespace SMSBackup.Core {
    /// <summary>
    /// Exports messages to a file in isolated storage, replacing any file of that name.
    /// </summary>
    public static class SMSWriter {
        /// <summary>
        /// Uses a 24-hour clock to the second and no offset, so the output does not record the time
        /// zone.
        /// </summary>
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Each message is a header line (time, direction, recipients), its text and a blank line.
        /// </summary>
        public static void WriteSMSListToTxt(IEnumerable<SMS> msgs, string fileName) {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                // Disposing the writer flushes and closes the isolated storage stream before the
                // store itself is disposed.
                using (StreamWriter writer = new StreamWriter(store.OpenFile(fileName, FileMode.Create, FileAccess.Write))) {
                    foreach (SMS sms in msgs) {
                        // Direction is written by its enum name, for example Send or Receive.
                        writer.WriteLine("{0} [{1}] {2}", sms.Time.ToString(TimeFormat), sms.Direction, sms.FullRecipientDisplayNames);
                        writer.WriteLine(sms.Content);
                        writer.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// &lt;Messages&gt;&lt;Message Time=".." Direction=".." Recipients=".."&gt;text&lt;/Message&gt;…&lt;/Messages&gt;
        /// </summary>
        public static void WriteSMSListToXml(IEnumerable<SMS> msgs, string fileName) {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                // CloseOutput makes disposing the XmlWriter also close the file stream it was
                // given.
                using (XmlWriter writer = XmlWriter.Create(store.OpenFile(fileName, FileMode.Create, FileAccess.Write), new XmlWriterSettings { Indent = true, CloseOutput = true })) {
                    writer.WriteStartElement("Messages");
                    foreach (SMS sms in msgs) {
                        writer.WriteStartElement("Message");
                        writer.WriteAttributeString("Time", sms.Time.ToString(TimeFormat));
                        writer.WriteAttributeString("Direction", sms.Direction.ToString());
                        writer.WriteAttributeString("Recipients", sms.FullRecipientDisplayNames);
                        // WriteString escapes markup characters, so a message containing < is
                        // stored as text and not as an element.
                        writer.WriteString(sms.Content);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }
    }
}
