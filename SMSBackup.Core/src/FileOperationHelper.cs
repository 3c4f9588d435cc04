using System;
using SMSBackup.Core.Interop;

namespace SMSBackup.Core {
    /// <summary>
    /// Does file operations on device paths through the native database component, which can reach
    /// files outside isolated storage.
    /// </summary>
    public static class FileOperationHelper {
        /// <summary>
        /// Returns false with the failure in exception; a copy overwrites the destination.
        /// </summary>
        public static bool ExecuteFileOperation(FileOperation fo, out Exception exception) {
            exception = null;
            INativeDatabase component = null;
            try {
                component = new NativeDatabaseComponent();
                switch (fo.OperationType) {
                    case FileOperationType.Copy:
                        component.CopyFile(fo.Path, fo.PathNew, false);
                        break;
                    case FileOperationType.Move:
                        component.MoveFile(fo.Path, fo.PathNew);
                        break;
                    case FileOperationType.Delete:
                        component.DeleteFile(fo.Path);
                        break;
                }
                return true;
            } catch (Exception ex) {
                exception = ex;
                return false;
            } finally {
                if (component != null) {
                    component.Dispose();
                }
            }
        }
    }
}
