/*
 * Describes one pending file operation: a source path, a new path and an operation type, tagged
 * with a fresh Guid when constructed. The file-name and directory properties are computed on each
 * read by splitting the stored paths at the last backslash. TryExecute passes this object to
 * FileOperationHelper.ExecuteFileOperation and returns its result, with any failure reported
 * through the out exception.
 */
using System;

namespace SMSBackup.Core
{
    public class FileOperation
    {
        public FileOperation(string path, string pathNew, FileOperationType operationType)
        {
            Path = path;
            PathNew = pathNew;
            OperationType = operationType;
            // A new Guid per instance means two operations with identical paths still carry
            // different IDs.
            ID = Guid.NewGuid();
        }

        public Guid ID { get; set; }

        public FileOperationType OperationType { get; set; }

        public string Path { get; set; }

        public string PathNew { get; set; }

        public string FileName
        {
            get
            {
                return FileNameFromPath(Path);
            }
        }

        /// <summary>
        /// Reading this throws ArgumentNullException when PathNew is null, and
        /// Directory/DirectoryNew behave the same way.
        /// </summary>
        public string FileNameNew
        {
            get
            {
                return FileNameFromPath(PathNew);
            }
        }

        public string Directory
        {
            get
            {
                return DirectoryFromPath(Path);
            }
        }

        public string DirectoryNew
        {
            get
            {
                return DirectoryFromPath(PathNew);
            }
        }

        private string DirectoryFromPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // Only backslash counts as a separator, and the trailing one is kept: "a\b\c.txt"
            // gives i = 3 and returns "a\b\"; a path with no backslash returns an empty string.
            int i = path.LastIndexOf("\\");
            if (i > -1)
            {
                return path.Substring(0, i + 1);
            }

            return string.Empty;
        }

        private string FileNameFromPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // "a\b\c.txt" returns "c.txt", a path without a backslash is returned whole, and a
            // path ending in a backslash returns an empty string.
            int i = path.LastIndexOf("\\");
            if (i > -1)
            {
                return path.Substring(i + 1);
            }

            return path;
        }

        public bool TryExecute(out Exception exception)
        {
            return FileOperationHelper.ExecuteFileOperation(this, out exception);
        }
    }
}
