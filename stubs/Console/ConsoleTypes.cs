/*
 * Stand-in for the host's console service types (Crestron.Console): the commands of its
 * command processor and the delegates through which it prints and runs commands.
 */
using System.Text;

namespace Crestron.Console
{
    public delegate void CrestronPrintDelegate(string text);

    public delegate void CrestronSimplSharpConsoleAccessDelegate(string command, uint timeOutInMsec, ref StringBuilder response);

    public delegate void CommandCallback(uint parameter, uint transId, string cmd);

    public enum CONSOLE_SERVICE_DATA_TYPE
    {
        CONSOLE_DATA
    }

    public enum CommandTypeE
    {
        eCommandHasCallback = 1
    }

    /// <summary>
    /// A command of the host's command processor.
    /// </summary>
    public class Command
    {
        public string cmdName;

        public Command(string name, ushort match, uint idx, uint param, string help, uint hlpmnu, uint transban, uint feature, uint modes, uint access, CommandProcessor proc)
        {
            cmdName = name;
        }
    }

    public class CommandWithCallback : Command
    {
        public CommandCallback callback;

        public CommandWithCallback(CommandCallback fn, string name, ushort match, uint idx, uint param, string help, uint hlpmnu, uint transban, uint feature, uint modes, uint access, CommandProcessor proc)
            : base(name, match, idx, param, help, hlpmnu, transban, feature, modes, access, proc)
        {
            callback = fn;
        }
    }
}
