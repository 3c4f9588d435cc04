// Stand-in for the phone's native database component (a COM DLL on the phone, reached through
// INativeDatabase). A volume is a plain XML file:
//   <Volume><Database Name="Messages"><Record><Property Id="0x001a001f">IPM.SMStext</Property>…</Record>…</Database>…</Volume>
// Property ids are hex and typed by their low word: 0x13 unsigned, 0x1F string, 0x40 file time
// (xs:dateTime, local time). A value is read as the call asks, whatever its type.
// Device paths map to this machine: \Applications\Data\<id>\Data\IsolatedStore\<rest> is <rest> in
// the running program's isolated store; any other path lies under the phone folder named by the
// environment variable SMSBACKUP_PHONE_FOLDER.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace SMSBackup.Core.Interop {
    public class NativeDatabaseComponent : INativeDatabase {
        static readonly Regex IsolatedStorePath = new Regex(@"^\\Applications\\Data\\[^\\]+\\Data\\IsolatedStore\\(.+)$", RegexOptions.IgnoreCase);

        Stream volume;
        XElement volumeRoot;
        List<XElement> records;
        int position;
        XElement[] current;

        /// <summary>
        /// Holds the volume file for exclusive use until it is unmounted.
        /// </summary>
        public void MountVolume(string dbPath, bool isEDB) {
            volume = OpenFile(dbPath, FileMode.Open, FileAccess.Read, FileShare.None);
            volumeRoot = XDocument.Load(volume).Root;
        }
        public void UnMountVolume() {
            CloseDatabase();
            if (volume != null) {
                volume.Dispose();
                volume = null;
            }
            volumeRoot = null;
        }
        public void OpenDatabaseByName(string name) {
            XElement database = volumeRoot.Elements("Database").FirstOrDefault(d => (string)d.Attribute("Name") == name);
            if (database == null) {
                throw new IOException("The volume has no database named " + name);
            }
            records = database.Elements("Record").ToList();
            position = 0;
        }
        public void CloseDatabase() {
            records = null;
            current = null;
        }
        /// <summary>
        /// Moves to the next record; the properties read are those of propIDs, in that order.
        /// Returns the record's 1-based number, or 0 past the last record.
        /// </summary>
        public uint ReadCertainProps(uint[] propIDs) {
            if (position >= records.Count) {
                current = null;
                return 0;
            }
            XElement record = records[position++];
            current = propIDs.Select(id => record.Elements("Property").FirstOrDefault(p => Convert.ToUInt32((string)p.Attribute("Id"), 16) == id)).ToArray();
            return (uint)position;
        }
        /// <summary>
        /// A property missing from the record reads as 0, null or file time 0.
        /// </summary>
        public uint ReadULong(int i) {
            return current[i] == null ? 0 : uint.Parse(current[i].Value);
        }
        public string ReadString(int i) {
            return current[i] == null ? null : current[i].Value;
        }
        public void ReadFileTime(int i, out uint high, out uint low) {
            long fileTime = current[i] == null ? 0 : XmlConvert.ToDateTime(current[i].Value, XmlDateTimeSerializationMode.Local).ToFileTime();
            high = (uint)(fileTime >> 32);
            low = (uint)fileTime;
        }

        /// <summary>
        /// Reads the source while others may use it; fails when it is missing, or when the
        /// destination exists and failIfExist is set.
        /// </summary>
        public void CopyFile(string src, string des, bool failIfExist) {
            using (Stream source = OpenFile(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                using (Stream destination = OpenFile(des, failIfExist ? FileMode.CreateNew : FileMode.Create, FileAccess.Write, FileShare.None)) {
                    source.CopyTo(destination);
                }
            }
        }
        /// <summary>
        /// Fails when the destination exists.
        /// </summary>
        public void MoveFile(string src, string des) {
            CopyFile(src, des, true);
            DeleteFile(src);
        }
        public void DeleteFile(string src) {
            string name = IsolatedStoreName(src);
            if (name == null) {
                string path = PhonePath(src);
                if (!File.Exists(path)) {
                    throw new FileNotFoundException("Could not find file " + src, path);
                }
                File.Delete(path);
                return;
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                if (!store.FileExists(name)) {
                    throw new FileNotFoundException("Could not find file " + src, name);
                }
                store.DeleteFile(name);
            }
        }
        public void Dispose() {
            UnMountVolume();
        }

        static Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share) {
            string name = IsolatedStoreName(path);
            if (name == null) {
                return new FileStream(PhonePath(path), mode, access, share);
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                return store.OpenFile(name, mode, access, share);
            }
        }
        /// <summary>
        /// The path relative to the isolated store, or null for a path outside it.
        /// </summary>
        static string IsolatedStoreName(string path) {
            Match match = IsolatedStorePath.Match(path);
            return match.Success ? match.Groups[1].Value.Replace('\\', '/') : null;
        }
        static string PhonePath(string path) {
            return Path.Combine(System.Windows.Device.Folder, path.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
        }

        // Not used by the app.
        public void ResetDatabaseEnumerator() { throw new NotSupportedException(); }
        public uint FindNextDatabase() { throw new NotSupportedException(); }
        public string GetDatabaseName() { throw new NotSupportedException(); }
        public void OpenDatabaseByID(uint id) { throw new NotSupportedException(); }
        public void ReadPropertyInfo() { throw new NotSupportedException(); }
        public ushort PropertyCount() { throw new NotSupportedException(); }
        public uint GetPropertyID(int i) { throw new NotSupportedException(); }
        public string GetPropertyName(int i) { throw new NotSupportedException(); }
        public ushort RecordPropertyCount() { throw new NotSupportedException(); }
        public uint GetRecordPropertyID(int i) { throw new NotSupportedException(); }
        public uint Read() { throw new NotSupportedException(); }
        public short ReadShort(int i) { throw new NotSupportedException(); }
        public ushort ReadUShort(int i) { throw new NotSupportedException(); }
        public int ReadLong(int i) { throw new NotSupportedException(); }
        public byte[] ReadBlob(int i) { throw new NotSupportedException(); }
        public bool ReadBool(int i) { throw new NotSupportedException(); }
        public double ReadDouble(int i) { throw new NotSupportedException(); }
        public void AddContactIndex(uint namePropID, string name, uint indexPropID, byte[] index) { throw new NotSupportedException(); }
        public void DeleteRecord(uint oid) { throw new NotSupportedException(); }
        public void ProvisonXML(string xml) { throw new NotSupportedException(); }
    }
}
