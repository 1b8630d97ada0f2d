using System;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// What a server is doing: listening, connected to clients, or both.
    /// </summary>
    [Flags]
    public enum ServerState
    {
        SERVER_NOT_LISTENING = 1,
        SERVER_LISTENING = 2,
        SERVER_CONNECTED = 4
    }
}
