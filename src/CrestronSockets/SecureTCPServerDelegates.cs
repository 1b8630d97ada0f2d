/*
 * The callback and event signatures of SecureTCPServer. Each receives the server and the client
 * index that picks out which connection the event is about; the Ex variants add the caller's
 * object.
 */
namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// The status is reported per client index, so one handler sees every connection's changes.
    /// </summary>
    public delegate void SecureTCPServerSocketStatusChangeEventHandler(SecureTCPServer mySecureTCPServer, uint clientIndex, SocketStatus serverSocketStatus);
    public delegate void SecureTCPServerClientConnectCallback(SecureTCPServer mySecureTCPServer, uint clientIndex);
    public delegate void SecureTCPServerClientConnectCallbackEx(SecureTCPServer mySecureTCPServer, uint clientIndex, object userSpecifiedObject);
    public delegate void SecureTCPServerReceiveCallback(SecureTCPServer mySecureTCPServer, uint clientIndex, int numberOfBytesReceived);
    public delegate void SecureTCPServerReceiveCallbackEx(SecureTCPServer mySecureTCPServer, uint clientIndex, int numberOfBytesReceived, object userSpecifiedObject);
    public delegate void SecureTCPServerSendCallback(SecureTCPServer mySecureTCPServer, uint clientIndex, int numberOfBytesSent);
    public delegate void SecureTCPServerSendCallbackEx(SecureTCPServer mySecureTCPServer, uint clientIndex, int numberOfBytesSent, object userSpecifiedObject);
}
