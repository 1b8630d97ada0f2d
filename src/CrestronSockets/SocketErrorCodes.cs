namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// Results of the socket calls. The numbers are those the servers' documentation gives
    /// (TCPServer.WaitForConnection); OPERATION_PENDING is the -50 of TCPServer.ReceiveDataAsync.
    /// </summary>
    public enum SocketErrorCodes
    {
        SOCKET_OK = 0,
        SOCKET_CONNECTION_IN_PROGRESS = -1,
        SOCKET_MAX_CONNECTIONS_REACHED = -21,
        SOCKET_NOT_ALLOWED_IN_SECURE_MODE = -22,
        SOCKET_NO_HOSTNAME_RESOLVE = -23,
        SOCKET_ADDRESS_NOT_SPECIFIED = -24,
        SOCKET_INVALID_PORT_NUMBER = -25,
        SOCKET_INVALID_ADDRESS_ADAPTER_BINDING = -26,
        SOCKET_SPECIFIED_PORT_ALREADY_IN_USE = -30,
        SOCKET_NOT_CONNECTED = -31,
        SOCKET_OUT_OF_MEMORY = -37,
        SOCKET_BUFFER_NOT_ALLOCATED = -38,
        SOCKET_INVALID_CLIENT_INDEX = -39,
        SOCKET_UDP_SERVER_RECEIVE_ONLY = -40,
        SOCKET_OPERATION_PENDING = -50,
        SOCKET_INVALID_STATE = -55
    }
}
