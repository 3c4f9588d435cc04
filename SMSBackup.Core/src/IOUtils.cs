/*
 * Gives one-call access to single files in the app's isolated storage. Each method opens the user
 * store, acts on one path relative to it and disposes the store before returning, so no store
 * handle is shared between calls.
 */
using System;
using System.IO.IsolatedStorage;

namespace SMSBackup.Core {
    /// <summary>
    /// File checks on paths relative to the app's isolated storage.
    /// </summary>
    public static class IOUtils {
        public static bool FileExist(string relativePath) {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                return store.FileExists(relativePath);
            }
        }
        public static void DeleteFile(string relativePath) {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                store.DeleteFile(relativePath);
            }
        }
        /// <summary>
        /// In local time.
        /// </summary>
        public static DateTime GetLastWriteTime(string relativePath) {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                // The store reports a DateTimeOffset, and LocalDateTime converts it to the
                // device's time zone before it is returned.
                return store.GetLastWriteTime(relativePath).LocalDateTime;
            }
        }
    }
}
