/*
 * Exercises SecureTCPClient and SecureTCPServer over TLS on loopback, pairing each with an
 * SslStream peer built from the test certificates. For the client tests, Listen runs a short-lived
 * TLS server on a background task. The server tests dial in directly with TcpClient and SslStream,
 * and Server pulls the "localhost" certificate and key out of server.pem for SecureTCPServer.
 * Async callbacks release the shared _done semaphore, and Wait blocks on it for up to five
 * seconds, so each asynchronous step is confirmed before the next begins. xUnit builds a new
 * instance per test, so every test starts with an empty semaphore and a fresh constructor call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Xunit;
using CrestronCertificate = Crestron.SimplSharp.Cryptography.X509Certificates.X509Certificate;

namespace SimplSharpCore.Tests
{
    /// <summary>Test certificates in certs/: a CA (ca.pem) that signed "localhost" (server.pem) and "Test device" (client.*).</summary>
    public class SecureSocketTests
    {
        private static readonly string Certs = LoopbackServer.Certs;
        private const SocketErrorCodes OK = SocketErrorCodes.SOCKET_OK, PENDING = SocketErrorCodes.SOCKET_OPERATION_PENDING;
        /// <summary>
        /// Counts finished callbacks: each Release is consumed by one Wait, so a callback that
        /// fired twice would let a later Wait pass early.
        /// </summary>
        private readonly SemaphoreSlim _done = new SemaphoreSlim(0);

        public SecureSocketTests()
        {
            TestHost.Start();
            // Runs before every test. The tests below expect a server to be accepted when this CA
            // signed its certificate and its name matches the host the client dials, and to be
            // refused otherwise.
            Environment.SetEnvironmentVariable("DEVICE_CA_FILE", Path.Combine(Certs, "ca.pem"));
        }

        private static byte[] Bytes(string text) { return Encoding.ASCII.GetBytes(text); }

        private static string Text(byte[] buffer, int count) { return Encoding.ASCII.GetString(buffer, 0, count); }

        private static byte[] File(string name) { return System.IO.File.ReadAllBytes(Path.Combine(Certs, name)); }

        /// <summary>server.pem's certificate (DER) or private key (PKCS#1: its PKCS#8 block less the 26-byte header).</summary>
        private static byte[] Server(bool key)
        {
            string pem = System.IO.File.ReadAllText(Path.Combine(Certs, "server.pem"));
            // The pattern captures the Base64 text that follows five dashes and whitespace, which
            // is the body after a BEGIN line. An END line is followed by another dash or by
            // nothing, so it yields no match. Match 0 is therefore the first block and match 1 the
            // second. FromBase64String skips the line breaks inside the body.
            byte[] der = Convert.FromBase64String(Regex.Matches(pem, "-----\\s+([^-]+)")[key ? 1 : 0].Groups[1].Value);
            return key ? der.Skip(26).ToArray() : der;
        }

        /// <summary>
        /// Fails the test if no callback released the semaphore within five seconds, instead of
        /// hanging.
        /// </summary>
        private void Wait() { Assert.True(_done.Wait(5000)); }

        private static string Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            // Read may return fewer bytes than asked, so this keeps filling the rest of the buffer
            // until exactly count bytes have arrived. On the Listen side, the stream's five-second
            // ReadTimeout bounds each read.
            for (int got = 0; got < count; )
                got += stream.Read(buffer, got, count - got);
            return Text(buffer, count);
        }

        /// <summary>A TLS server on loopback with the "Test device" certificate; it runs serve on each accepted stream.</summary>
        private static int Listen(bool askForClientCertificate, Action<SslStream> serve, int connections)
        {
            // Port 0 lets the system pick a free port. Starting the listener here, before the
            // task, means the returned port already accepts connections when the caller dials it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var certificate = new X509Certificate2(Path.Combine(Certs, "client.p12"), "secret");
            Task.Run(() =>
            {
                // Serves exactly the given number of clients one after another, then stops the
                // listener. The validation callback accepts any client certificate, so a test can
                // inspect whatever arrives.
                for (int i = 0; i < connections; i++)
                    using (var ssl = new SslStream(listener.AcceptTcpClient().GetStream(), false, (s, c, ch, e) => true))
                    {
                        ssl.ReadTimeout = 5000;
                        // Only TLS 1.2 is offered, with no revocation check. The second argument
                        // decides whether the client is asked for a certificate.
                        ssl.AuthenticateAsServer(certificate, askForClientCertificate, SslProtocols.Tls12, false);
                        serve(ssl);
                    }
                listener.Stop();
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>True when the peer closes the connection (rather than the read timing out).</summary>
        private static bool ClosedByPeer(Stream stream)
        {
            stream.ReadTimeout = 5000;
            try
            {
                // A read of 0 bytes means the peer closed the connection in an orderly way.
                while (stream.Read(new byte[100], 0, 100) > 0) { }
                return true;
            }
            catch (IOException e)
            {
                // A reset or any other failure also counts as closed. Only a timeout (TimedOut or
                // WouldBlock) means the peer left the connection open.
                var socketError = e.InnerException as SocketException;
                return socketError == null || (socketError.SocketErrorCode != SocketError.TimedOut && socketError.SocketErrorCode != SocketError.WouldBlock);
            }
        }

        [Fact]
        public void SecureClientConnectsSendsReceivesAndDisconnects()
        {
            // The server echoes four bytes in upper case, then writes "more" and "last"
            // separately. Its final one-byte read holds the link open until the client leaves or
            // five seconds pass. Two connections are served: one for the blocking connect and one
            // for the async connect below.
            int port = Listen(false, ssl =>
            {
                string got = Read(ssl, 4);
                ssl.Write(Bytes(got.ToUpperInvariant()));
                ssl.Write(Bytes("more"));
                ssl.Write(Bytes("last"));
                ssl.Read(new byte[1], 0, 1);
            }, 2);
            var client = new SecureTCPClient("127.0.0.1", port, 100);
            Assert.Equal(OK, client.ConnectToServer());
            Assert.Equal(OK, client.SendData(Bytes("ping"), 4));
            Assert.Equal(4, client.ReceiveData());
            Assert.Equal("PING", Text(client.IncomingDataBuffer, 4));
            int count = 0;
            // The check after Wait expects this receive to deliver "more" alone, so the two later
            // writes must arrive apart.
            Assert.Equal(PENDING, client.ReceiveDataAsync((c, n) => { count = n; _done.Release(); }));
            Wait();
            Assert.Equal("more", Text(client.IncomingDataBuffer, count));
            // With clearing off, the next receive keeps the four bytes already held. The check
            // below expects "morelast" across 4 + count bytes, the kept bytes followed by the new
            // ones.
            client.ClearIncomingDataBuffer = false;
            Assert.Equal(PENDING, client.ReceiveDataAsync((c, n, o) => { count = n; Assert.Equal("me", o); _done.Release(); }, 4, "me"));
            Wait();
            Assert.Equal("morelast", Text(client.IncomingDataBuffer, 4 + count));
            Assert.Equal(OK, client.DisconnectFromServer());

            // The secure client reports its async connect as pending. This is the second
            // connection Listen serves.
            Assert.Equal(PENDING, client.ConnectToServerAsync(c => _done.Release()));
            Wait();
            Assert.Equal(SocketStatus.SOCKET_STATUS_CONNECTED, client.ClientStatus);
            // The callback reports the 4 bytes sent, and the server echoes them in upper case as
            // on the first connection.
            Assert.Equal(PENDING, client.SendDataAsync(Bytes("abcd"), 4, (c, n) => { count = n; _done.Release(); }));
            Wait();
            Assert.Equal(4, count);
            Assert.Equal(4, client.ReceiveData());
            Assert.Equal("ABCD", Text(client.IncomingDataBuffer, 4));
            client.Dispose();
        }

        [Fact]
        public void SecureClientRefusesAServerItCannotVerifyOrOneNamedOtherwise()
        {
            var server = new SecureTCPServer(SocketTests.FreePort(), 1);
            Assert.Equal(PENDING, server.WaitForConnectionAsync((s, i) => { }));
            // No certificate was set on this server, so it presents the host's own (CN=Control
            // processor, as a later test checks). The client refuses the handshake and stays not
            // connected.
            var client = new SecureTCPClient("127.0.0.1", server.PortNumber, 100);
            Assert.Equal(SocketErrorCodes.SOCKET_NOT_CONNECTED, client.ConnectToServer());
            Assert.Equal(SocketStatus.SOCKET_STATUS_NO_CONNECT, client.ClientStatus);
            server.DisconnectAll();

            // A certificate from a trusted CA, but for another name ("Test device").
            var wrongName = new SecureTCPClient("localhost", Listen(false, ssl => { }, 1), 100);
            Assert.Equal(SocketErrorCodes.SOCKET_NOT_CONNECTED, wrongName.ConnectToServer());
        }

        [Fact]
        public void SecureClientShowsItsCertificateToAServerThatAsks()
        {
            string seen = null;
            // seen is assigned before "k" is written. So once the client has received that byte,
            // the assignment has happened and the check below can read it.
            int port = Listen(true, ssl => { seen = ssl.RemoteCertificate == null ? "none" : ssl.RemoteCertificate.Subject; ssl.Write(Bytes("k")); }, 1);
            var client = new SecureTCPClient("127.0.0.1", port, 100);
            // The client offers this DER certificate with the matching DER key when the server
            // asks. The server's callback accepts any certificate, so only the subject is checked.
            client.SetClientCertificate(new CrestronCertificate(File("client.der")));
            client.SetClientPrivateKey(File("client.key.der"));
            Assert.Equal(OK, client.ConnectToServer());
            Assert.Equal(1, client.ReceiveData());
            Assert.Contains("CN=Test device", seen);
            client.Dispose();
        }

        [Fact]
        public void SecureServerServesItsOwnOrTheHostsCertificate()
        {
            int port = SocketTests.FreePort();
            var server = new SecureTCPServer(port, 2);
            // Installs the "localhost" certificate and its key from server.pem, so a client sees
            // CN=localhost.
            server.SetServerCertificate(new CrestronCertificate(Server(false)));
            server.SetServerPrivateKey(Server(true));
            // Only nonzero indexes count as a connection here; a callback with index 0 releases
            // nothing.
            Assert.Equal(PENDING, server.WaitForConnectionsAlways((s, i) => { if (i != 0) _done.Release(); }));

            using (var junk = new TcpClient("127.0.0.1", port))
            {
                // Eleven bytes of plain text instead of a TLS hello. The server must drop the
                // link, and the count below shows it never took a client slot.
                junk.GetStream().Write(Bytes("not tls\r\n\r\n"), 0, 11);
                Assert.True(ClosedByPeer(junk.GetStream()));
            }
            Assert.Equal(0, server.NumberOfClientsConnected);

            using (var tcp = new TcpClient("127.0.0.1", port))
            using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true))
            {
                ssl.AuthenticateAsClient("localhost");
                // The accept callback must have run before index 1 is used below.
                Wait();
                Assert.Equal("CN=localhost", ssl.RemoteCertificate.Subject);
                ssl.Write(Bytes("hello"));
                Assert.Equal(5, server.ReceiveData(1));
                Assert.Equal("hello", Text(server.GetIncomingDataBufferForSpecificClient(1), 5));
                Assert.Equal(OK, server.SendData(1, Bytes("world"), 5));
                Assert.Equal("world", Read(ssl, 5));
                // Disconnecting index 1 from the server side must close the TLS stream.
                // ClosedByPeer tells that apart from a read timeout.
                Assert.Equal(OK, server.Disconnect(1));
                Assert.True(ClosedByPeer(ssl));
            }
            server.DisconnectAll();

            // Without SetServerCertificate, this server falls back to the host certificate, whose
            // subject is CN=Control processor.
            var plain = new SecureTCPServer(SocketTests.FreePort(), 1);
            Assert.Equal(PENDING, plain.WaitForConnectionAsync((s, i, o) => _done.Release(), null));
            // State is tested as flags: the listening bit must be set, whatever other bits are
            // set.
            Assert.Equal(ServerState.SERVER_LISTENING, plain.State & ServerState.SERVER_LISTENING);
            using (var tcp = new TcpClient("127.0.0.1", plain.PortNumber))
            using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true))
            {
                ssl.AuthenticateAsClient("localhost");
                Assert.Equal("CN=Control processor", ssl.RemoteCertificate.Subject);
                Wait();
            }
            plain.DisconnectAll();
        }

        [Fact]
        public void SecureClientTalksToSecureServer()
        {
            int port = SocketTests.FreePort();
            var server = new SecureTCPServer(port, 1);
            server.SetServerCertificate(new CrestronCertificate(Server(false)));
            server.SetServerPrivateKey(Server(true));
            uint index = 0;
            Assert.Equal(PENDING, server.WaitForConnectionAsync((s, i) => { index = i; _done.Release(); }));
            // Dialing "localhost" matches the server's CN=localhost, and the test CA signed it. So
            // this verified connect succeeds where the connects in the refusal test fail.
            var client = new SecureTCPClient("localhost", port, 100);
            Assert.Equal(OK, client.ConnectToServer());
            Wait();
            Assert.Equal(OK, client.SendData(Bytes("hi"), 2));
            Assert.Equal(2, server.ReceiveData(index));
            // With clearing off and 2 passed below, the earlier "hi" stays in place and "!!"
            // follows it, giving "hi!!" over four bytes.
            server.ClearIncomingDataBuffer = false;
            Assert.Equal(PENDING, server.ReceiveDataAsync(index, (s, i, n, o) => _done.Release(), 2, null));
            Assert.Equal(OK, client.SendData(Bytes("!!"), 2));
            Wait();
            Assert.Equal("hi!!", Text(server.GetIncomingDataBufferForSpecificClient(index), 4));
            Assert.Equal(OK, server.SendData(index, Bytes("yo"), 2));
            Assert.Equal(2, client.ReceiveData());
            Assert.Equal("yo", Text(client.IncomingDataBuffer, 2));
            Assert.Equal(OK, client.DisconnectFromServer());

            // A link that goes and comes back frees the client's index for the next connection.
            server.HandleLinkLoss();
            server.HandleLinkUp();
            Assert.Equal(PENDING, server.WaitForConnectionAsync((s, i) => { index = i; _done.Release(); }));
            Assert.Equal(OK, client.ConnectToServer());
            Wait();
            // The server takes only one client, so getting index 1 again shows the earlier slot
            // was released.
            Assert.Equal(1u, index);
            // Runs DisconnectAll while capturing error output, which must contain no exception
            // text.
            Assert.DoesNotContain("Exception", TestHost.Capture(server.DisconnectAll, err: true));
        }
    }
}
