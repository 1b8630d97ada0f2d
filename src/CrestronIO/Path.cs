using System;
using System.ComponentModel;

namespace Crestron.SimplSharp.CrestronIO
{
    public sealed class Path
    {
        public static readonly char AltDirectorySeparatorChar;

        static Path()
        {
            AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;
            DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
            PathSeparator = System.IO.Path.PathSeparator;
            VolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;
        }

        public static readonly char DirectorySeparatorChar;

        public static readonly char PathSeparator;

        public static readonly char VolumeSeparatorChar;

        private Path()
        {
        }

        /// <summary>
        /// ChangeExtention
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <param name="extension">new extension of the file</param>
        /// <returns>path with the file having new extension</returns>
        [Obsolete("Use ChangeExtension() instead"), EditorBrowsable(EditorBrowsableState.Never)]
        public static string ChangeExtention(string path, string extension)
        {
            return ChangeExtension(path, extension);
        }

        /// <summary>
        /// ChangeExtension
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <param name="extension">new extension of the file</param>
        /// <returns>path with the file having new extension</returns>
        public static string ChangeExtension(string path, string extension)
        {
            return System.IO.Path.ChangeExtension(path, extension);
        }

        /// <summary>
        /// Combine
        /// </summary>
        /// <param name="path1">first path</param>
        /// <param name="path2">second path</param>
        /// <returns>path with combined</returns>
        public static string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }

        /// <summary>
        /// GetInvalidPathChars
        /// </summary>
        /// <returns>Invalid Path</returns>
        public static char[] GetInvalidPathChars()
        {
            return System.IO.Path.GetInvalidPathChars();
        }

        /// <summary>
        /// HasExtension
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>bool if file has extension</returns>
        public static bool HasExtension(string path)
        {
            return System.IO.Path.HasExtension(path);
        }

        /// <summary>
        /// Gets the available free space reported by the lower-level firmware
        /// call, less a 20 MB reserve unless the path is on the RM drive.
        /// </summary>
        /// <param name="path">Can be a drive letter or filename with full path.</param>
        /// <returns>The available space in bytes, never below zero.</returns>
        public static long GetFreeSpace(string path)
        {
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            var directory = GetDirectoryName(path);
            if (directory == null)
                directory = "\\";

            long dontCare;
            long dontCare2;
            long freespace;

            NativeInterop.CoreDLL.GetDiskFreeSpaceEx(directory, out dontCare, out dontCare2, out freespace);
            if (!directory.ToUpper().StartsWith("\\RM") && !directory.ToUpper().StartsWith("RM") && !directory.ToUpper().StartsWith("/RM"))
            {
                freespace -= 20971520;
                if (freespace < 0)
                    freespace = 0;
            }
            return freespace;
        }

        /// <summary>
        /// GetExtention
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>extension of the file</returns>
        [Obsolete("Use GetExtension() instead"), EditorBrowsable(EditorBrowsableState.Never)]
        public static string GetExtention(string path)
        {
            return GetExtension(path);
        }

        /// <summary>
        /// GetExtension
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>extension of the file</returns>
        public static string GetExtension(string path)
        {
            return System.IO.Path.GetExtension(path);
        }

        /// <summary>
        /// GetFileNameWithExtension
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>file name with its extension</returns>
        public static string GetFileNameWithExtension(string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// GetFileName
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>file name with its extension</returns>
        public static string GetFileName(string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// GetFileNameWithoutExtension
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>base filename of the file</returns>
        public static string GetFileNameWithoutExtension(string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// GetDirectoryName
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>directory of the file</returns>
        public static string GetDirectoryName(string path)
        {
            try
            {
                return System.IO.Path.GetDirectoryName(path);
            }
            catch (Exception ex)
            {
                if (ex is System.IO.PathTooLongException)
                    throw new PathTooLongException(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// IsPathRooted
        /// </summary>
        /// <param name="path">filename with extension</param>
        /// <returns>bool - is path rooted?</returns>
        public static bool IsPathRooted(string path)
        {
            return System.IO.Path.IsPathRooted(path);
        }
    }
}
