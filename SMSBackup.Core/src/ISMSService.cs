/*
 * Loading contract; implementations that copy a source file copy it again when retry is true.
 */
using System.Collections.Generic;

namespace SMSBackup.Core {
    public interface ISMSService {
        void LoadSMS(bool retry, out Recipient[] recipients, out List<SMS> shortMsgs, out List<SMS> messengerMsgs);
    }
}
