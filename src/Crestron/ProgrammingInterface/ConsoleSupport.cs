/*
 * Registers one console command that lists external module information, in a SIMPL+ form that
 * streams its reply to the console service in chunks and a SIMPL# Pro form that writes through
 * CrestronConsole. Both handlers route into ListExternalModulesFunction, which picks help text, a
 * no-modules message or the delegate's text.
 */
using System;
using Crestron.Console;
using Crestron.SimplSharp;
using Crestron.SimplSharpInternal;

namespace Crestron.ProgrammingInterface
{
    internal static class ConsoleSupport
    {
        private const string listModulesCmdName = @"LISTEXTERNALMODules";
        private const string listModulesCmdHelp = @"List information for python modules loaded under this program instance.";

#pragma warning disable 649
        internal static Func<string, string> ListPythonModuleInformation;
#pragma warning restore 649

        /// <summary>
        /// Post-incrementing the ref counter gives this command the caller's current number and
        /// leaves the counter one higher for the next command registered.
        /// </summary>
        internal static CommandWithCallback[] GetSimplPlusCommands(ref uint numOfCommands, CommandProcessor cmdProcessor)
        {
            var commandList = new[]
            {
                new CommandWithCallback((ListExternalModulesSimplPlus), listModulesCmdName, (ushort)15, numOfCommands++, 0,
                listModulesCmdHelp, 256, 0, 0, 0, (uint)CommandTypeE.eCommandHasCallback, cmdProcessor)
            };
            return commandList;
        }

        internal static CustomCommandWithCallback[] GetSimplSharpProCommands(ref uint numOfCommands, CommandProcessor cmdProcessor)
        {
            var commandList = new[]
            {
                new CustomCommandWithCallback((ListExternalModules), listModulesCmdName, (ushort)15, numOfCommands++, 0,
                listModulesCmdHelp, 256, 0, 0, 0, (uint)CommandTypeE.eCommandHasCallback, cmdProcessor)
            };
            return commandList;
        }

        internal static void ListExternalModulesSimplPlus(uint parameter, uint transId, string cmd)
        {
            ListExternalModulesFunction(cmd, (response) =>
            {
                const int chunkLength = 1590;
                int i = 0;
                // Sends full 1590-character chunks while more than one chunk remains; for a
                // 3200-character reply that is chunks at 0 and 1590, then the last 20 characters
                // from 3180 below.
                while (i + chunkLength < response.Length)
                {
                    ConsoleServiceInterface.SendMessageToConsoleService(response.Substring(i, chunkLength), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_DATA, transId, 1);
                    i += chunkLength;
                }
                // Holds for every i the loop leaves, so an empty reply still sends an empty string
                // and an exact 1590-character reply is sent whole here.
                if (i <= response.Length)
                {
                    ConsoleServiceInterface.SendMessageToConsoleService(response.Substring(i), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_DATA, transId, 1);
                }
            });
            // Sent once the callback returns, ending the reply with a line break.
            ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_DATA, transId, 0);
        }

        internal static void ListExternalModules(string cmd)
        {
            ListExternalModulesFunction(cmd, CrestronConsole.ConsoleCommandResponse);
        }

        internal static void ListExternalModulesFunction(string cmd, Action<string> commandResponseFunction)
        {
            // Any "?" in a non-empty argument string yields the help text instead of module
            // information.
            if (cmd.Length > 0 && cmd.Contains(@"?"))
            {
                commandResponseFunction("LISTEXTERNALMODules[:program#]\r\n");
                commandResponseFunction("\tView the current state of external modules for this program.\r\n");
                commandResponseFunction("\tNo arguments necessary.\r\n");
            }
            else if (ListPythonModuleInformation == null)
            {
                commandResponseFunction("No external sub-systems loaded in this program.\r\n");
            }
            else
            {
                commandResponseFunction(ListPythonModuleInformation(cmd));
            }
        }
    }
}
