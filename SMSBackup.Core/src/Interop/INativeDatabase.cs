/*
 * COM interface to a native component that mounts a database volume, lists and opens its
 * databases, and reads records property by property. It also offers record deletion, contact
 * indexing, XML provisioning, and file copy, move and delete.
 */
using System.Runtime.InteropServices;

namespace SMSBackup.Core.Interop {
    /// <summary>
    /// Because the interface is IUnknown-based, calls bind by slot in declaration order, so
    /// reordering or inserting members breaks the binding.
    /// </summary>
    [ComImport, Guid("BED954A2-EA49-4A3F-9C58-4DB4C104DA92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INativeDatabase {
        void MountVolume([MarshalAs(UnmanagedType.LPWStr)]string dbPath, bool isEDB);
        void UnMountVolume();
        void ResetDatabaseEnumerator();
        uint FindNextDatabase();
        /// <summary>
        /// Strings crossing this boundary are null-terminated UTF-16 pointers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetDatabaseName();
        void OpenDatabaseByID(uint id);
        void OpenDatabaseByName(string name);
        void CloseDatabase();
        void ReadPropertyInfo();
        ushort PropertyCount();
        uint GetPropertyID(int i);
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetPropertyName(int i);
        ushort RecordPropertyCount();
        uint GetRecordPropertyID(int i);
        uint Read();
        uint ReadCertainProps(uint[] propIDs);
        short ReadShort(int i);
        ushort ReadUShort(int i);
        int ReadLong(int i);
        uint ReadULong(int i);
        /// <summary>
        /// Returns a FILETIME value split into its high and low 32-bit halves.
        /// </summary>
        void ReadFileTime(int i, out uint high, out uint low);
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string ReadString(int i);
        /// <summary>
        /// The blob arrives as a SAFEARRAY and is marshalled into a byte array.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray)]
        byte[] ReadBlob(int i);
        bool ReadBool(int i);
        double ReadDouble(int i);
        void AddContactIndex(uint namePropID, [MarshalAs(UnmanagedType.LPWStr)]string name, uint indexPropID, [MarshalAs(UnmanagedType.SafeArray)]byte[] index);
        void DeleteRecord(uint oid);
        void ProvisonXML([MarshalAs(UnmanagedType.LPWStr)]string xml);
        void CopyFile([MarshalAs(UnmanagedType.LPWStr)]string src, [MarshalAs(UnmanagedType.LPWStr)]string des, bool failIfExist);
        void MoveFile([MarshalAs(UnmanagedType.LPWStr)]string src, [MarshalAs(UnmanagedType.LPWStr)]string des);
        void DeleteFile([MarshalAs(UnmanagedType.LPWStr)]string src);
        void Dispose();
    }
}
