/*
 * Wraps a signalable event that is backed either by a managed AutoResetEvent or ManualResetEvent,
 * built by the public constructors, or by a native named event handle, built by the internal
 * constructors that CNamedEvent uses. Set, Reset, Wait and Close each check the native handle
 * first and then fall back to the managed event. Set, Reset and Wait throw when neither backing
 * exists, so after Close every call except Close throws. Threads block in Wait and are released
 * when another thread calls Set.
 */
using System;
using System.Threading;
using Crestron.SimplSharp;
using System.Runtime.InteropServices;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Sleep timeout is defined as a constant
    /// </summary>
    public sealed class Timeout
    {
        /// <summary>
        /// Passed unchanged to both WaitOne and the native wait, where -1 means wait with no time
        /// limit.
        /// </summary>
        public const int Infinite = -1;
    }

    public class CEvent : CEventHandle
    {
        /// <summary>
        /// Win32 error code that GetLastWin32Error reports when CreateEvent opened an event that
        /// already had this name.
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// Managed backing; it stays null for events created by name and is set back to null by
        /// Close.
        /// </summary>
        internal EventWaitHandle m_event;

        // For named event support, this will be non zero
        internal IntPtr m_NamedEventHandle = IntPtr.Zero;

        internal CEvent(WaitHandle eventHandle)
        {
            // The as cast leaves m_event null if the handle is not an EventWaitHandle, and then
            // Set, Reset and Wait throw.
            m_event = eventHandle as EventWaitHandle;
        }

        internal CEvent(string eventName, bool bLogInfoIfEventAlreadyExists)
        {
            try
            {
                // Passes manual-reset false and initial state true, so the event starts signaled
                // and is auto-reset. If the name already exists, the call returns a handle to the
                // existing event instead of failing.
                m_NamedEventHandle = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, false, true, eventName);
                if (m_NamedEventHandle == IntPtr.Zero)
                {
                    throw new System.Exception("Unable to create CEvent");
                }

                if (bLogInfoIfEventAlreadyExists)
                {
                    // Read straight after CreateEvent so that no other native call can overwrite
                    // the last error first.
                    int errorResult = Marshal.GetLastWin32Error();
                    if (errorResult == ERROR_ALREADY_EXISTS)
                    {
                        ErrorLog.Info(string.Format(" App {1}: CEvent with name '{0}' already exists.", eventName, InitialParametersClass.ApplicationNumber));
                    }
                }
            }
            catch
            {
                // Any failure inside the try, including the zero-handle check above and the
                // logging, comes out as this same generic exception.
                throw new System.Exception("Unable to create CEvent");
            }
        }

        internal CEvent(bool bAutoOrManualEvent, bool bInitialState, string eventName, bool bLogInfoIfEventAlreadyExists)
        {
            try
            {
                // The flag is negated because the native argument selects manual reset, so true
                // here gives an auto-reset event, matching bAutoEvent in the public constructor.
                m_NamedEventHandle = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, !bAutoOrManualEvent, bInitialState, eventName);
                if (m_NamedEventHandle == IntPtr.Zero)
                {
                    throw new System.Exception("Unable to create CEvent");
                }

                if (bLogInfoIfEventAlreadyExists)
                {
                    int errorResult = Marshal.GetLastWin32Error();
                    if (errorResult == ERROR_ALREADY_EXISTS)
                    {
                        ErrorLog.Info(string.Format(" App {1}: CEvent with name '{0}' already exists.", eventName, InitialParametersClass.ApplicationNumber));
                    }
                }
            }
            catch
            {
                throw new System.Exception("Unable to create CEvent");
            }
        }

        /// <summary>
        /// Constructor of CEvent
        /// </summary>
        public CEvent()
        {
            try
            {
                // Starts signaled, so the first Wait returns at once and later waits block until
                // Set is called.
                m_event = new AutoResetEvent(true);
            }
            catch
            {
                throw new System.Exception("Unable to create CEvent");
            }
        }

        /// <summary>
        /// Constructor of CEvent
        /// </summary> 
        public CEvent(bool bAutoEvent, bool bInitialState)
        {
            try
            {
                if (bAutoEvent)
                    m_event = new AutoResetEvent(bInitialState);
                else
                    m_event = new ManualResetEvent(bInitialState);
            }
            catch
            {
                throw new System.Exception("Unable to create CEvent");
            }
        }

        /// <summary>
        /// Indicates the specified event has been fired
        /// </summary>
        /// <returns>True if Event.Set returns True</returns>
        public bool Set()
        {
            // The constructors only ever set one backing, so at most one of these branches
            // applies.
            if (m_NamedEventHandle != IntPtr.Zero)
            {
                return NativeInterop.CoreDLL.EventModify(m_NamedEventHandle, 3);
            }
            
            if (m_event != null)
            {
                return m_event.Set();
            }            

            throw new Exception(" Object not initialized");
        }

        /// <summary>
        /// Resets the event
        /// </summary>
        /// <returns>The value returned by the ResetEvent function.</returns>
        public bool Reset()
        {
            if (m_NamedEventHandle != IntPtr.Zero)
            {
                return NativeInterop.CoreDLL.EventModify(m_NamedEventHandle, 2);
            }

            if (m_event != null)
            {
                return m_event.Reset();
            }
            
            throw new Exception(" Object not initialized");
        }

        public override bool Wait()
        {
            return Wait(Timeout.Infinite);
        }

        public override bool Wait(int timeOutInms)
        {
            if (m_NamedEventHandle != IntPtr.Zero)
            {
                // The native wait returns 0 when the event was signaled; a timeout or a failure
                // gives any other value, which becomes false.
                int iResult = NativeInterop.CoreDLL.WaitForSingleObject(m_NamedEventHandle, timeOutInms);
                if (iResult != 0)
                {
                    return false;
                }
                return true;
            }
            
            if (m_event != null)
            {
                // The second argument is WaitOne's exitContext flag.
                return m_event.WaitOne(timeOutInms, false);
            }
            
            throw new Exception(" Object not initialized");
        }

        public override void Close()
        {
            if (m_NamedEventHandle != IntPtr.Zero)
            {
                NativeInterop.CoreDLL.CloseHandle(m_NamedEventHandle);
                // Zeroing both fields makes a second Close do nothing and makes later Set, Reset
                // and Wait throw.
                m_NamedEventHandle = IntPtr.Zero;
            }

            if (m_event != null)
            {
                m_event.Close();
                m_event = null;
            }
        }
    }

    /// <summary>
    /// Represents a named event.
    /// </summary>
    public class CNamedEvent : CEvent
    {
        public CNamedEvent(string eventName, bool bLogInfoIfEventAlreadyExists)
            : base(eventName, bLogInfoIfEventAlreadyExists)
        {
            Name = eventName;
        }

        public CNamedEvent(bool bAutoOrManualEvent, bool bInitialState, string eventName, bool bLogInfoIfEventAlreadyExists)
            : base(bAutoOrManualEvent, bInitialState, eventName, bLogInfoIfEventAlreadyExists)
        {
            Name = eventName;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Pulses the named event
        /// </summary>
        /// <returns>The value returned by the pulse operation</returns>
        public bool Pulse()
        {
            // Only the native handle supports pulsing, so after Close this throws.
            if (m_NamedEventHandle != IntPtr.Zero)
            {
                return NativeInterop.CoreDLL.EventModify(m_NamedEventHandle, 1);
            }

            throw new Exception(" Object not initialized");
        }
    }
}
