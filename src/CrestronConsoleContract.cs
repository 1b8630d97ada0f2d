using System.Text;
using Crestron.SimplSharpInternal;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// What the console handed to the library by its host does.
    /// </summary>
    internal interface ICrestronConsole
    {
        void Print(string message);
        void Print(string message, params object[] args);
        void PrintLine(string message);
        void PrintLine(string message, params object[] args);
        bool RemoveConsoleCommand(string userCmdName);
        bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess);
        bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess, bool bIsCommandHidden);
        void ConsoleCommandResponse(string message);
        void ConsoleCommandResponse(string message, params object[] args);
        bool ConsoleRegistered { get; }
        bool SendControlSystemCommand(string commandToSend, ref string pResponse);
        bool SendControlSystemCommand(string commandToSend, ref string pResponse, uint timeOutInMsec);
        bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse);
        bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse, uint timeOutInMsec);
    }

    /// <summary>
    /// Who may run a console command.
    /// </summary>
    public enum ConsoleAccessLevelEnum
    {
        AccessOperator,
        AccessProgrammer,
        AccessAdministrator
    }
}

namespace Crestron.SimplSharpInternal
{
    /// <summary>
    /// A program's console command; it gets the text typed after the command's name.
    /// </summary>
    public delegate void SimplSharpProConsoleCmdFunction(string cmdParameters);
}
