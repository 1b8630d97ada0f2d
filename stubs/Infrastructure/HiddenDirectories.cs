/*
 * Stand-in for the firmware's hidden-folder rules: folders that the host's settings list
 * (HKLM\Crestron\System, HiddenDirectories, separated by ';') are hidden from every program
 * but program 0, with all they hold.
 */
using System;
using System.IO;
using Crestron.SimplSharp;

namespace Crestron.Infrastructure
{
    public static class HiddenDirectories
    {
        private static bool IsUnderHidden(string path)
        {
            if (InitialParametersClass.ApplicationNumber == 0)
                return false;
            string full = Path.GetFullPath(path).TrimEnd('/') + "/";
            foreach (string hidden in HostSettings.Get(@"Crestron\System", "HiddenDirectories", string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                if (full.StartsWith(Path.GetFullPath(hidden).TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        public static bool IsDirHidden(string path) { return IsUnderHidden(path); }
        public static bool IsAddDeleteDirectoryOperationPermitted(string path) { return !IsUnderHidden(path); }
        public static bool IsFileHidden(FileInfo file) { return IsUnderHidden(file.FullName); }
        public static bool IsFileDeleteable(FileInfo file) { return !IsUnderHidden(file.FullName); }
    }
}
