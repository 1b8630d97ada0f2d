/*
 * Signatures of the callbacks a TCPServer raises for a client's socket status, connect, receive
 * and send. Each one passes the server and the client's index, and the Ex forms also pass back an
 * object the caller gave when starting the call.
 */
namespace Crestron.SimplSharp.CrestronSockets
{
    public delegate void TCPServerSocketStatusChangeEventHandler(TCPServer myTCPServer, uint clientIndex, SocketStatus serverSocketStatus);
    public delegate void TCPServerClientConnectCallback(TCPServer myTCPServer, uint clientIndex);
    public delegate void TCPServerClientConnectCallbackEx(TCPServer myTCPServer, uint clientIndex, object userSpecifiedObject);
    public delegate void TCPServerReceiveCallback(TCPServer myTCPServer, uint clientIndex, int numberOfBytesReceived);
    public delegate void TCPServerReceiveCallbackEx(TCPServer myTCPServer, uint clientIndex, int numberOfBytesReceived, object userSpecifiedObject);
    public delegate void TCPServerSendCallback(TCPServer myTCPServer, uint clientIndex, int numberOfBytesSent);
    public delegate void TCPServerSendCallbackEx(TCPServer myTCPServer, uint clientIndex, int numberOfBytesSent, object userSpecifiedObject);
}
