namespace Crestron.SimplSharp.CrestronLogger
{
    /// <summary>
    /// Where CrestronLogger writes: the log file on removable media, the console, or both.
    /// The logger's Mode setter accepts the values from RM to CONSOLE_RM; until one is set, the
    /// logger writes to removable media when it is present and to the console otherwise.
    /// </summary>
    public enum LoggerModeEnum
    {
        /// <summary>Log file on removable media.</summary>
        RM = 1,

        /// <summary>Console.</summary>
        CONSOLE,

        /// <summary>Console and the log file on removable media.</summary>
        CONSOLE_RM
    }
}
