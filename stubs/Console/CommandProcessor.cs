/*
 * Stand-in for the host's console command processor: a table of commands by name; a typed
 * line runs the command it names with the rest of the line, and what the command answers
 * is the line's response.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharpInternal;

namespace Crestron.Console
{
    public class CommandProcessor
    {
        private readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        [ThreadStatic] private static StringBuilder _response;

        /// <summary>The host's own commands, answered from its state: name to (arguments to answer).</summary>
        internal static readonly Dictionary<string, Func<string, string>> HostCommands = new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase);

        public bool Add(Command command)
        {
            lock (_commands)
            {
                if (_commands.ContainsKey(command.cmdName))
                    return false;
                _commands.Add(command.cmdName, command);
                return true;
            }
        }

        public bool Remove(string name)
        {
            lock (_commands)
                return _commands.Remove(name);
        }

        /// <summary>Answers a command the running command gives; false when no command runs on this thread.</summary>
        internal static bool Respond(string text)
        {
            if (_response == null)
                return false;
            _response.Append(text);
            return true;
        }

        /// <summary>Runs one typed line and returns what it answered.</summary>
        public string Execute(string line)
        {
            line = line.Trim();
            int space = line.IndexOfAny(new[] { ' ', '\t' });
            string name = space < 0 ? line : line.Substring(0, space);
            string args = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            Command command;
            Func<string, string> hostCommand;
            lock (_commands)
                _commands.TryGetValue(name, out command);
            if (command == null)
                return HostCommands.TryGetValue(name, out hostCommand) ? hostCommand(args) : "Bad or Incomplete Command\r\n";

            StringBuilder outer = _response;
            _response = new StringBuilder();
            try
            {
                var custom = command as CustomCommandWithCallback;
                if (custom != null)
                    custom.function(args);
                else if (command is CommandWithCallback)
                    ((CommandWithCallback)command).callback(0, 0, args);
                return _response.ToString();
            }
            finally
            {
                _response = outer;
            }
        }
    }
}
