/*
 * Wraps a native library for two-way web connections so managed code can open a session, exchange
 * framed messages and close it, either blocking or through callbacks. Public properties hold the
 * URL, port, encryption, proxy, keep-alive and header settings, and the private open wrappers pick
 * which native open entry point to call based on firmware version flags set in the constructor. A
 * successful open stores a native handle, and the Handle setter registers it in a static
 * handle-to-client map. The static receive and send callbacks use that map to route native events
 * back to the right instance, which raises the user's callbacks. After a connect, the resolved
 * server address decides which Ethernet adapter EthernetAdapter reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Security;
using Crestron.SimplSharp.Cryptography.X509Certificates;
using Crestron.Infrastructure;
using static Crestron.Infrastructure.EthernetCommandUtilityNativeInterface;
using Crestron.SimplSharp.CrestronSockets;

namespace Crestron.SimplSharp.CrestronWebSocketClient
{
	public class WebSocketClient : IDisposable
	{
		#region Delegates
        /// <summary>
        /// Fallback ports used by PortToUse when the URL gives no explicit non-default port and
        /// Port is unset: 443 when SSL is true, otherwise 80.
        /// </summary>
        public const Int32 WEBSOCKET_DEF_HTTP_PORT = 80;
        public const Int32 WEBSOCKET_DEF_SSL_SECURE_PORT = 443;

		/// <summary>
		/// Public callbacks raised from native events. The private native-facing callbacks below
		/// also carry the session handle; that handle is used to find the instance and is dropped
		/// before the user's delegate is called.
		/// </summary>
		public delegate Int32 WebSocketClientAsyncConnectCallback(WEBSOCKET_RESULT_CODES error);

        public delegate Int32 WebSocketClientAsyncDisconnectCallback(WEBSOCKET_RESULT_CODES error,Object obj);

		public delegate Int32 WebSocketClientAsyncReceiveCallback(Byte[] data, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_RESULT_CODES error);

		public delegate Int32 WebSocketClientAsyncSendCallback(WEBSOCKET_RESULT_CODES error);
		#endregion

		#region Structures, Constants and Enumerations
		/// <summary>
		/// Close status codes sent to the peer when a session ends, using the standard WebSocket
		/// close-frame values. Only WEBSOCKET_NORMAL_CLOSE is used by the disconnect paths here.
		/// </summary>
		public enum WEBSOCKET_CLOSE_REASONS :int
		{
			WEBSOCKET_NORMAL_CLOSE 								= 1000,
			WEBSOCKET_CLOSING_SERVER_OR_BORWSER_GOINGAWAY 		= 1001,
			WEBSOCKET_CLOSING_PROTOCOL_ERROR 					= 1002,
			WEBSOCKET_CLOSING_ON_INVALID_DATA 					= 1003,
			WEBSOCKET_CLOSING_FUTURE							= 1004,
			WEBSOCKET_CLOSING_NOSTATUS_CODE_PRESENT				= 1005,
			WEBSOCKET_CLOSING_ABNORMAL_CONNECTION_CLOSING		= 1006,
			WEBSOCKET_CLOSING_INCONSISTENT_MESSAGE_RCVED		= 1007,
			WEBSOCKET_CLOSING_MSG_RCVED_VIOLATING_POLICY		= 1008,
			WEBSOCKET_CLOSING_BIG_MSG_RCVED						= 1009,
			WEBSOCKET_CLOSING_PROPER_EXTENSION_REPLY_NOT_RCVED	= 1010,
			WEBSOCKET_CLOSING_ENCOUNTERED_UNEXPECTED_CONDITION  = 1011,
			WEBSOCKET_CLOSING_TLS_HANDSHAKE_ERROR				= 1015
		}

		/// <summary>
		/// Frame opcodes for received and sent frames, matching the WebSocket opcode numbers. Send
		/// casts the chosen value straight to UInt32 for the native write, and Receive casts the
		/// native opcode word back to this type.
		/// </summary>
		public enum WEBSOCKET_PACKET_TYPES :int
		{
			LWS_WS_OPCODE_07__CONTINUATION = 0x0,		/* pkt is continuation of last partial pkt */
	        LWS_WS_OPCODE_07__TEXT_FRAME = 0x1,		/* pkt rcvd or to be sent is string */
	        LWS_WS_OPCODE_07__BINARY_FRAME = 0x2,		/* pkt rcvd or to be sent is binary */
	        LWS_WS_OPCODE_07__NOSPEC__MUX = 0x7,		/* we dumped mux use, it would seem */
	        LWS_WS_OPCODE_07__CLOSE = 0x8,			/* close connection peremptorily */
	        LWS_WS_OPCODE_07__PING = 0x9,				/* request pong */
	        LWS_WS_OPCODE_07__PONG = 0xa			/* pkt is reply to ping */
		}

		/// <summary>
		/// Result codes shared by native and managed calls. The code tests their sign: negative
		/// values are errors, 0 is success, and positive values mean pending or already connected.
		/// Native calls that return other positive numbers are usually folded into
		/// WEBSOCKET_CLIENT_SUCCESS by the wrappers.
		/// </summary>
		public enum WEBSOCKET_RESULT_CODES :int
		{
			WEBSOCKET_CLIENT_ALREADY_CONNECTED = 2,
			WEBSOCKET_CLIENT_PENDING = 1,
			WEBSOCKET_CLIENT_SUCCESS = 0,
			WEBSOCKET_CLIENT_ERROR = -1,
			WEBSOCKET_CLIENT_READ_BUFFER_SIZE_INVALID = -2,
			WEBSOCKET_CLIENT_INVALID_POINTER = -3,
			WEBSOCKET_CLIENT_MEMORY_ALLOC_ERROR = -4,
			WEBSOCKET_CLIENT_INVALID_IPADDR = -5,
			WEBSOCKET_CLIENT_INVALID_PATH = -6,
			WEBSOCKET_CLIENT_INVALID_HOSTNAME = -7,
			WEBSOCKET_CLIENT_INVALID_URL = -8,
			WEBSOCKET_CLIENT_INSUFFICIENT_BUFFER = -9,
			WEBSOCKET_CLIENT_HOSTNAME_LOOKUP_BY_IPADDR_FAILED = -10,
			WEBSOCKET_CLIENT_IPADDR_LOOKUP_BY_HOSTNAME_FAILED = -11,
			WEBSOCKET_CLIENT_IPADDR_FAMILY_NOT_SUPPORTED = -12,
			WEBSOCKET_CLIENT_INVALID_HOSTNAME_AND_IPADDR = -13,
			WEBSOCKET_CLIENT_INVALID_PROXY_IPADDR = -14,
			WEBSOCKET_CLIENT_PROXY_HOSTNAME_LOOKUP_BY_IPADDR_FAILED = -15,
			WEBSOCKET_CLIENT_PROXY_IPADDR_LOOKUP_BY_HOSTNAME_FAILED = -16,
			WEBSOCKET_CLIENT_SOCKET_CREATION_FAILED = -17,
			WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED = -18,
			WEBSOCKET_CLIENT_TCP_SOCKET_SEND_ERROR = -19,
			WEBSOCKET_CLIENT_SSL_RECEIVE_ERROR = -20,
			WEBSOCKET_CLIENT_SOCKET_RECEIVE_ERROR = -21,
			WEBSOCKET_CLIENT_SSL_LIBRARY_INIT_FAILED = -22,
			WEBSOCKET_CLIENT_SSL_CONTEXT_ALLOC_FAILED = -23,
			WEBSOCKET_CLIENT_SSL_OPTION_SETTING_FAILED = -24,
			WEBSOCKET_CLIENT_SERVER_CERTIFICATE_FAILED = -25,
			WEBSOCKET_CLIENT_SSL_CONNECTION_FAILED = -26,
			WEBSOCKET_CLIENT_SSL_SOCKET_SEND_ERROR = -27,
			WEBSOCKET_CLIENT_HTTP_HANDSHAKE_TOKEN_ERROR = -28,
			WEBSOCKET_CLIENT_HTTP_HANDSHAKE_SECURITY_KEY_ERROR = -29,
			WEBSOCKET_CLIENT_HTTP_HANDSHAKE_RESPONSE_ERROR = -30,
			WEBSOCKET_CLIENT_LINKLIST_INSERT_FAILED = -31,
			WEBSOCKET_CLIENT_LINKLIST_OBTAIN_HANDLE_FAILED = -32,
			WEBSOCKET_CLIENT_ASYNC_READ_CB_ALREADY_SET = -33,
			WEBSOCKET_CLIENT_SOCKET_SELECT_ERROR = -34,
			WEBSOCKET_CLIENT_ASYNC_WRITE_BUSY_SENDING = -35,
			WEBSOCKET_CLIENT_INVALID_HANDLE = -36,
			WEBSOCKET_CLIENT_INVALID_PACKET_CTLFLAG = -37,
			WEBSOCKET_CLIENT_INVALID_PACKET_OPCODE_CTLFLAG = -38,
		    WEBSOCKET_CLIENT_CLOSE_IN_PROGRESS = -39
		}

		/// <summary>
		/// Marks where a sent piece sits in a message split across several writes: BEGIN for the
		/// first piece, MIDDLE for any middle pieces, END for the last. The three-argument Send and
		/// SendAsync always pass END.
		/// </summary>
		public enum WEBSOCKET_PACKET_SEGMENT_CONTROL :int
		{
		    WEBSOCKET_CLIENT_PACKET_BEGIN = 0x00,
		    WEBSOCKET_CLIENT_PACKET_MIDDLE = 0x01,
		    WEBSOCKET_CLIENT_PACKET_END = 0x02
		}

		/// <summary>
		/// Native-facing callback signatures. The handle argument is what lets the static receive
		/// and send callbacks look up the owning instance in _webSockets.
		/// </summary>
		private delegate Int32 WebSocketClientConnectCallback(UInt32 handle, WEBSOCKET_RESULT_CODES error);

		private delegate Int32 WebSocketClientReceiveCallback(UInt32 handle, IntPtr data, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_RESULT_CODES error);

		private delegate Int32 WebSocketClientSendCallback(UInt32 handle, WEBSOCKET_RESULT_CODES error);

		
		#endregion

		#region Native DLL Imports

		/*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSession")]
		private static extern Int32 WebSocketClientOpenSession(UInt32 port, 
															  [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
															  Boolean ssl_support,
															  Boolean verifyservercert,
															  [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
															  UInt32 ProxyPort,
															  [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
															  [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
															  IntPtr pHandle);

		/*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionWithHost")]
		private static extern Int32 WebSocketClientOpenSessionWithHost(	UInt32 port, 
																        [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
                                                                        [In, MarshalAs(UnmanagedType.LPWStr)] String Host,
																        Boolean ssl_support,
																        Boolean verifyservercert,
																        [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
																        UInt32 ProxyPort,
																        [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
																        [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
																        IntPtr pHandle);

        /*
         * Start or Open the SSL/TLS Client Socket connection to the server
         */
        [DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionWithHostAndKeepAlive")]
        private static extern Int32 WebSocketClientOpenSessionWithHostAndKeepAlive( UInt32 port, 
                                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
                                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String Host,
                                                                                    Boolean ssl_support,
                                                                                    Boolean verifyservercert,
                                                                                    Boolean keepalive,
                                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
                                                                                    UInt32 ProxyPort,
                                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
                                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
                                                                                    IntPtr pHandle);

		/*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionEx")]
		private static extern Int32 WebSocketClientOpenSessionEx(	UInt32 port, 
																	[In, MarshalAs(UnmanagedType.LPWStr)] String URL,
																	Boolean ssl_support,
																	Boolean verifyservercert,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
																	UInt32 ProxyPort,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
																	IntPtr pHandle,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String Origin,
																   	[In, MarshalAs(UnmanagedType.LPWStr)] String Protocol,
																   	[In, MarshalAs(UnmanagedType.LPWStr)] String AddOnHeader);

		/*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionExWithHost")]
		private static extern Int32 WebSocketClientOpenSessionExWithHost(	UInt32 port, 
																	[In, MarshalAs(UnmanagedType.LPWStr)] String URL,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String Host,
																	Boolean ssl_support,
																	Boolean verifyservercert,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
																	UInt32 ProxyPort,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
																	IntPtr pHandle,
																	[In, MarshalAs(UnmanagedType.LPWStr)] String Origin,
																   	[In, MarshalAs(UnmanagedType.LPWStr)] String Protocol,
																   	[In, MarshalAs(UnmanagedType.LPWStr)] String AddOnHeader);

        /*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
        [DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionExWithHostAndKeepAlive")]
        private static extern Int32 WebSocketClientOpenSessionExWithHostAndKeepAlive(UInt32 port, 
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String Host,
                                                                                     Boolean ssl_support,
                                                                                     Boolean verifyservercert,
                                                                                     Boolean keepalive,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
                                                                                     UInt32 ProxyPort,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
                                                                                     IntPtr pHandle,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String Origin,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String Protocol,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String AddOnHeader);

        
		/*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionAsync")]
		private static extern Int32 WebSocketClientOpenSessionAsync(UInt32 port, 
																   [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
																   Boolean ssl_support,
																   Boolean verifyservercert,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
																   UInt32 ProxyPort,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
																   [MarshalAs(UnmanagedType.FunctionPtr)] WebSocketClientConnectCallback pCallBack);

		/*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionAsyncWithHost")]
		private static extern Int32 WebSocketClientOpenSessionAsyncWithHost( UInt32 port, 
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String Host,
                                                                    Boolean ssl_support,
                                                                    Boolean verifyservercert,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
                                                                    UInt32 ProxyPort,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
																    [MarshalAs(UnmanagedType.FunctionPtr)] WebSocketClientConnectCallback pCallBack);

        /*
         * Start or Open the SSL/TLS Client Socket connection to the server
         */
        [DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionAsyncWithHostAndKeepAlive")]
        private static extern Int32 WebSocketClientOpenSessionAsyncWithHostAndKeepAlive(UInt32 port, 
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String Host,
                                                                                     Boolean ssl_support,
                                                                                     Boolean verifyservercert,
                                                                                     Boolean keepalive,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
                                                                                     UInt32 ProxyPort,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
                                                                                     [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
                                                                                     [MarshalAs(UnmanagedType.FunctionPtr)] WebSocketClientConnectCallback pCallBack);

        /*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionAsyncEx")]
		private static extern Int32 WebSocketClientOpenSessionAsyncEx(UInt32 port, 
																   [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
																   Boolean ssl_support,
																   Boolean verifyservercert,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
																   UInt32 ProxyPort,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
																   [MarshalAs(UnmanagedType.FunctionPtr)] WebSocketClientConnectCallback pCallBack,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String Origin,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String Protocol,
																   [In, MarshalAs(UnmanagedType.LPWStr)] String AddOnHeader);

		/*
		 * Start or Open the SSL/TLS Client Socket connection to the server
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionAsyncExWithHost")]
		private static extern Int32 WebSocketClientOpenSessionAsyncExWithHost(  UInt32 port, 
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String Host,
                                                                    Boolean ssl_support,
                                                                    Boolean verifyservercert,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
                                                                    UInt32 ProxyPort,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
                                                                    [MarshalAs(UnmanagedType.FunctionPtr)] WebSocketClientConnectCallback pCallBack,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String Origin,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String Protocol,
                                                                    [In, MarshalAs(UnmanagedType.LPWStr)] String AddOnHeader);

        /*
         * Start or Open the SSL/TLS Client Socket connection to the server
         */
        [DllImport("websocketclient", EntryPoint = "WebSocketClientOpenSessionAsyncExWithHostAndKeepAlive")]
        private static extern Int32 WebSocketClientOpenSessionAsyncExWithHostAndKeepAlive(  UInt32 port, 
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String URL,
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String Host,
                                                                                            Boolean ssl_support,
                                                                                            Boolean verifyservercert,
                                                                                            Boolean keepalive,
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyIpAddr,
                                                                                            UInt32 ProxyPort,
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyUserName,
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String ProxyPassword,
                                                                                            [MarshalAs(UnmanagedType.FunctionPtr)] WebSocketClientConnectCallback pCallBack,
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String Origin,
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String Protocol,
                                                                                            [In, MarshalAs(UnmanagedType.LPWStr)] String AddOnHeader);

		/*
		 * Read data from connection
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientRead")]
		private static extern Int32 WebSocketClientRead(UInt32 handle, IntPtr pRdData, UInt32 RdDataMaxLen, IntPtr pPacketLen, IntPtr pOpcode, Boolean blocking);

		/*
		 * Read data from connection asynchronously
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientReadAsync")]
		private static extern Int32 WebSocketClientReadAsync(UInt32 handle, [MarshalAs(UnmanagedType.FunctionPtr)] WebSocketClientReceiveCallback pReadCallBack);

		/*
		 * Write data to connection
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientWrite")]
		private static extern Int32 WebSocketClientWrite(UInt32 handle, IntPtr pWrtData, UInt32 WrtDataLen, UInt32 pOpcode);

		/*
		 * Write data to connection
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientWriteSegment")]
		private static extern Int32 WebSocketClientWriteSegment(UInt32 handle, IntPtr pWrtData, UInt32 WrtDataLen, UInt32 pOpcode, WEBSOCKET_PACKET_SEGMENT_CONTROL Segment);

		/*
		 * Write data to connection asynchronously
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientWriteAsync")]
		private static extern Int32 WebSocketClientWriteAsync(UInt32 handle, 
															 IntPtr pWrtData, 
															 UInt32 WrtDataLen,
															 UInt32 pOpcode,
															 [MarshalAs(UnmanagedType.FunctionPtr)]WebSocketClientSendCallback pWriteCallBack);

		/*
		 * Write data to connection asynchronously
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientWriteAsyncSegment")]
		private static extern Int32 WebSocketClientWriteAsyncSegment(
															  UInt32 handle, 
															  IntPtr pWrtData, 
															  UInt32 WrtDataLen,
															  UInt32 pOpcode,
															  [MarshalAs(UnmanagedType.FunctionPtr)]WebSocketClientSendCallback pWriteCallBack,
															  WEBSOCKET_PACKET_SEGMENT_CONTROL Segment);
		/*
		 * Close Session
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientCloseSession")]
		private static extern Int32 WebSocketClientCloseSession(UInt32 handle, UInt32 ClosingReason);

		/*
		 * Set Client SSL/TLS Certificate
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientSetCert")]
		private static extern Int32 WebSocketClientSetCert(UInt32 handle, IntPtr pRdData, UInt32 RdDataMaxLen);

		/*
		 * Clear Client SSL/TLS Certificate
		 */
		[DllImport("websocketclient", EntryPoint = "WebSocketClientClearCert")]
		private static extern Int32 WebSocketClientClearCert(UInt32 handle);

		#endregion

        /// <summary>
        /// Only stores the certificate in fClientX509Cert; nothing in this method passes it to the
        /// native layer.
        /// </summary>
        public void SetClientCertificate(X509Certificate cert)
        {
            fClientX509Cert = cert;
        }

		#region Private Members
		/// <summary>
		/// True from a successful ConnectAsync or ConnectAsyncEx call until ConnectAsyncCB runs.
		/// While it is set, a second async connect is refused, and Dispose keeps the
		/// connect-callback GCHandle allocated.
		/// </summary>
		private Boolean Connectpending { get; set; }
		private UInt32 PortToUse
        {
            get
            {
                if (urlUsesDefaultPort)
                {
                    if (_Port.HasValue)
                    {
                        return _Port.Value;
                    }

                    if (this.SSL)
                    {
                        return WEBSOCKET_DEF_SSL_SECURE_PORT;
                    }

                    return WEBSOCKET_DEF_HTTP_PORT;
                }

                if(_URL != null)
                {
                    return (UInt32)_URL.Port;
                }
                return 0;
            }
        }
		// ReSharper disable once InconsistentNaming
        private bool disposed;
        private Thread oDisconnectThread;
        const Int32 WEBSOCKET_CLIENT_HANDLE_INVALID = -1;
        /// <summary>
        /// The unchecked cast turns -1 into 4294967295 (0xFFFFFFFF). This is the "no session" value
        /// stored in Handle, and it is never put in the lookup map.
        /// </summary>
        private const UInt32 INVALID_HANDLE = unchecked((UInt32)WEBSOCKET_CLIENT_HANDLE_INVALID);
		/// <summary>
		/// Set once in the constructor by comparing the running firmware version with the
		/// thresholds below. They decide which native open entry points the private wrappers call.
		/// All three flags are forced true when running on Mono or desktop .NET.
		/// </summary>
		private bool bminOpenSessionWithHostFirmware;
        private bool bminOpenSessionWithKeepAliveFirmware;
		private bool bminFirmwareWithMissingOpenSessionBug;
        /// <summary>
        /// Caller-supplied object stored by DisconnectAsync and passed back to DisconnectCallBack
        /// when the background close finishes.
        /// </summary>
        private object disconnectUsersObject = null;
        /// <summary>
        /// Minimum firmware versions for the newer native entry points. System.Version parses each
        /// string into numeric parts, so the comparisons in the constructor are numeric, part by
        /// part.
        /// </summary>
        private System.Version minOpenSessionWithHostFirmware = new System.Version("1.501.0034");
        private System.Version minOpenSessionWithKeepAliveFirmware = new System.Version("1.501.0034");
        private System.Version minFirmwareWithMissingOpenSessionBug = new System.Version("1.502.0017");
        #endregion

		#region Public Properties
		/// <summary>
		/// Optional port override, used by PortToUse only when the URL itself has no port or its
		/// scheme's default port.
		/// </summary>
		public UInt32? Port 
        { 
            get
            {
                return _Port;
            }
            set
            {
                _Port = value;
            }
        }
		public Boolean SSL { get; set; }
		public Boolean VerifyServerCertificate { get; set; }
		public Boolean KeepAlive { get; set; }
		public String URL 
        {
            get
            {
                if (_URL != null)
                {
                    return string.Format("{0}{1}{2}", _URL.GetLeftPart(UriPartial.Scheme), _URL.DnsSafeHost, _URL.PathAndQuery);
                }
                return null;
            }
            set
            {
                // Null clears both the parsed URI and the port flag, so PortToUse falls back to
                // returning 0.
                if (value == null)
                {
                    _URL = null;
                    urlUsesDefaultPort = false;
                    return;
                }

                // Only absolute URIs are accepted. A relative or malformed string throws
                // ArgumentException, and _URL ends up null from the failed TryCreate.
                if (!Uri.TryCreate(value, UriKind.Absolute, out _URL))
                {
                    throw new ArgumentException("Invalid URL value.", "value");
                }

                // Records whether the URL leaves the port open: either no port could be determined
                // (-1) or the port is the scheme's default. PortToUse then uses Port or the
                // SSL-based default instead of the URL's port.
                urlUsesDefaultPort = _URL.Port == -1 || _URL.IsDefaultPort;
            }
        }
		public String Host { get; set; }
		public UInt32 ProxyPort { get; set; }
		public String ProxyIpAddr { get; set; }
        public String ProxyUsername { get; set; }
        public String ProxyPassword { get; set; }
        public String Protocol { get; set; }
        /// <summary>
        /// Null, empty, "null" and "NULL" are stored as given without validation. Any other value
        /// must be a well-formed relative or absolute URI string, or ArgumentException is thrown
        /// and the old value is kept.
        /// </summary>
        public String Origin
        {
            get
            {
                return _Origin;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value == "null" || value == "NULL")
                {
                    _Origin = value;
                    return;
                }

                if (!Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
                {
                    throw new ArgumentException("Invalid Origin value.", "value");
                }

                _Origin = value;
            }
        }
		/// <summary>
		/// Extra handshake header text passed to the Ex open calls. ConnectEx and ConnectAsyncEx
		/// strip trailing CR and LF characters from it and write the result back here.
		/// </summary>
		public String AddOnHeader { get; set; }

		public WebSocketClientAsyncConnectCallback ConnectionCallBack { get; set; }

        public WebSocketClientAsyncDisconnectCallback DisconnectCallBack { get; set; }

        public WebSocketClientAsyncReceiveCallback ReceiveCallBack { get; set; }

        public WebSocketClientAsyncSendCallback SendCallBack { get; set; }

        /// <summary>
        /// Every change to the handle keeps the static _webSockets map in step under
        /// _webSocketLookupLock. The old handle is removed, and the new one is added unless it is
        /// INVALID_HANDLE. Only registered handles get their native receive and send events routed
        /// to this instance. Exceptions, such as Add failing on a key that is already present, are
        /// swallowed and logged only when extra developer output is on. The lock is left only if it
        /// has not been disposed.
        /// </summary>
        private UInt32 Handle
        {
            get
            {
                return _handle;
            }
            set
            {
                try
                {
                    _webSocketLookupLock.Enter();
                    if (_handle != INVALID_HANDLE)
                    {
                        _webSockets.Remove(_handle);
                    }
                    _handle = value;
                    if (_handle != INVALID_HANDLE)
                    {
                        _webSockets.Add(_handle, this);
                    }
                }
                catch (Exception exception)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled && !(exception is ObjectDisposedException))
                    {
                        Logger.Exception("Handle", exception);
                    }
                }
                finally
                {
                    if (!_webSocketLookupLock.Disposed)
                    {
                        _webSocketLookupLock.Leave();
                    }
                }
            }
        }
        /// <summary>
        /// Set true by a successful Connect, ConnectEx or ConnectAsyncCB. Cleared by Disconnect,
        /// the background disconnect, a receive socket error or any negative send result.
        /// </summary>
        public Boolean Connected { get; private set; }
        #endregion

		#region Public Constructors
		/// <summary>
		/// Assigning INVALID_HANDLE through the Handle setter registers nothing in the map.
		/// VerifyServerCertificate and KeepAlive default to true, and Port defaults to null so
		/// PortToUse uses the URL or scheme defaults.
		/// </summary>
		public WebSocketClient()
		{
			Connected = false;
			Handle = INVALID_HANDLE;
			Connectpending = false;
			Port = null;
			SSL = false;
			VerifyServerCertificate = true;
			_URL = null;
			ProxyPort = 0;
			KeepAlive = true;
			// The connect delegate is per instance because ConnectAsyncCB must set this object's
			// state. The GCHandle holds it so the collector does not reclaim it while native code
			// may still call it. The handle is freed in Dispose, ConnectAsyncCB or the finalizer.
			pWebSocketConnectAsyncCB = new WebSocketClientConnectCallback(ConnectAsyncCB);
			gch_WebSocketConnectAsyncCallBack = GCHandle.Alloc(pWebSocketConnectAsyncCB, GCHandleType.Normal);
			m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
			if (InitialParametersClass.IsRunningOnMonoOrDotNet())
			{
				bminOpenSessionWithHostFirmware = true;
                bminOpenSessionWithKeepAliveFirmware = true;
				bminFirmwareWithMissingOpenSessionBug = true;
			}
			else
			{
				// Each flag is true only when the running firmware version is at or above its
				// threshold. For example, firmware 1.501.0034 enables the host and keep-alive open
				// calls but leaves bminFirmwareWithMissingOpenSessionBug false, because that flag
				// needs 1.502.0017.
				if (InitialParametersClass.m_FirmwareVersionAsVersion >= minOpenSessionWithHostFirmware)
				{
				    bminOpenSessionWithHostFirmware = true;
				}
                else
                {
                    bminOpenSessionWithHostFirmware = false;
                }
                if (InitialParametersClass.m_FirmwareVersionAsVersion >= minOpenSessionWithKeepAliveFirmware)
                {
                    bminOpenSessionWithKeepAliveFirmware = true;
                }
                else
                {
                    bminOpenSessionWithKeepAliveFirmware = false;
                }
                if (InitialParametersClass.m_FirmwareVersionAsVersion >= minFirmwareWithMissingOpenSessionBug)
				{
					bminFirmwareWithMissingOpenSessionBug = true;
				}
				else
				{
					bminFirmwareWithMissingOpenSessionBug = false;
				}
			}
        }

		/// <summary>
		/// Runs the non-disposing cleanup, which still calls Disconnect, and then frees the
		/// connect-callback handle if it is still allocated. Dispose(false) never frees that handle
		/// itself.
		/// </summary>
		~WebSocketClient()
		{
			Dispose(false);

			if (gch_WebSocketConnectAsyncCallBack.IsAllocated)
			{
				gch_WebSocketConnectAsyncCallBack.Free();
			}
		}
		#endregion

		#region Connect Methods
		/// <summary>
		/// Opens a session, blocking, with the basic native open call (no origin, protocol or
		/// add-on header). It returns WEBSOCKET_CLIENT_ALREADY_CONNECTED without any native call
		/// when Connected is already true. It throws when disposed or when URL is unset, wrapping
		/// any failure in a new Exception that carries only the message.
		/// </summary>
		public WEBSOCKET_RESULT_CODES Connect()
		{
			var result = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
			String LocalInterface = null;
			var stringBuilder = new StringBuilder();

			if (disposed)
			{
				throw new ObjectDisposedException("WebSocketClient");
			}

			try
			{
				if (!Connected)
				{
					result = _WebSocketClientOpenSession();
					// Native opens may return a positive value on success, so any positive result
					// becomes WEBSOCKET_CLIENT_SUCCESS. Pending (1) and already connected (2) are
					// also positive, so they are folded into success too.
					result = ((Int32)result) > 0 ? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS : result;
					if (result != WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
					{
						m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
					}
					else
					{
						Connected = true;

						// Resolves the URL's host to an address and picks the local adapter that
						// would reach it, which EthernetAdapter then reports. If resolution fails
						// the adapter stays unknown, but Connected remains true.
						if (URL != null)
						{
							if (InitialParametersClass.ResolveHostName(_URL.DnsSafeHost, ref stringBuilder))
							{
								m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(stringBuilder.ToString(), out LocalInterface);
							}
							else
							{
							    m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
							}
						}
					}
				}
				else
				{
					result = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ALREADY_CONNECTED;
				}

			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client connect: Exception Thrown = (" + ex.Message + ")");
			}

			return result;
		}

        /// <summary>
        /// Same flow as Connect, but it passes Origin, Protocol and AddOnHeader through the Ex
        /// native open calls.
        /// </summary>
        public WEBSOCKET_RESULT_CODES ConnectEx()
        {
            var result = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
            String LocalInterface = null;
            var stringBuilder = new StringBuilder();

            if (disposed)
            {
                throw new ObjectDisposedException("WebSocketClient");
            }

            try
            {
                if (!Connected)
                {
                    if (!string.IsNullOrEmpty(AddOnHeader))
                    {
                        // Trailing line breaks are removed before the native call, and the
                        // property is overwritten. For example, "X-Key: 1\r\n" becomes "X-Key: 1",
                        // and repeated calls leave it unchanged.
                        AddOnHeader = AddOnHeader.TrimEnd(new[] { '\r', '\n' });
                    }

                    result = _WebSocketClientOpenSessionEx();
                    result = ((Int32)result) > 0 ? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS : result;
                    if (result != WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
                    {
                        m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
                    }
                    else
                    {
                        Connected = true;

                        if (URL != null)
                        {
                            if (InitialParametersClass.ResolveHostName(_URL.DnsSafeHost, ref stringBuilder))
                            {
                                m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(stringBuilder.ToString(), out LocalInterface);
                            }
                            else
                            {
                                m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
                            }
                        }
                    }
                }
                else
                {
                    result = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ALREADY_CONNECTED;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Websocket client connectex: Exception Thrown = (" + ex.Message + ")");
            }

            return result;
        }

        /// <summary>
        /// Starts a background open and returns immediately. WEBSOCKET_CLIENT_PENDING means the
        /// native call accepted the request and ConnectAsyncCB will report the outcome. If the
        /// native call returns a negative code it is returned as is and Connectpending stays false.
        /// </summary>
        public WEBSOCKET_RESULT_CODES ConnectAsync()
        {
            WEBSOCKET_RESULT_CODES retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;

            if (disposed)
            {
                throw new ObjectDisposedException("WebSocketClient");
            }

            try
            {
                // A connect already in flight is refused with the same ALREADY_CONNECTED code as a
                // live session, so a caller cannot tell the two apart from the return value.
                if (!Connected && !Connectpending )
                {
                    Connectpending = true;
                    retResult = _WebSocketClientOpenSessionAsync();

                    // Connectpending is set first, as the callback may run before the native call
                    // returns. Only an exact 0 becomes PENDING. A positive native return is passed
                    // back unchanged and clears Connectpending.
                    if (retResult == WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
                    {
                        retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
                    }
                    else
                    {
                        Connectpending = false;
                    }
                }
                else
                {
                    retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ALREADY_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                Connectpending = false;
                throw new Exception("Websocket async client connect: Exception Thrown = (" + ex.Message + ")");
            }
            return retResult;
        }

        /// <summary>
        /// Background counterpart of ConnectEx. It trims AddOnHeader the same way and opens through
        /// the Ex async entry points with Origin, Protocol and AddOnHeader.
        /// </summary>
        public WEBSOCKET_RESULT_CODES ConnectAsyncEx()
        {
            WEBSOCKET_RESULT_CODES retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;

            if (disposed)
            {
                throw new ObjectDisposedException("WebSocketClient");
            }

            try
            {
                if (!Connected && !Connectpending)
                {
                    if (!string.IsNullOrEmpty(AddOnHeader))
                    {
                        AddOnHeader = AddOnHeader.TrimEnd(new[] { '\r', '\n' });
                    }

                    Connectpending = true;
                    retResult = _WebSocketClientOpenSessionAsyncEx();

                    if (retResult == WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
                    {
                        retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
                    }
                    else
                    {
                        Connectpending = false;
                    }
                }
                else
                {
                    retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ALREADY_CONNECTED;
                }
            }
            catch (Exception ex)
            {
                Connectpending = false;
                throw new Exception("Websocket async client connect: Exception Thrown = (" + ex.Message + ")");
            }
            return retResult;
        }

		/// <summary>
		/// Invoked by native code when a background open finishes. A non-negative code stores the
		/// new handle, which registers this instance for receive and send routing, marks the
		/// session connected and works out the adapter. Connectpending is cleared whatever the
		/// outcome, and then the user's ConnectionCallBack gets the raw code.
		/// </summary>
		private int ConnectAsyncCB(UInt32 handle, WEBSOCKET_RESULT_CODES error)
		{
			int retValue = -1;
			String LocalInterface = null;
			var stringBuilder = new StringBuilder();

		   	try
			{
				if (error >= 0)
				{
					Connected = true;
					Handle = handle;

                    if (URL != null)
                    {
                        if (InitialParametersClass.ResolveHostName(_URL.DnsSafeHost, ref stringBuilder))
                        {
                            m_eEthernetAdapter = EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(stringBuilder.ToString(), out LocalInterface);
                        }
                        else
                        {
                            m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
                        }
                    }
				}

				Connectpending = false;

				// Dispose leaves this handle allocated while a connect is pending, because native
				// code still needs the delegate. Once the instance is disposed, this last callback
				// is the point where it is freed.
				if (gch_WebSocketConnectAsyncCallBack.IsAllocated && disposed)
				{
					gch_WebSocketConnectAsyncCallBack.Free();
				}

				if (ConnectionCallBack != null)
				{
					ConnectionCallBack(error);
				}

				retValue = 0;
			}
			catch (Exception ex)
			{
				// The original exception is wrapped, keeping only its message, and rethrown into
				// the native caller.
				throw new Exception("Websocket client async connect callback: Exception Thrown = (" + ex.Message + ")");
			}

			return retValue;
		}

		
		#endregion

		#region Receive Methods
		/// <summary>
		/// Blocking-style read of one frame through WebSocketClientReadData using the current
		/// Handle. The returned data is null whenever no bytes were read, including the success
		/// case where the native side reports zero length.
		/// </summary>
		public WEBSOCKET_RESULT_CODES Receive(out Byte[] data, out WEBSOCKET_PACKET_TYPES opcode)
		{
			var result = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
			var rxPacketType = WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__CONTINUATION;

			if (disposed)
			{
				throw new ObjectDisposedException("WebSocketClient");
			}

			try
			{
				result = WebSocketClientReadData(Handle, out data, out rxPacketType);
				opcode = rxPacketType;
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client receive: Exception Thrown = (" + ex.Message + ")");
			}


			return result;
		}

		/// <summary>
		/// Registers the shared static receive callback for this session's handle. Received frames
		/// then arrive through WebSocketClientAsyncReceiveCB and ProcessReceiveAsyncResult into
		/// ReceiveCallBack. An exact native 0 is reported as PENDING.
		/// </summary>
		public WEBSOCKET_RESULT_CODES ReceiveAsync()
		{
			int retValue = -1;

			if (disposed)
			{
				throw new ObjectDisposedException("WebSocketClient");
			}

			try
			{
                // Without a live session there is no registered handle to route events to, so the
                // native call is skipped and a plain error is returned.
                if (!Connected)
                {
                    return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
                }
				retValue = WebSocketClientReadAsync(Handle, pWebSocketReceiveAsyncCB);
				if (retValue == (int)WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
				{
					retValue = (int)WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client receive async: Exception Thrown = (" + ex.Message + ")");
			}

			return (WEBSOCKET_RESULT_CODES)retValue;
		}

		/// <summary>
		/// Static entry point shared by all instances. It finds the owning client by handle and
		/// forwards the event. A handle that is no longer mapped, for example after Disconnect
		/// reset it to INVALID_HANDLE, is silently ignored and returns 0.
		/// </summary>
		private static int WebSocketClientAsyncReceiveCB(UInt32 handle, IntPtr data, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode, 
			WEBSOCKET_RESULT_CODES error)
		{
			WebSocketClient client;
			var retValue = 0;

			if (TryGetWebSocketClientForHandle(handle, out client) && client != null)
			{
				retValue = client.ProcessReceiveAsyncResult(data, datalen, opcode, error);
			}
			return retValue;
		}

		/// <summary>
		/// Copies the native payload into a managed array before calling the user. The user's
		/// callback never sees the native pointer, so the copy stays valid after this returns.
		/// </summary>
		private int ProcessReceiveAsyncResult(IntPtr data, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode, 
			WEBSOCKET_RESULT_CODES error)
		{
			int retValue = -1;

			try
			{
				// The array is always datalen long. When datalen is 0 or the pointer is null, the
				// callback gets an empty or zero-filled array rather than null.
				var tmpdata = new byte[datalen];

				if (datalen > 0 && data != IntPtr.Zero)
				{
					Marshal.Copy(data, tmpdata, 0, (Int32)datalen);
				}

				// Only a socket receive error marks the session down. Other error codes are passed
				// to the callback but leave Connected unchanged.
				if (error == WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SOCKET_RECEIVE_ERROR)
				{
					Connected = false;
				}

				// The delegate is read into a local once, so a concurrent change to
				// ReceiveCallBack cannot swap it between the null check and the call.
				var callback = ReceiveCallBack;
				if (callback != null)
				{
					callback(tmpdata, datalen, opcode, error);
				}

				retValue = 0;
			}
			catch (Exception ex)
			{
				// The failure is written to the error log before the wrapped exception is rethrown
				// into the native caller.
				var errorMessage = "Websocket client async receive callback: Exception Thrown = (" + ex.Message + ")";
				ErrorLog.Exception(errorMessage, ex);
				
				throw new Exception(errorMessage);
			}

			return retValue;
		}


		#endregion

		#region Send Methods
		/// <summary>
		/// Sends data as a single complete frame by using the END segment marker.
		/// </summary>
		public WEBSOCKET_RESULT_CODES Send(Byte[] data, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("WebSocketClient");
			}

			return Send(data, datalen, opcode, WEBSOCKET_PACKET_SEGMENT_CONTROL.WEBSOCKET_CLIENT_PACKET_END);
		}

		/// <summary>
		/// Blocking send of datalen bytes taken from the start of data. Pass BEGIN, MIDDLE and END
		/// across calls to split one message into several pieces. No Connected check is made here,
		/// so the native layer gets whatever Handle currently holds.
		/// </summary>
		public WEBSOCKET_RESULT_CODES Send(Byte[] data, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_PACKET_SEGMENT_CONTROL segment)
		{
			var retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
            if (disposed)
            {
                throw new ObjectDisposedException("WebSocketClient");
            }

			try
			{
				retResult = WebSocketClientWriteData(Handle, data, datalen, opcode, segment);
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client write: Exception Thrown = (" + ex.Message + ")");
			}

			return retResult;
		}

		/// <summary>
		/// Background send of a single complete frame, using the END segment marker.
		/// </summary>
		public WEBSOCKET_RESULT_CODES SendAsync(Byte[] data, UInt32 data_len, WEBSOCKET_PACKET_TYPES opcode)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("WebSocketClient");
			}
			return SendAsync(data, data_len, opcode, WEBSOCKET_PACKET_SEGMENT_CONTROL.WEBSOCKET_CLIENT_PACKET_END);
		}

		/// <summary>
		/// Queues a send whose outcome comes later through WebSocketClientAsyncSendCB and
		/// SendCallBack. WebSocketClientWriteAsyncData maps any positive native return to SUCCESS,
		/// and SUCCESS is then reported here as PENDING.
		/// </summary>
		public WEBSOCKET_RESULT_CODES SendAsync(Byte[] data, UInt32 data_len, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_PACKET_SEGMENT_CONTROL segment)
		{
			var retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
			if (disposed)
			{
				throw new ObjectDisposedException("WebSocketClient");
			}
			try
			{
				retResult = WebSocketClientWriteAsyncData(Handle, data, data_len, opcode, segment, pWebSocketSendAsyncCB);
				if (retResult == WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
				{
					retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client write: Exception Thrown = (" + ex.Message + ")");
			}

			return retResult;
		}

		/// <summary>
		/// Static send-completion entry point. It routes by handle like the receive callback and
		/// returns 0 for handles no longer in the map.
		/// </summary>
		private static int WebSocketClientAsyncSendCB(UInt32 handle, WEBSOCKET_RESULT_CODES error)
		{
			WebSocketClient client;

			if (TryGetWebSocketClientForHandle(handle, out client) && client != null)
			{
				return client.ProcessSendAsyncResult(error);
			}
			return 0;
		}

		private int ProcessSendAsyncResult(WEBSOCKET_RESULT_CODES error)
		{
			var retvalue = -1;

			try
			{
				// Any negative completion code is treated as a broken session, unlike receive,
				// which only clears Connected on a socket receive error.
				if (error < 0)
				{
					Connected = false;
				}
				
				if (SendCallBack != null)
				{
					// Positive codes are shown to the user as SUCCESS, while 0 and negative codes
					// pass through unchanged.
					SendCallBack(error > 0 ? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS : error);
				}

				retvalue = 0;
			}

			catch (Exception ex)
			{
				throw new Exception("Websocket client async send callback: Exception Thrown = (" + ex.Message + ")");
			}

			return retvalue;
		}
		
		#endregion

		#region Disconnect Methods
		/// <summary>
		/// Closes the session with the normal close reason and blocks until the native close
		/// returns.
		/// </summary>
		public WEBSOCKET_RESULT_CODES Disconnect()
		{
			var retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;

			if (disposed)
			{
				throw new ObjectDisposedException("WebSocketClient");
			}

			try
			{
				try
				{
					retResult = (WEBSOCKET_RESULT_CODES)WebSocketClientCloseSession(Handle, (UInt32)WEBSOCKET_CLOSE_REASONS.WEBSOCKET_NORMAL_CLOSE);
				    m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
				}
				catch (Exception ex)
				{
					throw new Exception("Websocket client disconnect: Exception Thrown = (" + ex.Message + ")");
				}
			}
			finally
			{
				// Runs even when the native close throws. The client always ends up disconnected,
				// and its handle is removed from the lookup map, so late native callbacks for the
				// old handle are dropped.
				Connected = false;
				Handle = INVALID_HANDLE;
			}

			return retResult;
		}
        /// <summary>
        /// Runs the close on a new thread and always returns PENDING. If a disconnect thread is
        /// already running, no new thread is started and the new obj is not stored, so
        /// DisconnectCallBack reports the first caller's object.
        /// </summary>
        public WEBSOCKET_RESULT_CODES DisconnectAsync(object obj)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("WebSocketClient");
            }

            try
            {
                if (oDisconnectThread == null)
                {
                    oDisconnectThread = new Thread(DisconnectThreadFunction);
                    disconnectUsersObject = obj;
                    oDisconnectThread.Start();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Websocket client disconnect: Exception Thrown = (" + ex.Message + ")");
            }

            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_PENDING;
        }
	    /// <summary>
	    /// Body of the background disconnect. It closes the session, clears the adapter, and then
	    /// raises DisconnectCallBack with the native result and the stored user object.
	    /// </summary>
	    private void DisconnectThreadFunction()
	    {
	        WEBSOCKET_RESULT_CODES retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;

	        try
	        {
	            retResult =
	                (WEBSOCKET_RESULT_CODES) WebSocketClientCloseSession(Handle, (uint) WEBSOCKET_CLOSE_REASONS.WEBSOCKET_NORMAL_CLOSE);
                m_eEthernetAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
                // Connected is cleared before the callback so the handler already sees the client
                // as disconnected. When there is no callback, the finally block clears it instead.
                if (DisconnectCallBack != null)
	            {
	                Connected = false;
	                DisconnectCallBack(retResult,disconnectUsersObject);
	            }
	        }
	        catch (Exception ex)
	        {
	            throw new Exception("Websocket client disconnect: Exception Thrown = (" + ex.Message + ")");
	        }
	        finally
	        {
	            // Clearing oDisconnectThread allows a later DisconnectAsync to start a new thread.
	            // Resetting Handle unregisters this client from callback routing.
	            Connected = false;
	            oDisconnectThread = null;
	            Handle = INVALID_HANDLE;
	        }
           
        }
	    #endregion

        /// <summary>
        /// Turns the native adapter found at connect time into the public adapter type. LAN and
        /// LAN_INTERNAL both map to EthernetLANAdapter, and anything unrecognised, including
        /// UNKNOWN_ADAPTER after a disconnect, maps to unknown.
        /// </summary>
        public EthernetAdapterType EthernetAdapter
        {
            get
            {
                switch (m_eEthernetAdapter)
                {
                    case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_LAN:
                    case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ADAPTERID_INTERNAL:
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
		#region Native wrapper methods
		/// <summary>
		/// Performs the blocking open. A 4-byte unmanaged slot is passed for native code to write
		/// the new session handle into. The entry point is chosen by the firmware flags: host plus
		/// keep-alive, host only, or the basic call without Host or KeepAlive. Whatever happens,
		/// the slot is freed in the finally block.
		/// </summary>
		private WEBSOCKET_RESULT_CODES _WebSocketClientOpenSession()
		{
			var result = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
			var pHandle = IntPtr.Zero;

			if (URL == null)
			{
				throw new InvalidOperationException("URL Not set");
			}

			try
			{
				pHandle = Marshal.AllocHGlobal(sizeof(UInt32));
				if (bminOpenSessionWithHostFirmware)
				{
				    if (bminOpenSessionWithKeepAliveFirmware)
				    {
				        result = (WEBSOCKET_RESULT_CODES)WebSocketClientOpenSessionWithHostAndKeepAlive(PortToUse, URL, Host, SSL, VerifyServerCertificate, KeepAlive,
				           ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pHandle);
				    }
				    else
				    {
				        result = (WEBSOCKET_RESULT_CODES)WebSocketClientOpenSessionWithHost(PortToUse, URL, Host, SSL, VerifyServerCertificate,
				           ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pHandle);
				    }
				}
                else
				{
                    result = (WEBSOCKET_RESULT_CODES)WebSocketClientOpenSession(PortToUse, URL, SSL, VerifyServerCertificate,
                       ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pHandle);
				}

				// The handle slot is read only on a non-negative result. After a failure its
				// contents are not used, and Handle keeps its previous value.
				if (result >= 0)
				{
					var handle = Marshal.PtrToStructure(pHandle, typeof(UInt32));
					if (handle != null)
					{
						// Storing the handle through the property adds this instance to
						// _webSockets, which async receive and send routing need.
						Handle = (UInt32)handle;
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client connect: Exception Thrown = (" + ex.Message + ")");
			}
			finally
			{
				if (pHandle != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pHandle);
				}
			}

			return result;
		}

		/// <summary>
		/// Same handle-slot pattern and firmware selection as _WebSocketClientOpenSession, but
		/// through the Ex entry points that also take Origin, Protocol and AddOnHeader.
		/// </summary>
		private WEBSOCKET_RESULT_CODES _WebSocketClientOpenSessionEx()
		{
			var result = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
			var pHandle = IntPtr.Zero;

			if (URL == null)
			{
				throw new InvalidOperationException("URL not set");
			}

			try
			{
				pHandle = Marshal.AllocHGlobal(sizeof(UInt32));
				if (bminOpenSessionWithHostFirmware)
				{
					if (bminOpenSessionWithKeepAliveFirmware)
					{
						result =
							(WEBSOCKET_RESULT_CODES)
								WebSocketClientOpenSessionExWithHostAndKeepAlive(
									PortToUse, URL, Host, SSL, VerifyServerCertificate, KeepAlive, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pHandle, Origin, Protocol, AddOnHeader);
					}
					else
					{
						result =
							(WEBSOCKET_RESULT_CODES)
								WebSocketClientOpenSessionExWithHost(
									PortToUse, URL, Host, SSL, VerifyServerCertificate, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pHandle, Origin, Protocol, AddOnHeader);
					}
				}
				else
				{
					result =
						(WEBSOCKET_RESULT_CODES)
							WebSocketClientOpenSessionEx(PortToUse, URL, SSL, VerifyServerCertificate, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pHandle, Origin, Protocol, AddOnHeader);
				}

				if (result >= 0)
				{
					var handle = Marshal.PtrToStructure(pHandle, typeof(UInt32));
					if (handle != null)
					{
						Handle = (UInt32)handle;
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client connect: Exception Thrown = (" + ex.Message + ")");
			}
			finally
			{
				if (pHandle != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pHandle);
				}
			}

			return result;
		}

		/// <summary>
		/// Starts a background open that reports through the per-instance connect delegate. No
		/// handle slot is needed because the handle arrives in ConnectAsyncCB.
		/// </summary>
		private WEBSOCKET_RESULT_CODES _WebSocketClientOpenSessionAsync()
		{
			WEBSOCKET_RESULT_CODES retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;

			if (URL == null)
			{
				throw new InvalidOperationException("URL not set");
			}

			if (bminOpenSessionWithHostFirmware)
			{
				// On host-capable firmware, this path chooses the keep-alive entry point from
				// bminFirmwareWithMissingOpenSessionBug, which needs 1.502.0017, rather than from
				// the keep-alive flag. On firmware between 1.501.0034 and 1.502.0017 it therefore
				// uses the host call, and KeepAlive is not passed.
				if (bminFirmwareWithMissingOpenSessionBug)
				{
					retResult = (WEBSOCKET_RESULT_CODES)WebSocketClientOpenSessionAsyncWithHostAndKeepAlive(PortToUse, URL, Host, SSL, VerifyServerCertificate, KeepAlive,
						   ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pWebSocketConnectAsyncCB);
				}
				else
				{
					retResult = (WEBSOCKET_RESULT_CODES)WebSocketClientOpenSessionAsyncWithHost(PortToUse, URL, Host, SSL, VerifyServerCertificate, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pWebSocketConnectAsyncCB);
				}
			}
			else
			{
				retResult = (WEBSOCKET_RESULT_CODES)WebSocketClientOpenSessionAsync(PortToUse, URL, SSL, VerifyServerCertificate, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pWebSocketConnectAsyncCB);
			}

			return retResult;
		}

		/// <summary>
		/// Background open through the Ex entry points. On host-capable firmware it chooses the
		/// keep-alive variant with bminOpenSessionWithKeepAliveFirmware, unlike
		/// _WebSocketClientOpenSessionAsync.
		/// </summary>
		private WEBSOCKET_RESULT_CODES _WebSocketClientOpenSessionAsyncEx()
		{
			WEBSOCKET_RESULT_CODES retResult = WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;

			if (URL == null)
			{
				throw new InvalidOperationException("URL not set");
			}

			if (bminOpenSessionWithHostFirmware)
			{
				if (bminOpenSessionWithKeepAliveFirmware)
				{
					retResult = (WEBSOCKET_RESULT_CODES)
						WebSocketClientOpenSessionAsyncExWithHostAndKeepAlive(
							PortToUse, URL, Host, SSL, VerifyServerCertificate, KeepAlive, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pWebSocketConnectAsyncCB, Origin, Protocol, AddOnHeader);
				}
				else
				{
					retResult = (WEBSOCKET_RESULT_CODES)
						WebSocketClientOpenSessionAsyncExWithHost(
							PortToUse, URL, Host, SSL, VerifyServerCertificate, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pWebSocketConnectAsyncCB, Origin, Protocol, AddOnHeader);
				}
			}
			else
			{
				retResult = (WEBSOCKET_RESULT_CODES)WebSocketClientOpenSessionAsyncEx(PortToUse, URL, SSL, VerifyServerCertificate, ProxyIpAddr, ProxyPort, ProxyUsername, ProxyPassword, pWebSocketConnectAsyncCB, Origin, Protocol, AddOnHeader);
			}
			return retResult;
		}

		/// <summary>
		/// Reads one frame in two non-blocking native calls. The first passes no buffer and a zero
		/// size, so the native side reports the pending frame length. The second reads into a
		/// buffer of that size. Positive native results become SUCCESS in the finally block, and
		/// every unmanaged allocation is freed there.
		/// </summary>
		private static WEBSOCKET_RESULT_CODES WebSocketClientReadData(UInt32 handle, out Byte[] pRdData, out WEBSOCKET_PACKET_TYPES pOpcode)
		{
			int retvalue = -1;
			var pRdDataLen = IntPtr.Zero;
			var pData = IntPtr.Zero;
			var pTmpOpcode = IntPtr.Zero;

			try
			{
				pRdDataLen = Marshal.AllocHGlobal(4);
				pTmpOpcode = Marshal.AllocHGlobal(4);

				retvalue = WebSocketClientRead(handle, pData, 0, pRdDataLen, pTmpOpcode, false);

				// READ_BUFFER_SIZE_INVALID from the zero-size probe is the signal that the length
				// slot now holds the needed size. Any other result skips the second read and is
				// returned as is.
				if (retvalue == (int)WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_READ_BUFFER_SIZE_INVALID)
				{
					if (Marshal.ReadInt32(pRdDataLen) > 0)
					{
						// Allocates twice the reported length but tells the native read the
						// reported length as its maximum. For a reported 100 bytes, a 200-byte
						// buffer is allocated, and 100 is passed as the limit.
						pData = Marshal.AllocHGlobal(2 * Marshal.ReadInt32(pRdDataLen));
						retvalue = WebSocketClientRead(handle, pData, (UInt32)Marshal.ReadInt32(pRdDataLen), pRdDataLen, pTmpOpcode,
							false);
					}
					else
					{
						// A reported length of zero or less counts as success with nothing to
						// read, so the caller gets SUCCESS and null data.
						retvalue = (int)WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
					}
				}
				// The opcode word is read from its slot on every path, even when no second read
				// happened.
				var opcode = Marshal.PtrToStructure(pTmpOpcode, typeof(UInt32));
				if (opcode != null)
				{
					pOpcode = (WEBSOCKET_PACKET_TYPES)((UInt32)opcode);
				}
				else
				{
					pOpcode = 0;
				}

				// Only a positive native result copies data, sized from the length slot as updated
				// by the second read. Zero or negative results return null data.
				if (retvalue > 0)
				{
					pRdData = new Byte[Marshal.ReadInt32(pRdDataLen)];

					Marshal.Copy(pData, pRdData, 0, Marshal.ReadInt32(pRdDataLen));

				}
				else
				{
					pRdData = null;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client read: Exception Thrown = (" + ex.Message + ")");
			}
			finally
			{
				if (retvalue > 0)
				{
					retvalue = (int)WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
				}

				if (pRdDataLen != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pRdDataLen);
				}

				if (pTmpOpcode != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pTmpOpcode);
				}

				if (pData != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pData);
				}
			}
			return ((WEBSOCKET_RESULT_CODES)retvalue);
		}

		/// <summary>
		/// Copies the first datalen bytes of the managed array into unmanaged memory, writes them
		/// as one segment, and frees the copy in the finally block. A datalen larger than the array
		/// makes Marshal.Copy throw, which is rethrown as a wrapped Exception.
		/// </summary>
		private static WEBSOCKET_RESULT_CODES WebSocketClientWriteData(UInt32 handle, Byte[] pdata, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_PACKET_SEGMENT_CONTROL segment)
		{
			int retvalue = -1;
			var pWrtData = IntPtr.Zero;

			try
			{
				pWrtData = Marshal.AllocHGlobal((int)datalen);
				Marshal.Copy(pdata, 0, pWrtData, (Int32)datalen);

				retvalue = WebSocketClientWriteSegment(handle, pWrtData, datalen, (UInt32)opcode, segment);
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client text data write: Exception Thrown = (" + ex.Message + ")");
			}
			finally
			{
				if (pWrtData != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pWrtData);
				}
			}

			// A positive native return, often a byte count, is folded into SUCCESS, and zero or
			// negative codes pass through.
			return retvalue > 0 ? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS : (WEBSOCKET_RESULT_CODES)retvalue;
		}

		/// <summary>
		/// Same copy-then-call pattern as WebSocketClientWriteData, but through the async segment
		/// entry point with the shared static send callback. The unmanaged copy is freed as soon as
		/// the native call returns.
		/// </summary>
		private static  WEBSOCKET_RESULT_CODES WebSocketClientWriteAsyncData(UInt32 handle, Byte[] pdata, UInt32 datalen, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_PACKET_SEGMENT_CONTROL segment, WebSocketClientSendCallback pCallBack)
		{
			int retvalue = -1;
			var pWrtData = IntPtr.Zero;

			try
			{
				pWrtData = Marshal.AllocHGlobal((int)datalen);
				Marshal.Copy(pdata, 0, pWrtData, (Int32)datalen);

				retvalue = WebSocketClientWriteAsyncSegment(handle, pWrtData, datalen, (UInt32) opcode, pCallBack, segment);
			}
			catch (Exception ex)
			{
				throw new Exception("Websocket client text async data write: Exception Thrown = (" + ex.Message + ")");
			}
			finally
			{
				if (pWrtData != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pWrtData);
				}
			}

			return retvalue > 0
				? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS
				: (WEBSOCKET_RESULT_CODES)retvalue;
		}
		#endregion
        #region IDisposable and Finalizer methods

		/// <summary>
		/// The finalizer is suppressed after disposal because the finalizer's only other job,
		/// freeing the connect-callback handle, is done here unless a connect is pending.
		/// </summary>
		public void Dispose()
		{
            Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs once; the disposed flag makes later calls do nothing. Disconnect is called on both
		/// the disposing and finalizer paths, even if no session was ever opened.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				Disconnect();

				if (disposing)
				{
					// While a background connect is pending, native code may still call the
					// connect delegate, so the handle is left allocated. ConnectAsyncCB frees it
					// once it sees disposed is set.
					if (gch_WebSocketConnectAsyncCallBack.IsAllocated && !Connectpending)
					{
						gch_WebSocketConnectAsyncCallBack.Free();
					}
				}
				disposed = true;
			}
		}
        #endregion

		/// <summary>
		/// Looks up the client registered for a native handle under the shared lock. It returns
		/// false when the handle is not mapped or the lookup throws, for example after the lock has
		/// been disposed, and it logs only unexpected exceptions in extra developer mode.
		/// </summary>
		private static bool TryGetWebSocketClientForHandle(uint handle, out WebSocketClient client)
		{
			try
			{
				_webSocketLookupLock.Enter();
				return _webSockets.TryGetValue(handle, out client);
			}
			catch (Exception exception)
			{
				client = null;
				if (InitialParametersClass.IsShowExtraDevEnabled && !(exception is ObjectDisposedException))
				{
					Logger.Exception("TryGetWebSocketClientForHandle", exception);
				}
			}
			finally
			{
				if (!_webSocketLookupLock.Disposed)
				{
					_webSocketLookupLock.Leave();
				}
			}
			return false;
		}

		#region Static constructor

		/// <summary>
		/// Sets up the state shared by every instance: the handle-to-client map, its lock, and one
		/// receive and one send delegate whose function pointers are given to native code for all
		/// sessions. Both delegates are held by GCHandles so native code keeps a callable
		/// target.
		/// </summary>
		static WebSocketClient()
		{
			_webSockets = new Dictionary<uint, WebSocketClient>();
			_webSocketLookupLock = new CCriticalSection();

			pWebSocketReceiveAsyncCB = new WebSocketClientReceiveCallback(WebSocketClientAsyncReceiveCB);
			pWebSocketSendAsyncCB = new WebSocketClientSendCallback(WebSocketClientAsyncSendCB);

			gch_pWebSocketReceiveAsyncCallBack = GCHandle.Alloc(pWebSocketReceiveAsyncCB, GCHandleType.Normal);
			gch_pWebSocketSendAsyncCallBack = GCHandle.Alloc(pWebSocketSendAsyncCB, GCHandleType.Normal);
		}
		#endregion

		#region Private Delegates
		/// <summary>
		/// Per-instance connect delegate that native code calls for background opens. It is kept
		/// alive by gch_WebSocketConnectAsyncCallBack.
		/// </summary>
		private WebSocketClientConnectCallback pWebSocketConnectAsyncCB;

		static private WebSocketClientReceiveCallback pWebSocketReceiveAsyncCB;

		static private WebSocketClientSendCallback pWebSocketSendAsyncCB;
		#endregion

		#region Fields
		/// <summary>
		/// Parsed absolute URL. It is null until the URL setter succeeds, and the URL getter and
		/// PortToUse read from it.
		/// </summary>
		private Uri _URL;
		/// <summary>
		/// True when the URL has no explicit non-default port. It tells PortToUse to use Port or
		/// the SSL-based default.
		/// </summary>
		private Boolean urlUsesDefaultPort;
		private String _Origin;

		private UInt32? _Port;
		/// <summary>
		/// Backing field for Handle. Change it only through the property, or the _webSockets map
		/// falls out of step.
		/// </summary>
		private UInt32 _handle;

		private System.Runtime.InteropServices.GCHandle gch_WebSocketConnectAsyncCallBack;
		static private System.Runtime.InteropServices.GCHandle gch_pWebSocketReceiveAsyncCallBack;
		static private System.Runtime.InteropServices.GCHandle gch_pWebSocketSendAsyncCallBack;

		/// <summary>
		/// Maps every registered native handle to its client for the static callbacks. Access it
		/// only under _webSocketLookupLock.
		/// </summary>
		static private readonly Dictionary<uint, WebSocketClient> _webSockets;
		static private readonly CCriticalSection _webSocketLookupLock;

		private X509Certificate fClientX509Cert;
		/// <summary>
		/// Local adapter chosen after a successful connect and reset to UNKNOWN_ADAPTER on failure
		/// or disconnect. EthernetAdapter reads it.
		/// </summary>
		private EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS m_eEthernetAdapter;

		#endregion	




	}
    
}
