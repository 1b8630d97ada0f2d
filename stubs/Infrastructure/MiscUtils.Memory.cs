/*
 * Stand-in for the firmware's string-to-native-memory helper: a NUL-terminated copy of the
 * string in the system's multibyte encoding (UTF-8 here), freed by the caller with
 * Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;

namespace Crestron.Infrastructure
{
    public static partial class MiscUtils
    {
        public static IntPtr StringToHGlobalAnsi(string text)
        {
            return Marshal.StringToHGlobalAnsi(text);
        }
    }
}
