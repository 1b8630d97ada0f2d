/*
 * Signatures of a UDPServer's receive and send callbacks, carrying the byte count; the Ex forms
 * add the caller's own object.
 */
namespace Crestron.SimplSharp.CrestronSockets
{
    public delegate void UDPServerReceiveCallback(UDPServer myUDPServer, int numberOfBytesReceived);
    public delegate void UDPServerReceiveCallbackEx(UDPServer myUDPServer, int numberOfBytesReceived, object userSpecifiedObject);
    public delegate void UDPServerSendCallback(UDPServer myUDPServer, int numberOfBytesSent);
    public delegate void UDPServerSendCallbackEx(UDPServer myUDPServer, int numberOfBytesSent, object userSpecifiedObject);
}
