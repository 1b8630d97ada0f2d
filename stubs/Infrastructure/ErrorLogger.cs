/*
 * Stand-in for the host's error log and its logger: each entry is one line on standard
 * error, with its level and the program number.
 */
using System;

namespace Crestron.Infrastructure
{
    public class ErrorLogger
    {
        public uint m_appNumber;

        public ErrorLogger(bool toConsole, uint appNumber)
        {
            m_appNumber = appNumber;
        }

        private void Log(string level, string message)
        {
            System.Console.Error.Write(string.Format("{0}: App {1:00} # {2} # {3}", level, m_appNumber, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message));
        }

        public void LogError(string message) { Log("Error", message); }
        public void LogWarning(string message) { Log("Warning", message); }
        public void LogNotice(string message) { Log("Notice", message); }
        public void LogOk(string message) { Log("Ok", message); }
        public void LogInfo(string message) { Log("Info", message); }
    }

    public static class Logger
    {
        private static void Log(string level, string message)
        {
            System.Console.Error.WriteLine(string.Format("{0}: {1}", level, message.TrimEnd()));
        }

        public static void Error(string message) { Log("Error", message); }
        public static void Error(string format, params object[] args) { Log("Error", string.Format(format, args)); }
        public static void Warn(string message) { Log("Warning", message); }
        public static void Notice(string message) { Log("Notice", message); }
        public static void Info(string message) { Log("Info", message); }
        public static void Debug(string format, params object[] args) { Log("Debug", string.Format(format, args)); }
        public static void Exception(string message, Exception e) { Log("Error", message + " " + e); }
    }
}
