using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using System.Collections.Generic; 
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Crestron.Infrastructure;
using ETHERNET_ADAPTERS = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS;
using DIRECT_SOCKET_STRUCT = Crestron.Infrastructure.DSMemoryInterface.DIRECT_SOCKET_STRUCT;

namespace Crestron.SimplSharp.CrestronSockets
{
    ///<summary>
    /// The TCP Server create, connects, sends, receives, status and disconnect.
    ///</summary>
    public class TCPServer
    {
        private string m_sAddressToAcceptConnectionFrom;
        private int m_iMaxNumberOfClientSupported;
        private int m_iPortNumber;
        private int m_iOpenedPortsOnWanSide;
        private int m_iSocketSendOrReceiveTimeOutInMs;
        private int m_iIncomingDataBufferSize;
        private TcpListener m_pActivelistener;

        private class ActiveSocket
        {
            public Socket socket;
            public string sAddressAcceptedConnectionFrom;
            public int iPortNumberClientConnectedfrom;
            public SocketStatus eSocketStatus;
            public DateTime connectTime;
            public CTimer m_SocketTimeOutTimer;
            public readonly byte[] IncomingDataPacket;
            public ETHERNET_ADAPTERS eEthernetAdapter;
            public bool openedPortOnWanSide;
            public bool sendOrReceiveTimedout;
            public string sLocalAddressOfServerConnection;
            public uint m_iServerSocketIndex;
            public uint m_iSocketReportingIndexForConsoleCommand;

            public void ClearBuffer(int lengthToClear)
            {
                for (int i = 0; i < lengthToClear && i < IncomingDataPacket.Length; i++)
                {
                    IncomingDataPacket[i] = 0;
                }
            }

            public ActiveSocket(int bufferSize)
            {
                eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                IncomingDataPacket = new byte[bufferSize];
                connectTime = CrestronEnvironment.GetLocalTime();
                eEthernetAdapter = ETHERNET_ADAPTERS.ETHERNET_INVALID;
                openedPortOnWanSide = false;
                iPortNumberClientConnectedfrom = 0;
                sendOrReceiveTimedout = false;
                m_SocketTimeOutTimer = new CTimer(SocketTimerFunction, this, Timeout.Infinite);
                sLocalAddressOfServerConnection = String.Empty;
            }

            void SocketTimerFunction(object currentSocket)
            {
                var socket = currentSocket as ActiveSocket;

                if (socket != null)
                {
                    socket.socket.Close();
                    socket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    sendOrReceiveTimedout = true;
                }
                else
                {
                    ErrorLog.Error("Socket is null in TCP server socket timer function. \r\n");
                }
            }
        }

        private Dictionary<UInt32, ActiveSocket> ConnectedSocketList;

        private CCriticalSection m_pConnectedSocketListCriticalSection;

        private CCriticalSection m_oServerConnectLockObject; 

        ///<summary>
        /// Get AddressToAcceptConnectionFrom
        ///</summary> 
        public string AddressToAcceptConnectionFrom
        {
            get { return m_sAddressToAcceptConnectionFrom; }
            
        }

        ///<summary>
        /// Get State
        ///</summary> 
        public  ServerState State
        {
            get;
            private set;
        }

        ///<summary>
        /// Set/Get SocketSendOrReceiveTimeOutInMs
        ///</summary> 
        public int SocketSendOrReceiveTimeOutInMs
        {
            get { return m_iSocketSendOrReceiveTimeOutInMs; }
            set { m_iSocketSendOrReceiveTimeOutInMs = value; }
        }

        ///<summary>
        /// Set/Get PortNumber
        ///</summary> 
        public int PortNumber
        {
            get { return m_iPortNumber; }
            set { m_iPortNumber = value; }
        }

        ///<summary>
        /// Get the Maximum Number Of clients allowed to be connected to the server.
        ///</summary>
        public int MaxNumberOfClientSupported
        {
            get
            {
                return m_iMaxNumberOfClientSupported;
            }
        }

        ///<summary>
        /// Get the Number of Clients actually connected to the server.
        ///</summary>
        public int NumberOfClientsConnected
        {
            get
            {
                try
                {
                    return ConnectedSocketList.Count;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        private bool m_bNagle;

        /// <summary>
        /// Get/Set the Socket Nagle property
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
                    foreach (KeyValuePair<UInt32, ActiveSocket> pair in ConnectedSocketList)
                    {
                        try
                        {
                            pair.Value.socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, !value);
                        }
                        catch (Exception ex)
                        {
                            if (InitialParametersClass.IsShowExtraDevEnabled)
                            {
                                Logger.Exception(
                                    string.Format("TCPServer - Exception setting Nagle for client at index {0}:", pair.Key),
                                    ex);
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

        private bool alwaysAccept;

        private List<CrestronEthernetHelper.IpMaskInfo> netMasks;
        private List<IPAddress> ipAddrs;

        private void SetSpecificSubnetMask(ETHERNET_ADAPTERS eWhichAdapter)
        {
            if (CrestronEthernetHelper.GetNetMasksAsUInt64(eWhichAdapter, out netMasks))
            {
                CrestronEthernetHelper.GetIpAddresses(eWhichAdapter, out ipAddrs);
            }
        }

        private TCPServerSocketStatusChangeEventHandler m_SocketStatusChangeHandler;

        /// <summary>
        /// Thread-safe Event that is raised when the server connection is made/closed.
        /// </summary>
        [Obsolete("Use SocketStatusChange event instead")]
        internal event TCPServerSocketStatusChangeEventHandler m_iSocketStatusChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_SocketStatusChangeHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_SocketStatusChangeHandler -= value;
            }
        }

        /// <summary>
        /// Event that is raised when the server connection is made/closed.
        /// </summary>
        public event TCPServerSocketStatusChangeEventHandler SocketStatusChange
        {
            add
            {
                m_SocketStatusChangeHandler += value;
            }
            remove
            {
                m_SocketStatusChangeHandler -= value;
            }
        }

        private EthernetAdapterType m_eEthernetAdapterToBindToEnum;
        
        private EthernetAdapterType m_uiEthernetAdapterToBindToReturnToUser;

        private SocketIdClassForReportingPurposesInternal m_InternalSockedIdClass;

        /// <summary>
        /// Get/Set the Server EthernetAdapterToBindTo Information
        /// </summary>
        public EthernetAdapterType EthernetAdapterToBindTo
        {
            get
            {
                return m_uiEthernetAdapterToBindToReturnToUser;
            }
            set
            {
                bool AdapterSetAlready = false;

                m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                
                m_uiEthernetAdapterToBindToReturnToUser = value;

                if ((value & EthernetAdapterType.EthernetLANAdapter) == EthernetAdapterType.EthernetLANAdapter)
                {
                    m_eEthernetAdapterToBindToEnum = value;
                    AdapterSetAlready = true;
                }

                if ((value & EthernetAdapterType.EthernetCSAdapter) == EthernetAdapterType.EthernetCSAdapter)
                {
                    if (AdapterSetAlready == false)
                    {
                        m_eEthernetAdapterToBindToEnum = value;
                        AdapterSetAlready = true;
                    }
                    else
                    {
                        m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                    }
                }

                if ((value & EthernetAdapterType.EthernetLAN2Adapter) == EthernetAdapterType.EthernetLAN2Adapter)
                {
                    if (AdapterSetAlready == false)
                    {
                        m_eEthernetAdapterToBindToEnum = value;
                        AdapterSetAlready = true;
                    }
                    else
                    {
                        m_eEthernetAdapterToBindToEnum = EthernetAdapterType.EthernetUnknownAdapter;
                    }
                }

                switch (m_eEthernetAdapterToBindToEnum)
                {
                    case EthernetAdapterType.EthernetLANAdapter:
                        if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
                        {
                            SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN);
                        }
                        else
                        {
                            SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL);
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

        ///<summary>
        /// Constructor for a server that accepts the given number of connections on the given port.
        /// default buffer size =4096
        ///</summary> 
        public TCPServer(int portNumber, int numberOfConnections)
            : this(InitialParametersClass.AnyAddress.ToString(), portNumber, 4096, EthernetAdapterType.EthernetUnknownAdapter, numberOfConnections)
        {
        }

        ///<summary>
        /// The address passed in will be the only client that can connect to this server.
        ///default number of connections =1
        ///</summary> 
        public TCPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize)
            : this(addressToAcceptConnectionFrom, portNumber, bufferSize, EthernetAdapterType.EthernetUnknownAdapter, 1)
        {
        }

        ///<summary>
        /// The address passed in will be the only client that can connect to this server.
        ///default number of connections =1
        ///</summary> 
        public TCPServer(IPEndPoint endPointForClient, int bufferSize)
            :
                this(endPointForClient.Address.ToString(), endPointForClient.Port, bufferSize, EthernetAdapterType.EthernetUnknownAdapter, 1)
        {

        }

        /// <summary>
        ///  The address passed in will be the only client that can connect to this server.
        /// The EthernetAdapterType can be set to specify the Network Interface that we want to listen on
        /// Default number of connections =1
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom"></param>
        /// <param name="portNumber"></param>
        /// <param name="bufferSize"></param>
        /// <param name="ethernetAdapterToBindTo"></param>

        public TCPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
            :
                this(addressToAcceptConnectionFrom, portNumber, bufferSize, ethernetAdapterToBindTo, 1)
        {
        }

        /// <summary>
        /// The address passed in will be the only client that can connect to this server.
        /// The EthernetAdapterType can be set to specify the Network Interface that we want to listen on
        /// Default number of connections =1
        /// </summary>
        /// <param name="endPointForClient"></param>
        /// <param name="bufferSize"></param>
        /// <param name="ethernetAdapterToBindTo"></param>
        public TCPServer(IPEndPoint endPointForClient, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
            :
                this(endPointForClient.Address.ToString(), endPointForClient.Port, bufferSize, ethernetAdapterToBindTo, 1)
        {
        }

        /// <summary>
        /// The address passed in will be the only client that can connect to this server.
        /// The EthernetAdapterType can be set to specify the Network Interface that we want to listen on
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom"></param>
        /// <param name="portNumber"></param>
        /// <param name="bufferSize"></param>
        /// <param name="ethernetAdapterToBindTo"></param>
        /// <param name="numberOfConnections"></param>
        public TCPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo, int numberOfConnections)
        {
            //  Main input Parameters.
            if (numberOfConnections > 64)
            {
                m_iMaxNumberOfClientSupported = 64;
                ErrorLog.Info("Number of allowed client connections {0} exceeds the limit, default maximum {1} is used.\r\n"
                    , numberOfConnections
                    , m_iMaxNumberOfClientSupported);
            }
            else
            {
                m_iMaxNumberOfClientSupported = numberOfConnections;
            }
            m_sAddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            m_iPortNumber = portNumber; 
            m_iOpenedPortsOnWanSide = 0;
            m_iIncomingDataBufferSize = bufferSize;
            m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_pConnectedSocketListCriticalSection = new CCriticalSection();
            m_oServerConnectLockObject = new CCriticalSection();
            ConnectedSocketList = new Dictionary<uint, ActiveSocket>();

            EthernetAdapterToBindTo = ethernetAdapterToBindTo;

            m_InternalSockedIdClass = new SocketIdClassForReportingPurposesInternal((uint)m_iMaxNumberOfClientSupported);

            State = ServerState.SERVER_NOT_LISTENING;

            m_bNagle = false;

            ClearIncomingDataBuffer = true;
        }

        /// <summary>
        /// The address passed in will be the only address that can connect
        /// The port passed in is the port of the address that can connect.
        /// The EthernetAdapterType can be set to specify the Network Interface that we want to listen on
        /// The number of allowed connections can be set
        /// </summary>
        /// <param name="endPointForClient"></param>
        /// <param name="bufferSize"></param>
        /// <param name="ethernetAdapterToBindTo"></param>
        /// <param name="numberOfConnections"></param>
        public TCPServer(IPEndPoint endPointForClient, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo, int numberOfConnections)
            :
                this(endPointForClient.Address.ToString(), endPointForClient.Port, bufferSize, ethernetAdapterToBindTo, numberOfConnections)
        {
        }

        ///<summary>
        /// Constructor for a server that Accepts the connection from any client
        ///</summary> 
        public TCPServer(int portNumber)
            : this(InitialParametersClass.AnyAddress.ToString(), portNumber, 4096, EthernetAdapterType.EthernetUnknownAdapter, 1)
        {
        }   

        ///<summary>
        /// Constructor for a server that Accepts the connection from any client
        ///</summary> 
        public TCPServer()
            : this(InitialParametersClass.AnyAddress.ToString(), 0, 4096, EthernetAdapterType.EthernetUnknownAdapter, 1)
        {
        }

        #region Synchronous TCP Connect Functions

        ///<summary>
        /// Create a TCP Server socket
        ///</summary>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnection()
        {
            return WaitForConnection(m_sAddressToAcceptConnectionFrom, null);
        }

        ///<summary>
        /// Create a TCP Server socket
        ///</summary>
        /// <param name="clientIndex">The client index will be filled with the client index value that the server has connected to.</param>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnection(out UInt32 clientIndex)
        {
            return MakeConnection(m_sAddressToAcceptConnectionFrom, out clientIndex, null);
        }
        #endregion

        #region Asynchronous TCP Connect Functions

        ///<summary>
        /// Create a TCP Server, this is an non-blocking call.
        ///</summary>
        /// <param name="pCallBackFunction">Delegate to be called when the connection returns</param>
        /// <returns>1 Socket Id</returns>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnectionAsync(TCPServerClientConnectCallback pCallBackFunction)
        {
            return WaitForConnectionAsync(m_sAddressToAcceptConnectionFrom, pCallBackFunction);
        }

        ///<summary>
        /// Create a TCP Server, this is an non-blocking call. The user object is passed back in the callback.
        ///</summary>
        public SocketErrorCodes WaitForConnectionAsync(TCPServerClientConnectCallbackEx pCallBackFunction, object userSpecifiedObject)
        {
            return WaitForConnectionAsync(m_sAddressToAcceptConnectionFrom, pCallBackFunction, userSpecifiedObject);
        }

        ///<summary>
        /// Create a TCP Server Socket.
        ///</summary>
        /// <param name="addressToAcceptConnectionFrom">String containing the only address that can connect to this server</param>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnection(string addressToAcceptConnectionFrom)
        {
            return this.WaitForConnection(addressToAcceptConnectionFrom, null);
        }

        ///<summary>
        /// Create a TCP Server Socket.
        ///</summary>
        /// <param name="addressToAcceptConnectionFrom">String containing the only address that can connect to this server</param>
        /// <param name="clientIndex">The client index will be filled with the client index value that the server has connected to.</param>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnection(string addressToAcceptConnectionFrom, out UInt32 clientIndex)
        {
            return MakeConnection(addressToAcceptConnectionFrom, out clientIndex, null);
        }

        ///<summary>
        /// Create a TCP Server Socket
        ///</summary>
        /// <param name="addressToAcceptConnectionFrom">Sting Containing the only address that can connect to this server</param>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnection(IPAddress addressToAcceptConnectionFrom)
        {
            return WaitForConnection(addressToAcceptConnectionFrom, null);
        }
        ///<summary>
        /// Create a TCP Server Socket
        ///</summary>
        /// <param name="addressToAcceptConnectionFrom">Sting Containing the only address that can connect to this server</param>
        /// <param name="clientIndex">The client index will be filled with the client index value that the server has connected to.</param>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnection(IPAddress addressToAcceptConnectionFrom, out UInt32 clientIndex)
        {
            return MakeConnection(addressToAcceptConnectionFrom.ToString(), out clientIndex, null);
        }

        private static void WaitForConnectFunctionCallback(IAsyncResult asyncResult)
        {
            AsyncCallbackObject<Socket> callbackObject = asyncResult.AsyncState as AsyncCallbackObject<Socket>;

            if (callbackObject == null)
            {
                throw new InvalidOperationException("Lost TCP Server context.");
            }

            TCPServer tcpServer = (TCPServer)(callbackObject.m_UDPTCPServerOrTCPClient);
            IPEndPoint remoteEndPoint = null;
            int rescheduleAccept = 0;
            UInt32 clientIndexForParticularServer = 0;
            try
            {
                Socket acceptedSocket = callbackObject.m_ActualSocket.EndAccept(asyncResult);

                if (tcpServer.alwaysAccept && tcpServer.NumberOfClientsConnected == tcpServer.MaxNumberOfClientSupported)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled) ErrorLog.Notice(" TCP Server.Reached Max connections {0} - {1} \r\n", tcpServer.NumberOfClientsConnected, tcpServer.MaxNumberOfClientSupported);
                    acceptedSocket.Close();
                    acceptedSocket = null;

                    try
                    {
                        while (tcpServer.Pending())
                        {
                            ErrorLog.Notice(" Dropping any pending connections... \r\n");
                            callbackObject.m_ActualSocket.Accept().Close();
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Exception("Exception when disconnecting queued connections", e);
                    }

                    if (tcpServer.m_pActivelistener != null)
                    {
                        tcpServer.m_pActivelistener.Server.BeginAccept(WaitForConnectFunctionCallback, new AsyncCallbackObject<Socket>(callbackObject.m_UDPTCPServerOrTCPClient, callbackObject.m_iNumBytesToSend, callbackObject.m_iClientIndex, callbackObject.m_pSendOrReceiveFunctionCallback, callbackObject.m_sAddressToConnectTo, callbackObject.m_userSpecifiedObject, tcpServer.m_pActivelistener.Server));
                        rescheduleAccept = 1;
                    }
                    return;
                }

                if (tcpServer.m_pActivelistener != null)
                {
                    if (!tcpServer.alwaysAccept) tcpServer.m_pActivelistener.Stop();

                    if ((acceptedSocket != null) && (acceptedSocket.Connected))
                    {
                        remoteEndPoint = acceptedSocket.RemoteEndPoint as IPEndPoint;
                        if (
                            remoteEndPoint != null
                            &&
                            (!tcpServer.doPostConnectErrorChecking(remoteEndPoint, callbackObject.m_sAddressToConnectTo, acceptedSocket,
                            Convert.ToBoolean(callbackObject.m_iNumBytesToSend), callbackObject.m_iClientIndex, null,
                                out clientIndexForParticularServer)))
                        {
                            acceptedSocket.Close();
                            acceptedSocket = null;
                            if (!tcpServer.alwaysAccept) tcpServer.m_pActivelistener.Start();

                            tcpServer.m_pActivelistener.Server.BeginAccept(WaitForConnectFunctionCallback, new AsyncCallbackObject<Socket>(callbackObject.m_UDPTCPServerOrTCPClient, callbackObject.m_iNumBytesToSend, callbackObject.m_iClientIndex, callbackObject.m_pSendOrReceiveFunctionCallback, callbackObject.m_sAddressToConnectTo, callbackObject.m_userSpecifiedObject, tcpServer.m_pActivelistener.Server));
                            rescheduleAccept = 1;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ObjectDisposedException) && InitialParametersClass.IsShowExtraDevEnabled)
                {
                    Logger.Exception("TCPServerConnectFunctionCallback", ex);
                }
                clientIndexForParticularServer = 0;
                rescheduleAccept = 2;
            }
            finally
            {
                // Do a best effort to callback customer regardless of success/failure so that they can take action appropriately.
                if (rescheduleAccept != 1)
                {
                    // Update for failure, success case is updated in called function
                    if (rescheduleAccept == 2)
                    {
                        tcpServer.UpdateDSMemoryRegion(callbackObject.m_iClientIndex, null, SocketStatus.SOCKET_STATUS_CONNECT_FAILED, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);
                    }

                    if (callbackObject.m_pSendOrReceiveFunctionCallback != null)
                    {
                        try
                        {
                            if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(TCPServerClientConnectCallback))
                            {
                                TCPServerClientConnectCallback cb = (TCPServerClientConnectCallback)callbackObject.m_pSendOrReceiveFunctionCallback;
                                if (cb != null)
                                {
                                    cb(tcpServer, clientIndexForParticularServer);
                                }
                            }
                            else if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(TCPServerClientConnectCallbackEx))
                            {
                                TCPServerClientConnectCallbackEx cb = (TCPServerClientConnectCallbackEx)callbackObject.m_pSendOrReceiveFunctionCallback;
                                if (cb != null)
                                {
                                    cb(tcpServer, clientIndexForParticularServer, callbackObject.m_userSpecifiedObject);
                                }
                            }
                            else
                            {
                                Logger.Error(
                                    string.Format(
                                        "TCP Server: Invalid connect callback type specified {0}. Not invoking callback ",
                                        callbackObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.Exception("Exception in customer callback function", ex);
                        }
                    }

                    try
                    {
                        if (tcpServer.alwaysAccept && tcpServer.m_pActivelistener != null)
                        {
                            // Get a new clientIndex because the same one was used when re-scheduling the Accept call.
                            callbackObject.m_iClientIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                            tcpServer.UpdateDSMemoryRegion(callbackObject.m_iClientIndex, callbackObject.m_sAddressToConnectTo,
                                SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), ETHERNET_ADAPTERS.ETHERNET_INVALID);

                            callbackObject.m_ActualSocket.BeginAccept(WaitForConnectFunctionCallback, new AsyncCallbackObject<Socket>(callbackObject.m_UDPTCPServerOrTCPClient, callbackObject.m_iNumBytesToSend, callbackObject.m_iClientIndex, callbackObject.m_pSendOrReceiveFunctionCallback, callbackObject.m_sAddressToConnectTo, callbackObject.m_userSpecifiedObject, tcpServer.m_pActivelistener.Server));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ObjectDisposedException))
                        {
                            ErrorLog.Exception("Exception in BeginAccept inside callback.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wait for incoming connections from any client and service each connection with a callback function
        /// </summary>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnectionsAlways(TCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            bool bEnteredCriticalSection = false;
            try
            {
                if (!m_oServerConnectLockObject.TryEnter()) return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
                bEnteredCriticalSection = true;

                this.alwaysAccept = true;
                return WaitForConnectionAsync(clientConnectedCallbackHandler);
            }
            finally
            {
                if (bEnteredCriticalSection) m_oServerConnectLockObject.Leave();
            }
        }

        /// <summary>
        /// Create a TCP Server, this is an asynchronous operation
        /// </summary>
        /// <returns>can return -1 for already processing a connection, -21 for Max connections reached, -22 for not allowed to create server connection in secure mode, -23 for given hostname could not be resolved, -24 for no address was specified, -25 when port number was invalid, -26 when unable to bind to the given address and adapter, -27 when keep alive value wasn't set on the socket, -28 when already accepting transient connections, -30 when port is already in use by some other application, -37 when out of memory and -55 when Server is either already listening or all the connections are full</returns>
        public SocketErrorCodes WaitForConnectionAsync(string addressToAcceptConnectionFrom, TCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            UInt32 clientIndex = 0;
            bool portOnWanSide = false;
            ETHERNET_ADAPTERS adapter = ETHERNET_ADAPTERS.ETHERNET_INVALID;
            string addressToConnectTo = null;
            SocketErrorCodes socketConnectReturnCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;

            try
            {
                socketConnectReturnCode = doPreConnectErrorChecking(addressToAcceptConnectionFrom, out portOnWanSide, out addressToConnectTo);

                switch (socketConnectReturnCode)
                {
                    case SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS:
                        break;
                    case SocketErrorCodes.SOCKET_OK:
                        if (m_pActivelistener == null)
                        {
                            CreateTcpListener(addressToConnectTo);
                            if (m_pActivelistener != null)
                            {
                                m_pActivelistener.Start();
                            }
                            else
                            {
                                return SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                            }
                        }
                        else
                        {
                            m_pActivelistener.Start();
                        }

                        State &= ~ServerState.SERVER_NOT_LISTENING;
                        State |= ServerState.SERVER_LISTENING;

                        clientIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();

                        UpdateDSMemoryRegion(clientIndex, addressToConnectTo, SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), adapter);

                        m_pActivelistener.Server.BeginAccept(
                            WaitForConnectFunctionCallback,
                            new AsyncCallbackObject<Socket>(this,
                            Convert.ToInt32(portOnWanSide), clientIndex, clientConnectedCallbackHandler, addressToConnectTo, null, m_pActivelistener.Server));
                        socketConnectReturnCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
                        break;
                    default:
                        State |= ServerState.SERVER_NOT_LISTENING;
                        return socketConnectReturnCode;
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == 10048 || // !WSAEADDRINUSE -- Port number already in use
                    (InitialParametersClass.IsRunningOnMonoOrDotNet() && ex.ErrorCode == 10013)) //  Windows Socket error (10048). Linux socket error (10013)
                {
                    socketConnectReturnCode = SocketErrorCodes.SOCKET_SPECIFIED_PORT_ALREADY_IN_USE;
                }
                else
                {
                    if (ex.ErrorCode != 10004)//WSAEINTR  -- Ignore this error, as this is where a stop is called on the tcp connection and this corresponding error is thrown.
                    {
                        ErrorLog.Exception("WaitForConnectionAsync", ex);
                    }

                    socketConnectReturnCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ThreadAbortException) && InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception("WaitForConnectionAsync", ex);
                }
                socketConnectReturnCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                if (socketConnectReturnCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oServerConnectLockObject.Leave();
                }
            }
            return socketConnectReturnCode;
        }

        /// <summary>
        /// Create a TCP Server, this is an asynchronous operation
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Pointer to an address that the server will accept a connetion from</param>
        /// <param name="clientConnectedCallbackHandler">Delegate callback to be called when the connection completes</param>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        public SocketErrorCodes WaitForConnectionAsync(IPAddress addressToAcceptConnectionFrom, TCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            return WaitForConnectionAsync(addressToAcceptConnectionFrom.ToString(), clientConnectedCallbackHandler);
        }

        /// <summary>
        /// Create a TCP Server, this is an asynchronous operation. The user object is passed back in the callback.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address that the server will accept a connection from</param>
        /// <param name="clientConnectedCallbackHandler">Delegate callback to be called when the connection completes</param>
        /// <param name="userSpecifiedObject">Object to be passed back in the callback.</param>
        /// <returns>Same error codes as WaitForConnectionAsync without a user object.</returns>
        public SocketErrorCodes WaitForConnectionAsync(string addressToAcceptConnectionFrom, TCPServerClientConnectCallbackEx clientConnectedCallbackHandler, object userSpecifiedObject)
        {
            UInt32 clientIndex = 0;
            bool portOnWanSide = false;
            ETHERNET_ADAPTERS adapter = ETHERNET_ADAPTERS.ETHERNET_INVALID;
            string addressToConnectTo = null;
            SocketErrorCodes socketConnectReturnCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;

            try
            {
                socketConnectReturnCode = doPreConnectErrorChecking(addressToAcceptConnectionFrom, out portOnWanSide, out addressToConnectTo);

                switch (socketConnectReturnCode)
                {
                    case SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS:
                        break;
                    case SocketErrorCodes.SOCKET_OK:
                        if (m_pActivelistener == null)
                        {
                            CreateTcpListener(addressToConnectTo);
                            if (m_pActivelistener != null)
                            {
                                m_pActivelistener.Start();
                            }
                            else
                            {
                                return SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                            }
                        }
                        else
                        {
                            m_pActivelistener.Start();
                        }

                        State &= ~ServerState.SERVER_NOT_LISTENING;
                        State |= ServerState.SERVER_LISTENING;

                        clientIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();

                        UpdateDSMemoryRegion(clientIndex, addressToConnectTo, SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), adapter);

                        m_pActivelistener.Server.BeginAccept(
                            WaitForConnectFunctionCallback,
                            new AsyncCallbackObject<Socket>(this,
                            Convert.ToInt32(portOnWanSide), clientIndex, clientConnectedCallbackHandler, addressToConnectTo, userSpecifiedObject, m_pActivelistener.Server));
                        socketConnectReturnCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
                        break;
                    default:
                        State |= ServerState.SERVER_NOT_LISTENING;
                        return socketConnectReturnCode;
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == 10048 || // !WSAEADDRINUSE -- Port number already in use
                    (InitialParametersClass.IsRunningOnMonoOrDotNet() && ex.ErrorCode == 10013)) //  Windows Socket error (10048). Linux socket error (10013)
                {
                    socketConnectReturnCode = SocketErrorCodes.SOCKET_SPECIFIED_PORT_ALREADY_IN_USE;
                }
                else
                {
                    if (ex.ErrorCode != 10004)//WSAEINTR  -- Ignore this error, as this is where a stop is called on the tcp connection and this corresponding error is thrown.
                    {
                        ErrorLog.Exception("WaitForConnectionAsync", ex);
                    }

                    socketConnectReturnCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ThreadAbortException) && InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Exception("WaitForConnectionAsync", ex);
                }
                socketConnectReturnCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                if (socketConnectReturnCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oServerConnectLockObject.Leave();
                }
            }
            return socketConnectReturnCode;
        }

        /// <summary>
        /// Create a TCP Server, this is an asynchronous operation. The user object is passed back in the callback.
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom">Address that the server will accept a connection from</param>
        /// <param name="clientConnectedCallbackHandler">Delegate callback to be called when the connection completes</param>
        /// <param name="userSpecifiedObject">Object to be passed back in the callback.</param>
        /// <returns>Same error codes as WaitForConnectionAsync without a user object.</returns>
        public SocketErrorCodes WaitForConnectionAsync(IPAddress addressToAcceptConnectionFrom, TCPServerClientConnectCallbackEx clientConnectedCallbackHandler, object userSpecifiedObject)
        {
            return WaitForConnectionAsync(addressToAcceptConnectionFrom.ToString(), clientConnectedCallbackHandler, userSpecifiedObject);
        }

        private bool doPostConnectErrorChecking(IPEndPoint remoteEndPoint, string addressToConnectTo, Socket socketConnectedToServer, bool portOnWanSide, UInt32 clientSocketKey, TCPServerClientConnectCallback clientConnectedCallbackHandler, out UInt32 clientIndexForParticularServer)
        {
            bool isAnyIp = false;
            if (!EthernetAdapterFiguringOutClass.CheckIfIPNotBlocked(remoteEndPoint))
            {
                clientIndexForParticularServer = 0;
                return false;
            }
            IPAddress checkIpAddress = IPAddress.Parse(addressToConnectTo);
            //More than one interface and we are connecting to 0.0.0.0
            //Need to check which subnet we are on to use the right ethernet adapter and thus the right address
            if (InitialParametersClass.NumberOfEthernetInterfaces > 1 && checkIpAddress.IsAny())
            {
                switch (m_eEthernetAdapterToBindToEnum)
                {
                    case EthernetAdapterType.EthernetCSAdapter:
                        if (this.netMasks == null || this.netMasks.Count == 0)
                        {
                            this.SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS);
                        }
                        isAnyIp = true;
                        break;
                    case EthernetAdapterType.EthernetLANAdapter:
                        if (this.netMasks == null || this.netMasks.Count == 0)
                        {
                            this.SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN);
                        }
                        break;
                    case EthernetAdapterType.EthernetLAN2Adapter:
                        if (this.netMasks == null || this.netMasks.Count == 0)
                        {
                            this.SetSpecificSubnetMask(ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2);
                        }
                        isAnyIp = true;
                        break;
                    case EthernetAdapterType.EthernetUnknownAdapter:
                        break;
                }

                if (!EthernetAdapterFiguringOutClass.AreWeOnTheRightEthernetAdapter(remoteEndPoint, addressToConnectTo, m_eEthernetAdapterToBindToEnum, this.ipAddrs, this.netMasks, isAnyIp))
                {
                    clientIndexForParticularServer = 0;
                    return false;
                }
            }

            //More than one interface, and wanted to accept connections from 127.x.x.x, but they ARE NOT equal, we dont want this connection
            //Need to output this here, because we could get Any/0.0.0.0 connections and that means compare doesn't know it's 127.0.0.1 also
            if (!checkIpAddress.IsAny() && !checkIpAddress.IsLoopback() && !checkIpAddress.IsEqualTo(remoteEndPoint.Address))
            {
                if (InitialParametersClass.IsShowExtraDevEnabled) Logger.Info(string.Format(" TCP server wanted a connection from {0}. Got from {1}. Ignoring.", addressToConnectTo, remoteEndPoint.Address.ToString()));
                clientIndexForParticularServer = 0;
                return false;
            }

            ActiveSocket serverSocket = new ActiveSocket(m_iIncomingDataBufferSize);
            serverSocket.socket = socketConnectedToServer;
            serverSocket.sAddressAcceptedConnectionFrom = remoteEndPoint.Address.ToString();
            serverSocket.iPortNumberClientConnectedfrom = remoteEndPoint.Port;
            serverSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
            serverSocket.m_iServerSocketIndex = m_InternalSockedIdClass.GetNextSimplSharpSocketId();
            serverSocket.m_iSocketReportingIndexForConsoleCommand = clientSocketKey;
            clientIndexForParticularServer = serverSocket.m_iServerSocketIndex;
            serverSocket.connectTime = CrestronEnvironment.GetLocalTime();

            if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
            {
                serverSocket.eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(serverSocket.sAddressAcceptedConnectionFrom, out serverSocket.sLocalAddressOfServerConnection);
            }
            else
            {
                serverSocket.eEthernetAdapter = EthernetAdapterFiguringOutClass.GetInternalAdapterBasedOnAddress(serverSocket.sAddressAcceptedConnectionFrom, out serverSocket.sLocalAddressOfServerConnection);
            }

            serverSocket.openedPortOnWanSide = portOnWanSide;
            if (portOnWanSide)
            {
                m_iOpenedPortsOnWanSide++;
            }

            try
            {
                m_pConnectedSocketListCriticalSection.Enter();
                ConnectedSocketList.Add(serverSocket.m_iServerSocketIndex, serverSocket);
            }
            finally
            {
                m_pConnectedSocketListCriticalSection.Leave();
            }

            if (!alwaysAccept && ConnectedSocketList.Count == m_iMaxNumberOfClientSupported && m_pActivelistener != null)
            {
                m_pActivelistener.Stop();
            }

            if (!alwaysAccept) State &= ~ServerState.SERVER_LISTENING;
            State |= ServerState.SERVER_CONNECTED;

            CallSocketStatusChange(serverSocket.m_iServerSocketIndex, serverSocket.eSocketStatus);

            if (InitialParametersClass.SystemSettings.KeepAliveEnabled)
            {
                serverSocket.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            }

            if (!m_bNagle)
            {
                serverSocket.socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
            }

            if (clientConnectedCallbackHandler != null)
            {
                clientConnectedCallbackHandler(this, serverSocket.m_iServerSocketIndex);
            }

            UpdateDSMemoryRegion(clientSocketKey, serverSocket.sAddressAcceptedConnectionFrom, SocketStatus.SOCKET_STATUS_CONNECTED, CrestronEnvironment.GetLocalTime(), serverSocket.eEthernetAdapter);
            return true;
        }

        private SocketErrorCodes doPreConnectErrorChecking(string addressToAcceptConnectionFrom, out bool portOnWanSide, out string addressToConnectTo)
        {
            ETHERNET_ADAPTERS adapter = ETHERNET_ADAPTERS.ETHERNET_INVALID;
            StringBuilder hostnameOrIpAddress = new StringBuilder();
            SocketErrorCodes socketConnectReturnCode = SocketErrorCodes.SOCKET_OK;
            string sLocalAddress = null;

            portOnWanSide = false;
            addressToConnectTo = String.Empty;

            if (!m_oServerConnectLockObject.TryEnter())
            {
                return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
            }

            if ((State & ServerState.SERVER_LISTENING) == ServerState.SERVER_LISTENING)
            {
                m_oServerConnectLockObject.Leave();
                return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
            }

            if (ConnectedSocketList.Count == m_iMaxNumberOfClientSupported)
            {
                ErrorLog.Error(string.Format(" Max number of Client connections {0} reached. \r\n", m_iMaxNumberOfClientSupported));
                return SocketErrorCodes.SOCKET_MAX_CONNECTIONS_REACHED;
            }

            if (InitialParametersClass.m_bInGovtSecureMode)
            {
                ErrorLog.Error(" TCP Server Objects not allowed in secure mode \r\n");
                return SocketErrorCodes.SOCKET_NOT_ALLOWED_IN_SECURE_MODE;
            }

            //Must have read in an ip Addr to accept a connection from 
            if (String.IsNullOrEmpty(addressToAcceptConnectionFrom))
            {
                return SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED;
            }

            if (m_iPortNumber <= 0 || m_iPortNumber > 65535)
            {
                return SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER;
            }

            //Validate the Hostname if any and Set the IP address or the Resolved address from the hostname.
            if (InitialParametersClass.IsHostname(addressToAcceptConnectionFrom))
            {
                if (!InitialParametersClass.ResolveHostName(addressToAcceptConnectionFrom, ref hostnameOrIpAddress))
                {
                    return SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE;
                }
                else
                {
                    addressToConnectTo = hostnameOrIpAddress.ToString();
                }
            }
            else
            {
                addressToConnectTo = addressToAcceptConnectionFrom;
            }

            if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
            {
                IPAddress ipAddressToAcceptConnectionFrom = IPAddress.Parse(addressToConnectTo);

                bool bPortOnLanSide = false;
                if (ipAddressToAcceptConnectionFrom.IsAny())
                {
                    if (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetLANAdapter || m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetUnknownAdapter)
                    {
                        bPortOnLanSide = true;
                    }
                    else
                    {
                        adapter = ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS;
                    }
                }
                else if (ipAddressToAcceptConnectionFrom.IsLoopback())
                {
                    adapter = ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS;
                }
                else
                {
                    adapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(addressToConnectTo, out sLocalAddress);
                }

                if (!ipAddressToAcceptConnectionFrom.IsAny())
                {
                    if (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetLANAdapter)
                    {
                        if (adapter != ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN)
                        {
                            return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
                        }
                    }
                    else if (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetCSAdapter)
                    {
                        if (adapter != ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS)
                        {
                            return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
                        }
                    }
                    else if (m_eEthernetAdapterToBindToEnum == EthernetAdapterType.EthernetLAN2Adapter)
                    {
                        if (adapter != ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2)
                        {
                            return SocketErrorCodes.SOCKET_INVALID_ADDRESS_ADAPTER_BINDING;
                        }
                    }
                }


                if (bPortOnLanSide || adapter == ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN || adapter == ETHERNET_ADAPTERS.ETHERNET_INVALID)
                {
                    if (!EthernetCommandUtilityNativeInterface.iMXPATAdd((UInt32)m_iPortNumber, "TCP"))
                    {
                        if (InitialParametersClass.IsShowExtraEnabled) Logger.Error(string.Format(" TCPServer: Unable to open port {0} on the LAN side - Will work only on the CS side \r\n", m_iPortNumber));
                        portOnWanSide = false;
                    }
                    else
                    {
                        portOnWanSide = true;
                    }
                }
            }

            return socketConnectReturnCode;
        }

        private void CreateTcpListener(string addressToConnectTo)
        {
            bool isIPv6 = InitialParametersClass.IsIPv6Enabled;
            try
            {
                IPAddress ip = IPAddress.Parse(addressToConnectTo);
                isIPv6 &= ip.AddressFamily == AddressFamily.InterNetworkV6;
            }
            catch (Exception) { }
            if (isIPv6)
            {
                m_pActivelistener = new System.Net.Sockets.TcpListener(IPAddress.IPv6Any, m_iPortNumber);
                m_pActivelistener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
            }
            else
            {
                m_pActivelistener = new System.Net.Sockets.TcpListener(IPAddress.Any, m_iPortNumber);
            }
        }

        private SocketErrorCodes MakeConnection(string addressToAcceptConnectionFrom, out UInt32 clientIndexForSocket, TCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            bool connectedToClient = false;
            UInt32 createdSocket = 0;
            bool portOnWanSide = false;
            SocketStatus sTatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            ETHERNET_ADAPTERS adapter = ETHERNET_ADAPTERS.ETHERNET_INVALID;
            UInt32 clientIndexForParticularServer = 0;
            string addressToConnectTo= null;
            SocketErrorCodes socketConnectReturnCode = SocketErrorCodes.SOCKET_OK;
            clientIndexForSocket = UInt32.MaxValue;
            try
            {
                socketConnectReturnCode = doPreConnectErrorChecking(addressToAcceptConnectionFrom, out portOnWanSide, out addressToConnectTo);

                switch (socketConnectReturnCode)
                {
                    case SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS:
                        break;
                    case SocketErrorCodes.SOCKET_OK:
                        if (m_pActivelistener == null)
                        {
                            CreateTcpListener(addressToConnectTo);
                            if (m_pActivelistener != null)
                            {
                                m_pActivelistener.Start();
                            }
                            else
                            {
                                return SocketErrorCodes.SOCKET_OUT_OF_MEMORY;
                            }
                        }
                        else
                        {
                            m_pActivelistener.Start();
                        }

                        State &= ~ServerState.SERVER_NOT_LISTENING;
                        State |= ServerState.SERVER_LISTENING;

                        createdSocket = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();

                        UpdateDSMemoryRegion(createdSocket, addressToConnectTo, SocketStatus.SOCKET_STATUS_WAITING, CrestronEnvironment.GetLocalTime(), adapter);
                        sTatus = SocketStatus.SOCKET_STATUS_WAITING;

                        while (!connectedToClient)
                        {
                              Socket acceptedSocket = m_pActivelistener.AcceptSocket();

                            m_pActivelistener.Stop();

                            IPEndPoint remoteEndPoint = acceptedSocket.RemoteEndPoint as IPEndPoint;
                            if (acceptedSocket.Connected && remoteEndPoint != null)
                            {
                                if (!doPostConnectErrorChecking(remoteEndPoint, addressToConnectTo, acceptedSocket, portOnWanSide, createdSocket, clientConnectedCallbackHandler, out clientIndexForParticularServer))
                                {
                                    acceptedSocket.Close();
                                    acceptedSocket = null;
                                    m_pActivelistener.Start();
                                }
                                else
                                {
                                    connectedToClient = true;
                                }
                            }
                        }

                        sTatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                        clientIndexForSocket = clientIndexForParticularServer;
                        break;
                    default:
                        State |= ServerState.SERVER_NOT_LISTENING;
                        return socketConnectReturnCode;
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == 10048 || // !WSAEADDRINUSE -- Port number already in use 
                    (InitialParametersClass.IsRunningOnMonoOrDotNet() && ex.ErrorCode == 10013)) //  Windows Socket error (10048). Linux socket error (10013)
                {
                    socketConnectReturnCode = SocketErrorCodes.SOCKET_SPECIFIED_PORT_ALREADY_IN_USE;
                }
                else if (ex.ErrorCode != 10004)//WSAEINTR  -- Ignore this error, as this is where a stop is called on the tcp connection and this corresponding error is thrown.
                {
                    ErrorLog.Exception("WaitForConnection", ex);
                    socketConnectReturnCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ThreadAbortException))
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        ErrorLog.Exception("WaitForConnection", ex);
                    }

                    socketConnectReturnCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            finally
            {
                if (sTatus == SocketStatus.SOCKET_STATUS_WAITING)
                {
                    UpdateDSMemoryRegion(createdSocket, null, SocketStatus.SOCKET_STATUS_CONNECT_FAILED, CrestronEnvironment.GetLocalTime(), adapter);
                    socketConnectReturnCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }

                if (socketConnectReturnCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oServerConnectLockObject.Leave();
                }
            }
            return socketConnectReturnCode;
        }


        ///<summary>
        /// Create a TCP Server, this is a blocking call, returns when the connection completes with
        ///</summary>
        /// <param name="addressToAcceptConnectionFrom">String containing the only address that can connect to this server</param>
        /// <param name="clientConnectedCallbackHandler">Delegate to call when a client connects to the server</param>
        /// <returns>1 if callback is used</returns>
        /// <returns>Socket ID if no callback is required</returns>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        [Obsolete("Use method WaitForConnectionAsync instead")]
        public SocketErrorCodes WaitForConnection(string addressToAcceptConnectionFrom, TCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            UInt32 temp;
            return MakeConnection(addressToAcceptConnectionFrom, out temp, clientConnectedCallbackHandler);
        }

        /// <summary>
        /// Create a TCP Server, this is a blocking call, returns when the connection completes with the status of the connection
        /// </summary>
        /// <param name="addressToAcceptConnectionFrom"></param>
        /// <param name="clientConnectedCallbackHandler"></param>
        /// <returns>Can return the following error codes:
        /// 0   - No Error.
        /// -1  - Already processing a connection. Ref : SOCKET_CONNECTION_IN_PROGRESS
        /// -21 - Max connections reached. Ref : SOCKET_MAX_CONNECTIONS_REACHED
        /// -22 - Not allowed to create server connection in secure mode. Ref : SOCKET_NOT_ALLOWED_IN_SECURE_MODE
        /// -23 - Given hostname could not be resolved. Ref : SOCKET_NO_HOSTNAME_RESOLVE
        /// -24 - No address was specified. Ref : SOCKET_ADDRESS_NOT_SPECIFIED
        /// -25 - Port number was invalid. Ref : SOCKET_INVALID_PORT_NUMBER
        /// -26 - Unable to bind to the given address and adapter. Ref : SOCKET_INVALID_ADDRESS_ADAPTER_BINDING
        /// -27 - Unable to set keep alive on the socket. Ref : UNABLE_TO_SET_KEEP_ALIVE_ON_SERVER_SOCKET
        /// -28 - Already accepting transient connections. Ref : SOCKET_ALREADY_CONNECTED_BY_SAME_CLIENT
        /// -30 - Port already in use by some other application. So connection could not be made. Ref : SOCKET_SPECIFIED_PORT_ALREADY_IN_USE
        /// -31 - Server give up trying to listen. Ref : SOCKET_NOT_CONNECTED
        /// -37 - Out of memoty. Ref : SOCKET_OUT_OF_MEMORY
        /// -55 - Server is either already listening or all the connections are full. Ref : SOCKET_INVALID_STATE
        /// Can also return values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.
        /// </returns>
        [Obsolete("Use method WaitForConnectionAsync instead")]
        public SocketErrorCodes WaitForConnection(IPAddress addressToAcceptConnectionFrom, TCPServerClientConnectCallback clientConnectedCallbackHandler)
        {
            return WaitForConnection(addressToAcceptConnectionFrom.ToString(), clientConnectedCallbackHandler);
        }
        #endregion

        // Helper function to Update Console Command
        private void UpdateDSMemoryRegion(UInt32 clientIndex, string address, SocketStatus currentValue, DateTime socketConnectTime, Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter)
        {
            try
            {
                if (InitialParametersClass.ApplicationNumber == UInt32.MaxValue)
                {
                    return;
                }

                if (currentValue == SocketStatus.SOCKET_STATUS_CONNECTED || currentValue == SocketStatus.SOCKET_STATUS_WAITING)
                {
                    if (clientIndex == SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        clientIndex = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                    }
                    
                    DIRECT_SOCKET_STRUCT directSocketStruct = new DIRECT_SOCKET_STRUCT();
                    directSocketStruct.ModuleName = InitialParametersClass.m_sFriendlyName;
                    directSocketStruct.InstanceName = "Simpl#";
                    directSocketStruct.SocketType = 1001;
                    directSocketStruct.SocketId = clientIndex;
                    directSocketStruct.SocketAddress = address;
                    directSocketStruct.SocketStatus = (uint)currentValue;
                    directSocketStruct.SocketPort = (uint)m_iPortNumber;
                    directSocketStruct.SocketConnectTime = socketConnectTime.ToString();

                    directSocketStruct.InterfaceType = 0;

                    switch (adapter)
                    {
                        case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS:
                            directSocketStruct.InterfaceType = 1;
                            break;
                        case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2:
                            directSocketStruct.InterfaceType = 2;
                            break;
                    }


                    if (clientIndex != SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        IntPtr directSocketStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(directSocketStruct));
                        Marshal.StructureToPtr(directSocketStruct, directSocketStructPtr, true);
                        if (!DSMemoryInterface.SaveDirectSocketInfo(directSocketStructPtr, (int)InitialParametersClass.ApplicationNumber))
                        {
                            ErrorLog.Error("Unable to save Simpl# Server information\r\n");
                            Marshal.FreeHGlobal(directSocketStructPtr);
                            return;
                        }
                        Marshal.FreeHGlobal(directSocketStructPtr);
                    }
                }
                else
                {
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
            catch (Exception ex)
            {
                Logger.Exception("UpdateDSMemory", ex);
            }
        }

        ///<summary>
        /// Get the server's accepted connection From IP Address for the specified client
        ///</summary>
        /// <param name="clientIndex">Index to return from the server operation.</param>
        /// <returns>returns a string containing the address that the server is connected to and returns NULL if there is no valid connection for the specified client index.</returns>
        public string GetAddressServerAcceptedConnectionFromForSpecificClient(UInt32 clientIndex)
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
            }
            return null;
        }

        ///<summary>
        /// Get the local address server accepted connection from for the specified client
        ///</summary>
        /// <param name="clientIndex">Index to return from the server operation.</param>
        /// <returns>returns a string containing the local IP address of the server connection for particular client  and returns NULL if there is no valid connection for the specified client index.</returns>
        public string GetLocalAddressServerAcceptedConnectionFromForSpecificClient(UInt32 clientIndex)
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
            }
            return null;
        }

        /// <summary>
        /// Get the server's accepted connection From Port Number for the specified client
        /// </summary>
        /// <param name="clientIndex">Index to return from the server operation.</param>
        /// <returns>returns the port number that the server is connected to and returns 0 if there is no valid connection for the specified client index.</returns>
        public int GetPortNumberServerAcceptedConnectionFromForSpecificClient(UInt32 clientIndex)
        {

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
            }
            return 0;
        }

        ///<summary>
        /// Get the local server accepted IP Address From
        ///</summary>
        /// <returns>Returns the string containing the local ip address for the server accepted connection from. </returns>
        /// <remarks> Here 0 client index is used we can manipualte as per our requirnment.</remarks>
        public string LocalAddressServerAcceptedConnectionFrom
        {
            get
            {
                try
                {
                    UInt32 clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    string ipaddress = GetLocalAddressServerAcceptedConnectionFromForSpecificClient(clientIndex);
                    return (ipaddress == null) ? String.Empty : ipaddress;
                }
                catch
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Error("LocalAddressServerAcceptedConnectionFrom - Server has no connections.");
                    }
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Get the server's accepted connection From IP Address
        /// </summary>
        /// <returns>Returns the string containing the address that the server is connected to. </returns>
        /// <remarks> Here 0 client index is used we can manipualte as per our requirnment.</remarks>
        public string AddressServerAcceptedConnectionFrom
        {
            get
            {
                try
                {
                    UInt32 clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    string ipaddress = GetAddressServerAcceptedConnectionFromForSpecificClient(clientIndex);
                    return (ipaddress == null) ? String.Empty : ipaddress;
                }
                catch
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Error("AddressServerAcceptedConnectionFrom - Server has no connections.");
                    }
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Get the server's accepted connection From Port Number
        /// </summary>
        /// <returns>Returns the port number that the server is connected to. </returns>
        /// <remarks> Here 0 client index is used we can manipualte as per our requirnment.</remarks>
        public int PortNumberServerAcceptedConnectionFrom
        {
            get
            {
                try
                {
                    UInt32 clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    return GetPortNumberServerAcceptedConnectionFromForSpecificClient(clientIndex);
                }
                catch
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Error("PortNumberServerAcceptedConnectionFrom - Server has no connections.");
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Get the Incoming Data Buffer for the specified client
        /// </summary>
        /// <param name="clientIndex">Client Index to be used for the server connection.</param>
        /// <returns>Returns a byte[] containing the incoming data, or NULL if the client index is invalid.</returns>
        public byte[] GetIncomingDataBufferForSpecificClient(UInt32 clientIndex)
        {
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    return ConnectedSocketList[clientIndex].IncomingDataPacket;
                }
                return null;
            }
            catch
            {
            }
            return null;
        }

        ///<summary>
        /// Get Incoming Data Buffer
        ///</summary>
        /// <returns>Returns a byte[] containing the incoming data, or NULL if there are no connections</returns>
        public byte[] IncomingDataBuffer
        {
            get
            {
                try
                {
                    UInt32 clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    return ConnectedSocketList[clientIndex].IncomingDataPacket;
                }
                catch
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Error("IncomingDataBuffer - Server has no connections.");
                    }
                }
                return null;
            }

        }

        ///<summary>
        /// Get the Server Socket Status
        ///</summary>
        /// <param name="clientIndex">Client Index for the server connection</param>
        /// <returns>Returns the connection status for the client.</returns>
        public SocketStatus GetServerSocketStatusForSpecificClient(UInt32 clientIndex)
        {
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    return ConnectedSocketList[clientIndex].eSocketStatus;
                }
                return SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST;
            }
            catch
            {
            }
            return SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST;
        }

        ///<summary>
        /// Get the Server Socket Status
        ///</summary>
        ///<returns>Returns the status of the first client (if the are multiple clients).</returns>
        public SocketStatus ServerSocketStatus
        {
            get
            {
                try
                {
                    UInt32 clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    return ConnectedSocketList[clientIndex].eSocketStatus;
                }
                catch
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Error("ServerSocketStatus - Server has no connections.");
                    }
                }
                return SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST;
            }
        }

        /// <summary>
        /// Send data to a particular client
        /// </summary>
        /// <param name="clientIndex">Client index for this operation.</param>
        /// <param name="pBufferToSend">Pointer to buffer to send</param>
        /// <param name="offset">offset into buffer to start send.</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <returns>Returns 0 if it send successfully
        /// -1 if the listening socket could not request non-blocking I/O operation
        /// -2 if the listening socket could not send the buffer</returns>
        public SocketErrorCodes SendData(UInt32 clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend)
        {
            return SendData(clientIndex, pBufferToSend, offset, numBytesToSend, 0);
        }

        /// <summary>
        /// Send data to a particular client with a timeout
        /// </summary>
        /// <param name="clientIndex">Client index for this operation.</param>
        /// <param name="pBufferToSend">Pointer to buffer to send</param>
        /// <param name="offset">offset into buffer to start send.</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="timeout">Amount of time (in microseconds) to wait for writability of the underlying socket. A negative timeout value is treated as 0.</param>
        /// <returns>Returns 0 if it send successfully,
        /// -1 if the sending socket could not request non-blocking I/O operation or could not send the buffer.</returns>
        public SocketErrorCodes SendData(UInt32 clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend, int timeout)
        {
            SocketErrorCodes sockErrReturnValue = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            int iStatus = -1;
            ActiveSocket currentClientSocket = null;

            if (pBufferToSend==null || numBytesToSend==0)
            {
                return SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
            }

            if (!ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
            {
                ErrorLog.Error(string.Format("SendData: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            }

            try
            {
                if (currentClientSocket.socket.Connected)
                {
                    bool bSocketWriteable = false;
                    if (timeout < 0)
                    {
                        timeout = 0;
                    }
                    if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                    {
                        bSocketWriteable = currentClientSocket.socket.Poll(timeout > 0 ? timeout : InitialParametersClass.SocketPollTimeout, SelectMode.SelectWrite);
                    }
                    else
                    {
                        bSocketWriteable = currentClientSocket.socket.Poll(timeout, SelectMode.SelectWrite);
                    }

                    if (!bSocketWriteable)
                    {
                        Logger.Info(" Error - Socket not writeable. Closing socket \r\n");
                    }
                    else
                    {
                        if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            currentClientSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                        }
                        iStatus = currentClientSocket.socket.Send(pBufferToSend, offset, numBytesToSend, SocketFlags.None);
                        if (iStatus != numBytesToSend) ErrorLog.Error(string.Format(" SendDataToClient. Num Bytes to send {0} - num bytes actually sent {1} ", numBytesToSend, iStatus));
                        else sockErrReturnValue = SocketErrorCodes.SOCKET_OK;

                        if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            currentClientSocket.m_SocketTimeOutTimer.Stop();
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode != 10054)
                {
                    Logger.Error(" SendData: Send failed with error code " + Convert.ToString(ex.ErrorCode));
                }
            }
            catch
            {
                //Do nothing.
            }
            finally
            {
                if (State != ServerState.SERVER_NOT_LISTENING && iStatus == -1)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }
            return sockErrReturnValue;
        }
        ///<summary>
        /// Send a character array to client
        ///</summary>
        /// <param name="clientIndex">Client index for this operation.</param>
        /// <param name="pBufferToSend">Pointer to buffer to send</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <returns>Returns 0 if it send successfully
        /// -1 if the listening socket could not request non-blocking I/O operation
        /// -2 if the listening socket could not send the buffer</returns>
        public SocketErrorCodes SendData(UInt32 clientIndex, byte[] pBufferToSend, int numBytesToSend)
        {
            return SendData(clientIndex, pBufferToSend, 0, numBytesToSend);
        }

        /// <summary>
        /// Send data to the client that is connected to the server.
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <returns>Returns 0 if it send successfully
        /// -1 if the listening socket could not request non-blocking I/O operation
        /// -2 if the listening socket could not send the buffer</returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend)
        {
            SocketErrorCodes sock_ret = SocketErrorCodes.SOCKET_OK;
            UInt32 socketIndex = 0;

            try
            {
                 socketIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error(" SendData - Server has no connections.");
                }
                sock_ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            if (sock_ret == SocketErrorCodes.SOCKET_OK)
                return SendData(socketIndex, pBufferToSend, numBytesToSend);
            return sock_ret;
        }	

        /// <summary>
        /// Send data to the client that is connected to the server.
        /// </summary>
        /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
        /// <param name="offset"></param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function Pointer to payload specific Callback after send.</param>
        /// <returns>0 if success. -1 if no open connection</returns>
        public SocketErrorCodes SendDataAsync( byte[] pBufferToSend, int offset,int numBytesToSend, TCPServerSendCallback pFunctionCallback)
        {
            SocketErrorCodes sock_ret = SocketErrorCodes.SOCKET_OK;
            UInt32 socketIndex=0;
            
            try
            {
                socketIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Error(" SendDataAsync - Server has no connections.");
                }
                sock_ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            if (sock_ret == SocketErrorCodes.SOCKET_OK)
                return SendDataAsync(socketIndex, pBufferToSend, offset,numBytesToSend, pFunctionCallback);
            return sock_ret;

        }


        ///<summary>
        /// Send data to the client that is connected to the server.
        ///</summary>
        /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function Pointer to payload specific Callback after send.</param>
        /// <returns>0 if success. -1 if no open connection</returns>
         public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, TCPServerSendCallback pFunctionCallback)
         {
             return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallback);
         }

         ///<summary>
         /// Send data to the client that is connected to the server.
         ///</summary>
         /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
         /// <param name="offset"></param>
         /// <param name="numBytesToSend">Number of bytes to send</param>
         /// <param name="pFunctionCallbackEx">Function Pointer to payload specific Ex Callback after send.</param>
         /// <param name="userSpecifiedCallbackObject">object to be passed back in the callback.</param>
         /// <returns>0 if success. -1 if no open connection</returns>
         public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int offset, int numBytesToSend, TCPServerSendCallbackEx pFunctionCallbackEx, object userSpecifiedCallbackObject)
         {
             SocketErrorCodes sock_ret = SocketErrorCodes.SOCKET_OK;
             UInt32 socketIndex = 0;

             try
             {
                 socketIndex = ConnectedSocketList.ElementAt(0).Key;
             }
             catch
             {
                 if (InitialParametersClass.IsShowExtraEnabled)
                 {
                     Logger.Error(" SendDataAsync - Server has no connections.");
                 }
                 sock_ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
             }
             if (sock_ret == SocketErrorCodes.SOCKET_OK)
                 return SendDataAsync(socketIndex, pBufferToSend, offset, numBytesToSend, pFunctionCallbackEx, userSpecifiedCallbackObject);
             return sock_ret;

         }


         ///<summary>
         /// Send data to the client that is connected to the server.
         ///</summary>
         /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
         /// <param name="numBytesToSend">Number of bytes to send</param>
         /// <param name="pFunctionCallbackEx">Function Pointer to payload specific Ex Callback after send.</param>
         /// <param name="userSpecifiedCallbackObject">object to be passed back in the callback.</param>
         /// <returns>0 if success. -1 if no open connection</returns>
         public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, TCPServerSendCallbackEx pFunctionCallbackEx, object userSpecifiedCallbackObject)
         {
             return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallbackEx, userSpecifiedCallbackObject);
         }

         private static void SendDataAsyncCallback(IAsyncResult asyncResult)
        {
            AsyncCallbackObject<Socket> callbackObject = asyncResult.AsyncState as AsyncCallbackObject<Socket>;
            
            if (callbackObject == null)
            {
                throw new InvalidOperationException("Missing TCP Server state information.");               
            }

            TCPServer tcpServer = callbackObject.m_UDPTCPServerOrTCPClient as TCPServer;
            UInt32 clientIndex = callbackObject.m_iClientIndex;
            ActiveSocket currentClientSocket = null;            
            int iStatus = 0;
            try
            {
               iStatus = callbackObject.m_ActualSocket.EndSend(asyncResult);
                if (tcpServer != null && tcpServer.ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && tcpServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    if (iStatus != callbackObject.m_iNumBytesToSend) ErrorLog.Error(string.Format("SendDataAsyncCallback. Num Bytes to send {0} - num bytes actually sent {1} ", callbackObject.m_iNumBytesToSend, iStatus));
                }
                else if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(string.Format("SendDataAsyncCallback. Client Index  {0} is not valid.",
                        clientIndex));
                
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ObjectDisposedException) && InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataAsyncCallback", ex);
                }
                iStatus = -1;
            }
            finally
            {
                try
                {
                    if (callbackObject.m_pSendOrReceiveFunctionCallback != null)
                    {
                        if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPServerSendCallback))
                        {
                            TCPServerSendCallback cb =
                                (TCPServerSendCallback) callbackObject.m_pSendOrReceiveFunctionCallback;
                            if (tcpServer != null && cb != null) cb(tcpServer, clientIndex, iStatus);
                        }
                        else if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPServerSendCallbackEx))
                        {
                            TCPServerSendCallbackEx cb =
                                (TCPServerSendCallbackEx) callbackObject.m_pSendOrReceiveFunctionCallback;
                            if (tcpServer != null && cb != null)
                                cb(tcpServer, clientIndex, iStatus, callbackObject.m_userSpecifiedObject);
                        }
                        else
                        {
                            Logger.Error(
                                string.Format(
                                    "TCP Server: Invalid send callback type specified {0}. Not invoking callback ",
                                    callbackObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Exception("SendDataAsyncCallback-UserCallback", ex);
                    }
                }

                if (iStatus == -1 && tcpServer != null && tcpServer.State != ServerState.SERVER_NOT_LISTENING && currentClientSocket != null)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && tcpServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    tcpServer.Disconnect(clientIndex);
                }
            }
        }

        /// <summary>
        /// Send data to a particular client
        /// </summary>
        /// <param name="clientIndex">Client index of the client</param>
        /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
        /// <param name="offset"></param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function Pointer to payload specific Callback after send.</param>
        /// <returns>0 if success. -1 if no open connection</returns>
        public SocketErrorCodes SendDataAsync(UInt32 clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend, TCPServerSendCallback pFunctionCallback)
        {
            SocketErrorCodes sockErrReturnValue = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            int iStatus = -1;
            ActiveSocket currentClientSocket=null;

            if (pBufferToSend == null || numBytesToSend == 0)
            {
                return SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
            }

            if (!ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
            {
                ErrorLog.Error(string.Format("SendDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            }

            try
            {
                if (currentClientSocket.socket.Connected)
                {
                    bool bSocketWriteable = false;
                    if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                    {
                        bSocketWriteable = currentClientSocket.socket.Poll(InitialParametersClass.SocketPollTimeout, SelectMode.SelectWrite);
                    }
                    else
                    {
                        bSocketWriteable = currentClientSocket.socket.Poll(0, SelectMode.SelectWrite);
                    }

                    if (!bSocketWriteable)
                    {
                        Logger.Info(" Error - Socket not writeable. Closing socket \r\n");
                    }
                    else
                    {
                        if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            currentClientSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                        }
                        currentClientSocket.socket.BeginSend(pBufferToSend, offset, numBytesToSend, SocketFlags.None, SendDataAsyncCallback, new AsyncCallbackObject<Socket>(this, numBytesToSend, clientIndex, pFunctionCallback, string.Empty, null, currentClientSocket.socket));
                        iStatus = 0;
                        sockErrReturnValue = SocketErrorCodes.SOCKET_OPERATION_PENDING;
                    }
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode != 10054)
                {
                    Logger.Error(" SendDataAsync: Send failed with error code " + Convert.ToString(ex.ErrorCode));
                }
            }
            catch
            {
                //Do nothing.
            }
            finally
            {
                if (iStatus == -1)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }
            return sockErrReturnValue;
        }
        
        ///<summary>
        /// Send data to a particular client
        ///</summary>
        /// <param name="clientIndex">Client index of the client</param>
        /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function Pointer to payload specific Callback after send.</param>
        /// <returns>0 if success. -1 if no open connection</returns>
        public SocketErrorCodes SendDataAsync(UInt32 clientIndex, byte[] pBufferToSend, int numBytesToSend, TCPServerSendCallback pFunctionCallback)
        {
            return SendDataAsync(clientIndex, pBufferToSend, 0, numBytesToSend, pFunctionCallback);
        }


        /// <summary>
        /// Send data to a particular client
        /// </summary>
        /// <param name="clientIndex">Client index of the client</param>
        /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
        /// <param name="offset"></param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function Pointer to payload specific Ex Callback after send.</param>
        /// <param name="userSpecifiedCallbackObject">object to be passed back in the callback.</param>
        /// <returns>0 if success. -1 if no open connection</returns>
        public SocketErrorCodes SendDataAsync(UInt32 clientIndex, byte[] pBufferToSend, int offset, int numBytesToSend, TCPServerSendCallbackEx pFunctionCallback, object userSpecifiedCallbackObject)
        {
            ActiveSocket currentClientSocket = null;
            SocketErrorCodes sockErrReturnValue = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            int iStatus = -1;
            if (pBufferToSend == null || numBytesToSend == 0)
            {
                return SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
            }

            if (!ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
            {
                ErrorLog.Error(string.Format("SendDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            }

            try
            {
                if (currentClientSocket.socket.Connected)
                {
                    bool bSocketWriteable = false;
                    if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                    {
                        bSocketWriteable = currentClientSocket.socket.Poll(InitialParametersClass.SocketPollTimeout, SelectMode.SelectWrite);
                    }
                    else
                    {
                        bSocketWriteable = currentClientSocket.socket.Poll(0, SelectMode.SelectWrite);
                    }

                    if (!bSocketWriteable)
                    {
                        Logger.Info(" Error - Socket not writeable. Closing socket \r\n");
                    }
                    else
                    {
                        if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                        {
                            currentClientSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                        }
                        currentClientSocket.socket.BeginSend(pBufferToSend, offset, numBytesToSend, SocketFlags.None, SendDataAsyncCallback, new AsyncCallbackObject<Socket>(this, numBytesToSend, clientIndex, pFunctionCallback, string.Empty, userSpecifiedCallbackObject, currentClientSocket.socket));
                        iStatus = 0;
                        sockErrReturnValue = SocketErrorCodes.SOCKET_OPERATION_PENDING;
                        
                    }
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode != 10054)
                {
                    Logger.Error(" SendDataAsync: Send failed with error code " + Convert.ToString(ex.ErrorCode));
                }
            }
            catch
            {
                //Do nothing.
            }
            finally
            {
                if (iStatus == -1)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }
            return sockErrReturnValue;
        }

        ///<summary>
        /// Send data to a particular client
        ///</summary>
        /// <param name="clientIndex">Client index of the client</param>
        /// <param name="pBufferToSend">Pointer to the buffer to send.</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function Pointer to payload specific Ex Callback after send.</param>
        /// <param name="userSpecifiedCallbackObject">object to be passed back in the callback.</param>
        /// <returns>0 if success. -1 if no open connection</returns>
        public SocketErrorCodes SendDataAsync(UInt32 clientIndex, byte[] pBufferToSend, int numBytesToSend, TCPServerSendCallbackEx pFunctionCallback, object userSpecifiedCallbackObject)
        {
            return SendDataAsync(clientIndex, pBufferToSend, 0, numBytesToSend, pFunctionCallback, userSpecifiedCallbackObject);
        }

        /// <summary>
        /// Disconnects the first connected client
        /// </summary>
        /// <returns>Returns 0 for success, can return the following error codes:
        /// -1 if the connection is not found
        /// -55 if called in an invalid state </returns>
        public SocketErrorCodes Disconnect()
        {
            SocketErrorCodes iStatus = SocketErrorCodes.SOCKET_INVALID_STATE;

            try
            {
                if (ConnectedSocketList.Count != 0)
                {
                    iStatus = Disconnect(ConnectedSocketList.ElementAt(0).Key);
                }
                else
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Error(" Disconnect - Server has no connections.");
                    }
                    iStatus = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled) Logger.Exception("Disconnect:", ex);
            }
            return iStatus;
        }

        /// <summary>
        /// Disconnects a particular client
        /// </summary>
        /// <param name="clientIndex">Client index of an already open connection</param>
        /// <returns>Returns 0 for success, can return the following error codes:
        /// -1 if the connection is not found
        /// -55 if called in an invalid state  Can also return the value 0 for SUCCESS or values from the EthernetCommandUtilityNativeInterface Class which are in the range of 0 - 255.</returns>
        public SocketErrorCodes Disconnect(UInt32 clientIndex)
        {
            ActiveSocket currentClientSocket = null;

            try
            {
                if (!ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
                {
                    ErrorLog.Error(string.Format("Disconnect: Invalid client Index {0} ", clientIndex));
                    return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
                }

                if (currentClientSocket.m_SocketTimeOutTimer != null)
                {
                    currentClientSocket.m_SocketTimeOutTimer.Dispose();
                }

                if (!currentClientSocket.sendOrReceiveTimedout)
                {
                    try
                    {
                        currentClientSocket.socket.Shutdown(SocketShutdown.Both);
                    }
                    catch
                    {
                        // Do nothing, this is rather aggressive.
                    }
                    currentClientSocket.socket.Close();
                }

                UpdateDSMemoryRegion(currentClientSocket.m_iSocketReportingIndexForConsoleCommand, null, SocketStatus.SOCKET_STATUS_NO_CONNECT, CrestronEnvironment.GetLocalTime(), currentClientSocket.eEthernetAdapter);

                try
                {
                    m_pConnectedSocketListCriticalSection.Enter();
                    ConnectedSocketList.Remove(clientIndex);

                    if (ConnectedSocketList.Count == 0)
                    {
                        State &= ~ServerState.SERVER_CONNECTED;
                    }
                }
                finally
                {
                    m_pConnectedSocketListCriticalSection.Leave();
                }

                CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_NO_CONNECT);

                m_InternalSockedIdClass.ReleaseSocketId(clientIndex);
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled) Logger.Exception("Disconnect:", ex);
            }
            finally
            {
                if (currentClientSocket != null && currentClientSocket.openedPortOnWanSide)
                {
                    m_iOpenedPortsOnWanSide--;
                    if (MaxNumberOfClientSupported == 1 && !EthernetCommandUtilityNativeInterface.iMXPATRemove((UInt32)m_iPortNumber, "TCP"))
                    {
                        Logger.Error(" TCPServer - Unable to remove port mapping for LAN side on device disconnect.");
                    }
                }
            }

            return SocketErrorCodes.SOCKET_OK;
        }

        ///<summary>
        /// Disconnect all the clients and disable the TCP Server
        ///</summary>
        public void DisconnectAll()
        {
            try
            {
                Stop();

                State = ServerState.SERVER_NOT_LISTENING;

                try
                {
                    m_pConnectedSocketListCriticalSection.Enter();

                    if (ConnectedSocketList.Count != 0)
                    {
                        ActiveSocket currentClientSocket;
                        DateTime currentLocalTime = CrestronEnvironment.GetLocalTime();

                        foreach (uint clientIndex in ConnectedSocketList.Keys)
                        {
                            currentClientSocket = ConnectedSocketList[clientIndex];
                            try
                            {
                                try
                                {
                                    currentClientSocket.socket.Shutdown(SocketShutdown.Both);
                                }
                                catch
                                {
                                    // Nothing to do. Shutdown can fail in certain circumstances
                                }
                                currentClientSocket.socket.Close();
                                CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_NO_CONNECT);
                            }
                            catch (Exception ex)
                            {
                                if (InitialParametersClass.IsShowExtraEnabled) Logger.Exception(string.Format("DisconnectAll- Closing socket at Index {0}:", clientIndex), ex);
                            }

                            // Timer can be null sometimes depending upon where DisconnectAll was called.
                            if (currentClientSocket.m_SocketTimeOutTimer != null)
                            {
                                currentClientSocket.m_SocketTimeOutTimer.Dispose();
                            }

                            m_InternalSockedIdClass.ReleaseSocketId(clientIndex);
                            UpdateDSMemoryRegion(currentClientSocket.m_iSocketReportingIndexForConsoleCommand, null, SocketStatus.SOCKET_STATUS_NO_CONNECT, currentLocalTime, currentClientSocket.eEthernetAdapter);
                        }

                        ConnectedSocketList.Clear();
                    }
                }
                finally
                {
                    m_pConnectedSocketListCriticalSection.Leave();
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraEnabled) Logger.Exception("DisconnectAll:", ex);
            }

            finally
            {
                if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
                {
                    if (m_iOpenedPortsOnWanSide != 0 || MaxNumberOfClientSupported > 1)
                    {
                        if (!EthernetCommandUtilityNativeInterface.iMXPATRemove((UInt32)m_iPortNumber, "TCP"))
                        {
                            Logger.Error(" TCPServer - Unable to remove port mapping for LAN side on device disconnectall.");
                        }
                        m_iOpenedPortsOnWanSide = 0;
                    }
                }
                State = ServerState.SERVER_NOT_LISTENING;
            }
        }


        ///<summary>
        /// Check to see if any connection pending
        ///</summary>
        public bool Pending()
        {
            if (m_pActivelistener != null)
                return m_pActivelistener.Pending();
            else
                throw new InvalidOperationException();
        }

        ///<summary>
        /// Stop the TCP Server from Listening for connections
        ///</summary>
        public void Stop()
        {
            try
            {
                alwaysAccept = false;
                if (m_pActivelistener != null)
                {
                    m_pActivelistener.Stop();
                    m_pActivelistener = null;
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraEnabled) Logger.Exception("StopTCPServer:", ex);
            }
            finally
            {
                State &= ~ServerState.SERVER_LISTENING;
                State |= ServerState.SERVER_NOT_LISTENING;
            }
        }
        /// <summary>
        /// Receive Data for a particular client
        /// </summary>
        /// <param name="clientIndex">Client Index for the socket</param>
        /// <param name="offset">Offset into the pIncomingDataBuffer to put the incoming data</param>
        /// <returns>Bytes Received</returns>
        public int ReceiveData(UInt32 clientIndex, int offset)
        {
            int rxBytes = 0;
            ActiveSocket currentClientSocket;

            if (!ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
            {
                ErrorLog.Error(string.Format("Receive: Invalid client Index {0} ", clientIndex));
                return -1;
            }

            try
            { 

                if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    currentClientSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                ClearClientBuffer(currentClientSocket);

                if (!currentClientSocket.socket.Poll(-1, SelectMode.SelectRead))
                {
                    currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_NO_CONNECT);
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    return -1;
                }

                if (currentClientSocket.socket.Connected)
                {
                    rxBytes = currentClientSocket.socket.Receive(currentClientSocket.IncomingDataPacket, offset, currentClientSocket.IncomingDataPacket.Length - offset, SocketFlags.None);
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    if (rxBytes <= 0)
                    {
                        currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    }
                }
                else
                {
                    //Socket is no longer connected.
                    currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    ErrorLog.Info(" ReceiveData: remote socket disconnected. \r\n");
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(string.Format("ReceiveData: {0} ", rxBytes));
                    if (!(ex is ThreadStateException || ex is IOException || ex is ObjectDisposedException || ex is ThreadAbortException)) ErrorLog.Exception("Server Rcv Data", ex);
                }
                rxBytes = 0;
                currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }
            finally
            {
                if (State != ServerState.SERVER_NOT_LISTENING && currentClientSocket.eSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }
            return rxBytes;
        }

        ///<summary>
        /// Getter/Setter used to enable/disable the clear of the data received
        ///</summary>
        public bool ClearIncomingDataBuffer { get; set; }

        // Helper function
        private void ClearClientBuffer(ActiveSocket clientSocket)
        {
            ClearClientBuffer(clientSocket, clientSocket.IncomingDataPacket.Length);
        }

        // Helper function
        private void ClearClientBuffer(ActiveSocket clientSocket, int lengthToClear)
        {
            if (ClearIncomingDataBuffer)
            {
                clientSocket.ClearBuffer(lengthToClear);
            }
        }

        // Helper function
        private void CallSocketStatusChange(UInt32 clientIndex, SocketStatus status)
        {
            try
            {
                if (m_SocketStatusChangeHandler != null)
                {
                    m_SocketStatusChangeHandler(this, clientIndex, status);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }

        ///<summary>
        /// Receive Data from the client that is connected to the server.
        ///</summary>
        ///<returns>No data to return Bytes Received</returns>
        public int ReceiveData(UInt32 clientIndex)
        {
            return ReceiveData(clientIndex, 0);
        }

        /// <summary>
        /// Receive Data from the client that is connected to the server.
        /// </summary>
        /// <param name="pReceiveCallback"></param>
        /// <returns>Will return -1 if socket not connected, -50 for if a socket is in progress of receiveing data</returns>
        public SocketErrorCodes ReceiveDataAsync(TCPServerReceiveCallback pReceiveCallback)
        {
            SocketErrorCodes sock_ret = SocketErrorCodes.SOCKET_OK;
            UInt32 clientIndex = 0;

            try
            {
                clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                sock_ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            if (sock_ret == SocketErrorCodes.SOCKET_OK)
                return ReceiveDataAsync(clientIndex, pReceiveCallback);
            return sock_ret;
        }

        ///<summary>
        /// Receive Data from the client that is connected to the server.
        ///</summary>
        ///<returns>-1 if socket not connected, -50 for if a socket is in progress of receiveing data</returns>
        /// <param name="pReceiveCallback">Function Pointer to payload specific Callback after send.</param>
        /// <param name="userSpecifiedCallbackObject">Function Pointer to payload specific Ex Callback after send.</param>
         public SocketErrorCodes ReceiveDataAsync(TCPServerReceiveCallbackEx pReceiveCallback, object userSpecifiedCallbackObject)
        {
            SocketErrorCodes sock_ret = SocketErrorCodes.SOCKET_OK;
            UInt32 clientIndex = 0;

            try
            {
                clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                sock_ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            if (sock_ret == SocketErrorCodes.SOCKET_OK)
                return ReceiveDataAsync(clientIndex, pReceiveCallback, userSpecifiedCallbackObject);
            return sock_ret;

        }


        private static void ReceiveDataAsyncCallback(IAsyncResult iar)
        {
            AsyncCallbackObject<Socket> callbackObject = iar.AsyncState as AsyncCallbackObject<Socket>;
            
            if (callbackObject==null)
            {
                throw new InvalidOperationException("Missing TCP Server context.");
            }
            
            TCPServer tcpServer = callbackObject.m_UDPTCPServerOrTCPClient as TCPServer;
            UInt32 clientIndex = callbackObject.m_iClientIndex;

            ActiveSocket currentClientSocket = null;
            int rxBytes = 0;

            try
            {
                try
                {
                    rxBytes = callbackObject.m_ActualSocket.EndReceive(iar);
                }

                catch { }            
                if (tcpServer != null && tcpServer.ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && tcpServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                }
                else if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(string.Format("ReceiveDataAsyncCallback. Client Index {0} is not valid.", 
                        clientIndex));
                                    
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ObjectDisposedException) && InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("ReceiveDataAsyncCallback", ex);
                }
            }

            try
            {
                if (callbackObject.m_pSendOrReceiveFunctionCallback != null)
                {
                    if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(TCPServerReceiveCallback))
                    {
                        TCPServerReceiveCallback cb = (TCPServerReceiveCallback)callbackObject.m_pSendOrReceiveFunctionCallback;
                        if (cb != null && tcpServer != null) cb(tcpServer, clientIndex, rxBytes);
                    }
                    else if (callbackObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof(TCPServerReceiveCallbackEx))
                    {
                        TCPServerReceiveCallbackEx cb = (TCPServerReceiveCallbackEx)callbackObject.m_pSendOrReceiveFunctionCallback;
                        if (cb != null && tcpServer != null)
                            cb(tcpServer, clientIndex, rxBytes, callbackObject.m_userSpecifiedObject);
                    }
                    else
                    {
                        Logger.Error(
                            string.Format(
                                "TCP Server: Invalid receive callback type specified {0}. Not invoking callback ",
                                callbackObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("ReceiveDataAsyncCallback-UserCallback", ex);
                }
            }

            finally
            {

                if (rxBytes <= 0 && tcpServer != null && tcpServer.State != ServerState.SERVER_NOT_LISTENING && currentClientSocket != null)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && tcpServer.m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }

                    tcpServer.Disconnect(clientIndex);
                }
            }
        }

        /// <summary>
        /// Receive Data for a particular client
        /// </summary>
        /// <param name="clientIndex">Client Index</param>
        /// <param name="pReceiveCallback">Function Pointer to payload specific Callback after send.</param>
        /// <param name="offset">Offset into the pIncomingDataBuffer to put the incoming data</param>
        /// <remarks>
        /// Ex: if the incoming data buffer is size 2000 and the read is occuring in buffer of size 100
        /// and you need the offset of 200 then offset will be 100 if you read in three times, 200 if two times
        /// and 0 if one time
        /// </remarks>
        /// <returns>-1 if socket not connected, -50 for if a socket is in progress of receiveing data</returns> 
        public SocketErrorCodes ReceiveDataAsync(UInt32 clientIndex, TCPServerReceiveCallback pReceiveCallback, int offset)
        {
            int rxBytes = 0;
            SocketErrorCodes sockErrReturnValue = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            ActiveSocket currentClientSocket;

            if (!ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
            {
                ErrorLog.Error(string.Format("ReceiveDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            try
            {
                ClearClientBuffer(currentClientSocket);

                if (currentClientSocket.socket.Connected)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                    }
                    currentClientSocket.socket.BeginReceive(currentClientSocket.IncomingDataPacket, offset, currentClientSocket.IncomingDataPacket.Length - offset, SocketFlags.None, ReceiveDataAsyncCallback, new AsyncCallbackObject<Socket>(this, 0, clientIndex, pReceiveCallback, string.Empty, null, currentClientSocket.socket));
                }
                else
                {
                    //Socket is no longer connected on the server.
                    currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    ErrorLog.Info(" ReceiveDataAsync: remote socket disconnected. \r\n");
                    sockErrReturnValue = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(string.Format("ReceiveDataAsync: {0} ", rxBytes));
                    if (!(ex is ThreadStateException || ex is IOException || ex is ObjectDisposedException || ex is ThreadAbortException)) ErrorLog.Exception("ReceiveDataAsync:", ex);
                }
                rxBytes = 0;
                currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }
            finally
            {
                if (currentClientSocket.eSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                     Disconnect(clientIndex);
                }
            }
            return sockErrReturnValue;
        }

        /// <summary>
        /// Receive Data for a particular client
        /// </summary>
        /// <param name="clientIndex">Client Index</param>
        /// <param name="pReceiveCallback">Function Pointer to payload specific Callback after send.</param>
        /// <returns>-1 if socket not connected, -50 for if a socket is in progress of receiveing data</returns>
        public SocketErrorCodes ReceiveDataAsync(UInt32 clientIndex, TCPServerReceiveCallback pReceiveCallback)
        {
            return ReceiveDataAsync(clientIndex, pReceiveCallback, 0);
        }

        /// <summary>
        /// Receive Data for a particular client
        /// </summary>
        /// <param name="clientIndex">Client Index</param>
        /// <param name="pReceiveCallback">Function Pointer to payload specific Callback after send.</param>
        ///<param name="offset">Offset into the pIncomingDataBuffer to put the incoming data</param>
        ///<param name="userSpecifiedCallbackObject">Object to be passed back in the callback.</param>
        /// <returns>0 if success. -1 if no open connection</returns>
        public SocketErrorCodes ReceiveDataAsync(UInt32 clientIndex, TCPServerReceiveCallbackEx pReceiveCallback, int offset, object userSpecifiedCallbackObject)
        {
            int rxBytes = 0;
            SocketErrorCodes sockErrReturnValue = SocketErrorCodes.SOCKET_OPERATION_PENDING;

            ActiveSocket currentClientSocket;

            if (!ConnectedSocketList.TryGetValue(clientIndex, out currentClientSocket))
            {
                ErrorLog.Error(string.Format("ReceiveDataAsync: Invalid client Index {0} ", clientIndex));
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            try
            {
                ClearClientBuffer(currentClientSocket);

                if (currentClientSocket.socket.Connected)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                    }
                    currentClientSocket.socket.BeginReceive(
                        ConnectedSocketList[clientIndex].IncomingDataPacket, offset,
                        currentClientSocket.IncomingDataPacket.Length - offset, SocketFlags.None, ReceiveDataAsyncCallback,
                        new AsyncCallbackObject<Socket>(this, 0, clientIndex, pReceiveCallback, string.Empty,
                            userSpecifiedCallbackObject, currentClientSocket.socket));
                }
                else
                {
                    //Socket is no longer connected on the server.
                    currentClientSocket.eSocketStatus= SocketStatus.SOCKET_STATUS_NO_CONNECT;
                    ErrorLog.Info(" ReceiveDataAsync: remote socket disconnected. \r\n");
                    sockErrReturnValue = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(string.Format("ReceiveDataAsync: {0} ", rxBytes));
                    if (!(ex is ThreadStateException || ex is IOException || ex is ObjectDisposedException || ex is ThreadAbortException)) ErrorLog.Exception("ReceiveDataAsync:", ex);
                }
                rxBytes = 0;
                currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            }
            finally
            {
                if (currentClientSocket.eSocketStatus == SocketStatus.SOCKET_STATUS_NO_CONNECT)
                {
                    if (currentClientSocket.m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        currentClientSocket.m_SocketTimeOutTimer.Stop();
                    }
                    Disconnect(clientIndex);
                }
            }
            return sockErrReturnValue;
        }
        ///<summary>
        /// Receive Data for a particular client
        /// </summary>
        /// <param name="clientIndex">Client Index</param>
        /// <param name="pReceiveCallbackEx">Function Pointer to payload specific Ex Callback after receive.</param>
        ///<param name="userSpecifiedCallbackObject">Object to be passed back in the callback.</param>
        /// <returns>-1 if socket not connected, -50 for if a socket is in progress of receiveing data</returns>
        public SocketErrorCodes ReceiveDataAsync(UInt32 clientIndex, TCPServerReceiveCallbackEx pReceiveCallbackEx, object userSpecifiedCallbackObject)
        {
            return ReceiveDataAsync(clientIndex, pReceiveCallbackEx, 0, userSpecifiedCallbackObject);
        }

        ///<summary>
        /// Getter for the Data available at the stack
        ///</summary>
        ///<returns> True if data is available</returns>
        ///<remarks>Connection is not checked here. A closed connect often returns true even though available is a 0 byte value </remarks>
        public bool DataAvailable
        {
            get
            {
                bool bReturnValue;
                try
                {
                    UInt32 clientIndex = ConnectedSocketList.ElementAt(0).Key;
                    bReturnValue = GetIfDataAvailableForSpecificClient(clientIndex);
                }
                catch { bReturnValue = false; }
                return bReturnValue;
            }
        }

        /// <summary>
        /// Gets the Data available at the stack for the specified client 
        /// </summary>
        /// <param name="clientIndex">Client Index for this operation.</param>
        /// <returns>True if data is available for the specified client</returns>
        /// <remarks>Connection is not checked here. A closed connect often returns true even though available is a 0 byte value </remarks>
        public bool GetIfDataAvailableForSpecificClient(UInt32 clientIndex)
        {
            Socket socket = null;
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    socket = ConnectedSocketList[clientIndex].socket;
                }
                else
                {
                    ErrorLog.Error(string.Format("DataAvailable: Invalid client Index {0} ", clientIndex));
                    return false;
                }
                return Convert.ToBoolean(socket.Available);
            }
            catch { }
            return false;
        }

        ///<summary>
        /// Receive Data from the client that is connected to the server.
        ///</summary>
        ///<returns>No data to return Bytes Received</returns>
        public int ReceiveData()
        {
            SocketErrorCodes sock_ret = SocketErrorCodes.SOCKET_OK;
            UInt32 clientIndex = 0;

            try
            {
                clientIndex = ConnectedSocketList.ElementAt(0).Key;
            }
            catch
            {
                sock_ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            if (sock_ret == SocketErrorCodes.SOCKET_OK)
                return ReceiveData(clientIndex);
            return -1;
        }

        ///<summary>
        /// Get if the client is still connected
        ///</summary>
        /// <returns>True if the client is connected</returns>
        public bool ClientConnected(UInt32 clientIndex)
        {
            Socket socket = null;
            try
            {
                if (ConnectedSocketList.ContainsKey(clientIndex))
                {
                    socket = ConnectedSocketList[clientIndex].socket;
                }
                else
                {
                    ErrorLog.Error(string.Format("ClientConnected: Invalid client Index {0} ", clientIndex));
                    return false;
                }
                return socket.Connected;
            }
            catch { }
            return false;
        }

        ///<summary>
        /// Handle Link UP
        ///</summary>   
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
                    ConnectedSocketList.Clear();
                }
            }
            finally
            {
                m_pConnectedSocketListCriticalSection.Leave();
            }
        }

        ///<summary>
        /// Handle Link Down
        ///</summary>   
        public void HandleLinkLoss()
        {
            try
            {
                m_pConnectedSocketListCriticalSection.Enter();
                ActiveSocket currentClientSocket;
                foreach (uint clientIndex in ConnectedSocketList.Keys)
                {
                    currentClientSocket = ConnectedSocketList[clientIndex];
                    if (currentClientSocket.socket.Connected)
                    {
                        currentClientSocket.socket.Close();
                    }
                    currentClientSocket.eSocketStatus = SocketStatus.SOCKET_STATUS_LINK_LOST;
                    CallSocketStatusChange(clientIndex, SocketStatus.SOCKET_STATUS_LINK_LOST);
                }
            }
            finally
            {
                m_pConnectedSocketListCriticalSection.Leave();
            }
            if (m_iOpenedPortsOnWanSide != 0)
            {
                if (!EthernetCommandUtilityNativeInterface.iMXPATRemove((UInt32)m_iPortNumber, "TCP"))
                {
                    Logger.Error(" TCPServer - Unable to remove port mapping for LAN side on link loss.");
                }
                m_iOpenedPortsOnWanSide = 0;
            }
        }
    }

}
