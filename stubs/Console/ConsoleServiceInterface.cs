/*
 * Stand-in for the host's console service: messages of a running command go back to whoever
 * typed it; log lines go to the remote syslog server that the host's settings name
 * (HKLM\Drivers\Builtin\CRESLOG: LogRemoteSystemServer, LogRemoteSystemPort), over TCP, and the
 * sender reports whether it is connected.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Crestron.Infrastructure;
using Crestron.SimplSharp;

namespace Crestron.Console
{
    public static class ConsoleServiceInterface
    {
        private static readonly object _lock = new object();
        private static TcpClient _syslog;

        public static void SendMessageToConsoleService(string message, CONSOLE_SERVICE_DATA_TYPE type, uint transId, int moreToCome)
        {
            if (!CommandProcessor.Respond(message))
                HostConsole.Write(message);
        }

        public static bool SendLogToConsoleServiceEx(string logMessage)
        {
            lock (_lock)
            {
                try
                {
                    if (_syslog == null || !_syslog.Connected)
                    {
                        string server = HostSettings.Get<string>(@"Drivers\Builtin\CRESLOG", "LogRemoteSystemServer", null);
                        int port = HostSettings.Get(@"Drivers\Builtin\CRESLOG", "LogRemoteSystemPort", 514);
                        if (string.IsNullOrEmpty(server))
                            throw new InvalidOperationException("No remote syslog server is set");
                        _syslog = new TcpClient();
                        _syslog.Connect(server, port);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(logMessage);
                    _syslog.GetStream().Write(bytes, 0, bytes.Length);
                    InitialParametersClass.UpdateRemoteSyslogConnectStatus(true);
                    return true;
                }
                catch (Exception)
                {
                    if (_syslog != null)
                        _syslog.Close();
                    _syslog = null;
                    InitialParametersClass.UpdateRemoteSyslogConnectStatus(false);
                    return false;
                }
            }
        }
    }
}
