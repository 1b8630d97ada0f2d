/*
 * Opens files through the host's path mapping before handing the real work to a
 * System.IO.FileStream held in InternalStream. Each shorter constructor fills in defaults and
 * passes on to the four-argument one. That constructor runs CreateDirAndCheckFile first, so the
 * path is adjusted and checked, and the folder made, before the file is opened. Any failure is
 * rethrown through LogAndProcessException. Every Stream member after the constructors passes
 * straight to the inner stream.
 */
using System;
using System.IO;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// A stream over a file, opened with the host's path mapping and hidden-folder rules.
    /// </summary>
    public class FileStream : Stream
    {
        /// <summary>
        /// Append gets write-only access because System.IO refuses Append combined with read
        /// access; every other mode gets ReadWrite.
        /// </summary>
        public FileStream(string path, FileMode mode)
            : this(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite)
        {
        }

        /// <summary>
        /// Opens an existing file to read, or opens or creates one to write.
        /// </summary>
        public FileStream(string path, FileAccess access)
            : this(path, access == FileAccess.Read ? FileMode.Open : FileMode.OpenOrCreate, access)
        {
        }

        /// <summary>
        /// Other opens of the file may read it but not write it, unless the caller passes a
        /// different share.
        /// </summary>
        public FileStream(string path, FileMode mode, FileAccess access)
            : this(path, mode, access, FileShare.Read)
        {
        }

        public FileStream(string path, FileMode mode, FileAccess access, FileShare share)
        {
            try
            {
                // The path is passed by ref, so the System.IO stream opens the adjusted path, not
                // the caller's.
                CreateDirAndCheckFile(ref path, (System.IO.FileMode)mode);
                InternalStream = new System.IO.FileStream(path, (System.IO.FileMode)mode, (System.IO.FileAccess)access, (System.IO.FileShare)share);
            }
            catch (Exception e)
            {
                // If the path was already adjusted before the failure, the message names the
                // adjusted path, because path was changed by ref.
                throw e.LogAndProcessException("Unable to open file '{0}'", path);
            }
        }

        /// <summary>
        /// Maps the path for the host, refuses hidden folders and files, and creates the
        /// file's folder unless the file is only opened.
        /// </summary>
        internal static void CreateDirAndCheckFile(ref string path, System.IO.FileMode mode)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            var directoryName = System.IO.Path.GetDirectoryName(path);
            // GetDirectoryName returns null for a root path, which has no folder to check.
            if (directoryName == null)
                throw new InvalidDirectoryLocationException(path);
            // Hidden folders are refused before the file is examined, so a hidden folder is
            // reported as a bad location rather than a security error.
            if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(directoryName))
                throw new InvalidDirectoryLocationException();
            if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(path)))
                throw new System.Security.SecurityException();

            // Open never creates a folder, so a missing folder surfaces as System.IO's own
            // not-found error when the file is opened.
            if (mode != System.IO.FileMode.Open && !System.IO.Directory.Exists(directoryName))
            {
                // The permission check applies only when a folder must be made, not to folders
                // that already exist.
                if (!Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(directoryName))
                    throw new InvalidDirectoryLocationException();
                System.IO.Directory.CreateDirectory(directoryName);
            }
        }

        public override bool CanRead
        {
            get { return InternalStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return InternalStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return InternalStream.CanWrite; }
        }

        public override long Length
        {
            get { return InternalStream.Length; }
        }

        public override long Position
        {
            get { return InternalStream.Position; }
            set { InternalStream.Position = value; }
        }

        public override void Flush()
        {
            InternalStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return InternalStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return InternalStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            InternalStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            InternalStream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // The inner stream is disposed only on an explicit Dispose or Close, not from a
            // finalizer.
            if (disposing)
                InternalStream.Dispose();
        }
    }
}
