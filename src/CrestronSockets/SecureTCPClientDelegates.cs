/*
 * The callback and event signatures of SecureTCPClient. Each one receives the client itself. The
 * Ex variants also carry back the object the caller passed when starting the operation.
 */
namespace Crestron.SimplSharp.CrestronSockets
{
    public delegate void SecureTCPClientSocketStatusChangeEventHandler(SecureTCPClient mySecureTCPClient, SocketStatus clientSocketStatus);
    public delegate void SecureTCPClientConnectCallback(SecureTCPClient mySecureTCPClient);
    /// <summary>
    /// The Ex form passes back the caller's object, letting one routine serve several pending
    /// connects.
    /// </summary>
    public delegate void SecureTCPClientConnectCallbackEx(SecureTCPClient mySecureTCPClient, object userSpecifiedObject);
    public delegate void SecureTCPClientReceiveCallback(SecureTCPClient mySecureTCPClient, int numberOfBytesReceived);
    public delegate void SecureTCPClientReceiveCallbackEx(SecureTCPClient mySecureTCPClient, int numberOfBytesReceived, object userSpecifiedObject);
    public delegate void SecureTCPClientSendCallback(SecureTCPClient mySecureTCPClient, int numberOfBytesSent);
    public delegate void SecureTCPClientSendCallbackEx(SecureTCPClient mySecureTCPClient, int numberOfBytesSent, object userSpecifiedObject);
}
