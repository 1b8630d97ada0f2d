/*
 * Stand-in for the processor's removable media, which the firmware mounts at /rm: here the folder
 * rm in the host's folder (the one that holds the programs' folders). The host plugs it into the
 * library's path adjustment (Program0HiddenDirAndFileSystemHandling.OutsideOfProgramPathAdjustment):
 * every path gets the processor's own adjustment (relative paths refused, separators and the known
 * roots made as the processor names them), and a path on /rm is then put under that folder.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Crestron.SimplSharp.CrestronIO;
using Path = System.IO.Path;
using Directory = System.IO.Directory;

namespace Crestron.Infrastructure
{
    internal static class RemovableMedia
    {
        private static readonly Regex DeviceRoots = (Regex)typeof(Program0HiddenDirAndFileSystemHandling)
            .GetField("directoryRootMatch", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private static string _hostFolder;

        /// <summary>Puts the removable media in hostFolder/rm and has the library's paths adjusted to it.</summary>
        internal static void Mount(string hostFolder)
        {
            _hostFolder = hostFolder;
            Directory.CreateDirectory(Path.Combine(hostFolder, "rm"));
            Program0HiddenDirAndFileSystemHandling.OutsideOfProgramPathAdjustment = AdjustPath;
        }

        private static void AdjustPath(ref string path)
        {
            if (!Path.IsPathRooted(path))
                throw new InvalidDirectoryLocationException(string.Format("Relative path '{0}' is not supported.", path));
            path = DeviceRoots.Replace(path.Replace("\\", "/"), match => match.Value.ToLower());
            if (path == "/rm" || path.StartsWith("/rm/"))
                path = _hostFolder + path;
        }
    }
}
