/*
 * Kinds of file operation; Utils.CopyFile passes Copy to a FileOperation.
 */
using System.IO.IsolatedStorage;

namespace SMSBackup.Core {
    public enum FileOperationType {
        Move,
        Copy,
        Delete
    }
}
