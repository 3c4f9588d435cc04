/*
 * Turns the isolated-storage copy of the communications backup XML into SMS objects and a
 * recipient list. ExtractMessagesFromCommsBackupXml loads the whole document, then walks each
 * Message element and pulls its fields out by id through Property. Messages with the same number
 * share one Recipient instance. Which time property is read depends on the shared TryFixTime
 * setting at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SMSBackup.Core {
    /// <summary>
    /// Reads the copy of the communications backup file, laid out as
    /// &lt;Messages&gt;&lt;Message&gt;&lt;Property Id="0x37001f"&gt;text&lt;/Property&gt;…&lt;/Message&gt;…&lt;/Messages&gt;
    /// with the property ids of the SMS.*_FIELD constants. Times are xs:dateTime text.
    /// </summary>
    public static class SMSReader {
        public static void ExtractMessagesFromCommsBackupXml(out List<SMS> shortMsgs, out Recipient[] recipients) {
            XDocument document;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                using (Stream stream = store.OpenFile(G.CommsBackupXml_Relative, FileMode.Open, FileAccess.Read)) {
                    // The whole file is parsed into memory before both streams close, so the loop
                    // below no longer touches the store.
                    document = XDocument.Load(stream);
                }
            }
            string timeField = SMSSetting.Instance.TryFixTime ? SMS.TIME_FIELD_DELIVERY : SMS.TIME_FIELD;
            // One Recipient per distinct number, as DirectSMSService does.
            Dictionary<string, Recipient> recipientDict = new Dictionary<string, Recipient>();
            shortMsgs = new List<SMS>();
            foreach (XElement message in document.Root.Elements("Message")) {
                string number = Property(message, SMS.PHONE_NUMBER_FIELD);
                Recipient recipient;
                if (!recipientDict.TryGetValue(number, out recipient)) {
                    recipient = new Recipient { PhoneNumber = number };
                    recipientDict.Add(number, recipient);
                }
                // Only a direction of 0x21 counts as sent and every other value as received;
                // uint.Parse throws if the direction is missing or is not decimal.
                shortMsgs.Add(new SMS {
                    Direction = uint.Parse(Property(message, SMS.DIRECTION_FIELD)) == 0x21 ? SMSDirection.Send : SMSDirection.Receive,
                    Time = XmlConvert.ToDateTime(Property(message, timeField), XmlDateTimeSerializationMode.Local),
                    Content = Property(message, SMS.CONTENT_FIELD),
                    Recipients = new List<Recipient> { recipient }
                });
            }
            recipients = recipientDict.Values.ToArray();
        }

        static string Property(XElement message, string id) {
            // Ids are compared as exact strings, so "0x37001F" would not match "0x37001f". Returns
            // null when no Property has the id.
            return message.Elements("Property").Where(p => (string)p.Attribute("Id") == id).Select(p => p.Value).FirstOrDefault();
        }
    }
}
