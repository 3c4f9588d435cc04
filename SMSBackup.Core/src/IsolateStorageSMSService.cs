/*
 * Reads messages the same way as DirectSMSService, but from a copy of the store volume in isolated
 * storage. Before reading, it copies the volume again if the copy is missing, a retry is
 * requested, or the last import is stale. The copy step stamps both the file write time and the
 * import time, so the base stamp is turned off here.
 */
using System;
using System.Collections.Generic;

namespace SMSBackup.Core {
    public class IsolateStorageSMSService : DirectSMSService {
        protected override string StoreVolPath {
            get {
                return G.StoreVol_Full;
            }
        }
        public override void LoadSMS(bool retry, out Recipient[] recipients, out List<SMS> shortMsgs, out List<SMS> messengerMsgs) {
            if (!IOUtils.FileExist(G.StoreVol_Relative)) {
                CopyStoreVolHelper();
            } else if (retry || Utils.ShouldCopyAgain) {
                CopyStoreVolHelper();
            }
            base.LoadSMS(retry, out recipients, out shortMsgs, out messengerMsgs);
        }
        protected override void SetLastImportTime() {
            //do nothing!
        }
        void CopyStoreVolHelper() {
            Utils.CopyStoreVol();
            SMSSetting.Instance.LastFileWriteTime = IOUtils.GetLastWriteTime(G.StoreVol_Relative);
            SMSSetting.Instance.LastImportTime = DateTime.Now;
        }
    }
}
