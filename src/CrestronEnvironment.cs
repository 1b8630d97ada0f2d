using System;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// The program's environment: its state, platform, local time and the audit log.
    /// </summary>
    public static class CrestronEnvironment
    {
        internal static eRuntimeEnvironment _SimplEnvironment;
        internal static double _latitudeNumber;
        internal static double _longitudeNumber;

        /// <summary>
        /// Raised when the program's status changes, e.g. when it is stopping.
        /// </summary>
        public static event ProgramStatusEventHandler ProgramStatusEventHandler;

        /// <summary>
        /// The newline sequence of the console.
        /// </summary>
        public static string NewLine { get { return "\r\n"; } }

        /// <summary>
        /// The program's current state.
        /// </summary>
        public static eProgramStatusEventType CurrentProgramState { get; private set; }

        /// <summary>
        /// The kind of device the program runs on.
        /// </summary>
        public static eDevicePlatform DevicePlatform { get; }

        public static DateTime GetLocalTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Writes a line to the control system's audit log.
        /// </summary>
        public static void PrintToAuditLog(uint auditId, string userName, string format, params object[] args)
        {
            ErrorLog.Notice("Audit {0} [{1}]: {2}", auditId, userName, string.Format(format, args));
        }

        /// <summary>
        /// Called by the host when the program's status changes.
        /// </summary>
        internal static void OnProgramStatusChange(eProgramStatusEventType programEventType)
        {
            CurrentProgramState = programEventType;
            ProgramStatusEventHandler handler = ProgramStatusEventHandler;
            if (handler != null)
                handler(programEventType);
        }
    }

    public delegate void ProgramStatusEventHandler(eProgramStatusEventType programEventType);

    public enum eProgramStatusEventType
    {
        Running,
        Stopping
    }

    public enum eDevicePlatform
    {
        Appliance,
        Server
    }

    public enum eRuntimeEnvironment
    {
        SimplSharpPro,
        SIMPL
    }

    public enum CrestronStringEncoding
    {
        eEncodingASCII,
        eEncodingUTF16,
        eEncodingUnknown
    }
}
