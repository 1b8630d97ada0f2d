/*
 * Wraps a TCP socket as a client that resolves a configured address or host name, connects either
 * blocking or through BeginConnect, then reads into one fixed incoming buffer and writes caller
 * buffers, blocking or with callbacks. Connect attempts share a critical section that
 * doPreConnectErrorChecking enters and the calling connect method leaves, so only one attempt runs
 * at a time. Every status change goes through CallSocketStatusChange to the shared handler, and
 * UpdateDSMemoryRegion mirrors connects and disconnects into DS memory. When a timeout is set, a
 * single timer is armed before each send or receive and forcibly closes the socket if the
 * operation does not finish in time. Any failed read or write ends in DisconnectFromServer, so
 * callers must reconnect after an error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Crestron.Infrastructure;
using ETHERNET_ADAPTERS = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS;
using DIRECT_SOCKET_STRUCT = Crestron.Infrastructure.DSMemoryInterface.DIRECT_SOCKET_STRUCT;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// Provides functionality of a TCP Client.
    /// </summary>    
    public class TCPClient : IDisposable
    {
        #region Private Variables
        /// <summary>
        /// Read by doPreConnectErrorChecking on every connect. A host name is resolved again each
        /// time, and a null value makes connect return SOCKET_ADDRESS_NOT_SPECIFIED.
        /// </summary>
        private string m_sServerAddressToConnectTo; // This is the server address this instance has been asked to connect to - this could be an address or the hostname

        /// <summary>
        /// Set to 1 by Dispose through Interlocked.Exchange. The async connect relay checks it so
        /// that no connect callback runs on a disposed client.
        /// </summary>
        private int m_iDisposeFlag;  // Dispose flag

        private int m_iPortNumber;   // Port number to connect to

        /// <summary>
        /// Readonly and fixed at construction, so its length caps every receive. Reads fill it from
        /// the caller's offset up to its end.
        /// </summary>
        private readonly byte[] m_pIncomingDataPacket;   // Incoming data buffer from the client

        /// <summary>
        /// While this is zero, no send or receive arms the timer: every Reset call on
        /// m_SocketTimeOutTimer is guarded by a nonzero value here.
        /// </summary>
        private int m_iSocketSendOrReceiveTimeOutInMs;  // Timeout for the send or receive operations

        /// <summary>
        /// Created with a due time of -1 and armed by Reset before each send or receive. When it
        /// fires, SocketTimerFunction closes the socket underneath the pending operation.
        /// </summary>
        private CTimer m_SocketTimeOutTimer;   // Timer to be used for the timeout account.

        /// <summary>
        /// Drives every entry check. Connect needs SOCKET_STATUS_NO_CONNECT; sends, receives and
        /// DisconnectFromServer need SOCKET_STATUS_CONNECTED. It is written from timer and async
        /// callback threads as well as from the caller's thread.
        /// </summary>
        private SocketStatus m_eSocketStatus;     // Socket status

        /// <summary>
        /// Set by the timer callback after it has already closed the socket, so
        /// DisconnectFromServer does not call Disconnect a second time. Cleared at the start of
        /// each connect.
        /// </summary>
        private bool m_bSocketTimedout;          // Flag to indicate whether the connection was timed out.

        // Critical section for connect, send and disconnect operations.
        // Once the socket is connected, the SocketStatusChangeCallback is released, but the other functions called inside it 
        // may want to disconnect the client, too. Thus we need this critical section .
        private CCriticalSection m_oClientConnectCriticalSection;

        /// <summary>
        /// Holds the socket and its network stream. The async connect path stores a freshly created
        /// socket in it on every attempt.
        /// </summary>
        private TCPClientSocketForCustomApp m_pTCPClientSocket;          // Client socket to be used for synchronous operations.

        /// <summary>
        /// Chosen only once, on the first connect that finds it ETHERNET_INVALID. Later
        /// connects keep it even if the address changes. It feeds EthernetAdapter and the interface
        /// type written to DS memory.
        /// </summary>
        private ETHERNET_ADAPTERS m_eEthernetAdapter;   // Adapter on which the client is connected to.

        /// <summary>
        /// Holds the invalid id while no DS memory entry exists. An id is taken on the first
        /// connected update and released once the entry has been invalidated.
        /// </summary>
        private UInt32 m_iSocketIdForDumpingPurpose; // Socket id - used while writing socket information to DS memory

        /// <summary>
        /// Set right after a connect succeeds and written as text into the DS memory entry.
        /// </summary>
        private DateTime m_iSocketConnectTime; // Time the connection was established

        /// <summary>
        /// Backing delegate for both m_iSocketStatusChange and SocketStatusChange, so
        /// CallSocketStatusChange invokes a handler added through either one.
        /// </summary>
        private TCPClientSocketStatusChangeEventHandler m_pSocketStatusChangeHandler; // Handlers shared by both status change events
        #endregion

        #region Public Variables

        /// <summary>
        /// This is the address, this instance of the client is connected or to connect to.
        /// </summary>
        public string AddressClientConnectedTo
        {
            get
            {
                return m_sServerAddressToConnectTo;
            }
            set
            {
                m_sServerAddressToConnectTo = value;
            }
        }

        /// <summary>
        /// Timeout for send or receive calls. (Default is 0, which means we never timeout on the socket).
        /// </summary>
        public int SocketSendOrReceiveTimeOutInMs
        {
            get
            {
                return m_iSocketSendOrReceiveTimeOutInMs;
            }
            set
            {
                // Takes effect at the next send or receive, because the timer is re-armed from
                // this value each time. An operation already in progress keeps the timer it
                // started with.
                m_iSocketSendOrReceiveTimeOutInMs = value;
            }
        }

        /// <summary>
        /// The local address of the client.
        /// </summary>
        public string LocalAddressOfClient { get; private set; }
        /// <summary>
        /// The local port number of the client.
        /// </summary>
        public int LocalPortNumberOfClient { get; private set; }
        /// <summary>
        /// The port number this client is connected to.
        /// </summary>
        public int PortNumber
        {
            get
            {
                return m_iPortNumber;
            }
            set
            {
                // Not range-checked here. doPreConnectErrorChecking rejects values outside 1 to
                // 65535 when a connect starts.
                m_iPortNumber = value;
            }
        }

        /// <summary>
        /// Incoming data buffer from the client.
        /// </summary>
        public byte[] IncomingDataBuffer
        {
            get
            {
                // Returns the array itself, so its contents change on the next receive, and they
                // are zeroed first when ClearIncomingDataBuffer is true.
                return m_pIncomingDataPacket;
            }
        }
        /// <summary>
        /// This is the status of the socket, indicating whether the socket is connected or not.
        /// </summary>
        public SocketStatus ClientStatus
        {
            get
            {
                return m_eSocketStatus;
            }
        }
        /// <summary>
        /// Shares the backing delegate with SocketStatusChange. These accessors are synchronized on
        /// the instance; the public event's accessors are not.
        /// </summary>
        internal event TCPClientSocketStatusChangeEventHandler m_iSocketStatusChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_pSocketStatusChangeHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_pSocketStatusChangeHandler -= value;
            }
        }
        /// <summary>
        /// Client socket status change event.
        /// </summary>
        public event TCPClientSocketStatusChangeEventHandler SocketStatusChange
        {
            add
            {
                m_pSocketStatusChangeHandler += value;
            }
            remove
            {
                m_pSocketStatusChangeHandler -= value;
            }
        }

        /// <summary>
        /// The Nagle Algorithm is described in RFC 896 titled Congestion Control in IP/TCP Internetworks. 
        /// Disable the Nagle algorithm only if applications require it for more efficient network transmissions.
        /// </summary>
        private bool m_bNagle;
        public bool Nagle
        {
            get { return m_bNagle; }
            set
            {
                m_bNagle = value;
                // Only a connected socket is updated immediately. Otherwise the stored value is
                // applied by ConnectToServer after the next blocking connect.
                if (m_eSocketStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    try
                    {
                        // NoDelay is the inverse of Nagle. Setting Nagle to true sets NoDelay to
                        // false, so small writes may be coalesced. Setting Nagle to false sets
                        // NoDelay to true, so data is sent at once.
                        m_pTCPClientSocket.TCPClientSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, !value);
                    }
                    catch (Exception e)
                    {
                        // A failed option change is only logged, and only in dev mode. The stored
                        // flag keeps the new value either way.
                        if (InitialParametersClass.IsShowExtraDevEnabled) Logger.Exception("TCPClient - Exception setting Nagle:", e);
                    }
                }
            }
        }

        #endregion

        #region DS Memory related Functions
        // Updates information to the DS memory related to the socket showing this client connected and the address
        // it is connected to and the port number it is connected to.
        private void UpdateDSMemoryRegion(string address, SocketStatus currentValue)
        {
            // Any exception, including one from marshalling, is logged and swallowed, so callers
            // never see a DS memory failure.
            try
            {
                // Application Number is invalid - we should not be updating the DS3 memory
                if (InitialParametersClass.ApplicationNumber == UInt32.MaxValue)
                    return;
                // Update all the information to the DS memory
                if (currentValue == SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    // Reuses the id of an existing entry, so repeated connected updates overwrite
                    // one record instead of creating another.
                    if (m_iSocketIdForDumpingPurpose == SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                    }
                    DIRECT_SOCKET_STRUCT structToBeDumped = new DIRECT_SOCKET_STRUCT();
                    structToBeDumped.ModuleName = InitialParametersClass.m_sFriendlyName;
                    structToBeDumped.InstanceName = "Simpl#";
                    structToBeDumped.SocketType = 1000u;
                    structToBeDumped.SocketId = m_iSocketIdForDumpingPurpose;
                    structToBeDumped.SocketAddress = address;
                    structToBeDumped.SocketStatus = (UInt32)currentValue;
                    structToBeDumped.SocketPort = (UInt32)m_iPortNumber;
                    structToBeDumped.SocketConnectTime = m_iSocketConnectTime.ToString();
                    // Interface type stays 0 for any adapter other than CS and USB, for
                    // example LAN or WiFi.
                    structToBeDumped.InterfaceType = 0;
                    switch (m_eEthernetAdapter)
                    {
                        case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS:
                            structToBeDumped.InterfaceType = 1u;
                            break;

                        case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_USBTOETHERNET:
                            structToBeDumped.InterfaceType = 2u;
                            break;
                    }						

                    // Skipped when no valid id could be obtained above.
                    if (m_iSocketIdForDumpingPurpose != SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        // The struct is marshalled into a native block for the save call. The
                        // block is freed on both the failure path and the success path.
                        IntPtr pUnmanagedMemoryBlock = Marshal.AllocHGlobal(Marshal.SizeOf(structToBeDumped));  
                        Marshal.StructureToPtr(structToBeDumped, pUnmanagedMemoryBlock, true);
                        if (!DSMemoryInterface.SaveDirectSocketInfo(pUnmanagedMemoryBlock, (int)InitialParametersClass.ApplicationNumber))
                        {
                            ErrorLog.Error("Unable to save Simpl# client information. \r\n");
                            Marshal.FreeHGlobal(pUnmanagedMemoryBlock);
                            return;
                        }
                        Marshal.FreeHGlobal(pUnmanagedMemoryBlock);
                    }
                }
                else if (m_iSocketIdForDumpingPurpose != SocketIdClassForReportingPurposes.GetInvalidSocketId())
                {
                    // If invalidation fails, the id is kept, so a later non-connected update
                    // retries with the same id.
                    if (!DSMemoryInterface.InValidateDirectSocketInfoEx((int)InitialParametersClass.ApplicationNumber, (int)m_iSocketIdForDumpingPurpose))
                    {
                        ErrorLog.Error("Unable to invalidate Simpl# client information\r\n");
                        return;
                    }
                    SocketIdClassForReportingPurposes.ReleaseSocketId(m_iSocketIdForDumpingPurpose);
                    m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetInvalidSocketId();
                }
            }
            catch (Exception e)
            {
                Logger.Exception("UpdateDSMemoryRegion2", e);
            }
        }

        /// <summary>
        /// Ethernet adapter type.
        /// </summary>
        public EthernetAdapterType EthernetAdapter
        {
            get
            {
                // The LAN and internal LAN both report as the LAN adapter. USB, and ETHERNET_INVALID
                // before any connect has picked an adapter, fall through to unknown.
                switch (m_eEthernetAdapter)
                {
                    case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN:
                    case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL:
                        return EthernetAdapterType.EthernetLANAdapter;
                    case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS:
                        return EthernetAdapterType.EthernetCSAdapter;
                    case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_WIFI:
                        return EthernetAdapterType.EthernetWIFIAdapter;
                    case ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2:
                        return EthernetAdapterType.EthernetLAN2Adapter;
                    default:
                        return EthernetAdapterType.EthernetUnknownAdapter;
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public TCPClient()
        {
            // Address stays null and port 0 here. A connect therefore returns
            // SOCKET_INVALID_PORT_NUMBER until PortNumber is set, then
            // SOCKET_ADDRESS_NOT_SPECIFIED until AddressClientConnectedTo is set, because the
            // checks run in that order.
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_iPortNumber = 0;
            m_iDisposeFlag = 0;
            m_oClientConnectCriticalSection = new CCriticalSection();
            m_pTCPClientSocket = new TCPClientSocketForCustomApp();
            m_eEthernetAdapter = ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetInvalidSocketId();
            // Default buffer of 4096 bytes, so each receive reads at most 4096 minus the offset.
            m_pIncomingDataPacket = new byte[4096];
            LocalPortNumberOfClient = 0;
            LocalAddressOfClient = string.Empty;
            m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            m_bNagle = false;
            // The timer passes this instance as its state object, and SocketTimerFunction casts it
            // back.
            m_SocketTimeOutTimer = new CTimer(SocketTimerFunction, this, Timeout.Infinite);
            // By default, every receive zeroes the buffer before reading.
            ClearIncomingDataBuffer = true;
        }
        /// <summary>
        /// Constructor to instantiate the TCP Client.
        /// </summary>
        /// <param name="addressToConnectTo">String specifying valid IP Address or a host name to connect to.</param>
        /// <param name="portNumber">Port number to connect to.</param>
        /// <param name="bufferSize">Unmanaged Client buffer size.</param>
        public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            // Zero is accepted and gives an empty buffer. Only negative sizes throw, and they
            // throw before any other field is set.
            if (bufferSize < 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize", "Invalid buffer size specified.");
            }
            m_pIncomingDataPacket = new byte[bufferSize];
            // The address is not validated here. It is checked and, if it is a host name, resolved
            // by doPreConnectErrorChecking at each connect.
            m_sServerAddressToConnectTo = addressToConnectTo;
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_iPortNumber = portNumber;
            m_iDisposeFlag = 0;
            m_oClientConnectCriticalSection = new CCriticalSection();
            m_pTCPClientSocket = new TCPClientSocketForCustomApp();
            m_eEthernetAdapter = ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetInvalidSocketId();
            LocalPortNumberOfClient = 0;
            LocalAddressOfClient = string.Empty;
            m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            m_bNagle = false;
            m_SocketTimeOutTimer = new CTimer(SocketTimerFunction, this, Timeout.Infinite);
            ClearIncomingDataBuffer = true;
        }

        /// <summary>
        /// Constructor to instantiate the TCP Client.
        /// </summary>
        /// <param name="endPointToConnectTo">IPEndPoint to connect to.</param>
        /// <param name="bufferSize">Unmanaged Client buffer size.</param>
        public TCPClient(IPEndPoint endPointToConnectTo, int bufferSize)
            : this(endPointToConnectTo.Address.ToString(), endPointToConnectTo.Port, bufferSize)
        {
            // The endpoint's address is converted to text and handed to the main constructor, so a
            // connect parses it again. A null endpoint throws before this body runs.
            return;
        }

        #endregion

        #region Connect Functions
        // Function used by the m_SocketTimeOutTimer. 
        // If there is a way to disconnect a blocking call like connect or accept in .net CF, this function would be much simpler. 
        // Since that is not the case, we are doing things more complicated - otherwise we would potentially block the entire OS.
        private void SocketTimerFunction(Object currentClient)
        {
            TCPClient pCurClient = currentClient as TCPClient;
            if (pCurClient != null)
            {
                // Closing the socket is what ends a blocked Read or Send, or a pending BeginRead
                // or BeginWrite. That operation then fails and runs its own cleanup.
                // Records that the timer closed the connection. DisconnectFromServer checks this
                // before closing the socket itself.
                pCurClient.m_bSocketTimedout = true;
                pCurClient.m_pTCPClientSocket.Disconnect();
                // DisconnectFromServer sets NO_CONNECT before the handler runs, resets the local
                // endpoint and clears DS memory. When the interrupted call unwinds, its own
                // DisconnectFromServer returns early.
                pCurClient.DisconnectFromServer();
            }
            else ErrorLog.Error(" Client is null TCP client socket timer function. \r\n");
        }

        // Helper function for the connect functions.
        private SocketErrorCodes doPreConnectErrorChecking(out string addressToConnectTo)
        {
            // Left empty on every failure path. Callers use it only after SOCKET_OK.
            addressToConnectTo = string.Empty;
            StringBuilder resolvedAddress = new StringBuilder();
            string currAdd = null;
            // Secure mode is checked before the lock is taken, so this return leaves the critical
            // section unowned. The connect methods skip Leave for this code.
            if (InitialParametersClass.m_bInGovtSecureMode)
            {
                ErrorLog.Error(" Client Objects not allowed in secure mode \r\n");
                return SocketErrorCodes.SOCKET_NOT_ALLOWED_IN_SECURE_MODE;
            }
            // TryEnter does not wait, so a second connect while one holds the section gets
            // SOCKET_CONNECTION_IN_PROGRESS at once. From here on, every return leaves the section
            // owned, and the caller's finally releases it.
            if (!m_oClientConnectCriticalSection.TryEnter())
            {
                return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
            }
            // Only a fully disconnected client may connect. Any other status, for example
            // CONNECTED, or LINK_LOST after HandleLinkLoss until HandleLinkUp runs, gives
            // SOCKET_INVALID_STATE.
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_NO_CONNECT)
            {
                ErrorLog.Error(string.Format(" TCP Client in inValid State {0} ", m_eSocketStatus));
                return SocketErrorCodes.SOCKET_INVALID_STATE;
            }
            // Check for Bad port number
            if (m_iPortNumber <= 0 || m_iPortNumber > 65535)
            {
                // Reached for ports outside 1 to 65535, for example the default 0 or 65536. Ports
                // 1 and 65535 pass.
                return SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER;
            }
            if (m_pIncomingDataPacket == null)
            {
                return SocketErrorCodes.SOCKET_BUFFER_NOT_ALLOCATED;
            }
            if (m_sServerAddressToConnectTo == null)
            {
                return SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED;
            }
            // A host name is resolved into the builder. The connect methods parse the resolved
            // text as an IP address, not the name.
            if (InitialParametersClass.IsHostname(m_sServerAddressToConnectTo))
            {
                if (!InitialParametersClass.ResolveHostName(m_sServerAddressToConnectTo, ref resolvedAddress))
                {
                    return SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE;
                }
                addressToConnectTo = resolvedAddress.ToString();
            }
            else
            {
                // A literal address is passed through unchanged. The caller's IPAddress.Parse
                // checks its format.
                addressToConnectTo = m_sServerAddressToConnectTo;
            }

            if (InitialParametersClass.IsShowExtraDevEnabled) Logger.Info(string.Format("TCPClient checking adapters for '{0}'", addressToConnectTo));

            // Adapter lookup runs only on the first connect. On units with external interfaces,
            // the choice is between the external and USB adapters; otherwise the internal adapter
            // lookup is used.
            if (m_eEthernetAdapter == ETHERNET_ADAPTERS.ETHERNET_INVALID)
            {
                if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
                {
                    m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(addressToConnectTo, out currAdd);
                }
                else
                {
                    m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetInternalAdapterBasedOnAddress(addressToConnectTo, out currAdd);
                }
            }
            // Returns with the critical section still held.
            return SocketErrorCodes.SOCKET_OK;
        }

        /// <summary>
        /// This function connects the TCP client to a specified server and port number synchronously.
        /// Connect directly to host/port.
        /// </summary>
        /// <returns>SocketErrorCodes.SOCKET_OK if successful</returns>        
        public SocketErrorCodes ConnectToServer()
        {
            string addressToConnectTo; // IP Address to connect to.
            SocketErrorCodes ret = SocketErrorCodes.SOCKET_INVALID_STATE;

            // Cleared so that a timeout from an earlier connection does not stop
            // DisconnectFromServer from closing this one.
            m_bSocketTimedout = false;
            try
            {
                ret = doPreConnectErrorChecking(out addressToConnectTo);                
                if (ret != SocketErrorCodes.SOCKET_OK)
                {
                    return ret;
                }

                // The synchronous connect. The address was resolved beforehand, so Parse only sees
                // literal text. Malformed text throws, and the catch below turns that into
                // SOCKET_NOT_CONNECTED.
                if (m_pTCPClientSocket.ConnectTcpServerEx(System.Net.IPAddress.Parse(addressToConnectTo), m_iPortNumber))
                {
                    m_eSocketStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                    // The status handler runs before the connect time, local endpoint and socket
                    // options are set, so inside it LocalAddressOfClient still reads empty.
                    CallSocketStatusChange();
                    m_iSocketConnectTime = CrestronEnvironment.GetLocalTime();
                    // The local endpoint is read from the connected socket. If it is not an
                    // IPEndPoint, the local address and port keep their cleared values.
                    System.Net.IPEndPoint localEP = m_pTCPClientSocket.TCPClientSocket.LocalEndPoint as System.Net.IPEndPoint;
                    if (localEP != null)
                    {
                        LocalAddressOfClient = localEP.Address.ToString();
                        LocalPortNumberOfClient = localEP.Port;
                    }

                    //set keep alive if enabled
                    if (InitialParametersClass.SystemSettings.KeepAliveEnabled)
                    {
                        // Keep-alive follows the system-wide setting, not a per-client property.
                        m_pTCPClientSocket.TCPClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    }

                    if (!m_bNagle) // Disable the Nagle algorithm unless it was asked for
                    {
                        m_pTCPClientSocket.TCPClientSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
                    }

                    // Do not need to check this return status as we may be unable to save this information in the DS memory.
                    UpdateDSMemoryRegion(addressToConnectTo, m_eSocketStatus);
                    return SocketErrorCodes.SOCKET_OK;
                }
                else
                {
                    // A failed connect closes the socket. Status stays NO_CONNECT, and the method
                    // falls through to SOCKET_NOT_CONNECTED.
                    m_pTCPClientSocket.Disconnect();
                }
            }
            catch (Exception pCurException)
            {
                // Thread aborts are not logged. Every other exception is logged, and the method
                // ends in SOCKET_NOT_CONNECTED.
                if (!(pCurException is ThreadAbortException))
                {
                    ErrorLog.Exception("ConnectToServer", pCurException);
                }
            }
            finally
            {
                // Any code other than the two returned before or at TryEnter means the section is
                // owned. After a successful check, ret stays SOCKET_OK through the connect, so the
                // lock is released on both success and connect failure.
                if (ret != SocketErrorCodes.SOCKET_NOT_ALLOWED_IN_SECURE_MODE && ret != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oClientConnectCriticalSection.Leave();
                }
            }
            return SocketErrorCodes.SOCKET_NOT_CONNECTED;
        }

        // Common callback method used for ConnectServerAsyncCallback. We must invoke the callback function as this function server as a relay.
        private static void TCPClientCallBackMethodExAsync(IAsyncResult ar)
        {
            // The state object built in InternalConnectToServerAsync carries the client, the
            // socket, the resolved address, the user callback and the user object.
            AsyncCallbackObject<Socket> pTCPClientCallBackMethodEx = ar.AsyncState as AsyncCallbackObject<Socket>;
            if (pTCPClientCallBackMethodEx == null) throw new InvalidOperationException("Missing TCP client context.");
            var pTCPClient = (TCPClient)pTCPClientCallBackMethodEx.m_UDPTCPServerOrTCPClient;   // pTCPClient is never null
            try
            {
                // EndConnect throws if the connect failed. The catch then leaves the status at
                // NO_CONNECT, and the user callback below still runs, so connect callbacks must
                // check ClientStatus.
                pTCPClientCallBackMethodEx.m_ActualSocket.EndConnect(ar);
                // Creates the network stream that later reads and writes reach through
                // GetNetworkStream.
                pTCPClient.m_pTCPClientSocket.GetNetworkStream = new NetworkStream(pTCPClient.m_pTCPClientSocket.TCPClientSocket);
                pTCPClient.m_eSocketStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                pTCPClient.CallSocketStatusChange();
                pTCPClient.m_iSocketConnectTime = CrestronEnvironment.GetLocalTime();
                System.Net.IPEndPoint localEP = pTCPClient.m_pTCPClientSocket.TCPClientSocket.LocalEndPoint as System.Net.IPEndPoint;
                if (localEP != null)
                {
                    pTCPClient.LocalAddressOfClient = localEP.Address.ToString();
                    pTCPClient.LocalPortNumberOfClient = localEP.Port;
                }
                // Do not need to check this return status as we may be unable to save this information in the DS memory.
                pTCPClient.UpdateDSMemoryRegion(pTCPClientCallBackMethodEx.m_sAddressToConnectTo, pTCPClient.m_eSocketStatus);

                //set keep alive if enabled
                if (InitialParametersClass.SystemSettings.KeepAliveEnabled)
                {
                    // Keep-alive follows the system-wide setting, applied after the DS memory
                    // entry is written.
                    pTCPClient.m_pTCPClientSocket.TCPClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                }
            }
            catch (Exception pCurException)
            {
                // ObjectDisposedException is not logged, for example when the client is disposed
                // while the connect is pending.
                if (!(pCurException is ObjectDisposedException))
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled) Logger.Exception("TCPClientCallBackMethodExAsync", pCurException);
                }
            }
            finally
            {
                // Runs whether the connect succeeded or failed, but never once Dispose has set the
                // flag.
                if (pTCPClientCallBackMethodEx.m_pSendOrReceiveFunctionCallback != null && pTCPClient.m_iDisposeFlag != 1)
                {
                    // Dispatches by exact delegate type. TCPClientConnectCallback gets the client,
                    // and TCPClientConnectCallbackEx also gets the user object. Any other type is
                    // logged and not called.
                    if (pTCPClientCallBackMethodEx.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPClientConnectCallback))
                    {
                        var connectCallback = (TCPClientConnectCallback) pTCPClientCallBackMethodEx.m_pSendOrReceiveFunctionCallback;
                        if (connectCallback != null) connectCallback(pTCPClient);
                    }
                    else if (pTCPClientCallBackMethodEx.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPClientConnectCallbackEx))
                    {
                        var connectCallbackEx = (TCPClientConnectCallbackEx) pTCPClientCallBackMethodEx.m_pSendOrReceiveFunctionCallback;
                        if (connectCallbackEx != null) connectCallbackEx(pTCPClient, pTCPClientCallBackMethodEx.m_userSpecifiedObject);
                    }
                    else
                    {
                        Logger.Error(string.Format("TCP Client: Invalid connect callback type specified {0}. Not invoking callback ", pTCPClientCallBackMethodEx.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                    }
                }
            }
        }

        // This function will internally invoke BeginConnect and then allow the callback to be invoked after the EndConnect function is called.
        private SocketErrorCodes InternalConnectToServerAsync(object callbackFunction, object userObj)
        {
            SocketErrorCodes ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;

            m_bSocketTimedout = false;
            try
            {
                string addressToConnectTo;
                ret = doPreConnectErrorChecking(out addressToConnectTo);
                if (ret != SocketErrorCodes.SOCKET_OK)
                {
                    return ret;
                }
                // Parse throws on text that is not an IP address, and the catch turns that into
                // SOCKET_NOT_CONNECTED.
                System.Net.IPAddress ipAdd = System.Net.IPAddress.Parse(addressToConnectTo);
                System.Net.IPEndPoint endPtToConnectTo = new System.Net.IPEndPoint(ipAdd, m_iPortNumber);
                // A new socket with the target address's family is created for each attempt, so
                // IPv4 and IPv6 targets both get a matching socket.
                m_pTCPClientSocket.TCPClientSocket = new Socket(ipAdd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Byte counts are 0 because no data moves. The resolved address travels along so
                // the callback can record it in DS memory.
                AsyncCallbackObject<Socket> callBackObject = new AsyncCallbackObject<Socket>(this, 0, 0, callbackFunction, addressToConnectTo, userObj, m_pTCPClientSocket.TCPClientSocket, null); 
                // Returns as soon as the attempt is started. The outcome arrives in
                // TCPClientCallBackMethodExAsync.
                IAsyncResult asyncCall = m_pTCPClientSocket.TCPClientSocket.BeginConnect(endPtToConnectTo, TCPClientCallBackMethodExAsync, callBackObject); 

                // A synchronous completion returns SOCKET_NOT_CONNECTED here. The relay callback
                // still runs and sets the status from the EndConnect outcome.
                if (asyncCall.CompletedSynchronously)
                {
                    ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                {
                    ErrorLog.Exception("ConnectToServerAsync", e);
                }
                ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                // The section is released once the attempt is started, not when it completes.
                // Status stays NO_CONNECT until the callback runs.
                if (ret != SocketErrorCodes.SOCKET_NOT_ALLOWED_IN_SECURE_MODE && ret != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oClientConnectCriticalSection.Leave();
                }
            }
            // SOCKET_OK here means only that the connect was started, not that it succeeded.
            return ret;
        }
        /// <summary>
        /// This function connects to the specified server and port number asynchronously.
        /// </summary>
        /// <param name="pCallBackFunction">Function to call once a connection has been established.</param>
        /// <returns>SocketErrorCodes.SOCKET_OK if the connect was initiated, SocketErrorCodes.SOCKET_INVALID_STATE if state is not appropriate, 
        /// SocketErrorCodes.SOCKET_NOT_CONNECTED if connect was unsuccesful,
        /// SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS if a connection was in progress, SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER if bad port number was specified,
        /// SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED if bad address was specified
        /// and SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE if hostname resolution fails.
        /// The callback function will be called once the connect attempt has finished.</returns>
        public SocketErrorCodes ConnectToServerAsync(TCPClientConnectCallback pCallBackFunction)
        {
            return InternalConnectToServerAsync(pCallBackFunction, null);
        }

        /// <summary>
        /// This function connects to the specified server and port number asynchronously.
        /// </summary>
        /// <param name="pCallBackFunction">Function to call once a connection has been established / failed.</param>
        /// <param name="userSpecifiedObject">User specified information that will be returned to the user in the callback.</param>
        /// <returns>SocketErrorCodes.SOCKET_OK if the connect was initiated, SocketErrorCodes.SOCKET_INVALID_STATE if state is not appropriate, 
        /// SocketErrorCodes.SOCKET_NOT_CONNECTED if connect was unsuccesful,
        /// SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS if a connection was in progress, SocketErrorCodes.SOCKET_INVALID_PORT_NUMBER if bad port number was specified,
        /// SocketErrorCodes.SOCKET_ADDRESS_NOT_SPECIFIED if bad address was specified
        /// and SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE if hostname resolution fails.
        /// The callback function will be called once the connect attempt has finished.</returns>        
        public SocketErrorCodes ConnectToServerAsync(TCPClientConnectCallbackEx pCallBackFunction, object userSpecifiedObject)
        {
            // Both overloads share one relay. The delegate's runtime type decides which callback
            // form is invoked.
            return InternalConnectToServerAsync(pCallBackFunction, userSpecifiedObject);
        }
        /// <summary>
        /// Function to disconnect from the server if we are already connected.
        /// </summary>
        /// <returns>SocketErrorCodes.SOCKET_OK if successful, SocketErrorCodes.SOCKET_NOT_CONNECTED if we are already disconnected.</returns>
        public SocketErrorCodes DisconnectFromServer()
        {
            // Any status other than CONNECTED returns at once without touching the socket, the
            // handler or DS memory. This includes LINK_LOST and a NO_CONNECT already set by the
            // timer.
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            // Local endpoint properties are reset so they read empty and 0 while disconnected.
            LocalPortNumberOfClient = 0;
            LocalAddressOfClient = string.Empty;
            // When the timer has already closed the socket, it is not closed a second time.
            if (!m_bSocketTimedout)
            {
                m_pTCPClientSocket.Disconnect();
            }
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            // close the socket timer.
            if (m_SocketTimeOutTimer != null) m_SocketTimeOutTimer.Stop();
            // Status is already NO_CONNECT when the handler runs, so a handler that calls
            // DisconnectFromServer again gets SOCKET_NOT_CONNECTED instead of recursing.
            CallSocketStatusChange();

            // Any status other than connected removes the socket information from the DS memory.
            UpdateDSMemoryRegion(null, m_eSocketStatus);
            return SocketErrorCodes.SOCKET_OK;
        }

        // Common function to call out to the socket status change function.
        private void CallSocketStatusChange()
        {
            // Handler exceptions are logged and swallowed, so a failing handler cannot abort a
            // connect, disconnect or timeout path.
            try
            {
                if (m_pSocketStatusChangeHandler != null)
                {
                    // Passes the status current at the moment of the call. Handlers added through
                    // either event run in the order they were added.
                    m_pSocketStatusChangeHandler(this, m_eSocketStatus);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }
        #endregion

        #region ReceiveData
        // Callback from the Asynchronous BeginRead function.
        private static void ReceiveDataAsyncCallback(IAsyncResult iar)
        {
            // The state object carries the client, the user callback, the user object and the
            // stream that BeginRead was started on.
            AsyncCallbackObject<Socket> pReceiveDataObject = iar.AsyncState as AsyncCallbackObject<Socket>;
            if (pReceiveDataObject == null) throw new InvalidOperationException("Missing TCP Client context.");

            var pTCPClient = (TCPClient)pReceiveDataObject.m_UDPTCPServerOrTCPClient;  // pTCPClient is never null
            int iNumberOfBytesReceived = 0;
            try
            {
                // Without a stream, the exception is caught below and the read counts as 0 bytes.
                if (pReceiveDataObject.m_NetworkStreamForClientSocket == null)  throw new InvalidOperationException("No valid stream to read from.");

                // EndRead returns 0 when the server closes the connection. An exception leaves the
                // count at 0 as well.
                iNumberOfBytesReceived = pReceiveDataObject.m_NetworkStreamForClientSocket.EndRead(iar);
                // A read that completes after the client has left CONNECTED, for example after a
                // timeout, is only logged. Its count is still passed on.
                if (pTCPClient.m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    ErrorLog.Error("ReceiveDataAsyncCallback. TCP Client is not valid \r\n");
                }
                // Data arrived in time, so the pending timeout is cancelled.
                if (pTCPClient.m_SocketTimeOutTimer != null && pTCPClient.m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    pTCPClient.m_SocketTimeOutTimer.Stop();
                }
            }
            catch (Exception pCurException)
            {
                if (pTCPClient.m_SocketTimeOutTimer != null && pTCPClient.m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    pTCPClient.m_SocketTimeOutTimer.Stop();
                }
                if (!(pCurException is ObjectDisposedException))
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled) ErrorLog.Exception("TCPClient - ReceiveDataAsyncCallback", pCurException);
                }
            }
            // Zero bytes, whether from a closed connection or a failed read, disconnect the client
            // before the user callback runs, so the callback already sees ClientStatus as
            // NO_CONNECT.
            if (iNumberOfBytesReceived <= 0)
            {
                pTCPClient.DisconnectFromServer();
            }

            if (pReceiveDataObject.m_pSendOrReceiveFunctionCallback != null)
            {
                // The callback gets the count, for example 12 when 12 bytes arrived at the
                // requested offset, and the data sits in IncomingDataBuffer. Each ReceiveDataAsync
                // call starts a single read, so the callback must call it again to receive more.
                if (pReceiveDataObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPClientReceiveCallback))
                {
                    var ReceiveCallback = (TCPClientReceiveCallback) pReceiveDataObject.m_pSendOrReceiveFunctionCallback;
                    if (ReceiveCallback != null) ReceiveCallback(pTCPClient, iNumberOfBytesReceived);
                }
                else if (pReceiveDataObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPClientReceiveCallbackEx))
                {
                    var ReceiveCallbackEx = (TCPClientReceiveCallbackEx) pReceiveDataObject.m_pSendOrReceiveFunctionCallback;
                    if (ReceiveCallbackEx != null) ReceiveCallbackEx(pTCPClient, iNumberOfBytesReceived, pReceiveDataObject.m_userSpecifiedObject);
                }
                else
                {
                    Logger.Error(string.Format("TCP Client: Invalid receive callback type specified {0}. Not invoking callback ", pReceiveDataObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                }
            }
        }

        /// <summary>
        /// This function receives data from the server asynchronously. This function returns immediately and call us back
        /// whenever there is outstanding data available on the socket (have we specified any timeout, then it will be handled
        /// as specified including forcible disconnection from the server if we don't get data after the specified time).
        /// </summary>
        /// <param name="pReceiveCallback">Function to call once data has been received.</param>
        /// <param name="offset">Offset from which the data is to be received.</param>
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful otherwise an error code.</returns>
        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallback pReceiveCallback, int offset)
        {
            SocketErrorCodes ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;

            // When not connected, returns SOCKET_NOT_CONNECTED without touching the buffer.
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return ret;
            }
            if (m_pIncomingDataPacket == null)
            {
                throw new Crestron.SimplSharp.CrestronIO.IOException("Internal buffer not initialized.");
            }
            // The whole buffer is zeroed before the read starts, including bytes below the offset.
            // With offset 100, bytes 0 to 99 are cleared too, and earlier data is gone even if the
            // read then fails to start.
            ClearBuffer(m_pIncomingDataPacket.Length);

            try
            {
                // If we are in timeout mode, we will have a timer through which we will dis-connect the socket.
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    // The timer is armed before BeginRead. If no data arrives within the timeout,
                    // SocketTimerFunction closes the socket and the read completes with an error.
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                // Reads at most Length minus offset bytes. For example, 4096 minus 100 gives up to
                // 3996 bytes placed at positions 100 to 4095. An offset beyond Length makes
                // BeginRead throw, which is handled as a failure below.
                m_pTCPClientSocket.GetNetworkStream.BeginRead(m_pIncomingDataPacket, offset, m_pIncomingDataPacket.Length - offset, ReceiveDataAsyncCallback, new AsyncCallbackObject<Socket>(this, 0, 0, pReceiveCallback, string.Empty, null, m_pTCPClientSocket.TCPClientSocket, m_pTCPClientSocket.GetNetworkStream));

                ret = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            }
            catch (Exception e)
            {
                // These expected exception types are not logged. Every failure still returns
                // SOCKET_NOT_CONNECTED.
                if (!(e is ThreadAbortException || e is ThreadStateException || e is IOException || e is ObjectDisposedException))
                {
                    ErrorLog.Exception("TCPClient-ReceiveDataAsync", e);
                }
                ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                // Any failure to start the read stops the timer and disconnects the client.
                if (ret == SocketErrorCodes.SOCKET_NOT_CONNECTED)
                {
                    if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        m_SocketTimeOutTimer.Stop();
                    }
                    DisconnectFromServer();
                }
            }

            return ret;
        }

        /// <summary>
        /// This function receives data from the server asynchronously. This function returns immediately and call us back
        /// whenever there is outstanding data available on the socket (if we have specified any timeout, then it will be handled
        /// as specified including forcible disconnection from the server if we don't get data after the specified time).
        /// </summary>
        /// <param name="pReceiveCallback">Function to call once data has been received.</param>
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful otherwise an error code.</returns>
        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallback pReceiveCallback)
        {
            return ReceiveDataAsync(pReceiveCallback, 0);
        }

        /// <summary>
        /// This function receives data from the server asynchronously. This function returns immediately and call us back
        /// whenever there is outstanding data available on the socket (if we have specified any timeout, then it will be handled
        /// as specified including forcible disconnection from the server if we don't get data after the specified time).
        /// </summary>
        /// <param name="userSpecifiedCallbackObject">User specified object.</param>
        /// <param name="pReceiveCallback">Function to call once data has been received.</param>
        /// <param name="offset">Offset from which the data is to be received.</param>
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful otherwise an error code.</returns>
        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallbackEx pReceiveCallback, int offset, object userSpecifiedCallbackObject)
        {
            SocketErrorCodes ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return ret;
            }
            if (m_pIncomingDataPacket == null)
            {
                throw new Crestron.SimplSharp.CrestronIO.IOException("Internal data buffer not initialized.");
            }
            ClearBuffer(m_pIncomingDataPacket.Length);

            try
            {
                // If we are in timeout mode, we will have a timer through which we will dis-connect the socket.
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                // Same read as the plain overload, with the user object carried through to a
                // TCPClientReceiveCallbackEx.
                m_pTCPClientSocket.GetNetworkStream.BeginRead(m_pIncomingDataPacket, offset, m_pIncomingDataPacket.Length - offset, ReceiveDataAsyncCallback, new AsyncCallbackObject<Socket>(this, 0, 0, pReceiveCallback, string.Empty, userSpecifiedCallbackObject, m_pTCPClientSocket.TCPClientSocket, m_pTCPClientSocket.GetNetworkStream));
                ret = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException || e is ThreadStateException || e is IOException || e is ObjectDisposedException))
                {
                    ErrorLog.Exception("TCPClient-ReceiveDataAsync", e);
                }
                ret = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                if (ret == SocketErrorCodes.SOCKET_NOT_CONNECTED)
                {
                    if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        m_SocketTimeOutTimer.Stop();
                    }
                    // Runs while the status is usually still CONNECTED, so it rewrites the DS
                    // memory entry, and DisconnectFromServer then removes it.
                    UpdateDSMemoryRegion(null, m_eSocketStatus);
                    DisconnectFromServer();
                }
            }

            return ret;
        }

        /// <summary>
        /// This function receives data from the server asynchronously. This function returns immediately and call us back
        /// whenever there is outstanding data available on the socket (if we have specified any timeout, then it will be handled
        /// as specified including forcible disconnection from the server if we don't get data after the specified time).
        /// </summary>
        /// <param name="userSpecifiedCallbackObject">User specified object.</param>
        /// <param name="pReceiveCallbackEx">Function to call once data has been received.</param>
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful otherwise an error code.</returns>
        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallbackEx pReceiveCallbackEx, object userSpecifiedCallbackObject)
        {
            return ReceiveDataAsync(pReceiveCallbackEx, 0, userSpecifiedCallbackObject);
        }

        /// <summary>
        /// Is there anything else this client can read?
        /// </summary>
        public bool DataAvailable
        {
            get
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return false;
                }
                // Any exception, for example from a closed stream, reads as false.
                try
                {
                    // True means received bytes are already queued, so a ReceiveData call would
                    // not block waiting for them.
                    return m_pTCPClientSocket.GetNetworkStream.DataAvailable;
                }
                catch
                {
                }

                return false;
            }
        }

        /// <summary>
        /// This function receives data from the server synchronously. This function will block until data/error is received.
        /// </summary>
        /// <param name="offset">Offset from which the data is to be received.</param>
        /// <returns>Number of bytes read. If value is 0 it means the connection is closing, -1 if the client is not connected.</returns>
        public int ReceiveData(int offset)
        {
            // Returns -1 when not connected, and 0 when the connection closed or the read failed,
            // in which case the client is also disconnected. Otherwise returns the number of bytes
            // placed from the offset.
            int iNumRead = 0;
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return -1;
            }

            if (m_pIncomingDataPacket == null)
            {
                throw new Crestron.SimplSharp.CrestronIO.IOException("Internal data buffer not initialized. ");
            }
            ClearBuffer(m_pIncomingDataPacket.Length);

            try
            {
                // If we are in timeout mode, we will have a timer through which we will dis-connect the socket.
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    // If Read blocks past the timeout, SocketTimerFunction closes the socket, Read
                    // fails, and this call returns 0.
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                // Blocks until at least one byte arrives, the stream ends, or an error occurs.
                // With a 4096-byte buffer and offset 0, it reads up to 4096 bytes.
                iNumRead = m_pTCPClientSocket.GetNetworkStream.Read(m_pIncomingDataPacket, offset, m_pIncomingDataPacket.Length - offset);
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    m_SocketTimeOutTimer.Stop();
                }
            }
            catch (Exception e)
            {
                // An exception leaves iNumRead at 0, which the finally block treats as a closed
                // connection.
                if (!(e is ThreadAbortException || e is ThreadStateException || e is IOException || e is ObjectDisposedException))
                {
                    ErrorLog.Exception("Client Rcv Data", e);
                }
            }
            finally
            {
                // Runs after both a 0-byte read and any exception. The DS memory update sees the
                // status before DisconnectFromServer changes it.
                if (iNumRead <= 0)
                {
                    if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        m_SocketTimeOutTimer.Stop();
                    }
                    UpdateDSMemoryRegion(null, m_eSocketStatus);
                    DisconnectFromServer();
                }
            }
            return iNumRead;
        }

        /// <summary>
        /// When false, receives leave earlier contents in place, so new bytes can be appended at an
        /// offset without erasing what came before.
        /// </summary>
        public bool ClearIncomingDataBuffer { get; set; }

        private void ClearBuffer(int lengthToClear)
        {
            // Returns without touching the buffer when clearing is turned off. Otherwise bytes
            // from index 0 are zeroed up to the smaller of lengthToClear and the buffer length; a
            // request of 5000 on a 4096-byte buffer clears 4096 bytes.
            if (!ClearIncomingDataBuffer) return;

            // Clear the incoming data buffer for consisteny reasons
            for (var i = 0; i < lengthToClear && i < m_pIncomingDataPacket.Length; i++)
            {
                m_pIncomingDataPacket[i] = 0;
            }
        }

        /// <summary>
        /// This function receives data from the server synchronously. This method will block until data is received, the socket receive  
        /// times out or we get an error.
        /// </summary>
        /// <returns>Number of bytes read</returns>
        public int ReceiveData()
        {
            return ReceiveData(0);
        }
        #endregion

        #region SendData
        /// <summary>
        /// This function will send data to the server synchronously.
        /// </summary>
        /// <param name="pBufferToSend">Data to send (cannot be null)</param>
        /// <param name="offset">Offset</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <returns>SocketErrorCodes.SOCKET_OK if successful</returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int offset, int numBytesToSend)
        {
            // Stays SOCKET_OK unless the send throws. Any exception disconnects the client.
            SocketErrorCodes error = SocketErrorCodes.SOCKET_OK;
            try
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED; 
                }
                // If we are in timeout mode, we will have a timer through which we will dis-connect the socket.
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    // Armed before the blocking send. If the send does not return in time, the
                    // timer closes the socket, the send throws, and the catch disconnects.
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                // Offset and count index into pBufferToSend. This call returns no bytes-sent
                // count.
                m_pTCPClientSocket.Send(pBufferToSend, offset, numBytesToSend);
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    m_SocketTimeOutTimer.Stop();
                }
            }
            catch (Exception e)
            {
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    m_SocketTimeOutTimer.Stop();
                }

                if (InitialParametersClass.IsShowExtraDevEnabled) ErrorLog.Exception("SendDataToServer", e);

                error = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                // Disconnects after any send failure, which fires the status handler and clears
                // the DS memory entry if the client was still connected. The caller must
                // reconnect.
                DisconnectFromServer();
            }
            // Note We dont return the number of bytes sent because send could be partially successful. On success return SOCKET_OK. Caller needs
            // to assume partial sends may have occurred - that's the way socket sends behave
            return error;
        }

        /// <summary>
        /// This function will send data to the server synchronously.
        /// </summary>
        /// <param name="pBufferToSend">Data to send (cannot be null)</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <returns>SocketErrorCodes.SOCKET_OK if successful</returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend)
        {
            return SendData(pBufferToSend, 0, numBytesToSend);
        }

        // This will be called by the Asynchronous send function
        private static void SendDataAsyncCallback(IAsyncResult asyncResult)
        {
            AsyncCallbackObject<Socket> pSendDataObject = asyncResult.AsyncState as AsyncCallbackObject<Socket>;
            if (pSendDataObject == null) throw new InvalidOperationException("Missing TCP client context.");

            var pTCPClient = (TCPClient)pSendDataObject.m_UDPTCPServerOrTCPClient;  // pTCPClient cannot be null
            int iBytesSent = 0;   // Default.
            try
            {
                // Without a stream, the exception below reports -1 to the callback.
                if (pSendDataObject.m_NetworkStreamForClientSocket == null) throw new InvalidOperationException("No valid network stream available.");

                // End sending the data.
                pSendDataObject.m_NetworkStreamForClientSocket.EndWrite(asyncResult);

                // The callback receives the requested count only if the client is still connected
                // after EndWrite. If a timeout or disconnect happened in the meantime, it receives
                // 0.
                if (pTCPClient.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                {                    
                    if (pTCPClient.m_SocketTimeOutTimer != null && pTCPClient.m_iSocketSendOrReceiveTimeOutInMs != 0)
                    {
                        pTCPClient.m_SocketTimeOutTimer.Stop();
                    }
                    // Reports the count given to SendDataAsync, for example 10 for a 10-byte send,
                    // because EndWrite returns no count.
                    iBytesSent = pSendDataObject.m_iNumBytesToSend;
                }
                else
                {
                    ErrorLog.Error("TCPClient-SendDataAsyncCallback. Client not connected to the server \r\n");
                }
            }
            catch (Exception pCurException)
            {
                if (pTCPClient.m_SocketTimeOutTimer != null && pTCPClient.m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    pTCPClient.m_SocketTimeOutTimer.Stop();
                }
                if (!(pCurException is ObjectDisposedException))
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled) ErrorLog.Exception("TCPClient - SendDataAsyncCallback", pCurException);
                }
                // -1 marks a failed write for the callback, as distinct from 0 for a write that
                // finished after a disconnect.
                iBytesSent = -1;
                // Disconnects before the user callback runs, so the callback already sees the
                // client as disconnected.
                pTCPClient.DisconnectFromServer();
            }
            if (pSendDataObject.m_pSendOrReceiveFunctionCallback != null)
            {
                // Plain send callbacks get the client and the count. The Ex form also gets the
                // user object. Any other type is logged and skipped.
                if (pSendDataObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPClientSendCallback))
                {
                    var sendCallback = (TCPClientSendCallback) pSendDataObject.m_pSendOrReceiveFunctionCallback;
                    if (sendCallback != null) sendCallback(pTCPClient, iBytesSent);
                }
                else if (pSendDataObject.m_pSendOrReceiveFunctionCallback.GetType() == typeof (TCPClientSendCallbackEx))
                {
                    var sendCallBackEx = (TCPClientSendCallbackEx) pSendDataObject.m_pSendOrReceiveFunctionCallback;
                    if (sendCallBackEx != null) sendCallBackEx(pTCPClient, iBytesSent, pSendDataObject.m_userSpecifiedObject);
                }
                else
                {
                    Logger.Error(string.Format("TCP Client: Invalid send callback type specified {0}. Not invoking callback ", pSendDataObject.m_pSendOrReceiveFunctionCallback.GetType().ToString()));
                }
            }
        }

        /// <summary>
        /// This function will send data to the client asynchronously.
        /// </summary>
        /// <param name="pBufferToSend">Data to send (cannot be null)</param>
        /// <param name="offset">Offset</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function that will be called by the module after the data is sent or there is an error</param>        
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful.</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int offset, int numBytesToSend, TCPClientSendCallback pFunctionCallback)
        {
            // No error code, just returning asynchronous operation pending - this indicates no failure.
            SocketErrorCodes error = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
                // If we are in timeout mode, we will have a timer through which we will dis-connect the socket.
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    // Armed before BeginWrite, and stopped in SendDataAsyncCallback when the write
                    // ends.
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                // numBytesToSend is stored in the state object as the second argument, so the
                // callback can report it.
                m_pTCPClientSocket.GetNetworkStream.BeginWrite(pBufferToSend, offset, numBytesToSend, SendDataAsyncCallback, new AsyncCallbackObject<Socket>(this, numBytesToSend, 0, pFunctionCallback, string.Empty, null, m_pTCPClientSocket.TCPClientSocket, m_pTCPClientSocket.GetNetworkStream));
            }
            catch (Exception e)
            {
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    m_SocketTimeOutTimer.Stop();
                }

                if (InitialParametersClass.IsShowExtraDevEnabled) ErrorLog.Exception("TCPClient-SendDataAsync", e);

                // A failure to start the write stops the timer, disconnects and returns
                // SOCKET_NOT_CONNECTED. No send callback is invoked in that case.
                error = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                DisconnectFromServer();
            }
            // Note We dont return the number of bytes sent because send could be partially successful. On success return SOCKET_OPERATION_PENDING. Caller needs
            // to assume partial sends may have occurred - that's the way socket sends behave
            return error;
        }

        /// <summary>
        /// This function will send data to the client asynchronously.
        /// </summary>
        /// <param name="pBufferToSend">Data to send (cannot be null)</param>
        ///  <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pFunctionCallback">Function that will be called by the module after the data is sent or there is an error</param>        
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful.</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, TCPClientSendCallback pFunctionCallback)
        {
            return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallback);
        }

        /// <summary>
        /// This function will send data to the client asynchronously.
        /// </summary>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <param name="pBufferToSend">Data to send (cannot be null)</param>
        /// <param name="offset">Offset</param>
        ///  <param name="userSpecifiedObject">User Specified Object</param>
        /// <param name="pFunctionCallbackWithUserSpecifiedObject">Function that will be called by the module after the data is sent or there is an error</param>        
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful.</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int offset, int numBytesToSend,
            TCPClientSendCallbackEx pFunctionCallbackWithUserSpecifiedObject, object userSpecifiedObject)
        {
            // No error code, just returning asynchronous operation pending - this indicates no failure.
            SocketErrorCodes error = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }
                // If we are in timeout mode, we will have a timer through which we will dis-connect the socket.
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }
                // Same write as the plain overload, with the user object carried through to a
                // TCPClientSendCallbackEx.
                m_pTCPClientSocket.GetNetworkStream
                    .BeginWrite(pBufferToSend, offset, numBytesToSend, SendDataAsyncCallback,
                        new AsyncCallbackObject<Socket>(this, numBytesToSend, 0, pFunctionCallbackWithUserSpecifiedObject,
                            string.Empty,
                            userSpecifiedObject,
                            m_pTCPClientSocket.TCPClientSocket, m_pTCPClientSocket.GetNetworkStream));
            }
            catch (Exception e)
            {
                if (m_SocketTimeOutTimer != null && m_iSocketSendOrReceiveTimeOutInMs != 0)
                {
                    m_SocketTimeOutTimer.Stop();
                }

                if (InitialParametersClass.IsShowExtraDevEnabled) ErrorLog.Exception("TCPClient-SendDataAsync", e);

                error = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                DisconnectFromServer();
            }
            // Note We dont return the number of bytes sent because send could be partially successful. On success return SOCKET_OPERATION_PENDING. Caller needs
            // to assume partial sends may have occurred - that's the way socket sends behave
            return error;
        }

        /// <summary>
        /// This function will send data to the client asynchronously.
        /// </summary>
        /// <param name="pBufferToSend">Data to send (cannot be null)</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        ///  <param name="userSpecifiedObject">User Specified Object</param>
        /// <param name="pFunctionCallbackWithUserSpecifiedObject">Function that will be called by the module after the data is sent or there is an error</param>        
        /// <returns>SocketErrorCodes.SOCKET_OPERATION_PENDING if successful.</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, TCPClientSendCallbackEx pFunctionCallbackWithUserSpecifiedObject,
            object userSpecifiedObject)
        {
            return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallbackWithUserSpecifiedObject,
                userSpecifiedObject);
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Moves the client to NO_CONNECT, the only status from which doPreConnectErrorChecking
        /// allows a new connect, and notifies handlers. It does not reconnect.
        /// </summary>
        public void HandleLinkUp()
        {
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            CallSocketStatusChange();
        }
        /// <summary>
        /// Closes the socket and reports LINK_LOST. Until HandleLinkUp runs, connects return
        /// SOCKET_INVALID_STATE and DisconnectFromServer returns SOCKET_NOT_CONNECTED.
        /// </summary>
        public void HandleLinkLoss()
        {
            m_pTCPClientSocket.Disconnect();
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_LINK_LOST;
            CallSocketStatusChange();
        }
        #endregion

        #region Dispose Pattern

        /// <summary>
        /// Perform operations that are required to release unmanaged objects. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);  // Dispose Managed and Unmanaged.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Perform operations that are required to release unmanaged objects and if required managed objects. 
        /// </summary>
        /// <param name="disposing">True to handle Managed as well as UnManaged Dispose, False to handle only UnManaged dispose.</param>
        /// <remarks>
        /// Managed Dspose occurs when the object is explicitly disposed but Unmanaged components are freed.
        /// UnManaged Dispose is the destructor because CLR has finalized the object, but there was no explicit call to Dispose.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Interlocked.Exchange returns the previous flag, so only the first call sees 0 and
            // proceeds. A second or racing call sees 1 and returns.
            if (Interlocked.Exchange(ref m_iDisposeFlag, 1) == 1)
            {
                // This is already disposed - so stop.
                return;
            }
            // Only an explicit Dispose disconnects. When the client is connected, this fires the
            // status handler and removes the DS memory entry.
            if (disposing)
            {
                // Disconnect the client
                DisconnectFromServer();
            }
            // The socket is disposed whether or not disposing is true.
            if (m_pTCPClientSocket != null) m_pTCPClientSocket.Dispose();
            // Skips a timer that is already disposed. Nulling the field afterwards makes every
            // later timer guard in the send, receive and callback paths skip it.
            if (m_SocketTimeOutTimer != null && !m_SocketTimeOutTimer.Disposed)
            {
                m_SocketTimeOutTimer.Dispose();
                m_SocketTimeOutTimer = null;
            }
        }

        #endregion

    }
}
