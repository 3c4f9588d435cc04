/*
 * Gives each test its own temporary phone folder, named by the SMSBACKUP_PHONE_FOLDER environment
 * variable, and resets a fixed list of isolated-storage files and the shared SMSSetting instance
 * around it. Constructing a TestPhone sets this state up and Dispose undoes it, so it belongs in a
 * using block. Write places XML files at device-style paths inside the folder. The static store
 * helpers read and overwrite isolated-storage files directly. Vol builds the Volume XML that tests
 * write there.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;
using SMSBackup.Core;

namespace SMSBackup.Tests.Core
{
    /// <summary>
    /// A phone folder of the test's own, named by SMSBACKUP_PHONE_FOLDER, with the isolated store
    /// files and the settings cleared before and after.
    /// </summary>
    sealed class TestPhone : IDisposable
    {
        /// <summary>
        /// ClearStore deletes only these names, so any other file a test leaves in isolated storage
        /// is kept.
        /// </summary>
        static readonly string[] StoreFiles = { G.StoreVol_Relative, G.PimIndexVol_Relative, G.CommsBackupXml_Relative, "SMSSetting.xml", "sms_export.txt", "sms_export.xml" };

        /// <summary>
        /// Each instance gets a fresh GUID in "N" form (32 hex digits, no dashes), so folders from
        /// different instances never share a name.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "smsbackup-test-" + Guid.NewGuid().ToString("N"));

        public TestPhone()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("SMSBACKUP_PHONE_FOLDER", Folder);
            // Clearing comes before LoadSetting, so the store holds none of the listed files,
            // SMSSetting.xml among them, when settings are loaded.
            ClearStore();
            SMSSetting.Instance.LoadSetting();
        }

        /// <summary>Where a device path lies on this machine.</summary>
        public string PathOf(string devicePath)
        {
            // Trimming leading backslashes matters because Path.Combine drops Folder when the
            // second part is rooted. For example, \Windows\a.xml becomes Folder/Windows/a.xml,
            // with separators converted for the host OS.
            return Path.Combine(Folder, devicePath.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
        }

        public void Write(string devicePath, XElement content)
        {
            string path = PathOf(devicePath);
            // Creates any missing parent folders, and Save then overwrites an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            content.Save(path);
        }

        public void Dispose()
        {
            // Follows the constructor's order: the store is emptied before settings are reloaded,
            // and the folder is deleted recursively last, together with everything written into
            // it.
            ClearStore();
            SMSSetting.Instance.LoadSetting();
            Directory.Delete(Folder, true);
        }

        public static string ReadStoreFile(string relative)
        {
            // FileMode.Open throws when the file does not exist rather than returning empty text.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile(relative, FileMode.Open, FileAccess.Read)))
                return reader.ReadToEnd();
        }

        public static void WriteStoreFile(string relative, string text)
        {
            // FileMode.Create replaces any existing content.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(relative, FileMode.Create, FileAccess.Write)))
                writer.Write(text);
        }

        static void ClearStore()
        {
            // Filtering with FileExists skips absent names, so clearing an already empty store
            // deletes nothing.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (string file in StoreFiles.Where(store.FileExists))
                    store.DeleteFile(file);
        }
    }

    /// <summary>Builds volumes in the stand-in's XML form.</summary>
    static class Vol
    {
        /// <summary>
        /// Recipients go into the first Database element and messages into the second, each named
        /// by its table constant.
        /// </summary>
        public static XElement Of(XElement[] recipients, params XElement[] messages)
        {
            return new XElement("Volume",
                new XElement("Database", new XAttribute("Name", G.RecipientTable), recipients),
                new XElement("Database", new XAttribute("Name", G.MessageTable), messages));
        }

        public static XElement Rcp(uint link, string number, uint kind)
        {
            return Record(0x20040013, link, 0x3003001f, number, 0x0c150013, kind);
        }

        public static XElement Msg(string cls, uint link, uint flags, string body, DateTime time, DateTime delivery)
        {
            // Both times use the "s" format, yyyy-MM-ddTHH:mm:ss, with no time zone.
            return Record(0x001a001f, cls, 0x00010066, link, 0x0e070013, flags, 0x0037001f, body, 0x00550040, time.ToString("s"), 0x0e060040, delivery.ToString("s"));
        }

        static XElement Record(params object[] idsAndValues)
        {
            // Arguments alternate id and value, and each id must be a boxed int. The id is written
            // as "0x" plus eight lowercase hex digits, so a short id such as 0x13 becomes
            // 0x00000013. An odd count throws at the missing value.
            var record = new XElement("Record");
            for (int i = 0; i < idsAndValues.Length; i += 2)
                record.Add(new XElement("Property", new XAttribute("Id", "0x" + ((int)idsAndValues[i]).ToString("x8")), idsAndValues[i + 1]));
            return record;
        }
    }
}
