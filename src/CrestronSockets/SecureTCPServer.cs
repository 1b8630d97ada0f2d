/*
 * A secure (SSL) TCP server that accepts up to 64 clients on one port, keeps each accepted
 * connection in a dictionary keyed by a per-server client index, and offers blocking and
 * callback-based accept, send and receive calls on those indices. A connect starts in
 * doPreConnectErrorChecking, which takes the connect lock, validates state, port and address and
 * may open a WAN port mapping. The listener is then built once from the optional certificate and
 * key, and each accepted socket runs the handshake before doPostConnectErrorChecking vets it and
 * registers it. Every status change is mirrored into a shared reporting region by
 * UpdateDSMemoryRegion, under a reporting id that moves from WAITING to CONNECTED to NO_CONNECT.
 * The State flags, the alwaysAccept switch and the connected-socket dictionary are shared by the
 * public calls and the static async callbacks, and Disconnect is the common teardown path that
 * releases timers, ids and port mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crestron.Infrastructure;
using DIRECT_SOCKET_STRUCT = Crestron.Infrastructure.DSMemoryInterface.DIRECT_SOCKET_STRUCT;
using Crestron.CrestronSecureSockets;
using Crestron.SimplSharp; 
using ETHERNET_ADAPTERS = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// One instance owns one listening port, one lazily created listener and the table of clients
    /// accepted on it. Client indices handed to callers come from a pool sized to the client limit.
    /// A separate reporting id per connection is used only for the reporting region.
    /// </summary>
    public class SecureTCPServer
    {
        /// <summary>
        /// Written into the SocketType field of every record this server saves to the reporting
        /// region. Both the waiting and the connected records carry it.
        /// </summary>
        private const uint SocketTypeSslServer = 1001;
        /// <summary>
        /// InterfaceType values for the reporting record. Only CS and LAN2 adapters get their own
        /// value in UpdateDSMemoryRegion; LAN and every other adapter keep InterfaceTypeNone.
        /// </summary>
        private const uint InterfaceTypeNone = 0;
        private const uint InterfaceTypeCs = 1;
        private const uint InterfaceTypeLan2 = 2;

        /// <summary>
        /// The filter address passed to the constructor. It may be a hostname, an IP literal or the
        /// any-address, and the parameterless WaitForConnection and WaitForConnectionAsync
        /// overloads pass it to the connect logic.
        /// </summary>
        private string m_sAddressToAcceptConnectionFrom;
        /// <summary>
        /// Capped at 64 by the main constructor. Once the dictionary count reaches this value,
        /// doPreConnectErrorChecking refuses new waits, and the always-accept callback closes extra
        /// sockets.
        /// </summary>
        private int m_iMaxNumberOfClientSupported;
        private int m_iPortNumber;
        /// <summary>
        /// Counts accepted connections whose wait opened the port mapping on the WAN side.
        /// doPostConnectErrorChecking increments it and Disconnect decrements it. DisconnectAll and
        /// HandleLinkLoss reset it to zero after removing the mapping.
        /// </summary>
        private int m_iOpenedPortsOnWanSide;
        /// <summary>
        /// Per-client send/receive watchdog interval in milliseconds. Zero, the constructor
        /// default, turns the watchdog off: every Reset and Stop of a client timer is guarded by a
        /// nonzero check.
        /// </summary>
        private int m_iSocketSendOrReceiveTimeOutInMs;
        /// <summary>
        /// Size of the IncomingDataPacket array allocated for each accepted client. Reads fill at
        /// most this many bytes minus the offset.
        /// </summary>
        private int m_iIncomingDataBufferSize;
        /// <summary>
        /// Created on the first successful pre-connect check and reused afterwards. Because of
        /// that, a certificate or key set after the first wait call never reaches the listener.
        /// </summary>
        SecureTcpListener2 m_pActiveSecureListener;
        /// <summary>
        /// Keyed by the index from m_InternalSockedIdClass, which is the index returned to callers
        /// and passed to their callbacks. The key is not the reporting id.
        /// </summary>
        private Dictionary<uint, ActiveSocket> ConnectedSocketList;
        /// <summary>
        /// Held while entries are added, removed or enumerated. Single lookups such as TryGetValue
        /// and ContainsKey elsewhere read the dictionary without it.
        /// </summary>
        private CCriticalSection m_pConnectedSocketListCriticalSection;
        /// <summary>
        /// Connect lock. doPreConnectErrorChecking enters it, and the calling wait method leaves it
        /// in its finally block. The exception is SOCKET_CONNECTION_IN_PROGRESS, where the lock was
        /// either never taken or already released. A second wait started while one is being set up
        /// is therefore refused instead of queued.
        /// </summary>
        private CCriticalSection m_oServerConnectLockObject;
        Crestron.SimplSharp.Cryptography.X509Certificates.X509Certificate m_ServerX509Cert;
        byte[] m_fServerKeyASN1;
        /// <summary>
        /// When true, the accept callback re-arms BeginAccept after each connection, and
        /// doPostConnectErrorChecking leaves the LISTENING flag set. Stop clears it, so a pending
        /// accept stops re-arming.
        /// </summary>
        private bool alwaysAccept = false;
        private bool m_bNagle;
        /// <summary>
        /// Subnet masks and addresses of the bound adapter, filled by SetSpecificSubnetMask.
        /// doPostConnectErrorChecking passes them to the adapter check for connections accepted on
        /// the any-address.
        /// </summary>
        private List<CrestronEthernetHelper.IpMaskInfo> netMasks = null;
        private List<IPAddress> ipAddrs = null;

	    /// <summary>
	    /// Loads masks for the given adapter into netMasks. The adapter's IP addresses are fetched
	    /// only when that succeeds, so on failure ipAddrs keeps whatever it held before, null at
	    /// first.
	    /// </summary>
	    private void SetSpecificSubnetMask(ETHERNET_ADAPTERS eWhichAdapter)
         {
             if (CrestronEthernetHelper.GetNetMasksAsUInt64(eWhichAdapter, out netMasks))
             {
                 CrestronEthernetHelper.GetIpAddresses(eWhichAdapter, out ipAddrs);
             }
         }
        
        /// <summary>
        /// Internal binding used for adapter checks. It holds the user's value only when exactly
        /// one of LAN, CS and LAN2 is set; otherwise it is EthernetUnknownAdapter.
        /// m_uiEthernetAdapterToBindToReturnToUser keeps the value exactly as given, for the
        /// getter.
        /// </summary>
        private EthernetAdapterType m_eEthernetAdapterToBindToEnum;
        private EthernetAdapterType m_uiEthernetAdapterToBindToReturnToUser;
        /// <summary>
        /// Pool of per-server client indices, sized to the client limit. Disconnect, DisconnectAll
        /// and HandleLinkUp return indices to it.
        /// </summary>
        private SocketIdClassForReportingPurposesInternal m_InternalSockedIdClass;

        /// <summary>
        /// Handshake timeout in seconds; -1 means no handshake timer is created. Accept paths
        /// multiply it by 1000 for the CTimer, so 30 gives 30000 ms.
        /// </summary>
        private int _HandshakeTimeout = -1;

        /// <summary>
        /// Per-connection record stored in ConnectedSocketList. It holds the client object, its
        /// status, addresses, adapter, both indices, the watchdog timer and the receive buffer that
        /// the synchronous and asynchronous reads fill.
        /// </summary>
        private class ActiveSocket
        {
            public SecureTcpClient socket;
            public string sAddressAcceptedConnectionFrom;
            public int iPortNumberClientConnectedfrom;
            public SocketStatus eSocketStatus;
            public DateTime connectTime;
            /// <summary>
            /// Created disarmed in the constructor. Send and receive calls re-arm it with the
            /// configured interval and stop it when the operation completes. If it fires,
            /// SocketTimerFunction closes the socket.
            /// </summary>
            public CTimer m_SocketTimeOutTimer;
            /// <summary>
            /// The array reference never changes after construction. IncomingDataBuffer and
            /// GetIncomingDataBufferForSpecificClient return this same array, which the next
            /// receive overwrites.
            /// </summary>
            public readonly byte[] IncomingDataPacket;
            public EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eEthernetAdapter;
            public bool openedPortOnWanSide;
            /// <summary>
            /// Set by the watchdog after it has already closed the socket. Disconnect checks it so
            /// it does not shut down or close that socket a second time.
            /// </summary>
            public bool sendOrReceiveTimedout;
            public string sLocalAddressOfServerConnection;
            /// <summary>
            /// Client index in this server's pool. It is the dictionary key and the index given to
            /// user callbacks.
            /// </summary>
            public uint m_iServerSocketIndex;
            /// <summary>
            /// Reporting id under which this connection's record sits in the reporting region. It
            /// is the waiting id the connect path allocated, and Disconnect reports NO_CONNECT
            /// against it.
            /// </summary>
            public uint m_iSocketReportingIndexForConsoleCommand;

            /// <summary>
            /// Zeroes the first lengthToClear bytes. The loop also stops at the array length, so an
            /// oversized length clears the whole buffer without an index error.
            /// </summary>
            public void ClearBuffer(int lengthToClear){
                for (int i = 0; i < lengthToClear && i < IncomingDataPacket.Length; i++)
                {
                    IncomingDataPacket[i] = 0;
                }
            }

            /// <summary>
            /// Starts in NO_CONNECT with an invalid adapter and an empty local address.
            /// doPostConnectErrorChecking overwrites these fields once the connection is vetted.
            /// </summary>
            public ActiveSocket(int bufferSize)
            {
                this.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                this.IncomingDataPacket = new byte[bufferSize];
                this.connectTime = CrestronEnvironment.GetLocalTime();
                this.eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
                openedPortOnWanSide = false;
                this.iPortNumberClientConnectedfrom = 0;
                this.sendOrReceiveTimedout = false;
                // Timeout.Infinite keeps the timer from firing until a send or receive re-arms it.
                // The state object is this record, so SocketTimerFunction receives its own
                // ActiveSocket.
                m_SocketTimeOutTimer = new CTimer(SocketTimerFunction, this, Timeout.Infinite);
                sLocalAddressOfServerConnection = string.Empty;
            }

            /// <summary>
            /// Watchdog callback for a send or receive that took longer than the configured
            /// interval. It only closes the socket and marks the record. Removal from the
            /// dictionary happens later, when the failed operation's own cleanup calls Disconnect.
            /// </summary>
            private void SocketTimerFunction(object currentSocket)
            {
                ActiveSocket activeSocket = currentSocket as ActiveSocket;
                if (activeSocket != null)
                {
                    activeSocket.socket.Close();
                    activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    // Because the state object is this record, this flag lands on the same
                    // ActiveSocket that was just closed. Disconnect relies on it to skip Shutdown
                    // and Close.
                    this.sendOrReceiveTimedout = true;
                }
                else
                {
                    ErrorLog.Error("Socket is null in TCP server socket timer function. \r\n");
                }
            }
        }

        public string AddressToAcceptConnectionFrom
        {
            get
            {
                return m_sAddressToAcceptConnectionFrom;
            }
        }

        /// <summary>
        /// Handshake timeout in seconds for newly accepted connections.
        /// </summary>
        public int HandshakeTimeout
        {
            get { return this._HandshakeTimeout; }
            set
            {
                // Accepts -1 to disable the timer, or any value of 30 or more. For example, 10
                // throws ArgumentOutOfRangeException, while 30 arms a 30000 ms timer on the next
                // accept.
                if (value < 30 && value != -1)
                    throw new ArgumentOutOfRangeException();

                this._HandshakeTimeout = value;
            }
        }

        /// <summary>
        /// Zero disables the per-client watchdog. A changed value is applied at the next Reset of a
        /// client timer, not to a timer already running.
        /// </summary>
        public int SocketSendOrReceiveTimeOutInMs
        {
            get
            {
                return m_iSocketSendOrReceiveTimeOutInMs;
            }
            set
            {
                m_iSocketSendOrReceiveTimeOutInMs = value;
            }
        }

        /// <summary>
        /// Combination of ServerState flags set with | and cleared with &amp;~. Several cleanup
        /// paths compare it for exact equality with SERVER_NOT_LISTENING, which holds only after
        /// DisconnectAll, or after construction before any wait.
        /// </summary>
        public ServerState State
        {
            get;
            private set;
        }

        public int PortNumber
        {
            get
            {
                return m_iPortNumber;
            }
            set
            {
                m_iPortNumber = value;
            }
        }

        public int MaxNumberOfClientSupported
        {
            get
            {
                return m_iMaxNumberOfClientSupported;
            }
        }

        /// <summary>
        /// Reads the dictionary count without the list lock. Returns -1 only if reading the count
        /// throws.
        /// </summary>
        public int NumberOfClientsConnected
        {
            get
            {
                try
                {
                    return ConnectedSocketList.Count;
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Stores the flag for future connections and pushes NoDelay = !value to every connected
        /// client under the list lock. A failure on one client is logged and does not stop the
        /// rest. Example: setting true turns NoDelay off on all current sockets.
        /// </summary>
        public bool Nagle
        {
            get
            {
                return m_bNagle;
            }
            set
            {
                m_bNagle = value;
                try
                {
                    m_pConnectedSocketListCriticalSection.Enter();
                    foreach (KeyValuePair<uint, ActiveSocket> pair in ConnectedSocketList)
                    {
                        try
                        {
                            // NoDelay is the inverse of Nagle. doPostConnectErrorChecking also
                            // turns NoDelay on for each new connection when m_bNagle is false.
                            pair.Value.socket.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, !value);
                        }
                        catch (Exception e)
                        {
                            if (InitialParametersClass.IsShowExtraDevEnabled)
                            {
                                Logger.Exception(String.Format("TCPServer - Exception setting Nagle for client at index {0}:", pair.Key), e);
                            }
                        }
                    }
                }
                finally
                {
                    m_pConnectedSocketListCriticalSection.Leave();
                }
            }
        }

        /// <summary>
        /// Backing delegate for SocketStatusChange. It is raised only through
        /// CallSocketStatusChange, which swallows handler exceptions.
        /// </summary>
        internal event SecureTCPServerSocketStatusChangeEventHandler m_iSocketStatusChange;

        /// <summary>
        /// Server socket status change delegate
        /// </summary>
        /// <param name="server">the instance of the server whose socket status change..</param>
        /// <param name="clientSocketForWhichStatusChanged">the index of the socket whose status changed</param>  
        /// <param name="serverSocketStatus">the current socket status</param>
        public event SecureTCPServerSocketStatusChangeEventHandler SocketStatusChange
        {
            // The add and remove accessors forward to the internal event, so subscribers are
            // invoked from whichever thread connects, receives or disconnects.
            add
            {
                m_iSocketStatusChange += value;
            }
            remove
            {
                m_iSocketStatusChange -= value;
            }
        }

        /// <summary>
        /// The getter returns the value exactly as set. The setter also derives the internal
        /// single-adapter binding and preloads that adapter's subnet masks and addresses.
        /// </summary>
        public EthernetAdapterType EthernetAdapterToBindTo
        {
            get
            {
                return m_uiEthernetAdapterToBindToReturnToUser;
            }
            set
            {
                // bTempWasSet records that one adapter bit has already been seen. A second
                // matching bit turns the binding into EthernetUnknownAdapter. Example: LAN|CS
                // gives Unknown internally, while the getter still returns LAN|CS.
                bool bTempWasSet = false;
                m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                m_uiEthernetAdapterToBindToReturnToUser = value;
                // Each test requires the whole flag value to be present in value. A value with
                // exactly one adapter bit is stored unchanged as the internal binding.
                if ((value & EthernetAdapterType.EthernetLANAdapter) == EthernetAdapterType.EthernetLANAdapter)
                {
                    m_eEthernetAdapterToBindToEnum = value;
                    bTempWasSet = true;
                }
                if ((value & EthernetAdapterType.EthernetCSAdapter) == EthernetAdapterType.EthernetCSAdapter)
                {
                    if (!bTempWasSet)
                    {
                        m_eEthernetAdapterToBindToEnum = value;
                        bTempWasSet = true;
                    }
                    else
                    {
                        m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                    }
                }
                if ((value & EthernetAdapterType.EthernetLAN2Adapter) == EthernetAdapterType.EthernetLAN2Adapter)
                {
                    if (!bTempWasSet)
                    {
                        m_eEthernetAdapterToBindToEnum = value;
                        bTempWasSet = true;
                    }
                    else
                    {
                        m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                    }
                }

                // With an Unknown binding no case matches, so no masks are loaded here.
                // doPostConnectErrorChecking also skips loading for Unknown.
                switch (m_eEthernetAdapterToBindToEnum)
                {
                    case EthernetAdapterType.EthernetLANAdapter:
                        // A device without external interfaces has only the internal adapter, so a
                        // LAN binding reads masks from the internal adapter instead.
                        if (InitialParametersClass.NumberOfExternalEthernetInterfaces == 0)
                        {
	                        SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL);
                        }
                        else
                        {
                            SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN);
                        }
                        break;
                    case EthernetAdapterType.EthernetCSAdapter:
	                    SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS);
                        break;
                    case EthernetAdapterType.EthernetLAN2Adapter:
	                    SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2);
                        break;
                }
            }
        }

    
        
        /// <summary>
        /// Constructor including the port number and maximum number of connections that will be supported
        /// This constructor binds to any ethernet adapter (LAN, CS, LAN2)
        /// </summary>
        /// <param name="portNumber">port number on which the server will listen for connect requests</param>
        /// <param name="numberOfConnections">number of connections to be supported by this server instance</param>
        public SecureTCPServer(int portNumber, int numberOfConnections)
            :
            this(InitialParametersClass.AnyAddress.ToString(), portNumber, 4096, EthernetAdapterType.EthernetUnknownAdapter, numberOfConnections)
        { 
        }

        /// <summary>
        /// Constructor including the address to accept connection from and the port number and binds to the adapter specified
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">address to accept connection from</param> 
        /// <param name="portNumber">port number on which the server will listen for connect requests</param>
        public SecureTCPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize)
            :
            this(addressToAcceptConnectionFrom, portNumber, bufferSize, EthernetAdapterType.EthernetUnknownAdapter, 1)
        {
        } 
        /// <summary>
        /// Constructor including the address to accept connection from and the port number and binds to the adapter specified
        /// </summary>
        /// <param name="endPointForClient">end point (ip address and port) which we need to accept connections from</param>
        /// <param name="bufferSize">the size of the input buffer. This is the incoming packet size</param>
        public SecureTCPServer(IPEndPoint endPointForClient, int bufferSize)
            :
            this(endPointForClient.Address.ToString(), endPointForClient.Port, bufferSize, EthernetAdapterType.EthernetUnknownAdapter, 1)
        {
        }
         /// <summary>
        /// Constructor including the address to accept connection from, the port number and binds to the specific ethernet adapter provided
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">address to accept connection from</param> 
        /// <param name="portNumber">port number on which the server will listen for connect requests</param>
        /// <param name="ethernetAdapterToBindTo">ethernet adapter to bind to</param>
        public SecureTCPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
            :
            this(addressToAcceptConnectionFrom, portNumber, bufferSize, ethernetAdapterToBindTo, 1)
        {
        } 
        /// <summary>
        /// Constructor including the address to accept connection from, the port number and binds to the specific ethernet adapter provided
        /// </summary>
        /// <param name="endPointForClient">end point (ip address and port) which we need to accept connections from</param>
        /// <param name="bufferSize">the size of the input buffer. This is the incoming packet size</param>
        /// <param name="ethernetAdapterToBindTo">ethernet adapter to bind to</param>
        public SecureTCPServer(IPEndPoint endPointForClient, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
            :
            this(endPointForClient.Address.ToString(), endPointForClient.Port, bufferSize, ethernetAdapterToBindTo, 1)
        {
        } 

        /// <summary>
        /// Constructor including the port number and binds to the specific ethernet adapter provided
        /// Listens on AnyAddress (IPv6 or IPv4) - See InitialParametersClass.AnyAddress
        /// </summary>
        /// <param name="portNumber">port number on which the server will listen for connect requests</param>
        /// <param name="ethernetAdapterToBindTo">ethernet adapter to bind to</param>
        /// <param name="numberOfConnections">number of connections to be supported by this server instance</param>
        public SecureTCPServer(int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo, int numberOfConnections)
            :
            this(InitialParametersClass.AnyAddress.ToString(), portNumber, bufferSize, ethernetAdapterToBindTo, numberOfConnections)
        { 
        }

        /// <summary>
        /// Constructor including the address to accept connection from, the port number, ethernet adapter to bind to and the number of connections to be supported
        /// </summary> 
        /// <param name="addressToAcceptConnectionFrom">address to accept connection from</param> 
        /// <param name="portNumber">port number on which the server will listen for connect requests</param>
        /// <param name="ethernetAdapterToBindTo">ethernet adapter to bind to</param>
        /// <param name="numberOfConnections">number of connections to be supported by this server instance</param>

        public SecureTCPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo, int numberOfConnections)
        {
            // Values above 64 are clamped and logged. Example: 100 clients requested gives a limit
            // of 64. Values of 64 or less are kept as given.
            if (numberOfConnections > 64)
            {
                m_iMaxNumberOfClientSupported = 64;
                ErrorLog.Info("Number of allowed client connections {0} exceeds the limit, default maximum {1} is used.\r\n", numberOfConnections, m_iMaxNumberOfClientSupported);
            }
            else
            {
                m_iMaxNumberOfClientSupported = numberOfConnections;
            }

            m_sAddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            m_iPortNumber = portNumber;
            m_iOpenedPortsOnWanSide = 0;
            m_iIncomingDataBufferSize = bufferSize;
            // The watchdog starts disabled, and HandshakeTimeout keeps its -1 default, so no
            // timers run until a caller sets these values.
            m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_pConnectedSocketListCriticalSection = new CCriticalSection();
            m_oServerConnectLockObject = new CCriticalSection();    
            ConnectedSocketList = new Dictionary<uint, ActiveSocket>();
            // Goes through the property setter, so the internal binding and the adapter's subnet
            // masks are ready before any connection is checked.
            EthernetAdapterToBindTo = ethernetAdapterToBindTo;
            // The client-index pool gets the clamped limit, so at most that many indices can be
            // handed out at once.
            m_InternalSockedIdClass = new SocketIdClassForReportingPurposesInternal((uint)m_iMaxNumberOfClientSupported); 

            State = ServerState.SERVER_NOT_LISTENING;
            m_bNagle = false;
            // Receives clear the whole client buffer by default before reading, including any
            // bytes before the read offset.
            ClearIncomingDataBuffer = true;
        }

        /// <summary>
        /// Constructor including the address to accept connection from, the port number, ethernet adapter to bind to and the number of connections to be supported
        /// </summary>
        /// <param name="endPointForClient">end point (ip address and port) which we need to accept connections from</param> 
        /// <param name="bufferSize">size of the buffer to use for incoming requests</param>
        /// <param name="ethernetAdapterToBindTo">ethernet adapter to bind to</param>
        /// <param name="numberOfConnections">number of connections to be supported by this server instance</param>
        public SecureTCPServer(IPEndPoint endPointForClient, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo, int numberOfConnections)
            :
            this(endPointForClient.Address.ToString(), endPointForClient.Port, bufferSize, ethernetAdapterToBindTo, numberOfConnections)
        {
        } 
        
        /// <summary>
        /// Constructor including the port number on which to listen for connections. 
        /// This is a Simpl+ helper constructor. This is NOT recommended by Crestron.
        /// </summary> 
        /// <param name="portNumber">port number on which the server will listen for connect requests</param>
        public SecureTCPServer(int portNumber)
            :
            this(InitialParametersClass.AnyAddress.ToString(), portNumber, 4096, EthernetAdapterType.EthernetUnknownAdapter, 1)
        { 
        }

        /// <summary>
        /// Constructor. This is a Simpl+ helper constructor. This is NOT recommended by Crestron.
        /// </summary> 
        public SecureTCPServer() :
            this(InitialParametersClass.AnyAddress.ToString(), 0, 4096, EthernetAdapterType.EthernetUnknownAdapter, 1)
        {
        }

        /// <summary>
        /// Stored only. It takes effect only if set before the first wait call creates the
        /// listener, and it then requires a private key as well.
        /// </summary>
        public void SetServerCertificate(Crestron.SimplSharp.Cryptography.X509Certificates.X509Certificate cert)
        {
            m_ServerX509Cert = cert;
        }

        /// <summary>
        /// Stored only. It is read together with the certificate when the listener is first
        /// created; a certificate without a key makes listener creation fail.
        /// </summary>
        public void SetServerPrivateKey(byte[] key)
        {
            m_fServerKeyASN1 = key;
        }

        /// <summary>
        /// Waits for a connection to happen. This is a blocking function
        /// </summary>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes WaitForConnection()
        {
            // Blocking wait with no callback, using the constructor's address. It goes through the
            // string overload that calls MakeConnection.
            return WaitForConnection(m_sAddressToAcceptConnectionFrom, (SecureTCPServerClientConnectCallback)null);
        }

        /// <summary>
        /// Waits for a connection to happen. This is a blocking function
        /// </summary>
        /// <param name="clientIndex">the index of the client connected to server</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes WaitForConnection(out uint clientIndex)
        {
            // Blocking wait that also returns the new client's index. The index stays
            // uint.MaxValue if no connection was made.
            return MakeConnection(m_sAddressToAcceptConnectionFrom, out clientIndex, null);
        }

        /// <summary>
        /// This function waits for a connection asynchronously and calls the specified callback function when a connection happens. 
        /// The SecureTCPServer will hold the incoming data in the local buffer when a new connection is made.
        /// </summary>
        /// <param name="pCallBackFunction">callback function to be invoked when a connection happens</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes WaitForConnectionAsync(SecureTCPServerClientConnectCallback pCallBackFunction)
        {
            // Non-blocking wait for the constructor's address. It returns SOCKET_OPERATION_PENDING
            // once BeginAccept has been issued.
            return WaitForConnectionAsync(m_sAddressToAcceptConnectionFrom, pCallBackFunction);
        }
        public SocketErrorCodes WaitForConnectionAsync(SecureTCPServerClientConnectCallbackEx pCallBackFunction, object userSpecifiedObject)
        {
            return WaitForConnectionAsync(m_sAddressToAcceptConnectionFrom, pCallBackFunction, userSpecifiedObject);
        }

        public SocketErrorCodes WaitForConnection(string addressToAcceptConnectionFrom)
        {
            return WaitForConnection(addressToAcceptConnectionFrom, (SecureTCPServerClientConnectCallback)null);
        }
        public SocketErrorCodes WaitForConnection(string addressToAcceptConnectionFrom, out uint clientIndex)
        {
            return MakeConnection(addressToAcceptConnectionFrom, out clientIndex, null);
        }
        public SocketErrorCodes WaitForConnection(IPAddress addressToAcceptConnectionFrom)
        {
            return WaitForConnection(addressToAcceptConnectionFrom, (SecureTCPServerClientConnectCallback)null);
        }
        public SocketErrorCodes WaitForConnection(IPAddress addressToAcceptConnectionFrom, out uint clientIndex)
        {
            return MakeConnection(addressToAcceptConnectionFrom.ToString(), out clientIndex, null);
        }
        /// <summary>
        /// Completion of a BeginAccept started by a WaitForConnectionAsync overload or by this
        /// callback itself. The state object carries the server, the WAN-port flag in
        /// m_iNumBytesToSend as 0 or 1, the waiting reporting id, the user callback, the resolved
        /// filter address and the user object. errorUpdateConnectionFailed is 0 on success, 1 when
        /// this call has already re-armed the accept and must not notify the user, and 2 on an
        /// exception, which reports CONNECT_FAILED.
        /// </summary>
        private static void WaitForConnectFunctionCallback(IAsyncResult asyncResult)
        {
            AsyncCallbackObject<Socket> callbackObject = asyncResult.AsyncState as AsyncCallbackObject<Socket>;
            if (callbackObject == null)
            {
                throw new InvalidOperationException("Missing Secure TCP Socket context.");
            } 

            // May be null if the state holds something other than a SecureTCPServer. Every later
            // use goes through null checks or sits inside the try block.
            SecureTCPServer secureTCPServer = callbackObject.m_UDPTCPServerOrTCPClient as SecureTCPServer;
            Socket socketConnectedToServer = null;
            SecureTcpClient socketConnectedToRemoteServer;
            int errorUpdateConnectionFailed = 0;
            IPEndPoint remoteEndPoint = null; 
            uint clientIndex = 0;
            CTimer handshakeTimer = null; 

            try
            {
                // EndAccept throws if the accepting socket was closed, for example by Stop. That
                // case takes the catch path with flag 2.
                socketConnectedToServer = callbackObject.m_ActualSocket.EndAccept(asyncResult);
                // If the socket is missing, not connected, or the listener is gone, nothing is
                // registered. The flag stays 0, so the finally block still calls the user callback
                // with index 0 and re-arms in always-accept mode.
                if (socketConnectedToServer != null && socketConnectedToServer.Connected && secureTCPServer != null && secureTCPServer.m_pActiveSecureListener != null)
                {
                    // In always-accept mode a full server refuses further clients. It closes this
                    // socket, drains and closes every queued connection, then re-arms the accept
                    // so later clients can connect once a slot frees up.
                    if (secureTCPServer.alwaysAccept && secureTCPServer.NumberOfClientsConnected == secureTCPServer.MaxNumberOfClientSupported)
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Notice(" Secure TCP Server - Reached Max connections {0} - {1} \r\n", secureTCPServer.NumberOfClientsConnected, secureTCPServer.MaxNumberOfClientSupported);
                        }
                        socketConnectedToServer.Close();
                        socketConnectedToServer = null;
                        // Dequeue pending requests
                        try
                        {
                            // Pending() throws InvalidOperationException if the listener has no
                            // underlying server. The surrounding catch logs that and still re-arms
                            // below.
                            while (secureTCPServer.Pending())
                            {
                                callbackObject.m_ActualSocket.Accept().Close();
                            }
                        }
                        catch (Exception e)
                        {
                            ErrorLog.Exception("Exception when disconnecting queued connections", e);
                        }
                        secureTCPServer.m_pActiveSecureListener.Server.Server.BeginAccept(new AsyncCallback(WaitForConnectFunctionCallback), new AsyncCallbackObject<Socket>(callbackObject.m_UDPTCPServerOrTCPClient, callbackObject.m_iNumBytesToSend,
callbackObject.m_iClientIndex, callbackObject.m_pSendOrReceiveFunctionCallback, callbackObject.m_sAddressToConnectTo, callbackObject.m_userSpecifiedObject, secureTCPServer.m_pActiveSecureListener.Server.Server, null));
                        // Flag 1 makes the finally block skip the user callback and the second
                        // BeginAccept, since the accept was re-armed just above.
                        errorUpdateConnectionFailed = 1;
                        return;
                    } 
                    // In single-accept mode the listener is stopped right away, so no second
                    // client is queued while this one is vetted. It is restarted only if vetting
                    // fails.
                    if (!secureTCPServer.alwaysAccept)
                    {
                        secureTCPServer.m_pActiveSecureListener.Stop();
                    }
                    
                    // Wraps the accepted raw socket in a secure client using the listener's
                    // security options. The handshake runs on this wrapper.
                    socketConnectedToRemoteServer = new SecureTcpClient(new TcpClient { Client = socketConnectedToServer }, secureTCPServer.m_pActiveSecureListener.SecurityOptions);

                    try
                    {
                        // Arms SSLHandshakeNegotiationTimer, which closes the client if the
                        // handshake hasn't finished in time. The finally block always disposes
                        // this timer.
                        if (secureTCPServer._HandshakeTimeout != -1)
                            handshakeTimer = new CTimer(secureTCPServer.SSLHandshakeNegotiationTimer, socketConnectedToRemoteServer, secureTCPServer._HandshakeTimeout * 1000);
                        if (socketConnectedToRemoteServer.WaitForNegotiationComplete(false))
                        {
                            if (handshakeTimer != null)
                                handshakeTimer.Stop();
                        }
                        else
                        {
                            // A failed negotiation only closes the client. remoteEndPoint is still
                            // read below, and if it can be read, doPostConnectErrorChecking may
                            // still register the closed client.
                            Crestron.Infrastructure.Logger.Error(String.Format(" TCP Server: SSL negotiation didn't complete"));
                            socketConnectedToRemoteServer.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            Logger.Error("WaitForConnectFunctionCallback: SecureTCPServer Connection Issue at port " + secureTCPServer.PortNumber + ": Error: " + e.Message);
                        }
                        if (socketConnectedToRemoteServer != null)
                            socketConnectedToRemoteServer.Close();
                    }

                    // Reads the remote address from the wrapped client. If it is unavailable,
                    // remoteEndPoint stays null and the connection is rejected below.
                    if (socketConnectedToRemoteServer != null && socketConnectedToRemoteServer.TcpClient != null)
                    {
                        remoteEndPoint = socketConnectedToRemoteServer.Client.RemoteEndPoint as IPEndPoint;
                    }

                    // The WAN-port flag travels as an int in m_iNumBytesToSend: 1 becomes true and
                    // 0 becomes false. The waiting reporting id becomes the connection's reporting
                    // id. No callback is passed here, because the user callback is invoked in the
                    // finally block.
                    if (remoteEndPoint == null || !(secureTCPServer.doPostConnectErrorChecking(remoteEndPoint, callbackObject.m_sAddressToConnectTo, socketConnectedToRemoteServer, Convert.ToBoolean(callbackObject.m_iNumBytesToSend), callbackObject.m_iClientIndex, null, out clientIndex)))
                    {
                        // Rejected connection: close the raw socket, restart the listener if
                        // single-accept mode stopped it, and re-arm the accept with the same
                        // state. The waiting record stays in place for the next client.
                        errorUpdateConnectionFailed = 1;

                        if (socketConnectedToServer != null)
                        {
                            socketConnectedToServer.Close();
                            socketConnectedToServer = null;
                        }
                        if (!secureTCPServer.alwaysAccept)
                        {
                            secureTCPServer.m_pActiveSecureListener.Start();
                        }
                        secureTCPServer.m_pActiveSecureListener.Server.Server.BeginAccept(new AsyncCallback(WaitForConnectFunctionCallback), new AsyncCallbackObject<Socket>(callbackObject.m_UDPTCPServerOrTCPClient, callbackObject.m_iNumBytesToSend,
                            callbackObject.m_iClientIndex, callbackObject.m_pSendOrReceiveFunctionCallback, callbackObject.m_sAddressToConnectTo, callbackObject.m_userSpecifiedObject, secureTCPServer.m_pActiveSecureListener.Server.Server, null));
                        return;
                    } 
                } 
            }
            catch (Exception e)
            {
                // ObjectDisposedException is expected when the server is stopped during an accept,
                // so it isn't logged.
                if (!(e is ObjectDisposedException))
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        Logger.Exception("TCPServerConnectFunctionCallback", e);
                    }
                }
                // Setting the index to 0 before reporting CONNECT_FAILED makes
                // UpdateDSMemoryRegion invalidate id 0, not the waiting id.
                callbackObject.m_iClientIndex = 0;
                errorUpdateConnectionFailed = 2;
            }
            finally
            {
                // The handshake timer is disposed on every exit, including the early returns, so
                // it cannot fire later on a client that is already registered or closed.
                if (handshakeTimer != null)
                {
                    handshakeTimer.Dispose();
                    handshakeTimer = null;
                }

                // Flag 0 (accepted, or nothing to accept) and flag 2 (exception) both notify the
                // user. Flag 1 already re-armed the accept and returns quietly.
                if (errorUpdateConnectionFailed != 1)
                {
                    if (secureTCPServer != null)
                    {
                        if (errorUpdateConnectionFailed == 2)
                        {
                            secureTCPServer.UpdateDSMemoryRegion(callbackObject.m_iClientIndex, null, SocketStatus.SOCKET_STATUS_CONNECT_FAILED, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);
                        }

                        // The user callback gets the new client index on success, or 0 when
                        // nothing was registered. The delegate type is matched exactly with
                        // GetType(), so a delegate of any other type is logged and not called.
                        if (callbackObject.m_pSendOrReceiveFunctionCallback != null)
                        {
                            if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(SecureTCPServerClientConnectCallback))
                            {
                                SecureTCPServerClientConnectCallback delegateFunction = (SecureTCPServerClientConnectCallback)callbackObject.m_pSendOrReceiveFunctionCallback;
                                if (delegateFunction != null)
                                {
                                    delegateFunction(secureTCPServer, clientIndex);
                                }
                            } 
                            else if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(SecureTCPServerClientConnectCallbackEx))
                            {
                                SecureTCPServerClientConnectCallbackEx delegateFunction = (SecureTCPServerClientConnectCallbackEx)callbackObject.m_pSendOrReceiveFunctionCallback;
                                if (delegateFunction != null)
                                {
                                    delegateFunction(secureTCPServer, clientIndex, callbackObject.m_userSpecifiedObject);
                                } 
                            }
                            else
                            {
                                Logger.Error(String.Format("TCP Server: Invalid connect callback type specified {0}. Not invoking callback ", callbackObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                            }
                        }

                        try
                        {
                            // Always-accept mode keeps listening: each completed accept allocates
                            // a fresh waiting reporting id, reports WAITING and re-arms with the
                            // same callback, address and user object.
                            if (secureTCPServer.alwaysAccept)
                            {
                                callbackObject.m_iClientIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                                secureTCPServer.UpdateDSMemoryRegion(callbackObject.m_iClientIndex, callbackObject.m_sAddressToConnectTo, SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);
                                secureTCPServer.m_pActiveSecureListener.Server.Server.BeginAccept(new AsyncCallback(WaitForConnectFunctionCallback), new AsyncCallbackObject<Socket>(callbackObject.m_UDPTCPServerOrTCPClient, callbackObject.m_iNumBytesToSend,
callbackObject.m_iClientIndex, callbackObject.m_pSendOrReceiveFunctionCallback, callbackObject.m_sAddressToConnectTo, callbackObject.m_userSpecifiedObject, secureTCPServer.m_pActiveSecureListener.Server.Server, null));

                            }
                        }
                        catch (Exception e)
                        {
                            // After Stop the listener socket is disposed, so BeginAccept throws
                            // ObjectDisposedException. That is the normal end of always-accept
                            // mode and is not logged.
                            if (!(e is ObjectDisposedException))
                            {
                                ErrorLog.Exception("Exception in BeginAccept inside callback.", e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns on always-accept mode and starts the asynchronous wait with the constructor's
        /// address. If the connect lock can't be taken, it returns SOCKET_CONNECTION_IN_PROGRESS
        /// and leaves the mode unchanged.
        /// </summary>
        public SocketErrorCodes WaitForConnectionsAlways(SecureTCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            bool lockTaken = false;
            try
            {
                lockTaken = m_oServerConnectLockObject.TryEnter();
                if (!lockTaken)
                {
                    return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
                }
                // Set before the wait starts, so the first accepted connection already re-arms and
                // keeps the LISTENING flag.
                alwaysAccept = true;
                return WaitForConnectionAsync(clientConnectedCallbackHandler);
            }
            finally
            {
                if (lockTaken)
                    m_oServerConnectLockObject.Leave();
            }
        }

        /// <summary>
        /// Validates a wait and resolves its address. It returns SOCKET_OK with the connect lock
        /// still held, and the calling wait method releases it in its finally block. IN_PROGRESS
        /// means the lock was not taken, or was released here. Every other code returns with the
        /// lock held, for the caller's finally to release. On SOCKET_OK, addressToConnectTo is an
        /// IP string and portOnWanSide says whether a port mapping was opened.
        /// </summary>
        private SocketErrorCodes doPreConnectErrorChecking(string addressToAcceptConnectionFrom, out bool portOnWanSide, out string addressToConnectTo, out bool isHostName)
        {
            Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS whichExternalAdapterBasedOnAddress = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            System.Text.StringBuilder resolveHostNameIfItWas = new System.Text.StringBuilder();
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            string sLocalOfServerConnection = null;

            portOnWanSide = false;
            addressToConnectTo = String.Empty;
            isHostName = false;

            // A wait already being set up on another thread makes this one fail immediately with
            // IN_PROGRESS.
            if (!m_oServerConnectLockObject.TryEnter())
            {
                return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
            }

            // A server already listening refuses another wait. The lock is released here because
            // callers skip their release when they see IN_PROGRESS.
            if ((State & ServerState.SERVER_LISTENING) == ServerState.SERVER_LISTENING)
            {
                m_oServerConnectLockObject.Leave();
                return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
            }
    
            // Equality check against the clamped limit. Example: with a limit of 1 and one client
            // connected, a new wait returns SOCKET_MAX_CONNECTIONS_REACHED until that client
            // disconnects.
            if (ConnectedSocketList.Count == m_iMaxNumberOfClientSupported)
            {
                ErrorLog.Error(String.Format(" Max number of Client connections {0} reached. \r\n", m_iMaxNumberOfClientSupported));
                return SocketErrorCodes.SOCKET_MAX_CONNECTIONS_REACHED;
            }

            if (addressToAcceptConnectionFrom == null)
            {
                return SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED;
            }
            // Valid TCP ports are 1 to 65535. The default constructor sets port 0, so PortNumber
            // must be set before waiting.
            if (m_iPortNumber <= 0 || m_iPortNumber > 65535)
            {
                return SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER;
            }
            
            // Hostnames are resolved here, so the listener and all later address comparisons work
            // on the IP string. A name that can't be resolved fails with
            // SOCKET_NO_HOSTNAME_RESOLVE.
            if (InitialParametersClass.IsHostname(addressToAcceptConnectionFrom))
            {
                if (!InitialParametersClass.ResolveHostName(addressToAcceptConnectionFrom, ref resolveHostNameIfItWas))
                {
                    return SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE;
                }
                else
                {
                    addressToConnectTo = resolveHostNameIfItWas.ToString();
                    isHostName = true;
                }
            }
            else
            {
                addressToConnectTo = addressToAcceptConnectionFrom;
                isHostName = false;
            }

            // Adapter matching and WAN port mapping apply only when the device has external
            // Ethernet interfaces. Otherwise the address is returned unchecked and no port is
            // opened.
            if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
            {
                // Parse throws if the string isn't an IP address. Callers catch that and report
                // SOCKET_NOT_CONNECTED, with the lock released in their finally.
                IPAddress myAddressToConnectToAddress = IPAddress.Parse(addressToConnectTo);
                bool bPortOnLanSide = false;
                // Handle Any:
                if (myAddressToConnectToAddress.IsAny())
                {
                    // Any-address with a LAN or Unknown binding counts as LAN-side, which leads to
                    // a port mapping below. Any-address bound to CS or LAN2 is treated as CS, so
                    // no mapping is opened.
                    if (
                            (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetLANAdapter) ||
                            (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetUnknownAdapter)
                    )
                    {
                        // Only for Ethernet LAN Adapter will we open a port on the WAN side
                        bPortOnLanSide = true;
                    }
                    else
                    {
                        whichExternalAdapterBasedOnAddress = ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS;
                    }
                }
                else if (myAddressToConnectToAddress.IsLoopback())
                {
                    // Loopback is classed as CS so it never opens a WAN port.
                    whichExternalAdapterBasedOnAddress = ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS;
                }
                else
                {
                    // For a specific address, the adapter is looked up from the address, and the
                    // local address on that adapter is returned as well.
                    whichExternalAdapterBasedOnAddress = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(addressToConnectTo, out sLocalOfServerConnection);
                }

                // A specific filter address must sit on the adapter the server is bound to.
                // Example: bound to CS but waiting for an address found on LAN returns
                // SOCKET_INVALID_ADDRESS_ADAPTER_BINDING. An Unknown binding skips this check.
                if (!myAddressToConnectToAddress.IsAny())
                {
                    if (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetLANAdapter)
                    {
                        if (whichExternalAdapterBasedOnAddress != ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN)
                        {
                            return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
                        }
                    }
                    else if (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetCSAdapter)
                    {
                        if (whichExternalAdapterBasedOnAddress != ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS)
                        {
                            return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
                        }
                    }
                    else if (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetLAN2Adapter)
                    {
                        if (whichExternalAdapterBasedOnAddress != ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2)
                        {
                            return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
                        }
                    }
                }
                
                // The port mapping is requested for LAN-side any-address waits, for LAN addresses,
                // and when no adapter could be determined. If the request fails the wait still
                // succeeds, and connections work on the CS side only.
                if (bPortOnLanSide || (whichExternalAdapterBasedOnAddress == ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN) || whichExternalAdapterBasedOnAddress == ETHERNET_ADAPTERS.ETHERNET_INVALID)
                {
                    //Now open the port on the external port forwarding list

                    if (!EthernetCommandUtilityNativeInterface.iMXPATAdd((uint)m_iPortNumber, "TCP"))
                    {
                        if (InitialParametersClass.IsShowExtraEnabled)
                        {
                            Logger.Error(String.Format(" SecureTCPServer: Unable to open port {0} on the LAN side - Will work only on the CS side \r\n", m_iPortNumber));
                        }
                        // portOnWanSide is later stored on each connection and counted in
                        // m_iOpenedPortsOnWanSide, which decides when Disconnect and DisconnectAll
                        // remove the mapping.
                        portOnWanSide = false;
                    }
                    else
                    {
                        portOnWanSide = true;
                    }
                }
            }
            return errCode;
        }

        /// <summary>
        /// Raises SocketStatusChange. Exceptions from a subscriber are logged and swallowed, so a
        /// failing handler cannot interrupt a connect, receive or disconnect that is in progress.
        /// </summary>
        private void CallSocketStatusChange(uint socketIndex, SocketStatus status)
        {
            try
            {
                if (m_iSocketStatusChange != null)
                    m_iSocketStatusChange(this, socketIndex, status);
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Vets an accepted, handshaken client against the block list, the adapter binding and the
        /// filter address, then registers it. On success it returns true with the new client index.
        /// On rejection it returns false with index 0, and the caller closes the client and keeps
        /// listening.
        /// </summary>
        private bool doPostConnectErrorChecking(IPEndPoint remoteEndPoint, string addressToConnectTo, SecureTcpClient socketConnectedToServer, bool portOnWanSide, uint clientSocketKey, SecureTCPServerClientConnectCallback clientConnectedCallbackHandler, out uint clientIndexForParticularServer)
        {
            bool bVerifyAdapter = false;
            // A null client, for example one closed after a failed handshake and then nulled, is
            // rejected the same way as a blocked remote IP.
            if (socketConnectedToServer == null || !EthernetAdapterFiguringOutClass.CheckIfIPNotBlocked(remoteEndPoint))
            {
                clientIndexForParticularServer = 0;
                return false;
            }

            // With IPv6 enabled, an IPv4 filter address is converted to its IPv6-mapped form
            // before the Any, loopback and equality tests below.
            IPAddress currentConnectedAddress = IPAddress.Parse(addressToConnectTo);
            if(InitialParametersClass.IsIPv6Enabled && currentConnectedAddress.AddressFamily!= AddressFamily.InterNetworkV6)
                currentConnectedAddress = IPAddressExtensions.MapToIPv6(currentConnectedAddress); 

            // On multi-interface devices a connection accepted on the any-address must still
            // arrive on the bound adapter. Masks are loaded lazily if the setter couldn't load
            // them. Strict verification is requested for CS and LAN2 bindings only; LAN and
            // Unknown bindings pass false.
            if (InitialParametersClass.NumberOfEthernetInterfaces > 1 && currentConnectedAddress.IsAny())
            {
                //Figure out specific data from the IP address
                switch (m_eEthernetAdapterToBindToEnum)
                {
                    case EthernetAdapterType.EthernetCSAdapter:
                        // Get the subnet Mask on the cs side
                        if (netMasks == null || netMasks.Count == 0)
                        {
		                    SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS);
                        }
                        bVerifyAdapter = true;
                        break;
                    case EthernetAdapterType.EthernetLANAdapter:
                        // Get the subnet mask on the LAN side
                        if (netMasks == null || netMasks.Count == 0)
                        {
		                    SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN);
                        }
                        break;
                    case EthernetAdapterType.EthernetLAN2Adapter:
                        // Get the subnet mask on the second LAN side
                        if (netMasks == null || netMasks.Count == 0)
                        {
		                    SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2);
                        }
                        bVerifyAdapter = true;
                        break;
                    case EthernetAdapterType.EthernetUnknownAdapter:
                        break;
                }
                
                // Connections that fail the adapter check are rejected without being registered.
                // The caller then closes the client and re-arms or restarts the listener.
                if (!EthernetAdapterFiguringOutClass.AreWeOnTheRightEthernetAdapter(remoteEndPoint, addressToConnectTo, m_eEthernetAdapterToBindToEnum, ipAddrs, netMasks, bVerifyAdapter))
                {
                    clientIndexForParticularServer = 0;
                    return false;
                }
            }

            if (!(currentConnectedAddress.IsAny()) && !(currentConnectedAddress.IsLoopback()) && !(currentConnectedAddress.IsEqualTo(remoteEndPoint.Address)))
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    Logger.Info(String.Format(" Secure TCP server wanted a connection from {0}. Got from {1}. Ignoring.", addressToConnectTo, remoteEndPoint.Address.ToString()));
                }
                clientIndexForParticularServer = 0;
                return false;
            }

            // The receive buffer is allocated per connection at the constructor's buffer size.
            ActiveSocket activeSocket = new ActiveSocket(m_iIncomingDataBufferSize);

            activeSocket.socket = socketConnectedToServer;
            activeSocket.sAddressAcceptedConnectionFrom = remoteEndPoint.Address.ToString();
            activeSocket.iPortNumberClientConnectedfrom = remoteEndPoint.Port;
            activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
            // Takes the next index from this server's pool. It becomes the dictionary key, the
            // caller's client index and the index used in status-change events.
            activeSocket.m_iServerSocketIndex = m_InternalSockedIdClass.GetNextSimplSharpSocketId();
            // The waiting reporting id from the connect path is kept so the same reporting record
            // can change to CONNECTED now and to NO_CONNECT on disconnect.
            activeSocket.m_iSocketReportingIndexForConsoleCommand = clientSocketKey;

            clientIndexForParticularServer = activeSocket.m_iServerSocketIndex;

            activeSocket.connectTime = CrestronEnvironment.GetLocalTime();
            // Works out which adapter and local address the remote client reached, choosing
            // between external and internal lookup as in the pre-connect check. Both values are
            // stored for reporting and the local-address getters.
            if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
            {
                activeSocket.eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(activeSocket.sAddressAcceptedConnectionFrom, out activeSocket.sLocalAddressOfServerConnection);
            }
            else
            {
                activeSocket.eEthernetAdapter = EthernetAdapterFiguringOutClass.GetInternalAdapterBasedOnAddress(activeSocket.sAddressAcceptedConnectionFrom, out activeSocket.sLocalAddressOfServerConnection);
            }

            activeSocket.openedPortOnWanSide = portOnWanSide;
            // Counts connections whose wait opened the WAN mapping, so Disconnect knows when one
            // mapping is held and must be released.
            if (portOnWanSide)
            {
                m_iOpenedPortsOnWanSide++;
            }

            // Only the insert takes the list lock. The count checks just below read without it.
            try
            {
                m_pConnectedSocketListCriticalSection.Enter();
                ConnectedSocketList.Add(activeSocket.m_iServerSocketIndex, activeSocket);
            }
            finally
            {
                m_pConnectedSocketListCriticalSection.Leave();
            }

            // In single-accept mode the listener is stopped once the client limit is reached.
            // Example: with a limit of 3, the third registered client stops it; the next wait
            // restarts it.
            if(!alwaysAccept && ConnectedSocketList.Count == m_iMaxNumberOfClientSupported)
            {
                if (m_pActiveSecureListener != null)
                {
                    m_pActiveSecureListener.Stop();
                } 
            }

            // Outside always-accept mode a completed connection ends the listening phase, so the
            // next wait call passes the LISTENING check in doPreConnectErrorChecking.
            if (!alwaysAccept)
            {
                State &= ~ServerState.SERVER_LISTENING;
            }

            State |= ServerState.SERVER_CONNECTED;

            // Subscribers hear about the connection before keep-alive, NoDelay and the blocking
            // caller's handler are applied, and before the reporting record changes to CONNECTED.
            CallSocketStatusChange(activeSocket.m_iServerSocketIndex, activeSocket.eSocketStatus);

            // Keep-alive follows the system-wide setting and is applied per accepted socket.
            if (InitialParametersClass.SystemSettings.KeepAliveEnabled)
            {
                activeSocket.socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            }

            // With Nagle off, the default, each new socket gets NoDelay so small writes are sent
            // without coalescing.
            if (!m_bNagle)
            {
                activeSocket.socket.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
            }

            // Only the blocking MakeConnection path passes a handler here. The asynchronous paths
            // pass null and call their callback from WaitForConnectFunctionCallback instead.
            if (clientConnectedCallbackHandler != null)
            {
                clientConnectedCallbackHandler(this, activeSocket.m_iServerSocketIndex);
            }

            // Switches the waiting record to CONNECTED, with the client's address and adapter,
            // under the same reporting id.
            UpdateDSMemoryRegion(clientSocketKey, activeSocket.sAddressAcceptedConnectionFrom, SocketStatus.SOCKET_STATUS_CONNECTED, CrestronEnvironment.GetLocalTime(), activeSocket.eEthernetAdapter);

            return true;
        }

        /// <summary>
        /// Handshake watchdog armed by both accept paths. It closes the client whose handshake has
        /// not finished in time. Exceptions, for example from reading the endpoint of a socket that
        /// is already gone, are logged.
        /// </summary>
        private void SSLHandshakeNegotiationTimer(object userSpecific)
        {
            try
            {
                SecureTcpClient client = userSpecific as SecureTcpClient;

                if (client == null)
                    return;

                ErrorLog.Error(String.Format(" SSL Handshake negotiation timeout timer fired for {0}. Closing the socket. \r\n", client.Client.RemoteEndPoint));
                client.Close();
            }
            catch (Exception e)
            {
                Crestron.Infrastructure.Logger.Exception("SSLHandshakeNegotiationTimer", e);
            }
        }

        /// <summary>
        /// Builds the listener on the wildcard address of the right family, never on the specific
        /// filter address. Filtering by address happens later in doPostConnectErrorChecking.
        /// </summary>
        private void CreateTcpListener(string addressToConnectTo, Crestron.CrestronSecureSockets.SecurityOptions options)
        {
            bool ipv6 = InitialParametersClass.IsIPv6Enabled;
            IPAddress parsedIP;
            
            try
            {
                parsedIP = IPAddress.Parse(addressToConnectTo);
                // IPv6Any is chosen only when IPv6 is enabled and the resolved address is itself
                // IPv6. Example: with IPv6 enabled, "::" binds IPv6Any, but an IPv4 address binds
                // IPAddress.Any. A parse failure leaves ipv6 at the global setting.
                ipv6 = ipv6 && (parsedIP.AddressFamily == AddressFamily.InterNetworkV6);
            }
            catch (Exception)
            {
            }

            IPAddress ipAddress = IPAddress.Any;
            if (ipv6)
                ipAddress = IPAddress.IPv6Any;

            // With options the listener uses the user certificate and key. Without them the
            // listener's own default security setup applies.
            if (options != null)
                m_pActiveSecureListener = new SecureTcpListener2(ipAddress, m_iPortNumber, options);
            else
                m_pActiveSecureListener = new SecureTcpListener2(ipAddress, m_iPortNumber);
        }

        /// <summary>
        /// Blocking accept loop behind every WaitForConnection overload. It runs the pre-connect
        /// check, creates or restarts the listener, reports a waiting record, then accepts one
        /// client at a time until one passes the handshake and vetting. On success
        /// clientIndexForSocket is the new index. The connect lock is released in finally unless
        /// the result is IN_PROGRESS.
        /// </summary>
        private SocketErrorCodes MakeConnection(string addressToAcceptConnectionFrom, out uint clientIndexForSocket, SecureTCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            

            bool connectionDone = false;
            SecureTcpClient secureConnection = null;
            uint socketWaitingIndex = 0;
            bool openedPortOnWanSide = false;
            SocketStatus waitingOrConnected = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            
            uint clientIndexForParticularServer = 0;

            string addressToConnectTo;
            bool isHostName;
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            CTimer handshakeTimer = null;

            // uint.MaxValue is the result seen by callers whenever no connection is made, since
            // the index is assigned only after the loop.
            clientIndexForSocket = uint.MaxValue;

            try
            {

                // On SOCKET_OK the connect lock is now held and addressToConnectTo is an IP
                // string. Every return below passes through the finally block that releases the
                // lock.
                errCode = doPreConnectErrorChecking(addressToAcceptConnectionFrom, out openedPortOnWanSide, out addressToConnectTo, out isHostName);
                switch (errCode)
                {
                    case SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS:
                        return errCode;
                    case SocketErrorCodes.SOCKET_OK:
                        // The listener is created only once. Later waits reuse it with whatever
                        // security options it was first built with.
                        if (m_pActiveSecureListener == null)
                        {
                            if (m_ServerX509Cert != null)
                            {
                                try
                                {
                                    Crestron.CrestronSecureSockets.SecurityOptions secOptions = new SecurityOptions(Crestron.Infrastructure.AuthenticationInterface.GetTlsSslAllowedProtocols());
                                    secOptions.CertificatePassedIn = m_ServerX509Cert._x509certificate;
                                    // A certificate requires a private key. Without one the
                                    // ArgumentException is caught below, the listener stays null,
                                    // and the wait returns SOCKET_OUT_OF_MEMORY.
                                    if (m_fServerKeyASN1 != null)
                                    {
                                        try
                                        {
                                            secOptions.PrivateKeyFromUser = m_fServerKeyASN1;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.Error("PrivateKeyFromUser Exception: {0}", ex.ToString());
                                        }
                                    }
                                    else
                                        throw new ArgumentException("A private key must be specified along with the user certificate");
                                    secOptions.Entity = Crestron.CrestronSecureSockets.ClientServer.kCrestronSocketServer;
                                    CreateTcpListener(addressToConnectTo, secOptions);
                                }
                                catch (Exception e)
                                {
                                    ErrorLog.Exception("User Certificate Handler Exception occurred: ", e);
                                }
                            }
                            else
                            {
                                CreateTcpListener(addressToConnectTo, null);
                            }

                            // Any failure while creating the listener leaves it null, and that is
                            // reported as SOCKET_OUT_OF_MEMORY.
                            if (m_pActiveSecureListener != null)
                            {
                                m_pActiveSecureListener.Start();
                            }
                            else
                            {
                                return SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                            }
                        }
                        else
                        {
                            m_pActiveSecureListener.Start();
                        }

                        //Once we call listen, the server will stop if a Stop() function is not called.
                         State = (State | ServerState.SERVER_LISTENING) & ~ServerState.SERVER_NOT_LISTENING;
                        // A reporting id for the waiting phase. It becomes the connection's
                        // reporting id on success. If the wait ends still waiting, finally reports
                        // it as CONNECT_FAILED.
                        socketWaitingIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                        UpdateDSMemoryRegion(socketWaitingIndex, addressToConnectTo, SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);
                        waitingOrConnected = SocketStatus.SOCKET_STATUS_WAITING;


                        // Loops until one client passes the handshake and vetting, or an exception
                        // ends the attempt. Rejected clients restart the listener and continue.
                        while (!connectionDone)
                        {
                            // AcceptTcpClient blocks the calling thread. Stopping the listener
                            // from another thread is what makes it throw, and that exception
                            // leaves through the outer catch blocks.
                            secureConnection = m_pActiveSecureListener.AcceptTcpClient();

                            //Once we call listen, the server will stop if a Stop() function is not called.
                            m_pActiveSecureListener.Stop();
                            // Read before the handshake. A null endpoint skips
                            // doPostConnectErrorChecking, so the client is not registered, yet the
                            // loop still ends with connectionDone.
                            IPEndPoint remoteEndPoint = secureConnection.Client.RemoteEndPoint as IPEndPoint;
                            // A client that is already disconnected neither sets connectionDone
                            // nor restarts the listener; the loop goes straight back to
                            // AcceptTcpClient.
                            if (secureConnection.Client.Connected)
                            {
                                try
                                {
                                    // The handshake watchdog closes the client if negotiation
                                    // takes longer than the configured number of seconds.
                                    if (_HandshakeTimeout != -1)
                                        handshakeTimer = new CTimer(SSLHandshakeNegotiationTimer, secureConnection, _HandshakeTimeout * 1000);
                                    if (secureConnection.WaitForNegotiationComplete(false))
                                    {
                                        if (handshakeTimer != null)
                                            handshakeTimer.Stop();
                                    }
                                    else
                                    {
                                        // A failed handshake discards this client and restarts the
                                        // listener, so the same wait keeps going for the next
                                        // client.
                                        if (handshakeTimer != null)
                                        {
                                            handshakeTimer.Dispose();
                                            handshakeTimer = null;
                                        }
                                        Crestron.Infrastructure.Logger.Error(String.Format(" TCP Server: SSL negotiation didn't complete"));
                                        secureConnection.Close();
                                        secureConnection = null;
                                        m_pActiveSecureListener.Start();
                                        continue;
                                    }
                                    // Vetting registers the client and runs the handler on
                                    // success. On rejection the client is closed, the timer
                                    // disposed and the listener restarted for another attempt.
                                    if (remoteEndPoint != null && !(doPostConnectErrorChecking(remoteEndPoint, addressToConnectTo, secureConnection, openedPortOnWanSide, socketWaitingIndex, clientConnectedCallbackHandler, out clientIndexForParticularServer)))
                                    {
                                        secureConnection.Close();
                                        secureConnection = null;
                                        if (handshakeTimer != null)
                                        {
                                            handshakeTimer.Dispose();
                                            handshakeTimer = null;
                                        }
                                        m_pActiveSecureListener.Start();
                                        continue;
                                    } 
                                }
                                catch (Exception e)
                                {
                                    // Any exception during handshake or vetting ends the wait with
                                    // SOCKET_NOT_CONNECTED. It also calls Disconnect on the index
                                    // set so far, which is 0 if vetting never assigned one.
                                    if (InitialParametersClass.IsShowExtraEnabled)
                                    {
                                        ErrorLog.Warn("MakeConnection exception occurred: " + e.Message);
                                    }
                                    if (secureConnection != null)
                                        secureConnection.Close();
                                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                                    Disconnect(clientIndexForParticularServer);
                                }
                                connectionDone = true; //Connection done, so get out of the loop
                            }
                        }

                        // Marking the wait CONNECTED keeps finally from overwriting errCode. An
                        // exception inside the loop has already set errCode to
                        // SOCKET_NOT_CONNECTED.
                        waitingOrConnected = SocketStatus.SOCKET_STATUS_CONNECTED;
                        clientIndexForSocket = clientIndexForParticularServer;
                        break;
                    default:
                        // Any other pre-connect failure adds the NOT_LISTENING flag and returns
                        // its code. finally still releases the connect lock.
                        State |= ServerState.SERVER_NOT_LISTENING;
                        return errCode;
                }
            }
            catch (SocketException socketException)
            {
                // 10048, and on Mono or .NET also 10013, are reported as
                // SOCKET_SPECIFIED_PORT_ALREADY_IN_USE. A 10004 here is neither logged nor given a
                // code. If the wait was still in progress, finally turns it into
                // SOCKET_NOT_CONNECTED.
                if (socketException.ErrorCode == 10048 || (InitialParametersClass.IsRunningOnMonoOrDotNet() && socketException.ErrorCode == 10013)) // on mono - we get 10013 on a port binding conflict (permissions fails - hence this different error returned)
                {//10048 is address in use forget the log extra devel
                    errCode = SocketErrorCodes.SOCKET_SPECIFIED_PORT_ALREADY_IN_USE;
                }
                else if (socketException.ErrorCode != 10004)
                {
                    ErrorLog.Exception("WaitForConnection", socketException);
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                // ThreadAbortException leaves errCode unchanged. If the wait was in progress,
                // finally still reports failure.
                if (!(ex is ThreadAbortException))
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        ErrorLog.Exception("WaitForConnection", ex);
                    }
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            finally
            {
                if (handshakeTimer != null)
                {
                    handshakeTimer.Dispose();
                    handshakeTimer = null;
                }

                // Still WAITING here means no client was registered. The waiting reporting record
                // is marked failed, which also frees its id, and the result becomes
                // SOCKET_NOT_CONNECTED.
                if (waitingOrConnected == SocketStatus.SOCKET_STATUS_WAITING)
                {
                    UpdateDSMemoryRegion(socketWaitingIndex, null, SocketStatus.SOCKET_STATUS_CONNECT_FAILED, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
                // IN_PROGRESS comes only from doPreConnectErrorChecking, which in that case either
                // never took the lock or already released it. Releasing again would unbalance it.
                if (errCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oServerConnectLockObject.Leave();
                }
            }
            return errCode;
        } 
      
        /// <summary>
        /// Blocking wait with an optional handler, which doPostConnectErrorChecking calls with the
        /// new index. The index itself is discarded here.
        /// </summary>
        public SocketErrorCodes WaitForConnection(string addressToAcceptConnectionFrom, SecureTCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            uint clientIndexForSocket = 0;
            return MakeConnection(addressToAcceptConnectionFrom, out clientIndexForSocket, clientConnectedCallbackHandler);
        } 

        public SocketErrorCodes WaitForConnection(IPAddress addressToAcceptConnectionFrom, SecureTCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            return WaitForConnection(addressToAcceptConnectionFrom.ToString(), clientConnectedCallbackHandler);
        }

        /// <summary>
        /// This function waits for a connection asynchronously and calls the specified callback function when a connection happens. 
        /// The SecureTCPServer will hold the incoming data in the local buffer[incoming queue] when a new connection is made.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address to accept connection from</param>
        /// <param name="clientConnectedCallbackHandler">callback function to be invoked when a connection happens</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes WaitForConnectionAsync(string addressToAcceptConnectionFrom, SecureTCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            uint socketWaitingIndex = 0;
            bool openedPortOnWanSide = false;

            string addressToConnectTo;
            bool isHostName;

            // Starts with the pending code so a successful setup returns SOCKET_OPERATION_PENDING.
            // The accept itself completes in WaitForConnectFunctionCallback on another thread.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;

            try
            {

                // Same validation and lock rules as in MakeConnection. The lock is released in
                // finally once BeginAccept has been issued, so a second wait is then refused by
                // the LISTENING flag instead.
                errCode = doPreConnectErrorChecking(addressToAcceptConnectionFrom, out openedPortOnWanSide, out addressToConnectTo, out isHostName);
                switch (errCode)
                {
                    case SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS:
                        return errCode;
                    case SocketErrorCodes.SOCKET_OK:
                        // Listener creation matches MakeConnection, including the one-time build
                        // and the rule that a certificate needs a key. Here a key-assignment
                        // failure is logged at Info level.
                        if (m_pActiveSecureListener == null)
                        {
                            if (m_ServerX509Cert != null)
                            {
                                try
                                {
                                    Crestron.CrestronSecureSockets.SecurityOptions secOptions = new SecurityOptions(Crestron.Infrastructure.AuthenticationInterface.GetTlsSslAllowedProtocols());
                                    secOptions.CertificatePassedIn = m_ServerX509Cert._x509certificate;
                                    if (m_fServerKeyASN1 != null)
                                    {
                                        try
                                        {
                                            secOptions.PrivateKeyFromUser = m_fServerKeyASN1;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.Info("PrivateKeyFromUser Exception: {0}", ex.ToString());
                                        }
                                    }
                                    else
                                        throw new ArgumentException("A private key must be specified along with the user certificate");

                                   
                                    secOptions.Entity = Crestron.CrestronSecureSockets.ClientServer.kCrestronSocketServer;
                                    CreateTcpListener(addressToConnectTo, secOptions);
                                }
                                catch (Exception e)
                                {
                                    ErrorLog.Exception("User Certificate Handler Exception occurred: ", e);
                                }
                            }
                            else
                            {
                                CreateTcpListener(addressToConnectTo, null);
                            }

                            if (m_pActiveSecureListener != null)
                            {
                                m_pActiveSecureListener.Start();
                            }
                            else
                            {
                                return SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                            }
                        }
                        else
                        {
                            m_pActiveSecureListener.Start();
                        }

                        //Once we call listen, the server will stop if a Stop() function is not called.
                        State = (State | ServerState.SERVER_LISTENING) & ~ServerState.SERVER_NOT_LISTENING;

                        // The waiting reporting id is stored in the callback state. The callback
                        // reuses it as the connection's reporting id, or reports it as failed if
                        // the accept throws.
                        socketWaitingIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                        UpdateDSMemoryRegion(socketWaitingIndex, addressToConnectTo, SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);

                        
                        // The WAN-port flag goes into the byte-count field as 0 or 1, and the
                        // callback turns it back into a bool with Convert.ToBoolean. The user
                        // object is null for this overload.
                        m_pActiveSecureListener.Server.Server.BeginAccept(new AsyncCallback(WaitForConnectFunctionCallback), new AsyncCallbackObject<Socket>(this, Convert.ToInt32(openedPortOnWanSide), socketWaitingIndex, clientConnectedCallbackHandler, addressToConnectTo, null, m_pActiveSecureListener.Server.Server, null));
                        errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING; 
                        break;
                    default:
                        State |= ServerState.SERVER_NOT_LISTENING;
                        return errCode;
                }
            }
            catch (SocketException socketException)
            {
                if (socketException.ErrorCode == 10048 || (InitialParametersClass.IsRunningOnMonoOrDotNet() && socketException.ErrorCode == 10013)) // on mono - we get 10013 on a port binding conflict (permissions fails - hence this different error returned)
                {//10048 is address in use forget the log extra devel
                    errCode = SocketErrorCodes.SOCKET_SPECIFIED_PORT_ALREADY_IN_USE;
                }
                else
                {
                    if (socketException.ErrorCode != 10004)//10004 is socket interrupted cant seem to return this code so forget the log...very annoying
                    {
                        ErrorLog.Exception("WaitForConnectionAsync", socketException);
                    }
                    // Unlike MakeConnection, this path sets SOCKET_NOT_CONNECTED for every socket
                    // error other than port-in-use, 10004 included.
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if ((!(ex is ThreadAbortException)) && (InitialParametersClass.IsShowExtraEnabled))
                {
                    ErrorLog.Exception("WaitForConnectionAsync", ex);
                }
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                // Released once the accept is armed or setup has failed. IN_PROGRESS results skip
                // the release, because doPreConnectErrorChecking did not leave the lock held.
                if (errCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oServerConnectLockObject.Leave();
                }
            }
            return errCode;
        } 

        /// <summary>
        /// Converts the address to a string and uses the string overload, so hostname and
        /// address-family handling are identical.
        /// </summary>
        public SocketErrorCodes WaitForConnectionAsync(IPAddress addressToAcceptConnectionFrom, SecureTCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            return WaitForConnectionAsync(addressToAcceptConnectionFrom.ToString(), clientConnectedCallbackHandler);
        }

        /// <summary>
        /// Waits for a connection asynchronously and calls the specified callback function when a connection happens. 
        /// Use this function when the server is intended to accept connections on specified address only. This also opens a port on the WAN side for IPv4
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">address to accept connection from</param> 
        /// <param name="clientConnectedCallbackHandler">callback function to be invoked when a connection happens</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes WaitForConnectionAsync(string addressToAcceptConnectionFrom, SecureTCPServerClientConnectCallbackEx clientConnectedCallbackHandler, object userSpecifiedObject)
        {
            // Same as the string WaitForConnectionAsync overload, except that the extended
            // callback and the user object are carried in the accept state and passed back on
            // every completion, including the re-armed always-accept ones.
            uint socketWaitingIndex = 0;
            bool openedPortOnWanSide = false;

            string addressToConnectTo;
            bool isHostName;
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;

            try
            {

                errCode = doPreConnectErrorChecking(addressToAcceptConnectionFrom, out openedPortOnWanSide, out addressToConnectTo, out isHostName);
                switch (errCode)
                {
                    case SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS:
                        return errCode;
                    case SocketErrorCodes.SOCKET_OK:
                        if (m_pActiveSecureListener == null)
                        {
                            if (m_ServerX509Cert != null)
                            {
                                try
                                {
                                    Crestron.CrestronSecureSockets.SecurityOptions secOptions = new SecurityOptions(Crestron.Infrastructure.AuthenticationInterface.GetTlsSslAllowedProtocols());
                                    secOptions.CertificatePassedIn = m_ServerX509Cert._x509certificate;
                                    if (m_fServerKeyASN1 != null)
                                    {
                                        try
                                        {
                                            secOptions.PrivateKeyFromUser = m_fServerKeyASN1;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.Info("PrivateKeyFromUser Exception: {0}", ex.ToString());
                                        }
                                    }
                                    else
                                        throw new ArgumentException("A private key must be specified along with the user certificate");


                                    secOptions.Entity = Crestron.CrestronSecureSockets.ClientServer.kCrestronSocketServer;
                                    CreateTcpListener(addressToConnectTo, secOptions);
                                }
                                catch (Exception e)
                                {
                                    ErrorLog.Exception("User Certificate Handler Exception occurred: ", e);
                                }
                            }
                            else
                            {
                                CreateTcpListener(addressToConnectTo, null);
                            }

                            

                            if (m_pActiveSecureListener != null)
                            {
                                m_pActiveSecureListener.Start();
                            }
                            else
                            {
                                return SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                            }
                        }
                        else
                        {
                            m_pActiveSecureListener.Start();
                        }

                        State = (State | ServerState.SERVER_LISTENING) & ~ServerState.SERVER_NOT_LISTENING;
                        socketWaitingIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                        UpdateDSMemoryRegion(socketWaitingIndex, addressToConnectTo, SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);

                        
                        // userSpecifiedObject is stored in the state and copied into every
                        // re-armed accept, so each later connection callback receives the same
                        // object.
                        m_pActiveSecureListener.Server.Server.BeginAccept(new AsyncCallback(WaitForConnectFunctionCallback), new AsyncCallbackObject<Socket>(this, Convert.ToInt32(openedPortOnWanSide), socketWaitingIndex, clientConnectedCallbackHandler, addressToConnectTo, userSpecifiedObject,m_pActiveSecureListener.Server.Server, null));

                        errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;

                        break;
                    default:
                        State |= ServerState.SERVER_NOT_LISTENING;
                        return errCode;
                }
            }
            catch (SocketException socketException)
            {
                if (socketException.ErrorCode == 10048 || (InitialParametersClass.IsRunningOnMonoOrDotNet() && socketException.ErrorCode == 10013)) // on mono - we get 10013 on a port binding conflict (permissions fails - hence this different error returned)
                {//10048 is address in use forget the log extra devel
                    errCode = SocketErrorCodes.SOCKET_SPECIFIED_PORT_ALREADY_IN_USE;
                }
                else
                {
                    if (socketException.ErrorCode != 10004)//10004 is socket interrupted cant seem to return this code so forget the log...very annoying
                    {
                        ErrorLog.Exception("WaitForConnectionAsync", socketException);
                    }
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if ((!(ex is ThreadAbortException)) && (InitialParametersClass.IsShowExtraEnabled))
                {
                    ErrorLog.Exception("WaitForConnectionAsync", ex);
                }
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                if (errCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oServerConnectLockObject.Leave();
                }
            }
            return errCode;
        }
        public SocketErrorCodes WaitForConnectionAsync(IPAddress addressToAcceptConnectionFrom, SecureTCPServerClientConnectCallbackEx clientConnectedCallbackHandler, object userSpecifiedObject)
        {
            return WaitForConnectionAsync(addressToAcceptConnectionFrom.ToString(), clientConnectedCallbackHandler, userSpecifiedObject);
        }

        /// <summary>
        /// Function to update the Simpl# memory region with the socket information for the server
        /// </summary>
        /// <param name="clientIndex">via this index, we can query the registry to figure out status of a particular socket</param>
        /// <param name="address">the address where the server connection came from. If only probing, then we don't know yet, so keep it null until we have something to report</param>
        /// <param name="currentValue">socket status value</param>
        /// <param name="socketConnectTime">Time at which the connection was made</param>
        /// <param name="adapter">the adapter on which the server socket was opened</param>
        private void UpdateDSMemoryRegion(uint clientIndex, string address, SocketStatus currentValue, DateTime socketConnectTime, EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter)
        {
            try
            {
                // UInt32.MaxValue as the application number turns reporting off completely:
                // nothing is written or invalidated, and no reporting ids are released.
                if (InitialParametersClass.ApplicationNumber == UInt32.MaxValue)
                {
                    return;
                }

                // CONNECTED and WAITING write a full record. Every other status removes the record
                // and releases its id. Example: CONNECT_FAILED for a waiting id invalidates that
                // id's record and frees the id.
                if (currentValue == SocketStatus.SOCKET_STATUS_CONNECTED || currentValue == SocketStatus.SOCKET_STATUS_WAITING)
                {                    
                    // An invalid id is swapped for a fresh one, so the record can still be
                    // written. The caller never learns the new id.
                    if (clientIndex == SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        clientIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                    }
                    DIRECT_SOCKET_STRUCT serverSocketForReporting; 
                    serverSocketForReporting = new DIRECT_SOCKET_STRUCT();
                    serverSocketForReporting.ModuleName = InitialParametersClass.m_sFriendlyName;
                    serverSocketForReporting.InstanceName = "Simpl#";
                    serverSocketForReporting.SocketType = SocketTypeSslServer;

                    serverSocketForReporting.SocketId = clientIndex;
                    serverSocketForReporting.SocketAddress = address;
                    serverSocketForReporting.SocketStatus = (uint)currentValue;
                    serverSocketForReporting.SocketPort = (uint)m_iPortNumber;
                    serverSocketForReporting.SocketConnectTime = socketConnectTime.ToString();
                    serverSocketForReporting.InterfaceType = InterfaceTypeNone;

                    // Only CS and LAN2 change the interface type. A LAN or invalid adapter leaves
                    // InterfaceTypeNone.
                    switch (adapter)
                    {
                        case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS:
                            {
                                serverSocketForReporting.InterfaceType = InterfaceTypeCs;
                                break;
                            }
                        case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2:
                            {
                                serverSocketForReporting.InterfaceType = InterfaceTypeLan2;
                                break;
                            }
                    }

                    if (clientIndex != SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        // The record is marshalled into unmanaged memory for the native save call.
                        // The buffer is freed on both the failure path and the success path.
                        IntPtr serverSocketInfoPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(serverSocketForReporting));

                        System.Runtime.InteropServices.Marshal.StructureToPtr(serverSocketForReporting, serverSocketInfoPtr, true);
                        if (!DSMemoryInterface.SaveDirectSocketInfo(serverSocketInfoPtr, (int)InitialParametersClass.ApplicationNumber))
                        {
                            ErrorLog.Error("Unable to save Simpl# Server information\r\n");
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(serverSocketInfoPtr);
                            return;
                        }
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(serverSocketInfoPtr);
                    }
                }
                else
                {
                    // Invalidation and release happen only for a valid id. If the native
                    // invalidate fails, the method returns early and the id is not released.
                    if (clientIndex != SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        if (!DSMemoryInterface.InValidateDirectSocketInfoEx((int)InitialParametersClass.ApplicationNumber, (int)clientIndex))
                        {
                            ErrorLog.Error("Unable to invalidate Simpl# Server information\r\n");
                            return;
                        }

                        SocketIdClassForReportingPurposes.ReleaseSocketId(clientIndex);
                    }
                } 
            }
            catch (Exception e)
            {
                Logger.Exception("UpdateDSMemory", e);
            }
        }

        /// <summary>
        /// Returns the remote address recorded at accept time, or null for an unknown index or on
        /// an exception.
        /// </summary>
        public string GetAddressServerAcceptedConnectionFromForSpecificClient(uint clientIndex)
        {
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    return ConnectedSocketList[clientIndex].sAddressAcceptedConnectionFrom;
                }
                return null;
            }
            catch
            {
                // right now just return that there was an error
            }

            return null;
        }

        /// <summary>
        /// Returns the local address on the adapter the client reached, as found during vetting, or
        /// null for an unknown index. The value may be an empty string if the adapter lookup left
        /// it unchanged.
        /// </summary>
        public string GetLocalAddressServerAcceptedConnectionFromForSpecificClient(uint clientIndex)
        {
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    return ConnectedSocketList[clientIndex].sLocalAddressOfServerConnection;
                }
                return null;
            }
            catch
            {
                // right now just return that there was an error
            }

            return null;
        }

        /// <summary>
        /// Many times, the devices connect to a TCP server from a specify port number. 
        /// Although, the external device when connecting may decide to allocate its own port
        /// But in some cases this matters
        /// </summary>
        /// <param name="clientIndex">index of client for which to retrieve the port number</param>
        /// <returns>port number from which the client connected to server</returns>
        public int GetPortNumberServerAcceptedConnectionFromForSpecificClient(uint clientIndex)
        {
            // Returns the remote port captured from the endpoint at accept time, or 0 if the index
            // isn't in the table.
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    return ConnectedSocketList[clientIndex].iPortNumberClientConnectedfrom;
                }
                return 0;
            }
            catch
            {
                // right now just return that there was an error
            }

            return 0;
        }

        /// <summary>
        /// Address accepted connection from. This function returns the string value of the last connected client (out of multiple clients accepted) 
        /// For servers that accept only 1 connection, this works perfectly fine.
        /// For servers that accept multiple connections, to get a value for a particular client, please use the
        /// GetAddressServerAcceptedConnectionFromForSpecificClient function
        /// </summary>
        public string LocalAddressServerAcceptedConnectionFrom
        {
            get
            {
                try
                {
                    // ElementAt(0) takes the first entry in the dictionary's enumeration. With a
                    // single client that is the client. With none it throws, and the catch returns
                    // an empty string.
                    uint clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    string localAddressSocketAcceptedConnectionFrom = GetLocalAddressServerAcceptedConnectionFromForSpecificClient(clientIndex);
                    if (localAddressSocketAcceptedConnectionFrom == null)
                    {
                        return String.Empty;
                    }
                    else
                    {
                        return localAddressSocketAcceptedConnectionFrom;
                    }
                }
                catch
                {
                    // right now just return that there was an error \r\n
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Crestron.Infrastructure.Logger.Error("LocalAddressServerAcceptedConnectionFrom - Server has no connections.");
                    }
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Address accepted connection from. This function returns the string value of the last connected client (out of multiple clients accepted) 
        /// For servers that accept only 1 connection, this works perfectly fine.
        /// For servers that accept multiple connections, to get a value for a particular client, please use the
        /// GetAddressServerAcceptedConnectionFromForSpecificClient function
        /// </summary>
        public string AddressServerAcceptedConnectionFrom
        {
            get
            {
                try
                {
                    // Same first-entry rule as LocalAddressServerAcceptedConnectionFrom. With no
                    // clients it returns an empty string, logged only when extra logging is on.
                    uint clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    string addressServerAcceptedConnection = GetAddressServerAcceptedConnectionFromForSpecificClient(clientIndex);
                    if (addressServerAcceptedConnection == null)
                    {
                        return String.Empty;
                    }
                    else
                    {
                        return addressServerAcceptedConnection;
                    }
                }
                catch
                {
                    // right now just return that there was an error \r\n
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Crestron.Infrastructure.Logger.Error("AddressServerAcceptedConnectionFrom - Server has no connections.");
                    }
                }

                return String.Empty;
            }
        }

        public int PortNumberServerAcceptedConnectionFrom
        {
            get
            { 
                try
                {
                    // Same first-entry rule. With no clients it returns 0, which is also what the
                    // index lookup returns for a missing entry.
                    uint clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    int portNumberServerAcceptedConnection = GetPortNumberServerAcceptedConnectionFromForSpecificClient(clientIndex);
                    return portNumberServerAcceptedConnection;
                }
                catch
                {
                    // right now just return that there was an error \r\n
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Crestron.Infrastructure.Logger.Error("PortNumberServerAcceptedConnectionFrom - Server has no connections.");
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the byte array buffer for a specific connected client
        /// </summary>
        /// <param name="clientIndex"></param>
        /// <returns></returns>
        public byte[] GetIncomingDataBufferForSpecificClient(uint clientIndex)
        {
            try
            {
                // Returns the live buffer object, not a copy. Its contents are valid only until
                // the next receive for that client clears or overwrites it.
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    return ConnectedSocketList[clientIndex].IncomingDataPacket;
                }
                return null;
            }
            catch
            {
                // right now just return that there was an error
            }

            return null;
        }

        /// <summary>
        /// incoming data buffer for the last connected client ONLY. For servers accepting multiple clients, please to use the GetIncomingDataBufferForSpecificClient method
        /// </summary>
        public byte[] IncomingDataBuffer
        {
            get
            {
                try
                {
                    // Returns the first entry's buffer. With no clients ElementAt throws and null
                    // is returned.
                    uint clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    byte[] incomingDataBuffer = ConnectedSocketList[clientIndex].IncomingDataPacket;
                    return incomingDataBuffer;
                }
                catch
                {
                    // right now just return that there was an error
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Crestron.Infrastructure.Logger.Error("IncomingDataBuffer - Server has no connections.");
                    }
                }

                return null;
            }
        }  

        /// <summary>
        /// Returns the socket status with respect to the server. This value reported is the latest value with respect to the server
        /// </summary>
        /// <param name="clientIndex">the index for the client whose socket status is needed</param>
        /// <returns>server socket status</returns>
        public SocketStatus GetServerSocketStatusForSpecificClient(uint clientIndex)
        {
            try
            {
                // An unknown index returns SOCKET_STATUS_SOCKET_NOT_EXIST. Entries removed by
                // Disconnect therefore report this status, not NO_CONNECT.
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    return ConnectedSocketList[clientIndex].eSocketStatus;
                }
                return SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST;
            }
            catch
            {
                // right now just return that there was an error
            }

            return SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST;
        }

        /// <summary>
        /// Returns the socket status with respect to the last accepted client connection. 
        /// This function is preferred to be used with a server that accepts one single connection
        /// </summary>
        public SocketStatus ServerSocketStatus
        {
            get
            {
                try
                {
                    // Status of the first entry in enumeration order. With no clients the result
                    // is SOCKET_STATUS_SOCKET_NOT_EXIST.
                    uint clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    SocketStatus serverSocketStatusForSpecificClient = ConnectedSocketList[clientIndex].eSocketStatus;
                    return serverSocketStatusForSpecificClient;
                }
                catch
                {
                    // right now just return that there was an error
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Crestron.Infrastructure.Logger.Error("ServerSocketStatus - Server has no connections.");
                    }
                }
                return SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST;
            }
        }

        /// <summary>
        /// Sends a byte array from server to the specified client
        /// </summary>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes SendData(uint clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend)
        {
            // Delegates with timeout 0. Off Mono/.NET that polls without waiting; on Mono or .NET
            // it falls back to the configured poll timeout.
            return SendData(clientIndex, pBufferToSend, offset, numBytesToSend, 0);
        }

        /// <summary>
        /// Blocking send to one client. It polls for writability, arms the watchdog, then writes
        /// the whole range on the stream. Any path that doesn't reach the write, or that throws,
        /// leaves iSentBytes at -1, and finally disconnects the client unless State is exactly
        /// SERVER_NOT_LISTENING.
        /// </summary>
        public SocketErrorCodes SendData(uint clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend, int timeout)
        {
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            int iSentBytes = -1;
            ActiveSocket activeSocket = null;
            // A null buffer or a zero count returns SOCKET_BUFFER_NOT_ALLOCATED before any lookup,
            // so it never disconnects the client.
            if (pBufferToSend == null || numBytesToSend == 0)
            {
                return SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
            }

            // An unknown index returns SOCKET_INVALID_CLIENT_INDEX. Because this happens before
            // the try, finally never runs with a null activeSocket.
            if (!ConnectedSocketList.TryGetValue(clientIndex, out activeSocket))
            {
                ErrorLog.Error(String.Format("SendData: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            }
 
            try
            {
                if (activeSocket.socket.Client.Connected)
                {
                    bool writeable = false;
                    // The timeout is in microseconds, the unit Socket.Poll takes, and negatives
                    // are clamped to 0. Example: 5000 waits up to 5 ms for the socket to become
                    // writable.
                    if (timeout < 0)
                        timeout = 0;

                    // On Mono or .NET a zero timeout is replaced with the configured poll timeout.
                    // On other runtimes 0 means an immediate check.
                    if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                    {
                        writeable = activeSocket.socket.Client.Poll(timeout > 0 ? timeout : InitialParametersClass.SocketPollTimeout, SelectMode.SelectWrite);
                    }
                    else
                    {
                        writeable = activeSocket.socket.Client.Poll(timeout, SelectMode.SelectWrite);
                    }
    
                    if (!writeable)
                    {
                        Crestron.Infrastructure.Logger.Info(" Error - Socket not writeable. Closing socket \r\n");
                    }
                    else
                    {
                        // The watchdog is re-armed only when an interval is configured. If the
                        // blocking write outlasts it, the timer closes the socket and the write
                        // throws.
                        if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            activeSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                        }  
                        //Send the response
                        NetworkStream dataStream = activeSocket.socket.GetStream();

                        // Write on the client's network stream blocks until the range has been
                        // accepted, so the full count is recorded as sent. An exception leaves
                        // iSentBytes at -1.
                        dataStream.Write(pBufferToSend, offset, numBytesToSend);
                        iSentBytes = numBytesToSend;

                        if (iSentBytes != numBytesToSend)
                        {
                            ErrorLog.Error(String.Format(" SendDataToClient. Num Bytes to send {0} - num bytes actually sent {1} ", numBytesToSend, iSentBytes));
                        }
                        else
                        {
                            errCode = SocketErrorCodes.SOCKET_OK;
                        }

                        if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            activeSocket.m_SocketTimeOutTimer.Stop();
                        }
                    }
                }
            }
            catch (SocketException socketException)
            {
                if (socketException.ErrorCode != 10054)//10054 is socket forceably disconnected without doing a proper socket hand shake
                {
                Crestron.Infrastructure.Logger.Error(" SendData: Send failed with error code " + Convert.ToString(socketException.ErrorCode));
                }
            }
            catch
            {
            }

            finally
            {
                // Every failure counts, including a socket that isn't connected or isn't writable.
                // Example: after DisconnectAll, State equals SERVER_NOT_LISTENING exactly, so a
                // failed send leaves the table alone; after Stop with clients still connected, the
                // CONNECTED flag is also set, so a failed send disconnects the client.
                if (State != ServerState.SERVER_NOT_LISTENING &&

                    // Applies only if an error occurred above
                    iSentBytes == -1)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }

            return errCode;
        }

        /// <summary>
        /// Sends a byte array from server to the specified client
        /// </summary>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes SendData(uint clientIndex, byte[] pBufferToSend, int numBytesToSend)
        {
            return SendData(clientIndex, pBufferToSend, 0, numBytesToSend);
        } 

        /// <summary>
        /// Sends a byte array to the only client accepted by this server instance
        /// Use SendData(uint clientIndex, byte[] pBufferToSend, int numBytesToSend) when multiple clients are accepeted
        /// </summary>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend)
        {
            // Single-client helper: sends to the first dictionary entry. With no clients it
            // returns SOCKET_NOT_CONNECTED without calling into the send path.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            uint clientIndex=0;
            try
            {
                 clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                // right now just return that there was an error 
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Crestron.Infrastructure.Logger.Error(" SendData - Server has no connections.");
                }
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }   
           
            if(errCode==SocketErrorCodes.SOCKET_OK)
            return SendData(clientIndex, pBufferToSend, numBytesToSend);
            else
                return errCode;
        }

        /// <summary>
        /// Sends a byte array from server to client asynchronously.
        /// Used when server only accepts one connection
        /// </summary>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <param name="pFunctionCallback">callback function to be invoked when the send is done</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int offset, int numBytesToSend, SecureTCPServerSendCallback pFunctionCallback)
        {
            // Sends asynchronously to the first dictionary entry. With no clients it returns
            // SOCKET_NOT_CONNECTED and never invokes the callback.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            uint clientIndex=0;
            try
            {
                 clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                // right now just return that there was an error
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Crestron.Infrastructure.Logger.Error(" SendDataAsync - Server has no connections.");
                }
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }


            if (errCode == SocketErrorCodes.SOCKET_OK)
                return SendDataAsync(clientIndex, pBufferToSend, offset, numBytesToSend, pFunctionCallback);
            else
                return errCode;
        }

        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SecureTCPServerSendCallback pFunctionCallback)
        {
            return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallback);
        }

        /// <summary>
        /// Sends a byte array from server to the only client with this server instance.
        /// Use SendDataAsync(uint clientIndex, byte[] pBufferToSend, int numBytesToSend, SecureTCPServerSendCallbackEx pFunctionCallback, object userSpecifiedCallbackObject) when the server can be connected to multiple clients.
        /// </summary>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <param name="pFunctionCallbackEx">callback function to be invoked when the send is done</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int offset, int numBytesToSend, SecureTCPServerSendCallbackEx pFunctionCallbackEx, object userSpecifiedCallbackObject)
        {
            // Like the overload above, but it passes the extended callback and its user object
            // through to the indexed overload.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            uint clientIndex=0;
            try
            {
                 clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                // right now just return that there was an error
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Crestron.Infrastructure.Logger.Error(" SendDataAsync - Server has no connections.");
                }
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            if (errCode == SocketErrorCodes.SOCKET_OK)
                return SendDataAsync(clientIndex, pBufferToSend, offset, numBytesToSend, pFunctionCallbackEx, userSpecifiedCallbackObject);
            else
                return errCode;
        }

        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SecureTCPServerSendCallbackEx pFunctionCallbackEx, object userSpecifiedCallbackObject)
        {
            return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallbackEx, userSpecifiedCallbackObject);
        }

        /// <summary>
        /// Completion of a BeginWrite from SendDataAsync. It finishes the write, stops the
        /// watchdog, reports the byte count to the user callback, and then disconnects the client
        /// if the write failed. The callback receives the requested count on success and -1 on
        /// failure.
        /// </summary>
        private static void SendDataAsyncCallback(IAsyncResult asyncResult)
        {
            AsyncCallbackObject<SecureTcpClient> callbackObject = asyncResult.AsyncState as AsyncCallbackObject<SecureTcpClient>;
            if (callbackObject == null)
            {
                throw new InvalidOperationException("Missing Secure TCP context.");
            } 

            // The state's owner is cast directly, so a state built by another class would throw
            // InvalidCastException before any callback runs.
            SecureTCPServer secureTCPServer = (SecureTCPServer)callbackObject.m_UDPTCPServerOrTCPClient;
            uint clientIndex = callbackObject.m_iClientIndex;
            int totalBytesSent = 0;
 
            try
            {
                NetworkStream dataStream = callbackObject.m_ActualClient.GetStream();
                // EndWrite throws if the write failed or the stream was closed, for example by the
                // watchdog. The catch then sets the count to -1.
                dataStream.EndWrite(asyncResult);
                // The count reported to the user is the requested length, so the mismatch check
                // below cannot see a short write.
                totalBytesSent = callbackObject.m_iNumBytesToSend;

                // The client may have been removed while the write was in flight. The watchdog is
                // stopped only if the entry still exists, and the byte count is reported either
                // way.
                if (secureTCPServer.ConnectedSocketList.ContainsKey(clientIndex))
                {
                    if (secureTCPServer.ConnectedSocketList[clientIndex].m_SocketTimeOutTimer != null && secureTCPServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        secureTCPServer.ConnectedSocketList[clientIndex].m_SocketTimeOutTimer.Stop();
                    }
                    if (totalBytesSent != callbackObject.m_iNumBytesToSend)
                    {
                        ErrorLog.Error(string.Format("SendDataAsyncCallback. Num Bytes to send {0} - num bytes actually sent {1} ", totalBytesSent, callbackObject.m_iNumBytesToSend));
                    }

                }
                else
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                        ErrorLog.Error(string.Format("SendDataAsyncCallback. Client Index  {0} is not valid.", clientIndex));
                }
            }
            catch (Exception e)
            {
                if (!(e is ObjectDisposedException ))
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Exception("SendDataAsyncCallback", e);
                    }
                }
                // -1 is both the value passed to the user callback and the trigger for the
                // disconnect in finally.
                totalBytesSent = -1;
            }
            try
            {
                // Callbacks are dispatched on the exact delegate type. Exceptions thrown by user
                // code are caught and logged only with extra developer logging.
                if (callbackObject.m_pSendOrReceiveFunctionCallback != null)
                {
                    if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(SecureTCPServerSendCallback))
                    {
                        SecureTCPServerSendCallback delegateFunction = (SecureTCPServerSendCallback)callbackObject.m_pSendOrReceiveFunctionCallback;
                        if (delegateFunction != null)
                        {
                            delegateFunction(secureTCPServer, clientIndex, totalBytesSent);
                        }
                    }
                    else if(callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(SecureTCPServerSendCallbackEx))
                    {
                        SecureTCPServerSendCallbackEx delegateFunction = (SecureTCPServerSendCallbackEx)callbackObject.m_pSendOrReceiveFunctionCallback;
                        if (delegateFunction != null)
	                    {
		                    delegateFunction(secureTCPServer, clientIndex, totalBytesSent, callbackObject.m_userSpecifiedObject);
	                    }
                    }
                    else
                    {
                        Logger.Error(String.Format("TCP Server: Invalid send callback type specified {0}. Not invoking callback ", callbackObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                    }
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataAsyncCallback-UserCallback", e);
                }  
            }
            finally
            {
                // The failed client is disconnected only after the user callback returns, so the
                // callback can still look up the client by its index.
                if (totalBytesSent == -1)
                {
                    // Skipped when State is exactly SERVER_NOT_LISTENING, as after DisconnectAll,
                    // or when the entry has already gone.
                    if (secureTCPServer.State != ServerState.SERVER_NOT_LISTENING && secureTCPServer.ConnectedSocketList.ContainsKey(clientIndex))
                    {
                        if (secureTCPServer.ConnectedSocketList[clientIndex].m_SocketTimeOutTimer != null && secureTCPServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            secureTCPServer.ConnectedSocketList[clientIndex].m_SocketTimeOutTimer.Stop();
                        }
                        secureTCPServer.Disconnect(clientIndex);                        
                    }
                }
            }
        }

        /// <summary>
        /// Sends a byte array from server to client asynchronously.
        /// Use SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SecureTCPServerSendCallback pFunctionCallback) when server accepts only one connection
        /// </summary>
        /// <param name="clientIndex">index of the client to which to send the data</param>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <param name="pFunctionCallback">callback function to be invoked when the send is done</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes SendDataAsync(uint clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend, SecureTCPServerSendCallback pFunctionCallback)
        {
            // Starts an asynchronous write to one client and returns SOCKET_OPERATION_PENDING once
            // BeginWrite is issued. The byte count arrives in SendDataAsyncCallback. If BeginWrite
            // was never reached, finally disconnects the client immediately.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            int tempRetVal = -1;
            ActiveSocket activeSocket = null;
            if (pBufferToSend == null || numBytesToSend == 0)
            {
                return SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
            }

            if (!ConnectedSocketList.TryGetValue(clientIndex, out activeSocket))
            {
                ErrorLog.Error(String.Format("SendDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            }
 
            try
            { 
                // A client that isn't connected skips the write. tempRetVal stays -1, and finally
                // disconnects it.
                if (activeSocket.socket.Client.Connected )
                {
                    bool writeable = false;
                    // On Mono or .NET the writability poll waits up to the configured poll
                    // timeout; otherwise it checks without waiting.
                    if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                    {
                        writeable = activeSocket.socket.Client.Poll(InitialParametersClass.SocketPollTimeout, SelectMode.SelectWrite);
                    }
                    else
                    {
                        writeable = activeSocket.socket.Client.Poll(0, SelectMode.SelectWrite);
                    }
    
                    if (!writeable)
                    {
                        Crestron.Infrastructure.Logger.Info(" Error - Socket not writeable. Closing socket \r\n");
                    }
                    else
                    {
                        if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            activeSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                        }
                        NetworkStream dataStream = activeSocket.socket.GetStream();

                        // The state carries the requested count, the index and the secure client.
                        // The callback reads the stream from that client, not from the dictionary
                        // entry.
                        dataStream.BeginWrite(pBufferToSend, offset, numBytesToSend, new AsyncCallback(SendDataAsyncCallback), new AsyncCallbackObject<SecureTcpClient>(this, numBytesToSend, clientIndex, pFunctionCallback, String.Empty, null, activeSocket.socket,null));
                        tempRetVal = 0;
                        errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
                    }
                }
            }
            catch (SocketException socketException)
            {
                if (socketException.ErrorCode != 10054)//10054 is socket forceably disconnected without doing a proper socket hand shake
                {
                    Crestron.Infrastructure.Logger.Error(" SendDataAsync: Send failed with error code " + Convert.ToString(socketException.ErrorCode));
                }
            }
            catch
            {
            }
            finally
            {
                // Unlike SendData, the disconnect here doesn't check State. It runs even after
                // DisconnectAll, where Disconnect finds no entry and only logs a notice.
                if (tempRetVal == -1)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                    Crestron.Infrastructure.Logger.Info("SendDataAsync: Socket closed\r\n"); 
                }
            }

            return errCode;
        }

        /// <summary>
        /// Sends a byte array from server to the specified client asynchronously.
        /// </summary>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <param name="pFunctionCallback">callback function to be invoked when the send is done</param>
        /// <returns>status of the operation</returns> 
        public SocketErrorCodes SendDataAsync(uint clientIndex, byte[] pBufferToSend, int numBytesToSend, SecureTCPServerSendCallback pFunctionCallback)
        {
            return SendDataAsync(clientIndex, pBufferToSend, 0, numBytesToSend, pFunctionCallback);
        }

        /// <summary>
        /// Sends a byte array from server to client asynchronously with the user specified object provided.
        /// Use SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SecureTCPServerSendCallbackEx pFunctionCallbackEx, object userSpecifiedCallbackObject) when server accepts only one connection
        /// </summary>
        /// <param name="pBufferToSend">buffer to send</param>
        /// <param name="numBytesToSend">number of bytes to send from the byte array</param>
        /// <param name="pFunctionCallback">callback function to be invoked when the send is done</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes SendDataAsync(uint clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend, SecureTCPServerSendCallbackEx pFunctionCallback, object userSpecifiedCallbackObject)
        {
            // Extended form of the indexed asynchronous send: the user object rides in the
            // callback state and is handed back with the byte count.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            ActiveSocket activeSocket = null;
            int tempRetVal = -1;

            if (pBufferToSend == null || numBytesToSend == 0)
            {
                return SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
            }

            if (!ConnectedSocketList.TryGetValue(clientIndex, out activeSocket))
            {
                ErrorLog.Error(String.Format("SendDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            }

            try
            {
                if ( activeSocket.socket.Client.Connected )
                {
                    bool writeable = false;
                    if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                    {
                        writeable = activeSocket.socket.Client.Poll(InitialParametersClass.SocketPollTimeout, SelectMode.SelectWrite);
                    }
                    else
                    {
                        writeable = activeSocket.socket.Client.Poll(0, SelectMode.SelectWrite);
                    }
    
                    if (!writeable)
                    {
                        Crestron.Infrastructure.Logger.Info(" Error - Socket not writeable. Closing socket \r\n");
                    }
                    else
                    {
                        if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            activeSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                        }
                        NetworkStream dataStream = activeSocket.socket.GetStream();

                        // userSpecifiedCallbackObject goes into the state object, and
                        // SendDataAsyncCallback passes it to the extended callback.
                        dataStream.BeginWrite(pBufferToSend, offset, numBytesToSend, new AsyncCallback(SendDataAsyncCallback), new AsyncCallbackObject<SecureTcpClient>(this, numBytesToSend, clientIndex, pFunctionCallback, String.Empty, userSpecifiedCallbackObject, activeSocket.socket, null));
                        tempRetVal = 0;
                        errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
                    }
                }
            }
            catch (SocketException socketException)
            {
                if (socketException.ErrorCode != 10054)//10054 is socket forceably disconnected without doing a proper socket hand shake
                {
                    Crestron.Infrastructure.Logger.Error(" SendDataAsync: Send failed with error code " + Convert.ToString(socketException.ErrorCode));
                }
            }
            catch
            {
            }
            finally
            {
                if (tempRetVal == -1)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }

            return errCode;
        }

        public SocketErrorCodes SendDataAsync(uint clientIndex, byte[] pBufferToSend, int numBytesToSend, SecureTCPServerSendCallbackEx pFunctionCallback, object userSpecifiedCallbackObject)
        {
            return SendDataAsync(clientIndex, pBufferToSend, 0, numBytesToSend, pFunctionCallback, userSpecifiedCallbackObject);
        }

        /// <summary>
        /// Disconnects from the remote host for the only client accepted by the server instance. 
        /// Use Disconnect(uint clientIndex) when the server accepts multiple client connections
        /// </summary>
        public SocketErrorCodes Disconnect()
        {
            // Stays SOCKET_INVALID_STATE only if an exception escapes. An empty table returns
            // SOCKET_NOT_CONNECTED.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_INVALID_STATE;
            
            try
            {
                if (ConnectedSocketList.Count != 0)
                {
                    // Disconnects the first entry in enumeration order, which with one client is
                    // the only client.
                    uint clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    errCode = Disconnect(clientIndex);
                }
                else
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Crestron.Infrastructure.Logger.Error(" Disconnect - Server has no connections.");
                    }
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception exception)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                    Crestron.Infrastructure.Logger.Exception("Disconnect:", exception);
            }

            return errCode;
        }

        /// <summary>
        /// Disconnects from the remote host for the specific client accepted by the server instance. 
        /// </summary>
        public SocketErrorCodes Disconnect(uint clientIndex)
        {
            // Single teardown path for one client, used by every failed send or receive. It stops
            // the watchdog, closes the socket unless the watchdog already did, clears the
            // reporting record, removes the entry, raises NO_CONNECT, frees the index, and
            // releases the WAN mapping. It returns SOCKET_OK even when a step throws after the
            // lookup.
            Socket clientSocketToClose = null;
            ActiveSocket currentActiveSocket=null;
            try
            {
                if (ConnectedSocketList.TryGetValue(clientIndex, out currentActiveSocket))
                {
                    clientSocketToClose = currentActiveSocket.socket.Client;
                }
                else
                {
                    ErrorLog.Notice(String.Format("Disconnect: Invalid client Index {0} ", clientIndex));
                    return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
                } 
  
                // Disposing the timer first keeps the watchdog from firing on a socket that is
                // about to be closed.
                if (currentActiveSocket.m_SocketTimeOutTimer != null)
                {
                    currentActiveSocket.m_SocketTimeOutTimer.Dispose();
                }
                // Shutdown of both directions is tried first, and its failure is ignored. Close
                // then runs regardless.
                if (!currentActiveSocket.sendOrReceiveTimedout)//if true, already called Close on socket from timer function
                {
                    try
                    {
                        clientSocketToClose.Shutdown(SocketShutdown.Both);
                    }
                    catch //If error occurs, continue - no need to log
                    {
                    }
                    clientSocketToClose.Close();
                }
                // Clears the record under the connection's reporting id, which frees that id. The
                // entry is read from the dictionary before it is removed just below.
                UpdateDSMemoryRegion(currentActiveSocket.m_iSocketReportingIndexForConsoleCommand, null, SocketStatus.SOCKET_STATUS_NO_CONNECT, CrestronEnvironment.GetLocalTime(), ConnectedSocketList[clientIndex].eEthernetAdapter);
                
                try
                {
                    m_pConnectedSocketListCriticalSection.Enter();
                    ConnectedSocketList.Remove(clientIndex);
                    // The CONNECTED flag is cleared only when the last client is removed, inside
                    // the lock. Example: with 2 clients, the first Disconnect keeps the flag; the
                    // second clears it.
                    if (ConnectedSocketList.Count == 0)
                    {
                        State &= ~ServerState.SERVER_CONNECTED;
                    }
                }
                finally
                {
                    m_pConnectedSocketListCriticalSection.Leave();
                }

                // The event fires after the entry is removed, so handlers calling lookups with
                // this index get not-found results.
                CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_NO_CONNECT);
                // The index goes back to the pool, so a later connection can receive the same
                // index.
                m_InternalSockedIdClass.ReleaseSocketId(clientIndex);
            }
            catch (Exception exception)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                    Crestron.Infrastructure.Logger.Exception("Disconnect:", exception);
            }
            finally
            {
                // Runs even when a step above threw. The WAN count drops for every connection that
                // opened the port.
                if (currentActiveSocket != null && currentActiveSocket.openedPortOnWanSide)
                {
                    m_iOpenedPortsOnWanSide--;
                    // The port mapping is removed only for single-client servers. With several
                    // clients the mapping stays in place until DisconnectAll or HandleLinkLoss
                    // removes it.
                    if (MaxNumberOfClientSupported == 1)
                    {
                        if (!EthernetCommandUtilityNativeInterface.iMXPATRemove((uint)m_iPortNumber, "TCP"))
                        {
                            Crestron.Infrastructure.Logger.Error(" TCPServer - Unable to remove port mapping for LAN side on device disconnect.");
                        }
                    }
                }
            }

            return SocketErrorCodes.SOCKET_OK;
        }

        /// <summary>
        /// Disconnects from the remote host for all clients accepted by the server instance
        /// </summary>
        public void DisconnectAll()
        {
            // Stops the listener, then closes and removes every client and releases the port
            // mapping. State is forced to exactly SERVER_NOT_LISTENING before the sockets close.
            try
            {
                Stop();
                // With State exactly SERVER_NOT_LISTENING, failing send and receive callbacks
                // triggered by the closes below skip their own Disconnect. Only ReceiveDataAsync
                // and the indexed SendDataAsync overloads disconnect without checking State.
                State = ServerState.SERVER_NOT_LISTENING;
                try
                {
                    m_pConnectedSocketListCriticalSection.Enter();
                    if (ConnectedSocketList.Count != 0)
                    {
                        ActiveSocket currentSocket;
                        DateTime lt = CrestronEnvironment.GetLocalTime();
                        // Runs under the list lock. Each client is closed and announced, its timer
                        // disposed, its index freed and its reporting record cleared; the
                        // dictionary is emptied only after the loop.
                        foreach (uint clientIndex in ConnectedSocketList.Keys)
                        {
                            currentSocket = ConnectedSocketList[clientIndex];

                            try
                            {
                                currentSocket.socket.Close();
                                CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_NO_CONNECT);
                            }
                            catch (Exception e)
                            {
                                if (InitialParametersClass.IsShowExtraEnabled)
                                {
                                    Crestron.Infrastructure.Logger.Exception(String.Format("DisconnectAll- Closing socket at Index {0}:", clientIndex), e);
                                }
                            }

                            if (currentSocket.m_SocketTimeOutTimer != null)
                            {
                                currentSocket.m_SocketTimeOutTimer.Dispose();
                            }

                            // The index is freed before the reporting record is cleared. The two
                            // use separate pools, so the order doesn't affect either one.
                            m_InternalSockedIdClass.ReleaseSocketId(clientIndex);

                            UpdateDSMemoryRegion(currentSocket.m_iSocketReportingIndexForConsoleCommand, null, SocketStatus.SOCKET_STATUS_NO_CONNECT, lt, currentSocket.eEthernetAdapter);
                        }
                        ConnectedSocketList.Clear();
                    }
                }
                finally
                {
                    m_pConnectedSocketListCriticalSection.Leave();
                }
            }
            catch (Exception exception)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                    Crestron.Infrastructure.Logger.Exception("DisconnectAll:", exception);
            }
            finally
            {
                // On devices with external interfaces, the mapping is removed if any connection
                // opened it or if the server allows more than one client, since Disconnect leaves
                // the mapping in place for multi-client servers.
                if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
                    if (m_iOpenedPortsOnWanSide != 0 || MaxNumberOfClientSupported > 1)
                    {
                        if (!Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.iMXPATRemove((uint)m_iPortNumber, "TCP"))
                        {
                            Crestron.Infrastructure.Logger.Error(" TCPServer - Unable to remove port mapping for LAN side on device disconnectall.");
                        }
                        m_iOpenedPortsOnWanSide = 0;
                    }
                // Reapplied in finally so State ends exactly at SERVER_NOT_LISTENING even if an
                // exception cut the cleanup short.
                State = ServerState.SERVER_NOT_LISTENING;
            }
        }
        
        /// <summary>
        /// Checks if a connection is pending
        /// </summary>
        /// <returns>true if there are pending connections waiting to be accepted</returns>
        public bool Pending()
        {
            // Asks the listener whether connections are queued. The always-accept callback uses it
            // to drain the queue when the server is full.
            if (m_pActiveSecureListener != null && m_pActiveSecureListener.Server != null)
            {
                return m_pActiveSecureListener.Pending();
            }
            // Without a listener there is nothing to query, so the call throws instead of
            // returning false.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Stops the server. No more incoming requests to accept. 
        /// Each socket that was opened still exists and can be utilized until it is manually closed or remote host closes it
        /// </summary>
        public void Stop()
        {
            // Ends listening but keeps the connected clients. Clearing alwaysAccept first means
            // that when a pending accept completes with ObjectDisposedException, it doesn't
            // re-arm.
            try
            {
                alwaysAccept = false;
                if (m_pActiveSecureListener != null)
                {
                    m_pActiveSecureListener.Stop();
                    if (m_pActiveSecureListener.Server != null)
                    {
                        m_pActiveSecureListener.Server.Stop();
                    }
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Crestron.Infrastructure.Logger.Exception("StopTCPServer:", e);
                }
            }
            finally
            {
                // The flags change in finally, so State shows not-listening even if stopping
                // threw. The CONNECTED flag is kept.
                State &= ~ServerState.SERVER_LISTENING;
                State |= ServerState.SERVER_NOT_LISTENING;
            }
        }

        /// <summary>
        /// Blocking receive for one client into its IncomingDataPacket, starting at offset. It
        /// returns the byte count, 0 when the peer closed or the read threw, or -1 for an unknown
        /// index or a failed poll. Any NO_CONNECT outcome disconnects the client in finally, unless
        /// State is exactly SERVER_NOT_LISTENING.
        /// </summary>
        public int ReceiveData(uint clientIndex, int offset)
        {
            int numberOfBytesReceived = 0;
            ActiveSocket activeSocket = null;

            if (!ConnectedSocketList.TryGetValue(clientIndex, out activeSocket))
            {
                ErrorLog.Error(String.Format("Receive: Invalid client Index {0} ", clientIndex));
                return -1;
            }

            try
            {
                // The watchdog is armed for the whole wait, including the indefinite poll. If no
                // data comes within the interval, the timer closes the socket and the poll or read
                // fails.
                if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    activeSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                // When ClearIncomingDataBuffer is true, the whole buffer is zeroed, including
                // bytes before offset, so data kept from an earlier read is lost.
                ClearClientBuffer(activeSocket);
                // Poll with -1 blocks until the socket is readable or closed. A false result marks
                // the client not connected and raises the event here; finally then removes it.
                if (!activeSocket.socket.Client.Poll(-1, SelectMode.SelectRead))
                {
                    ErrorLog.Info(" ReceiveData SocketPoll function returns false. \r\n");
                    activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_NO_CONNECT);
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    return -1;
                }
                if (activeSocket.socket.Client.Connected)
                {
                    NetworkStream dataStream = activeSocket.socket.GetStream();
                    // Reads at most the free space after offset. Example: with a 4096-byte buffer
                    // and offset 100, up to 3996 bytes land in positions 100 to 4095.
                    numberOfBytesReceived = dataStream.Read(activeSocket.IncomingDataPacket, offset, activeSocket.IncomingDataPacket.Length - offset);

                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    // A zero-byte read means the peer closed the connection. The client is then
                    // marked not connected, and finally disconnects it.
                    if(numberOfBytesReceived <= 0)
                    {
                        activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    }
                    
                }
                else
                {
                    activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    ErrorLog.Info(" ReceiveData: remote socket disconnected. \r\n");
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(String.Format("ReceiveData: {0} ", numberOfBytesReceived ));
                    if (!(ex is ThreadStateException || ex is System.IO.IOException || ex is ObjectDisposedException || ex is ThreadAbortException))
                    {
                        ErrorLog.Exception("Server Rcv Data", ex);
                    }
                }
                // An exception makes the call return 0 and marks the client not connected, so
                // finally removes it.
                numberOfBytesReceived = 0;
                activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }
            finally
            {
                // Same exact-equality rule as in SendData: after DisconnectAll the client is not
                // disconnected again here.
                if (State != ServerState.SERVER_NOT_LISTENING && activeSocket.eSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }
            return numberOfBytesReceived;
        }

        /// <summary>
        /// Reads into the start of the buffer.
        /// </summary>
        public int ReceiveData(uint clientIndex)
        {
            return ReceiveData(clientIndex, 0);
        }   

        /// <summary>
        /// Starts a receive asynchronously for the first client accepted by the server
        /// </summary>
        /// <param name="pReceiveCallback">the callback function to invoke when incoming data appears</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes ReceiveDataAsync(SecureTCPServerReceiveCallback pReceiveCallback)
        {
            // Starts an asynchronous receive for the first entry in enumeration order. With no
            // clients it returns SOCKET_NOT_CONNECTED and no callback is set up.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            uint clientIndex=0;
            try
            {
                 clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }   
           
            if(errCode == SocketErrorCodes.SOCKET_OK)
            return ReceiveDataAsync(clientIndex,pReceiveCallback);
            
            return errCode;
        }

        public SocketErrorCodes ReceiveDataAsync(SecureTCPServerReceiveCallbackEx pReceiveCallback, object userSpecifiedCallbackObject)
        {
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            uint clientIndex = 0;
            try
            {
                clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            if (errCode == SocketErrorCodes.SOCKET_OK)
                return ReceiveDataAsync(clientIndex, pReceiveCallback, userSpecifiedCallbackObject);

            return errCode;
        }

        /// <summary>
        /// Completion of a BeginRead from ReceiveDataAsync. It ends the read, stops the watchdog,
        /// hands the byte count to the user callback, and then disconnects the client if the count
        /// is 0 or less. The data itself is already in the client's IncomingDataPacket.
        /// </summary>
        private static void ReceiveDataAsyncCallback(IAsyncResult iar)
        {
 
            AsyncCallbackObject<SecureTcpClient> callbackObject = iar.AsyncState as AsyncCallbackObject<SecureTcpClient>;
            if (callbackObject == null)
            {
                throw new InvalidOperationException("Missing Secure TCP context.");
            } 
            SecureTCPServer secureTCPServer = (SecureTCPServer)callbackObject.m_UDPTCPServerOrTCPClient;
            SecureTcpClient currentClient =  callbackObject.m_ActualClient;

            uint clientIndex = callbackObject.m_iClientIndex;

            ActiveSocket currentSocket = null;
            int numberOfBytesReceived = 0;

            try
            {
                // A failed EndRead is swallowed and leaves the count at 0, which the user sees as
                // zero bytes and which later disconnects the client.
                try
                {
                    NetworkStream dataStream = currentClient.GetStream();
                    numberOfBytesReceived = dataStream.EndRead(iar);
                }
                catch
                {
                }

                // currentSocket stays null if the client was already removed. finally then skips
                // the disconnect.
                if (secureTCPServer.ConnectedSocketList.TryGetValue(clientIndex, out currentSocket))
                {
                    if (currentSocket.m_SocketTimeOutTimer != null && secureTCPServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentSocket.m_SocketTimeOutTimer.Stop();
                    }
                }
                else
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                        ErrorLog.Error(string.Format("ReceiveDataAsyncCallback. Client Index {0} is not valid.", clientIndex));
                }
            }
            catch (Exception e)
            {
                if (!(e is ObjectDisposedException ))
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Exception("ReceiveDataAsyncCallback", e);
                    }
                }
            }
            // User callbacks run before the disconnect, so a callback can still read the buffer
            // and query the client by index even when the count is 0.
            try
            {
                if (callbackObject.m_pSendOrReceiveFunctionCallback != null)
                {
                    if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(SecureTCPServerReceiveCallback))
                    {
                        SecureTCPServerReceiveCallback delegateFunction = (SecureTCPServerReceiveCallback)callbackObject.m_pSendOrReceiveFunctionCallback;
                        if (delegateFunction != null)
                        {
                            delegateFunction(secureTCPServer, clientIndex, numberOfBytesReceived);
                        }
                    }
                    else if(callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(SecureTCPServerReceiveCallbackEx))
                    {
                        SecureTCPServerReceiveCallbackEx delegateFunction = (SecureTCPServerReceiveCallbackEx)callbackObject.m_pSendOrReceiveFunctionCallback;
                        if (delegateFunction != null)
                        {
                            delegateFunction(secureTCPServer, clientIndex, numberOfBytesReceived, callbackObject.m_userSpecifiedObject);
                        }
                    }
                    else
                    {
                        Logger.Error(String.Format("TCP Server: Invalid receive callback type specified {0}. Not invoking callback ", callbackObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                    }
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("ReceiveDataAsyncCallback-UserCallback", e);
                } 
            }
            finally
            {
                // Zero bytes means the peer closed or the read failed. The client is removed only
                // if it is still in the table and State isn't exactly SERVER_NOT_LISTENING.
                if (numberOfBytesReceived <= 0)
                {
                    if (secureTCPServer.State != ServerState.SERVER_NOT_LISTENING && currentSocket !=null)
                    {
                        if (currentSocket.m_SocketTimeOutTimer != null && secureTCPServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            currentSocket.m_SocketTimeOutTimer.Stop();
                        }
                        secureTCPServer.Disconnect(clientIndex);
                    }
                }
            }
        }  

        /// <summary>
        /// Starts a receive asynchronously for the specific client accepted by the server
        /// </summary>
        /// <param name="clientIndex">the index of the client whose data we need to receive for</param>
        /// <param name="pReceiveCallback">the callback function to invoke when incoming data appears</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes ReceiveDataAsync(uint clientIndex, SecureTCPServerReceiveCallback pReceiveCallback, int offset)
        {
            // Starts an asynchronous read into the client's buffer from offset and returns
            // SOCKET_OPERATION_PENDING. The result is delivered through ReceiveDataAsyncCallback.
            // An unknown index returns SOCKET_NOT_CONNECTED, not the invalid-index code the send
            // methods use.
            ActiveSocket activeSocket = null;
            int tempRetVal = 0;
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;

            if (!ConnectedSocketList.TryGetValue(clientIndex, out activeSocket))
            {
                ErrorLog.Error(String.Format("ReceiveDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
 
            try
            {
                // The buffer is cleared here, before the read starts, and not in the callback.
                // After the callback fires, the data stays until the next receive.
                ClearClientBuffer(activeSocket);
                if (activeSocket.socket.Client.Connected)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                    }
                    NetworkStream dataStream = activeSocket.socket.GetStream();
                    // Offset and remaining length follow the synchronous ReceiveData. The state
                    // carries 0 in the byte-count field and a null user object.
                    dataStream.BeginRead(activeSocket.IncomingDataPacket, offset, activeSocket.IncomingDataPacket.Length - offset, new AsyncCallback(ReceiveDataAsyncCallback), new AsyncCallbackObject<SecureTcpClient>(this, 0, clientIndex, pReceiveCallback, String.Empty, null, activeSocket.socket, null));
                }
                else
                {
                    activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    ErrorLog.Info(" ReceiveDataAsync: remote socket disconnected. \r\n");
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(String.Format("ReceiveDataAsync: {0} ", tempRetVal));
                    if (!(ex is ThreadStateException || ex is System.IO.IOException || ex is ObjectDisposedException || ex is ThreadAbortException))
                    {
                        ErrorLog.Exception("ReceiveDataAsync:", ex);
                    }
                }
                tempRetVal = 0;
                activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }
            finally
            {
                // A client found disconnected, or any exception, removes the client at once.
                // Unlike ReceiveData, this doesn't depend on State.
                if (activeSocket.eSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }

            return errCode;
        }

        public SocketErrorCodes ReceiveDataAsync(uint clientIndex, SecureTCPServerReceiveCallback pReceiveCallback)
        {
            return ReceiveDataAsync(clientIndex, pReceiveCallback, 0);
        }

        /// <summary>
        /// Starts a receive asynchronously for the specific client accepted by the server
        /// </summary>
        /// <param name="clientIndex">the index of the client whose data we need to receive for</param>
        /// <param name="pReceiveCallback">the callback function to invoke when incoming data appears</param>
        /// <returns>status of the operation</returns>
        public SocketErrorCodes ReceiveDataAsync(uint clientIndex, SecureTCPServerReceiveCallbackEx pReceiveCallback, int offset, object userSpecifiedCallbackObject)
        {
            // Extended form of the indexed asynchronous receive: the user object is stored in the
            // read state and handed to the extended callback along with the byte count.
            ActiveSocket activeSocket = null;
            int tempRetVal = 0;

            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;

            if (!ConnectedSocketList.TryGetValue(clientIndex, out activeSocket))
            {
                ErrorLog.Error(String.Format("ReceiveDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
 
            try
            {
                ClearClientBuffer(activeSocket);
                if (activeSocket.socket.Client.Connected)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                    }
                    NetworkStream dataStream = activeSocket.socket.GetStream();
                    dataStream.BeginRead(activeSocket.IncomingDataPacket, offset, activeSocket.IncomingDataPacket.Length - offset, new AsyncCallback(ReceiveDataAsyncCallback), new AsyncCallbackObject<SecureTcpClient>(this, 0, clientIndex, pReceiveCallback, String.Empty, userSpecifiedCallbackObject, activeSocket.socket, null));
                }
                else
                {
                    activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    ErrorLog.Info(" ReceiveDataAsync: remote socket disconnected. \r\n");
                    errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(String.Format("ReceiveDataAsync: {0} ", tempRetVal));
                    if (!(ex is ThreadStateException || ex is System.IO.IOException || ex is ObjectDisposedException || ex is ThreadAbortException))
                    {
                        ErrorLog.Exception("ReceiveDataAsync:", ex);
                    }
                }
                tempRetVal = 0;
                activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }
            finally
            {
                if (activeSocket.eSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
                {
                    if (activeSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        activeSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }

            return errCode;
        }

        /// <summary>
        /// Reads into the start of the buffer and carries the user object through to the extended
        /// callback.
        /// </summary>
        public SocketErrorCodes ReceiveDataAsync(uint clientIndex, SecureTCPServerReceiveCallbackEx pReceiveCallbackEx, object userSpecifiedCallbackObject)
        {
            return ReceiveDataAsync(clientIndex, pReceiveCallbackEx, 0, userSpecifiedCallbackObject);
        }

        /// <summary>
        /// Checks if data is available on the first client accepted by the server
        /// </summary>
        public bool DataAvailable
        {
            get
            {
                bool isDataAvailable;
                try
                {
                    // Looks at the first client in enumeration order. With no clients, or on any
                    // failure, the result is false.
                    uint clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    isDataAvailable = GetIfDataAvailableForSpecificClient(clientIndex);
                }
                catch
                {
                    isDataAvailable = false;
                }
                return isDataAvailable;
            }
        }

        /// <summary>
        /// Checks if data is available on the specified client accepted by the server
        /// </summary>
        /// <param name="clientIndex">the index of the client whose data availability we need to check</param>
        /// <returns>true if data is available for clientIndex, false otherwise</returns>
        public bool GetIfDataAvailableForSpecificClient(uint clientIndex)
        {
            Socket clientSocket = null;
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    clientSocket = ConnectedSocketList[clientIndex].socket.Client;
                }
                else
                {
                    ErrorLog.Error(String.Format("DataAvailable: Invalid client Index {0} ", clientIndex));
                    return false;
                }

                // True when the socket reports any unread bytes. Example: Available of 12 converts
                // to true and 0 to false.
                return Convert.ToBoolean(clientSocket.Available);
            }
            catch
            {
                // right now just return that there was an error
            }

            return false;
        }

        /// <summary>  
        /// If this flag is set to true, the incoming data buffer is cleared before each receive [ReceiveData, ReceiveDataAsync].
        /// </summary>
        public Boolean ClearIncomingDataBuffer
        {
            get;
            set;
        }

        /// <summary>
        /// Clears the full buffer length, subject to ClearIncomingDataBuffer.
        /// </summary>
        private void ClearClientBuffer(ActiveSocket clientSocket)
        {
            ClearClientBuffer(clientSocket, clientSocket.IncomingDataPacket.Length);
        }

        private void ClearClientBuffer(ActiveSocket clientSocket, int lengthToClear)
        {
            // When the property is false, the buffer keeps its earlier contents and a new read
            // simply overwrites the bytes it receives.
            if (ClearIncomingDataBuffer)
            {
                clientSocket.ClearBuffer(lengthToClear);
            }
        }

        /// <summary>
        /// Receives data synchronously for the first client only accepted by this server instance using ReceiveData(clientIndex)
        /// This function should not be used when server is accpeting multiple connections. Pass the client index to 
        /// the ReceiveData function for that
        /// </summary>
        /// <returns>number of bytes received, -1 if there is no connection</returns>
        public int ReceiveData()
        {
            // Single-client helper: reads from the first entry. With no clients it returns -1,
            // which is also ReceiveData's unknown-index result.
            SocketErrorCodes errCode = SocketErrorCodes.SOCKET_OK;
            uint clientIndex = 0;
            try
            {
                clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                errCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            if (errCode == SocketErrorCodes.SOCKET_OK)
                return ReceiveData(clientIndex);

            return -1;
        }

        /// <summary>
        /// Checks if a client index still has a connection currently with this server instance
        /// </summary>
        /// <param name="clientIndex">the index of the client that needs to be checked for status</param>
        /// <returns>true or false</returns>
        public Boolean ClientConnected(uint clientIndex)
        {
            // Reports the socket's Connected flag, which reflects the last operation on it. A peer
            // that vanished silently may still show true until a send or receive fails.
            try
            {
                ActiveSocket activeSocket = null;
                if (ConnectedSocketList.TryGetValue(clientIndex, out activeSocket))
                {
                    return activeSocket.socket.Client.Connected;
                }
                ErrorLog.Error(String.Format("ClientConnected: Invalid client Index {0} ", clientIndex));
                return false;
            }
            catch
            {
                // right now just return that there was an error
            }

            return false;
        }

        /// <summary>
        /// Drops every entry that is still listed after a link outage, under the list lock. Timers
        /// are disposed, indices freed and reporting records cleared, but sockets are not closed
        /// and no status-change events are raised. HandleLinkLoss has already closed the connected
        /// ones and announced LINK_LOST.
        /// </summary>
        public void HandleLinkUp()
        {
            try
            {
                m_pConnectedSocketListCriticalSection.Enter();
                if (ConnectedSocketList.Count != 0)
                {
                    foreach (KeyValuePair<UInt32, ActiveSocket> pair in ConnectedSocketList)
                    {
                        if (pair.Value.m_SocketTimeOutTimer != null)
                        {
                            pair.Value.m_SocketTimeOutTimer.Dispose();
                        }
                        m_InternalSockedIdClass.ReleaseSocketId(pair.Key);
                        UpdateDSMemoryRegion(pair.Value.m_iSocketReportingIndexForConsoleCommand, null, SocketStatus.SOCKET_STATUS_NO_CONNECT, CrestronEnvironment.GetLocalTime(), pair.Value.eEthernetAdapter);
                    }
                    // After the clear the CONNECTED flag in State is left as it was. Only
                    // Disconnect clears it.
                    ConnectedSocketList.Clear();
                }
            }
            finally
            {
                m_pConnectedSocketListCriticalSection.Leave();
            }
        }
         
        /// <summary>
        /// Closes every connected client and marks each one LINK_LOST with an event, but keeps the
        /// entries in the table. HandleLinkUp removes them later. Any WAN port mapping is removed
        /// afterwards, outside the list lock.
        /// </summary>
        public void HandleLinkLoss()
        {
            try
            {
                m_pConnectedSocketListCriticalSection.Enter();
                ActiveSocket activeSocket; 

                foreach (uint clientIndex in ConnectedSocketList.Keys)
                {
                    activeSocket = ConnectedSocketList[clientIndex];
                    // Only sockets still connected are closed. Every entry is marked LINK_LOST
                    // regardless.
                    if (activeSocket.socket.TcpClient.Client.Connected)
                    {
                        activeSocket.socket.Close();
                    }
                    activeSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_LINK_LOST;
                    CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_LINK_LOST);
                }
            }
            finally
            {
                m_pConnectedSocketListCriticalSection.Leave();
            }
           
            // The mapping is removed once, whatever the client limit, and the count is reset so
            // later disconnects don't try to remove it again.
            if (m_iOpenedPortsOnWanSide != 0)
            {//there was a port opened on the LAN side - remove it
                if (!Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.iMXPATRemove((uint)m_iPortNumber, "TCP"))
                {
                    Crestron.Infrastructure.Logger.Error(" TCPServer - Unable to remove port mapping for LAN side on link loss.");
                }
                m_iOpenedPortsOnWanSide = 0;
            }
        }
    }    
}
