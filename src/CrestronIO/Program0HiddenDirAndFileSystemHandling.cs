/*
 * Rewrites file and directory paths on Mono or .NET platforms and answers hidden-entry and
 * permission checks for the file APIs. AdjustPathForMono chooses the rewrite: an installed
 * OutsideOfProgramPathAdjustment hook takes over completely, PC platforms keep the path as given,
 * and relative paths are rejected. Otherwise backslashes become slashes, and a known leading root
 * is lowercased on LinuxCS or the path is re-rooted under /sdcard/ROMDISK/ on MercuryDGE. Each
 * check returns at once when ApplicationNumber is 0 and otherwise defers to HiddenDirectories,
 * with the directory checks normalizing the path first.
 */
using System;
using System.Linq.Expressions;
using System.IO;
using System.Security;
using System.Security.Permissions;

using Crestron.Infrastructure;

namespace Crestron.SimplSharp.CrestronIO
{
    /// <summary>
    /// Needed by all file/directory APIs to account for the change of System drive in Mercury
    /// </summary>
    internal static class Program0HiddenDirAndFileSystemHandling
    {
        /// <summary>
        /// Built with the platform separator. Its LocalPath is both the prefix for re-rooted paths
        /// and the value that "/" maps to.
        /// </summary>
        private static Uri baseUri = new Uri(string.Format("{0}sdcard{0}ROMDISK{0}", Path.DirectorySeparatorChar));
        /// <summary>
        /// Anchored at the start, and its final empty alternative lets it match any path. Only a
        /// listed root is changed, so "/USER/Data" becomes "/user/Data" and the rest keeps its
        /// case.
        /// </summary>
        private static System.Text.RegularExpressions.Regex directoryRootMatch = new System.Text.RegularExpressions.Regex(@"(^(\/romdisk\b|\/sys\b|\/html\b|\/cf0\b|\/nvram\b|\/user\b|\/simpl\/app\d\d\b|\/simpl\b|\/rm\/html\b|\/rm\/simpl\/app\d\d\b|\/rm(\d)?\/simpl\b|\/rm(\d)?\b|)?)",System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        internal delegate void AdjustingPathDelegate(ref string directoryName);

        /// <summary>
        /// When set, this hook replaces all built-in handling on Mono or .NET, including the
        /// relative-path check.
        /// </summary>
        internal static AdjustingPathDelegate OutsideOfProgramPathAdjustment = null;

        internal static void AdjustPathForMono(ref string directoryName)
        {
            if (!InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                return;
            }

            if (OutsideOfProgramPathAdjustment != null)
            {
                OutsideOfProgramPathAdjustment(ref directoryName);
                return;
            }

            if (InitialParametersClass.IsPlatformPc())
            {
                return;
            }

            if (!Path.IsPathRooted(directoryName))
            {
                throw new InvalidDirectoryLocationException(string.Format("Relative path '{0}' is not supported.", directoryName));
            }

            directoryName = directoryName.Replace("\\", "/");
            if (InitialParametersClass.IsPlatformLinuxCS())
            {
              directoryName = directoryRootMatch.Replace(directoryName, lowerCaseEval);
              return;
            }

            if (!InitialParametersClass.IsPlatformMercuryDGE())
            {
                return;
            }

            AdjustPathForMercury(ref directoryName);
        }

        private static void AdjustPathForMercury(ref string directoryName)
        {            
            // Paths already under /sdcard/SIMPL/app00 are left as they are.
            if (!directoryName.StartsWith("/sdcard/SIMPL/app00", StringComparison.InvariantCultureIgnoreCase))
            {
                Uri result = null;
                // A path that cannot be parsed as an absolute URI is rejected, unless it is
                // exactly "/", which maps to the base directory.
                if (!Uri.TryCreate(directoryName, UriKind.Absolute, out result))
                {
                    if (directoryName != "/")
                    {
                        throw new InvalidDirectoryLocationException(string.Format("Invalid Path Specified: '{0}'", directoryName));
                    }

                    directoryName = baseUri.LocalPath;

                    return;
                }

                directoryName = result.LocalPath;
                // A path already inside the base directory keeps its normalized LocalPath.
                if (result.LocalPath.StartsWith(baseUri.LocalPath.TrimEnd(Path.DirectorySeparatorChar), StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // Otherwise the path is placed under the base, so "/user/a.txt" becomes
                // "/sdcard/ROMDISK/user/a.txt".
                directoryName = Path.Combine(baseUri.LocalPath, directoryName.TrimStart(Path.DirectorySeparatorChar));
            }
        }

        private static string lowerCaseEval(System.Text.RegularExpressions.Match match)
        {
            return match.ToString().ToLower();
        }

        internal static bool IsAddDeleteDirectoryOperationPermitted(string directoryName)
        {
            // Application 0 is always permitted, and its path is not adjusted.
            if (InitialParametersClass.ApplicationNumber == 0)
            {
                return true;
            }

            AdjustPathForMono(ref directoryName);

            return HiddenDirectories.IsAddDeleteDirectoryOperationPermitted(directoryName);
        }

        /// <summary>
        /// File checks take a FileInfo and apply no path adjustment before deferring.
        /// </summary>
        internal static bool IsFileHidden(System.IO.FileInfo fileInfo)
        {
            if (InitialParametersClass.ApplicationNumber == 0)
            {
                return false;
            }

            return HiddenDirectories.IsFileHidden(fileInfo);
        }

        internal static bool IsDirHidden(string directoryPath)
        {
            if (InitialParametersClass.ApplicationNumber == 0)
            {
                return false;
            }

            AdjustPathForMono(ref directoryPath);

            return HiddenDirectories.IsDirHidden(directoryPath);
        }

        internal static bool IsFileDeleteable(System.IO.FileInfo fileToBeDeleted)
        {
            if (InitialParametersClass.ApplicationNumber == 0)
            {
                return true;
            }

            return HiddenDirectories.IsFileDeleteable(fileToBeDeleted);
        }
    }
}
