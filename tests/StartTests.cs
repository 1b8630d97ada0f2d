/*
 * Tests the console, error log, remote syslog and program-parameter parts of the library after
 * TestHost.Start has started it as program 1. Each test calls the public static API and checks
 * what reaches standard output, standard error or a loopback TCP listener. Console lines go in
 * through Host.Type, and TestHost.Capture collects what they print. Registered commands, host
 * settings and the swapped Console streams are shared by the whole process, which is why the
 * assembly turns off parallel test runs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Crestron.SimplSharp;
using SimplSharpExample;
using Xunit;

namespace SimplSharpCore.Tests
{
    public class StartTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestHost.Start runs before each test
        /// body.
        /// </summary>
        public StartTests() { TestHost.Start(); }

        [Fact]
        public void ConsolePrintsRunsCommandsAndAnswers()
        {
            // PrintLine formats like string.Format and adds "\r\n", while Print adds no line end,
            // so "c 2" and "d" run together as "c 2d".
            Assert.Equal("a 1\r\nb\r\nc 2d", TestHost.Capture(() =>
            {
                CrestronConsole.PrintLine("a {0}", 1);
                CrestronConsole.PrintLine("b");
                CrestronConsole.Print("c {0}", 2);
                CrestronConsole.Print("d");
            }));

            string got = null;
            // The handler records the raw argument text and answers through
            // ConsoleCommandResponse. When the command is typed, that answer is printed. When it
            // is sent with SendControlSystemCommand, the answer comes back through the ref string
            // instead.
            Assert.True(CrestronConsole.AddNewConsoleCommand(args => { got = args; CrestronConsole.ConsoleCommandResponse("echo {0}\r\n", args); },
                "ECHOTEST", "echoes", ConsoleAccessLevelEnum.AccessOperator));
            // A second registration that differs only in case returns false, so command names
            // match without regard to case and the first handler stays in place.
            Assert.False(CrestronConsole.AddNewConsoleCommand(args => { }, "echotest", "again", ConsoleAccessLevelEnum.AccessOperator));
            // Typing the lower-case name runs the command registered in upper case, and the
            // handler receives only the text after the name, "x y".
            Assert.Equal("echo x y\r\n", TestHost.Capture(() => Host.Type("echotest x y")));
            Assert.Equal("x y", got);

            string response = null;
            // The handler's response text arrives in response rather than on the console, and the
            // call returns true.
            Assert.True(CrestronConsole.SendControlSystemCommand("ECHOTEST z", ref response));
            Assert.Equal("echo z\r\n", response);
            Assert.True(CrestronConsole.RemoveConsoleCommand("ECHOTEST"));
            // Once the command is removed, typing its name prints a message beginning with "Bad"
            // instead of running the old handler.
            Assert.StartsWith("Bad", TestHost.Capture(() => Host.Type("ECHOTEST x")));

            Assert.Equal("No external sub-systems loaded in this program.\r\n", TestHost.Capture(() => Host.Type("LISTEXTERNALMODULES")));
            // A trailing "?" asks a built-in command for its help text, and the name is matched in
            // lower case here too.
            Assert.Contains("No arguments necessary", TestHost.Capture(() => Host.Type("listexternalmodules ?")));
            // The overload with a third argument throws NotSupportedException for this built-in
            // command, while the two-argument form above succeeds.
            Assert.Throws<NotSupportedException>(() => CrestronConsole.SendControlSystemCommand("LISTEXTERNALMODULES", ref response, 100));
        }

        [Fact]
        public void ErrorLogReachesTheHostWithTheProgramNumber()
        {
            // err: true swaps Console.Error, because ErrorLog writes to standard error rather than
            // standard output.
            string log = TestHost.Capture(() =>
            {
                ErrorLog.Error("e {0}", 1);
                ErrorLog.Warn("w");
                ErrorLog.Notice("n");
                ErrorLog.Ok("o");
                ErrorLog.Info("i");
                ErrorLog.Exception("x", new InvalidOperationException("bad"));
            }, err: true);
            // Each severity starts its entry with "Level: App 01", the program number from
            // Start(1) written with two digits. For Error, the formatted text follows a second "#
            // " and ends with "\r\n".
            Assert.Contains("Error: App 01 #", log);
            Assert.Contains("# e 1\r\n", log);
            Assert.Contains("Warning: App 01", log);
            Assert.Contains("Notice: App 01", log);
            Assert.Contains("Ok: App 01", log);
            Assert.Contains("Info: App 01", log);
            // Exception writes its message, then " - ", then the exception's ToString, which
            // begins with the type name and its message.
            Assert.Contains("Exception:x - System.InvalidOperationException: bad", log);
        }

        [Fact]
        public void RemoteSyslogDeliversWhenEnabledOnly()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // when the settings are written.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // These three settings point remote syslog at the listener. It starts disabled so
                // the test can first check that nothing is sent.
                Host.Set(@"Drivers\Builtin\CRESLOG\LogRemoteSystemServer", "127.0.0.1");
                Host.Set(@"Drivers\Builtin\CRESLOG\LogRemoteSystemPort", ((IPEndPoint)listener.LocalEndpoint).Port);
                Host.Set(@"Drivers\Builtin\CRESLOG\LogRemoteSystemEnable", 0);
                // The test calls UpdateRemoteSysLogStatus after each settings change and before it
                // reads Enabled.
                InitialParametersClass.UpdateRemoteSysLogStatus();
                Assert.False(RemoteSysLogging.Enabled);
                // While disabled, each log call returns false and no connection reaches the
                // listener.
                Assert.False(RemoteSysLogging.Error("not sent"));
                Assert.False(listener.Pending());

                Host.Set(@"Drivers\Builtin\CRESLOG\LogRemoteSystemEnable", 1);
                InitialParametersClass.UpdateRemoteSysLogStatus();
                Assert.True(RemoteSysLogging.Enabled);
                // While enabled, each of the five calls returns true, and Connected is true once
                // they have been made.
                Assert.True(RemoteSysLogging.Error("e {0}", 1));
                Assert.True(RemoteSysLogging.Warn("w"));
                Assert.True(RemoteSysLogging.Notice("n"));
                Assert.True(RemoteSysLogging.Ok("o"));
                Assert.True(RemoteSysLogging.Info("i"));
                Assert.True(RemoteSysLogging.Connected);

                using (var client = listener.AcceptTcpClient())
                {
                    var text = new StringBuilder();
                    var buffer = new byte[4096];
                    // The five-second ReceiveTimeout makes Read throw instead of hanging if the
                    // expected text never arrives.
                    client.ReceiveTimeout = 5000;
                    // TCP may split or join the writes, so chunks are appended until the text of
                    // the last call, "Info: ", has arrived.
                    while (!text.ToString().Contains("Info: "))
                        text.Append(Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length)));
                    // Each entry has the form "Level: [App01] # yyyy-MM-dd HH:mm:ss # message" and
                    // is ended by "\r\n", so the five calls give five lines in call order.
                    string[] lines = text.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    Assert.Matches(@"^Error: \[App01\] # \d{4}-\d\d-\d\d \d\d:\d\d:\d\d # e 1$", lines[0]);
                    Assert.StartsWith("Warning: [App01] #", lines[1]);
                    Assert.Equal(5, lines.Length);
                }
            }
            finally
            {
                // The cleanup turns remote syslog off again, so later tests in the same process
                // don't try to send to the stopped listener.
                listener.Stop();
                Host.Set(@"Drivers\Builtin\CRESLOG\LogRemoteSystemEnable", 0);
                InitialParametersClass.UpdateRemoteSysLogStatus();
            }
        }

        [Fact]
        public void ProgramFactsReadBackTheSettings()
        {
            // Each value is read back from the settings that TestHost.Start wrote for program 1.
            // The program directory is "simpl/app01" under the host folder.
            Assert.Equal(1u, InitialParametersClass.ApplicationNumber);
            Assert.Equal("Example Program", InitialParametersClass.ProgramIDTag);
            Assert.Equal("Room1", InitialParametersClass.RoomId);
            Assert.Equal("Example Room", InitialParametersClass.RoomName);
            Assert.Equal("2.8004.00000", InitialParametersClass.FirmwareVersion);
            Assert.Equal(System.IO.Path.Combine(Host.Folder, "simpl/app01"), InitialParametersClass.ProgramDirectory.ToString());
            Assert.Equal("CP-SIM", InitialParametersClass.ControllerPromptName);
            Assert.Equal(1, InitialParametersClass.NumberOfEthernetInterfaces);
            Assert.Equal(0u, InitialParametersClass.NumberOfExternalEthernetInterfaces);
            Assert.Equal(1u, InitialParametersClass.NumberOfRemovableDrives);
            Assert.False(InitialParametersClass.IsRouterPresent);
            Assert.Equal(400, InitialParametersClass.ExServiceCipToAppMsgQSize);
            Assert.NotNull(InitialParametersClass.SystemSettings);
            Assert.True(InitialParametersClass.bDoAuditLogPrinting);
            Assert.Equal(IPAddress.Any, InitialParametersClass.AnyAddress);
            // Some parameters are read-only, and each refuses writes with its own exception type:
            // NotSupportedException here and InvalidOperationException for ProgramDirectory.
            Assert.Throws<NotSupportedException>(() => InitialParametersClass.NumberOfExternalEthernetInterfaces = 1);
            Assert.Throws<InvalidOperationException>(() => InitialParametersClass.ProgramDirectory = new StringBuilder("/x"));
        }
    }
}
