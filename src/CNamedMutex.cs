/*
 * Wraps a native named mutex handle from CoreDLL CreateMutex so that separate processes can share
 * one lock by name. Both constructors create the mutex, or open it if the name already exists, and
 * throw if no handle comes back. When asked, they check the last Win32 error to log that the name
 * already existed. WaitForMutex and ReleaseMutex act on the stored handle and throw
 * ObjectDisposedException once Close has zeroed it. Dispose and the finalizer both go through
 * Close, which can safely be called more than once.
 */
using System;
using System.Runtime.InteropServices;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Describes an inter-process mutex.
    /// </summary>
    public class CNamedMutex : IDisposable
    {
        public string Name { get; private set; }

        //Native mutex handle
        private IntPtr m_iNamedMutexPtr = IntPtr.Zero;


        public CNamedMutex(string mutexName, bool bLogInfoIfMutexAlreadyExists)
        {
            int nFlags = 0;
            // This overload never asks for ownership at creation, so the caller must call
            // WaitForMutex before entering the protected section.
            bool bInitialOwner = false;
            m_iNamedMutexPtr = NativeInterop.CoreDLL.CreateMutex(nFlags, bInitialOwner, mutexName);
            if (m_iNamedMutexPtr == IntPtr.Zero)
                throw new Exception("Unable to create CNamedMutex");

            if (bLogInfoIfMutexAlreadyExists == true)
            {
                // The error is read straight after CreateMutex, because a later native call could
                // overwrite it.
                int lastError = Marshal.GetLastWin32Error();
                if (lastError == NativeInterop.CoreDLL.ERROR_ALREADY_EXISTS)
                {
                    ErrorLog.Info(string.Format(" App {1}: CNamedMutex with name {0} already exists.", mutexName, InitialParametersClass.ApplicationNumber));
                }
            }

            Name = mutexName;
        }

        public CNamedMutex(bool bInitialOwner, string mutexName, bool bLogInfoIfMutexAlreadyExists)
        {
            int nFlags = 0;
            // Under Win32 semantics, bInitialOwner is ignored when the named mutex already exists,
            // so ownership is not guaranteed in that case.
            m_iNamedMutexPtr = NativeInterop.CoreDLL.CreateMutex(nFlags, bInitialOwner, mutexName);
            if (m_iNamedMutexPtr == IntPtr.Zero)
                throw new Exception("Unable to create CNamedMutex");

            if (bLogInfoIfMutexAlreadyExists == true)
            {
                int lastError = Marshal.GetLastWin32Error();
                if (lastError == NativeInterop.CoreDLL.ERROR_ALREADY_EXISTS)
                {
                    ErrorLog.Info(string.Format(" App {1}: CNamedMutex with name {0} already exists.", mutexName, InitialParametersClass.ApplicationNumber));
                }
            }

            Name = mutexName;
        }

        //Finalizer. Cleanup resources in the case of no Close()/Dispose() calls using C# finalizer
        ~CNamedMutex()
        {
            // This skips CloseHandle when Close or Dispose has already run.
            if (m_iNamedMutexPtr != IntPtr.Zero)
            {
                Close();
            }
        }

        /// <summary>
        /// Cleans up resources of the CNamedMutex
        /// </summary>
        public void Dispose()
        {
            //Dispose logic will run Close() and suppress call to finalizer
            Dispose(true);
            // The handle is already closed, so running the finalizer would only add work for the
            // collector.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the explicit path and the finalizer path do the same thing here, which is to close
        /// the native handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //Check to see if Dispose has already been called
            if (m_iNamedMutexPtr != IntPtr.Zero)
            {
                //Need to call Close
                Close();
            }
        }

        /// <summary>
        /// Cleans up resources of the CNamedMutex
        /// </summary>
        public void Close()
        {
            if (m_iNamedMutexPtr != IntPtr.Zero)
            {
                NativeInterop.CoreDLL.CloseHandle(m_iNamedMutexPtr);
                // Clearing the handle makes repeated Close calls no-ops and makes later waits and
                // releases throw ObjectDisposedException.
                m_iNamedMutexPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Releases a CNamedMutex.
        /// </summary>
        public void ReleaseMutex()
        {
            if (m_iNamedMutexPtr != IntPtr.Zero)
            {
                NativeInterop.CoreDLL.ReleaseMutex(m_iNamedMutexPtr);
                int lastError = Marshal.GetLastWin32Error();
                // A thread that does not hold the mutex gets ERROR_NOT_OWNER, which is reported as
                // ApplicationException.
                if (lastError == NativeInterop.CoreDLL.ERROR_NOT_OWNER)
                {
                    throw new ApplicationException();
                }
            }
            else
            {
                throw new ObjectDisposedException("CNamedMutex");
            }
        }

        /// <summary>
        /// Waits on the CNamedMutex until a signal is received that the mutex object 
        /// is available.  A time-out interval of Forever is used.
        /// </summary>
        /// <returns>True if a signal is received; otherwise false.</returns>
        public bool WaitForMutex()
        {
            // As an int, -1 has the same bits as the native INFINITE value, so the wait never
            // times out.
            return WaitForMutex(Timeout.Infinite);
        }


        /// <summary>
        /// Waits on the CNamedMutex until a signal is received that the mutex object 
        /// is available or a specified time-out interval elapses.
        /// </summary>
        /// <param name="timeOutInms">The time-out interval, in milliseconds.</param>
        /// <returns>True if a signal is received; false if the wait timed out or failed.</returns>
        public bool WaitForMutex(int timeOutInms)
        {
            if (m_iNamedMutexPtr != IntPtr.Zero)
            {
                int status = NativeInterop.CoreDLL.WaitForSingleObject(m_iNamedMutexPtr, timeOutInms);
                // Only zero, the signaled result, counts as acquired. For example, a 500 ms wait
                // while another process holds the lock returns a timeout code, so the method
                // returns false.
                if (status != 0)
                    return false;
                return true;
            }
            else
            {
                // Waiting after Close would pass a zeroed handle, so the method throws instead.
                throw new ObjectDisposedException("CNamedMutex");
            }
        }
    }
}
