using System;
using System.Net;
using System.Text;
using System.Threading;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// Class to define the secure TCP client socket
    /// </summary>
    public class SecureTCPClient : IDisposable
    {
        private string m_sServerAddressToConnectTo;
        private int m_iDisposeFlag;
        private int m_iPortNumber;
        private byte[] m_pIncomingDataPacket;
        private int m_iSocketSendOrReceiveTimeOutInMs;
        private CTimer m_SocketTimeOutTimer;
        private SocketStatus m_eSocketStatus;
        private bool m_bSocketTimedout;
        private CCriticalSection m_oClientConnectCriticalSection;
        private TCPClientSocketForCustomApp m_pTCPClientSocket;
        private EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS m_eEthernetAdapter;
        private uint m_iSocketIdForDumpingPurpose;
        private DateTime m_iSocketConnectTime;

        /// <summary>
        /// Handlers registered for socket status changes
        /// </summary>
        private SecureTCPClientSocketStatusChangeEventHandler m_SocketStatusChangeHandlers;

        /// <summary>
        /// The address to which the secure TCP client is connected to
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
        /// The time in milliseconds the socket has to complete send or receive operation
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
        /// Local address of the socket
        /// </summary>
        public string LocalAddressOfClient { get; private set; }

        /// <summary>
        /// Local port of the socket.
        /// </summary>
        public int LocalPortNumberOfClient { get; private set; }

        /// <summary>
        /// Port to which the secure TCP client should connect to
        /// </summary>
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

        /// <summary>
        /// Gets the incoming data buffer
        /// </summary>
        public byte[] IncomingDataBuffer
        {
            get
            {
                return m_pIncomingDataPacket;
            }
        }

        /// <summary>
        /// Returns the status of the socket
        /// </summary>
        public SocketStatus ClientStatus
        {
            get
            {
                return m_eSocketStatus;
            }
        }

        /// <summary>
        /// Gets the secure stream of the underlying client socket
        /// </summary>
        internal CrestronSecureSockets.SecureNetworkStream getSSLStream
        {
            get
            {
                return m_pTCPClientSocket.GetSecureTcpClientStream;
            }
        }

        /// <summary>
        /// Socket status change event delegate
        /// </summary>
        internal event SecureTCPClientSocketStatusChangeEventHandler m_iSocketStatusChange
        {
            add
            {
                m_SocketStatusChangeHandlers += value;
            }
            remove
            {
                m_SocketStatusChangeHandlers -= value;
            }
        }

        /// <summary>
        /// Socket status change event
        /// </summary>
        public event SecureTCPClientSocketStatusChangeEventHandler SocketStatusChange
        {
            add
            {
                m_SocketStatusChangeHandlers += value;
            }
            remove
            {
                m_SocketStatusChangeHandlers -= value;
            }
        }

        private void UpdateDSMemoryRegion(string address, SocketStatus currentValue)
        {
            try
            {
                if (InitialParametersClass.ApplicationNumber == uint.MaxValue)
                {
                    return;
                }

                if (currentValue == SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    if (m_iSocketIdForDumpingPurpose == SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();
                    }

                    var DSTcpSocketInfo = new DSMemoryInterface.DIRECT_SOCKET_STRUCT
                        {
                            ModuleName = InitialParametersClass.m_sFriendlyName,
                            InstanceName = "Simpl#",
                            SocketType = (uint) EthernetCommandUtilityNativeInterface.SOCKET_TYPE.TYPE_SOCKET_TCP,
                            SocketId = m_iSocketIdForDumpingPurpose,
                            SocketAddress = address,
                            SocketStatus = (uint) currentValue,
                            SocketPort = (uint) m_iPortNumber,
                            SocketConnectTime = m_iSocketConnectTime.ToString(),
                            InterfaceType = (uint) EthernetCommandUtilityNativeInterface.INTERFACE_TYPE.TYPE_OTHER
                        };

                    switch (m_eEthernetAdapter)
                    {
                        case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL:
                            DSTcpSocketInfo.InterfaceType =
                                (uint)EthernetCommandUtilityNativeInterface.INTERFACE_TYPE.TYPE_ETHERNET;
                            break;
                        case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_WIFI:
                            DSTcpSocketInfo.InterfaceType =
                                (uint)EthernetCommandUtilityNativeInterface.INTERFACE_TYPE.TYPE_WIRELESS;
                            break;
                    }

                    if (m_iSocketIdForDumpingPurpose != SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        IntPtr infoToWrite = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(DSTcpSocketInfo));
                        System.Runtime.InteropServices.Marshal.StructureToPtr(DSTcpSocketInfo, infoToWrite, true);

                        if (!DSMemoryInterface.SaveDirectSocketInfo(infoToWrite, (int) InitialParametersClass.ApplicationNumber))
                        {
                            ErrorLog.Error("Unable to save Simpl# client information. \r\n");
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(infoToWrite);
                            return;
                        }
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(infoToWrite);
                    }
                }
                else
                {
                    if (m_iSocketIdForDumpingPurpose != SocketIdClassForReportingPurposes.GetInvalidSocketId())
                    {
                        //Invalidate the location.
                        if (!DSMemoryInterface.InValidateDirectSocketInfoEx((int) InitialParametersClass.ApplicationNumber, (int)m_iSocketIdForDumpingPurpose))
                        {
                            ErrorLog.Error("Unable to invalidate Simpl# client information\r\n");
                            return;
                        }
                        SocketIdClassForReportingPurposes.ReleaseSocketId(m_iSocketIdForDumpingPurpose);
                        m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetInvalidSocketId();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception("UpdateDSMemoryRegion2", e);
            }

        }

        /// <summary>
        /// Indicates the adapter on which the secure TCP/IP client should connect to
        /// </summary>
        public EthernetAdapterType EthernetAdapter
        {
            get
            {
                switch (m_eEthernetAdapter)
                {
                    case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL:
                    case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN:
                        return EthernetAdapterType.EthernetLANAdapter;
                    case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_CS:
                        return EthernetAdapterType.EthernetCSAdapter;
                    case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_WIFI:
                        return EthernetAdapterType.EthernetWIFIAdapter;
                    case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN2:
                        return EthernetAdapterType.EthernetLAN2Adapter;
                    default:
                        return EthernetAdapterType.EthernetUnknownAdapter;
                }
            }
        }

        /// <summary>
        /// If false, the Nagle algorithm is turned off on the socket and data is sent immediately
        /// </summary>
        private bool m_bNagle;

        /// <summary>
        /// Sets/Gets the current nagle setting of the outgoing buffering on the socket.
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
                if(m_eSocketStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    try
                    {
                        m_pTCPClientSocket.TCPClientSecureSocket.Client.SetSocketOption(
                            System.Net.Sockets.SocketOptionLevel.Tcp,
                            System.Net.Sockets.SocketOptionName.NoDelay, !value);
                    }
                    catch (Exception ex)
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            Logger.Exception("SecureTCPClient - Exception setting Nagle:", ex);
                        }
                    }
                }
            }
        }


        Version m_MinFirmwareForClientPrivateKey = new Version("1.502.0048");
        Version m_MinFirmwareForReturnValueCheck = new Version("1.601.0003");
        private System.Version minFirmwareVersionForCertificateAndKeyCalls = new System.Version(1, 502, 0, 0);
        private System.Version minFirmwareVersionForHostNameVerification = new System.Version("1.600.0000");


        /// <summary>
        /// C'tor
        /// </summary>
        public SecureTCPClient()
        {
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_iPortNumber = 0;
            m_oClientConnectCriticalSection = new CCriticalSection();
            m_pTCPClientSocket = new TCPClientSocketForCustomApp();
            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetInvalidSocketId();
            m_pIncomingDataPacket = new byte[4096];
            LocalPortNumberOfClient = 0;
            LocalAddressOfClient = string.Empty;
            m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            m_bNagle = false;
            m_SocketTimeOutTimer = new CTimer(this.SocketTimerFunction, this, Timeout.Infinite);
            ClearIncomingDataBuffer = true;
        }

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="addressToConnectTo">Address of the server to connect to</param>
        /// <param name="portNumber">port number of the server to connect to</param>
        /// <param name="bufferSize">Size of the incoming data buffer</param>
        public SecureTCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            m_pIncomingDataPacket = new byte[bufferSize];
            m_sServerAddressToConnectTo = addressToConnectTo;
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            m_iPortNumber = portNumber;
            m_oClientConnectCriticalSection = new CCriticalSection();
            m_pTCPClientSocket = new TCPClientSocketForCustomApp();
            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
            m_iSocketIdForDumpingPurpose = SocketIdClassForReportingPurposes.GetInvalidSocketId();
            LocalPortNumberOfClient = 0;
            LocalAddressOfClient = string.Empty;
            m_iSocketSendOrReceiveTimeOutInMs = 0;
            m_bSocketTimedout = false;
            m_bNagle = false;
            m_SocketTimeOutTimer = new CTimer(this.SocketTimerFunction, this, Timeout.Infinite);
            ClearIncomingDataBuffer = true;
        }

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="endPointToConnectTo">EndPoint (Address + Port) of the server to connect to</param>
        /// <param name="bufferSize">Size of the incoming data buffer</param>
        public SecureTCPClient(IPEndPoint endPointToConnectTo, int bufferSize)
            : this(endPointToConnectTo.Address.ToString(), endPointToConnectTo.Port, bufferSize)
        {
        }

        /// <summary>
        /// The client certificate that should be used to authenticate the client to the server
        /// </summary>
        private Crestron.SimplSharp.Cryptography.X509Certificates.X509Certificate fClientX509Cert;

        /// <summary>
        /// The client certificate that should be used to authenticate the client to the server
        /// </summary>
        public void SetClientCertificate(Crestron.SimplSharp.Cryptography.X509Certificates.X509Certificate cert)
        {
            fClientX509Cert = cert;
            fClientX509SystemCert = cert._x509certificate;
        }

        /// <summary>
        /// The system client certificate that should be used to authenticate the client to the server
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate fClientX509SystemCert;

        /// <summary>
        /// The client private key as an ASN.1 structure.
        /// </summary>
        private byte[] fClientKeyASN1 = null;
        /// <summary>
        /// Only available for firmware greater than or equal to 1.502.0048
        /// Must pass an ASN.1 Structure.
        /// </summary>
        /// <param name="key"></param>
        public void SetClientPrivateKey(byte[] key)
        {
            if (InitialParametersClass.m_FirmwareVersionAsVersion >= m_MinFirmwareForClientPrivateKey)
            {
                fClientKeyASN1 = key;
            }
            else
            {
                throw new NotSupportedException("Setting the Client Private Key is not supported on firmware below 1.502.0048");
            }
        }

        #region Timer-related functions

        /// <summary>
        /// Callback function from the TCP timer. This timer gets called when the socket
        /// send or receive operations do not complete under the timer interval.
        /// </summary>
        /// <param name="currentClient">pointer to the TCP client</param>
        private void SocketTimerFunction(object currentClient)
        {
            SecureTCPClient pOwnerTcpClient = currentClient as SecureTCPClient;

            if (pOwnerTcpClient != null)
            {
                pOwnerTcpClient.m_pTCPClientSocket.Disconnect();
                pOwnerTcpClient.m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                pOwnerTcpClient.CallSocketStatusChange();
                pOwnerTcpClient.m_bSocketTimedout = true;
            }
            else
            {
                ErrorLog.Error(" Client is null TCP client socket timer function. \r\n");
            }
        }
        #endregion //Timer-related functions

        #region Connect/Disconnect Related Functions
        /// <summary>
        /// Checks for common errors that would prevent a successful connection, 
        /// and sets some member variables.
        /// </summary>
        /// <param name="addressToConnectTo">Used to return the resolved address, if this is a hostname</param>
        /// <param name="isHostName">Used to return whether the initial configured address was a hostname or not</param>
        /// <returns></returns>
        private SocketErrorCodes doPreConnectErrorChecking(out String addressToConnectTo, out bool isHostName)
        {
            addressToConnectTo = String.Empty;
            isHostName = false;
            var resolvedAddress = new StringBuilder();
            string localAddress = null;

            if (!m_oClientConnectCriticalSection.TryEnter())
            {
                return SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS;
            }
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_NO_CONNECT)
            {
                ErrorLog.Error(string.Format(" TCP Client in inValid State {0} ", m_eSocketStatus));
                return SocketErrorCodes.SOCKET_INVALID_STATE;
            }
            if (m_iPortNumber <= 0 || m_iPortNumber > 65535)
            {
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

            if (InitialParametersClass.IsHostname(m_sServerAddressToConnectTo))
            {
                if (!InitialParametersClass.ResolveHostName(m_sServerAddressToConnectTo, ref resolvedAddress))
                {
                    return SocketErrorCodes.SOCKET_NO_HOSTNAME_RESOLVE;
                }

                addressToConnectTo = resolvedAddress.ToString();
                isHostName = true;
            }
            else
            {
                addressToConnectTo = m_sServerAddressToConnectTo;
                isHostName = false;
            }

            if (InitialParametersClass.IsShowExtraDevEnabled)
            {
                Logger.Info(string.Format("SecureTCPClient checking adapters for '{0}'", addressToConnectTo));
            }

            if (m_eEthernetAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID)
            {
                if (InitialParametersClass.NumberOfExternalEthernetInterfaces != 0)
                {
                    m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(
                        addressToConnectTo, out localAddress);
                }
                else
                {
                    m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetInternalAdapterBasedOnAddress(
                        addressToConnectTo, out localAddress);
                }
            }

            return SocketErrorCodes.SOCKET_OK;
        }

        /// <summary>
        /// Connects to the server at the specified address and port
        /// </summary>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes ConnectToServer()
        {
            string serverAddress;
            bool isHostName;

            SocketErrorCodes socketErrorCode = SocketErrorCodes.SOCKET_INVALID_STATE;

            m_bSocketTimedout = false;

            try
            {
                socketErrorCode = doPreConnectErrorChecking(out serverAddress, out isHostName);
                if (socketErrorCode != SocketErrorCodes.SOCKET_OK)
                {
                    return socketErrorCode;
                }

                if (InitialParametersClass.m_FirmwareVersionAsVersion >= minFirmwareVersionForCertificateAndKeyCalls)
                {
                    SetupCertificateAndKey();
                }

                if (isHostName)
                {
                    if (InitialParametersClass.m_FirmwareVersionAsVersion >=
                        minFirmwareVersionForHostNameVerification)
                    {
                        SetupRemoteHostName();
                    }
                }


                //the server certificate is verified
                bool skip = false;

                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Info("ConnectToServer: verifying server certificate\r\n");

                if (m_pTCPClientSocket.ConnectTcpSecureServerEx(IPAddress.Parse(serverAddress), m_iPortNumber, skip, false))
                {
                    m_eSocketStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                    CallSocketStatusChange();


                    m_iSocketConnectTime = CrestronEnvironment.GetLocalTime();
                    var e = m_pTCPClientSocket.TCPClientSecureSocket.Client.LocalEndPoint as IPEndPoint;
                    if (e != null)
                    {
                        LocalAddressOfClient = e.Address.ToString();
                        LocalPortNumberOfClient = e.Port;
                    }

                    if (InitialParametersClass.SystemSettings.KeepAliveEnabled)
                    {
                        m_pTCPClientSocket.TCPClientSecureSocket.Client.SetSocketOption(
                            System.Net.Sockets.SocketOptionLevel.Socket,
                            System.Net.Sockets.SocketOptionName.KeepAlive, true);
                    }

                    if (!m_bNagle)
                    {
                        m_pTCPClientSocket.TCPClientSecureSocket.Client.SetSocketOption(
                             System.Net.Sockets.SocketOptionLevel.Tcp,
                             System.Net.Sockets.SocketOptionName.NoDelay, true);
                    }


                    UpdateDSMemoryRegion(serverAddress, m_eSocketStatus);
                    socketErrorCode = SocketErrorCodes.SOCKET_OK;
                    return socketErrorCode;
                }
                m_pTCPClientSocket.Disconnect();
                socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                {
                    ErrorLog.Exception("ConnectToServer", e);
                }
            }
            finally
            {
                if (socketErrorCode != SocketErrorCodes.SOCKET_NOT_ALLOWED_IN_SECURE_MODE &&
                    socketErrorCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oClientConnectCriticalSection.Leave();
                }
            }
            return SocketErrorCodes.SOCKET_NOT_CONNECTED;
        }

        /// <summary>
        /// Invokes the socket status change handlers (if any exist)
        /// </summary>
        private void CallSocketStatusChange()
        {
            try
            {
                if (m_SocketStatusChangeHandlers != null)
                {
                    m_SocketStatusChangeHandlers(this, m_eSocketStatus);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }

        private void SetupCertificateAndKey()
        {
            if (fClientX509SystemCert != null)
            {
                m_pTCPClientSocket.m_fClientX509Cert = fClientX509SystemCert;

                if (fClientKeyASN1 != null)
                {
                    SetClientSocketClientKeyANS1(fClientKeyASN1);
                }
            }
        }

        private void SetClientSocketClientKeyANS1(byte[] clientKey)
        {
            m_pTCPClientSocket.m_ClientKeyASN1 = clientKey;
        }

        /// <summary>
        /// Sets up the TCP Client socket's remote hostname
        /// </summary>
        private void SetupRemoteHostName()
        {
            m_pTCPClientSocket.RemoteHostNameToVerify = m_sServerAddressToConnectTo;
        }
        #endregion //Connect/Disconnect Related Functions

        #region Async Function-related stuff
        /// <summary>
        /// Callback function to be invoked on connect completion(server socket). The Client's ConnectAsync 
        /// method shall invoke this function on completion of the connect
        /// </summary>
        /// <param name="ar">pointer to AsyncResult that contains the securetcpclient object</param>
        private static void TCPClientCallBackMethodExAsync(IAsyncResult ar)
        {
            AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient> asyncCheckerObj =
               ar.AsyncState as
               AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>;

            if (asyncCheckerObj == null)
                throw new InvalidOperationException("Missing Secure TCP client context.");


            var ownerSecureTcpClient = (SecureTCPClient)asyncCheckerObj.m_UDPTCPServerOrTCPClient;

            var tempSecureTCPClientConnection = asyncCheckerObj.m_ActualClient;

            try
            {
                tempSecureTCPClientConnection.TcpClient.Client.EndConnect(ar);

                if (ownerSecureTcpClient.m_pTCPClientSocket.EndConnectTcpSecureServerEx())
                {
                    //set the status to connected and log time of connect
                    ownerSecureTcpClient.m_eSocketStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                    ownerSecureTcpClient.CallSocketStatusChange();
                    ownerSecureTcpClient.m_iSocketConnectTime = CrestronEnvironment.GetLocalTime();

                    var e =
                        ownerSecureTcpClient.m_pTCPClientSocket.TCPClientSecureSocket.Client.LocalEndPoint as
                        IPEndPoint;
                    if (e != null)
                    {
                        ownerSecureTcpClient.LocalAddressOfClient = e.Address.ToString();
                        ownerSecureTcpClient.LocalPortNumberOfClient = e.Port;
                    }

                    ownerSecureTcpClient.UpdateDSMemoryRegion(asyncCheckerObj.m_sAddressToConnectTo,
                                                              ownerSecureTcpClient.m_eSocketStatus);

                    if (InitialParametersClass.SystemSettings.KeepAliveEnabled)
                    {
                        ownerSecureTcpClient.m_pTCPClientSocket.TCPClientSecureSocket.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                        System.Net.Sockets.SocketOptionName.KeepAlive, true);
                    }

                }
            }
            catch (Exception e)
            {

                if (!(e is ObjectDisposedException) && InitialParametersClass.IsShowExtraDevEnabled)
                {
                    Logger.Exception("Secure TCPClientCallBackMethodExAsync", e);
                }

                try
                {
                    ownerSecureTcpClient.DisconnectFromServerInternal();
                }
                catch (Exception exx)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        Logger.Exception("Secure TCPClientCallBackMethodExAsync - Disconnect", exx);
                    }
                }
            }
            finally
            {
                // Notify the user function (if there is one) that server has accepted a connection
                var s = asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
                if (s != null && ownerSecureTcpClient.m_iDisposeFlag != 1)
                {

                    if (s.GetType() == (typeof(SecureTCPClientConnectCallback)))
                    {
                        var callBack = (SecureTCPClientConnectCallback)asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
                        if (callBack != null)
                        {
                            callBack(ownerSecureTcpClient);
                        }
                    }
                    else if (s.GetType() == (typeof(SecureTCPClientConnectCallbackEx)))
                    {
                        var callBack = (SecureTCPClientConnectCallbackEx)asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
                        if (callBack != null)
                        {
                            callBack(ownerSecureTcpClient, asyncCheckerObj.m_userSpecifiedObject);
                        }
                    }
                    else
                    {
                        Logger.Error(string.Format("Secure TCP Client: Invalid connect callback type specified {0}. Not invoking callback ", s.GetType().ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Common function to handle the Asynchronous connects to the server
        /// </summary>
        /// <param name="callback">Call back function to be invoked on connection completion</param>
        /// <param name="usrObj">user defined object</param>
        /// <returns>Socket error code indicating status of operation</returns>
        private SocketErrorCodes InternalConnectToServerAsync(object callback, object usrObj)
        {
            string serverAddress;
            bool isHostName;

            SocketErrorCodes socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;

            m_bSocketTimedout = false;

            try
            {

                socketErrorCode = doPreConnectErrorChecking(out serverAddress, out isHostName);
                if (socketErrorCode != SocketErrorCodes.SOCKET_OK)
                {
                    return socketErrorCode;
                }

                if(fClientX509SystemCert != null)
                {
                    m_pTCPClientSocket.m_fClientX509Cert = fClientX509SystemCert;
                    if(fClientKeyASN1 != null)
                    {
                        m_pTCPClientSocket.m_ClientKeyASN1 = fClientKeyASN1;
                    }
                }

                if (isHostName)
                {
                    if (InitialParametersClass.m_FirmwareVersionAsVersion >=
                        minFirmwareVersionForHostNameVerification)
                    {
                        SetupRemoteHostName();
                    }
                }


                bool skip = false;

                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Info("ConnectToServerAsync: verify server certificate\r\n");


                var            remoteEndpoint = new IPEndPoint(IPAddress.Parse(serverAddress), m_iPortNumber);
                bool           startSuccess   = m_pTCPClientSocket.StartConnectTcpSecureServerEx(remoteEndpoint.Address, m_iPortNumber, skip, false);
                IAsyncResult   result;

                //Older firmware versions do not return a meaningful value here.
                if (InitialParametersClass.m_FirmwareVersionAsVersion < m_MinFirmwareForReturnValueCheck)
                    startSuccess = true;

                if (startSuccess)
                {


                    result =
                        m_pTCPClientSocket.TCPClientSecureSocket.TcpClient.Client.BeginConnect(remoteEndpoint,
                                                                                                 TCPClientCallBackMethodExAsync,
                                                                                                 new AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>
                                                                                                     (this, 0, 0, callback, serverAddress, usrObj, m_pTCPClientSocket.TCPClientSecureSocket, null));


                    // A synchronous completion returns SOCKET_NOT_CONNECTED here, as TCPClient's does. The
                    // callback still runs and sets the status from the connect's outcome.
                    if (result.CompletedSynchronously)
                    {
                        socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                    }
                    else
                    {
                        socketErrorCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
                    }
                }
                else
                {
                    m_pTCPClientSocket.Disconnect();
                    socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }

            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                {
                    ErrorLog.Exception("ConnectToServerAsync", e);
                }

                socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                if (socketErrorCode != SocketErrorCodes.SOCKET_CONNECTION_IN_PROGRESS)
                {
                    m_oClientConnectCriticalSection.Leave();
                }
            }
            return socketErrorCode;
        }
        /// <summary>
        /// Asynchronously connects to the server at the specified address and port.
        /// </summary>
        /// <param name="pCallBackFunction">Call back to be invoked when connect completes.</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes ConnectToServerAsync(SecureTCPClientConnectCallback pCallBackFunction)
        {
            return InternalConnectToServerAsync(pCallBackFunction, null);
        }

        /// <summary>
        /// Asynchronously connects to the server at the specified address and port.
        /// </summary>
        /// <param name="pCallBackFunction">Call back to be invoked when connection completes.</param>
        /// <param name="userSpecifiedObject">user object</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes ConnectToServerAsync(SecureTCPClientConnectCallbackEx pCallBackFunction, object userSpecifiedObject)
        {
            return InternalConnectToServerAsync(pCallBackFunction, userSpecifiedObject);
        }
        #endregion //Async Function-related stuff

        /// <summary>
        /// Internal helper function for disconnecting from the server
        /// </summary>
        private void DisconnectFromServerInternal()
        {
            LocalPortNumberOfClient = 0;
            LocalAddressOfClient = string.Empty;
            if (!m_bSocketTimedout)
            {
                m_pTCPClientSocket.Disconnect();
            }

            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            if (m_SocketTimeOutTimer != null)
            {
                m_SocketTimeOutTimer.Stop();
            }
            CallSocketStatusChange();
            UpdateDSMemoryRegion(null, m_eSocketStatus);

            if (m_pTCPClientSocket != null)
            {
                m_pTCPClientSocket.Disconnect();
            }
        }

        /// <summary>
        /// Disconnects from the server that it is currently connected to
        /// </summary>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes DisconnectFromServer()
        {
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }

            DisconnectFromServerInternal();

            return SocketErrorCodes.SOCKET_OK;
        }

        #region Receive Related Functions
        /// <summary>
        /// pReceiveCallback is invoked when the ReceiveDataAsync function is completed.
        /// </summary>
        /// <param name="iar">the Asyncresult object</param>
        private static void ReceiveDataAsyncCallback(IAsyncResult iar)
        {
            var asyncCheckerObj = iar.AsyncState as AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>;

            if (asyncCheckerObj == null)
                throw new InvalidOperationException("Missing Secure TCP client context.");

            var pOwnerClient = (SecureTCPClient)asyncCheckerObj.m_UDPTCPServerOrTCPClient;

            int bytesReceived = 0;
            try
            {
                CrestronSecureSockets.SecureNetworkStream sslStream = null;
                try
                {
                    if (pOwnerClient.m_iDisposeFlag != 1)
                    {
                        sslStream = asyncCheckerObj.m_ActualClient.GetStream();
                    }
                }
                catch (Exception ex)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Error("Unable to get Secure TCP Client stream: {0}", ex.ToString());
                    }
                    sslStream = null;
                }

                if (sslStream == null)
                {
                    bytesReceived = -1;
                }
                else
                {
                    bytesReceived = sslStream.EndRead(iar);
                }

                if (pOwnerClient.m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    ErrorLog.Error("ReceiveDataAsyncCallback. TCP Client is not valid \r\n");
                }

                if ((pOwnerClient.m_SocketTimeOutTimer != null) && (pOwnerClient.m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    pOwnerClient.m_SocketTimeOutTimer.Stop();
                }

            }
            catch (Exception e)
            {
                if ((pOwnerClient.m_SocketTimeOutTimer != null) && (pOwnerClient.m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    pOwnerClient.m_SocketTimeOutTimer.Stop();
                }
                if (!(e is ObjectDisposedException) && InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SecureTCPClient - ReceiveDataAsyncCallback", e);
                }
            }

            if (bytesReceived <= 0)
            {
                pOwnerClient.DisconnectFromServer();

            }


            var s = asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
            if (s != null)
            {

                if (s.GetType() == (typeof(SecureTCPClientReceiveCallback)))
                {
                    var callBack = (SecureTCPClientReceiveCallback)asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
                    if (callBack != null)
                    {
                        callBack(pOwnerClient, bytesReceived);
                    }
                }
                else if (s.GetType() == (typeof(SecureTCPClientReceiveCallbackEx)))
                {
                    var callBack = (SecureTCPClientReceiveCallbackEx)asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
                    if (callBack != null)
                    {
                        callBack(pOwnerClient, bytesReceived, asyncCheckerObj.m_userSpecifiedObject);
                    }
                }
                else
                {
                    Logger.Error(string.Format("TCP Client: Invalid receive callback type specified {0}. Not invoking callback ", s.GetType().ToString()));
                }
            }
        }

        /// <summary>
        /// Asynchronously receive data from the server. The received data will be stored in the incoming data buffer.
        /// </summary>
        /// <param name="pReceiveCallback">Function to be called when the receive operation completes</param>
        /// <param name="offset">Offset into incomingbuffer to start puting data at</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes ReceiveDataAsync(SecureTCPClientReceiveCallback pReceiveCallback, int offset)
        {
            var socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return socketErrorCode;
            }

            ClearBuffer(m_pIncomingDataPacket.Length);

            try
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }

                m_pTCPClientSocket.TCPClientSecureSocket.GetStream().BeginRead(
                        m_pIncomingDataPacket, offset, m_pIncomingDataPacket.Length - offset,
                        ReceiveDataAsyncCallback, new AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>(this, 0, 0, pReceiveCallback, string.Empty, null, m_pTCPClientSocket.TCPClientSecureSocket, m_pTCPClientSocket.GetNetworkStream));

                socketErrorCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            }
            catch (Exception e)
            {

                if (!(e is ThreadAbortException) && !(e is ThreadStateException) && !(e is System.IO.IOException) && !(e is ObjectDisposedException))
                {
                    ErrorLog.Exception("SecureTCPClient-ReceiveDataAsync", e);
                }

                socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                if (socketErrorCode == SocketErrorCodes.SOCKET_NOT_CONNECTED)
                {
                    if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    {
                        m_SocketTimeOutTimer.Stop();
                    }
                    DisconnectFromServer();
                }
            }
            return socketErrorCode;
        }

        /// <summary>
        /// Asynchronously receive data from the server. The received data will be stored in the incoming data buffer.
        /// </summary>
        /// <param name="pReceiveCallback">Function to be called when the receive operation completes</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes ReceiveDataAsync(SecureTCPClientReceiveCallback pReceiveCallback)
        {
            return ReceiveDataAsync(pReceiveCallback, 0);
        }

        /// <summary>
        /// Asynchronously receive data from the server. The received data will be stored in the incoming data buffer.
        /// </summary>
        /// <param name="pReceiveCallback">Function to be called when the receive operation completes</param>
        /// <param name="offset">Offset into incomingbuffer to start puting data at</param>
        /// <param name="userSpecifiedCallbackObject">user object used withe the receive callback</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes ReceiveDataAsync(SecureTCPClientReceiveCallbackEx pReceiveCallback, int offset, object userSpecifiedCallbackObject)
        {
            var socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return socketErrorCode;
            }

            ClearBuffer(m_pIncomingDataPacket.Length);

            try
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }

                m_pTCPClientSocket.TCPClientSecureSocket.GetStream().BeginRead(
                        m_pIncomingDataPacket, offset, m_pIncomingDataPacket.Length - offset,
                        ReceiveDataAsyncCallback, new AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>(this, 0, 0, pReceiveCallback, string.Empty, userSpecifiedCallbackObject, m_pTCPClientSocket.TCPClientSecureSocket, m_pTCPClientSocket.GetNetworkStream));

                socketErrorCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            }
            catch (Exception e)
            {

                if (!(e is ThreadAbortException) && !(e is ThreadStateException) && !(e is System.IO.IOException) && !(e is ObjectDisposedException))
                {
                    ErrorLog.Exception("SecureTCPClient-ReceiveDataAsync", e);
                }
                socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
            finally
            {
                if (socketErrorCode == SocketErrorCodes.SOCKET_NOT_CONNECTED)
                {
                    if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    {
                        m_SocketTimeOutTimer.Stop();
                    }
                    UpdateDSMemoryRegion(null, m_eSocketStatus);
                    DisconnectFromServer();
                }
            }
            return socketErrorCode;
        }

        /// <summary>
        /// Asynchronously receive data from the server. The received data will be stored in the incoming data buffer.
        /// </summary>
        /// <param name="pReceiveCallbackEx">Function to be called when the receive operation completes</param>
        /// <param name="userSpecifiedCallbackObject">user object used withe the receive callback</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes ReceiveDataAsync(SecureTCPClientReceiveCallbackEx pReceiveCallbackEx, object userSpecifiedCallbackObject)
        {
            return ReceiveDataAsync(pReceiveCallbackEx, 0, userSpecifiedCallbackObject);
        }


        /// <summary>
        /// Indicates whether there is some data available for reading from the incoming packet
        /// </summary>
        public bool DataAvailable
        {
            get
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return false;
                }
                try
                {
                    return m_pTCPClientSocket.TCPClientSecureSocket.GetStream().DataAvailable;
                }
                catch
                {
                }
                return false;
            }
        }
        /// <summary>
        /// Receive data from the server syncronously. This operation is blocking and 
        /// waits until data is received or the operation is killed due to socket timeout. 
        /// The data will be stored in the incoming buffer.
        /// </summary>
        /// <param name="offset">Specifies at what offset in the incoming buffer, the data should be received into</param>
        /// <returns>number of bytes received or -1 if not sucessful</returns>
        public int ReceiveData(int offset)
        {
            int numOfBytesReceived = 0;

            if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                return -1;
            }

            ClearBuffer(m_pIncomingDataPacket.Length);

            try
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }

                numOfBytesReceived = m_pTCPClientSocket.TCPClientSecureSocket.GetStream().Read(
                    m_pIncomingDataPacket, offset, m_pIncomingDataPacket.Length - offset);

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Stop();
                }
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException) && !(e is ThreadStateException) && !(e is System.IO.IOException) && !(e is ObjectDisposedException))
                {
                    ErrorLog.Exception("Client Rcv Data", e);
                }

            }
            finally
            {
                if (numOfBytesReceived <= 0)
                {
                    if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                    {
                        m_SocketTimeOutTimer.Stop();
                    }
                    UpdateDSMemoryRegion(null, m_eSocketStatus);
                    DisconnectFromServer();
                }
            }

            return numOfBytesReceived;
        }

        /// <summary>
        /// Receive data from the TCP socket server syncronously. This operation is blocking and 
        /// waits until data is received or the operation is killed due to socket timeout. 
        /// The data will be stored in the incoming buffer. The data will be received starting at 
        /// the first byte of the incoming buffer.
        /// </summary>
        /// <returns>number of bytes received or -1 if not sucessful</returns>
        public int ReceiveData()
        {
            return ReceiveData(0);
        }
        #endregion //Receive Related Functions

        #region Send Related Functions
        /// <summary>
        /// Sends the data in pBufferToSend, starting at the specified offset, to the server synchronously.
        /// </summary>
        /// <param name="pBufferToSend">Byte array of data to send</param>
        /// <param name="offset">Offset into the buffer to start sending the data from</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int offset, int numBytesToSend)
        {
            var socketErrorCode = SocketErrorCodes.SOCKET_OK;
            try
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }

                m_pTCPClientSocket.TCPClientSecureSocket.GetStream().Write(pBufferToSend, offset, numBytesToSend);

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Stop();
                }
            }
            catch (Exception e)
            {
                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Stop();
                }

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SendDataToServer", e);
                }

                socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;

                DisconnectFromServer();
            }

            return socketErrorCode;
        }

        /// <summary>
        /// Indicates whether the incoming data buffer may be cleared. Defaults to true.
        /// </summary>
        public bool ClearIncomingDataBuffer { get; set; }

        private void ClearBuffer(int lengthToClear)
        {
            if (ClearIncomingDataBuffer == false)
            {
                return;
            }
            // Bytes cleared for internal purposes only.
            for (int i = 0; i < lengthToClear && i < m_pIncomingDataPacket.Length; i++)
            {
                m_pIncomingDataPacket[i] = 0;
            }
        }

        /// <summary>
        /// Send all the data in pBufferToSend to the listening TCP server. The actual number of bytes sent is numBytesToSend.
        /// </summary>
        /// <param name="pBufferToSend">Byte array of data to send</param>
        /// <param name="numBytesToSend">Number of bytes to send</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes SendData(byte[] pBufferToSend, int numBytesToSend)
        {
            return SendData(pBufferToSend, 0, numBytesToSend);
        }

        /// <summary>
        /// Called when the send operation finishes uding SendDataAsync.
        /// </summary>
        /// <param name="asyncResult">AsyncResult object</param>
        private static void SendDataAsyncCallback(IAsyncResult asyncResult)
        {
            var asyncCheckerObj = asyncResult.AsyncState as AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>;

            if (asyncCheckerObj == null)
                throw new InvalidOperationException("Missing Secure TCP context.");

            var pOwnerClient = (SecureTCPClient)asyncCheckerObj.m_UDPTCPServerOrTCPClient;

            int bytesSent = 0;
            try
            {

                asyncCheckerObj.m_ActualClient.GetStream().EndWrite(asyncResult);

                if (pOwnerClient.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    if ((pOwnerClient.m_SocketTimeOutTimer != null) && (pOwnerClient.m_iSocketSendOrReceiveTimeOutInMs != 0))
                    {
                        pOwnerClient.m_SocketTimeOutTimer.Stop();
                    }
                    bytesSent = asyncCheckerObj.m_iNumBytesToSend;
                }
                else
                {
                    ErrorLog.Error("TCPClient-SendDataAsyncCallback. Client not connected to the server \r\n");
                }


            }
            catch (Exception e)
            {

                if ((pOwnerClient.m_SocketTimeOutTimer != null) && (pOwnerClient.m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    pOwnerClient.m_SocketTimeOutTimer.Stop();
                }

                if (!(e is ObjectDisposedException) && InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SecureTCPClient - SendDataAsyncCallback", e);
                }

                bytesSent = -1;

                pOwnerClient.DisconnectFromServer();
            }


            var s = asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
            if (s != null)
            {

                if (s.GetType() == (typeof(SecureTCPClientSendCallback)))
                {
                    var callBack = (SecureTCPClientSendCallback)asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
                    if (callBack != null)
                    {
                        callBack(pOwnerClient, bytesSent);
                    }
                }
                else if (s.GetType() == (typeof(SecureTCPClientSendCallbackEx)))
                {
                    var callBack = (SecureTCPClientSendCallbackEx)asyncCheckerObj.m_pSendOrReceiveFunctionCallback;
                    if (callBack != null)
                    {
                        callBack(pOwnerClient, bytesSent, asyncCheckerObj.m_userSpecifiedObject);
                    }
                }
                else
                {
                    Logger.Error(string.Format("Secure TCP Client: Invalid send callback type specified {0}. Not invoking callback ", s.GetType().ToString()));
                }
            }
        }

        /// <summary>
        /// Sends the specified data from the offset specified in the passed in buffer asynchronously
        /// </summary>
        /// <param name="pBufferToSend">Buffer holding the data to send</param>
        /// <param name="offset">Offset into the passed in buffer to start sending the data from</param>
        /// <param name="numBytesToSend">Actual number of bytes of data to send</param>
        /// <param name="pFunctionCallback">Function to be called when the send operation completes</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int offset, int numBytesToSend, SecureTCPClientSendCallback pFunctionCallback)
        {
            var socketErrorCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }

                m_pTCPClientSocket.TCPClientSecureSocket.GetStream().BeginWrite(
                        pBufferToSend, offset, numBytesToSend,
                        SendDataAsyncCallback, new AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>(this, numBytesToSend, 0, pFunctionCallback, String.Empty, null, m_pTCPClientSocket.TCPClientSecureSocket, m_pTCPClientSocket.GetNetworkStream));
            }
            catch (Exception e)
            {

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Stop();
                }

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SecureTCPClient-SendDataAsync", e);
                }

                socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                DisconnectFromServer();
            }
            return socketErrorCode;
        }

        /// <summary>
        /// Sends the specified data from the specified buffer asynchronously
        /// </summary>
        /// <param name="pBufferToSend">Buffer holding the data to send</param>
        /// <param name="numBytesToSend">Actual number of bytes of data to send</param>
        /// <param name="pFunctionCallback">Function to be called when the send operation completes</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SecureTCPClientSendCallback pFunctionCallback)
        {
            return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallback);
        }

        /// <summary>
        /// Sends the specified data from the offset specified in the passed in buffer asynchronously
        /// </summary>
        /// <param name="pBufferToSend">Buffer holding the data to send</param>
        /// <param name="offset">Offset into the passed in buffer to start sending the data from</param>
        /// <param name="numBytesToSend">Actual number of bytes of data to send</param>
        /// <param name="pFunctionCallbackWithUserSpecifiedObject">Function to be called when the send operation completes with user object</param>
        /// <param name="userSpecifiedObject">user object used withe the send callback</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int offset, int numBytesToSend, SecureTCPClientSendCallbackEx pFunctionCallbackWithUserSpecifiedObject, object userSpecifiedObject)
        {
            var socketErrorCode = SocketErrorCodes.SOCKET_OPERATION_PENDING;
            try
            {
                if (m_eSocketStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    return SocketErrorCodes.SOCKET_NOT_CONNECTED;
                }

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Reset(m_iSocketSendOrReceiveTimeOutInMs);
                }

                m_pTCPClientSocket.TCPClientSecureSocket.GetStream().BeginWrite(
                        pBufferToSend, offset, numBytesToSend,
                        SendDataAsyncCallback, new AsyncCallbackObject<CrestronSecureSockets.SecureTcpClient>(this, numBytesToSend, 0, pFunctionCallbackWithUserSpecifiedObject, String.Empty, userSpecifiedObject, m_pTCPClientSocket.TCPClientSecureSocket, m_pTCPClientSocket.GetNetworkStream));
            }
            catch (Exception e)
            {

                if ((m_SocketTimeOutTimer != null) && (m_iSocketSendOrReceiveTimeOutInMs != 0))
                {
                    m_SocketTimeOutTimer.Stop();
                }

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Exception("SecureTCPClient-SendDataAsync", e);
                }

                socketErrorCode = SocketErrorCodes.SOCKET_NOT_CONNECTED;
                DisconnectFromServer();
            }
            return socketErrorCode;
        }



        /// <summary>
        /// Sends the specified data from the specified buffer asynchronously
        /// </summary>
        /// <param name="pBufferToSend">Buffer holding the data to send</param>
        /// <param name="numBytesToSend">Actual number of bytes of data to send</param>
        /// <param name="pFunctionCallbackWithUserSpecifiedObject">Function to be called when the send operation completes with user object</param>
        /// <param name="userSpecifiedObject">user object used withe the send callback</param>
        /// <returns>Socket error code indicating status of operation</returns>
        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SecureTCPClientSendCallbackEx pFunctionCallbackWithUserSpecifiedObject, object userSpecifiedObject)
        {
            return SendDataAsync(pBufferToSend, 0, numBytesToSend, pFunctionCallbackWithUserSpecifiedObject, userSpecifiedObject);
        }

        #endregion //Send Related Functions

        #region Link Up/Down Related Functions
        /// <summary>
        /// Handles the link up event
        /// </summary>
        public void HandleLinkUp()
        {
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            CallSocketStatusChange();
        }

        /// <summary>
        /// Handles the link loss event
        /// </summary>
        public void HandleLinkLoss()
        {
            m_pTCPClientSocket.Disconnect();
            m_eSocketStatus = SocketStatus.SOCKET_STATUS_LINK_LOST;
            CallSocketStatusChange();
        }

        #endregion //Link Up/Down Related Functions


        /// <summary>
        /// Dispose method, to cleanup and/or unregister when the object is being disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose pattern for freeing the unmanaged resources, and
        /// dispose of it very gracefully.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref m_iDisposeFlag, 1) == 1)
            {
                return;
            }
            if (disposing)
            {
                DisconnectFromServer();
            }

            if (m_pTCPClientSocket != null)
            {
                m_pTCPClientSocket.Dispose();
            }

            if ((m_SocketTimeOutTimer != null) && (!m_SocketTimeOutTimer.Disposed))
            {
                m_SocketTimeOutTimer.Dispose();
                m_SocketTimeOutTimer = null;
            }
        }
    }
}
