/*
 * Holds the one shared state behind the message list: it loads contacts and messages in the
 * background, filters them and pages the result for binding. Init starts a contact search, and
 * that search's completion starts a worker that reads messages and returns two ordered lists, one
 * for short messages and one for messenger messages. The list for the current MessageType becomes
 * OriginMessages, whose setter starts a filter worker. That worker's result becomes Messages,
 * which resets paging and slices out ShowingMessages. Begin and End events bracket each stage, and
 * MessageStatus moves from 0 to 1 on success or to -1 on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using SMSBackup.Core;

namespace SMSBackup
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public static MainViewModel Instance = new MainViewModel();

        /// <summary>
        /// Created on first import and then reused, so its handlers are attached only once.
        /// </summary>
        private BackgroundWorker worker_smsreader;
        /// <summary>
        /// Holds the most recently started filter worker, so completion handlers can tell whether
        /// their own run is the current one.
        /// </summary>
        private BackgroundWorker worker_filter;

        private MessageType messageType;
        private int messageStatus;
        private int pageIndex;

        private List<SMS> messages;
        private List<SMS> showingMessages;
        /// <summary>
        /// These start as empty lists so that OriginMessages is not null before the first import
        /// completes.
        /// </summary>
        private List<SMS> originShortMsgs = new List<SMS>(1);
        private List<SMS> originMessengerMsgs = new List<SMS>(1);
        private List<SMS> originMessages = new List<SMS>(1);
        private SMSFilter filter;

        private int pageSize = 50;

        #region Constructors

        /// <summary>
        /// When the user changes the sort option, the current origin list is reordered. If
        /// OrderMessage returns a different list object, the OriginMessages setter reruns the
        /// filter.
        /// </summary>
        static MainViewModel()
        {
            SMSSetting.Instance.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "SortingOption")
                {
                    Instance.OriginMessages = SMS.OrderMessage(Instance.OriginMessages);
                }
            };
        }

        public MainViewModel()
        {
            
        }
        #endregion

        #region Binding Propertites

        /// <summary>
        /// Message box type
        /// </summary>
        public MessageType MessageType
        {
            get
            {
                return messageType;
            }
            set
            {
                if (messageType != value)
                {
                    messageType = value;

                    // Any type other than SMS selects the messenger list.
                    if (messageType == MessageType.SMS)
                    {
                        OriginMessages = originShortMsgs;
                    }
                    else
                    {
                        OriginMessages = originMessengerMsgs;
                    }

                    // This selects the same list that was just assigned, so the reference check in
                    // OriginMessages keeps it from filtering a second time.
                    RefreshMessageType();

                    OnPropertyChanged("MessageType");
                }
            }
        }

        /// <summary>
        /// Base message list
        /// </summary>
        public List<SMS> OriginMessages
        {
            get
            {
                return originMessages;
            }
            internal set
            {
                // Assigning the same list object does nothing, so an in-place change to the list
                // does not trigger a new filter.
                if (value != originMessages)
                {
                    originMessages = value;
                    ApplyFilterAsync();
                }
            }
        }

        /// <summary>
        /// Message loading status: -1-failure, 0-still importing, 1-completed
        /// </summary>
        public int MessageStatus
        {
            get
            {
                return messageStatus;
            }
            internal set
            {
                if (messageStatus != value)
                {
                    messageStatus = value;

                    // The notification names the derived text property MessageStat, which reads
                    // this value.
                    OnPropertyChanged("MessageStat");
                }
            }
        }

        /// <summary>
        /// Current page index (zero-based)
        /// </summary>
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                // Values that are negative, equal to PageCount or above it, or equal to the
                // current index are dropped silently. With 120 messages at 50 per page, 3 is
                // rejected while 0 to 2 are accepted.
                if (value >= 0 && value < PageCount && pageIndex != value)
                {
                    pageIndex = value;

                    OnPropertyChanged("PageNumber");
                    ResetShowingMessages();
                }
            }
        }

        /// <summary>
        /// Messages contained in single page
        /// </summary>
        public int PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                if (pageSize != value)
                {
                    pageSize = value;

                    OnPropertyChanged("PageSize");
                    OnPropertyChanged("PageCount");
                    // Resetting at the same index is enough because the slice start is PageSize
                    // times PageIndex, so the new size moves the window.
                    ResetShowingMessages();
                }
            }
        }

        /// <summary>
        /// Current page number (one-based)
        /// </summary>
        public int PageNumber
        {
            get
            {
                return PageIndex + 1;
            }
        }

        /// <summary>
        /// Total number of pages under current message box
        /// </summary>
        public int PageCount
        {
            get
            {
                // 120 messages at 50 per page give 3 pages, 100 give 2; an empty list still gives 1.
                // A null Messages or zero PageSize throws here.
                return Math.Max(1, (Messages.Count + PageSize - 1) / PageSize);
            }
        }

        /// <summary>
        /// Current message status string
        /// </summary>
        public string MessageStat
        {
            get
            {
                if (MessageStatus == 0)
                {
                    return AppResources.Info_ImportMessage;
                }
                else if (MessageStatus == -1)
                {
                    return AppResources.Error_NoSMS_Import;
                }
                else
                {
                    // Reads the messages field directly, so this branch needs a filter run to have
                    // completed and set Messages.
                    return string.Format(AppResources.Info_MessageStat, messages.Count, PageIndex + 1, PageCount);
                }
            }
        }
        
        /// <summary>
        /// Messages not including filtering
        /// </summary>
        public List<SMS> Messages
        {
            get
            {
                return messages;
            }
            set
            {
                if (messages != value)
                {
                    messages = value;

                    OnPropertyChanged("Messages");
                    OnPropertyChanged("PageCount");

                    //reset page index and show messages

                    PageIndex = 0;
                    ResetShowingMessages();
                }
                else if (messages.Count != value.Count)
                {
                    OnPropertyChanged("Messages");
                    OnPropertyChanged("PageCount");
                    ResetShowingMessages();
                }
            }
        }

        /// <summary>
        /// Current page visible messages 
        /// </summary>
        public List<SMS> ShowingMessages
        {
            get
            {
                return showingMessages;
            }
            set
            {
                if (showingMessages != value)
                {
                    showingMessages = value;

                    OnPropertyChanged("MessageStat");
                    OnPropertyChanged("ShowingMessages");
                }
            }
        }

        /// <summary>
        /// SMS queyring filter 
        /// </summary>
        public SMSFilter Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if (filter != value)
                {
                    filter = value;

                    ApplyFilterAsync();


                    OnPropertyChanged("FilterInfo");
                }
            }
        }

        public string FilterInfo
        {
            get
            {
                // Returns empty text when no filter is set. Otherwise it needs filter.Recipient to
                // be non-null, and it adds the keyword part only for a non-empty keyword string.
                return filter == null ? string.Empty :
                    string.Format("[{0}] {1}:{2}, {3}~{4}{5}", AppResources.Text_EnableFilter, AppResources.Text_Contact, 
                        filter.Recipient.DisplayName, filter.BeginTime.ToShortDateString(), filter.EndTime.ToShortDateString(), string.IsNullOrEmpty(filter.KeyWords) ? string.Empty : ", " + AppResources.Text_KeyWord + ":\"" + filter.KeyWords + "\"");
            }
        }
        #endregion

        #region Public/Internal Methods

        /// <summary>
        /// Get values for showing messages
        /// </summary>
        internal void ResetShowingMessages(ref List<SMS> msgList, int start, int count)
        {
            // Slices count items starting at start, clamping both ends to the list length. For
            // example, with start 100, count 50 and 120 messages, the end of 150 clamps to 120 and
            // the slice shows items 100 to 119. A start past the end gives an empty page.
            if (messages != null)
            {
                int end = start + count;
                List<SMS> showingMsg = new List<SMS>(count);

                start = Math.Min(msgList.Count, start);
                end = Math.Min(end, msgList.Count);


                for (int i = start; i < end; i++)
                    showingMsg.Add(msgList[i]);

                ShowingMessages = showingMsg;
            }
        }

        internal void ResetShowingMessages()
        {
            // For example, page index 2 at 50 per page gives items 100 to 149.
            ResetShowingMessages(ref messages, PageSize * PageIndex, PageSize);
        }

        #endregion

        #region Property Changed event
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Filter

        /// <summary>
        /// Each call uses a new worker over the filter and origin list as they are at the call;
        /// only the latest run sets Messages, so an older run that finishes later is dropped.
        /// </summary>
        internal void ApplyFilterAsync()
        {
            // Listeners are told at once, before the background work starts, so a busy indicator
            // can appear even when a newer call later replaces this run.
            OnBeginApplyFilter();

            // These local copies pin the filter and list for this run, so later changes to the
            // fields do not affect work already in progress.
            SMSFilter filter = this.filter;
            List<SMS> originMessages = this.originMessages;
            BackgroundWorker wr = worker_filter = new BackgroundWorker();
            wr.DoWork += (o, e) =>
                {

                    // With no filter, the origin list itself becomes Messages, without being
                    // copied.
                    if (filter == null)
                    {
                        e.Result = originMessages;
                        return;
                    }

                    IEnumerable<SMS> msg = originMessages;

                    if (filter.Recipient != null && filter.Recipient != Recipient.All)
                    {
                        if (filter.Recipient.Contact != null)
                        {
                            // A recipient linked to a contact matches every message sent to any
                            // number mapped to that same contact.
                            msg = msg.Where(m => m.Recipients.Any(r => r.Contact == filter.Recipient.Contact));
                        }
                        else
                        {
                            msg = msg.Where(m => m.Recipients.Any(r => r == filter.Recipient));
                        }
                    }
                    // DateTime.MinValue in either bound means that side of the range is open.
                    if (filter.BeginTime > DateTime.MinValue)
                    {
                        msg = msg.Where(m => m.Time >= filter.BeginTime);
                    }
                    if (filter.EndTime > DateTime.MinValue)
                    {
                        // Comparing against midnight after EndTime's date makes the whole end day
                        // inclusive, whatever time of day EndTime holds.
                        msg = msg.Where(m => m.Time < filter.EndTime.Date.AddDays(1));
                    }

                    // An empty keyword matches every message because Contains with an empty string
                    // is true; a null Content is treated as empty text.
                    msg = msg.Where(m => (m.Content ?? string.Empty).Contains(filter.KeyWords));

                    e.Result = msg.ToList();
                };
            wr.RunWorkerCompleted += (o, e) =>
            {
                // Results from a run that a newer call has replaced are dropped, and that stale
                // run does not raise EndApplyFilter either.
                if (wr != worker_filter)
                {
                    return;
                }
                if (e.Error != null)
                {
                    // On failure, the previous Messages stay as they were.
                    MessageBox.Show(e.Error.Message);
                }
                else
                {
                    Messages = e.Result as List<SMS>;
                    // The status becomes 1 only here, so import progress counts as complete once
                    // the first filtered list is in place.
                    MessageStatus = 1;
                }

                OnEndApplyFilter();
            };

            wr.RunWorkerAsync();
        }

        internal void RefreshMessageType()
        {
            // Changing which list is current sends the newly selected list through the filter.
            OriginMessages = MessageType == MessageType.SMS ? originShortMsgs : originMessengerMsgs;
        }

        public event EventHandler BeginApplyFilter;
        public event EventHandler EndApplyFilter;
        public event EventHandler BeginGetContacts;
        public event EventHandler EndGetContacts;
        public event EventHandler BeginGetMessages;
        public event EventHandler EndGetMessages;

        private void OnBeginApplyFilter()
        {
                if (BeginApplyFilter != null) { BeginApplyFilter(this, EventArgs.Empty); }
        }
        private void OnEndApplyFilter()
        {
                if (EndApplyFilter != null) { EndApplyFilter(this, EventArgs.Empty); }
        }
        private void OnBeginGetContacts()
        {
                if (BeginGetContacts != null) { BeginGetContacts(this, EventArgs.Empty); }
        }
        private void OnEndGetContacts()
        {
                if (EndGetContacts != null) { EndGetContacts(this, EventArgs.Empty); }
        }
        private void OnBeginGetMessages()
        {
            if (BeginGetMessages != null) { BeginGetMessages(this, EventArgs.Empty); }
        }
        private void OnEndGetMessages()
        {
            if (EndGetMessages != null) { EndGetMessages(this, EventArgs.Empty); }
        }
        #endregion

        #region Load SMS and Contact
        
        internal void Init()
        {
            BeginImportContacts();
        }

        internal void BeginImportContacts()
        {
            OnBeginGetContacts();
            MessageStatus = 0;
            Microsoft.Phone.UserData.Contacts _contacts = new Microsoft.Phone.UserData.Contacts();
            _contacts.SearchCompleted += new EventHandler<Microsoft.Phone.UserData.ContactsSearchEventArgs>(FinishImportContacts);
            // The search uses "*" with FilterKind.None to fetch every contact. Message import
            // starts only from its completion handler, so contacts exist before recipients are
            // mapped to them.
            _contacts.SearchAsync("*", Microsoft.Phone.UserData.FilterKind.None, null);
        }

        internal void FinishImportContacts(object sender, Microsoft.Phone.UserData.ContactsSearchEventArgs e)
        {
            // Email addresses are put into PhoneNumbers alongside the phone numbers, so the
            // recipient mapping can also match email senders.
            G.Contacts = e.Results.Select(c => new SMSContact()
                {
                    DisplayName = c.DisplayName,
                    PhoneNumbers = c.PhoneNumbers.Select(n => n.PhoneNumber).Concat(c.EmailAddresses.Select(n => n.EmailAddress)).ToArray()
                }).ToArray();
            OnEndGetContacts();

            // The false argument means this first load replaces both message lists outright.
            BeginImportSMS(false);
        }

        internal void BeginImportSMS(bool forceUpdate)
        {
            OnBeginGetMessages();

            if (worker_smsreader == null)
            {
                worker_smsreader = new BackgroundWorker();

                worker_smsreader.DoWork += (o, e) =>
                {
                    List<SMS> shortMsgs, messengerMsgs;

                    LoadSMS((bool)e.Argument, out shortMsgs, out messengerMsgs);

                    e.Result = new KeyValuePair<List<SMS>, List<SMS>>(shortMsgs, messengerMsgs);
                };
                worker_smsreader.RunWorkerCompleted += FinishImportSMS;
            }

            // If an import is already running, no second run is queued; the user is told an import
            // is in progress instead.
            if (!worker_smsreader.IsBusy)
            {
                worker_smsreader.RunWorkerAsync(forceUpdate);
            }
            else
            {
                MessageBox.Show(AppResources.Info_ImportMessage);
            }
        }

        private void FinishImportSMS(object sender, RunWorkerCompletedEventArgs e)
        {
            OnEndGetMessages();

            if (e.Error != null)
            {
                string inner = null;
                if (e.Error.InnerException != null)
                {
                    var iex = e.Error.InnerException;
                    if (!string.IsNullOrEmpty(iex.StackTrace))
                    {
                        // Only the first 50 characters of the inner stack trace are kept, followed
                        // by "...", so the message box stays short.
                        inner = iex.StackTrace.Length > 50 ? iex.StackTrace.Substring(0, 50) + "..." : iex.StackTrace;
                    }
                }

                MessageBox.Show(AppResources.Error_Import + ", " + e.Error.Message + (inner != null ? "\n\n" + inner : string.Empty));

                // If messages were already shown, they stay and the status is left as it was; only
                // a failed first load marks the status as -1.
                if (Messages == null || Messages.Count == 0)
                {
                    //set failed flag
                    MessageStatus = -1; //Error occated
                    return;
                }
            }
            else
            {
                if (e.Result != null)
                {
                    KeyValuePair<List<SMS>, List<SMS>> msgs = (KeyValuePair<List<SMS>, List<SMS>>)e.Result;
                    // Both lists are replaced. The one matching the current MessageType then goes
                    // through the filter via RefreshMessageType.
                    originShortMsgs = msgs.Key;
                    originMessengerMsgs = msgs.Value;

                    RefreshMessageType();
                }
                else
                {
                    MessageBox.Show(AppResources.Error_NoSMS);

                    //set failed flag
                    MessageStatus = -1;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread, and any exception it throws reaches FinishImportSMS as
        /// e.Error. It tries the direct service first and marks full unlock on success. On any
        /// failure it falls back to the isolated storage service and clears that flag.
        /// </summary>
        private void LoadSMS(bool retry, out List<SMS> shortMsgs, out List<SMS> messengerMsgs)
        {
            Recipient[] recipients;
            try
            {
                new DirectSMSService().LoadSMS(retry, out recipients, out shortMsgs, out messengerMsgs);
                SMSSetting.Instance.IsFullUnlock = true;
            }
            catch
            {
                SMSSetting.Instance.IsFullUnlock = false;

                try
                {
                    new IsolateStorageSMSService().LoadSMS(retry, out recipients, out shortMsgs, out messengerMsgs);
                }
                catch (FileOperationFailedException)
                {
                    // A file failure in the fallback is reported as a no-SMS error. Other
                    // exceptions from the fallback pass through unchanged.
                    throw new Exception(AppResources.Error_NoSMS);
                }
            }

            //while retry loading sms and sms count is zero, won't reset the current retrived messages
            if (retry)
            {
                // On a retry, an empty or null new result keeps the lists from the previous load
                // instead of wiping what is on screen.
                if (shortMsgs == null || shortMsgs.Count == 0)
                {
                    shortMsgs = originShortMsgs;
                }
            }
            if (retry)
            {
                if (messengerMsgs == null || messengerMsgs.Count == 0)
                {
                    messengerMsgs = originMessengerMsgs;
                }
            }

            if (shortMsgs != null && shortMsgs.Count > 0)
            {
                //record sms time range
                SMSSetting.Instance.LatestSMSTime = shortMsgs.Max(m => m.Time);
                SMSSetting.Instance.EarliestSMSTime = shortMsgs.Min(m => m.Time);
            }
            else
            {
                // Having no short messages counts as a failed load even when messenger messages
                // exist, so the recorded time range always comes from at least one message.
                throw new Exception(AppResources.Error_NoSMS);
            }

            //order message
            try
            {
                shortMsgs = SMS.OrderMessage(shortMsgs);
                messengerMsgs = SMS.OrderMessage(messengerMsgs);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to order messages", ex);
            }

            try
            {
                //jobs before import finished
                //map phone number to contact
                G.Recipients = recipients;
                MapRecipientToContact(G.Recipients, G.Contacts);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Links each recipient to the contact whose number is the longest suffix of the
        /// recipient's number. A contact number counts as a match only if it is at most 5
        /// characters shorter than the recipient number. For example, recipient "0012345678" (10
        /// characters) matches contact number "12345678" (8 characters), since 10 - 5 = 5 &lt;= 8,
        /// but not "678".
        /// </summary>
        private static void MapRecipientToContact(IEnumerable<Recipient> recipients, IEnumerable<SMSContact> contacts)
        {
            Dictionary<Recipient, SMSContact> searchedPhoneNumber = new Dictionary<Recipient, SMSContact>();

            foreach (Recipient r in recipients)
            {
                string number = r.PhoneNumber;
                foreach (SMSContact c in contacts)
                {
                    foreach (string n in c.PhoneNumbers)
                    {
                        if (number.EndsWith(n) && number.Length - 5 <= n.Length)
                        {
                            // The first match always sets the contact. A later match replaces it
                            // only when its contact number is strictly longer, so when two matches
                            // have equal length the first one stays.
                            if (!searchedPhoneNumber.ContainsKey(r))
                            {
                                r.Contact = c;
                                r.ContactPhoneNumber = n;

                                searchedPhoneNumber.Add(r, c);
                            }
                            else if (r.ContactPhoneNumber.Length < n.Length)
                            {
                                r.ContactPhoneNumber = n;
                                if (r.Contact != c)
                                {
                                    r.Contact = c;

                                    searchedPhoneNumber[r] = c;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
