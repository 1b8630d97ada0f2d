/*
 * Tests WebSocketClient against an echo server that the tests run themselves on a loopback
 * TcpListener. Serve accepts one client on a background task, answers its upgrade request and
 * sends each frame straight back. Client builds a client whose callbacks push text into _events,
 * and Next takes those texts in arrival order. Blocking calls are checked by their return codes
 * and by Receive, which polls. Asynchronous calls return PENDING, and their results are read from
 * the queue. _request keeps the last handshake so AssertHandshake can check the headers the client
 * sent.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronWebSocketClient;
using Xunit;
using static Crestron.SimplSharp.CrestronWebSocketClient.WebSocketClient.WEBSOCKET_RESULT_CODES;
using static Crestron.SimplSharp.CrestronWebSocketClient.WebSocketClient.WEBSOCKET_PACKET_TYPES;

namespace SimplSharpCore.Tests
{
    /// <summary>Against a small RFC 6455 echo server on loopback; wss uses certs/client.p12, whose test CA the system does not trust.</summary>
    public class WebSocketTests
    {
        /// <summary>
        /// Port 0 gives each test instance a free port. The listener is started in the constructor,
        /// and one test stops it to get a refused connection.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Callbacks run on other threads and add to this queue. The test thread waits on it in
        /// Next.
        /// </summary>
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();
        /// <summary>
        /// Serve sets this before it writes the 101 answer, so it is already filled in once a
        /// connect call on the client reports success.
        /// </summary>
        private string _request;

        public WebSocketTests()
        {
            TestHost.Start();
            _listener.Start();
        }

        private int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        private static byte[] Bytes(string text) { return Encoding.ASCII.GetBytes(text); }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked for, so the loop keeps reading until
        /// exactly count bytes are in the buffer.
        /// </summary>
        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int got = 0; got < count; )
                got += stream.Read(buffer, got, count - got);
            return buffer;
        }

        /// <summary>Serves one client: the handshake (over TLS if asked), then echoes messages until the client's close, or closes after the handshake.</summary>
        private Task Serve(bool tls = false, bool closeAtOnce = false)
        {
            // Task.Run lets the server accept and echo while the test thread drives the client.
            return Task.Run(() =>
            {
                using (TcpClient peer = _listener.AcceptTcpClient())
                {
                    Stream stream = peer.GetStream();
                    // With tls, the socket stream is wrapped in an SslStream that presents the
                    // certificate from certs/client.p12, so all later reads and writes are
                    // encrypted.
                    if (tls)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(new X509Certificate2(Path.Combine(LoopbackServer.Certs, "client.p12"), "secret"));
                        stream = ssl;
                    }
                    var head = new StringBuilder();
                    // The request is read one byte at a time up to the blank line, so no frame
                    // bytes after the header are consumed.
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                        head.Append((char)stream.ReadByte());
                    _request = head.ToString();
                    // When a header is missing, Groups[1].Value is an empty string, so an absent
                    // protocol becomes "".
                    string key = Regex.Match(_request, "Sec-WebSocket-Key: (.*)\r\n").Groups[1].Value, protocol = Regex.Match(_request, "Sec-WebSocket-Protocol: (.*)\r\n").Groups[1].Value;
                    // The RFC 6455 accept value is the base64 SHA-1 of the client's key joined to
                    // the fixed GUID. The client checks it against its own key.
                    string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Bytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    // The subprotocol header is echoed only when the client asked for one.
                    byte[] answer = Bytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept +
                        (protocol == "" ? "" : "\r\nSec-WebSocket-Protocol: " + protocol) + "\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                    // The loop ends after it echoes a close frame (opcode 8). closeAtOnce skips
                    // the loop, so the connection is dropped right after the handshake.
                    for (int op = 0; op != 8 && !closeAtOnce; )
                    {
                        // The parser assumes masked client frames with payloads under 126 bytes,
                        // so the low 7 bits of byte 1 are the length and the 4-byte mask follows
                        // at once. For example, a masked "hello" text frame starts 0x81 0x85, and
                        // 0x85 & 127 = 5.
                        byte[] frame = Read(stream, 2), mask = Read(stream, 4), data = Read(stream, frame[1] & 127);
                        // Unmasking XORs byte i with mask[i mod 4], so "hello" is restored byte by
                        // byte.
                        for (int i = 0; i < data.Length; i++)
                            data[i] ^= mask[i & 3];
                        // The opcode is the low 4 bits of byte 0. The tests use 1 for text, 2 for
                        // binary and 8 for close.
                        op = frame[0] & 15;
                        // The reply keeps byte 0 (FIN and opcode) but sends the length without the
                        // mask bit and the data unmasked, as a server frame must be.
                        stream.Write(new[] { frame[0], (byte)data.Length }, 0, 2);
                        stream.Write(data, 0, data.Length);
                    }
                }
            });
        }

        /// <summary>A client whose callbacks only record what they report.</summary>
        private WebSocketClient Client(string url)
        {
            // Every callback returns 0 and only records a line. A receive is recorded as "opcode
            // data error", for example "1 hello WEBSOCKET_CLIENT_SUCCESS", and empty data gives
            // two spaces in a row.
            return new WebSocketClient
            {
                URL = url,
                ConnectionCallBack = error => { _events.Add("connect " + error); return 0; },
                SendCallBack = error => { _events.Add("send " + error); return 0; },
                ReceiveCallBack = (data, length, opcode, error) => { _events.Add((int)opcode + " " + Encoding.ASCII.GetString(data) + " " + error); return 0; },
                DisconnectCallBack = (error, state) => { _events.Add("disconnect " + error + " " + state); return 0; },
            };
        }

        /// <summary>
        /// Waits up to five seconds for the next callback report, and fails the test if none comes.
        /// </summary>
        private string Next()
        {
            string text;
            Assert.True(_events.TryTake(out text, 5000));
            return text;
        }

        /// <summary>
        /// Polls the blocking Receive up to 100 times, 50 ms apart, about five seconds in all. Each
        /// call must return SUCCESS, null data counts as nothing received yet, and the result is
        /// "opcode text".
        /// </summary>
        private static string Receive(WebSocketClient client)
        {
            byte[] data;
            WebSocketClient.WEBSOCKET_PACKET_TYPES opcode;
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
            {
                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.Receive(out data, out opcode));
                if (data != null)
                    return (int)opcode + " " + Encoding.ASCII.GetString(data);
            }
            return null;
        }

        /// <summary>
        /// The request line comes from the URL's path and query, and the other headers from Origin,
        /// Protocol and AddOnHeader.
        /// </summary>
        private void AssertHandshake()
        {
            Assert.Contains("GET /chat?room=1 HTTP/1.1\r\n", _request);
            Assert.Contains("Origin: http://localhost\r\n", _request);
            Assert.Contains("Sec-WebSocket-Protocol: chat\r\n", _request);
            Assert.Contains("X-Test: 1\r\n", _request);
        }

        [Fact]
        public void ConnectsSendsReceivesAndDisconnectsBlocking()
        {
            Task server = Serve();
            using (WebSocketClient client = Client("ws://localhost:" + Port + "/chat?room=1"))
            {
                client.Origin = "http://localhost";
                client.Protocol = "chat";
                // AddOnHeader is set with a trailing "\r\n" and reads back without it. The async
                // test sets it without "\r\n" and still gets "X-Test: 1\r\n" in the request.
                client.AddOnHeader = "X-Test: 1\r\n";
                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.ConnectEx());
                Assert.True(client.Connected);
                Assert.Equal("X-Test: 1", client.AddOnHeader);
                AssertHandshake();
                // A second connect on a client that is already connected is refused with
                // ALREADY_CONNECTED rather than opening another socket.
                Assert.Equal(WEBSOCKET_CLIENT_ALREADY_CONNECTED, client.ConnectEx());

                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.Send(Bytes("hello"), 5, LWS_WS_OPCODE_07__TEXT_FRAME));
                Assert.Equal("1 hello", Receive(client));
                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.Send(Bytes("bin"), 3, LWS_WS_OPCODE_07__BINARY_FRAME));
                Assert.Equal("2 bin", Receive(client));

                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.Disconnect());
                Assert.False(client.Connected);
            }
            // The server task ends only after echoing a close frame, so its finishing within five
            // seconds shows that Disconnect sent a close.
            Assert.True(server.Wait(5000));
        }

        [Fact]
        public void ConnectsSendsReceivesAndDisconnectsAsync()
        {
            Task server = Serve();
            using (WebSocketClient client = Client("ws://127.0.0.1:" + Port + "/chat?room=1"))
            {
                client.Origin = "http://localhost";
                client.Protocol = "chat";
                client.AddOnHeader = "X-Test: 1";
                // ConnectAsyncEx returns PENDING at once, and the outcome arrives through
                // ConnectionCallBack.
                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.ConnectAsyncEx());
                Assert.Equal("connect WEBSOCKET_CLIENT_SUCCESS", Next());
                Assert.True(client.Connected);
                AssertHandshake();

                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.ReceiveAsync());
                // Only one ReceiveAsync can be outstanding. That single call also receives the
                // second echo below without being called again.
                Assert.Equal(WEBSOCKET_CLIENT_ASYNC_READ_CB_ALREADY_SET, client.ReceiveAsync());
                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.SendAsync(Bytes("hello"), 5, LWS_WS_OPCODE_07__TEXT_FRAME));
                // The receive and send callbacks may arrive in either order, so both reports are
                // sorted before comparing. "1 hello..." sorts ahead of "send...".
                Assert.Equal(new[] { "1 hello WEBSOCKET_CLIENT_SUCCESS", "send WEBSOCKET_CLIENT_SUCCESS" }, new[] { Next(), Next() }.OrderBy(each => each));
                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.SendAsync(Bytes("bin"), 3, LWS_WS_OPCODE_07__BINARY_FRAME));
                Assert.Equal(new[] { "2 bin WEBSOCKET_CLIENT_SUCCESS", "send WEBSOCKET_CLIENT_SUCCESS" }, new[] { Next(), Next() }.OrderBy(each => each));

                // The state passed to DisconnectAsync comes back as the second argument of
                // DisconnectCallBack.
                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.DisconnectAsync("mine"));
                Assert.Equal("disconnect WEBSOCKET_CLIENT_SUCCESS mine", Next());
                Assert.False(client.Connected);
            }
            Assert.True(server.Wait(5000));
        }

        [Fact]
        public void WssConnectsWithoutVerifyingAndRefusesAnUntrustedCertificateWhenVerifying()
        {
            // The URL carries no port, so Port is set separately. By default the client verifies
            // the certificate, and because the test CA is untrusted, Connect returns
            // SERVER_CERTIFICATE_FAILED.
            Serve(tls: true);
            using (WebSocketClient client = Client("wss://127.0.0.1/"))
            {
                client.Port = (uint)Port;
                Assert.Equal(WEBSOCKET_CLIENT_SERVER_CERTIFICATE_FAILED, client.Connect());
                Assert.False(client.Connected);
            }

            // A second server task serves the second client, on which verification is turned off
            // so that the TLS handshake succeeds with the same certificate.
            Task server = Serve(tls: true);
            using (WebSocketClient client = Client("wss://127.0.0.1/"))
            {
                client.Port = (uint)Port;
                client.VerifyServerCertificate = false;
                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.ConnectAsync());
                Assert.Equal("connect WEBSOCKET_CLIENT_SUCCESS", Next());
                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.Send(Bytes("secret"), 6, LWS_WS_OPCODE_07__TEXT_FRAME));
                Assert.Equal("1 secret", Receive(client));
                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.Disconnect());
            }
            Assert.True(server.Wait(5000));
        }

        [Fact]
        public void ServerCloseIsReportedAndDisconnects()
        {
            // With closeAtOnce the server drops the socket after the handshake. The pending
            // ReceiveAsync then reports opcode 0, empty data and SOCKET_RECEIVE_ERROR, and the
            // client ends up disconnected.
            Task server = Serve(closeAtOnce: true);
            using (WebSocketClient client = Client("ws://127.0.0.1:" + Port + "/"))
            {
                Assert.Equal(WEBSOCKET_CLIENT_SUCCESS, client.Connect());
                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.ReceiveAsync());
                Assert.Equal("0  WEBSOCKET_CLIENT_SOCKET_RECEIVE_ERROR", Next());
                Assert.False(client.Connected);
                byte[] data;
                WebSocketClient.WEBSOCKET_PACKET_TYPES opcode;
                Assert.Equal(WEBSOCKET_CLIENT_SOCKET_RECEIVE_ERROR, client.Receive(out data, out opcode));
            }
            Assert.True(server.Wait(5000));
        }

        [Fact]
        public void NoServerFailsEveryConnect()
        {
            // The port is saved before Stop, so the URL names a port that nothing is now listening
            // on.
            int port = Port;
            _listener.Stop();
            using (WebSocketClient client = Client("ws://127.0.0.1:" + port + "/"))
            {
                Assert.Equal(WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED, client.Connect());
                Assert.False(client.Connected);
                for (int i = 0; i < 1000; i++)   // many rounds: a refused connect may report before ConnectAsync returns
                {
                    Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.ConnectAsync());
                    Assert.Equal("connect WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED", Next());
                    Assert.False(client.Connected);
                }
            }
        }

        [Fact]
        public void SecondAsyncConnectIsRefusedWhilePending()
        {
            using (WebSocketClient client = Client("ws://127.0.0.1:" + Port + "/"))
            {
                // The first connect waits in the listener backlog because nothing accepts it yet,
                // and a second ConnectAsync meanwhile returns ALREADY_CONNECTED.
                Assert.Equal(WEBSOCKET_CLIENT_PENDING, client.ConnectAsync());
                Assert.Equal(WEBSOCKET_CLIENT_ALREADY_CONNECTED, client.ConnectAsync());
                // The connection is accepted and closed without any answer, so the pending
                // handshake fails with SOCKET_RECEIVE_ERROR through the callback.
                _listener.AcceptTcpClient().Close();
                Assert.Equal("connect WEBSOCKET_CLIENT_SOCKET_RECEIVE_ERROR", Next());
                Assert.False(client.Connected);
            }
        }

        [Fact]
        public void ReceiveAsyncNeedsAConnectionAndADisposedClientRefusesWork()
        {
            // The client is disposed explicitly instead of by using, so the test can call it
            // afterwards. ReceiveAsync without a connection returns ERROR, and any call after
            // Dispose throws ObjectDisposedException.
            WebSocketClient client = Client("ws://127.0.0.1:" + Port + "/");
            Assert.Equal(WEBSOCKET_CLIENT_ERROR, client.ReceiveAsync());
            client.Dispose();
            Assert.Throws<ObjectDisposedException>(() => client.Connect());
        }
    }
}
