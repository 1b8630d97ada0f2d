using System;
using System.Net;
using System.Net.Sockets;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// A client's socket and its network stream.
    /// </summary>
    internal partial class TCPClientSocketForCustomApp : IDisposable
    {
        public Socket TCPClientSocket { get; set; }

        public NetworkStream GetNetworkStream { get; set; }

        /// <summary>Connects a new socket to the server; false if the connection is refused or fails.</summary>
        public bool ConnectTcpServerEx(IPAddress address, int port)
        {
            TCPClientSocket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                TCPClientSocket.Connect(address, port);
            }
            catch (SocketException)
            {
                return false;
            }
            GetNetworkStream = new NetworkStream(TCPClientSocket);
            return true;
        }

        /// <summary>Writes all the bytes; throws if the connection fails.</summary>
        public void Send(byte[] buffer, int offset, int count)
        {
            GetNetworkStream.Write(buffer, offset, count);
        }

        /// <summary>Closes the streams and the sockets, if there are any.</summary>
        public void Disconnect()
        {
            if (GetNetworkStream != null)
                GetNetworkStream.Close();
            if (TCPClientSocket != null)
                TCPClientSocket.Close();
            if (TCPClientSecureSocket != null)
                TCPClientSecureSocket.Close();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
