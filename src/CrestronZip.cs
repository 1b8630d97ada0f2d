using System.Runtime.InteropServices;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Provides support for REQUIRED Crestron assembly functions associated with Zip and Unzip, but are not available natively.
    /// </summary>
    /// <remarks>
    /// This class provides support for Zip and UnZip within your applicationThis class may be REMOVED in a
    /// future release.  When that happens, you may need to revise your code to use a RELEASED class
    /// or function.
    /// </remarks>
    public static class CrestronZIP
    {
        /// <summary>
        /// Zip return codes
        /// </summary>
        public enum ResultCode : uint
        {
            /// <summary>
            ///codes 2..62 are only from Unzip
            /// </summary>
            ZR_OK = 0x0000,
            /// <summary>
            ///(0) nb. the pseudo-code zr-recent is never returned,
            /// </summary>
            ZR_RECENT = 1,

            /// <summary>
            /// mask for the codes above
            /// </summary>
            ZR_GENMASK = 0xFF00,
            /// <summary>
            /// 8 the file was duplicate of one already in the zip
            /// </summary>
            ZR_NODUPH = 0x100,

            /// <summary>
            /// 9 couldn't open the zip file for reading
            /// </summary>
            ZR_NOFILE = 0x200,
            /// <summary>
            /// 10 couldn't allocate memory within zip package
            /// </summary>
            ZR_NOALLOC = 0x300,
            /// <summary>
            /// 11 error writing to file
            /// </summary>
            ZR_WRITE = 0x400,
            /// <summary>
            /// 12 couldn't find the file within the zip
            /// </summary>
            ZR_NOTFOUND = 0x500,
            /// <summary>
            /// 13 it's a multi-volume zip, and this isn't final volume
            /// </summary>
            ZR_MORE = 0x600,

            /// <summary>
            /// 14 zip corrupt -- couldn't understand contents
            /// </summary>
            ZR_CORRUPT = 0x700,
            /// <summary>
            /// 15 error reading from file
            /// </summary>
            ZR_READ = 0x800,
            /// <summary>
            /// 16 couldn't unzip, badpwd, or bad call sequence
            /// </summary>
            ZR_PASSWORD = 0x1000,

            /// <summary>
            /// caller misuse of zip (
            /// </summary>
            ZR_CALLERMASK = 0xFF0000,
            /// <summary>
            /// caller misuse of zip(): e.g. zero-length file name
            /// </summary>
            ZR_ARGS = 0x10000,
            /// <summary>
            /// caller misuse of zip() m_hmapfile was valid
            /// </summary>
            ZR_NOTMMAP = 0x20000,
            /// <summary>
            /// caller misuse of zip() memsize was either too big or too small
            /// </summary>
            ZR_MEMSIZE = 0x30000,
            /// <summary>
            /// caller misuse of zip() couldn't open directory
            /// </summary>
            ZR_FAILED = 0x40000,

            /// <summary>
            /// caller misuse of zip() whoever called me shouldn't have
            /// </summary>
            ZR_ENDED = 0x50000,
            /// <summary>
            /// caller misuse of zip() memsize was too big and mmap failed
            /// </summary>
            ZR_MISSIZE = 0x60000,
            /// <summary>
            /// caller misuse of zip() your pipe closed before end of unzip
            /// </summary>
            ZR_PARTIALUNZ = 0x70000,
            /// <summary>
            /// caller were confused about whether it was zip or unzip
            /// </summary>
            ZR_ZMODE = 0x80000,

            /// <summary>
            /// mask for the codes below
            /// </summary>
            ZR_BUGMASK = 0xFF000000,
            /// <summary>
            /// version bug didn't call open or openmem first
            /// </summary>
            ZR_NOTINITED = 0x1000000,
            /// <summary>
            /// version bug seek failed
            /// </summary>
            ZR_SEEK = 0x2000000,
            /// <summary>
            /// version bug couldn't reseek to central directory
            /// </summary>
            ZR_NOCHANGE = 0x4000000,
            /// <summary>
            /// tried to delete last entry in zip
            /// </summary>
            ZR_FLATE = 0x5000000,
        }


        #region Zip/Unzip now have hash code that checks file

        [DllImport("Utilities", EntryPoint = "UnZipHere")]
        static extern ResultCode UnZipHere(
       [MarshalAs(UnmanagedType.LPWStr)] string zipFilePath,
       [MarshalAs(UnmanagedType.LPWStr)] string zipDestPath,
       [MarshalAs(UnmanagedType.LPWStr)] string zipPassword
       );


        [DllImport("Utilities", EntryPoint = "ZipTo")]
        static extern ResultCode ZipTo(
         [MarshalAs(UnmanagedType.LPWStr)] string zipFilePath,
         [MarshalAs(UnmanagedType.LPWStr)] string zipSrcPath,
         [MarshalAs(UnmanagedType.LPWStr)] string zipPassword
         );


        /// <summary>
        /// Unzip files from a ZIP archive
        /// </summary>
        /// <param name="zipFilePath">string path and filename of ZIP archive being unzipped</param>
        /// <param name="destinationPath">string destination path</param>
        public static ResultCode Unzip(string zipFilePath, string destinationPath)
        {
            if (zipFilePath != "")
                Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref zipFilePath);
            if (destinationPath != "" && destinationPath != null)
                Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref destinationPath);
            return UnZipHere(zipFilePath, destinationPath, null);
        }

        /// <summary>
        /// Zip up (compress) files given a source path and a zip filename to be created
        /// </summary>
        /// <param name="zipFilePath">string path and filename of ZIP archive being created you want to create, should end with .zip</param>
        /// <param name="sourcePath">string a source path where the files you want to archive resides</param>
        public static ResultCode Zip(string zipFilePath, string sourcePath)
        {
            if (zipFilePath != "")
                Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref zipFilePath);
            if (sourcePath != "")
                Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref sourcePath);
            return ZipTo(zipFilePath, sourcePath, null);
        }

        #endregion
    }
}
