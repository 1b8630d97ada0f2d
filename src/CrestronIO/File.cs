/*
 * Wraps System.IO.File for this namespace. Each method adjusts its paths with AdjustPathForMono,
 * and most then test the containing directory and the file against the hidden rules before
 * touching disk. The Open overloads, OpenRead, OpenWrite and ReadToEnd skip those tests and go
 * straight to a FileStream. Refusals are thrown inside the try blocks, so they meet the same catch
 * as System.IO errors. Most catches throw what LogAndProcessException returns, Exists turns every
 * failure into false, and Copy maps System.IO exception types onto this namespace's own. Returned
 * streams, readers and writers belong to the caller, who must dispose them.
 */
using System;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// File class added to implement copy command
    /// </summary>
    public sealed class File
    {
        /// <summary>
        /// Only the path adjustment runs before the stream opens. No hidden or directory test is
        /// made, and any error comes straight from the FileStream constructor without logging.
        /// </summary>
        public static FileStream Open(string path, FileMode mode)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            return new FileStream(path, mode);
        }

        /// <summary>
        /// Same as the two-argument overload, with the access mode passed through; no hidden test
        /// and no catch.
        /// </summary>
        public static FileStream Open(string path, FileMode mode, FileAccess access)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            return new FileStream(path, mode, access);
        }

        /// <summary>
        /// Same as the other Open overloads, with the share mode passed through as well.
        /// </summary>
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            return new FileStream(path, mode, access, share);
        }

        /// <summary>
        /// Open a file for read
        /// </summary>
        /// <param name="fileToRead">File to open</param>
        /// <returns></returns>
        public static FileStream OpenRead(string fileToRead)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref fileToRead);

            // Opens read-only with no hidden test; errors from FileStream reach the caller
            // unchanged.
            return new FileStream(fileToRead, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Open a file for write
        /// </summary>
        /// <param name="fileToWrite">File to open</param>
        /// <returns></returns>
        public static FileStream OpenWrite(string fileToWrite)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref fileToWrite);

            return new FileStream(fileToWrite, FileMode.OpenOrCreate, FileAccess.Write);
        }

        /// <summary>
        /// Decodes the whole file into one string with the given encoding, reading 1024 bytes at a
        /// time. An empty file gives an empty string. No hidden test is made, and FileStream errors
        /// pass out unchanged.
        /// </summary>
        public static string ReadToEnd(string fileToRead, System.Text.Encoding stringEncoding)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref fileToRead);

            var sb = new System.Text.StringBuilder();

            using (var fileStream = new FileStream(fileToRead, FileMode.Open, FileAccess.Read))
            {
                var buffer = new byte[1024];
                // One Decoder is kept for the whole loop because it holds state between calls. A
                // multi-byte character whose bytes straddle two reads is still decoded as one
                // character.
                var decoder = stringEncoding.GetDecoder();
                // Sized with GetMaxCharCount for a full buffer, so one chunk always fits: for
                // UTF-8 that is 1025 chars for 1024 bytes.
                var chars = new char[stringEncoding.GetMaxCharCount(buffer.Length)];
                // The loop stops when Read returns 0. A short read only means fewer bytes are
                // decoded on that pass.
                var read = fileStream.Read(buffer, 0, buffer.Length);
                while (read > 0)
                {
                    // GetChars returns how many chars it wrote, which can be fewer than the bytes
                    // read, so only that many are appended.
                    sb.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                    read = fileStream.Read(buffer, 0, buffer.Length);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// checks if file exists
        /// </summary>
        /// <param name="fileName">file to check</param>
        /// <returns></returns>        
        public static bool Exists(string fileName)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref fileName);

            try
            {
                // A null parent, as for a root path, is refused; inside this try, that refusal
                // becomes a false result.
                var directoryName = System.IO.Path.GetDirectoryName(fileName);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(fileName);

                // The directory is tested through the FullName of a DirectoryInfo built from it,
                // not through the raw string.
                var dir = new DirectoryInfo(directoryName);
                // is directory hidden?
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(dir.FullName)) 
                    throw new InvalidDirectoryLocationException();

                // A hidden file raises SecurityException, which the catch turns into false. To a
                // caller, a hidden file therefore looks the same as a missing one.
                var file = new System.IO.FileInfo(fileName);
                // is file hidden?
                if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(file))
                    throw new System.Security.SecurityException();

                return System.IO.File.Exists(fileName);
            }
            catch (Exception ex)
            {
                // Logging happens only when extra developer output is on. The exception
                // LogAndProcessException returns is discarded rather than thrown.
                if (InitialParametersClass.IsShowExtraDevEnabled) ex.LogAndProcessException("Unable to check if file '{0}' Exists.", fileName);
                // Every failure, whether a refusal or a System.IO error, ends here as false, so
                // Exists never throws from inside the try.
                return false;
            }
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="path">file name to delete</param>
        public static void Delete(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Unlike Exists, the hidden-directory test here is made on the full file path, and
                // a refusal is UnauthorizedAccessException.
                var directoryName = System.IO.Path.GetDirectoryName(path);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(path);

                new DirectoryInfo(directoryName);
                // check for hidden directory - deny access
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                    throw new UnauthorizedAccessException(); // deny delete access 4 file

                // check for hidden file - deny access
                var file = new System.IO.FileInfo(path);
                // Deletion is gated by IsFileDeleteable rather than IsFileHidden. A false result
                // refuses with UnauthorizedAccessException, which goes through the catch.
                if (Program0HiddenDirAndFileSystemHandling.IsFileDeleteable(file))
                    System.IO.File.Delete(path);
                else
                    throw new UnauthorizedAccessException(); // deny delete access 4 file
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to delete file '{0}'", path);
            }
        }

        /// <summary>
        /// Copies a file from one location to another
        /// </summary>
        /// <param name="sourceFileName">File to copy</param>
        /// <param name="destFileName">file to copy to</param>
        public static void Copy(string sourceFileName, string destFileName)
        {
            // Overwrite defaults to false. An existing destination then makes System.IO.File.Copy
            // fail with an IOException, which reaches the caller as this namespace's IOException.
            Copy(sourceFileName, destFileName, false);
        }

        /// <summary>
        /// Copies a file from one location to another
        /// </summary>
        /// <param name="sourceFileName">File to copy</param>
        /// <param name="destFileName">file to copy to</param>
        /// <param name="overwrite">Should we overwrite?</param>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="PathTooLongException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="IOException"></exception>
        public static void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref sourceFileName);
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref destFileName);

            try
            {
                // Each side must have a parent directory; a root path on either side is refused
                // with that path as the message.
                var sourceDirectoryName = System.IO.Path.GetDirectoryName(sourceFileName);
                if (sourceDirectoryName == null)
                    throw new InvalidDirectoryLocationException(sourceFileName);

                var destDirectoryName = System.IO.Path.GetDirectoryName(destFileName);
                if (destDirectoryName == null)
                    throw new InvalidDirectoryLocationException(destFileName);

                new DirectoryInfo(sourceDirectoryName);
                new DirectoryInfo(destDirectoryName);
                // check for hidden directory - deny access
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(sourceFileName) || Program0HiddenDirAndFileSystemHandling.IsDirHidden(destFileName))
                    throw new UnauthorizedAccessException();

                // check for hidden file - deny access
                if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(sourceFileName)) || Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(destFileName)))
                    throw new UnauthorizedAccessException();

                // Runs only after both full paths pass IsDirHidden and both files pass
                // IsFileHidden; any failure gives UnauthorizedAccessException.
                System.IO.File.Copy(sourceFileName, destFileName, overwrite);
            }
            catch (Exception ex)
            {
                // The message includes the overwrite flag. It is written to ErrorLog only when
                // extra output is enabled and is never attached to the exception that leaves.
                var mess = string.Format("Unable to copy file '{0}' to '{1}' with overwrite '{2}'", sourceFileName, destFileName, overwrite);
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(mess, ex);

                // The order of these tests matters. System.IO.DirectoryNotFoundException,
                // PathTooLongException and FileNotFoundException all derive from
                // System.IO.IOException, so testing IOException first would map all of them to the
                // general IOException. Each new exception carries ex.Message and
                // ex.InnerException, not ex itself.
                if (ex is System.IO.DirectoryNotFoundException)
                    throw new DirectoryNotFoundException(ex.Message, ex.InnerException);
                if (ex is System.IO.PathTooLongException)
                    throw new PathTooLongException(ex.Message, ex.InnerException);
                if (ex is System.IO.FileNotFoundException)
                    throw new FileNotFoundException(ex.Message, ex.InnerException);
                if (ex is System.IO.IOException)
                    throw new IOException(ex.Message, ex.InnerException);

                // Any other type, such as the UnauthorizedAccessException and
                // InvalidDirectoryLocationException raised above, is rethrown as is, with its
                // stack trace kept.
                throw;
            }
        }

        /// <summary>
        /// Creates a file
        /// </summary>
        /// <param name="path">The file to create</param>
        /// <returns></returns>
        public static StreamWriter CreateText(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Only IsDirHidden on the full path is checked before a FileStream is opened in
                // Create mode and wrapped in a UTF-8 StreamWriter.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    var file = new FileStream(path, FileMode.Create, FileAccess.Write);
                    return new StreamWriter(file, System.Text.Encoding.UTF8);
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Create Text in '{0}' ", path);
            }
        }

        /// <summary>
        /// Appends text to a file
        /// </summary>
        /// <param name="path">The file to append text to</param>
        /// <returns></returns>
        public static StreamWriter AppendText(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Same single hidden test as CreateText. The writer is then opened straight from
                // the path with append set to true and UTF-8 encoding.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                    return new StreamWriter(path , true , System.Text.Encoding.UTF8);

                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Append Text in '{0}' ", path);
            }
        }

        /// <summary>
        /// Turns a file into a streamreader
        /// </summary>
        /// <param name="path">The file to open</param>
        /// <returns></returns>
        public static StreamReader OpenText(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Same single hidden test as CreateText before a reader is opened on the path;
                // failures go through LogAndProcessException.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    return new StreamReader(path);
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Open Text in '{0}' ", path);
            }
        }

        /// <summary>
        /// CreateFile
        /// </summary>
        /// <param name="path">filename to path</param>
        /// <returns>FileStream of the created file</returns>
        public static FileStream Create(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Same guard as CreateText. The FileStream is then opened in Create mode, and the
                // caller must dispose it.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    return new FileStream(path, FileMode.Create);
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Create in '{0}' ", path);
            }
        }

        /// <summary>
        /// Moves or renames a file
        /// </summary>
        /// <param name="sourceFileName">file to be moved</param>
        /// <param name="newFileName">new file name</param>
        public static void Move(string sourceFileName, string newFileName)
        {
            // Both parent directories are tested through a DirectoryInfo FullName, then both files
            // with IsFileHidden. A hidden directory gives InvalidDirectoryLocationException and a
            // hidden file gives UnauthorizedAccessException.
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref sourceFileName);
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref newFileName);

            try
            {
                var directory = System.IO.Path.GetDirectoryName(sourceFileName);
                if (directory == null)
                    throw new InvalidDirectoryLocationException(sourceFileName);

                var fullDirectory = new DirectoryInfo(directory);
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(fullDirectory.FullName))
                    throw new InvalidDirectoryLocationException();

                var newdirectory = System.IO.Path.GetDirectoryName(newFileName);
                if (newdirectory == null)
                    throw new InvalidDirectoryLocationException(newFileName);

                fullDirectory = new DirectoryInfo(newdirectory);
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(fullDirectory.FullName))
                    throw new InvalidDirectoryLocationException();

                var file = new System.IO.FileInfo(sourceFileName);
                var file2 = new System.IO.FileInfo(newFileName);
                // is file hidden?
                if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(file) || Program0HiddenDirAndFileSystemHandling.IsFileHidden(file2))
                    throw new UnauthorizedAccessException();

                // System.IO.File.Move with two arguments fails if the destination already exists;
                // that error, like the refusals, goes through the catch.
                System.IO.File.Move(sourceFileName, newFileName);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to move file '{0}' to '{1}'", sourceFileName, newFileName);
            }
        }

        /// <summary>
        /// GetCreationTime
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>Creation time</returns>
        public static DateTime GetCreationTime(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                var directoryName = System.IO.Path.GetDirectoryName(path);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(path);

                // The parent directory is checked before the file. The two refusals carry
                // different types: InvalidDirectoryLocationException for the directory and
                // UnauthorizedAccessException for the file.
                var fullDirectory = new DirectoryInfo(directoryName);
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(fullDirectory.FullName))
                    throw new InvalidDirectoryLocationException();

                // check for hidden file - deny access
                var file = new System.IO.FileInfo(path);
                if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(file))
                    throw new UnauthorizedAccessException();

                return System.IO.File.GetCreationTime(path);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetCreationTime for '{0}'", path);
            }
        }

        /// <summary>
        /// GetLastAccessTime
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns> File Last AccessTime</returns>
        public static DateTime GetLastAccessTime(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                var directoryName = System.IO.Path.GetDirectoryName(path);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(path);

                // Same two-stage directory-then-file check as GetCreationTime.
                var fullDirectory = new DirectoryInfo(directoryName);
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(fullDirectory.FullName))
                    throw new InvalidDirectoryLocationException();

                //check for hidden file - deny access
                var file = new System.IO.FileInfo(path);
                if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(file))
                    throw new UnauthorizedAccessException();

                return System.IO.File.GetLastAccessTime(path);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetLastAccessTime for '{0}'", path);
            }
        }

        /// <summary>
        /// GetLastWriteTime
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>LastWriteTime</returns>
        public static DateTime GetLastWriteTime(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                var directoryName = System.IO.Path.GetDirectoryName(path);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(path);

                // Same two-stage directory-then-file check as GetCreationTime.
                var fullDirectory = new DirectoryInfo(directoryName);
                if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(fullDirectory.FullName))
                    throw new InvalidDirectoryLocationException();

                //check for hidden file - deny access
                var file = new System.IO.FileInfo(path);
                if (Program0HiddenDirAndFileSystemHandling.IsFileHidden(file))
                    throw new UnauthorizedAccessException();

                return System.IO.File.GetLastWriteTime(path);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetLastWriteTime for '{0}'", path);
            }
        }
    }
}
