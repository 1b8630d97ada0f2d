using System;
using Crestron.Console;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Provides RemoteSysLogging for libraries
    /// </summary>
    public static class RemoteSysLogging
    {
        private static uint m_appNumber = 0;
        internal static bool m_bRsysLogEnabled = false;
        internal static bool m_bRsysLogConnected = false;

        ///<summary>
        /// not called by user
        ///</summary>
        internal static void InitializeRemoteSysLoggingClass()
        {
            m_appNumber = InitialParametersClass.ApplicationNumber;
        }

        /// <summary>
        /// Returns whether the syslog interface is enabled
        /// </summary>
        /// <returns>Returns whether this is enabled</returns>
        public static bool Enabled
        {
            get { return m_bRsysLogEnabled; }
        }

        /// <summary>
        /// Returns the availability of the remote syslog server
        /// </summary>
        /// <returns>Returns whether the remote syslog service is connected</returns>
        public static bool Connected
        {
            get { return m_bRsysLogConnected; }
        }

        /// <summary>
        /// BuildLogMsg
        /// </summary>
        /// <param name="errorLevel">errorlevel</param>
        /// <param name="logMsg">logMsg</param>
        private static string BuildLogMsg(string errorLevel, string logMsg)
        {
            DateTime currentTime = CrestronEnvironment.GetLocalTime();
            string sTimeStamp = string.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}", currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
            return string.Format("{0}: [App{1:d2}] # {2} # {3}", errorLevel, m_appNumber, sTimeStamp, logMsg);
        }

        /// <summary>
        /// Write out Error type Console message
        /// </summary>
        /// <param name="message">string message to display</param>
        /// <returns>On success, returns true.  On failure, returns false</returns>
        public static bool Error(string message)
        {
            var ret = false;
            try
            {
                if (!m_bRsysLogEnabled)
                    return ret;

                return Crestron.Console.ConsoleServiceInterface.SendLogToConsoleServiceEx(BuildLogMsg("Error", message) + "\r\n");
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Write out Error type Console message with format string and args
        /// </summary>
        /// <param name="format">string message to display</param>
        /// <param name="args">optional arguments as specified in <paramref name="format"/></param>
        public static bool Error(string format, params object[] args)
        {
            return Error(string.Format(format, args));
        }

        /// <summary>
        /// Write out Info type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        /// <returns></returns>
        public static bool Info(string message)
        {
            var ret = false;
            try
            {
                if (!m_bRsysLogEnabled)
                    return ret;

                ret = Crestron.Console.ConsoleServiceInterface.SendLogToConsoleServiceEx(BuildLogMsg("Info", message) + "\r\n");
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Write out Info type Console message with format string and args
        /// </summary>
        /// <param name="format">string message to display</param>
        /// <param name="args">optional arguments as specified in <paramref name="format"/></param>
        public static bool Info(string format, params object[] args)
        {
            return Info(string.Format(format, args));
        }

        /// <summary>
        /// Write out OK type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        /// <returns></returns>
        public static bool Ok(string message)
        {
            var ret = false;
            try
            {
                if (!m_bRsysLogEnabled)
                    return ret;

                ret = Crestron.Console.ConsoleServiceInterface.SendLogToConsoleServiceEx(BuildLogMsg("Ok", message) + "\r\n");
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Write out Ok type Console message with format string and args
        /// </summary>
        /// <param name="format">string message to display</param>
        /// <param name="args">optional arguments as specified in <paramref name="format"/></param>
        public static bool Ok(string format, params object[] args)
        {
            return Ok(string.Format(format, args));
        }

        /// <summary>
        /// Write out Warning type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        /// <returns></returns>
        public static bool Warn(string message)
        {
            var ret = false;
            try
            {
                if (!m_bRsysLogEnabled)
                    return ret;

                ret = Crestron.Console.ConsoleServiceInterface.SendLogToConsoleServiceEx(BuildLogMsg("Warning", message) + "\r\n");
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Write out Warning type Console message with format string and args
        /// </summary>
        /// <param name="format">Message in string.Format() format</param>
        /// <param name="args">optional arguments as specified in <paramref name="format"/></param>
        public static bool Warn(string format, params object[] args)
        {
            return Warn(string.Format(format, args));
        }

        /// <summary>
        /// Write out Notice type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        /// <returns></returns>
        public static bool Notice(string message)
        {
            var ret = false;
            try
            {
                if (!m_bRsysLogEnabled)
                    return ret;

                ret = Crestron.Console.ConsoleServiceInterface.SendLogToConsoleServiceEx(BuildLogMsg("Notice", message) + "\r\n");
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Write out Notice type Console message with format string and args
        /// </summary>
        /// <param name="format">string message to display</param>
        /// <param name="args">optional arguments as specified in <paramref name="format"/></param>
        public static bool Notice(string format, params object[] args)
        {
            return Notice(string.Format(format, args));
        }
    }
}
