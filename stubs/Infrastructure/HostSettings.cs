/*
 * Stand-in for the firmware's settings store as its services read it: the registry that the
 * host puts in place at start (Mono's file-backed registry).
 */
using System;
using Microsoft.Win32;

namespace Crestron.Infrastructure
{
    internal static class HostSettings
    {
        /// <summary>A value under HKLM\keyPath, or the default when the key or value is missing.</summary>
        internal static T Get<T>(string keyPath, string name, T defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, false))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
