/*
 * Reads recipients and messages directly from a native store volume in two passes over one
 * NativeDatabase. The first pass reads the recipient table and builds a map from phone number to
 * recipient and a table linking each id to its recipients. The second pass reads the message table
 * and keeps only rows whose type matches the SMS or messenger identifier and whose id has linked
 * recipients. Kept messages are split into short and messenger lists, and only recipients used by
 * a kept message are returned. Subclasses can change the volume path and the import-time stamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SMSBackup.Core.Interop;

namespace SMSBackup.Core {
    public class DirectSMSService : ISMSService {
        /// <summary>
        /// Compared with column 0 of each message row; rows with any other value are skipped.
        /// </summary>
        protected const string SMS_IDENTIFIER = "IPM.SMStext";
        protected const string MSG_IDENTIFIER = "IPM.MSG";

        /// <summary>
        /// The volume LoadSMS opens; a subclass overrides it to read a copied volume instead of the
        /// system one.
        /// </summary>
        protected virtual string StoreVolPath {
            get {
                return G.StoreVol_System;
            }
        }

        public virtual void LoadSMS(bool retry, out Recipient[] recipients, out List<SMS> shortMsgs, out List<SMS> messengerMsgs) {
            #region Load Recipients
            // Keys recipients by phone number, so every row with the same number shares one
            // Recipient object.
            Dictionary<string, Recipient> recipientDict = new Dictionary<string, Recipient>();
            // Maps a message id to the recipients linked to it; messages later look up their
            // recipients here by the same id.
            Dictionary<uint, List<Recipient>> recipientLinks = new Dictionary<uint, List<Recipient>>();
            using (NativeDatabase database = new NativeDatabase(StoreVolPath)) {
                database.Open(G.RecipientTable);
                // The order of these ids fixes the column indices used below: 0 is the id, 1 the
                // number, 2 the kind.
                database.ReadPropIDs = new uint[] { 537133075u, 805503007u, 202702867u };
                uint aid;
                string number;
                uint kind;
                while (database.Read()) {
                    aid = database.GetUInt32(0);
                    number = database.GetString(1);
                    kind = database.GetUInt32(2);
                    Recipient recipient;
                    if (!recipientDict.TryGetValue(number, out recipient)) {
                        recipient = new Recipient { PhoneNumber = number };
                        recipientDict.Add(number, recipient);
                    }
                    List<Recipient> list;
                    // The first row for an id is always linked, whatever its kind; later rows are
                    // added only when kind is nonzero and the recipient is not yet listed. For
                    // example, rows (7, A, 0), (7, B, 0), (7, C, 1) give id 7 the list [A, C].
                    if (!recipientLinks.TryGetValue(aid, out list)) {
                        list = new List<Recipient>(1) { recipient };
                        recipientLinks.Add(aid, list);
                    } else if (kind != 0 && !list.Contains(recipient)) {
                        list.Add(recipient);
                    }
                }
                // The same handle is closed and reopened on the message table, so the recipient
                // pass must finish before messages are read.
                database.Close();
                #endregion
                #region Load Messages
                shortMsgs = new List<SMS>();
                messengerMsgs = new List<SMS>();
                // Only the keys are used: each recipient of a kept message is collected once here,
                // and these become the returned array.
                Dictionary<Recipient, bool> recipientCache = new Dictionary<Recipient, bool>();
                database.Open(G.MessageTable);
                // The two branches are the same except for the fifth property id, which selects
                // the column that supplies the message time.
                if (SMSSetting.Instance.TryFixTime) {
                    database.ReadPropIDs = new uint[] { 1703967u, 65638u, 235339795u, 3604511u, 235274304u };
                    string messageType;
                    bool isMessenger;
                    uint id;
                    uint flags;
                    string body;
                    DateTime time;
                    List<Recipient> recipientList;
                    SMS sms;
                    while (database.Read()) {
                        messageType = database.GetString(0);
                        isMessenger = false;
                        // The empty branch leaves isMessenger false for SMS rows.
                        if (messageType == SMS_IDENTIFIER) {
                        } else if (messageType == MSG_IDENTIFIER) {
                            isMessenger = true;
                        } else {
                            continue;
                        }
                        id = database.GetUInt32(1);
                        flags = database.GetUInt32(2);
                        body = database.GetString(3);
                        time = database.GetDateTime(4);
                        // Messages whose id has no linked recipients are dropped. Each message
                        // holds the same list object as recipientLinks, so messages sharing an id
                        // share one Recipients list.
                        if (recipientLinks.TryGetValue(id, out recipientList)) {
                            // A flags value of exactly 0x21 means sent; any other value is treated
                            // as received.
                            sms = new SMS {
                                Direction = (flags == 0x21) ? SMSDirection.Send : SMSDirection.Receive,
                                Time = time,
                                Content = body,
                                Recipients = recipientList
                            };
                            if (isMessenger) {
                                messengerMsgs.Add(sms);
                            } else {
                                shortMsgs.Add(sms);
                            }
                            foreach (Recipient recipientNode in recipientList) {
                                if (!recipientCache.ContainsKey(recipientNode)) {
                                    recipientCache.Add(recipientNode, true);
                                }
                            }
                        }
                    }
                } else {
                    database.ReadPropIDs = new uint[] { 1703967u, 65638u, 235339795u, 3604511u, 5570624u };
                    string messageType;
                    bool isMessenger;
                    uint id;
                    uint flags;
                    string body;
                    DateTime time;
                    List<Recipient> recipientList;
                    SMS sms;
                    while (database.Read()) {
                        messageType = database.GetString(0);
                        isMessenger = false;
                        if (messageType == SMS_IDENTIFIER) {
                        } else if (messageType == MSG_IDENTIFIER) {
                            isMessenger = true;
                        } else {
                            continue;
                        }
                        id = database.GetUInt32(1);
                        flags = database.GetUInt32(2);
                        body = database.GetString(3);
                        time = database.GetDateTime(4);
                        if (recipientLinks.TryGetValue(id, out recipientList)) {
                            sms = new SMS {
                                Direction = (flags == 0x21) ? SMSDirection.Send : SMSDirection.Receive,
                                Time = time,
                                Content = body,
                                Recipients = recipientList
                            };
                            if (isMessenger) {
                                messengerMsgs.Add(sms);
                            } else {
                                shortMsgs.Add(sms);
                            }
                            foreach (Recipient recipientNode in recipientList) {
                                if (!recipientCache.ContainsKey(recipientNode)) {
                                    recipientCache.Add(recipientNode, true);
                                }
                            }
                        }
                    }
                }
                database.Close();
                #endregion
                // Reached only after both tables are read without an exception, so a failed load
                // leaves the import time unchanged.
                SetLastImportTime();
                // Dictionary key order is not guaranteed, so callers should not rely on the order
                // of this array.
                recipients = recipientCache.Keys.ToArray();
            }
        }
        /// <summary>
        /// IsolateStorageSMSService overrides this with an empty body, because its copy step
        /// already stamps the import time.
        /// </summary>
        protected virtual void SetLastImportTime() {
            SMSSetting.Instance.LastImportTime = DateTime.Now;
        }
    }
}
