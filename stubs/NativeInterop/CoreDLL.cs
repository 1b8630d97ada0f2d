/*
 * Stand-in for the host's core system library: named events and mutexes that are shared
 * by name within the process (over System.Threading), with the last error set the way the
 * system sets it; free disk space; thread priority; strlen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace NativeInterop
{
    public class CoreDLL
    {
        public const int ERROR_ALREADY_EXISTS = 183;
        public const int ERROR_NOT_OWNER = 288;
        private const int WAIT_TIMEOUT = 0x102;
        private const int WAIT_FAILED = -1;

        private static readonly Action<int> _setLastError = (Action<int>)Delegate.CreateDelegate(typeof(Action<int>),
            typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.NonPublic | BindingFlags.Static));
        private static readonly Dictionary<string, WaitHandle> _named = new Dictionary<string, WaitHandle>();
        private static readonly Dictionary<IntPtr, WaitHandle> _handles = new Dictionary<IntPtr, WaitHandle>();
        private static readonly Dictionary<WaitHandle, int> _owners = new Dictionary<WaitHandle, int>();
        private static int _nextHandle;

        private static IntPtr Open(string name, Func<WaitHandle> create)
        {
            lock (_handles)
            {
                WaitHandle handle = null;
                bool exists = name != null && _named.TryGetValue(name, out handle);
                if (!exists)
                {
                    handle = create();
                    if (name != null)
                        _named[name] = handle;
                }
                var id = new IntPtr(++_nextHandle);
                _handles[id] = handle;
                _setLastError(exists ? ERROR_ALREADY_EXISTS : 0);
                return id;
            }
        }

        private static WaitHandle Find(IntPtr handle)
        {
            lock (_handles)
            {
                WaitHandle found;
                return _handles.TryGetValue(handle, out found) ? found : null;
            }
        }

        public static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
        {
            return Open(name, () => new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset));
        }

        /// <summary>1 pulses, 2 resets, 3 sets the event.</summary>
        public static bool EventModify(IntPtr handle, int function)
        {
            var ev = Find(handle) as EventWaitHandle;
            if (ev == null)
                return false;
            switch (function)
            {
                case 1:
                    ev.Set();
                    Thread.Sleep(0);
                    return ev.Reset();
                case 2:
                    return ev.Reset();
                case 3:
                    return ev.Set();
            }
            return false;
        }

        /// <summary>0 when signalled, WAIT_TIMEOUT when the time ran out.</summary>
        public static int WaitForSingleObject(IntPtr handle, int timeOutInms)
        {
            WaitHandle waitHandle = Find(handle);
            if (waitHandle == null)
                return WAIT_FAILED;
            bool signalled;
            try
            {
                signalled = waitHandle.WaitOne(timeOutInms);
            }
            catch (AbandonedMutexException)
            {
                signalled = true;
            }
            if (signalled && waitHandle is Mutex)
                lock (_owners)
                    _owners[waitHandle] = Thread.CurrentThread.ManagedThreadId;
            return signalled ? 0 : WAIT_TIMEOUT;
        }

        /// <summary>
        /// A name stays in _named after its last handle is closed, so the object lives on and a
        /// later CreateEvent or CreateMutex of that name reports ERROR_ALREADY_EXISTS; Windows
        /// destroys a named object when its last handle closes.
        /// </summary>
        public static bool CloseHandle(IntPtr handle)
        {
            lock (_handles)
                return _handles.Remove(handle);
        }

        public static IntPtr CreateMutex(int mutexAttributes, bool initialOwner, string name)
        {
            IntPtr handle = Open(name, () => new Mutex(initialOwner));
            if (initialOwner && Marshal.GetLastWin32Error() == 0)
                lock (_owners)
                    _owners[Find(handle)] = Thread.CurrentThread.ManagedThreadId;
            return handle;
        }

        public static IntPtr CreateMutexWithErrorCode(int mutexAttributes, bool initialOwner, string name, ref int errorCode)
        {
            IntPtr handle = CreateMutex(mutexAttributes, initialOwner, name);
            // This form reports a mutex that already existed as -5.
            errorCode = Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS ? -5 : 0;
            return handle;
        }

        public static bool ReleaseMutex(IntPtr handle)
        {
            var mutex = Find(handle) as Mutex;
            int owner;
            lock (_owners)
            {
                // Ownership is one entry per mutex, so a thread that waited on it twice can
                // release it only once: the second ReleaseMutex fails with ERROR_NOT_OWNER and the
                // mutex stays held, where Windows wants one release for each wait.
                if (mutex == null || !_owners.TryGetValue(mutex, out owner) || owner != Thread.CurrentThread.ManagedThreadId)
                {
                    _setLastError(ERROR_NOT_OWNER);
                    return false;
                }
                mutex.ReleaseMutex();
                _owners.Remove(mutex);
            }
            _setLastError(0);
            return true;
        }

        public static bool GetDiskFreeSpaceEx(string directoryName, out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes)
        {
            freeBytesAvailable = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
            try
            {
                string full = Path.GetFullPath(directoryName);
                DriveInfo best = null;
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                    if (full.StartsWith(drive.RootDirectory.FullName, StringComparison.Ordinal) && (best == null || drive.RootDirectory.FullName.Length > best.RootDirectory.FullName.Length))
                        best = drive;
                freeBytesAvailable = best.AvailableFreeSpace;
                totalNumberOfBytes = best.TotalSize;
                totalNumberOfFreeBytes = best.TotalFreeSpace;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The system's priorities run from 0 (highest) to 255, 251 being normal.</summary>
        public static bool SetThreadPriority(Thread thread, byte priority)
        {
            // Only five levels instead of 256: 251 gives Normal, 250 AboveNormal, 249 and below
            // Highest, 252 BelowNormal, 253 to 255 Lowest, and the call always reports success.
            thread.Priority = (ThreadPriority)Math.Max(0, Math.Min(4, 253 - priority));
            return true;
        }

        public static int strlen(IntPtr text)
        {
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0)
                length++;
            return length;
        }
    }
}
