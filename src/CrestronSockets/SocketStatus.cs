namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// State of a client, a server's connection or a UDP server.
    /// </summary>
    public enum SocketStatus
    {
        SOCKET_STATUS_NO_CONNECT = 0,
        SOCKET_STATUS_WAITING = 1,
        SOCKET_STATUS_CONNECTED = 2,
        SOCKET_STATUS_CONNECT_FAILED = 3,
        SOCKET_STATUS_LINK_LOST = 4,
        SOCKET_STATUS_SOCKET_NOT_EXIST = 5
    }
}
