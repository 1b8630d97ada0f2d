/*
 * The callback and event signatures of TCPClient, matching the secure client's but taking a
 * TCPClient. The Ex variants return the caller's object from the starting call.
 */
namespace Crestron.SimplSharp.CrestronSockets
{
    public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient myTCPClient, SocketStatus clientSocketStatus);
    public delegate void TCPClientConnectCallback(TCPClient myTCPClient);
    public delegate void TCPClientConnectCallbackEx(TCPClient myTCPClient, object userSpecifiedObject);
    public delegate void TCPClientReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived);
    public delegate void TCPClientReceiveCallbackEx(TCPClient myTCPClient, int numberOfBytesReceived, object userSpecifiedObject);
    public delegate void TCPClientSendCallback(TCPClient myTCPClient, int numberOfBytesSent);
    public delegate void TCPClientSendCallbackEx(TCPClient myTCPClient, int numberOfBytesSent, object userSpecifiedObject);
}
