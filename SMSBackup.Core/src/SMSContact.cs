namespace SMSBackup.Core {
    /// <summary>
    /// A phone contact; PhoneNumbers also holds its email addresses.
    /// </summary>
    public class SMSContact {
        public string DisplayName { get; set; }
        public string[] PhoneNumbers { get; set; }
    }
}
