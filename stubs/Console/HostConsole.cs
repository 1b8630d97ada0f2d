/*
 * Stand-in for the host's console as it is handed to the library: prints to standard output,
 * keeps the program's commands in the host's command processor (with the library's built-in
 * ones), answers a running command's responses to whoever typed it, and sends control-system
 * commands to the host's command processor.
 */
using System;
using System.Text;
using Crestron.ProgrammingInterface;
using Crestron.SimplSharp;
using Crestron.SimplSharpInternal;

namespace Crestron.Console
{
    internal class HostConsole : ICrestronConsole
    {
        internal readonly CommandProcessor Processor = new CommandProcessor();
        private readonly CrestronConsoleSupportClass _support;
        private uint _numOfCommands;

        internal HostConsole()
        {
            _support = new CrestronConsoleSupportClass(Write, RunControlSystemCommand);
            foreach (var command in ConsoleSupport.GetSimplSharpProCommands(ref _numOfCommands, Processor))
                Processor.Add(command);
        }

        internal static void Write(string text)
        {
            System.Console.Out.Write(text);
            System.Console.Out.Flush();
        }

        private void RunControlSystemCommand(string command, uint timeOutInMsec, ref StringBuilder response)
        {
            response.Append(Processor.Execute(command));
        }

        /// <summary>Runs a line typed at the console and prints its answer.</summary>
        internal void Type(string line)
        {
            if (line.Trim().Length == 0)
                return;
            Write(Processor.Execute(line));
        }

        public void Print(string message) { _support.Print(message); }
        public void Print(string message, params object[] args) { _support.Print(message, args); }
        public void PrintLine(string message) { _support.PrintLine(message); }
        public void PrintLine(string message, params object[] args) { _support.PrintLine(message, args); }

        public bool RemoveConsoleCommand(string userCmdName)
        {
            return Processor.Remove(userCmdName);
        }

        public bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess)
        {
            return AddNewConsoleCommand(userFunction, userCmdName, userCmdHelp, userAccess, false);
        }

        /// <summary>
        /// The bIsCommandHidden argument is ignored here, so a hidden command is added like any
        /// other; in Crestron's console a hidden command is left out of the help listing.
        /// </summary>
        public bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess, bool bIsCommandHidden)
        {
            return Processor.Add(new CustomCommandWithCallback(userFunction, userCmdName, 0, _numOfCommands++, 0, userCmdHelp, 0, 0, 0, 0, (uint)userAccess, Processor));
        }

        public void ConsoleCommandResponse(string message)
        {
            if (!CommandProcessor.Respond(message))
                Write(message);
        }

        public void ConsoleCommandResponse(string message, params object[] args)
        {
            ConsoleCommandResponse(string.Format(message, args));
        }

        public bool ConsoleRegistered { get { return true; } }

        public bool SendControlSystemCommand(string commandToSend, ref string pResponse) { return _support.SendControlSystemCommand(commandToSend, ref pResponse); }
        public bool SendControlSystemCommand(string commandToSend, ref string pResponse, uint timeOutInMsec) { return _support.SendControlSystemCommand(commandToSend, ref pResponse, timeOutInMsec); }
        public bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse) { return _support.SendControlSystemCommand(commandToSend, out pResponse); }
        public bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse, uint timeOutInMsec) { return _support.SendControlSystemCommand(commandToSend, out pResponse, timeOutInMsec); }
    }
}
