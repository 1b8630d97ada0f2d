using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Crestron.CrestronSecureSockets;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// The TLS side of a client's socket: the secure connection, its certificate and key, and the
    /// server name to verify.
    /// </summary>
    internal partial class TCPClientSocketForCustomApp
    {
        private bool m_bSkipServerVerification;

        public X509Certificate m_fClientX509Cert;

        public byte[] m_ClientKeyASN1;

        public string RemoteHostNameToVerify { get; set; }

        public SecureTcpClient TCPClientSecureSocket { get; set; }

        public SecureNetworkStream GetSecureTcpClientStream
        {
            get { return TCPClientSecureSocket == null ? null : TCPClientSecureSocket.GetStream(); }
        }

        /// <summary>Connects and negotiates TLS; false if either fails.</summary>
        public bool ConnectTcpSecureServerEx(IPAddress address, int port, bool skipServerVerification, bool reserved)
        {
            StartConnectTcpSecureServerEx(address, port, skipServerVerification, reserved);
            try
            {
                TCPClientSecureSocket.TcpClient.Connect(address, port);
            }
            catch (SocketException)
            {
                return false;
            }
            return EndConnectTcpSecureServerEx();
        }

        /// <summary>Makes the secure connection's socket; the caller connects it, then calls EndConnectTcpSecureServerEx.</summary>
        public bool StartConnectTcpSecureServerEx(IPAddress address, int port, bool skipServerVerification, bool reserved)
        {
            m_bSkipServerVerification = skipServerVerification;
            var options = new SecurityOptions(AuthenticationInterface.GetTlsSslAllowedProtocols())
            {
                Entity = ClientServer.kCrestronSocketClient,
                CertificatePassedIn = m_fClientX509Cert,
                PrivateKeyFromUser = m_ClientKeyASN1,
                RemoteHostName = RemoteHostNameToVerify
            };
            TCPClientSecureSocket = new SecureTcpClient(new TcpClient(address.AddressFamily), options);
            return true;
        }

        /// <summary>Negotiates TLS on the connected socket.</summary>
        public bool EndConnectTcpSecureServerEx()
        {
            return TCPClientSecureSocket.WaitForNegotiationComplete(m_bSkipServerVerification);
        }
    }
}
