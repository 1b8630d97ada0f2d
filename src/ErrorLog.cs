using System;
using System.ComponentModel;
using Crestron.Infrastructure;


namespace Crestron.SimplSharp
{

    /// <summary>
    /// Provides ErrorLog for the program assembly
    /// </summary>
    public static class ErrorLog
    {
        /// <summary>
        /// Logger instance utilized by the program assembly
        /// </summary>
        internal static Crestron.Infrastructure.ErrorLogger ErrLogger;

        /// <summary>
        /// Write out Error type Console message
        /// </summary>
        /// <param name="message">string message to display</param>
        public static void Error(string message)
        {
            try
            {
                ErrLogger.LogError(message + "\r\n");
            }
            catch (NullReferenceException e)
            {
            }
        }

        /// <summary>
        /// Write out Error type Console message with additional string arg
        /// </summary>
        /// <param name="msginfo">string message to display</param>
        /// <param name="errorstring">additional string to include</param>
        public static void Error(string msginfo, string errorstring)
        {
            try
            {
                if ((msginfo.Contains("{0}") || msginfo.Contains("{0:")))
                {
                    Error(string.Format(msginfo, errorstring));
                }
                else
                {
                    var consolestr = string.Format("{0} - {1}", msginfo, errorstring);
                    ErrLogger.LogError(consolestr + "\r\n");
                }
            }
            catch (NullReferenceException e)
            {
            }
        }
        /// <summary>
        /// Write out Error type Console message with format string and args
        /// </summary>
        /// <param name="message">Message in string.Format() format</param>
        /// <param name="args">optional arguments as specified in <paramref name="message"/></param>
        public static void Error(string message, params object[] args)
        {
            Error(string.Format(message, args));
        }

        /// <summary>
        /// Write out Warning type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        public static void Warn(string message)
        {
            try
            {
                ErrLogger.LogWarning(message + "\r\n");
            }
            catch (NullReferenceException e)
            {
            }
        }

        /// <summary>
        /// Write out Warning type Console message with format string and args
        /// </summary>
        /// <param name="message">Message in string.Format() format</param>
        /// <param name="args">optional arguments as specified in <paramref name="message"/></param>
        public static void Warn(string message, params object[] args)
        {
            Warn(string.Format(message, args));
        }

        /// <summary>
        /// Write out Notice type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        public static void Notice(string message)
        {
            try
            {
                ErrLogger.LogNotice(message + "\r\n");
            }
            catch (NullReferenceException e)
            {
            }
        }

        /// <summary>
        /// Write out Notice type Console message with format string and args
        /// </summary>
        /// <param name="message">Message in string.Format() format</param>
        /// <param name="args">optional arguments as specified in <paramref name="message"/></param>
        public static void Notice(string message, params object[] args)
        {
            Notice(string.Format(message, args));
        }

        /// <summary>
        /// Write out Ok type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        /// <remarks>This method is not a supported API at this time.</remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Ok(string message)
        {
            try
            {
                ErrLogger.LogOk(message + "\r\n");
            }
            catch (NullReferenceException e)
            {
            }
        }

        /// <summary>
        /// Write out Ok type Console message with format string and args
        /// </summary>
        /// <param name="message">Message in string.Format() format</param>
        /// <param name="args">optional arguments as specified in <paramref name="message"/></param>
        /// <remarks>This method is not a supported API at this time.</remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Ok(string message, params object[] args)
        {
            Ok(string.Format(message, args));
        }

        /// <summary>
        /// Write out Error type Console message 
        /// </summary>
        /// <param name="msg">custom message to display</param>
        /// <param name="ex">exception of which to include as a string</param>
        public static void Exception(string msg, Exception ex)
        {
            try
            {
                var consolestr = string.Format("Exception:{0} - {1}", msg, ex);
                ErrLogger.LogError(consolestr + "\r\n");
            }
            catch (NullReferenceException e)
            {
            }
        }

        /// <summary>
        /// Write out Info type Console message with string message
        /// </summary>
        /// <param name="message">string message to display</param>
        /// <remarks>This method is not a supported API at this time.</remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Info(string message)
        {
            try
            {
                ErrLogger.LogInfo(message + "\r\n");
            }
            catch (NullReferenceException e)
            {
            }
        }

        /// <summary>
        /// Write out Info type Console message with format string and args
        /// </summary>
        /// <param name="message">Message in string.Format() format</param>
        /// <param name="args">optional arguments as specified in <paramref name="message"/></param>
        /// <remarks>This method is not a supported API at this time.</remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Info(string message, params object[] args)
        {
            Info(string.Format(message, args));
        }

        internal static void InitializeErrorLogClass()
        {
            ErrLogger = new ErrorLogger(true, InitialParametersClass.ApplicationNumber);
        }

        internal static void UpdateApplication()
        {
            if (ErrLogger == null)
                InitializeErrorLogClass();
            ErrLogger.m_appNumber = InitialParametersClass.ApplicationNumber;
        }
    }
}
