/*
 * Reads short messages and recipients from a local copy of a backup XML file. Before reading, it
 * copies that file again if the copy is absent, a retry is requested, or the last import is older
 * than the update frequency.
 */
using System;
using System.Collections.Generic;

namespace SMSBackup.Core {
    public class CommsBackupXmlSMSService : ISMSService {
        public void LoadSMS(bool retry, out Recipient[] recipients, out List<SMS> shortMsgs, out List<SMS> messengerMsgs) {
            if (!IOUtils.FileExist(G.CommsBackupXml_Relative)) {
                CopyCommsBackupXmlHelper();
            } else if (retry || Utils.ShouldCopyAgain) {
                CopyCommsBackupXmlHelper();
            }
            SMSReader.ExtractMessagesFromCommsBackupXml(out shortMsgs, out recipients);
            // This source gives no messenger messages, so callers get null here rather than an
            // empty list.
            messengerMsgs = null;
        }
        void CopyCommsBackupXmlHelper() {
            Utils.CopyCommsBackupXml();
            // The copy step records both the copied file's write time and the import time.
            SMSSetting.Instance.LastFileWriteTime = IOUtils.GetLastWriteTime(G.CommsBackupXml_Relative);
            SMSSetting.Instance.LastImportTime = DateTime.Now;
        }
    }
}
