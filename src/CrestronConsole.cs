/*
 * Forwards console printing, console-command registration, command responses and control-system
 * command sending to one ICrestronConsole backend that InitializeConsole installs. Until a backend
 * is installed, every facade member quietly does nothing or returns false.
 * CrestronConsoleSupportClass is a backend built from two delegates. Printing goes through the
 * print delegate, with PrintLine appending the environment newline. Command sending adds CR LF to
 * the command and passes it, with a timeout and a StringBuilder for the reply, to the
 * console-access delegate. The timed overloads require IsPlatformMercuryDGE to be true, and
 * CustomCommandWithCallback attaches a callback to a console Command.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Permissions;
using Crestron.Console;
using Crestron.SimplSharpInternal;

namespace Crestron.SimplSharp
{
	/// <summary>
	/// Class Used to Access the Console
	/// </summary>
	public static class CrestronConsole
	{
        /// <summary>
        /// The single backend behind every public member. It is null until InitializeConsole runs,
        /// and while null the void members return early and the bool members return false.
        /// </summary>
        private static ICrestronConsole _consoleAccessObject;

        /// <summary>
        /// Replaces any earlier backend, and passing null puts the facade back into its silent
        /// state. Calls made before this point are dropped, not queued.
        /// </summary>
        internal static void InitializeConsole(ICrestronConsole ConsoleIn)
        {
            _consoleAccessObject = ConsoleIn;
        }

        /// <summary>
        /// Just Print
        /// </summary>
        public static void Print(string message)
        {
            // Only NullReferenceException is swallowed. Other exceptions reach the caller, such as
            // the NotSupportedException or FormatException that CrestronConsoleSupportClass can
            // throw.
            try
            {
                if (_consoleAccessObject == null) return;
                _consoleAccessObject.Print(message);
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// Print with formatting
        /// </summary>
        public static void Print(string message, params object[] args)
        {
            // Formatting is left to the backend, so a placeholder index beyond args, for example
            // "{1}" with one argument, raises an exception that is not caught here.
            try
            {
                if (_consoleAccessObject == null) return;
                _consoleAccessObject.Print(message, args);
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// The backend appends the line terminator, so message should not end with one.
        /// </summary>
        public static void PrintLine(string message)
        {
            try 
            {
                if (_consoleAccessObject == null) return;
                _consoleAccessObject.PrintLine(message);
            }
            catch (NullReferenceException) { }
        }

        public static void PrintLine(string message, params object[] args)
        {
            try
            {
                if (_consoleAccessObject == null) return;
                _consoleAccessObject.PrintLine(message, args);
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// False comes back both when no backend is installed and when a NullReferenceException
        /// occurs, so the result alone does not tell the cause.
        /// </summary>
        public static bool RemoveConsoleCommand(string userCmdName)
        {
            try {
                if (_consoleAccessObject == null) return false;
                return _consoleAccessObject.RemoveConsoleCommand(userCmdName);
            }
            catch (NullReferenceException) { return false; }
        }

        /// <summary>
        /// bIsCommandHidden is passed to the backend unchanged. The other overload leaves the
        /// hidden flag to the backend's own default.
        /// </summary>
        public static bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess, bool bIsCommandHidden)
        {
            try {
                if (_consoleAccessObject == null)
                    return false;
                return _consoleAccessObject.AddNewConsoleCommand(userFunction, userCmdName, userCmdHelp, userAccess, bIsCommandHidden);
            }
            catch (NullReferenceException) { return false; }
        }

        public static bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess)
        {
            try {
                if (_consoleAccessObject == null) return false;
                return _consoleAccessObject.AddNewConsoleCommand(userFunction, userCmdName, userCmdHelp, userAccess);
            }
            catch (NullReferenceException) { return false; }
        }

        /// <summary>
        /// Sends a reply to an invoked console command. The support class backend throws
        /// NotSupportedException here, and that exception passes through.
        /// </summary>
        public static void ConsoleCommandResponse(string message)
        {
            try
            {
                if (_consoleAccessObject == null) return;
                _consoleAccessObject.ConsoleCommandResponse(message);
            }
            catch (NullReferenceException) { }
        }

        public static void ConsoleCommandResponse(string message, params object[] args)
        {
            try
            {
                if (_consoleAccessObject == null) return;
                _consoleAccessObject.ConsoleCommandResponse(message, args);
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// Reports false when no backend is installed. The support class backend returns false in
        /// every case.
        /// </summary>
        public static bool ConsoleRegistered
        {
            get
            {
                try
                {
                    if (_consoleAccessObject == null) return false;
                    return _consoleAccessObject.ConsoleRegistered;
                }
                catch (NullReferenceException) { return false; }
            }
        }

        public static bool SendControlSystemCommand(string commandToSend, ref string pResponse)
        {
            try
            {
                if (_consoleAccessObject == null) return false;
                return _consoleAccessObject.SendControlSystemCommand(commandToSend, ref pResponse);
            }
            catch (NullReferenceException) { return false; }
        }

        /// <summary>
        /// The out parameter is set to null first, so it is defined on every return, including the
        /// early false and the caught exception.
        /// </summary>
        public static bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse)
        {
            pResponse = null;
            try
            {
                if (_consoleAccessObject == null) return false;
                return _consoleAccessObject.SendControlSystemCommand(commandToSend, out pResponse);
            }
            catch (NullReferenceException) { return false; }
        }

        /// <summary>
        /// The backend check comes before the platform check, so an uninitialized facade returns
        /// false. On other platforms it throws NotSupportedException, which the catch below does
        /// not handle.
        /// </summary>
        public static bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse, uint timeOutInMsec)
        {
            pResponse = null;
            try
            {
                if (_consoleAccessObject == null) return false;
                if (InitialParametersClass.IsPlatformMercuryDGE())
                    return _consoleAccessObject.SendControlSystemCommand(commandToSend, out pResponse, timeOutInMsec);
                throw new NotSupportedException();
            }
            catch (NullReferenceException) { return false; }
        }

        /// <summary>
        /// Same order as the overload above. When false is returned, pResponse keeps the value the
        /// caller passed in.
        /// </summary>
        public static bool SendControlSystemCommand(string commandToSend, ref string pResponse, uint timeOutInMsec)
        {
            try
            {
                if (_consoleAccessObject == null) return false;
                if (InitialParametersClass.IsPlatformMercuryDGE())
                    return _consoleAccessObject.SendControlSystemCommand(commandToSend, ref pResponse, timeOutInMsec);
                throw new NotSupportedException();
            }
            catch (NullReferenceException) { return false; }
        }
    }

    /// <summary>
    /// Backend that prints through a delegate and sends control-system commands through an optional
    /// second delegate. Command registration and command responses are not supported and throw.
    /// </summary>
    internal class CrestronConsoleSupportClass : ICrestronConsole
    {
        /// <summary>
        /// Timeout handed to the console delegate by the overloads that take none from the caller.
        /// </summary>
        private const int CONSOLE_SERVICE_MAX_COMMAND_RESPONSE_TIMEOUT = 100000;

        private CrestronPrintDelegate PrintingFunction;
        private CrestronSimplSharpConsoleAccessDelegate consoleFunction;

        /// <summary>
        /// Leaves consoleFunction null, so every SendControlSystemCommand overload throws
        /// NotSupportedException for this instance.
        /// </summary>
        internal CrestronConsoleSupportClass(CrestronPrintDelegate printDelegateParameter)
        {
            PrintingFunction = printDelegateParameter;
        }

        internal CrestronConsoleSupportClass(CrestronPrintDelegate printDelegate, CrestronSimplSharpConsoleAccessDelegate consoleAccessDelegate)
        {
            PrintingFunction = printDelegate;
            consoleFunction = consoleAccessDelegate;
        }
        
        public void Print(string message)
        {
            PrintingFunction(message);
        }

        public void Print(string message, params object[] args)
        {
            // string.Format throws FormatException when a placeholder refers past the end of args.
            string text = string.Format(message, args);
            PrintingFunction(text);
        }

        public void PrintLine(string message)
        {
            // For example, "ok" is passed on as "ok" followed by CrestronEnvironment.NewLine in a
            // single delegate call.
            string line = message + CrestronEnvironment.NewLine;
            PrintingFunction(line);
        }

        public void PrintLine(string message, params object[] args)
        {
            string line = string.Format(message, args);
            line += CrestronEnvironment.NewLine;
            PrintingFunction(line);
        }

        /// <summary>
        /// The facade does not catch this, so callers of CrestronConsole.RemoveConsoleCommand see
        /// the exception.
        /// </summary>
        public bool RemoveConsoleCommand(string userCmdName)
        {
            throw new NotSupportedException();
        }

        public bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess)
        {
            throw new NotSupportedException();
        }

        public bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction userFunction, string userCmdName, string userCmdHelp, ConsoleAccessLevelEnum userAccess, bool bIsCommandHidden)
        {
            throw new NotSupportedException();
        }

        public void ConsoleCommandResponse(string message)
        {
            throw new NotSupportedException();
        }

        public void ConsoleCommandResponse(string message, params object[] args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The command gets CR LF appended, so "ver" is sent as "ver\r\n". success becomes true as
        /// soon as the delegate returns without throwing.
        /// </summary>
        public bool SendControlSystemCommand(string commandToSend, ref string pResponse)
        {
            bool success = false;

            try
            {
                if (consoleFunction != null)
                {
                	//StringBuilder to hold the response we get from consoleFunction.
                	StringBuilder responseAsStringBuilder = new StringBuilder(256);

					//Setting the response gotten from the callback to a string.
                	consoleFunction(string.Format("{0}\r\n", commandToSend), CONSOLE_SERVICE_MAX_COMMAND_RESPONSE_TIMEOUT, ref responseAsStringBuilder);
					// The builder is passed by ref, so it is read only after the call, in case the
					// delegate replaced it.
					pResponse = responseAsStringBuilder.ToString();
                	success = true;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch
            {
                throw;
            }

            return success;
        }

        public bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse)
        {
            bool success = false;
            // If the delegate throws, the caller's variable is left null.
            pResponse = null;

            try
            {
                if (consoleFunction != null)
                {
                    pResponse = new StringBuilder(256);
                    // The caller gets whatever builder the delegate leaves in pResponse, which may
                    // not be the one created above.
                    consoleFunction(string.Format("{0}\r\n", commandToSend), CONSOLE_SERVICE_MAX_COMMAND_RESPONSE_TIMEOUT, ref pResponse);
                    success = true;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch
            {
                throw;
            }

            return success;
        }

#pragma warning disable 108
        /// <summary>
        /// The platform check runs before the delegate check, so other platforms throw even when
        /// consoleFunction is set. The caller's timeOutInMsec is used in place of the constant.
        /// </summary>
        public bool SendControlSystemCommand(string commandToSend, out StringBuilder pResponse, uint timeOutInMsec)
#pragma warning restore 108
        {
            if (!InitialParametersClass.IsPlatformMercuryDGE())
                throw new NotSupportedException();

            pResponse = null;
            bool success = false;

            try
            {
                if (consoleFunction != null)
                {
                    pResponse = new StringBuilder(256);
                    consoleFunction(string.Format("{0}\r\n", commandToSend), timeOutInMsec, ref pResponse);
                    success = true;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch
            {
                throw;
            }

            return success;
        }

#pragma warning disable 108
        /// <summary>
        /// Same flow as the out-StringBuilder variant, but the reply is copied into a string after
        /// the call.
        /// </summary>
        public bool SendControlSystemCommand(string commandToSend, ref string pResponse, uint timeOutInMsec)
#pragma warning restore 108
        {
            if (!InitialParametersClass.IsPlatformMercuryDGE())
                throw new NotSupportedException();

            bool success = false;

            try
            {
                if (consoleFunction != null)
                {
                    //StringBuilder to hold the response we get from consoleFunction.
                    StringBuilder responseAsStringBuilder = new StringBuilder(256);

                    //Setting the response gotten from the callback to a string.
                    consoleFunction(string.Format("{0}\r\n", commandToSend), timeOutInMsec, ref responseAsStringBuilder);
                    pResponse = responseAsStringBuilder.ToString();
                    success = true;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch
            {
                throw;
            }

            return success;
        }

        public bool ConsoleRegistered
        {
            // Returns false whichever delegates were supplied.
            get { return false; }
        }
    }
}

namespace Crestron.SimplSharpInternal
{
    /// <summary>
    /// A console Command that also carries the callback to run. All other constructor arguments go
    /// to the base class unchanged.
    /// </summary>
    internal class CustomCommandWithCallback : Crestron.Console.Command
    {
        public SimplSharpProConsoleCmdFunction function;
        public CustomCommandWithCallback(SimplSharpProConsoleCmdFunction fn, string name, ushort match, uint idx, uint param, string help,
            uint hlpmnu, uint transban, uint feature, uint modes, uint access, Crestron.Console.CommandProcessor proc)
            :base(name, match, idx, param, help, hlpmnu, transban, feature, modes, access, proc)
        {
            function = fn;
        }

        public override string ToString()
        {
            // Shows the command by its cmdName field inherited from Command.
            return cmdName;
        }
    }
}
