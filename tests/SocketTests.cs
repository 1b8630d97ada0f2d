/*
 * Tests TCPClient, TCPServer and UDPServer against plain .NET TcpClient, TcpListener and UdpClient
 * peers on loopback. Each test drives one side through the library and checks bytes, states and
 * status events on the other. Async callbacks release _done, and Wait bounds each step to five
 * seconds. FreePort supplies ports for servers that bind their own, and the secure tests reuse it.
 * Connect retries, so it may dial before a server started on another thread is listening. xUnit
 * makes a new instance per test, so the semaphore starts at zero each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using SimplSharpExample;
using Xunit;

namespace SimplSharpCore.Tests
{
    public class SocketTests
    {
        private const SocketErrorCodes OK = SocketErrorCodes.SOCKET_OK, PENDING = SocketErrorCodes.SOCKET_OPERATION_PENDING;
        private const SocketStatus CONNECTED = SocketStatus.SOCKET_STATUS_CONNECTED, NO_CONNECT = SocketStatus.SOCKET_STATUS_NO_CONNECT;
        private readonly SemaphoreSlim _done = new SemaphoreSlim(0);

        public SocketTests() { TestHost.Start(); }

        private static byte[] Bytes(string text) { return Encoding.ASCII.GetBytes(text); }

        private static string Text(byte[] buffer, int count) { return Encoding.ASCII.GetString(buffer, 0, count); }

        /// <summary>
        /// Binds to port 0, reads which port the system assigned, and releases it again. Callers
        /// bind that port themselves and rely on nothing else taking it in the meantime.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Read(NetworkStream stream, int count)
        {
            // Bounds each read at five seconds, so missing data fails the test instead of hanging.
            // The loop also handles reads that return only part of count.
            stream.ReadTimeout = 5000;
            var buffer = new byte[count];
            int got = 0;
            while (got < count)
                got += stream.Read(buffer, got, count - got);
            return Text(buffer, count);
        }

        private static TcpClient Connect(int port, string from = "127.0.0.1")
        {
            // Binding the local end to from with port 0 makes the connection come from that
            // address. The blocked-address test uses this to appear as 127.0.0.2.
            var client = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0));
            for (int i = 0; ; i++)
            {
                // Up to 51 attempts 100 ms apart (about five seconds in all) cover servers that
                // start listening on another thread after this call begins. The 51st failure is
                // rethrown.
                try { client.Connect(IPAddress.Loopback, port); return client; }
                catch (SocketException) { if (i == 50) throw; Thread.Sleep(100); }
            }
        }

        private void Wait() { Assert.True(_done.Wait(5000)); }

        [Fact]
        public void TcpClientConnectsSendsReceivesAndDisconnects()
        {
            // The listener starts before the client connects, so the connection waits in the
            // backlog until AcceptTcpClient takes it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TCPClient("localhost", ((IPEndPoint)listener.LocalEndpoint).Port, 100);
            var statuses = new List<SocketStatus>();
            // The event may fire on other threads, so the list is locked. The final check expects
            // exactly two connect and disconnect pairs.
            client.SocketStatusChange += (c, s) => { lock (statuses) statuses.Add(s); };

            Assert.Equal(OK, client.ConnectToServer());
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                Assert.Equal(OK, client.SendData(Bytes("ping"), 4));
                Assert.Equal("ping", Read(peer.GetStream(), 4));
                peer.GetStream().Write(Bytes("pong"), 0, 4);
                Assert.Equal(4, client.ReceiveData());
                Assert.Equal("pong", Text(client.IncomingDataBuffer, 4));
                Assert.Equal(OK, client.DisconnectFromServer());
                // A read of 0 on the peer shows that the client's disconnect closed the socket.
                Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
            }

            // The plain client answers an async connect with OK rather than PENDING, and hands the
            // user object "me" to the callback.
            Assert.Equal(OK, client.ConnectToServerAsync((c, o) => { Assert.Equal("me", o); _done.Release(); }, "me"));
            Wait();
            Assert.Equal(CONNECTED, client.ClientStatus);
            // -2 is a count no callback reports, so the final check for 0 proves the last callback
            // ran.
            int count = -2;
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                Assert.Equal(PENDING, client.SendDataAsync(Bytes("abc"), 3, (c, n) => { count = n; _done.Release(); }));
                Wait();
                Assert.Equal(3, count);
                Assert.Equal("abc", Read(peer.GetStream(), 3));
                Assert.Equal(PENDING, client.ReceiveDataAsync((c, n) => { count = n; _done.Release(); }));
                peer.GetStream().Write(Bytes("xy"), 0, 2);
                Wait();
                Assert.Equal(2, count);
                Assert.Equal("xy", Text(client.IncomingDataBuffer, 2));
                // This receive is still pending when the using block disposes peer. The close
                // completes it with 0 bytes and drops the client to NO_CONNECT.
                Assert.Equal(PENDING, client.ReceiveDataAsync((c, n) => { count = n; _done.Release(); }));
            }
            Wait();
            Assert.Equal(0, count);
            Assert.Equal(NO_CONNECT, client.ClientStatus);
            Assert.Equal(new[] { CONNECTED, NO_CONNECT, CONNECTED, NO_CONNECT }, statuses.ToArray());
            listener.Stop();
            client.Dispose();
        }

        [Fact]
        public void TcpClientToAClosedPortOrAnUnknownNameFails()
        {
            // An empty label: the host's resolver refuses it without asking a name server.
            Assert.Equal(SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE, new TCPClient("no..such-host", FreePort(), 10).ConnectToServer());
            // No listener holds the FreePort port, so the connect is refused.
            var client = new TCPClient("127.0.0.1", FreePort(), 10);
            Assert.Equal(SocketErrorCodes.SOCKET_NOT_CONNECTED, client.ConnectToServer());
            // The async connect reports OK at once even though it fails. The callback still runs,
            // and the status stays NO_CONNECT.
            Assert.Equal(OK, client.ConnectToServerAsync(c => _done.Release()));
            Wait();
            Assert.Equal(NO_CONNECT, client.ClientStatus);
            // Sending without a connection returns an error code rather than throwing.
            Assert.Equal(SocketErrorCodes.SOCKET_NOT_CONNECTED, client.SendData(Bytes("x"), 1));
        }

        [Fact]
        public void TcpServerListensAcceptsClientsByIndexAndTalksToEach()
        {
            int port = FreePort();
            // Up to three clients. The assertions below expect each accepted one to take the next
            // index, starting from 1.
            var server = new TCPServer(port, 3);
            var events = new List<string>();
            // Events are recorded as "index status" strings, so their whole order can be checked
            // at the end.
            server.SocketStatusChange += (s, i, st) => { lock (events) events.Add(i + " " + st); };

            uint once = 0;
            // WaitForConnection blocks until a client arrives, so it runs on a task while Connect
            // dials in.
            Task<SocketErrorCodes> listening = Task.Run(() => server.WaitForConnection(out once));
            TcpClient first = Connect(port);
            Assert.True(listening.Wait(5000));
            Assert.Equal(OK, listening.Result);
            // After the blocking wait returns, State is exactly SERVER_CONNECTED, with no
            // listening bit.
            Assert.Equal(ServerState.SERVER_CONNECTED, server.State);

            var indexes = new List<uint>();
            Assert.Equal(PENDING, server.WaitForConnectionAsync((s, i) => { lock (indexes) indexes.Add(i); _done.Release(); }));
            TcpClient second = Connect(port);
            Wait();
            // Keeps accepting until the limit. A callback with index 0 is not counted as a client.
            Assert.Equal(PENDING, server.WaitForConnectionsAlways((s, i) => { if (i != 0) { lock (indexes) indexes.Add(i); _done.Release(); } }));
            TcpClient third = Connect(port);
            Wait();
            // The three waiting styles share one index sequence: 1, 2, 3.
            Assert.Equal(new uint[] { 1, 2, 3 }, new[] { once }.Concat(indexes));
            Assert.Equal(3, server.NumberOfClientsConnected);

            TcpClient[] peers = { first, second, third };
            for (uint i = 1; i <= 3; i++)
            {
                // Indexes start at 1, so client i is peers[i - 1]. "to1" is three bytes and
                // "from1" is five.
                peers[i - 1].GetStream().Write(Bytes("to" + i), 0, 3);
                Assert.Equal(3, server.ReceiveData(i));
                Assert.Equal("to" + i, Text(server.GetIncomingDataBufferForSpecificClient(i), 3));
                Assert.Equal(OK, server.SendData(i, Bytes("from" + i), 5));
                Assert.Equal("from" + i, Read(peers[i - 1].GetStream(), 5));
            }

            Assert.Equal(OK, server.Disconnect(2));
            Assert.Equal(0, second.GetStream().Read(new byte[1], 0, 1));
            Assert.False(server.ClientConnected(2));
            // Once index 2 is freed, a second Disconnect on it is rejected.
            Assert.Equal(SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX, server.Disconnect(2));
            server.DisconnectAll();
            Assert.Equal(0, first.GetStream().Read(new byte[1], 0, 1));
            Assert.Equal(0, third.GetStream().Read(new byte[1], 0, 1));
            Assert.Equal(0, server.NumberOfClientsConnected);
            // After DisconnectAll, the server is neither listening nor connected.
            Assert.Equal(ServerState.SERVER_NOT_LISTENING, server.State);
            // DisconnectAll reports the remaining clients in index order, 1 then 3, after the
            // earlier drop of 2.
            Assert.Equal(new[] { "1 " + CONNECTED, "2 " + CONNECTED, "3 " + CONNECTED, "2 " + NO_CONNECT, "1 " + NO_CONNECT, "3 " + NO_CONNECT }, events);
        }

        [Fact]
        public void TcpServerOnAPortInUseSaysSo()
        {
            // The blocker holds the port on every address, so the server cannot bind it. The error
            // comes back from the call itself rather than through the callback.
            var blocker = new TcpListener(IPAddress.Any, 0);
            blocker.Start();
            var server = new TCPServer(((IPEndPoint)blocker.LocalEndpoint).Port, 1);
            Assert.Equal(SocketErrorCodes.SOCKET_SPECIFIED_PORT_ALREADY_IN_USE, server.WaitForConnectionAsync((s, i) => { }));
            blocker.Stop();
        }

        [Fact]
        public void TcpServerWithUserObjectListensOnceAtATimeAndStopsAtItsLimit()
        {
            int port = FreePort();
            // The checks below show this server stops after a single client, even though the third
            // argument is 100.
            var server = new TCPServer("127.0.0.1", port, 100);
            uint index = 0;
            Assert.Equal(PENDING, server.WaitForConnectionAsync((s, i, o) => { index = i; Assert.Equal("me", o); _done.Release(); }, "me"));
            // Listening is checked as a flag within State.
            Assert.Equal(ServerState.SERVER_LISTENING, server.State & ServerState.SERVER_LISTENING);
            // Only one wait may be pending, so a second call is refused with
            // CONNECTION_IN_PROGRESS.
            Assert.Equal(SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS, server.WaitForConnectionAsync((s, i, o) => { }, "again"));
            using (Connect(port))
            {
                Wait();
                Assert.Equal(1u, index);
                Assert.Equal(SocketErrorCodes.SOCKET_MAX_CONNECTIONS_REACHED, server.WaitForConnectionAsync((s, i, o) => { }, "more"));
                server.DisconnectAll();
            }
        }

        [Fact]
        public void TcpServerDropsClientsFromBlockedAddresses()
        {
            int port = FreePort();
            var server = new TCPServer("0.0.0.0", port, 100);
            // The blocked list is shared host state. The finally clause empties it again so later
            // tests are unaffected.
            Host.Set(@"Crestron\System\BlockedIPAddresses", new[] { "127.0.0.2" });
            try
            {
                Assert.Equal(PENDING, server.WaitForConnectionAsync((s, i) => _done.Release()));
                using (TcpClient blocked = Connect(port, "127.0.0.2"))
                {
                    blocked.GetStream().ReadTimeout = 5000;
                    // The blocked client sees the connection closed: the read returns 0 within the
                    // five-second timeout.
                    Assert.Equal(0, blocked.GetStream().Read(new byte[1], 0, 1));
                }
                using (Connect(port))
                {
                    Wait();
                    // The allowed client holds index 1. So the blocked client never took a slot,
                    // and the pending wait carried on past it.
                    Assert.Equal("127.0.0.1", server.GetAddressServerAcceptedConnectionFromForSpecificClient(1));
                    server.DisconnectAll();
                }
            }
            finally { Host.Set(@"Crestron\System\BlockedIPAddresses", new string[0]); }
        }

        [Fact]
        public void TcpClientTalksToTcpServer()
        {
            int port = FreePort();
            var server = new TCPServer("127.0.0.1", port, 100);
            uint index = 0;
            Assert.Equal(PENDING, server.WaitForConnectionAsync((s, i) => { index = i; _done.Release(); }));
            var client = new TCPClient(new IPEndPoint(IPAddress.Loopback, port), 100);
            Assert.Equal(OK, client.ConnectToServer());
            Wait();
            Assert.Equal(OK, client.SendData(Bytes("hello"), 5));
            int count = 0;
            // The five bytes sent above are already on their way, so this receive completes with
            // count 5.
            Assert.Equal(PENDING, server.ReceiveDataAsync(index, (s, i, n) => { count = n; _done.Release(); }));
            Wait();
            Assert.Equal("hello", Text(server.GetIncomingDataBufferForSpecificClient(index), count));
            Assert.Equal(PENDING, server.SendDataAsync(index, Bytes("world"), 5, (s, i, n) => _done.Release()));
            Wait();
            Assert.Equal(5, client.ReceiveData());
            Assert.Equal("world", Text(client.IncomingDataBuffer, 5));
            Assert.Equal(OK, client.DisconnectFromServer());
            // After the client disconnects, a receive on its index returns 0 and the client count
            // falls to 0.
            Assert.Equal(0, server.ReceiveData(index));
            Assert.Equal(0, server.NumberOfClientsConnected);
            server.Stop();
        }

        [Fact]
        public void TcpClientNamesTheAdapterItConnectedThrough()
        {
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var local = new TCPClient("127.0.0.1", port, 10);
            Assert.Equal(OK, local.ConnectToServer());
            // A connection over loopback reports no particular adapter.
            Assert.Equal(EthernetAdapterType.EthernetUnknownAdapter, local.EthernetAdapter);
            local.Dispose();

            // The first IPv4 address of an interface that is up and not loopback. The listener on
            // all addresses accepts connections there too.
            IPAddress own = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            // Without such an interface, the LAN half of the test is skipped.
            if (own != null)
            {
                var lan = new TCPClient(own.ToString(), port, 10);
                Assert.Equal(OK, lan.ConnectToServer());
                Assert.Equal(EthernetAdapterType.EthernetLANAdapter, lan.EthernetAdapter);
                lan.Dispose();
            }
            listener.Stop();
        }

        [Fact]
        public void UdpServerReceivesRepliesAndSends()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                peer.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                // Port 0 lets the server pick its local port, which PortNumber reports once the
                // server is enabled. The sends below reach the peer at peerPort.
                var server = new UDPServer("127.0.0.1", 0, 100, peerPort);
                Assert.Equal(OK, server.EnableUDPServer());
                var serverEnd = new IPEndPoint(IPAddress.Loopback, server.PortNumber);
                Assert.NotEqual(0, serverEnd.Port);

                peer.Send(Bytes("hi"), 2, serverEnd);
                Assert.Equal(2, server.ReceiveData());
                Assert.Equal("hi", Text(server.IncomingDataBuffer, 2));
                // The sender's address and port are recorded with each datagram received.
                Assert.Equal("127.0.0.1", server.IPAddressLastMessageReceivedFrom);
                Assert.Equal(peerPort, server.IPPortLastMessageReceivedFrom);
                // Both sends below reach the peer, because the last sender and the address and
                // port given to the constructor are the same endpoint here.
                Assert.Equal(OK, server.SendDataEx(Bytes("re"), 2));
                Assert.Equal("re", Encoding.ASCII.GetString(peer.Receive(ref from)));
                Assert.Equal(OK, server.SendData(Bytes("set"), 3));
                Assert.Equal("set", Encoding.ASCII.GetString(peer.Receive(ref from)));

                int count = 0;
                // The async send returns OK rather than PENDING and reports 5 bytes in its
                // callback.
                Assert.Equal(OK, server.SendDataAsync(Bytes("async"), 5, "127.0.0.1", peerPort, (s, n) => { count = n; _done.Release(); }));
                Wait();
                Assert.Equal(5, count);
                Assert.Equal("async", Encoding.ASCII.GetString(peer.Receive(ref from)));
                // This receive is started before the datagram arrives and completes with its
                // length, 3.
                Assert.Equal(PENDING, server.ReceiveDataAsync((s, n, o) => { count = n; _done.Release(); }, null));
                peer.Send(Bytes("yo!"), 3, serverEnd);
                Wait();
                Assert.Equal(3, count);

                Assert.Equal(OK, server.DisableUDPServer());
                Assert.Equal(NO_CONNECT, server.ServerStatus);
                // Once disabled, the server reports NO_CONNECT and ReceiveData returns -1.
                Assert.Equal(-1, server.ReceiveData());
            }
        }

        [Fact]
        public void UdpServerTakesDatagramsOnlyFromItsAddress()
        {
            using (var stranger = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                var server = new UDPServer("127.0.0.2", 0, 100, 9);
                Assert.Equal(OK, server.EnableUDPServer());
                var serverEnd = new IPEndPoint(IPAddress.Loopback, server.PortNumber);
                // The stranger's datagram is sent first. Receiving "yes" next shows it was dropped
                // rather than queued.
                stranger.Send(Bytes("no"), 2, serverEnd);
                peer.Send(Bytes("yes"), 3, serverEnd);
                Assert.Equal(3, server.ReceiveData());
                Assert.Equal("yes", Text(server.IncomingDataBuffer, 3));
                Assert.Equal("127.0.0.2", server.IPAddressLastMessageReceivedFrom);
                server.DisableUDPServer();

                var receiveOnly = new UDPServer("0.0.0.0", 0, 100, 9);
                Assert.Equal(OK, receiveOnly.EnableUDPServer());
                Assert.Equal(SocketErrorCodes.SOCKET_UDP_SERVER_RECEIVE_ONLY, receiveOnly.SendData(Bytes("x"), 1));
                receiveOnly.DisableUDPServer();
            }
        }
    }
}
