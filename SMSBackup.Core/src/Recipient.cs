namespace SMSBackup.Core {
    /// <summary>
    /// The other party of a message, by number, and the contact that number maps to, if any.
    /// </summary>
    public class Recipient {
        /// <summary>
        /// Stands for every recipient in a filter.
        /// </summary>
        public static readonly Recipient All = new Recipient();

        string displayName;

        public string PhoneNumber { get; set; }
        public SMSContact Contact { get; set; }
        /// <summary>
        /// The contact's number that matched PhoneNumber.
        /// </summary>
        public string ContactPhoneNumber { get; set; }

        /// <summary>
        /// A name set here wins; otherwise the contact's name, or the number when there is no
        /// contact.
        /// </summary>
        public string DisplayName {
            get {
                if (displayName != null) {
                    return displayName;
                }
                return Contact != null ? Contact.DisplayName : PhoneNumber;
            }
            set {
                displayName = value;
            }
        }

        /// <summary>
        /// The contact's name with the number, for example "Alice (+15550100001)", or the number
        /// alone when there is no contact.
        /// </summary>
        public string FullDisplayName {
            get {
                return Contact != null ? Contact.DisplayName + " (" + PhoneNumber + ")" : PhoneNumber;
            }
        }
    }
}
