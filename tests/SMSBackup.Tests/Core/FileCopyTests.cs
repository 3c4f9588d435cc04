/*
 * Checks the file helpers on a TestPhone, whose PathOf maps a phone path into its folder and whose
 * ReadStoreFile and WriteStoreFile reach the app's private store. Backup copies the phone's store
 * and index volumes into private storage, and the inverse calls copy them back. A missing source
 * comes out as an Exception wrapping the IO error. FileOperation is checked for copy, move and
 * delete, and reports failure through its bool result and out error rather than a throw.
 */
using System;
using System.IO;
using SMSBackup.Core;
using Xunit;

namespace SMSBackup.Tests.Core
{
    public class FileCopyTests
    {
        [Fact]
        public void BackupAndRestore_MoveTheBytesBetweenPhoneAndCopy()
        {
            using (var phone = new TestPhone())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(phone.PathOf(G.StoreVol_System)));
                File.WriteAllText(phone.PathOf(G.StoreVol_System), "phone store");
                File.WriteAllText(phone.PathOf(G.PimIndexVol_System), "phone index");

                // The copies land under the relative store paths and are read back from private
                // storage.
                Utils.CopyStoreVol();
                Utils.CopyPimIndexVol();
                Assert.Equal("phone store", TestPhone.ReadStoreFile(G.StoreVol_Relative));
                Assert.Equal("phone index", TestPhone.ReadStoreFile(G.PimIndexVol_Relative));

                TestPhone.WriteStoreFile(G.StoreVol_Relative, "saved store");
                TestPhone.WriteStoreFile(G.PimIndexVol_Relative, "saved index");
                // The inverse calls overwrite the phone files with the private copies.
                Utils.CopyStoreVolInverse();
                Utils.CopyPimIndexVolInverse();
                Assert.Equal("saved store", File.ReadAllText(phone.PathOf(G.StoreVol_System)));
                Assert.Equal("saved index", File.ReadAllText(phone.PathOf(G.PimIndexVol_System)));
            }
        }

        [Fact]
        public void Backup_WithNoSourceThrowsWithTheCause()
        {
            using (new TestPhone())
            {
                // The fresh TestPhone has no store volume, so the copy fails, and the thrown
                // Exception keeps the IOException as its inner exception.
                var ex = Assert.Throws<Exception>(() => Utils.CopyStoreVol());
                Assert.IsAssignableFrom<IOException>(ex.InnerException);
            }
        }

        [Fact]
        public void FileOperation_CopiesMovesAndDeletes()
        {
            using (var phone = new TestPhone())
            {
                File.WriteAllText(phone.PathOf(@"\a.txt"), "bytes");
                Exception error;

                Assert.True(new FileOperation(@"\a.txt", @"\b.txt", FileOperationType.Copy).TryExecute(out error));
                Assert.Equal("bytes", File.ReadAllText(phone.PathOf(@"\b.txt")));
                // Copy leaves the source in place, while Move below removes it.
                Assert.True(File.Exists(phone.PathOf(@"\a.txt")));

                Assert.True(new FileOperation(@"\b.txt", @"\c.txt", FileOperationType.Move).TryExecute(out error));
                Assert.False(File.Exists(phone.PathOf(@"\b.txt")));
                Assert.Equal("bytes", File.ReadAllText(phone.PathOf(@"\c.txt")));

                Assert.True(new FileOperation(@"\a.txt", null, FileOperationType.Delete).TryExecute(out error));
                Assert.False(File.Exists(phone.PathOf(@"\a.txt")));

                // Deleting a file that is already gone returns false and hands back a
                // FileNotFoundException.
                Assert.False(new FileOperation(@"\a.txt", null, FileOperationType.Delete).TryExecute(out error));
                Assert.IsType<FileNotFoundException>(error);
            }
        }
    }
}
