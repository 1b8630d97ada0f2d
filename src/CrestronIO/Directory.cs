/*
 * Wraps System.IO.Directory for this namespace. Every method that takes a path first passes it
 * through AdjustPathForMono, then asks Program0HiddenDirAndFileSystemHandling whether the path may
 * be touched before going to disk. Queries refuse a hidden target or hidden parent, and listing
 * methods drop hidden entries from their results. Create, the one-argument Delete and Move also
 * require IsAddDeleteDirectoryOperationPermitted. Refusals are thrown inside each try block, so
 * they reach the same catch as real I/O errors, and the caller receives whatever
 * LogAndProcessException returns. The only shared state is the cached application root in
 * _appRoot.
 */
using System;
using System.Collections.Generic;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// Directory class added to implement copy command
    /// </summary>
    public sealed class Directory
    {
        /// <summary>
        /// Cache for GetApplicationRootDirectory. It stays null until a call on a PC platform finds
        /// a parent of the program directory. Any later call that sees it null or empty computes it
        /// again; there is no locking around the fill.
        /// </summary>
        private static string _appRoot;

        /// <summary>
        /// Creates a directory
        /// </summary>
        /// <param name="path">path to create</param>
        /// <returns></returns>
        public static DirectoryInfo CreateDirectory(string path)
        {
            // A DirectoryInfo for the adjusted path is returned only after Create succeeds. If
            // Create throws, the exception propagates and no DirectoryInfo is built.
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            Create(path);
            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Create a directory
        /// </summary>
        /// <param name="path">directory to create</param>
        public static void Create(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            // The hidden test runs before the permission test, and failing either raises
            // InvalidDirectoryLocationException inside the try. A refused path and a System.IO
            // failure therefore leave through the same catch.
            try
            {
                // check for directory whitelist
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path) && Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(path))
                    System.IO.Directory.CreateDirectory(path);
                else
                    throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                // What is thrown is the exception LogAndProcessException returns for ex, given the
                // message format and the adjusted path as arguments.
                throw ex.LogAndProcessException("Unable to Create directory '{0}'", path);
            }
        }

        /// <summary>
        /// Deletes a directory (must be empty)
        /// </summary>
        /// <param name="path">directory to delete</param>
        public static void Delete(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            // Uses the same guard as Create. System.IO.Directory.Delete without the recursive flag
            // fails on a directory that still holds entries, and that error goes through the catch
            // like a refusal.
            try
            {
                // check for directory whitelist
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path) && Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(path))
                    System.IO.Directory.Delete(path);
                else
                    throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to Delete directory '{0}'", path);
            }
        }

        /// <summary>
        /// Deletes a directory
        /// </summary>
        /// <param name="path">directory to delete</param>
        /// <param name="recursive">is this recursive</param>
        public static void Delete(string path, bool recursive)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            // Hands the work to DirectoryInfo.Delete, so this overload makes no hidden or
            // permission test itself; any checks that apply are those inside DirectoryInfo.
            new DirectoryInfo(path).Delete(recursive);
        }

        /// <summary>
        /// Checks if a directory exists
        /// </summary>
        /// <param name="path">directory to check</param>
        /// <returns></returns>
        public static bool Exists(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // A hidden directory is not reported as absent. It throws and ends in the catch,
                // while a missing visible directory simply returns false.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                    return System.IO.Directory.Exists(path);

                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to check if directory '{0}' Exists", path);
            }
        }

        /// <summary>
        /// GetCreationTime
        /// </summary>
        /// <param name="path">directory path</param>
        /// <returns> /// Directory CreationTime</returns>
        public static DateTime GetCreationTime(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // The hidden test below is made on the parent, not on the directory itself: for
                // \A\B it checks \A. GetDirectoryName returns null for a root path, which is
                // refused with the path as the message.
                var directoryName = System.IO.Path.GetDirectoryName(path);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(path);

                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(directoryName))
                    return System.IO.Directory.GetCreationTime(path);

                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetCreationTime of directory '{0}'", path);
            }
        }

        /// <summary>
        /// GetLastAccessTime
        /// </summary>
        /// <param name="path">directory path</param>
        /// <returns>Directory LastAccessTime</returns>
        public static DateTime GetLastAccessTime(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Same parent-based check as GetCreationTime; a root path is refused and a hidden
                // parent throws.
                var directoryName = System.IO.Path.GetDirectoryName(path);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(path);

                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(directoryName))
                    return System.IO.Directory.GetLastAccessTime(path);

                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetLastAccessTime of directory '{0}'", path);
            }
        }

        /// <summary>
        /// GetLastWriteTime
        /// </summary>
        /// <param name="path">directory path</param>
        /// <returns>Directory </returns>
        public static DateTime GetLastWriteTime(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Same parent-based check as GetCreationTime; a root path is refused and a hidden
                // parent throws.
                var directoryName = System.IO.Path.GetDirectoryName(path);
                if (directoryName == null)
                    throw new InvalidDirectoryLocationException(path);

                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(directoryName))
                    return System.IO.Directory.GetLastWriteTime(path);

                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetLastWriteTime of directory '{0}'", path);
            }
        }

        /// <summary>
        /// Moves a directory and all enclosed files and folders
        /// </summary>
        /// <param name="sourceDirName">directory to move</param>
        /// <param name="destDirName">path to move to</param>
        public static void Move(string sourceDirName, string destDirName)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref sourceDirName);
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref destDirName);

            try
            {
                // Both paths are reduced to their parents for the hidden test. A root on either
                // side is refused with that side's own path as the message.
                var sourceDirectoryName = System.IO.Path.GetDirectoryName(sourceDirName); 
                if (sourceDirectoryName == null)
                    throw new InvalidDirectoryLocationException(sourceDirName);

                var destDirectoryName = System.IO.Path.GetDirectoryName(destDirName);
                if (destDirectoryName == null)
                    throw new InvalidDirectoryLocationException(destDirName);

                // Hidden parents give InvalidDirectoryLocationException, while a failed permission
                // test gives UnauthorizedAccessException. The permission test is made on the
                // source parent and on the full destination path, and the move runs only when both
                // pass.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(sourceDirectoryName) && !Program0HiddenDirAndFileSystemHandling.IsDirHidden(destDirectoryName))
                {
                    //check for directory whitelist
                    if (Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(sourceDirectoryName) && Program0HiddenDirAndFileSystemHandling.IsAddDeleteDirectoryOperationPermitted(destDirName))
                        System.IO.Directory.Move(sourceDirName, destDirName);
                    else
                        throw new UnauthorizedAccessException();
                }
                else
                    throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                // The logged message names both the source and the destination as they stood after
                // adjustment.
                throw ex.LogAndProcessException("Unable to move directory '{0}' to '{1}'", sourceDirName, destDirName);
            }
        }

        /// <summary>
        /// Gets an array of subdirectories
        /// </summary>
        /// <param name="path">Directory to search</param>
        /// <returns>Array of subdirectories</returns>
        public static string[] GetDirectories(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // The directory being listed must not be hidden. Each subdirectory System.IO
                // returns is then tested on its own, and hidden ones are left out. An empty
                // directory, or one with only hidden children, yields an empty array rather than
                // an error.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    var pathList = new List<string>();
                    var sDirList = System.IO.Directory.GetDirectories(path);
                    foreach (var str in sDirList)
                    {
                        if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(str))
                            pathList.Add(str);
                    }
                    return pathList.ToArray();
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetDirectories of directory '{0}'", path);
            }
        }

        /// <summary>
        /// Gets an array of subdirectories, filtered through a searchpattern
        /// </summary>
        /// <param name="path">Directory to search</param>
        /// <param name="searchPattern">Pattern to match - supports only * and ?</param>
        /// <returns>Array of subdirectories</returns> 
        public static string[] GetDirectories(string path, string searchPattern)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Same filtering as the one-argument overload. searchPattern goes to System.IO
                // unchanged, and the hidden filter is applied after matching.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    var pathList = new List<string>();
                    var sDirList = System.IO.Directory.GetDirectories(path, searchPattern);
                    foreach (var str in sDirList)
                    {
                        if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(str))
                            pathList.Add(str);
                    }
                    return pathList.ToArray();
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetDirectories of directory '{0}' by pattern '{1}'.", path, searchPattern);
            }
        }

        /// <summary>
        /// Returns a drive letter in the path, or String
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>Drive Letter - if no drive letter exists String.Empty is returned</returns>
        public static string GetDirectoryRoot(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    // The root is tested again after it is computed, since a visible path can sit
                    // under a hidden root. That case throws UnauthorizedAccessException rather
                    // than InvalidDirectoryLocationException, and both are passed through the
                    // catch.
                    var directoryRoot = System.IO.Directory.GetDirectoryRoot(path);
                    if (Program0HiddenDirAndFileSystemHandling.IsDirHidden(directoryRoot))
                        throw new UnauthorizedAccessException();
                    return directoryRoot;
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetDirectoryRoot of directory '{0}'", path);
            }
        }

        /// <summary>
        /// Gets an array of filenames in a directory
        /// </summary>
        /// <param name="path">Directory to check</param>
        /// <returns>Array of filenames</returns>
        public static string[] GetFiles(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Entries are judged with IsFileHidden on a FileInfo built for each one, not with
                // IsDirHidden. Visible files are kept in the order System.IO returned them.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    var fileList = new List<string>();
                    var rawFileList = System.IO.Directory.GetFiles(path);
                    foreach (var file in rawFileList)
                    {
                        var fileInfo = new System.IO.FileInfo(file);
                        if (!Program0HiddenDirAndFileSystemHandling.IsFileHidden(fileInfo))
                            fileList.Add(file);
                    }
                    return fileList.ToArray();
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetFiles from directory '{0}'", path);
            }
        }

        /// <summary>
        /// Gets an array of filenames, filtered by a searchpattern
        /// </summary>
        /// <param name="path">Directory to check</param>
        /// <param name="searchPattern">Pattern to match - supports only * and ?</param>
        /// <returns>Array of filenames</returns> 
        public static string[] GetFiles(string path, string searchPattern)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                // Same per-file filter as the one-argument overload, applied after System.IO has
                // matched searchPattern.
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    var fileList = new List<string>();
                    var rawFileList = System.IO.Directory.GetFiles(path, searchPattern);
                    foreach (var file in rawFileList)
                    {
                        var fileInfo = new System.IO.FileInfo(file);
                        if (!Program0HiddenDirAndFileSystemHandling.IsFileHidden(fileInfo))
                            fileList.Add(file);
                    }
                    return fileList.ToArray();
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetFiles from directory '{0}' by pattern '{1}'.", path, searchPattern);
            }
        }

        /// <summary>
        /// GetApplicationDirectory
        /// </summary>
        /// <returns> Application Directory</returns>
        public static string GetApplicationDirectory()
        {
            try
            {
                // ProgramDirectory is returned in its string form, with no path adjustment or
                // hidden test.
                return InitialParametersClass.ProgramDirectory.ToString();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetApplicationDirectory ");
            }
        }

        /// <summary>
        /// GetApplicationRootDirectory
        /// </summary>
        /// <returns> Application RootDirectory</returns>
        public static string GetApplicationRootDirectory()
        {
            try
            {
                // On any platform other than PC the root is reported as an empty string, and the
                // cache is neither read nor filled.
                if (!InitialParametersClass.IsPlatformPc())
                    return string.Empty;

                // The first call that gets here computes the parent of the program directory: for
                // a program directory \A\B the cached root is the string form of \A. If there is
                // no parent, _appRoot stays null, null is returned, and the next call tries again.
                if (string.IsNullOrEmpty(_appRoot))
                {
                    var appRootDirLevel = new System.IO.DirectoryInfo(InitialParametersClass.ProgramDirectory.ToString());
                    if (appRootDirLevel.Parent != null) _appRoot = appRootDirLevel.Parent.ToString();
                }
                return _appRoot;
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetApplicationRootDirectory ");
            }
        }

        /// <summary>
        /// Method GetFileSystemEntries
        /// </summary>
        /// <param name="path">path</param>
        /// <returns> Directory FileSystemEntries</returns>
        public static string[] GetFileSystemEntries(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            // Delegates with the pattern *, so every entry is matched and hidden ones are then
            // filtered by the overload below.
            return GetFileSystemEntries(path, "*");
        }

        /// <summary>
        /// Method GetFileSystemEntries
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="searchPattern">set of characters to be searched</param>
        /// <returns> Directory FileSystemEntries</returns>
        public static string[] GetFileSystemEntries(string path, string searchPattern)                                        
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            try
            {
                if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(path))
                {
                    var pathList = new List<string>();
                    var sDirList = System.IO.Directory.GetFileSystemEntries(path, searchPattern);
                    foreach (var str in sDirList)
                    {
                        // An entry may be a file or a directory, so it is kept only if it passes
                        // both tests: IsDirHidden on the path and IsFileHidden on a FileInfo for
                        // the same path.
                        if (!Program0HiddenDirAndFileSystemHandling.IsDirHidden(str) && !Program0HiddenDirAndFileSystemHandling.IsFileHidden(new System.IO.FileInfo(str)))
                            pathList.Add(str);
                    }
                    return pathList.ToArray();
                }
                throw new InvalidDirectoryLocationException();
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetFileSystemEntries of path '{0}' by pattern '{1}'.", path, searchPattern);
            }
        }
    }
}
