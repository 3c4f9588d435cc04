/*
 * Copies system message volumes and the backup XML into isolated storage and back. After a forward
 * copy, it polls until the copied file can be opened for exclusive writing before treating the
 * copy as done. Each forward copy deletes any old local copy, copies through FileOperation, and
 * throws FileOperationFailedException if polling times out; copies back to the system wait a fixed
 * five seconds instead. ShouldCopyAgain compares the last import time with the configured update
 * frequency.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;

namespace SMSBackup.Core {
    public static class Utils {
        public static void CopyFile(string pathOrigin, string pathDestination) {
            FileOperation fo = new FileOperation(pathOrigin, pathDestination, FileOperationType.Copy);
            Exception error;
            // Any FileOperation failure is wrapped as the inner exception, so callers see one
            // exception type for every copy.
            if (!fo.TryExecute(out error)) {
                throw new Exception("Failed to provision xml", error);
            }
        }
        public static void CopyCommsBackupXml() {
            // The old copy is removed first so the exclusive-open check cannot succeed right away
            // on a stale file.
            if (IOUtils.FileExist(G.CommsBackupXml_Relative)) {
                IOUtils.DeleteFile(G.CommsBackupXml_Relative);
            }
            CopyFile(G.CommsBackupXml_System, G.CommsBackupXml_Full);
            if (!CheckFileOperation(G.CommsBackupXml_Relative)) {
                throw new FileOperationFailedException();
            }
        }
        public static void CopyStoreVol() {
            if (IOUtils.FileExist(G.StoreVol_Relative)) {
                IOUtils.DeleteFile(G.StoreVol_Relative);
            }
            CopyFile(G.StoreVol_System, G.StoreVol_Full);
            if (!CheckFileOperation(G.StoreVol_Relative)) {
                throw new FileOperationFailedException();
            }
        }
        public static void CopyStoreVolInverse() {
            CopyFile(G.StoreVol_Full, G.StoreVol_System);
            // The system path is not polled, so this copy simply waits a fixed five seconds.
            Thread.Sleep(5000);
        }
        public static void CopyPimIndexVol() {
            if (IOUtils.FileExist(G.PimIndexVol_Relative)) {
                IOUtils.DeleteFile(G.PimIndexVol_Relative);
            }
            CopyFile(G.PimIndexVol_System, G.PimIndexVol_Full);
            if (!CheckFileOperation(G.PimIndexVol_Relative)) {
                throw new FileOperationFailedException();
            }
        }
        public static void CopyPimIndexVolInverse() {
            CopyFile(G.PimIndexVol_Full, G.PimIndexVol_System);
            Thread.Sleep(5000);
        }
        /// <summary>
        /// Polls after waits of 1, 2 and 3 seconds, then in steps of at most 4 seconds until about
        /// MaxFileOperationTime seconds have passed. For example, with 15 the loop waits 4, 4 and 1
        /// seconds (i = 9, 5, 1) before giving up.
        /// </summary>
        public static bool CheckFileOperation(string relativePath) {
            Thread.Sleep(1000);
            if (!IsFileOK(relativePath)) {
                Thread.Sleep(2000);
                if (!IsFileOK(relativePath)) {
                    Thread.Sleep(3000);
                    if (!IsFileOK(relativePath)) {
                        int i = SMSSetting.Instance.MaxFileOperationTime - 6;
                        for (; i > 0; i -= 4) {
                            int time = (i > 4) ? 4 : i;
                            Thread.Sleep(time * 1000);
                            if (IsFileOK(relativePath)) {
                                break;
                            }
                        }
                        // A break happens before i is reduced, so i stays positive; i <= 0 only
                        // when every poll failed, or at once when MaxFileOperationTime is 6 or
                        // less.
                        if (i <= 0) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        public static bool IsFileOK(string relativePath) {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                Stream stream = null;
                try {
                    // Opening for writing with FileShare.None succeeds only when no other handle
                    // holds the file, and that counts as the copy being complete; any exception
                    // means not ready.
                    stream = store.OpenFile(relativePath, FileMode.Open, FileAccess.Write, FileShare.None);
                    return true;
                } catch {
                    return false;
                } finally {
                    if (stream != null) {
                        stream.Close();
                    }
                }
            }
        }
        public static bool ShouldCopyAgain {
            get {
                // True when the last import is more than UpdateFrequency hours old. For example,
                // with 24, an import 25 hours ago causes a fresh copy.
                return SMSSetting.Instance.LastImportTime < DateTime.Now.AddHours(-SMSSetting.Instance.UpdateFrequency);
            }
        }
    }
    public class SMSCanNotLoadException : Exception {
    }
    public class FileOperationFailedException : Exception {
    }
}
