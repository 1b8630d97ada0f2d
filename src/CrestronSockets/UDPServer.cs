/*
 * Wraps a TalsavoUDPServer socket object as a datagram endpoint with status tracking, adapter
 * selection, packet filtering and a shared send/receive timeout. EnableUDPServer checks the ports
 * and the address, resolves hostnames and picks an adapter. It may open a port mapping, then
 * creates m_UDPServer and sets the status to CONNECTED. Every send and receive method checks that
 * status first, and DisableUDPServer undoes the setup. Received datagrams land in one shared
 * buffer and pass through ParseIncomingData, which drops blocked, off-subnet or self-sent packets
 * and records the sender so SendDataEx can reply. One CTimer is reset before each socket operation
 * and stopped after it; if it fires, the connection is torn down and the status drops to
 * NO_CONNECT.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// Implements the UDP Server class that is used to create a UDP Server (connectionless) on the control system.
    /// </summary>
    public class UDPServer : IDisposable
    {

        /// <summary>
        /// Address string given at construction or by the last EnableUDPServer call. It is reused
        /// by the parameterless EnableUDPServer and by GetUdpEndPoint to choose the IPv4 or IPv6
        /// receive endpoint.
        /// </summary>
        String m_sAddressToAcceptConnectionFrom;
        /// <summary>
        /// Local port requested by the caller; 0 asks the operating system to pick one. This field
        /// keeps the 0 even after binding, and only the PortNumber getter reports the port actually
        /// assigned.
        /// </summary>
        int m_iPortNumber;
        /// <summary>
        /// Set by SocketTimerFunction when the timeout fires and cleared by EnableUDPServer and
        /// ResetSocketTimeOutTimer. While it is true, DisableUDPServer skips a second
        /// DisableServerConnection, and ReceiveData does not log the exception raised by the
        /// interrupted receive.
        /// </summary>
        private bool m_bSocketTimedout;
        /// <summary>
        /// Address to accept connection from. This might be specified as a IP address or as a hostname
        /// As long as the hostname can be resolved.
        /// </summary>
        public string AddressToAcceptConnectionFrom
        {
            get
            {
                return m_sAddressToAcceptConnectionFrom;
            }
            set
            {

                m_sAddressToAcceptConnectionFrom = value;
            }
        }
        /// <summary>
        /// Local IP address of server.
        /// </summary>
        public string LocalAddressOfServer { get; private set; }
	        
        /// <summary>
        /// Remote port stored in UDPServerRemoteEndPoint at enable time; the send methods without
        /// an address use that endpoint as their destination. EnableUDPServer accepts only 1 to
        /// 65535 here, so a value of 0 makes enabling fail.
        /// </summary>
        int m_iRemotePortNumber;
        /// <summary>
        /// The one receive buffer shared by ReceiveData, both ReceiveDataAsync overloads, the async
        /// receive callback and the IncomingDataBuffer property. Its length is fixed at
        /// construction and is also passed to TalsavoUDPServer.
        /// </summary>
        byte[] m_pIncomingDataPacket;
        /// <summary>
        /// Timeout in milliseconds. A value of 0 turns the timer off, because every reset and stop
        /// call first checks that this value is nonzero. A change takes effect at the next
        /// ResetSocketTimeOutTimer call.
        /// </summary>
        int m_iSocketSendOrReceiveTimeOutInMs;
        /// <summary>
        /// Timeout value. This timeout is used when sending or receiving data. If data 
        /// is not received in this amount the receive callback will be invoked indicating that 0 bytes has been received.
        /// It is application responsibility to call the ReceiveData function once more after this receive.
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
        /// Created by EnableUDPServer with SocketTimerFunction as its callback and a due time of
        /// -1, then rearmed by ResetSocketTimeOutTimer before each send or receive. It stays null
        /// until the first successful enable.
        /// </summary>
        private CTimer m_SocketTimeOutTimer;
        /// <summary>
        /// Gate for every operation: sends and receives need SOCKET_STATUS_CONNECTED, and
        /// EnableUDPServer needs SOCKET_STATUS_NO_CONNECT. Receive failures, zero-byte reads, the
        /// timer and HandleLinkLoss move it out of CONNECTED.
        /// </summary>
        private SocketStatus m_eSocketStatus;

        /// <summary>
        /// Critical section for preventing race conditions from multiple threads
        /// </summary>
        private CCriticalSection m_oServerConnectCriticalSection;
        /// <summary>
        /// Holds the bound socket through ActiveSocket. Set by EnableUDPServer and reset to null by
        /// DisableUDPServer. Many methods check it for null separately from the status, because the
        /// timer callback can disable the connection without clearing the reference.
        /// </summary>
        TalsavoUDPServer m_UDPServer;

        /// <summary>
        /// Adapter chosen from the address during EnableUDPServer. When external interfaces exist
        /// it is worked out only while it is still ETHERNET_INVALID, so the first choice is kept
        /// across later re-enables of the same object.
        /// </summary>
        private EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS m_eEthernetAdapter;
        /// <summary>
        /// True when EnableUDPServer opened a port mapping. DisableUDPServer and HandleLinkLoss
        /// remove the mapping only while it is set and then clear it, so one mapping is never
        /// removed twice.
        /// </summary>
        private bool m_bOpenedPortOnWanSide;
        /// <summary>
        /// Parsed address used when the port mapping was opened; DisableUDPServer and
        /// HandleLinkLoss remove the mapping with it.
        /// </summary>
        private IPAddress m_oPortMappingAddress;
        /// <summary>
        /// Port number the UDP server is connected to. If the UDP server object was not specified a port number during creation.
        /// Or after instantiating the server object, the port number will be set to 0.
        /// </summary>
        public int PortNumber
        {
            get
            {
                // When the configured port is 0 and the server is connected, the port bound by the
                // operating system is read from the socket's local endpoint. For example, if
                // enabling with local port 0 binds to 54321, this returns 54321 while
                // m_iPortNumber stays 0. In every other unconnected case it returns 0.
                if (m_iPortNumber == 0)
                {
                    if (m_eSocketStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                    {
                        if (m_UDPServer != null)
                        {
                            IPEndPoint ipAddress = m_UDPServer.ActiveSocket.LocalEndPoint as IPEndPoint;
                            if (ipAddress != null)
                            {
                                return ipAddress.Port;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        return 0;
                    }
                    return 0;
                }
                return m_iPortNumber;
            }
            set
            {
                m_iPortNumber = value;
            }
        }
        /// <summary>
        /// Port number from which the UDP server is accepting connections. 
        /// If this is specified as 0, the UDP server will 
        /// accept connections from any port number.
        /// </summary>
        public int RemotePortNumber
        {
            get
            {
                return m_iRemotePortNumber;
            }
            set
            {
                m_iRemotePortNumber = value;
            }
        }

        /// <summary>
        /// Subnet masks and IP addresses of the bound adapter. SetSpecificSubnetMask fills them,
        /// and ParseIncomingData passes them to CheckForSubnetMatch. They stay null until a
        /// specific adapter has been selected.
        /// </summary>
        List<CrestronEthernetHelper.IpMaskInfo> netMasks;
        List<IPAddress> ipAddrs;
        /// <summary>
        /// Loads the masks for the given adapter, and loads its IP addresses only if the mask
        /// lookup succeeds. A failed lookup leaves ipAddrs as it was.
        /// </summary>
        private void SetSpecificSubnetMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter)
        {
            if (CrestronEthernetHelper.GetNetMasksAsUInt64(eWhichAdapter, out netMasks))
            {
                CrestronEthernetHelper.GetIpAddresses(eWhichAdapter, out ipAddrs);
            }
        }
	

        /// <summary>
        /// Which adapter to bind the UDP server instance to.
        /// This is an enum of type EthernetAdapterType. You can specify multiple adapters
        /// using bitwise OR'ing, eg EthernetLANAdapter | EthernetCSAdapter
        /// </summary>
        public EthernetAdapterType EthernetAdapterToBindTo
        {
            get
            {
                return m_uiEthernetAdapterToBindToReturnToUser;
            }
            set
            {
                // Reduces the flag value to a single adapter. If exactly one of LAN, CS or LAN2 is
                // set, the internal enum takes the value. If two or more are set, a later branch
                // finds one already chosen and resets the enum to EthernetUnknownAdapter. For
                // example, EthernetLANAdapter | EthernetCSAdapter first stores the combined value
                // in the LAN branch, and the CS branch then resets it to Unknown, so no subnet
                // masks are loaded.
                bool alreadySpecifiedAlready = false;
                m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                m_uiEthernetAdapterToBindToReturnToUser = value;

                if ((value & EthernetAdapterType.EthernetLANAdapter) == EthernetAdapterType.EthernetLANAdapter)
                {
                    m_eEthernetAdapterToBindToEnum = value;
                    alreadySpecifiedAlready = true;
                }

                if ((value & EthernetAdapterType.EthernetCSAdapter) == EthernetAdapterType.EthernetCSAdapter)
                {
                    if (!alreadySpecifiedAlready)
                    {
                        m_eEthernetAdapterToBindToEnum = value;
                        alreadySpecifiedAlready = true;
                    }
                    else
                    {
                        m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                    }
                }

                if ((value & EthernetAdapterType.EthernetLAN2Adapter) == EthernetAdapterType.EthernetLAN2Adapter)
                {
                    if (!alreadySpecifiedAlready)
                    {
                        m_eEthernetAdapterToBindToEnum = value;
                        alreadySpecifiedAlready = true;
                    }
                    else
                    {
                        m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                    }
                }

                // Only a single recognised adapter loads masks; Unknown, which also covers every
                // combined value, falls to the default case and loads nothing. Each case passes
                // its own adapter constant to SetSpecificSubnetMask.
                switch (m_eEthernetAdapterToBindToEnum)
                {
                    case EthernetAdapterType.EthernetLANAdapter:
                        // With external Ethernet interfaces the LAN adapter maps to ETHERNET_ADAPTERID_LAN;
                        // without them it maps to ETHERNET_ADAPTERID_INTERNAL.
                        if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
                            SetSpecificSubnetMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN);
                        else
                            SetSpecificSubnetMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL);
                        break;
                    case EthernetAdapterType.EthernetCSAdapter:
                        SetSpecificSubnetMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS);
                        break;
                    case EthernetAdapterType.EthernetLAN2Adapter:
                        SetSpecificSubnetMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Single adapter used for subnet filtering and for the port-mapping decision;
        /// EthernetUnknownAdapter when none or several were requested.
        /// </summary>
        private EthernetAdapterType m_eEthernetAdapterToBindToEnum;
        /// <summary>
        /// The exact value the caller set, returned unchanged by the getter even when the internal
        /// enum was reduced to Unknown.
        /// </summary>
        private EthernetAdapterType m_uiEthernetAdapterToBindToReturnToUser;

        /// <summary>
        ///  This member is set when we are receiving data. So that we can figure out who has sent the data
        /// </summary>
        IPAddress m_IPALastMessageReceivedFrom;
        /// <summary>
        /// This is the IP Address from which you have last received a packet. You can send data to this address
        /// using the SendDataEx function.
        /// </summary>
        public string IPAddressLastMessageReceivedFrom
        {
            get
            {
                // Returns an empty string until ParseIncomingData has accepted a packet and
                // recorded its sender.
                return m_IPALastMessageReceivedFrom == null ? string.Empty : m_IPALastMessageReceivedFrom.ToString();
            }
        }
        /// <summary>
        /// Sender port of the last accepted packet. While it is 0, SendDataEx and SendDataExAsync
        /// return SOCKET_ADDRESS_NOT_SPECIFIED.
        /// </summary>
        int m_iPortNumberLastMessageReceivedFrom;
        /// <summary>
        /// This is the port number from which you have last received a packet. You can send data to this port
        /// using the SendDataEx function.
        /// </summary>
        public int IPPortLastMessageReceivedFrom
        {
            get
            {
                return m_iPortNumberLastMessageReceivedFrom;
            }
        }
        /// <summary>
        /// Buffer where incoming data from the UDP client is stored. This is of the length specified in the constructor.
        /// </summary>
        public byte[] IncomingDataBuffer
        {
            get
            {
                // Returns the live array rather than a copy. Its contents are valid only until the
                // next receive, which may zero it through ClearBuffer or overwrite it.
                return m_pIncomingDataPacket;
            }
        }


        /// <summary>
        /// Status of the socket.
        /// Note: This is NOT the status of the connection to the remote server. 
        /// It is the status of the socket provided by the operating system.
        /// </summary>
        public SocketStatus ServerStatus
        {
            get
            {
                return m_eSocketStatus;
            }
        }

        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to
        /// default values.
        /// Note: For Windows platform. This specifies the local address on which all datagram requests should be sent to.
        ///       For Linux platform. This parameter is ignored.
        /// </summary>
        public UDPServer()
        {
            // Leaves the address null and both ports 0. The parameterless EnableUDPServer
            // therefore returns SOCKET_INVALID_PORT_NUMBER until RemotePortNumber is set to a
            // value from 1 to 65535 and an address is supplied.
            m_iPortNumber = 0;
            m_iRemotePortNumber = 0;
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_oServerConnectCriticalSection = new CCriticalSection();
            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_bOpenedPortOnWanSide = false;
            m_iPortNumberLastMessageReceivedFrom = 0;
            // The only constructor with a fixed buffer size; the others take bufferSize from the
            // caller.
            this.m_pIncomingDataPacket = new byte[4096];
            // Goes through the property setter so that the bind enum is reset to Unknown as well;
            // with Unknown no subnet masks are loaded.
            this.EthernetAdapterToBindTo = EthernetAdapterType.EthernetUnknownAdapter;
            this.LocalAddressOfServer = String.Empty;
            this.m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            // Receives zero the buffer before each read unless the caller later sets this to
            // false.
            ClearIncomingDataBuffer = true;
        }
        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// This constructor does not take a remote port number as a parameter. This constructor will
        /// then indicate to the server to accept connections from any remote port when receiving data.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">
        /// Address to bind to. 
        /// Note: For Windows platform. This specifies the local address on which all datagram requests should be sent to.
        ///       For Linux platform. This parameter is ignored.
        /// </param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        public UDPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize)
        {
            this.m_sAddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            this.m_iPortNumber = portNumber;
            this.m_iRemotePortNumber = m_iPortNumber;
            this.m_pIncomingDataPacket = new byte[bufferSize];
            this.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_oServerConnectCriticalSection = new CCriticalSection();
            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_bOpenedPortOnWanSide = false;
            m_iPortNumberLastMessageReceivedFrom = 0;
            this.EthernetAdapterToBindTo = EthernetAdapterType.EthernetUnknownAdapter;
            this.LocalAddressOfServer = String.Empty;
            this.m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            ClearIncomingDataBuffer = true;
        }
        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// This constructor does not take a remote port number as a parameter. This constructor will
        /// then indicate to the server to accept connections from any remote port when receiving data.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">
        /// Address to bind to. 
        /// Note: For Windows platform. This specifies the local address on which all datagram requests should be sent to.
        ///       For Linux platform. This parameter is ignored.
        /// </param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        public UDPServer(IPAddress addressToAcceptConnectionFrom, int portNumber, int bufferSize)
            : this(addressToAcceptConnectionFrom.ToString(), portNumber, bufferSize)
        {

        }	


        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address to accept connection from.</param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        /// <param name="remotePortNumber">Remote port number to accept connections from.</param>
        public UDPServer(String addressToAcceptConnectionFrom, int portNumber, int bufferSize, int remotePortNumber)
        {
            this.m_sAddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            this.m_iPortNumber = portNumber;
            // The remote port is stored as given. A value of 0 is kept here but rejected later by
            // EnableUDPServer.
            this.m_iRemotePortNumber = remotePortNumber;
            this.m_pIncomingDataPacket = new byte[bufferSize];
            this.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_oServerConnectCriticalSection = new CCriticalSection();
            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_bOpenedPortOnWanSide = false;
            m_iPortNumberLastMessageReceivedFrom = 0;
            this.EthernetAdapterToBindTo = EthernetAdapterType.EthernetUnknownAdapter;
            this.LocalAddressOfServer = String.Empty;
            this.m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            ClearIncomingDataBuffer = true;
        }
        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// </summary>
        /// <param name="endPointToAcceptConnectionFrom">Endpoint to accept connection from.</param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        public UDPServer(IPEndPoint endPointToAcceptConnectionFrom, int portNumber, int bufferSize)
            :this(endPointToAcceptConnectionFrom.Address.ToString(), portNumber, bufferSize, endPointToAcceptConnectionFrom.Port)
        {

        }
        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// Allows the caller to bind to a specific adapter.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address to accept connection from.</param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        /// <param name="ethernetAdapterToBindTo"> Ethernet adapter to bind to.</param>
        public UDPServer(String addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
        {
            this.m_sAddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            this.m_iPortNumber = portNumber;
            // As in the three-argument constructor, the remote port copies the local port.
            this.m_iRemotePortNumber = m_iPortNumber;
            this.m_pIncomingDataPacket = new byte[bufferSize];
            this.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_oServerConnectCriticalSection = new CCriticalSection();
            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_bOpenedPortOnWanSide = false;
            m_iPortNumberLastMessageReceivedFrom = 0;
            // Assigned through the setter so the adapter selection and subnet-mask lookup run
            // during construction.
            this.EthernetAdapterToBindTo = ethernetAdapterToBindTo;
            this.LocalAddressOfServer = String.Empty;
            this.m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            ClearIncomingDataBuffer = true;
        }
        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// Allows the caller to bind to a specific adapter.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">IP Address to accept connection from.</param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        /// <param name="ethernetAdapterToBindTo"> Ethernet adapter to bind to.</param>
        public UDPServer(IPAddress addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
            : this(addressToAcceptConnectionFrom.ToString(), portNumber, bufferSize, ethernetAdapterToBindTo)
        {

        }	

        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// Allows the caller to bind to a specific adapter.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address to accept connection from.</param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        /// <param name="ethernetAdapterToBindTo"> Ethernet adapter to bind to.</param>
        /// <param name="remotePortNumber">Remote port to accept connection from.</param>
        public UDPServer(String addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo, int remotePortNumber)
        {
            this.m_sAddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            this.m_iPortNumber = portNumber;
            this.m_iRemotePortNumber = remotePortNumber;
            this.m_pIncomingDataPacket = new byte[bufferSize];
            this.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_oServerConnectCriticalSection = new CCriticalSection();
            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_bOpenedPortOnWanSide = false;
            m_iPortNumberLastMessageReceivedFrom = 0;
            this.EthernetAdapterToBindTo = ethernetAdapterToBindTo;
            this.LocalAddressOfServer = String.Empty;
            this.m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            ClearIncomingDataBuffer = true;
        }
        /// <summary>
        /// Constructor for the UDPServer class. Initializes all member variables to specified values.
        /// Allows the caller to bind to a specific adapter.
        /// </summary>
        /// <param name="endPointToAcceptConnectionFrom">Endpoint to accept connection from.</param>
        /// <param name="portNumber">Port number to bind to.</param>
        /// <param name="bufferSize">Length of data buffer.</param>
        /// <param name="ethernetAdapterToBindTo"> Ethernet adapter to bind to.</param>
        public UDPServer(IPEndPoint endPointToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
            : this(endPointToAcceptConnectionFrom.Address.ToString(), portNumber, bufferSize, ethernetAdapterToBindTo, endPointToAcceptConnectionFrom.Port)
        {

        }

        /// <summary>
        /// Callback function handling socket timeouts.
        /// </summary>
        /// <param name="currentUDPServer">UDPServer object</param>
        void SocketTimerFunction(object currentUDPServer)
        {
            // Timer callback. It disables the underlying connection so a blocked ReceiveFrom or a
            // pending async call ends, drops the status to NO_CONNECT and raises the timed-out
            // flag. That flag lets ReceiveData skip logging the resulting exception and lets
            // DisableUDPServer skip disabling a second time.
            UDPServer tempServer = currentUDPServer as UDPServer;
            if ((tempServer != null) && (tempServer.m_UDPServer != null))
            {
                tempServer.m_UDPServer.DisableServerConnection();
                tempServer.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                m_bSocketTimedout = true;
                return;
            }
            ErrorLog.Error(" Server is null UDP server socket timer function. \r\n");
        }

        /// <summary>
        /// Enables the UDP server using the address and port numbers already specified.
        /// </summary>
        /// <returns>SOCKET_OK if the enable udp server is successful</returns>
		public SocketErrorCodes EnableUDPServer()
		{
            // Reuses the address and ports held in the fields, so their values must already pass
            // the checks in the three-argument overload.
            return EnableUDPServer(m_sAddressToAcceptConnectionFrom, m_iPortNumber, m_iRemotePortNumber);
		}

        private void FwIPv6SupportEnable()
        {
            // Tells m_UDPServer that the caller can handle IPv6. EnableUDPServer calls this only
            // for IPv6 addresses, and only before EnableServerConnection.
            if (m_UDPServer != null)
                m_UDPServer.CallerSupportsIPv6();
        }

        private void FwIPv6SupportDisable()
        {
            // The IPv4 counterpart, called for every address that is not IPv6.
            if (m_UDPServer != null)
                m_UDPServer.CallerDoesNotSupportsIPv6();
        }

		/// <summary>
		/// Connects the UDP server to the specified local and remote portNumbers
		/// </summary>
		/// <param name="addressToAcceptConnectionFrom">Remote address to accept connection from.</param>
		/// <param name="localPortNumber">Local port number to bind to.</param>
		/// <param name="remotePortNumber">Remote port number to accept data from</param>
		/// <returns>SOCKET_OK if the enable udp server is successful</returns>
        public SocketErrorCodes EnableUDPServer(string addressToAcceptConnectionFrom, int localPortNumber, int remotePortNumber)
        {
			var stringBuilder = new StringBuilder();
            String ipAddress = null;
            String localAddress = null;
   			// Need to reset at this point as this is what we check the socket timer function to see if we have timedout.
            m_bSocketTimedout = false;

            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OK;
            // This check runs before the try block, so in secure mode the critical section is
            // never entered and nothing needs releasing.
            if (InitialParametersClass.m_bInGovtSecureMode)
            {
                ErrorLog.Error(" UDP Server Objects not allowed in secure mode \r\n");
                return SocketErrorCodes.SOCKET_NOT_ALLOWED_IN_SECURE_MODE;
            }

            // TryEnter does not wait: a second concurrent call gets SOCKET_CONNECTION_IN_PROGRESS
            // at once. The finally block releases the lock on every path except that one, because
            // that is the only path where it was not acquired.
            try
            {

                // Lock out other threads trying to call connect on multiple threads
                if (m_oServerConnectCriticalSection.TryEnter() == false)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
                    return eErrorToReturn;
                }

                // Enabling twice without DisableUDPServer is refused. SOCKET_STATUS_LINK_LOST also
                // fails this check; HandleLinkUp sets the status back to NO_CONNECT.
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_NO_CONNECT)
                {
                    ErrorLog.Error(string.Format(" Server in inInvalid state {0} ", m_eSocketStatus));
                    eErrorToReturn = SocketErrorCodes.SOCKET_INVALID_STATE;
                    return eErrorToReturn;
                }

                // The remote port must be 1 to 65535, while the local port below may also be 0.
                // The remote port is stored before the local port is checked, so a call that fails
                // on the local port still updates m_iRemotePortNumber.
                if ((remotePortNumber <= 0) || (remotePortNumber > 65535))
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER;
                    return eErrorToReturn;
                }
                else
                {
                    this.m_iRemotePortNumber = remotePortNumber;
                }

                // A local port of 0 is allowed and lets the operating system assign one;
                // PortNumber then reports the assigned value.
                if ((localPortNumber < 0) || (localPortNumber > 65535))
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER;
                    return eErrorToReturn;
                }
                else
                {
                    this.m_iPortNumber = localPortNumber;
                }

                if (this.m_pIncomingDataPacket == null)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
                    return eErrorToReturn;
                }

                if (String.IsNullOrEmpty(addressToAcceptConnectionFrom))
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED;
                    return eErrorToReturn;
                }

                // The address field is updated because the parameterless EnableUDPServer and
                // GetUdpEndPoint read it later.
                if (String.Compare(addressToAcceptConnectionFrom, m_sAddressToAcceptConnectionFrom) != 0)
                {
                    this.m_sAddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
                }

                //Try resolving the adress to an ip address
                if (InitialParametersClass.IsHostname(addressToAcceptConnectionFrom))
                {
                    // A hostname is resolved into the StringBuilder, and the resolved text becomes
                    // the address that is parsed below. A failed lookup returns
                    // SOCKET_NO_HOSTNAME_RESOLVE before any socket is created.
                    if (InitialParametersClass.ResolveHostName(addressToAcceptConnectionFrom, ref stringBuilder) == false)
                    {
                        eErrorToReturn = SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE;
                        return eErrorToReturn;
                    }
                    else
                    {
                        ipAddress = stringBuilder.ToString();

                    }
                }
                else
                {
                    ipAddress = addressToAcceptConnectionFrom;
                }

                // IPAddress.Parse throws on text that is not an address. The outer catch logs the
                // exception, and the method then returns the code it holds at that point.
                System.Net.IPAddress tempIPAddress = System.Net.IPAddress.Parse(ipAddress);

                // Adapter choice depends on whether external Ethernet interfaces exist. With them,
                // the external or USB adapter is derived from the address and a port mapping may
                // be opened. Without them, only an internal adapter is chosen and no mapping is
                // opened.
                if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
                {
                    if (m_eEthernetAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID)
                    {
                        m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(ipAddress, out localAddress);
                    }
                    bool bIsBroadcastOrAny = false;
                    if ((tempIPAddress.AddressFamily != AddressFamily.InterNetworkV6) || (tempIPAddress.IsMulticast() == false))
                    {
                        if ((tempIPAddress.IsAny() || tempIPAddress.IsEqualTo(IPAddress.Broadcast) || tempIPAddress.IsMulticast()))
                        {
                            if ((m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetLANAdapter) || (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetUnknownAdapter))
                            {
                                bIsBroadcastOrAny = true;
                            }
                        }
                        if (m_eEthernetAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN || bIsBroadcastOrAny)
                        {
                            // The result is remembered so that DisableUDPServer and HandleLinkLoss
                            // remove only a mapping that was actually opened.
                            m_bOpenedPortOnWanSide = AddPortMapping(tempIPAddress, this.m_iPortNumber);
                            m_oPortMappingAddress = tempIPAddress;

                        }
                    }
                }
                else
                {
                    // Without external interfaces the adapter is recomputed on every enable,
                    // unlike the external branch above.
                    m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetInternalAdapterBasedOnAddress(ipAddress, out localAddress);
                }

                // A new TalsavoUDPServer is built on every successful path, with the buffer
                // length as its size. The port and the remote endpoint must be set before
                // EnableServerConnection binds it.
                m_UDPServer = new TalsavoUDPServer(tempIPAddress.ToString(), m_pIncomingDataPacket.Length);
                m_UDPServer.PortNumber = m_iPortNumber;
                m_UDPServer.UDPServerRemoteEndPoint = new IPEndPoint(tempIPAddress, this.m_iRemotePortNumber);
                
                // Exceptions from the IPv6 capability calls are ignored, so they never stop the
                // enable.
                try
                {
                    if (tempIPAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        FwIPv6SupportEnable();
                    }
                    else
                    {
                        FwIPv6SupportDisable();
                    }
                }
                catch (Exception)
                {

                }

                // If binding fails, the status stays NO_CONNECT and no timer is created, so the
                // caller may call EnableUDPServer again directly.
                if (m_UDPServer.EnableServerConnection() == false)
                {
                    ErrorLog.Error(" Unable to connect to the specified server ");
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                    return eErrorToReturn;
                }

                m_eSocketStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                // The timeout timer is created only after a successful bind, which is why every
                // later use checks it for null. The status is set to CONNECTED first, so
                // PortNumber can read the socket's local endpoint from here on.
                m_SocketTimeOutTimer = new CTimer(SocketTimerFunction, this, Timeout.Infinite);
                // LocalAddressOfServer reports the address the socket actually bound to, which may
                // differ from the requested one. DisableUDPServer clears it again.
                if (m_UDPServer.ActiveSocket.LocalEndPoint != null)
                {
                    this.LocalAddressOfServer = ((IPEndPoint)(m_UDPServer.ActiveSocket.LocalEndPoint)).Address.ToString();
                }

            }
            catch (Exception ex)
            {
                // A ThreadAbortException is not logged; every other exception is logged, and the
                // method returns whatever code it held when the exception was raised.
                if (!(ex is System.Threading.ThreadAbortException))
                    ErrorLog.Exception("EnableUDPServer", ex);
            }
            finally
            {
                // Unlock the server connect semaphore
                if (eErrorToReturn != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                    m_oServerConnectCriticalSection.Leave();
            }
            return eErrorToReturn;
        }

        /// <summary>
        /// Creates a port mapping on the ethernet adapter. The mapping always points to the CS ip address. This is used since
        /// the CIP ip is not exposed on the external world. To accept packets from the external world on CIP the user can specify CS side IP address
        /// which opens a port on the server and always points to the CIP address.
        /// </summary>
        /// <param name="tempIPAddress"></param>
        /// <param name="PortNumber"></param>
        /// <returns></returns>
        private bool AddPortMapping(IPAddress tempIPAddress, int PortNumber)
        {
            // On Mono or .NET with a multicast address, the mapping is first opened together with
            // the address. If that call returns false, the method reports failure without a
            // fallback. If it throws, execution falls through to the port-only iMXPATAdd call.
            bool bWorked = false;
            if (tempIPAddress.IsMulticast() && InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                try
                {
                    // The port number is cast to uint; EnableUDPServer has already limited it to 0
                    // to 65535.
                    if (AddPortMappingWithAddress(tempIPAddress.ToString(), (uint)PortNumber, "UDP") == false)
                    {
                        Logger.Error(" UDPServer: Unable to open port on the LAN side - Will work only on the CS side \r\n");
                    }
                    else
                    {
                        bWorked = true;
                    }
                    return bWorked;

                }
                catch
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Warn(" UDPServer: Unable to open port on the LAN side and add Multicast Address - Defaulting to just opening the port \r\n");
                    }
                }

            }

            // Port-only mapping for the UDP protocol. A false result is logged, and the server
            // then runs without the mapping.
            if (EthernetCommandUtilityNativeInterface.iMXPATAdd((uint)PortNumber, "UDP") == false)
            {
                Logger.Error(" UDPServer: Unable to open port on the LAN side - Will work only on the CS side \r\n");
            }
            else
            {
                bWorked = true;
            }


            return bWorked;
        }
        /// <summary>
        /// This function called on Mono platform causes port mapping to be created along with the multicast address to which this adapter needs to listen to.
        /// </summary>
        /// <param name="IpAddressString"></param>
        /// <param name="PortNumber"></param>
        /// <param name="Protocol"></param>
        /// <returns></returns>
        private bool AddPortMappingWithAddress(String IpAddressString, uint PortNumber, string Protocol)
        {

            // Thin pass-through so the address-based native call sits behind a method that
            // AddPortMapping wraps in try/catch.
            return EthernetCommandUtilityNativeInterface.iMXPATAddWithAddress(IpAddressString, PortNumber, Protocol);

        }



        /// <summary>
        /// Connects the UDP server to the specified local and remote port numbers.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address of the remote server to accept connection from.</param>
        /// <param name="localPortNumber">Port Number to listen on.</param>
        /// <param name="remotePortNumber">Port number to accept data from</param>
        /// <returns>SOCKET_OK</returns>
        public SocketErrorCodes EnableUDPServer(IPAddress addressToAcceptConnectionFrom, int localPortNumber, int remotePortNumber)
		{
			// Converts the address to text and forwards it, so hostname detection and parsing
			// happen in the string overload.
			return  EnableUDPServer(addressToAcceptConnectionFrom.ToString(), localPortNumber, remotePortNumber);
		}
        /// <summary>
        /// Opens up a UDP server connection to the Crestron Internal UDP server. 
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address of the remote server to accept connection from.</param>
        /// <param name="localAndRemotePortNumber">Port Number to listen on for local and remote .</param>
		public SocketErrorCodes EnableUDPServer(string addressToAcceptConnectionFrom, int localAndRemotePortNumber)
		{
            // The same port is used for the local bind and the accepted remote port.
            return EnableUDPServer(addressToAcceptConnectionFrom, localAndRemotePortNumber, localAndRemotePortNumber);
        }
        /// <summary>
        /// Opens up a UDP server connection to the Crestron Internal UDP server. 
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address of the remote server to accept connection from.</param>
        /// <param name="localAndRemotePortNumber">Port Number to listen on for local and remote .</param>
		public SocketErrorCodes EnableUDPServer(IPAddress addressToAcceptConnectionFrom, int localAndRemotePortNumber)
        {
            return EnableUDPServer(addressToAcceptConnectionFrom, localAndRemotePortNumber, localAndRemotePortNumber);
        }

		/// <summary>
		/// Disables the UDP server
		/// </summary>
		/// <returns>SOCKET_OK if port is disabled properly</returns>
		public SocketErrorCodes DisableUDPServer()
		{
            // Mapping removal comes before the status check, so a mapping is released even when
            // the server is no longer connected, for example after a timeout. If the removal
            // throws, the notice is logged and the flag stays set.
            if (m_bOpenedPortOnWanSide)
            {
                try
                {
                    RemovePortMapping(m_oPortMappingAddress, m_iPortNumber);
                    m_bOpenedPortOnWanSide = false;
                }
                catch (Exception ex)
                {
                    ErrorLog.Notice(string.Format("Unable to close port {0} : {1}", m_iPortNumber, ex.ToString()));
                }
            }
			// When not connected, any remaining timer and connection are released and
			// SOCKET_NOT_CONNECTED is returned.
			if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
			{
                if ((m_SocketTimeOutTimer != null) && (m_SocketTimeOutTimer.Disposed == false))
                    m_SocketTimeOutTimer.Dispose();
                if ((m_bSocketTimedout == false) && (m_UDPServer != null))
                    m_UDPServer.DisableServerConnection();
                m_UDPServer = null;
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
			}

            //Set localaddress to blank so we are not returning a bad address after socket is disabled
            this.LocalAddressOfServer = String.Empty;

            // After a timeout, SocketTimerFunction has already called DisableServerConnection, so
            // it is not called again here.
            if ((m_bSocketTimedout == false) && (m_UDPServer != null))
            {
                m_UDPServer.DisableServerConnection();
            }
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;

            // The timer exists here because CONNECTED is set only on the path that creates it.
            if (m_SocketTimeOutTimer.Disposed == false)
            {
                m_SocketTimeOutTimer.Dispose();
            }
            // Dropping the reference makes later null checks in the send, receive and callback
            // paths stop work instead of using a closed socket.
            m_UDPServer = null;
            return SocketErrorCodes.SOCKET_OK;
        }

        /// <summary>
        /// Removes the port mapping or opening we have done through the port.
        /// </summary>
        /// <param name="tempIPAddress"></param>
        /// <param name="PortNumber"></param>
        private void RemovePortMapping(IPAddress tempIPAddress, int PortNumber)
        {
            // Mirrors AddPortMapping. On Mono or .NET with a multicast address the address-based
            // removal is tried, and a false result is logged and ends the method. Only an
            // exception falls back to the port-only removal.
            if (tempIPAddress.IsMulticast() && InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                try
                {
                    if (RemovePortMappingWithAddress(tempIPAddress.ToString(), (uint)PortNumber, "UDP") == false)
                    {
                        Logger.Error(" UDPServer - Unable to remove port mapping for LAN side on device disconnect.");
                    }
                    return;
                }
                catch
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Warn(" UDPServer - iMXPATRemoveWithAddress doesnt exist. Reverting to older method.");
                    }
                }
            }

            // Removes the port-only mapping for UDP on the mapped port; a failure is only logged.
            if (EthernetCommandUtilityNativeInterface.iMXPATRemove((uint)PortNumber, "UDP") == false)
            {
                Logger.Error(" UDPServer - Unable to remove port mapping for LAN side on device disconnect.");
            }
        }
        private bool RemovePortMappingWithAddress(String IpAddressString, uint PortNumber, string Protocol)
        {
            // Pass-through to the native removal that takes an address, kept separate so
            // RemovePortMapping can catch its exceptions.
            return EthernetCommandUtilityNativeInterface.iMXPATRemoveWithAddress(IpAddressString, PortNumber, Protocol);
        }

        /// <summary>
        /// ReceiveDataAsync returns immediately.
        /// It registers a receive with the underlying socket and invokes the receive callback once data has been received.
        /// The application will also have to parse the data according to its protocol need using the incoming data buffer.
        /// </summary>
        /// <param name="pReceiveCallback">Receive callback</param> 
        /// <returns>Returns SOCKET_OPERATION_PENDING immediately, and calls RecevieCallback function once the receive has been completed</returns>
        public SocketErrorCodes ReceiveDataAsync(UDPServerReceiveCallback pReceiveCallback)
        {
            // Receives into the shared buffer with the plain callback, which later receives the
            // server and the byte count.
            return ReceiveDataAsync(m_pIncomingDataPacket, pReceiveCallback);
        }

        /// <summary>
        /// ReceiveDataAsync Returns immediately 
        /// It will register a notification to the underlying operating system and signal the notification. 
        /// Provides a user specified object that is returned as when the callback function is invoked
        /// </summary>
        /// <param name="pReceiveCallback">Receive callback</param> 
        /// <param name="userSpecifiedCallbackObject">Object used for invoking the callback</param> 
        /// <returns>Returns SOCKET_OPERATION_PENDING immediately, and calls RecevieCallback function once the receive has been completed</returns>
        public SocketErrorCodes ReceiveDataAsync(UDPServerReceiveCallbackEx pReceiveCallback, object userSpecifiedCallbackObject)
        {
            // Same as the overload above, but the user object travels in the callback object and
            // is handed back to the Ex callback.
            return ReceiveDataAsync(m_pIncomingDataPacket, pReceiveCallback, userSpecifiedCallbackObject);
        }

        /// <summary>
        /// Returns the UDP end point appropriate for the current socket
        /// </summary>
        /// <returns></returns>
        private EndPoint GetUdpEndPoint()
        {
            // Receive on the any address of the IP version matching the address to accept connection from.
            bool dualModeRequired = false;
            try
            {
                // Builds the placeholder endpoint that ReceiveFrom and EndReceiveFrom fill with
                // the sender. An address that is not a literal, such as a hostname, fails Parse
                // and is treated as IPv4.
                System.Net.IPAddress tempIPAddress = System.Net.IPAddress.Parse(this.AddressToAcceptConnectionFrom);
                if (tempIPAddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    dualModeRequired = true;
                }
            }
            catch (Exception)
            {
            }
            if (dualModeRequired && InitialParametersClass.IsIPv6Enabled)
            {
                return new IPEndPoint(IPAddress.IPv6Any, 0);
            }
            return new IPEndPoint(IPAddress.Any, 0);
        }

        /// <summary>
        /// Starts a single asynchronous receive and returns SOCKET_OPERATION_PENDING. The byte
        /// count, or 0 on failure or a zero-byte read, arrives later through
        /// ReceiveDataAsyncCallback. Packets that ParseIncomingData rejects never reach the
        /// callback, because the callback rearms the receive instead.
        /// </summary>
        private SocketErrorCodes ReceiveDataAsync(byte[] pBufferToReadDataInto, UDPServerReceiveCallback pReceiveCallback)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            EndPoint endPointToReceiveFrom = GetUdpEndPoint();
            if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
            {

                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                return eErrorToReturn;
            }
            if (pBufferToReadDataInto == null)
            {
                eErrorToReturn =  SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
                return eErrorToReturn;
            }

            // Zeroes the buffer before the read when ClearIncomingDataBuffer is set, so bytes from
            // an earlier, longer packet do not remain after a shorter one.
            ClearBuffer(pBufferToReadDataInto.Length);
            
            try
            {
                // The timer is armed before BeginReceiveFrom, so the timeout covers the whole
                // wait, including any packets the callback silently rearms for.
                ResetSocketTimeOutTimer();
                if (m_UDPServer != null)
                {
					// Carries this server, the callback delegate, the optional user object and the
					// socket into the static completion routine, which has no other way to reach
					// the instance.
					AsyncCallbackObject<Socket> asyncCallbackObject = new AsyncCallbackObject<Socket>(this, 
																									0,	// no num bytes to send
																									0,	// no need to specify remote port integer now
																									pReceiveCallback,	// which callback to invoke
																									string.Empty,	// no need to specify an remote ip address in string form
																									null, 	// user spceific object for use in the Ex version
																									m_UDPServer.ActiveSocket,	// which socket will be used for receiving
																									null);	// the ip end point for the callback

					// The call is made on ActiveSocket directly, so the datagram is written into
					// pBufferToReadDataInto; both public callers pass the shared buffer.
					m_UDPServer.ActiveSocket.BeginReceiveFrom(pBufferToReadDataInto, 0, pBufferToReadDataInto.Length,
																								SocketFlags.None, ref endPointToReceiveFrom,
                                                                               	ReceiveDataAsyncCallback, asyncCallbackObject);


                }
            }
            catch (Exception e)
            {
                // A failure to start the receive stops the timer so it cannot later tear down a
                // socket that has nothing pending.
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("ReceiveDataAsync Rcv Data", e);
                }
                else
                {
                    // Unless extra developer logging is on, exceptions that can come from a
                    // disabled or closing socket (thread state, IO, disposed or abort) are not
                    // logged; all others are.
                    if (!((e is ThreadStateException) || (e is System.IO.IOException) || (e is ObjectDisposedException) || (e is System.Threading.ThreadAbortException)))
                        ErrorLog.Exception("UDPServer Rcv Data", e);
                }
                // Any failure to start the receive marks the socket NO_CONNECT, so the caller must
                // disable and enable again before the next operation.
                m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            return eErrorToReturn;
        }

        private void ResetSocketTimeOutTimer()
        {
            // Clearing the timed-out flag here stops an earlier timeout from hiding the errors of
            // a new operation. With a timeout of 0 neither the flag nor the timer is touched.
            if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
            {
                m_bSocketTimedout = false;
                m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
            }


        }
        /// <summary>
        /// Ex variant of the receive start. It differs only in storing the user object, which
        /// ReceiveDataAsyncCallback passes back through UDPServerReceiveCallbackEx.
        /// </summary>
        private SocketErrorCodes ReceiveDataAsync(byte[] pBufferToReadDataInto, UDPServerReceiveCallbackEx pReceiveCallback, object userSpecifiedCallbackObject)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            EndPoint endPointToReceiveFrom = GetUdpEndPoint();
            if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                return eErrorToReturn;
            }
            if (pBufferToReadDataInto == null)
            {
                eErrorToReturn = SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
                return eErrorToReturn;
            }

            ClearBuffer(pBufferToReadDataInto.Length);

            try
            {
                ResetSocketTimeOutTimer();
                if (m_UDPServer != null)
                {
					AsyncCallbackObject<Socket> asyncCallbackObject = new AsyncCallbackObject<Socket>(this, 
																									0,	// no num bytes to send
																									0,	// no need to specify remote port integer now
																									pReceiveCallback,	// which callback to invoke
																									string.Empty,	// no need to specify an remote ip address in string form
																									userSpecifiedCallbackObject, 	// user spceific object for use in the Ex version
																									m_UDPServer.ActiveSocket,	// which socket will be used for receiving
																									null);	// the ip end point for the callback

					m_UDPServer.ActiveSocket.BeginReceiveFrom(pBufferToReadDataInto, 0, pBufferToReadDataInto.Length,
																							SocketFlags.None, ref endPointToReceiveFrom,
                                                               								ReceiveDataAsyncCallback, asyncCallbackObject);
                }
            }
            catch (Exception e)
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("ReceiveDataAsync Rcv Data", e);
                }
                else
                {
                    if (!((e is ThreadStateException) || (e is System.IO.IOException) || (e is ObjectDisposedException) || (e is System.Threading.ThreadAbortException)))
                        ErrorLog.Exception("UDPServer Rcv Data", e);
                }
                m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            return eErrorToReturn;
        }

        /// <summary>
        /// Checks if UDP server is receiving data from address
        /// </summary>
        /// <param name="ipaddress">ip address u want to check</param>
        /// <param name="udpServer">udp server u want to verify with</param>
        /// <returns>true if UDP server is receiving data from address</returns>
        private bool FwAddressCheck(IPAddress ipaddress, TalsavoUDPServer udpServer)
        {
            // Tests the sender against CurrentIPAddresses with IsPartOf. A true result makes
            // multicast and broadcast sockets drop the packet in ParseIncomingData.
            return ipaddress.IsPartOf(udpServer.CurrentIPAddresses);  
        }

        /// <summary>
        /// This function is used to check what adapter the incoming packet came from so that it could be discarded 
        /// if it is from the same adapter in case of non anonymous messaging
        /// </summary>
        /// <param name="numOfBytesRead">Number of bytes read from network device</param>
        /// <param name="remoteEndpoint">Device that is sending us this data</param>
        /// <returns></returns>
        private bool ParseIncomingData(int numOfBytesRead, EndPoint remoteEndpoint)
        {
            // The endpoint filled by ReceiveFrom is cast to IPEndPoint, since both receive
            // endpoints built by GetUdpEndPoint are IP endpoints.
            IPAddress remoteIPAddress = ((IPEndPoint)remoteEndpoint).Address;
            int numTemp;


            // Address blocking applies only when both the blocking setting and authentication are
            // on. A blocked sender's packet is zeroed out of the buffer, and the method returns
            // false before the sender is recorded.
            if (InitialParametersClass.SystemSettings.DoCheckForIPAddressBlocking && InitialParametersClass.IsAuthenticationEnabled)
            {
                if (EthernetAdapterFiguringOutClass.CheckForAddressBlocking((IPEndPoint)remoteEndpoint))
                {
                    for (numTemp = 0; numTemp < m_pIncomingDataPacket.Length; numTemp++)
                    {
                        m_pIncomingDataPacket[numTemp] = 0;
                    }
                    return false;
                }
            }

            // Subnet filtering needs external interfaces. For CS or LAN bind targets, the masks
            // are loaded here if they were not loaded when the adapter was chosen.
            if (InitialParametersClass.m_iNumExternalEthernetInterfaces != 0)
            {
                switch (m_eEthernetAdapterToBindToEnum)
                {
                    case EthernetAdapterType.EthernetCSAdapter:
                        if ((netMasks == null) || (netMasks.Count == 0))
                        {
                            SetSpecificSubnetMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS);
                        }
                        break;
                    case EthernetAdapterType.EthernetLANAdapter:
                        if ((netMasks == null) || (netMasks.Count == 0))
                        {
                            SetSpecificSubnetMask(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN);
                        }
                        break;
                    case EthernetAdapterType.EthernetUnknownAdapter:
                    default:
                        break;
                }
                if ((netMasks != null) && (netMasks.Count != 0))
                {

                    // CheckForSubnetMatch compares the sender with the adapter's addresses and
                    // masks. A mismatch zeroes the buffer and rejects the packet.
                    if (!EthernetAdapterFiguringOutClass.CheckForSubnetMatch(ipAddrs, netMasks, remoteIPAddress))
                    {

                        for (numTemp = 0; numTemp < m_pIncomingDataPacket.Length; numTemp++)
                        {
                            m_pIncomingDataPacket[numTemp] = 0;
                        }
                        return false;
                    }
                }
            }

            // Reaching here without m_UDPServer means the server was disabled while the read
            // completed; the exception goes to the caller's catch block, which marks the socket
            // NO_CONNECT.
            if (m_UDPServer == null)
            {
                throw new ObjectDisposedException("m_UDPServer");
            }

            IPAddress currentServerAddress = null;
            // UDPServerAddress may not parse, for example when it holds a hostname.
            // currentServerAddress then stays null, and the any and broadcast tests below are
            // skipped.
            try
            {
                currentServerAddress = System.Net.IPAddress.Parse(m_UDPServer.UDPServerAddress);
            }
            catch
            {
            }

            bool fwSelfCheckResult = false;
            // The self-check uses CurrentIPAddresses. If that throws, the fallback compares the
            // sender with the single address string m_sIPAddressString.
            try
            {
                fwSelfCheckResult = FwAddressCheck(remoteIPAddress, m_UDPServer);
                if (InitialParametersClass.IsShowExtraDevEnabled)
                    Logger.Info("UDPServer - packet self check from FW");
            }
            catch
            {
                fwSelfCheckResult = (m_UDPServer.m_sIPAddressString.Equals(remoteIPAddress.ToString()));
            }

            IPAddress broadcastForCurrentIpVersion = (InitialParametersClass.IsIPv6Enabled) ? IPAddress.Broadcast.MapToIPv6() : IPAddress.Broadcast;
            if ((m_UDPServer.IsMulticastSocket && (!fwSelfCheckResult)) || (m_UDPServer.UDPServerAddress.Equals(remoteIPAddress.ToString()) || 
                ((currentServerAddress != null) && currentServerAddress.IsAny()) || 
                ((currentServerAddress != null) && currentServerAddress.IsEqualTo(broadcastForCurrentIpVersion))))
            {
                // A broadcast-bound server receives its own broadcasts. A packet whose sender
                // matches m_sIPAddressString, compared without regard to case, is zeroed and
                // rejected so it is not handled as incoming data.
                if (((currentServerAddress != null) && currentServerAddress.IsEqualTo(broadcastForCurrentIpVersion) &&
                    m_UDPServer.m_sIPAddressString.Equals(remoteIPAddress.ToString(), System.StringComparison.CurrentCultureIgnoreCase)))
                {
                    for (int i = 0; i < m_pIncomingDataPacket.Length; i++)
                    {
                        m_pIncomingDataPacket[i] = 0;
                    }
                    return false;
                }

                // Recording the sender here is what lets SendDataEx and SendDataExAsync reply.
                // Only accepted packets update it, so a rejected packet never changes the reply
                // target.
                m_IPALastMessageReceivedFrom = remoteIPAddress;
                m_iPortNumberLastMessageReceivedFrom = ((IPEndPoint)remoteEndpoint).Port;

                return true;
            }
            else if (m_UDPServer.IsBroadcastSocket && (!fwSelfCheckResult))
            {
                // A broadcast socket accepts any sender that fails the self-check, even when the
                // earlier address tests did not match.
                m_IPALastMessageReceivedFrom = remoteIPAddress;
                m_iPortNumberLastMessageReceivedFrom = ((IPEndPoint)remoteEndpoint).Port;

                return true;
            }
            // This rejection does not zero the buffer itself; ReceiveData and
            // ReceiveDataAsyncCallback zero it before reading again.
            return false;

        }

        /// <summary>
        /// Is there any data available at the socket to read.
        /// </summary>
        /// <returns>true if data is available else false.</returns>
        public bool DataAvailable
        {
            get
            {
                if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return false;
                }
                if (m_UDPServer == null)
                {
                    throw new InvalidOperationException("UDP server not available.");
                }
                // Available is the number of bytes queued on the socket; Convert.ToBoolean turns
                // any nonzero count into true.
                return Convert.ToBoolean(m_UDPServer.ActiveSocket.Available);
            }
        }

        /// <summary>
        /// Clear the incoming data buffer every time we receive data. Default value is true. 
        /// </summary>
        public Boolean ClearIncomingDataBuffer { get; set; }
        /// <summary>
        /// Clears the buffer every time we receive data (default behaviour)
        /// </summary>
        /// <param name="lengthToClear">Length of buffer to clear</param>
        private void ClearBuffer(int lengthToClear)
        {
            // When the flag is false, the buffer keeps old bytes past the end of a shorter packet.
            // Rejected packets are still zeroed, because ParseIncomingData and the receive loops
            // zero the buffer without checking this flag.
            if (!ClearIncomingDataBuffer) return;

            // The loop is limited both by the requested length and by the buffer length, so a
            // larger length cannot index past the array.
            for (int numTemp = 0; (numTemp < lengthToClear) && (numTemp < m_pIncomingDataPacket.Length); numTemp++)
            {
                m_pIncomingDataPacket[numTemp] = 0;
            }


        }
        /// <summary>
        /// Receives data from the udp server. The server will have to call the send data function first to a valid host from which it wants to 
        /// expect a packet back. Whenever a packet is received this function will return. If there is no valid packet this function will wait 
        /// the specified timeout to see if there is any data received. This falls back to the timeout value and causes the calling application to
        /// to re-call this function. The calling application has to check that the number of bytes received is not 0 to make sure that the application has
        /// actually received data.
        /// </summary>
        /// <returns>Number of bytes received or error code</returns>
        public int ReceiveData()
        {
            int numOfBytesRead = 0;
            EndPoint endPointToReceiveFrom = GetUdpEndPoint();
            // A status other than CONNECTED returns -1, while a timeout or a zero-byte read
            // returns 0 and sets NO_CONNECT. So after a 0 the next call returns -1 until the
            // server is enabled again.
            if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return -1;
            }

            // The buffer is cleared once before the loop; inside the loop, rejected packets are
            // zeroed separately.
            ClearBuffer(m_pIncomingDataPacket.Length);

            try
            {
                // The timer is armed once for the whole loop, not per datagram, so rejected
                // packets do not extend the wait. When it fires, SocketTimerFunction disables the
                // connection and the blocked ReceiveFrom ends in the catch block with 0.
                ResetSocketTimeOutTimer();
                // The loop runs until an accepted packet, a zero-length read, an exception or a
                // missing server. Packets rejected by ParseIncomingData are discarded, and the
                // loop reads again without returning to the caller.
                for (; ; )
                {
                    if (m_UDPServer == null)
                    {
                        return 0;
                    }

                    // ReceiveFrom blocks and overwrites endPointToReceiveFrom with the sender,
                    // which ParseIncomingData then checks.
                    numOfBytesRead = m_UDPServer.ActiveSocket.ReceiveFrom(m_pIncomingDataPacket, ref endPointToReceiveFrom);

                    if (numOfBytesRead > 0)
                    {
                        // Only accepted packets stop the timer and return their length; the caller
                        // reads them from IncomingDataBuffer.
                        if (ParseIncomingData(numOfBytesRead, endPointToReceiveFrom))
                        {
                            if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                                m_SocketTimeOutTimer.Stop();

                            return numOfBytesRead;
                        }
                    }
                    else
                    {
                        // A read of 0 bytes or fewer ends the loop, stops the timer and marks the
                        // socket NO_CONNECT; the count is returned as read.
                        if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                            m_SocketTimeOutTimer.Stop();

                        // Application will have to handle the situation where it has only received 0 bytes
                        ErrorLog.Error(string.Format(" UDP Server returns {0} bytes read. Exiting read loop", numOfBytesRead));
                        m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                        return numOfBytesRead;
                    }

                    int numTemp;
                    // Wipes the rejected packet so the next ReceiveFrom starts with a zeroed
                    // buffer.
                    for (numTemp = 0; numTemp < m_pIncomingDataPacket.Length; numTemp++)
                    {
                        m_pIncomingDataPacket[numTemp] = 0;
                    }
                }

            }
            catch (Exception e)
            {

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("UDPServer Rcv Data", e);
                }
                else
                {
                    // Exceptions raised while a timeout is flagged, or of the types a closed
                    // socket can throw, are not logged unless extra developer logging is on.
                    // Either way 0 is returned and the status becomes NO_CONNECT.
                    if (!((m_bSocketTimedout) || (e is ThreadStateException) || (e is System.IO.IOException) || (e is ObjectDisposedException) || (e is System.Threading.ThreadAbortException)))
                        ErrorLog.Exception("UDPServer Rcv Data", e);
                }
                numOfBytesRead = 0;
                m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;


            }

            return numOfBytesRead;

        }


        /// <summary>
        /// Sends the following data to the last IP address from which one has received data.
        /// </summary>
        /// <param name="pBufferToSend">Byte buffer to send</param>
        /// <param name="numBytesToSend">Bytes to send from the byte buffer</param>
        /// <returns>SOCKET_OK or error code</returns>
        public SocketErrorCodes SendDataEx(byte[] pBufferToSend, int numBytesToSend)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OK;

            int numBytesSent = 0;
            try
            {
                if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                    return eErrorToReturn;
                }

                // Replying needs a recorded sender. Both the address and the port are set together
                // by ParseIncomingData, so a port of 0 here means no packet has been accepted yet.
                if (m_IPALastMessageReceivedFrom == null || m_iPortNumberLastMessageReceivedFrom == 0)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED;
                    return eErrorToReturn;
                }

                IPEndPoint endPointToSendDataTo;
                if (m_UDPServer != null)
                {
                    try
                    {
                        // Any exception while building the endpoint is reported as
                        // SOCKET_OUT_OF_MEMORY rather than passed on.
                        endPointToSendDataTo = new IPEndPoint(m_IPALastMessageReceivedFrom, m_iPortNumberLastMessageReceivedFrom);
                    }
                    catch (Exception ex)
                    {

                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Exception("SendDataEx", ex);
                        }
                        eErrorToReturn = SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                        return eErrorToReturn;
                    }


                    ResetSocketTimeOutTimer();
                    // Sends the first numBytesToSend bytes of the buffer straight on ActiveSocket
                    // to the last sender, bracketed by a timer reset and stop.
                    numBytesSent = m_UDPServer.ActiveSocket.SendTo(pBufferToSend, numBytesToSend, SocketFlags.None, endPointToSendDataTo);

                    if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                        m_SocketTimeOutTimer.Stop();

                    // A short send is only logged; the method still returns SOCKET_OK.
                    if (numBytesSent != numBytesToSend)
                    {
                        ErrorLog.Error(string.Format(" SendDataEx. Num Bytes to send {0} - num bytes actually sent {1} ", numBytesToSend, numBytesSent));
                    }
                }
                else
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception e)
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataEx", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;


            }
            return eErrorToReturn;

        }
        /// <summary>
        /// Sends the following data to the last IP address from which one has received data.
        /// </summary>
        /// <param name="pBufferToSend">Byte buffer to send</param>
        /// <param name="numBytesToSend">Bytes to send</param>
        /// <param name="pFunctionCallback">Which callback function to call when the send is finished.
        /// Application can use this function to determine whether the send worked and how many bytes were sent.</param>
        /// <returns>SOCKET_OK or error code.</returns>
        public SocketErrorCodes SendDataExAsync(byte[] pBufferToSend, int numBytesToSend, UDPServerSendCallback pFunctionCallback)
        {
            // Asynchronous form of SendDataEx with the same preconditions. Once the send is
            // started it returns SOCKET_OK, and SendDataAsyncCallback later reports the byte
            // count, or -1 if the send threw, to the callback.
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OK;
            try
            {
                if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                    return eErrorToReturn;
                }

                if (m_IPALastMessageReceivedFrom == null || m_iPortNumberLastMessageReceivedFrom == 0)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED;
                    return eErrorToReturn;
                }

                IPEndPoint endPointToSendDataTo;
                if (m_UDPServer != null)
                {
                    try
                    {
                        endPointToSendDataTo = new IPEndPoint(m_IPALastMessageReceivedFrom, m_iPortNumberLastMessageReceivedFrom);
                    }
                    catch (Exception ex)
                    {

                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Exception("SendDataExAsync", ex);
                        }
                        eErrorToReturn = SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                        return eErrorToReturn;
                    }

					// numBytesToSend is stored so that SendDataAsyncCallback can compare it with
					// the bytes actually sent and log a mismatch.
					AsyncCallbackObject<Socket> asyncCallbackObject = new AsyncCallbackObject<Socket>(this, 
																									numBytesToSend,	
																									0,	// no need to specify remote port integer now
																									pFunctionCallback,	// which callback to invoke
																									string.Empty,	// no need to specify an remote ip address in string form
																									null, 	// user spceific object for use in the Ex version
																									m_UDPServer.ActiveSocket,	// which socket will be used for sending
																									null);	// the ip end point for the callback

                    ResetSocketTimeOutTimer();
                    // The timer is reset just before BeginSendTo and stopped in
                    // SendDataAsyncCallback, so the timeout covers the time until the send
                    // completes.
                    m_UDPServer.ActiveSocket.BeginSendTo(pBufferToSend, 0, numBytesToSend, SocketFlags.None, endPointToSendDataTo, SendDataAsyncCallback, asyncCallbackObject);
                }
                else
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception e)
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataEx", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;


            }
            return eErrorToReturn;

        }
        /// <summary>
        /// Callback function invoked by the underlying implementation when data has been read from the socket
        /// </summary>
        /// <param name="iar">AsyncResult object. This contains the UDPTCPServerOrTCPClient object that can be used to retrieve a reference to be UDP server object.</param>				
        private static
        void ReceiveDataAsyncCallback(IAsyncResult iar)
        {
            // Static completion routine for receives. The server instance comes from the
            // AsyncCallbackObject built in ReceiveDataAsync; a missing object throws at once,
            // because no server is known to report to.
            AsyncCallbackObject<Socket> callbackObj = iar.AsyncState as AsyncCallbackObject<Socket>;
            if (callbackObj == null)
                throw new InvalidOperationException("Missing UDP Server context.");
            UDPServer udpServer = (UDPServer)callbackObj.m_UDPTCPServerOrTCPClient;

            // A fresh placeholder endpoint is built so EndReceiveFrom can fill in the sender of
            // this datagram.
            EndPoint endPointToReceiveFrom = udpServer.GetUdpEndPoint();
            int numOfBytesRead = 0;
            try
            {
                numOfBytesRead = callbackObj.m_ActualSocket.EndReceiveFrom(iar,ref endPointToReceiveFrom);
                if (numOfBytesRead > 0)
                {
                    // A rejected packet is wiped and the receive is rearmed with the same callback
                    // object. The user's callback runs only for accepted packets, failures and
                    // zero-byte reads, and the timer keeps running across rejected packets.
                    if (!udpServer.ParseIncomingData(numOfBytesRead, endPointToReceiveFrom))
                    {
                        int numTemp;
                        for (numTemp = 0; numTemp < udpServer.m_pIncomingDataPacket.Length; numTemp++)
                        {
                            udpServer.m_pIncomingDataPacket[numTemp] = 0;
                        }
                        try
                        {
                            if (udpServer.m_UDPServer == null)
                            {
                                return;
                            }
                            // The rearm reuses the shared buffer and the original callback object,
                            // so the user object and callback type are kept. The early return
                            // skips the timer stop and the user callback.
                            udpServer.m_UDPServer.ActiveSocket.BeginReceiveFrom(udpServer.m_pIncomingDataPacket, 0, udpServer.m_pIncomingDataPacket.Length,
                                                              SocketFlags.None, ref endPointToReceiveFrom, ReceiveDataAsyncCallback, callbackObj);
                            return;
                        }
                        catch (Exception e)
                        {

                            if (InitialParametersClass.IsShowExtraDevEnabled)
                            {
                                ErrorLog.Exception("ReceiveDataAsync Rcv Data", e);
                            }
                            else
                            {
                                if (!((e is ThreadStateException) || (e is System.IO.IOException) || (e is ObjectDisposedException) || (e is System.Threading.ThreadAbortException)))
                                    ErrorLog.Exception("UDPServer Rcv Data", e);
                            }
                            numOfBytesRead = 0;
                            udpServer.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                        }
                    }
                }
                else
                {
                    // A zero-byte completion marks the socket NO_CONNECT, and the callback then
                    // receives 0.
                    ErrorLog.Error(string.Format(" UDP Server returns {0} bytes read. Exiting read loop", numOfBytesRead));
                    udpServer.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                }

                // Reached for accepted packets, zero-byte reads and failed rearms; the timer is
                // stopped so it cannot fire after the receive has finished.
                if ((udpServer.m_SocketTimeOutTimer != null) && (udpServer.m_iSocketSendOrReceiveTimeOutInMs != 0))
                    udpServer.m_SocketTimeOutTimer.Stop();
            }
            catch (Exception e)
            {
                if ((udpServer.m_SocketTimeOutTimer != null) && (udpServer.m_iSocketSendOrReceiveTimeOutInMs != 0))
                    udpServer.m_SocketTimeOutTimer.Stop();

                if (!(e is ObjectDisposedException) && InitialParametersClass.IsShowExtraDevEnabled)
                    ErrorLog.Exception("ReceiveDataAsyncCallback", e);

                // EndReceiveFrom and parsing failures, including the ObjectDisposedException
                // raised after DisableUDPServer or a timeout, become a count of 0 with status
                // NO_CONNECT. Only non-disposed exceptions are logged, and only with extra
                // developer logging.
                numOfBytesRead = 0;
                udpServer.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }


            if (callbackObj.m_pSendOrReceiveFunctionCallback != null)
            {
                // The callback is chosen by its exact delegate type: the plain form gets the
                // server and the count, and the Ex form also gets the user object. Any other type
                // is logged and not invoked.
                if (callbackObj.m_pSendOrReceiveFunctionCallback.GetType() == typeof(UDPServerReceiveCallback))
                {
                    UDPServerReceiveCallback callback = (UDPServerReceiveCallback)callbackObj.m_pSendOrReceiveFunctionCallback;
                    if (callback != null)
                    {
                        callback(udpServer, numOfBytesRead);
                    }
                }
                else if (callbackObj.m_pSendOrReceiveFunctionCallback.GetType() == typeof(UDPServerReceiveCallbackEx))
                {
                    UDPServerReceiveCallbackEx callback = (UDPServerReceiveCallbackEx)callbackObj.m_pSendOrReceiveFunctionCallback;
                    if (callback != null)
                    {
                        callback(udpServer, numOfBytesRead, callbackObj.m_userSpecifiedObject);
                    }
                }
                else
                {
                    Logger.Error(string.Format("UDP Server: Invalid receive callback type specified {0}. Not invoking callback ",
                                                   callbackObj.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                }
            }

        }

        /// <summary>
        /// Callback function invoked by the underlying implementation when an asynchronous send has completed.
        /// It passes the number of bytes sent to the user specified callback function.
        /// </summary>
        /// <param name="iar">AsyncResult object. This contains the UDPTCPServerOrTCPClient object that can be used to retrieve a reference to be UDP server object.</param>
        private static
        void SendDataAsyncCallback(IAsyncResult iar)
        {
            AsyncCallbackObject<Socket> callbackObj = iar.AsyncState as AsyncCallbackObject<Socket>;
            if (callbackObj == null)
                throw new InvalidOperationException("Missing UDP Server context.");
            UDPServer udpServer = (UDPServer)callbackObj.m_UDPTCPServerOrTCPClient;

            int actualBytesSent = 0;
            try
            {
                // EndSendTo returns the bytes sent. The timer is stopped on success here and in
                // the catch block on failure, so every completed send stops it.
                actualBytesSent = callbackObj.m_ActualSocket.EndSendTo(iar);
                if ((udpServer.m_SocketTimeOutTimer != null) && (udpServer.m_iSocketSendOrReceiveTimeOutInMs != 0))
                    udpServer.m_SocketTimeOutTimer.Stop();

                if (actualBytesSent != callbackObj.m_iNumBytesToSend)
                {
                    ErrorLog.Error(String.Format("SendDataAsyncCallback. Num Bytes to send {0} - num bytes actually sent {1} ", callbackObj.m_iNumBytesToSend, actualBytesSent));
                }
            }
            catch (Exception e)
            {
                // On failure the callback receives -1, which tells the caller the send threw
                // rather than sent 0 bytes.
                if ((udpServer.m_SocketTimeOutTimer != null) && (udpServer.m_iSocketSendOrReceiveTimeOutInMs != 0))
                    udpServer.m_SocketTimeOutTimer.Stop();

                if (!((e is ObjectDisposedException)) && InitialParametersClass.IsShowExtraDevEnabled)
                    ErrorLog.Exception("SendDataAsyncCallback", e);

                // This will cause the send async callback to return -1
                actualBytesSent = -1;
            }
            // Dispatch works as in the receive path: the exact delegate type selects the plain or
            // Ex send callback, and any other type is only logged.
            if (callbackObj.m_pSendOrReceiveFunctionCallback != null)
            {
                if (callbackObj.m_pSendOrReceiveFunctionCallback.GetType() == typeof(UDPServerSendCallback))
                {
                    UDPServerSendCallback callback = (UDPServerSendCallback)callbackObj.m_pSendOrReceiveFunctionCallback;
                    if (callback != null)
                    {
                        callback(udpServer, actualBytesSent);
                    }
                }
                else if (callbackObj.m_pSendOrReceiveFunctionCallback.GetType() == typeof(UDPServerSendCallbackEx))
                {
                    UDPServerSendCallbackEx callback = (UDPServerSendCallbackEx)callbackObj.m_pSendOrReceiveFunctionCallback;
                    if (callback != null)
                    {
                        callback(udpServer, actualBytesSent, callbackObj.m_userSpecifiedObject);
                    }
                }
                else
                {
                    Logger.Error(string.Format("UDP Server: Invalid send callback type specified {0}. Not invoking callback ",
                                               callbackObj.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                }

            }
        }
        /// <summary>
        /// Sends data asynchronously to the specified port number on the specified address without
        /// blocking on the underlying transport
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport.</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport.</param>
        /// <param name="addressToSendTo">Address to send.</param>
        /// <param name="portNumberToSendTo">Port number to send to.</param>
        /// <param name="pFunctionCallback">Function to invoked by the underlying library when data has been sent. The actual number of bytes sent will be provided in the callback function. 
        /// Returns -1 if the underlying transport's send operation returned an exception</param>
        /// <returns> SOCKET_OPERATION_PENDING if the send operation is pending</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, String addressToSendTo, int portNumberToSendTo, UDPServerSendCallback pFunctionCallback)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                string addressToSendToResolved = string.Empty;
                // doBasicErrorChecking checks the status, the port range and the server, and
                // resolves a hostname to an address string. Any code other than SOCKET_OK is
                // returned as is.
                eErrorToReturn = doBasicErrorChecking(addressToSendTo, portNumberToSendTo, true, out addressToSendToResolved);
                if (eErrorToReturn != SocketErrorCodes.SOCKET_OK)
                {
                    return eErrorToReturn;
                }

                IPEndPoint endPointToSendDataTo;
                try
                {
                    // The resolved text must parse as an IP address; a parse failure or an invalid
                    // endpoint is reported as SOCKET_OUT_OF_MEMORY.
                    endPointToSendDataTo = new IPEndPoint(IPAddress.Parse(addressToSendToResolved), portNumberToSendTo);
                }
                catch (Exception ex)
                {

                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Exception("SendData", ex);
                    }
                    eErrorToReturn = SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                    return eErrorToReturn;
                }

                // The timer is reset before the null check; if m_UDPServer is null, nothing is
                // sent and the timer is left armed.
                ResetSocketTimeOutTimer();
                if (m_UDPServer != null)
                {
                    // An IPv6 destination on a socket that is not IPv6 is refused with
                    // SOCKET_INVALID_STATE before any send is started.
                    if ((endPointToSendDataTo.AddressFamily == AddressFamily.InterNetworkV6) && (m_UDPServer.ActiveSocket.AddressFamily != AddressFamily.InterNetworkV6))
                    {
                        if (InitialParametersClass.IsShowExtraEnabled)
                            ErrorLog.Error("Address '{0}' specified in not compatible with UDP Server instance.", endPointToSendDataTo.Address.ToString());
                        eErrorToReturn = SocketErrorCodes.SOCKET_INVALID_STATE;
                        return eErrorToReturn;
                    }
					AsyncCallbackObject<Socket> asyncCallbackObject = new AsyncCallbackObject<Socket>(this, 
																									numBytesToSend,
																									0,	// no need to specify remote port integer now
																									pFunctionCallback,	// which callback to invoke
																									string.Empty,	// no need to specify an remote ip address in string form
																									null, 	// user spceific object for use in the Ex version
																									m_UDPServer.ActiveSocket,	// which socket will be used for sending
																									null);	// the ip end point for the callback

                    m_UDPServer.ActiveSocket.BeginSendTo(pBufferToSend, 0, numBytesToSend, SocketFlags.None, endPointToSendDataTo, SendDataAsyncCallback, asyncCallbackObject);
                }
            }
            catch (Exception e)
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataEx", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;

            }
            return eErrorToReturn;

        }
        /// <summary>
        /// Sends data asynchronously to the specified port number on the specified address without
        /// blocking on the underlying transport
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport.</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport.</param>
        /// <param name="endPointToSendTo">End point (Ip address and port number) to send data to.</param>
        /// <param name="pFunctionCallback">Function to invoked by the underlying library when data has been sent. The actual number of bytes sent will be provided in the callback function. 
        /// Returns -1 if the underlying transport's send operation returned an exception</param>
        /// <returns> SOCKET_OPERATION_PENDING if the send operation is pending</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, IPEndPoint endPointToSendTo, UDPServerSendCallback pFunctionCallback)
        {
            // Converts the endpoint into address text and port, so an IP endpoint also goes
            // through the hostname check in doBasicErrorChecking.
            return SendDataAsync(pBufferToSend, numBytesToSend, endPointToSendTo.Address.ToString(), endPointToSendTo.Port, pFunctionCallback);
        }
        /// <summary>
        ///  Sends data asynchronously to the specified port number on the specified address without
        /// blocking on the underlying transport. Provides a user specified object that is passed back in 
        /// the callback function..
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport.</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport.</param>
        /// <param name="addressToSendTo">Address to send.</param>
        /// <param name="portNumberToSendTo">Port number to send to.</param>
        /// <param name="pFunctionCallback">Function to invoked by the underlying library when data has been sent. The actual number of bytes sent will be provided in the callback function. 
        /// Returns -1 if the underlying transport's send operation returned an exception</param>
        /// <param name="userSpecifiedCallbackObject">Object that will be used by the underlying library while invoking the callback function:</param>
        /// <returns> SOCKET_OPERATION_PENDING if the send operation is pending</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, String addressToSendTo, int portNumberToSendTo, UDPServerSendCallbackEx pFunctionCallback, object userSpecifiedCallbackObject)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                string addressToSendToResolved = string.Empty;
                // Same checks as the plain SendDataAsync, with hostname resolution on; the user
                // object is passed back through UDPServerSendCallbackEx.
                eErrorToReturn = doBasicErrorChecking(addressToSendTo, portNumberToSendTo, true, out addressToSendToResolved);
                if (eErrorToReturn != SocketErrorCodes.SOCKET_OK)
                {
                    return eErrorToReturn;
                }

                IPEndPoint endPointToSendDataTo;
                try
                {
                    endPointToSendDataTo = new IPEndPoint(IPAddress.Parse(addressToSendToResolved), portNumberToSendTo);
                }
                catch (Exception ex)
                {

                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Exception("SendData", ex);
                    }
                    eErrorToReturn = SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                    return eErrorToReturn;
                }

                ResetSocketTimeOutTimer();
                if (m_UDPServer != null)
                {
					AsyncCallbackObject<Socket> asyncCallbackObject = new AsyncCallbackObject<Socket>(this, 
																									numBytesToSend,	
																									0,	// no need to specify remote port integer now
																									pFunctionCallback,	// which callback to invoke
																									string.Empty,	// no need to specify an remote ip address in string form
																									userSpecifiedCallbackObject, 	// user spceific object for use in the Ex version
																									m_UDPServer.ActiveSocket,	// which socket will be used for sending
																									null);	// the ip end point for the callback

                    m_UDPServer.ActiveSocket.BeginSendTo(pBufferToSend, 0, numBytesToSend, SocketFlags.None, endPointToSendDataTo, SendDataAsyncCallback, asyncCallbackObject);
                }
            }
            catch (Exception e)
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataEx", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;


            }
            return eErrorToReturn;

        }
        /// <summary>
        ///  Sends data asynchronously to the specified port number on the specified address without
        /// blocking on the underlying transport. Provides a user specified object that is passed back in 
        /// the callback function..
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport.</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport.</param>
        /// <param name="endPointToSendTo">End point (Ip address and port number) to send data to.</param>
        /// <param name="pFunctionCallback">Function to invoked by the underlying library when data has been sent. The actual number of bytes sent will be provided in the callback function. 
        /// Returns -1 if the underlying transport's send operation returned an exception</param>
        /// <param name="userSpecifiedCallbackObject">Object that will be used by the underlying library while invoking the callback function:</param>
        /// <returns> SOCKET_OPERATION_PENDING if the send operation is pending</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, IPEndPoint endPointToSendTo, UDPServerSendCallbackEx pFunctionCallback, object userSpecifiedCallbackObject)
        {
            // Forwards the endpoint as address text and port to the Ex overload above.
            return SendDataAsync(pBufferToSend, numBytesToSend, endPointToSendTo.Address.ToString(), endPointToSendTo.Port, pFunctionCallback, userSpecifiedCallbackObject);
        }

        /// <summary>
        /// Shared checks for the methods that send to an explicit address. The order is status,
        /// then port range 1 to 65535, then the presence of m_UDPServer, then optional name
        /// resolution. addressToSendToResolved is empty on every error path.
        /// </summary>
        private SocketErrorCodes doBasicErrorChecking(String addressToSendTo, int portNumberToSendTo, bool resolveAddress, out string addressToSendToResolved)
        {
            System.Text.StringBuilder nameResolutionStringBuilder = new StringBuilder();
            addressToSendToResolved = string.Empty;
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OK;
            if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                return eErrorToReturn;
            }

            // For example, port 0 or 70000 returns SOCKET_INVALID_PORT_NUMBER before any name
            // resolution.
            if ((portNumberToSendTo <= 0) || (portNumberToSendTo > 65535))
            {
                eErrorToReturn = SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER;
                return eErrorToReturn;
            }

            if (m_UDPServer != null)
            {
                // With resolveAddress false, or for text that IsHostname does not treat as a
                // hostname, the input is passed through unchanged and the caller's IPAddress.Parse
                // decides whether it is valid.
                if (resolveAddress && InitialParametersClass.IsHostname(addressToSendTo))
                {
                    if (InitialParametersClass.ResolveHostName(addressToSendTo, ref nameResolutionStringBuilder) == false)
                    {
                        eErrorToReturn = SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE;
                        return eErrorToReturn;
                    }
                    else
                    {
                        addressToSendToResolved = nameResolutionStringBuilder.ToString();

                    }
                }
                else
                {
                    addressToSendToResolved = addressToSendTo;
                }
            }
            else
            {
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                return eErrorToReturn;
            }

            return eErrorToReturn;
        }


        /// <summary>
        /// Sends data to a specified port number on a specified address
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport</param>
        /// <param name="addressToSendTo">Address to send</param>
        /// <param name="portNumberToSendTo">Port number to send to </param>
        /// <returns> SOCKET_OK. See error code enumeration for errors possible  </returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend, String addressToSendTo, int portNumberToSendTo)
        {
            // The public four-argument overload turns name resolution on.
            return SendData(pBufferToSend, numBytesToSend, addressToSendTo, portNumberToSendTo, true);
        }

        /// <summary>
        /// Blocking send to an explicit address. The timer is reset before SendTo and stopped after
        /// it, and a short send is only logged.
        /// </summary>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend, String addressToSendTo, int portNumberToSendTo, bool resolveHostname)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OK;
            IPEndPoint endPointToSendDataTo;
            int numBytesSent = 0;
            string addressToSendToResolved = string.Empty;
			SocketErrorCodes error = SocketErrorCodes.SOCKET_OK;
            try
            {
                // resolveHostname is false when the caller already holds an IP endpoint, which
                // skips the hostname test and lookup.
                error = doBasicErrorChecking(addressToSendTo, portNumberToSendTo, resolveHostname, out addressToSendToResolved);
				if (error != SocketErrorCodes.SOCKET_OK)
					return error;

                try
                {
                    endPointToSendDataTo = new IPEndPoint(IPAddress.Parse(addressToSendToResolved), portNumberToSendTo);
                }
                catch (Exception ex)
                {

                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Exception("SendData", ex);
                    }
                    eErrorToReturn = SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                    return eErrorToReturn;
                }


                ResetSocketTimeOutTimer();
                if (m_UDPServer != null)
                {
                    // Do not allow IPv6 on an IPv4-only socket
                    if ((endPointToSendDataTo.AddressFamily == AddressFamily.InterNetworkV6) && (m_UDPServer.ActiveSocket.AddressFamily != AddressFamily.InterNetworkV6))
                    {
                        if (InitialParametersClass.IsShowExtraEnabled)
                            ErrorLog.Error("Address '{0}' specified in not compatible with UDP Server instance.", endPointToSendDataTo.Address.ToString());
                        eErrorToReturn = SocketErrorCodes.SOCKET_INVALID_STATE;
                        return eErrorToReturn;
                    }

                    // SendTo on ActiveSocket blocks until the datagram is handed to the socket; it
                    // returns the bytes sent, which are compared below.
                    numBytesSent = m_UDPServer.ActiveSocket.SendTo(pBufferToSend, numBytesToSend, SocketFlags.None, endPointToSendDataTo);
                }
                // If m_UDPServer was null, numBytesSent stays 0 and the mismatch below is logged,
                // while the method still returns SOCKET_OK.
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (numBytesSent != numBytesToSend)
                {
                    ErrorLog.Error(string.Format(" SendData. Num Bytes to send {0} - num bytes actually sent {1} ", numBytesToSend, numBytesSent));
                }

            }
            catch (Exception e)
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataEx", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            return eErrorToReturn;

        }
        /// <summary>
        /// Sends data to the specified end point on the specified address.
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport</param>
        /// <param name="endPointToSendTo">End point (Ip address and port number) to send data to.</param>
        /// <returns> SOCKET_OK. See error code enumeration for errors possible  </returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend, IPEndPoint endPointToSendTo)
        {
            // The address is already a literal IP, so the lookup is skipped by passing false.
            return SendData(pBufferToSend, numBytesToSend, endPointToSendTo.Address.ToString(), endPointToSendTo.Port, false);
        }
        /// <summary>
        /// Sends data on the already opened UDP connection. 
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport</param>
        /// <returns> SOCKET_OK. See error code enumeration for errors possible  </returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OK;

            int numBytesSent = 0;
            try
            {
                // Sends to the remote endpoint fixed at enable time through m_UDPServer.SendTo,
                // rather than to an address given by the caller.
                if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                    return eErrorToReturn;
                }

                bool bIsAnyAddress;
                if (m_UDPServer != null)
                {
                    bIsAnyAddress = false;
                    try
                    {
                        System.Net.IPAddress tempIPAddress = System.Net.IPAddress.Parse(m_UDPServer.UDPServerAddress);
                        bIsAnyAddress = tempIPAddress.IsAny();
                    }
                    catch (Exception)
                    {
                        bIsAnyAddress = m_UDPServer.UDPServerAddress.Equals("0.0.0.0");
                    }

                    if (bIsAnyAddress)
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Info(" UDPServer - Sending data to UDP server which is rcv capable only. Ignoring \r\n");
                        }
                        return SocketErrorCodes.SOCKET_UDP_SERVER_RECEIVE_ONLY;
                    }
                    ResetSocketTimeOutTimer();
                    // The destination is chosen inside TalsavoUDPServer.SendTo; EnableUDPServer
                    // set its UDPServerRemoteEndPoint to the address plus the remote port.
                    numBytesSent = m_UDPServer.SendTo(pBufferToSend, numBytesToSend);
                    if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                        m_SocketTimeOutTimer.Stop();

                    if (numBytesSent != numBytesToSend)
                    {
                        ErrorLog.Error(string.Format(" SendData. Num Bytes to send {0} - num bytes actually sent {1} ", numBytesToSend, numBytesSent));
                    }

                }
                else
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }

            }
            catch (Exception e)
            {

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendData", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;


            }
            return eErrorToReturn;



        }
        /// <summary>
        ///  Sends data to a specified port number on a specified address asynchronously. Calls the user specified
        /// callback function once the operation has been completed. If the operation did not complete with an error
        /// the num bytes sent will be provided in the callback function.
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport</param>
        /// <param name="pCallbackFunction">Function to invoked by the underlying library when send request has been completed successfully. 
        /// If the operation did not complete with an error
        /// the num bytes sent will be provided in the callback function</param>
        /// <returns> SOCKET_OPERATION_PENDING if the send operation was scheduled successfully - callback will be signalled once data has been sent</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, UDPServerSendCallback pCallbackFunction)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                if (m_eSocketStatus !=  SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                    return eErrorToReturn;
                }


                if (m_UDPServer != null)
                {
                    if (m_UDPServer.UDPServerAddress.Equals("0.0.0.0"))
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Info(" UDPServer - Sending data to UDP server which is rcv capable only. Ignoring \r\n");
                        }
                        return SocketErrorCodes.SOCKET_UDP_SERVER_RECEIVE_ONLY;
                    }

					AsyncCallbackObject<Socket> asyncCallbackObject = new AsyncCallbackObject<Socket>(this, 
																									numBytesToSend,	
																									0,	// no need to specify remote port integer now
																									pCallbackFunction,	// which callback to invoke
																									string.Empty,	// no need to specify an remote ip address in string form
																									null, 	// user spceific object for use in the Ex version
																									m_UDPServer.ActiveSocket,	// which socket will be used for sending
																									null);	// the ip end point for the callback

                    ResetSocketTimeOutTimer();
                    // The destination is UDPServerRemoteEndPoint, the address plus the remote port
                    // set in EnableUDPServer; the byte count reaches the callback through
                    // SendDataAsyncCallback.
                    m_UDPServer.ActiveSocket.BeginSendTo(pBufferToSend, 0, numBytesToSend, SocketFlags.None, m_UDPServer.UDPServerRemoteEndPoint, SendDataAsyncCallback, asyncCallbackObject);
                }
                else
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception e)
            {

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataAsync", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            return eErrorToReturn;

        }
        /// <summary>
        ///  Sends data to a specified port number on a specified address asynchronously. Calls the user specified
        /// callback function once the operation has been completed. If the operation did not complete with an error
        /// the num bytes sent will be provided in the callback function.
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer which will be sent on the transport</param>
        /// <param name="numBytesToSend">Number of bytes from the buffer to be sent on the transport</param>
        /// <param name="pCallbackFunction">Function to invoked by the underlying library when send request has been completed successfully. 
        /// If the operation did not complete with an error
        /// the num bytes sent will be provided in the callback function</param>
        /// <param name="userSpecifiedCallbackObject">User specified object used for the callback</param>
        /// <returns> SOCKET_OPERATION_PENDING if the send operation was scheduled successfully - callback will be signalled once data has been sent</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, UDPServerSendCallbackEx pCallbackFunction, object userSpecifiedCallbackObject)
        {
            SocketErrorCodes eErrorToReturn = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                    return eErrorToReturn;
                }


                if (m_UDPServer != null)
                {
                    // Same receive-only test and destination as the overload above, with the user
                    // object carried to the Ex callback.
                    if (m_UDPServer.UDPServerAddress.Equals("0.0.0.0"))
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Info(" UDPServer - Sending data to UDP server which is rcv capable only. Ignoring \r\n");
                        }
                        return SocketErrorCodes.SOCKET_UDP_SERVER_RECEIVE_ONLY;
                    }

					AsyncCallbackObject<Socket> asyncCallbackObject = new AsyncCallbackObject<Socket>(this, 
																									numBytesToSend,	
																									0,	// no need to specify remote port integer now
																									pCallbackFunction,	// which callback to invoke
																									string.Empty,	// no need to specify an remote ip address in string form
																									userSpecifiedCallbackObject, 	// user spceific object for use in the Ex version
																									m_UDPServer.ActiveSocket,	// which socket will be used for sending
																									null);	// the ip end point for the callback

                    ResetSocketTimeOutTimer();
                    m_UDPServer.ActiveSocket.BeginSendTo(pBufferToSend, 0, numBytesToSend, SocketFlags.None, m_UDPServer.UDPServerRemoteEndPoint, SendDataAsyncCallback, asyncCallbackObject);
                }
                else
                {
                    eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception e)
            {

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    m_SocketTimeOutTimer.Stop();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataAsync", e);
                }
                eErrorToReturn = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }


            return eErrorToReturn;



        }




        /// <summary>
        /// This function will be invoked by the control system code when a Link Up event occurs on one of the ethernet adapters
        /// If this object is associated with the ethernet port on which  the link up occurred then any state
        /// the object might be in will be cleared and the object will be set to SOCKET_STATUS_NO_CONNECT which is the correct state at this point
        /// </summary>
        public void HandleLinkUp()
        {
            // Only the status changes here. It must be NO_CONNECT before EnableUDPServer accepts
            // the object again, and after link loss this is the call that resets it.
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
        }


        /// <summary>
        /// This function will be invoked by the control system code when a Link Lost  event occurs on one of the ethernet adapters
        /// If this object is associated with the ethernet port on which the link lost occurred then any state
        /// that the object might be in will be cleared and the object will be set to LINK_LOST which is really NO_CONNECT, except the application
        /// can check for the state to determine that the link was lost. In either case the application will have to user the DisableUDPServer and enable the
        /// connection manually.
        /// </summary>
        public void HandleLinkLoss()
        {
            // LINK_LOST blocks all sends and receives, and EnableUDPServer rejects it as an
            // invalid state until HandleLinkUp resets it. The port mapping is released here
            // because the link is gone.
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_LINK_LOST;
            if (m_bOpenedPortOnWanSide)
            {
                RemovePortMapping(m_oPortMappingAddress, m_iPortNumber);
                m_bOpenedPortOnWanSide = false;
            }
        }

        /// <summary>
        /// Implements the IDisposable interface
        /// </summary>

        public void Dispose()
        {
            // Disposes through the bool overload and suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work, and it calls DisableUDPServer. That removes the
        /// mapping if one was opened and, when connected, closes the connection, disposes the timer
        /// and clears m_UDPServer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisableUDPServer();
            }
        }
    }
}
