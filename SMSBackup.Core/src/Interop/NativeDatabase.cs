using System;

namespace SMSBackup.Core.Interop {
    /// <summary>
    /// Reads the tables of one volume through the native database component. Set ReadPropIDs after
    /// Open; each Read moves to the next record, and the Get methods take the index of the property
    /// in ReadPropIDs.
    /// </summary>
    public class NativeDatabase : IDisposable {
        readonly INativeDatabase database;

        /// <summary>
        /// Mounts the volume at the given device path.
        /// </summary>
        public NativeDatabase(string volumePath) {
            database = new NativeDatabaseComponent();
            database.MountVolume(volumePath, true);
        }

        public uint[] ReadPropIDs { get; set; }

        public void Open(string table) {
            database.OpenDatabaseByName(table);
        }
        /// <summary>
        /// False once every record has been read.
        /// </summary>
        public bool Read() {
            return database.ReadCertainProps(ReadPropIDs) != 0;
        }
        public uint GetUInt32(int i) {
            return database.ReadULong(i);
        }
        public string GetString(int i) {
            return database.ReadString(i);
        }
        /// <summary>
        /// The file time is read as local time.
        /// </summary>
        public DateTime GetDateTime(int i) {
            uint high, low;
            database.ReadFileTime(i, out high, out low);
            return DateTime.FromFileTime(((long)high << 32) | low);
        }
        public void Close() {
            database.CloseDatabase();
        }
        public void Dispose() {
            database.UnMountVolume();
            database.Dispose();
        }
    }
}
