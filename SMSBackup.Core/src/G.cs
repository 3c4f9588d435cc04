namespace SMSBackup.Core {
    /// <summary>
    /// Names and device paths of the files the app reads and copies, and the data the pages share.
    /// A _System path is the phone's own file, a _Relative name is its copy in isolated storage and
    /// a _Full path is that copy as the native component sees it.
    /// </summary>
    public static class G {
        /// <summary>
        /// The app's id, which names its isolated storage folder on the phone.
        /// </summary>
        public const string AppID = "52134326-CAF8-4DC0-BB86-F5CB14F3DA5C";
        const string IsolatedStore = @"\Applications\Data\" + AppID + @"\Data\IsolatedStore\";

        public const string StoreVol = "store.vol";
        public const string PimIndexVol = "PimIndex.vol";

        public const string StoreVol_System = @"\Application Data\Microsoft\Outlook\Stores\DeviceStore\store.vol";
        public const string StoreVol_Relative = StoreVol;
        public const string StoreVol_Full = IsolatedStore + StoreVol_Relative;

        public const string PimIndexVol_System = @"\PimIndex.vol";
        public const string PimIndexVol_Relative = PimIndexVol;
        public const string PimIndexVol_Full = IsolatedStore + PimIndexVol_Relative;

        public const string CommsBackupXml_System = @"\Application Data\CommsBackup.xml";
        public const string CommsBackupXml_Relative = "CommsBackup.xml";
        public const string CommsBackupXml_Full = IsolatedStore + CommsBackupXml_Relative;

        public const string RecipientTable = "Recipients";
        public const string MessageTable = "Messages";

        public static readonly string Version = typeof(G).Assembly.GetName().Version.ToString();

        /// <summary>
        /// The phone's contacts, set once they are imported.
        /// </summary>
        public static SMSContact[] Contacts;

        /// <summary>
        /// The recipients of the imported messages.
        /// </summary>
        public static Recipient[] Recipients;
    }
}
