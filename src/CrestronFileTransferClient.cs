/*
 * Wraps a native transfer-client handle in a managed object that runs commands named GET, PUT,
 * POST, DELETE and PATCH, file transfers and mail sends, and configures the handle through thin
 * P/Invoke setters that mostly check disposal first. Native code calls back into managed code to
 * deliver response bytes, header bytes, request bytes, progress and an SSL-context hook. On the
 * non-Mono runtime with newer firmware these are static delegates whose user-data argument is a
 * GCHandle to this client or a stream; on Mono/.NET they are instance delegates that read the
 * _request, _response and _headerStream fields instead. Streamed uploads use a handshake between a
 * blocked native request callback and a writer calling StreamWrite, coordinated by the dataAccept
 * and waitOnData events. The static constructor calls the native OnLoad and picks the OpenSSL
 * stack helpers by firmware version, and Close destroys the native handle and frees the GCHandles
 * the object holds.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp {
   public class CrestronFileTransferClient : IDisposable {

      /// <summary>
      /// File names resolved by the DllImport attributes below: the first two supply OpenSSL
      /// functions, the third the transfer client itself.
      /// </summary>
      private const string libeay32_dll = "libeay32.dll";
      private const string ssleay32_dll = "ssleay32.dll";
      private const string CrestronFTC_dll = "CrestronFTC.dll";


      /// <summary>
      /// Firmware threshold compared with InitialParametersClass.m_FirmwareVersionAsVersion: at or
      /// above it, on a non-Mono runtime, DoCommand and SetClientCertFunction use the static
      /// callbacks with GCHandle user data instead of per-instance delegates.
      /// </summary>
      internal static Version minAllStaticCallbacksFirmware = new Version("1.503.0002");
      /// <summary>
      /// At or above this firmware on a non-Mono runtime, SetAddressScope(int) and SetIPResolve
      /// reach the native side; below it they throw NotSupportedException.
      /// </summary>
      internal static Version minIPv6WinCEFirmware = new Version("1.8001.0160");
      /// <summary>
      /// The same gate for Mono/.NET runtimes, and the only gate for SetAddressScope(string).
      /// </summary>
      internal static Version minIPv6LinuxFirmware = new Version("2.8000.00000");
      /// <summary>
      /// At or above this firmware the static constructor binds the sk_* delegates to the
      /// OPENSSL_sk_ prefixed exports; below it, to the unprefixed ones.
      /// </summary>
      internal static Version minPEMCertsFirmware =  new Version("2.8004.00000");

      /// <summary>
      /// Bit flags for SetHttpAuthMethod and SetProxyAuthMethod, combinable with |. ANY is every
      /// bit except DIGEST_IE (~16 = 0xFFFFFFEF), ANYSAFE also clears BASIC (~17 = 0xFFFFFFEE), and
      /// ONLY is the top bit alone, 0x80000000.
      /// </summary>
      [Flags]
      public enum FTCAuthMethod : uint {
         NONE = 0,
         BASIC = 1,
         DIGEST = 2,
         DIGEST_IE = 16,
         NEGOTIATE = 4,
         NTLM = 8,
         NTLM_WB = 32,
         ANY = ~DIGEST_IE,
         ANYSAFE = ~(BASIC | DIGEST_IE),
         ONLY = (1u << 31)
      }

      /// <summary>
      /// Enumeration of Proxy types supported.
      /// </summary>
      public enum FTCProxyType {
         /// <summary>
         /// Passed to SetProxyType as a 32-bit integer, so the implicit values NONE = 0 through
         /// SOCKS5H = 6 are what the native side receives; inserting a member would shift every
         /// value after it.
         /// </summary>
         NONE = 0,
         HTTP,
         HTTP_1_0,
         SOCKS4,
         SOCKS4A,
         SOCKS5,
         SOCKS5H
      }

      /// <summary>
      /// File Transfer Client Command Type
      /// </summary>
      public enum FTCCmdRequest {
         /// <summary>
         /// Marshaled to DoCmd and DispatchRequest as a 32-bit integer: GET = 1, PUT = 2, POST = 3,
         /// DELETE = 4, PATCH = 5, so member order fixes the numbers the native side sees.
         /// </summary>
         NONE = 0,
         GET,
         PUT,
         POST,
         DELETE,
         PATCH
      }



      /// <summary>
      /// Set first thing in Close; CheckIfDisposed throws on it, and GetStream, PostStream and
      /// RequestStream test it so callbacks arriving during or after Close return without touching
      /// disposed state.
      /// </summary>
      bool _disposed = false;
      /// <summary>
      /// True only when the public constructor created the critical section, so Close disposes a
      /// section this object owns and leaves a caller-supplied one alone.
      /// </summary>
      private bool _ownCC = false;

      /// <summary>
      /// Sequential layout mirroring a native certificate context; field order and sizes define the
      /// marshaled memory layout, so they must not be reordered.
      /// </summary>
      internal struct CERT_CONTEXT {
         public UInt32 dwCertEncodingType;
         public IntPtr pbCertEncoded;
         public UInt32 cbCertEncoded;
         public IntPtr pCertInfo;
         public IntPtr hCertStore;
      }

      /// <summary>
      /// Shared by the response, header and request callbacks: buffer is native memory, size *
      /// nmemb is its byte count, and the last argument is the user data registered for that
      /// callback. The return value is the number of bytes handled.
      /// </summary>
      internal delegate int StreamCallBack(IntPtr buffer, int size, int nmemb, IntPtr stream);

      /// <summary>
      /// Called with the native SSL context so a client certificate can be installed; userptr is
      /// the data given to SetSslCtxData.
      /// </summary>
      internal delegate int SslCtxCallback(IntPtr curl, IntPtr ssl_ctx, IntPtr userptr);
      /// <summary>
      /// User-supplied hook that receives only the SSL context; its return value becomes the
      /// SslCtxCallback result.
      /// </summary>
      internal delegate int ClientCertCallback(IntPtr ssl_ctx);

      /// <summary>
      /// Public progress signature; total and now come straight from the native progress call, and
      /// the return value is handed back to the native side.
      /// </summary>
      public delegate int UserProgressCallBack(double total, double now);

      /// <summary>
      /// Native progress signature; clientData carries the GCHandle to the user's
      /// UserProgressCallBack, or IntPtr.Zero when none was given.
      /// </summary>
      internal delegate int ProgressCallBack(IntPtr clientData, double total, double now);

      /// <summary>
      /// Each static callback sits in a static readonly field so the delegate stays reachable for
      /// the life of the type, and the cached function pointer next to it never refers to a
      /// collected delegate.
      /// </summary>
      static readonly StreamCallBack responseCallBack = new StreamCallBack(ResponseCallbackFunc);
      static readonly IntPtr responseCallBackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(responseCallBack);

      static readonly StreamCallBack headerCallBack = new StreamCallBack(HeaderCallbackFunc);
      static readonly IntPtr headerCallBackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(headerCallBack);

      static readonly StreamCallBack requestCallBack = new StreamCallBack(RequestCallbackFunc);
      static readonly IntPtr requestCallBackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(requestCallBack);

      static readonly ProgressCallBack progressCallBack = new ProgressCallBack(ProgressCB);
      static readonly IntPtr progressCallBackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(progressCallBack);

      /// <summary>
      /// ResponseStream and RequestStream expect a GCHandle to a CrestronFileTransferClient as user
      /// data, while the response, header and request callbacks above expect a GCHandle to a
      /// Stream.
      /// </summary>
      static readonly StreamCallBack responseStreamCallBack = new StreamCallBack(ResponseStream);
      static readonly IntPtr responseStreamCallBackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(responseStreamCallBack);


      static readonly StreamCallBack requestStreamCallBack = new StreamCallBack(RequestStream);
      static readonly IntPtr requestStreamCallBackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(requestStreamCallBack);

      /// <summary>
      /// Static SSL-context callback used on newer firmware outside Mono/.NET; the user hook
      /// travels in userptr.
      /// </summary>
      static readonly SslCtxCallback sslCtxCallback = new SslCtxCallback(SslCtxCB);
      static readonly IntPtr sslCtxCallbackPtr = Marshal.GetFunctionPointerForDelegate(sslCtxCallback);

      /// <summary>
      /// Instance delegates stored in fields so they stay alive while native code holds pointers
      /// made from them: _sslCtxCallback serves the older-firmware and Mono path of
      /// SetClientCertFunction, _progressCBDlg the Mono/.NET path of SetProgressCallBack.
      /// </summary>
      SslCtxCallback _sslCtxCallback = null;
      ProgressCallBack _progressCBDlg = null;
      /// <summary>
      /// Shared by both AsyncStreams created in the constructor; the internal constructor takes it
      /// from the caller instead of creating it.
      /// </summary>
      internal CCriticalSection _streamThreadCriticalSection = null;
      /// <summary>
      /// Cached copies of the verbosity flags; _verbose makes GetStream and HeadStream log each
      /// chunk length.
      /// </summary>
      bool _verbose = false;
      bool _ExtraVerbose = false;
      /// <summary>
      /// Targets of response body and header bytes on the DoCommand and ResponseStream paths; a
      /// zero-length body call or the end of a DoCommand or dispatch marks them Eos so readers stop
      /// waiting.
      /// </summary>
      AsyncStream _responseStream = null;
      AsyncStream _headerStream = null;


      /// <summary>
      /// Normal GCHandles that keep the Mono/.NET instance delegates reachable;
      /// FreeFunctionPointers releases them in Close.
      /// </summary>
      GCHandle ResponseCallbackFunc2Handle;
      GCHandle HeaderCallbackFunc2Handle;
      GCHandle RequestCallbackFunc2Handle;


      /// <summary>
      /// Native pointers for those delegates, handed to SetResponseCallBack, SetHeaderCallBack and
      /// DispatchRequest on the Mono/.NET path.
      /// </summary>
      IntPtr ResponseCallbackFunc2Ptr;
      IntPtr HeaderCallbackFunc2Ptr;
      IntPtr RequestCallbackFunc2Ptr;

      /// <summary>
      /// Capacity of the native buffer offered by the latest request callback; SendAsMuchAsPossible
      /// never copies more than this.
      /// </summary>
      int _bufferSize = 0;
      /// <summary>
      /// Bytes StreamWrite put into the native buffer during the last handshake round; the request
      /// callback returns it as its result.
      /// </summary>
      int bytesSent = 0;

      /// <summary>
      /// Request and response streams of the latest DispatchRequestMono call, read by
      /// RequestCallbackFunc2 and ResponseCallbackFunc2 because those callbacks ignore their
      /// user-data argument.
      /// </summary>
      Stream _request = null;
      Stream _response = null;

      internal int BufferSize {
         get { return _bufferSize; }
         set { _bufferSize = value; }
      }


      internal AsyncStream IncomingStream {
         get { return _responseStream; }
         set { _responseStream = value; }
      }

      internal AsyncStream IncomingHeaderStream {
         get { return _headerStream; }
         set { _headerStream = value; }
      }



      /// <summary>
      /// Native setup run from the static constructor before any client handle is created.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "OnLoad")]
      internal extern static void OnLoad();

      /// <summary>
      /// Returns the handle every other native client call takes as its first argument;
      /// DestroyClient releases it in Close.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "CreateClient")]
      internal extern static IntPtr CreateClient();

      [DllImport(CrestronFTC_dll, EntryPoint = "DestroyClient")]
      internal extern static void DestroyClient(IntPtr client);

      /// <summary>
      /// Path-based transfers; the public GetFile, PutFile and PostFile use the ByURL forms after
      /// adjusting the local path.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "GetFile")]
      internal extern static int GetFile(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szRemotePath,
      [MarshalAs(UnmanagedType.LPWStr)] string szLocalPath);

      [DllImport(CrestronFTC_dll, EntryPoint = "GetFileByURL")]
      internal extern static int GetFileByURL(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szURL,
      [MarshalAs(UnmanagedType.LPWStr)] string szLocalPath);

      [DllImport(CrestronFTC_dll, EntryPoint = "PutFile")]
      internal extern static int PutFile(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szRemotePath,
      [MarshalAs(UnmanagedType.LPWStr)] string szLocalPath);

      [DllImport(CrestronFTC_dll, EntryPoint = "PutFileByURL")]
      internal extern static int PutFileByURL(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szURL,
      [MarshalAs(UnmanagedType.LPWStr)] string szLocalPath);

      [DllImport(CrestronFTC_dll, EntryPoint = "PostFile")]
      internal extern static int PostFile(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szRemotePath,
      [MarshalAs(UnmanagedType.LPWStr)] string szLocalPath);

      [DllImport(CrestronFTC_dll, EntryPoint = "PostFileByURL")]
      internal extern static int PostFileByURL(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szURL,
      [MarshalAs(UnmanagedType.LPWStr)] string szLocalPath);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetUserName")]
      internal extern static int SetUserName(IntPtr client, 
      [MarshalAs(UnmanagedType.LPWStr)] string szName);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetPassword")]
      internal extern static int SetPassword(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szPassword);

      /// <summary>
      /// Enums are marshaled as I4, so the numeric values of FTCProxyType and FTCAuthMethod reach
      /// the native side unchanged.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "SetProxyType")]
      internal extern static int SetProxyType(IntPtr client,
         [MarshalAs(UnmanagedType.I4)] FTCProxyType proxyType);


      [DllImport(CrestronFTC_dll, EntryPoint = "SetHttpAuthMethod")]
      internal extern static int SetHttpAuthMethod(IntPtr client,
         [MarshalAs(UnmanagedType.I4)] FTCAuthMethod authMethod);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetProxyAuthMethod")]
      internal extern static int SetProxyAuthMethod(IntPtr client,
         [MarshalAs(UnmanagedType.I4)] FTCAuthMethod authMethod);



      [DllImport(CrestronFTC_dll, EntryPoint = "SetProxy")]
      internal extern static int SetProxy(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szProxyNameOrIP);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetProxyPort")]
      internal extern static int SetProxyPort(IntPtr client,
      ushort proxyPort);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetProxyUserName")]
      internal extern static int SetProxyUserName(IntPtr client, 
      [MarshalAs(UnmanagedType.LPWStr)] string szName);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetProxyPassword")]
      internal extern static int SetProxyPassword(IntPtr client, 
      [MarshalAs(UnmanagedType.LPWStr)] string szPassword);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetPeerVerification")]
      internal extern static int SetPeerVerification(IntPtr client, 
      [MarshalAs(UnmanagedType.Bool)] bool bVerifyPeer);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetHostVerification")]
      internal extern static int SetHostVerification(IntPtr client, 
      [MarshalAs(UnmanagedType.Bool)] bool bVerifyHost);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetVerbose")]
      internal extern static int SetVerbose(IntPtr client, 
      [MarshalAs(UnmanagedType.Bool)] bool bVerbose);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetExtraVerbose")]
      internal extern static int SetExtraVerbose(IntPtr client, 
      [MarshalAs(UnmanagedType.Bool)] bool bVerbose);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetKeepAlive")]
      internal extern static int SetKeepAlive(IntPtr client,
      [MarshalAs(UnmanagedType.Bool)] bool bKeepAlive);

      /// <summary>
      /// Marshaled as a two-byte integer; SetTimeout range-checks to 0..65535 before the cast to
      /// ushort.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "SetTimeout")]
      internal extern static int SetTimeout(IntPtr client,
      [MarshalAs(UnmanagedType.I2)] ushort iMax);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetIncludeHeaders")]
      internal extern static int SetIncludeHeaders(IntPtr client,
      [MarshalAs(UnmanagedType.Bool)] bool bIncludeHeaders);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetCACertificate")]
      internal extern static int SetCACertificate(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szCertificatePath);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetCAPath")]
      internal extern static int SetCAPath(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szCertificatePath);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetClientCertificate")]
      internal extern static int SetClientCertificate(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szClientCertificatePath);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetBearerAccessToken")]
      internal extern static int SetBearerAccessToken(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szBearerToken);


      [DllImport(CrestronFTC_dll, EntryPoint = "SetSslCertPassWd")]
      internal extern static int SetSslCertPassWd(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szCertPassWd);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetSslCertType")]
      internal extern static int SetSslCertType(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szSslCertType);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetSslKey")]
      internal extern static int SetSslKey(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szSslKeyPath);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetSslKeyPassWd")]
      internal extern static int SetSslKeyPassWd(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szSslKeyPassWd);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetSslKeyType")]
      internal extern static int SetSslKeyType(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szSslKeyType);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetPostFieldSize")]
      internal extern static int SetPostFieldSize(IntPtr client, 
      [MarshalAs(UnmanagedType.I4)] int fsize);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetHeader")]
      internal extern static int SetHeader(IntPtr client, 
      [MarshalAs(UnmanagedType.LPWStr)] string szHeader);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetReDir")]
      internal extern static int SetReDir(IntPtr client,
      [MarshalAs(UnmanagedType.Bool)] bool bFollow);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetMaxReDirs")]
      internal extern static int SetMaxReDirs(IntPtr client,
      [MarshalAs(UnmanagedType.I2)] ushort iMax);

      /// <summary>
      /// On success pData receives a pointer to a native string; the public wrapper decodes it
      /// without freeing it.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "GetEffectiveUrl")]
      internal extern static int GetEffectiveUrl(IntPtr client, out IntPtr pData);


      [DllImport(CrestronFTC_dll, EntryPoint = "SetHost")]
      internal extern static int SetHost(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szHostnameOrIP);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetPort")]
      internal extern static int SetPort(IntPtr client,
      ushort hostPort);

      [DllImport(CrestronFTC_dll, EntryPoint = "UseSslTlsTransfer")]
      internal extern static int UseSslTlsTransfer(IntPtr client,
      ushort desiredSslTlsSecurityLevel);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetMailOptFrom")]
      internal extern static int SetMailOptFrom(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szFROM);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetMailRecipientsList")]
      internal extern static int SetMailRecipientsList(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szTO,
      [MarshalAs(UnmanagedType.LPWStr)] string szCC);

      /// <summary>
      /// pFunc is a native callback pointer and pResponse its user data, a GCHandle cast to IntPtr.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "SendMailMessage")]
      internal extern static int SendMailMessage(IntPtr client,
      IntPtr pFunc,
      [In] IntPtr pResponse);


      [DllImport(CrestronFTC_dll, EntryPoint = "SetUrl")]
      internal extern static int SetUrl(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] string szUrlIn);

      /// <summary>
      /// pFuncIn receives response bytes, pFuncOut supplies request bytes and pFuncHead receives
      /// header bytes; their user data is set separately through the Set*CallBackData functions.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "DoCmd")]
      internal extern static int DoCmd(IntPtr client, IntPtr pFuncIn, IntPtr pFuncOut, IntPtr pFuncHead,
          [MarshalAs(UnmanagedType.I4)] FTCCmdRequest cmdRequest);

      /// <summary>
      /// pFunc is the request callback; the response and header callbacks are registered beforehand
      /// with SetResponseCallBack and SetHeaderCallBack.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "DispatchRequest")]
      internal extern static int DispatchRequest(IntPtr client,
      IntPtr pFunc,
      [MarshalAs(UnmanagedType.I4)] FTCCmdRequest cmdRequest,
      [MarshalAs(UnmanagedType.LPWStr)] string szURL,
      IntPtr pRequest, IntPtr pResponse);


      /// <summary>
      /// freq is forwarded unchanged; pData is the GCHandle that ProgressCB later recovers.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "SetProgressCallBack")]
      internal extern static int SetProgressCallBack(IntPtr client, IntPtr pFunc, IntPtr pData, float freq);



      [DllImport(CrestronFTC_dll, EntryPoint = "SetResponseCallBack")]
      internal extern static int SetResponseCallBack(IntPtr client, IntPtr pFunc);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetHeaderCallBack")]
      internal extern static int SetHeaderCallBack(IntPtr client, IntPtr pFunc);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetRequestCallBack")]
      internal extern static int SetRequestCallBack(IntPtr client, IntPtr pFunc);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetResponseCallBackData")]
      internal extern static int SetResponseCallBackData(IntPtr client, IntPtr pData);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetHeaderCallBackData")]
      internal extern static int SetHeaderCallBackData(IntPtr client, IntPtr pData);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetRequestCallBackData")]
      internal extern static int SetRequestCallBackData(IntPtr client, IntPtr pData);

      [DllImport(CrestronFTC_dll, EntryPoint = "IntPtrToArray", CharSet = CharSet.Unicode, SetLastError = true)]
      internal extern static void IntPtrToArray(IntPtr client, IntPtr pLocal, byte[] pArray, int size);

      [DllImport(CrestronFTC_dll, EntryPoint = "GetLastClientError")]
      internal extern static uint GetLastClientError(IntPtr client);

      [DllImport(CrestronFTC_dll, EntryPoint = "Abort")]
      internal extern static uint Abort(IntPtr client);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetSslCtxFunction")]
      internal extern static int SetSslCtxFunction(IntPtr client, IntPtr func);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetSslCtxData")]
      internal extern static int SetSslCtxData(IntPtr client, IntPtr data);
      
      /// <summary>
      /// Fills msg up to maxlen characters; a non-zero result makes GetLastClientStrError return a
      /// fixed text instead.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "GetLastClientStrError")]
      internal extern static int GetLastClientStrError(IntPtr client,
      [MarshalAs(UnmanagedType.LPWStr)] StringBuilder msg,
      ushort maxlen);

      /// <summary>
      /// These IP entry points may be missing from a native library; the *Internal wrappers turn
      /// the resulting exceptions into NotSupportedException.
      /// </summary>
      [DllImport(CrestronFTC_dll, EntryPoint = "SetAddressScope")]
      internal extern static int SetAddressScope(IntPtr client, [MarshalAs(UnmanagedType.I4)] int AddressScope);

      [DllImport(CrestronFTC_dll, EntryPoint = "SetAddressScopeByName")]
      internal extern static int SetAddressScopeByName(IntPtr client, [MarshalAs(UnmanagedType.LPWStr)] string AddressScope);


      [DllImport(CrestronFTC_dll, EntryPoint = "SetIPResolve")]
      internal extern static int SetIPResolve(IntPtr client, [MarshalAs(UnmanagedType.I4)] int IpResolveOpt);

      /// <summary>
      /// Called with IntPtr.Zero, it clears OpenSSL's per-thread error state for the calling
      /// thread; the dispatch paths call it in finally blocks after native work on that thread.
      /// </summary>
      [DllImport(libeay32_dll)]
      internal extern static void ERR_remove_thread_state(IntPtr tid);

      [DllImport(ssleay32_dll, EntryPoint = "X509_STORE_add_cert")]
      internal extern static int X509_STORE_add_cert(IntPtr ctx, IntPtr x);

      [DllImport(ssleay32_dll, EntryPoint = "SSL_CTX_get_cert_store")]
      internal extern static IntPtr SSL_CTX_get_cert_store(IntPtr ctx);

      [DllImport(ssleay32_dll, EntryPoint = "SSL_CTX_set_cert_store")]
      internal extern static void SSL_CTX_set_cert_store(IntPtr ctx, IntPtr s);

      [DllImport(ssleay32_dll, EntryPoint = "X509_STORE_new")]
      internal extern static IntPtr X509_STORE_new();

      /// <summary>
      /// Two bindings for the OpenSSL stack helpers, unprefixed exports here and OPENSSL_sk_
      /// prefixed ones below. The static constructor points the sk_* delegates at one set, so
      /// callers go through the delegates rather than these methods.
      /// </summary>
      [DllImport(ssleay32_dll, EntryPoint = "sk_pop")]
      internal extern static IntPtr openssl_sk_pop(IntPtr st);
      [DllImport(ssleay32_dll, EntryPoint = "sk_value")]
      internal extern static IntPtr openssl_sk_value(IntPtr st, int idx);
      [DllImport(ssleay32_dll, EntryPoint = "sk_free")]
      internal extern static void openssl_sk_free(IntPtr st);
      [DllImport(ssleay32_dll, EntryPoint = "sk_num")]
      internal extern static int openssl_sk_num(IntPtr st);



      [DllImport(ssleay32_dll, EntryPoint = "OPENSSL_sk_pop")]
      internal extern static IntPtr OPENSSL_sk_pop(IntPtr st);
      [DllImport(ssleay32_dll, EntryPoint = "OPENSSL_sk_value")]
      internal extern static IntPtr OPENSSL_sk_value(IntPtr st, int idx);
      [DllImport(ssleay32_dll, EntryPoint = "OPENSSL_sk_free")]
      internal extern static void OPENSSL_sk_free(IntPtr st);
      [DllImport(ssleay32_dll, EntryPoint = "OPENSSL_sk_num")]
      internal extern static int OPENSSL_sk_num(IntPtr st);

      /// <summary>
      /// Delegate types that let the sk_* fields point at either export set.
      /// </summary>
      internal delegate IntPtr dlg_sk_pop(IntPtr st);
      internal delegate IntPtr dlg_sk_value(IntPtr st, int idx);
      internal delegate void dlg_sk_free(IntPtr st);
      internal delegate int dlg_sk_num(IntPtr st);
      
      internal static dlg_sk_pop sk_pop;
      internal static dlg_sk_value sk_value;
      internal static dlg_sk_free sk_free;
      internal static dlg_sk_num sk_num;


      /// <summary>
      /// Two overloads of one export: the IntPtr form passes a pointer to the input pointer, which
      /// OpenSSL advances past the parsed bytes; the byte[] form passes the managed array by
      /// reference.
      /// </summary>
      [DllImport(libeay32_dll, EntryPoint = "d2i_X509")]
      internal extern static IntPtr d2i_X509(IntPtr ppx, ref IntPtr inbufptr, UInt32 len);
      [DllImport(libeay32_dll, EntryPoint = "d2i_X509")]
      internal extern static IntPtr d2i_X509(IntPtr ppx, ref byte[] inbuf, UInt32 len);

      [DllImport(libeay32_dll, EntryPoint = "ASN1_OBJECT_free")]
      internal extern static void ASN1_OBJECT_free(IntPtr a);

      [DllImport(libeay32_dll, EntryPoint = "OBJ_txt2obj")]
      internal extern static IntPtr OBJ_txt2obj([MarshalAs(UnmanagedType.LPStr)] string s, int no_name);

      [DllImport(libeay32_dll, EntryPoint = "X509_get_ext_by_OBJ")]
      internal extern static int X509_get_ext_by_OBJ(IntPtr px, IntPtr oid, int lastpos);

      [DllImport(libeay32_dll, EntryPoint = "X509_get_ext")]
      internal extern static IntPtr X509_get_ext(IntPtr px, int pos);

      [DllImport(libeay32_dll, EntryPoint = "X509V3_EXT_d2i")]
      internal extern static IntPtr X509V3_EXT_d2i(IntPtr ext);

      [DllImport(libeay32_dll, EntryPoint = "X509_EXTENSION_get_data")]
      internal extern static IntPtr X509_EXTENSION_get_data(IntPtr ext);

      [DllImport(libeay32_dll, EntryPoint = "X509_free")]
      internal extern static void X509_free(IntPtr px);

      [DllImport(libeay32_dll, EntryPoint = "EVP_PKEY_free")]
      internal extern static void EVP_PKEY_free(IntPtr pKey);

      [DllImport(libeay32_dll, EntryPoint = "PKCS12_free")]
      internal extern static void PKCS12_free(IntPtr pP12);

      [DllImport(libeay32_dll, EntryPoint = "d2i_PKCS12")]
      internal extern static IntPtr d2i_PKCS12(IntPtr ppP12, ref IntPtr inbufptr, UInt32 len);

      /// <summary>
      /// Two overloads of one export: ref IntPtr pCA receives the CA chain, while the IntPtr form
      /// lets the caller pass IntPtr.Zero when no chain is wanted.
      /// </summary>
      [DllImport(libeay32_dll, EntryPoint = "PKCS12_parse")]
      internal extern static int PKCS12_parse(IntPtr pP12, IntPtr szPassword, ref IntPtr pKey, ref IntPtr pCert, ref IntPtr pCA);
      [DllImport(libeay32_dll, EntryPoint = "PKCS12_parse")]
      internal extern static int PKCS12_parse(IntPtr pP12, IntPtr szPassword, ref IntPtr pKey, ref IntPtr pCert, IntPtr ppCA);
      /// <summary>
      /// Same argument shape as the second PKCS12_parse overload, but loaded from libLinuxUtil.so.
      /// </summary>
      [DllImport("libLinuxUtil.so", EntryPoint = "PKCS12_parse_fips")]
      internal extern static int PKCS12_parse_fips(IntPtr pP12, IntPtr szPassword, ref IntPtr pKey, ref IntPtr pCert, IntPtr ppCA);

      [DllImport(ssleay32_dll, EntryPoint = "SSL_CTX_use_certificate")]
      internal extern static int SSL_CTX_use_certificate(IntPtr ctx, IntPtr x);

      [DllImport(ssleay32_dll, EntryPoint = "SSL_CTX_use_certificate_ASN1")]
      internal extern static int SSL_CTX_use_certificate_ASN1(IntPtr ctx, int len, IntPtr d);

      [DllImport(ssleay32_dll, EntryPoint = "SSL_CTX_use_PrivateKey")]
      internal extern static int SSL_CTX_use_PrivateKey(IntPtr ctx, IntPtr d);

      [DllImport(ssleay32_dll, EntryPoint = "SSL_CTX_use_RSAPrivateKey_ASN1")]
      internal extern static int SSL_CTX_use_RSAPrivateKey_ASN1(IntPtr ctx, IntPtr d, int len);

      /// <summary>
      /// cb is marshaled to a function pointer for this call only; the caller must keep the
      /// delegate reachable for as long as the context can still invoke it.
      /// </summary>
      [DllImport(ssleay32_dll, EntryPoint = "SSL_CTX_set_verify")]
      internal extern static void SSL_CTX_set_verify(IntPtr ctx, int mode, SSL_verify_cb cb);

      internal delegate int SSL_verify_cb(int preverify_ok, IntPtr x509_ctx);

      // crypto functions
      [DllImport(ssleay32_dll, EntryPoint = "X509_STORE_CTX_get_current_cert")]
      internal extern static IntPtr X509_STORE_CTX_get_current_cert(IntPtr ctx);

      [DllImport(ssleay32_dll, EntryPoint = "X509_STORE_CTX_get1_chain")]
      internal extern static IntPtr X509_STORE_CTX_get1_chain(IntPtr ctx);

      [DllImport(ssleay32_dll, EntryPoint = "X509_NAME_oneline")]
      internal extern static IntPtr X509_NAME_oneline(IntPtr a, IntPtr buf, int size);

      [DllImport(ssleay32_dll, EntryPoint = "X509_get_subject_name")]
      internal extern static IntPtr X509_get_subject_name(IntPtr x509);

      /// <summary>
      /// Two overloads of one export; with ref IntPtr, OpenSSL writes the encoding at *buf and
      /// advances the pointer, and the return value is the encoded length.
      /// </summary>
      [DllImport(ssleay32_dll, EntryPoint = "i2d_X509")]
      internal extern static int i2d_X509(IntPtr x509, ref IntPtr buf);

      [DllImport(ssleay32_dll, EntryPoint = "i2d_X509")]
      internal extern static int i2d_X509(IntPtr x509, ref byte[] buf);

      /// <summary>
      /// Frees memory OpenSSL allocated, such as the string X509_NAME_oneline returns when buf is
      /// IntPtr.Zero.
      /// </summary>
      [DllImport(libeay32_dll, EntryPoint = "CRYPTO_free")]
      internal extern static void CRYPTO_free(IntPtr ptr);

      /// <summary>
      /// Pops the oldest code from the calling thread's OpenSSL error queue; 0 means the queue is
      /// empty. GetLastOpenSslError loops on it.
      /// </summary>
      [DllImport(libeay32_dll, EntryPoint = "ERR_get_error")]
      internal extern static uint ERR_get_error();

      [DllImport(libeay32_dll, EntryPoint = "ERR_error_string_n")]
      internal extern static void ERR_error_string_n(uint e, IntPtr buf, uint len);

      /// <summary>
      /// Runs once before first use: OnLoad prepares the native library, then the firmware version
      /// decides which stack exports the sk_* delegates call.
      /// </summary>
      static CrestronFileTransferClient() {
         OnLoad();
         if (InitialParametersClass.m_FirmwareVersionAsVersion < minPEMCertsFirmware) {
            sk_pop = new dlg_sk_pop(openssl_sk_pop);
            sk_value = new dlg_sk_value(openssl_sk_value);
            sk_free = new dlg_sk_free(openssl_sk_free);
            sk_num = new dlg_sk_num(openssl_sk_num);
         }
         else {
            sk_pop = new dlg_sk_pop(OPENSSL_sk_pop);
            sk_value = new dlg_sk_value(OPENSSL_sk_value);
            sk_free = new dlg_sk_free(OPENSSL_sk_free);
            sk_num = new dlg_sk_num(OPENSSL_sk_num);
         }
      }

      /// <summary>
      /// Reads a NUL-terminated native string: length from strlen, bytes copied into a managed
      /// array, then decoded as ASCII, which turns any byte above 0x7F into '?'. A null pointer or
      /// zero length gives string.Empty.
      /// </summary>
      internal static string PtrToStringAnsi(IntPtr ptr) {
         string s = string.Empty;
         if(ptr != IntPtr.Zero) {
            int length = NativeInterop.CoreDLL.strlen(ptr);
            if (length > 0) {
               byte[] strbuf = new byte[length];
               System.Runtime.InteropServices.Marshal.Copy(ptr, strbuf, 0, length);
               s = System.Text.Encoding.ASCII.GetString(strbuf, 0, length);
            }
            else {
               s = string.Empty;
            }
         }
         return s;
      }

      /// <summary>
      /// Drains the calling thread's OpenSSL error queue: returns the first code popped and appends
      /// each code's text plus CRLF to msg. For a queue holding codes A then B, the result is A and
      /// msg is textA\r\ntextB\r\n; an empty queue gives 0 and an empty msg. Exceptions are
      /// swallowed, and the 512-byte native buffer is freed in finally once allocated.
      /// </summary>
      internal static UInt32 GetLastOpenSslError(out string msg) {
         UInt32 error = 0;
         msg = string.Empty;
         // get last openssl error
         IntPtr buf = IntPtr.Zero;
         try {
            // allocate buffer to receive open ssl error messages
            buf = Marshal.AllocHGlobal(512);
            // create .net byte array to hold message chars
            byte[] strbuf = new byte[512];
            UInt32 e = ERR_get_error();
            error = e;
            while (e != 0) {
               // get error message for e
               ERR_error_string_n(e, buf, 512);
               // convert to .net ascii string and copy into strbuf
               int j = 0;
               // Copies bytes up to the NUL ending the message ERR_error_string_n wrote, so j ends
               // as the message length.
               while ((strbuf[j] = Marshal.ReadByte(buf, j)) != 0 && j < strbuf.Length)
                  j++;
               msg += string.Format("{0}\r\n", System.Text.Encoding.ASCII.GetString(strbuf, 0, j));
               // get next error
               e = ERR_get_error();
            }
         }
         catch { }
         finally {
            if (buf != IntPtr.Zero)
               Marshal.FreeHGlobal(buf);
         }
         return error;
      }

      /// <summary>
      /// Static response callback for the newer-firmware, non-Mono DoCommand path, with this client
      /// as user data. Body bytes arrive after headers, so the first body call closes
      /// _headerStream; each chunk is written to _responseStream, and a zero-length call marks it
      /// Eos. After an exception it returns 0 instead of size * nmemb, so the native side sees
      /// fewer bytes taken.
      /// </summary>
      private static int ResponseStream(IntPtr buffer, int size, int nmemb, IntPtr response) {
         int length = size * nmemb;
         try {
            if (response != IntPtr.Zero) {
               // Casting the IntPtr back to GCHandle recovers the handle registered as user data;
               // IsAllocated and Target guard against a freed or empty handle.
               if (((GCHandle)response).IsAllocated) {
                  if (((GCHandle)response).Target != null) {
                     CrestronFileTransferClient self = ((GCHandle)response).Target as CrestronFileTransferClient;

                     if (self != null) {
                        AsyncStream hstream = self._headerStream;
                        if (hstream != null) {
                           if (!hstream.Eos) {
                              hstream.SetEos();
                           }
                        }

                        AsyncStream stream = self._responseStream;
                        if (stream != null) {
                           if (length > 0) {
                              // AsyncStream takes the native pointer directly, so no managed copy
                              // is made on this path.
                              stream.Write(buffer, 0, length);
                           } else {
                              if (!stream.Eos) {
                                 stream.SetEos();
                              }
                           }
                        }
                     }
                     else {
                        throw new Exception("Response object is not an ftc");
                     }
                  }
               }
            }
         } catch (Exception ex) {
            ErrorLog.Error("ResponseStream exception: " + ex.ToString() + "\r\n");
            length = 0;
         }
         return length;
      }

      /// <summary>
      /// Static response callback for DispatchRequestCF, with a GCHandle to the response stream as
      /// user data. An AsyncStream takes the native pointer directly and gets Eos on a zero-length
      /// call; any other Stream gets a managed copy and ignores zero-length calls. For size 1 and
      /// nmemb 512, 512 bytes are written and 512 is returned.
      /// </summary>
      private static int ResponseCallbackFunc(IntPtr buffer, int size, int nmemb, IntPtr response) {
         int length = size * nmemb;
         try {
            if (response != IntPtr.Zero) {
               if (((GCHandle)response).IsAllocated) {
                  if (((GCHandle)response).Target != null) {
                     Stream stream = ((GCHandle)response).Target as Stream;

                     if (stream != null) {
                        if (stream is AsyncStream) {
                           if (length > 0) {
                              ((AsyncStream)stream).Write(buffer, 0, length);
                           } else {
                              if (!((AsyncStream)stream).Eos) {
                                 ((AsyncStream)stream).SetEos();
                              }
                           }
                        }
                        else if (length > 0) {
                           // Plain streams only accept managed arrays, so the native bytes are
                           // copied first.
                           byte[] b = new byte[length];
                           Marshal.Copy(buffer, b, 0, length);
                           stream.Write(b, 0, length);
                        }
                     }
                     else {
                        throw new Exception("Response object is not a stream");
                     }
                  }
               }
            }
         } catch (Exception ex) {
            ErrorLog.Error("Input Stream exception: " + ex.ToString() + "\r\n");
            length = 0;
         }
         return length;
      }
      /// <summary>
      /// Mono/.NET counterpart of ResponseCallbackFunc: the user-data argument is ignored and the
      /// stream comes from _response, set by DispatchRequestMono. A null _response still returns
      /// size * nmemb, so the bytes are dropped without an error.
      /// </summary>
      private int ResponseCallbackFunc2(IntPtr buffer, int size, int nmemb, IntPtr unused) {
         int length = size * nmemb;
         try {
            if (_response != null) {
               if (_response != null) {
                  Stream stream = _response;

                  if (stream != null) {
                     if (stream is AsyncStream) {
                        if (length > 0) {
                           ((AsyncStream)stream).Write(buffer, 0, length);
                        } else {
                           if (!((AsyncStream)stream).Eos) {
                              ((AsyncStream)stream).SetEos();
                           }
                        }
                     }
                     else if (length > 0) {
                        byte[] b = new byte[length];
                        Marshal.Copy(buffer, b, 0, length);
                        stream.Write(b, 0, length);
                     }
                  }
               }
               else {
                  throw new Exception("Response object is not a stream");
               }
            }
         } catch (Exception ex) {
            ErrorLog.Error("Input Stream exception: " + ex.ToString() + "\r\n");
            length = 0;
         }
         return length;
      }

      /// <summary>
      /// Static request callback for the newer-firmware, non-Mono DoCommand path, with this client
      /// as user data. It publishes the native buffer and its capacity, signals dataAccept so a
      /// StreamWrite caller can fill it, then blocks on waitOnData for up to DefaultAsyncWaitTime.
      /// It returns bytesSent on wake, 0x10000000 on timeout or after disposal, and 0 after an
      /// exception or without a usable handle.
      /// </summary>
      private static int RequestStream(IntPtr buffer, int size, int nmemb, IntPtr userObject) {
         try {
            if (userObject != IntPtr.Zero) {
               if (((GCHandle)userObject).IsAllocated) {
                  if (((GCHandle)userObject).Target != null) {
                     CrestronFileTransferClient self = ((GCHandle)userObject).Target as CrestronFileTransferClient;

                     if (self != null) {
                        if (self._disposed) {
                           return 0x10000000;
                        }
                        self.BufferSize = size * nmemb;
                        self.streamBuffer = buffer;
                        // waitOnData must be cleared before the writer is released, or a signal
                        // left from an earlier round would end the wait before any data is copied.
                        self.waitOnData.Reset();
                        self.dataAccept.Set();
                        // A timeout returns 0x10000000 instead of a byte count, so a writer that
                        // never arrives does not block the native side forever.
                        if (!self.waitOnData.Wait(self.DefaultAsyncWaitTime))
                           return 0x10000000;
                        return self.bytesSent;
                     }
                     else
                        throw new Exception("Response object is not an ftc");
                  }
               }
            }
         } catch (Exception ex) {
            ErrorLog.Error("RequestStream exception: " + ex.ToString() + "\r\n");
         }
         return 0;
      }

      /// <summary>
      /// Per-call response callback for the older-firmware or Mono/.NET DoCommand path. Body bytes
      /// close the header stream and go to _responseStream, and a zero-length call marks
      /// _responseStream Eos. After disposal it returns 0 without touching the streams.
      /// </summary>
      private int GetStream(IntPtr buffer, int size, int nmemb, IntPtr data) {
         int length = 0;

         if (!_disposed) {

            if (_headerStream != null) {
               if (!_headerStream.Eos) {
                  _headerStream.SetEos();
               }
            }

            length = size * nmemb;
            if (length > 0) {
               try {
                  // A failed write is logged, yet length is still returned, so the native side
                  // treats the chunk as consumed.
                  _responseStream.Write(buffer, 0, length);
               } catch (Exception ex) {
                  ErrorLog.Error("Input Stream exception: " + ex.ToString() + "\r\n");
               } finally {
                  if (_verbose)
                     ErrorLog.Info("dataReceived Event. Length: {0}\r\n", length);
               }

            } else {
               _responseStream.SetEos();
            }
         }
         return length;
      }

      /// <summary>
      /// Per-call request callback with the same handshake as RequestStream. bytesSent is zeroed
      /// before waiting, so when StreamClose releases the wait without a write, the callback
      /// returns 0.
      /// </summary>
      private int PostStream(IntPtr buffer, int size, int nmemb, IntPtr response) {
         if (_disposed) {
            return 0x10000000;
         }
         BufferSize = size * nmemb;
         streamBuffer = buffer;
         bytesSent = 0;
         waitOnData.Reset();
         dataAccept.Set();
         if (!waitOnData.Wait(DefaultAsyncWaitTime))
            return 0x10000000;
         return bytesSent;
      }

      /// <summary>
      /// Ends a streamed upload: clears dataAccept so no further StreamWrite round starts, and sets
      /// waitOnData to release a request callback still waiting.
      /// </summary>
      internal void StreamClose() {
         dataAccept.Reset();
         waitOnData.Set();
      }

      /// <summary>
      /// Per-call header callback: writes each chunk to _headerStream and returns its length even
      /// when the write throws; zero-length calls do nothing here.
      /// </summary>
      private int HeadStream(IntPtr buffer, int size, int nmemb, IntPtr response) {
         int length = nmemb * size;
         if (length > 0) {
            try {
                  _headerStream.Write(buffer, 0, length);
            } catch (Exception ex) {
               ErrorLog.Error("Header Stream exception: " + ex.ToString() + "\r\n");
            } finally {
               if (_verbose)
                     ErrorLog.Info("headerReceived Event. Length: {0}\r\n", length);
            }
         }
         return length;
      }
      /// <summary>
      /// Static header callback for DispatchRequestCF, with a GCHandle to _headerStream as user
      /// data; the AsyncStream and plain Stream handling matches ResponseCallbackFunc.
      /// </summary>
      private static int HeaderCallbackFunc(IntPtr buffer, int size, int nmemb, IntPtr response) {
         int length = size * nmemb;
         try {
            if (response != IntPtr.Zero) {
               if (((GCHandle)response).IsAllocated) {
                  if (((GCHandle)response).Target != null) {
                     Stream stream = ((GCHandle)response).Target as Stream;

                     if (stream != null) {
                        if (stream is AsyncStream) {
                           if (length > 0) {
                              ((AsyncStream)stream).Write(buffer, 0, length);
                           } else {
                              if (!((AsyncStream)stream).Eos) {
                                 ((AsyncStream)stream).SetEos();
                              }
                           }
                        } else if (length > 0) {
                           byte[] b = new byte[length];
                           Marshal.Copy(buffer, b, 0, length);
                           stream.Write(b, 0, length);
                        }
                     }
                     else {
                        throw new Exception("Response object is not a stream");
                     }
                  }
               }
            }
         } catch (Exception ex) {
            ErrorLog.Error("Input Stream exception: " + ex.ToString() + "\r\n");
            length = 0;
         }
         return length;
      }
      /// <summary>
      /// Mono/.NET header callback: ignores its user data and writes to _headerStream, and a
      /// zero-length call marks it Eos.
      /// </summary>
      private int HeaderCallbackFunc2(IntPtr buffer, int size, int nmemb, IntPtr unused) {
         int length = size * nmemb;
         try {
            if (_headerStream != null) {
               if (length > 0) {
                  _headerStream.Write(buffer, 0, length);
               } else {
                     if (!_headerStream.Eos) {
                        _headerStream.SetEos();
                     }
               }
            }
         } catch (Exception ex) {
            ErrorLog.Error("Input Stream exception: " + ex.ToString() + "\r\n");
            length = 0;
         }
         return length;
      }

      /// <summary>
      /// Feeds request bytes to the native side from a caller's thread, one handshake per round:
      /// wait for a request callback to offer a buffer, copy at most BufferSize bytes, record the
      /// count in bytesSent and release the callback. With aSize 10000 and BufferSize 4096, the
      /// rounds copy 4096, 4096 and 1808 and return 10000. If no buffer is offered within
      /// DefaultAsyncWaitTime, it releases any waiting callback and returns 0 rather than the bytes
      /// already sent.
      /// </summary>
      internal int StreamWrite(byte[] aBuffer, int aOffset, int aSize) {
         int transmitLen = 0;
         while (aSize > 0) {
            if (dataAccept.Wait(DefaultAsyncWaitTime)) {
               int flushed = SendAsMuchAsPossible(aBuffer, aOffset, aSize, streamBuffer);
               aSize -= flushed;
               aOffset += flushed;
               transmitLen += flushed;
               bytesSent = flushed;
               // Clearing dataAccept before setting waitOnData makes the next round wait for a
               // fresh buffer instead of writing into this one again.
               dataAccept.Reset();
               waitOnData.Set();
            } else {
               dataAccept.Reset();
               waitOnData.Set();
               return 0;
            }
         }
         return transmitLen;
      }

      /// <summary>
      /// Copies min(aSize, BufferSize) bytes from aBuffer at aOffset into the native buffer and
      /// returns that count; for aSize 100 and BufferSize 4096 it copies 100.
      /// </summary>
      private int SendAsMuchAsPossible(byte[] aBuffer, int aOffset, int aSize, IntPtr stream) {
         int transmitLen = 0;
         if (BufferSize >= aSize)
            transmitLen = aSize;
         else
            transmitLen = BufferSize;
         System.Runtime.InteropServices.Marshal.Copy(aBuffer, aOffset, stream, transmitLen);
         return transmitLen;
      }

      /// <summary>
      /// Copies exactly aSize bytes from native memory into aBuffer at aOffset, with no capacity
      /// check, and returns aSize.
      /// </summary>
      private int ReadAsMuchAsPossible(byte[] aBuffer, int aOffset, int aSize, IntPtr stream) {
         System.Runtime.InteropServices.Marshal.Copy(stream, aBuffer, aOffset, aSize);
         return aSize;
      }

      // called back by ftc to get request data from stream
      private static int RequestCallbackFunc(IntPtr buffer, int size, int nmemb, IntPtr request) {
         // Reads up to size * nmemb bytes from the Stream held in the GCHandle user data and
         // copies them into the native buffer; the Stream.Read count is returned, so 0 at end of
         // stream ends the upload, and an exception also returns 0.
         int length = size * nmemb;
         int bytesRead = 0;
         try {
            if (request != IntPtr.Zero) {
               if (((GCHandle)request).IsAllocated) {
                  if (((GCHandle)request).Target != null) {
                     Stream stream = ((GCHandle)request).Target as Stream;
                     if (stream != null) {
                        byte[] rBuffer = new byte[length];
                        bytesRead = stream.Read(rBuffer, 0, length);
                        if (bytesRead != 0) {
                           Marshal.Copy(rBuffer, 0, buffer, bytesRead);
                        }
                     } else {
                        ErrorLog.Error(" Request object is not a stream");
                     }
                  }
               }
            }
         } catch (Exception ex) {
            ErrorLog.Error("Output Stream exception: " + ex.ToString() + "\r\n");
            bytesRead = 0;
         }
         return bytesRead;
      }
      /// <summary>
      /// Mono/.NET counterpart of RequestCallbackFunc reading from _request; a null _request is
      /// logged and returns 0.
      /// </summary>
      private int RequestCallbackFunc2(IntPtr buffer, int size, int nmemb, IntPtr unused) {
         int length = size * nmemb;
         int bytesRead = 0;
         try {
               
               Stream stream = _request;
               if (stream != null) {
                  byte[] rBuffer = new byte[length];
                  bytesRead = stream.Read(rBuffer, 0, length);
                  if (bytesRead != 0) {
                     Marshal.Copy(rBuffer, 0, buffer, bytesRead);
                  }
               } else {
                  ErrorLog.Error(" Request object is not a stream");
               }
            
         } catch (Exception ex) {
            ErrorLog.Error("Output Stream exception: " + ex.ToString() + "\r\n");
            bytesRead = 0;
         }
         return bytesRead;
      }
      /// <summary>
      /// Handshake events between the request callbacks and StreamWrite: dataAccept means a native
      /// buffer is ready to fill, waitOnData means the fill is done. Both constructor arguments are
      /// false, so the events start unset and are reset explicitly by the code.
      /// </summary>
      CEvent dataAccept = new CEvent(false, false);
      CEvent waitOnData = new CEvent(false, false);
      /// <summary>
      /// Native buffer from the latest request callback; it is valid only while that callback is
      /// blocked waiting.
      /// </summary>
      IntPtr streamBuffer = (IntPtr)0;
      /// <summary>
      /// Milliseconds for each handshake wait; 120000 is two minutes.
      /// </summary>
      int _defaultAsyncWaitTime = 120000;

      /// <summary>
      /// The public constructor creates the critical section and marks it as owned, so Close
      /// disposes it.
      /// </summary>
      public CrestronFileTransferClient() : this(new CCriticalSection()) { _ownCC = true; }

      /// <summary>
      /// Creates the native client first, then both AsyncStreams on the shared critical section;
      /// the instance callback delegates are built only on Mono/.NET, the runtime whose dispatch
      /// path uses them.
      /// </summary>
      internal CrestronFileTransferClient(CCriticalSection streamThreadCriticalSection) {
         _objClient = CreateClient();
         _streamThreadCriticalSection = streamThreadCriticalSection;
         _responseStream = new AsyncStream(_streamThreadCriticalSection);
         _headerStream = new AsyncStream(_streamThreadCriticalSection);
         _sslCtxCallback = new SslCtxCallback(_sslCtxCB);
         _progressCBDlg = new ProgressCallBack(ProgressCB);
         if (InitialParametersClass.IsRunningOnMonoOrDotNet()) {
            InitializeFunctionPointers();
         }
      }
      /// <summary>
      /// Builds the three instance delegates and holds each in a normal GCHandle so it stays
      /// reachable while native code keeps its function pointer.
      /// </summary>
      private void InitializeFunctionPointers() {
         StreamCallBack rcb = new StreamCallBack(ResponseCallbackFunc2);
         ResponseCallbackFunc2Handle = GCHandle.Alloc(rcb);
         ResponseCallbackFunc2Ptr = Marshal.GetFunctionPointerForDelegate(rcb);

         StreamCallBack hcb = new StreamCallBack(HeaderCallbackFunc2);
         HeaderCallbackFunc2Handle = GCHandle.Alloc(hcb);
         HeaderCallbackFunc2Ptr = Marshal.GetFunctionPointerForDelegate(hcb);

         StreamCallBack rhcb = new StreamCallBack(RequestCallbackFunc2);
         RequestCallbackFunc2Handle = GCHandle.Alloc(rhcb);
         RequestCallbackFunc2Ptr = Marshal.GetFunctionPointerForDelegate(rhcb);
      }

      /// <summary>
      /// Frees only allocated handles, so off Mono/.NET, where InitializeFunctionPointers never
      /// ran, it does nothing.
      /// </summary>
      private void FreeFunctionPointers() {
         if (ResponseCallbackFunc2Handle.IsAllocated) {
            ResponseCallbackFunc2Handle.Free();
         }
         if (HeaderCallbackFunc2Handle.IsAllocated) {
            HeaderCallbackFunc2Handle.Free();
         }
         if (RequestCallbackFunc2Handle.IsAllocated) {
            RequestCallbackFunc2Handle.Free();
         }
   }

   /// <summary>
   /// The finalizer falls back to Close so the native client is destroyed even when Dispose was
   /// never called.
   /// </summary>
   ~CrestronFileTransferClient() { Close(); }

      /// <summary>
      /// Native client handle; IntPtr.Zero after Close.
      /// </summary>
      private IntPtr _objClient = IntPtr.Zero;
      /// <summary>
      /// Handles to the user's progress delegate and client-certificate hook, replaced on each
      /// registration and freed by Close.
      /// </summary>
      GCHandle userProgressCB = new GCHandle();
      GCHandle SslCtxFunctionCB = new GCHandle();

      public void Abort() {
         Abort(_objClient);
      }

      public int DefaultAsyncWaitTime {
         get {
            return _defaultAsyncWaitTime;
         }
         set {
            _defaultAsyncWaitTime = value;
         }
      }

      /// <summary>
      /// Downloads url to localPath. The path is adjusted for Mono first, and if that throws, the
      /// original path is used after logging. The native result code is returned as is.
      /// </summary>
      public int GetFile(string url, string localPath) {
         CheckIfDisposed();

         try {
            // AdjustPathForMono takes the path by ref and may rewrite it before it reaches the
            // native call.
            Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref localPath);
         }
         catch (Exception ex) {
            Crestron.Infrastructure.Logger.Exception("GetFile: Unable to adjust path", ex);
         }  
         return GetFileByURL(_objClient, url, localPath);
      }

      /// <summary>
      /// Same path handling as GetFile, then an upload of localPath to url.
      /// </summary>
      public int PutFile(string url, string localPath) {
         CheckIfDisposed();
         try {
            Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref localPath);
         } catch (Exception ex) {
            Crestron.Infrastructure.Logger.Exception("PutFile: Unable to adjust path", ex);
         }  
         return PutFileByURL(_objClient, url, localPath);
      }

      /// <summary>
      /// Same path handling as GetFile, then a POST of localPath to url.
      /// </summary>
      public int PostFile(string url, string localPath) {
         CheckIfDisposed();
         try {
            Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref localPath);
         } catch (Exception ex) {
            Crestron.Infrastructure.Logger.Exception("PostFile: Unable to adjust path", ex);
         }  
         return PostFileByURL(_objClient, url, localPath);
      }

      public int SetUserName(string name) { CheckIfDisposed(); return SetUserName(_objClient, name); }

      public int SetPassword(string password) { CheckIfDisposed(); return SetPassword(_objClient, password); }

      public int SetProxyAuthMethod(FTCAuthMethod authMethod) { return SetProxyAuthMethod(_objClient, authMethod); }

      public int SetHttpAuthMethod(FTCAuthMethod authMethod) { return SetHttpAuthMethod(_objClient, authMethod); }

      public int SetProxyType(FTCProxyType proxyType) { CheckIfDisposed(); return SetProxyType(_objClient, proxyType); }

      public int SetProxy(string proxyNameOrIP) { CheckIfDisposed(); return SetProxy(_objClient, proxyNameOrIP); }

      public int SetProxyPort(ushort proxyPort) { CheckIfDisposed(); return SetProxyPort(_objClient, proxyPort); }

      public int SetProxyUserName(string name) { CheckIfDisposed(); return SetProxyUserName(_objClient, name); }

      public int SetProxyPassword(string password) { CheckIfDisposed(); return SetProxyPassword(_objClient, password); }

      public int SetPeerVerification(bool verifyPeer) { CheckIfDisposed(); return SetPeerVerification(_objClient, verifyPeer); }

      public int SetHostVerification(bool verifyHost) { CheckIfDisposed(); return SetHostVerification(_objClient, verifyHost); }

      /// <summary>
      /// _verbose is cached so the managed callbacks can log chunk lengths as well.
      /// </summary>
      public int SetVerbose(bool verbose) { CheckIfDisposed(); _verbose = verbose; return SetVerbose(_objClient, verbose); }

      public int SetExtraVerbose(bool verbose) { CheckIfDisposed(); _ExtraVerbose = verbose; return SetExtraVerbose(_objClient, verbose); }

      public int SetKeepAlive(bool keepAlive) { CheckIfDisposed(); return SetKeepAlive(_objClient, keepAlive); }

      /// <summary>
      /// Below firmware min150300AsReqdVersion the call does nothing and returns 0, without even
      /// the disposal check. Otherwise timeout must fit in a ushort, 0 to 65535; for example, 70000
      /// throws ArgumentException.
      /// </summary>
      public int SetTimeout(int timeout) {
         if (InitialParametersClass.m_FirmwareVersionAsVersion >= InitialParametersClass.min150300AsReqdVersion) {
            if (timeout < 0 || timeout > 0xFFFF)
               throw new ArgumentException("The value must be positive in the range of 0 to 65353", "timeout");
            CheckIfDisposed(); return SetTimeout(_objClient, (ushort)timeout);
         }
         return 0;
     }

      public int SetIncludeHeaders(bool includeHeaders) { CheckIfDisposed(); return SetIncludeHeaders(_objClient, includeHeaders); }

      /// <summary>
      /// Same Mono path adjustment as the file transfers, applied to a CA certificate path.
      /// </summary>
      public int SetCACertificate(string certificatePath) {
         CheckIfDisposed();
         try {
            Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref certificatePath);
         } catch (Exception ex) {
            Crestron.Infrastructure.Logger.Exception("SetCACertificate: Unable to adjust path", ex);
         }  
         return SetCACertificate(_objClient, certificatePath);
      }

      public int SetCAPath(string certificatePath) {
         CheckIfDisposed();
         try {
            Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref certificatePath);
         } catch (Exception ex) {
            Crestron.Infrastructure.Logger.Exception("SetCAPath: Unable to adjust path", ex);
         }  
         return SetCAPath(_objClient, certificatePath);
      }


      /// <summary>
      /// These internal certificate and key setters pass strings unchanged, without the Mono path
      /// adjustment used for CA paths.
      /// </summary>
      internal int SetClientCertificate(string szClientCertificatePath) {
         CheckIfDisposed(); return SetClientCertificate(_objClient, szClientCertificatePath);
      }

      internal int SetBearerAccessToken(string szBearerToken) {
         CheckIfDisposed(); return SetBearerAccessToken(_objClient, szBearerToken);
      }

      internal int SetSslCertPassWord(string szCertPassWord) {
         CheckIfDisposed(); return SetSslCertPassWd(_objClient, szCertPassWord);
      }

      internal int SetSslCertType(string szSslCertType) {
         CheckIfDisposed(); return SetSslCertType(_objClient, szSslCertType);
      }

      internal int SetSslKey(string szSslKeyPath) {
         CheckIfDisposed(); return SetSslKey(_objClient, szSslKeyPath);
      }

      internal int SetSslKeyPassWord(string szSslKeyPassWord) {
         CheckIfDisposed(); return SetSslKeyPassWd(_objClient, szSslKeyPassWord);
      }

      internal int SetSslKeyType(string szSslKeyType) {
         CheckIfDisposed(); return SetSslKeyType(_objClient, szSslKeyType);
      }

      /// <summary>
      /// Values outside the int range only log a warning and are then cast, keeping the low 32
      /// bits: 3000000000 becomes -1294967296.
      /// </summary>
      public int SetPostFieldSize(long size) {
         CheckIfDisposed();
         if (size > Int32.MaxValue || size < Int32.MinValue) {
            ErrorLog.Warn("The Size is too large to Post. Limited to 32-bit values");
         }
         return SetPostFieldSize(_objClient, (int)size);
      }

      public int SetPostFieldSize(int size) { CheckIfDisposed(); return SetPostFieldSize(_objClient, size); }

      public int SetHeader(string header) { CheckIfDisposed(); return SetHeader(_objClient, header); }

      internal int SetRedirect(bool follow) { CheckIfDisposed(); return SetReDir(_objClient, follow); }

      /// <summary>
      /// Same 0 to 65535 range as SetTimeout, checked before the disposal check.
      /// </summary>
      internal int SetMaxRedirect(int max) {
         if (max < 0 || max > 0xFFFF) throw new ArgumentException("The value must be positive in the range from 0 to 65353", "max");
         CheckIfDisposed(); return SetMaxReDirs(_objClient, (ushort)max);
      }

      /// <summary>
      /// urlout stays empty unless the native call returns 0; the native string is decoded by
      /// PtrToStringAnsi and not freed here.
      /// </summary>
      public int GetEffectiveUrl(out string urlout) {
         CheckIfDisposed();
         urlout = string.Empty;
         IntPtr pData;
         int res = GetEffectiveUrl(_objClient, out pData);
         if (res == 0) {
            urlout = PtrToStringAnsi(pData);
         }
         return res;
      }


      internal int SetUrl(string urlIn) { CheckIfDisposed(); return SetUrl(_objClient, urlIn); }

      internal int SetHost(string hostNameOrIP) { CheckIfDisposed(); return SetHost(_objClient, hostNameOrIP); }

      internal int SetPort(ushort hostPort) { return SetPort(_objClient, hostPort); }

      internal int UseSslTlsTransfer(ushort desiredSslTlsSecurityLevel) { CheckIfDisposed(); return UseSslTlsTransfer(_objClient, desiredSslTlsSecurityLevel); }

      internal int SetMailOptFrom(string from) { return SetMailOptFrom(_objClient, from); }

      internal int SetMailRecipientsList(string to, string cc) {
         return SetMailRecipientsList(_objClient, to, cc);
      }

      /// <summary>
      /// Wraps response in a normal GCHandle as user data for pFunc for the duration of the native
      /// call and frees it afterwards, so pFunc must not keep the pointer past the return. Non-zero
      /// results are logged only when IsShowExtraEnabled is on.
      /// </summary>
      internal int SendMailMessage(IntPtr pFunc, object response) {
         GCHandle pResponse = GCHandle.Alloc(response, GCHandleType.Normal);
         int ret = SendMailMessage(_objClient, pFunc, (IntPtr)pResponse);
         if (ret != 0) {
            if (InitialParametersClass.IsShowExtraEnabled) {
               ErrorLog.Error("SendMail: Error code '" + ret + "'");
            }
         }
         pResponse.Free();
         return ret;
      }

      /// <summary>
      /// On newer firmware outside Mono/.NET, it uses the static callbacks with this client as
      /// response and request data and _headerStream as header data. Otherwise it builds per-call
      /// instance delegates. Both streams are then marked Eos so readers finish even without a
      /// zero-length callback. An exception leaves -1 as the result.
      /// </summary>
      internal int DoCommand(FTCCmdRequest cmdRequest) {
         CheckIfDisposed();
         int rv = -1;
         try {
            if ((InitialParametersClass.m_FirmwareVersionAsVersion >= minAllStaticCallbacksFirmware) && (!InitialParametersClass.IsRunningOnMonoOrDotNet())) {
               rv = DoCmd( responseStreamCallBackPtr, this, requestStreamCallBackPtr, this, responseCallBackPtr, _headerStream, cmdRequest);
            }
            else {
               StreamCallBack theGetStream = new StreamCallBack(GetStream);
               StreamCallBack thePostStream = new StreamCallBack(PostStream);
               StreamCallBack theHeadStream = new StreamCallBack(HeadStream);
               rv = DoCmd(theGetStream, thePostStream, theHeadStream, cmdRequest);
               // The KeepAlive calls keep the delegates reachable until DoCmd returns, since
               // native code holds their pointers during the call.
               GC.KeepAlive(theGetStream); GC.KeepAlive(thePostStream); GC.KeepAlive(theHeadStream);
            }
            if (!_headerStream.Eos) {
               _headerStream.SetEos();
            }
            if (!_responseStream.Eos) {
               _responseStream.SetEos();
            }
         } catch (Exception ex) {
            // ThreadAbortException is logged only with extra developer output on; other exceptions
            // are always logged.
            if (!(ex is System.Threading.ThreadAbortException) || InitialParametersClass.IsShowExtraDevEnabled) {
               ErrorLog.Error("\r\nDoCommand: Failed to call " + ex.ToString() + "\r\n");
            }
         }
         finally {
            // Runs even after an exception, releasing OpenSSL error state the native call left on
            // this thread.
            ERR_remove_thread_state(IntPtr.Zero);
         }
         return rv;
      }

      /// <summary>
      /// Converts each delegate to a function pointer; the caller keeps the delegates alive across
      /// the call.
      /// </summary>
      private int DoCmd(StreamCallBack pFuncIn, StreamCallBack pFuncOut, StreamCallBack pFuncHead, FTCCmdRequest cmdRequest) {
         return DoCmd(_objClient, Marshal.GetFunctionPointerForDelegate(pFuncIn),Marshal.GetFunctionPointerForDelegate(pFuncOut),Marshal.GetFunctionPointerForDelegate(pFuncHead), cmdRequest);
      }

      /// <summary>
      /// Registers a normal GCHandle per data object as callback user data, runs the command, then
      /// in finally clears each native data pointer before freeing its handle. If Close ran
      /// meanwhile, the client is gone, so only the handles are freed.
      /// </summary>
      private int DoCmd(IntPtr pFuncIn, object DataIn, IntPtr pFuncOut, object DataOut, IntPtr pFuncHead, object DataHead, FTCCmdRequest cmdRequest) {
         int rv = -1;
         GCHandle pDataIn = new GCHandle();
         GCHandle pDataOut = new GCHandle();
         GCHandle pDataHead = new GCHandle();
         try {
            pDataIn = GCHandle.Alloc(DataIn, GCHandleType.Normal);
            SetResponseCallBackData(_objClient, (IntPtr)pDataIn);

            pDataOut = GCHandle.Alloc(DataOut, GCHandleType.Normal);
            SetRequestCallBackData(_objClient, (IntPtr)pDataOut);

            pDataHead = GCHandle.Alloc(DataHead, GCHandleType.Normal);
            SetHeaderCallBackData(_objClient, (IntPtr)pDataHead);

            rv = DoCmd(_objClient, pFuncIn, pFuncOut, pFuncHead, cmdRequest);
         } finally {
            if (!_disposed) {
               // With the data pointer cleared first, a late static callback finds IntPtr.Zero and
               // skips its work instead of casting a freed handle.
               SetResponseCallBackData(_objClient, IntPtr.Zero);
               if (pDataIn.IsAllocated) {
                  pDataIn.Free();
               }
               SetRequestCallBackData(_objClient, IntPtr.Zero);
               if (pDataOut.IsAllocated) {
                  pDataOut.Free();
               }
               SetHeaderCallBackData(_objClient, IntPtr.Zero);
               if (pDataHead.IsAllocated) {
                  pDataHead.Free();
               }
            } else {
               if (pDataIn.IsAllocated) {
                  pDataIn.Free();
               }
               if (pDataOut.IsAllocated) {
                  pDataOut.Free();
               }
               if (pDataHead.IsAllocated) {
                  pDataHead.Free();
               }
            }
         }
         return rv;
      }

      /// <summary>
      /// Picks the Mono/.NET path, which passes state through instance fields, or the other
      /// runtime's path, which passes it through GCHandles.
      /// </summary>
      internal int DispatchRequest(FTCCmdRequest cmdRequest, string url, Stream request, Stream response) {
            if(InitialParametersClass.IsRunningOnMonoOrDotNet()) {
               return DispatchRequestMono(cmdRequest, url, request, response);
            }
            return DispatchRequestCF(cmdRequest, url, request, response);
      }
      /// <summary>
      /// Registers the static response and header callbacks, with a handle to _headerStream as
      /// header data, then dispatches with requestCallBackPtr. Afterwards _headerStream,
      /// _responseStream and a response that is an AsyncStream are marked Eos. A null url throws
      /// before the disposal check, and 87 stays the result if dispatch throws.
      /// </summary>
      private int DispatchRequestCF(FTCCmdRequest cmdRequest, string url, Stream request, Stream response) {
         if (url == null)
            throw new ArgumentException("url is null"); 
         CheckIfDisposed();
         int rv = 87;
         GCHandle pResponseHdr = new GCHandle();
         try {
            // The handle lives until finally, past the dispatch, so the header callback can use it
            // for the whole request.
            pResponseHdr = GCHandle.Alloc(_headerStream, GCHandleType.Pinned);
            this.SetResponseCallBack(responseCallBackPtr);

            this.SetHeaderCallBack(headerCallBackPtr);
            this.SetHeaderCallBackData((IntPtr)pResponseHdr);
            
            rv = DispatchRequestCF(requestCallBackPtr, cmdRequest, url, request, response);
            if (!_headerStream.Eos) {
               _headerStream.SetEos();
            }
            if (!_responseStream.Eos) {
               _responseStream.SetEos();
            }
            // The caller's own response stream is closed too, so a reader on it stops waiting even
            // if no zero-length call arrived.
            if (response != null && (response is AsyncStream)) {
               if (!(response as AsyncStream).Eos) {
                  (response as AsyncStream).SetEos();
               }
            }
         } catch (Exception ex) {
            if (!(ex is System.Threading.ThreadAbortException) || InitialParametersClass.IsShowExtraDevEnabled) {
               ErrorLog.Error(string.Format("Dispatch: Failed with exception {0}", ex));
            }
         } finally {
            ERR_remove_thread_state(IntPtr.Zero);

            if (pResponseHdr.IsAllocated)
               pResponseHdr.Free();
         }
         return rv;
      }
      /// <summary>
      /// Stores request and response in fields for the instance callbacks, registers their pointers
      /// and dispatches with no user data. Afterwards _headerStream and a response that is an
      /// AsyncStream are marked Eos; _request and _response keep their references after return.
      /// </summary>
      private int DispatchRequestMono(FTCCmdRequest cmdRequest, string url, Stream request, Stream response) {
         if (url == null)
            throw new ArgumentException("url is null"); 
         CheckIfDisposed();
         _request = request;
         _response = response;
         int rv = 87;
         try {
            this.SetResponseCallBack(ResponseCallbackFunc2Ptr);
            this.SetHeaderCallBack(HeaderCallbackFunc2Ptr);
            rv = DispatchRequestMono(RequestCallbackFunc2Ptr, cmdRequest, url);
            if (!_headerStream.Eos) {
               _headerStream.SetEos();
            }
            if (_response != null && (_response is AsyncStream)) {
               if (!(_response as AsyncStream).Eos) {
                  (_response as AsyncStream).SetEos();
               }
            }
         } catch (Exception ex) {
            if (!(ex is System.Threading.ThreadAbortException) || InitialParametersClass.IsShowExtraDevEnabled) {
               ErrorLog.Error(string.Format("Dispatch: Failed with exception {0}", ex));
            }
         } finally {
            ERR_remove_thread_state(IntPtr.Zero);
         }
         return rv;
      }

      /// <summary>
      /// Holds GCHandles to request and response for the duration of the native DispatchRequest and
      /// frees them in finally; 87 is returned if allocation or the call throws.
      /// </summary>
      private int DispatchRequestCF(IntPtr pFunc, FTCCmdRequest cmdRequest, string url, object request, object response) {
         int rtn = 87;
         GCHandle pRequest = new GCHandle();
         GCHandle pResponse = new GCHandle();
         try {
            pRequest = GCHandle.Alloc(request, GCHandleType.Pinned);
            pResponse = GCHandle.Alloc(response, GCHandleType.Pinned);
            rtn = DispatchRequest(_objClient, pFunc, cmdRequest, url, (IntPtr)pResponse, (IntPtr)pRequest);
         } catch (Exception ex) {
            if (!(ex is System.Threading.ThreadAbortException) || InitialParametersClass.IsShowExtraDevEnabled) {
               Crestron.Infrastructure.Logger.Exception(" Dispatch - lowest level", ex);
            }
         } finally {
            if (pRequest.IsAllocated) {
               pRequest.Free();
            }
            if (pResponse.IsAllocated) {
               pResponse.Free();
            }
         }
         return rtn;
      }
      /// <summary>
      /// Calls DispatchRequest with zero request and response data, since the Mono/.NET callbacks
      /// read fields instead.
      /// </summary>
      private int DispatchRequestMono(IntPtr pFunc, FTCCmdRequest cmdRequest, string url) {
         int rtn = 87;
         try {
            rtn = DispatchRequest(_objClient, pFunc, cmdRequest, url, IntPtr.Zero, IntPtr.Zero);
         } catch (Exception ex) {
            if (!(ex is System.Threading.ThreadAbortException) || InitialParametersClass.IsShowExtraDevEnabled) {
               Crestron.Infrastructure.Logger.Exception(" Dispatch - lowest level -> DispatchRequest", ex);
            }
         }
         return rtn;
      }

   /// <summary>
   /// Installs a hook that receives the SSL context; Server platforms throw NotSupportedException.
   /// Any earlier hook handle is freed first. On newer firmware outside Mono/.NET, the handle is
   /// registered as data and SslCtxCB is registered only if that returns 0. Otherwise
   /// _sslCtxCallback is registered and reads SslCtxFunctionCB directly.
   /// </summary>
   internal int SetClientCertFunction(ClientCertCallback pFunc) {
      int rv = 0;
      if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server) {
         throw new System.NotSupportedException("SetClientCertFunction is not supported on this platform.");
      }
      if (SslCtxFunctionCB.IsAllocated) {
         SslCtxFunctionCB.Free();
      }

      SslCtxFunctionCB = GCHandle.Alloc(pFunc);
      if ((InitialParametersClass.m_FirmwareVersionAsVersion >= CrestronFileTransferClient.minAllStaticCallbacksFirmware) && (!InitialParametersClass.IsRunningOnMonoOrDotNet())) {
            rv = SetSslCtxData(_objClient, (IntPtr)SslCtxFunctionCB);
            if (rv == 0) {
               rv = SetSslCtxFunction(_objClient, sslCtxCallbackPtr);
            }
      } else {
            rv = SetSslCtxFunction(_objClient, Marshal.GetFunctionPointerForDelegate(_sslCtxCallback));
      }

      return rv;
   }

      /// <summary>
      /// Recovers the ClientCertCallback from userptr and returns its result; a missing hook gives
      /// 0 and an exception -1.
      /// </summary>
      private static int SslCtxCB(IntPtr curl, IntPtr ssl_ctx, IntPtr userptr) {
         int ret = 0;
         try {
            if (userptr != IntPtr.Zero) {
               if (((GCHandle)userptr).IsAllocated) {
                  if (((GCHandle)userptr).Target != null) {
                     ClientCertCallback pFunc = ((GCHandle)userptr).Target as ClientCertCallback;
                     if (pFunc != null) {
                        ret = pFunc(ssl_ctx);
               }
            }
         }
      }
         }

         catch {
            ret = -1;
      }
         return ret;
   }

      /// <summary>
      /// Instance variant that reads the hook from SslCtxFunctionCB; the curl and userptr arguments
      /// are not used.
      /// </summary>
      private int _sslCtxCB(IntPtr curl, IntPtr ssl_ctx, IntPtr userptr) {
         int ret = 0;
         try {
            if (SslCtxFunctionCB.IsAllocated) {
               ClientCertCallback pFunc = (SslCtxFunctionCB.Target as ClientCertCallback);
               if (pFunc != null) {
                  ret = pFunc(ssl_ctx);
               }
            }
         }

         catch {
            ret = -1;
         }
         return ret;
      }

      public uint GetLastClientError() {
         CheckIfDisposed();
         return GetLastClientError(_objClient);
      }

      /// <summary>
      /// Uses a 150-character buffer; a non-zero native result yields "Unknown Error" instead of
      /// the message.
      /// </summary>
      public string GetLastClientStrError() {
         CheckIfDisposed();
         StringBuilder msg = new StringBuilder(150);
         int ret = GetLastClientStrError(_objClient, msg, (ushort)msg.Capacity);
         if (ret != 0) {
            return "Unknown Error";
         }
         return msg.ToString();
      }

      private int SetResponseCallBack(IntPtr pFunc) {
         return SetResponseCallBack(_objClient, pFunc);
      }

      private int SetHeaderCallBack(IntPtr pFunc) {
         return SetHeaderCallBack(_objClient, pFunc);
      }

      /// <summary>
      /// Returns 1 when the native export is missing, instead of throwing.
      /// </summary>
      private int SetHeaderCallBackData(IntPtr pData) { try { return SetHeaderCallBackData(_objClient, pData); } catch (MissingMethodException) { return 1; } }

      /// <summary>
      /// Registers ProgressCB, on Mono/.NET through the pointer of the instance delegate
      /// _progressCBDlg, with a GCHandle to pFunc as data. The previous handle is freed first. A
      /// null pFunc registers the callback with zero data, so ProgressCB returns 0.
      /// </summary>
      public int SetProgressCallBack(UserProgressCallBack pFunc, float freq) {
         CheckIfDisposed();

         int ret = 0;
         IntPtr pProgressCB = new IntPtr();

         if (userProgressCB.IsAllocated) {
            userProgressCB.Free();
         }
         if (InitialParametersClass.IsRunningOnMonoOrDotNet()) {
            pProgressCB = Marshal.GetFunctionPointerForDelegate(_progressCBDlg);
         }
         else {
            pProgressCB = progressCallBackPtr;
         }

         if (pFunc != null) {
            // The handle keeps pFunc reachable while native code holds its address as progress
            // data.
            userProgressCB = GCHandle.Alloc(pFunc);
            ret = SetProgressCallBack(_objClient, pProgressCB, (IntPtr)userProgressCB, freq);
         }
         else //if pFunc is null we always want the "default" callback
            ret = SetProgressCallBack(_objClient, pProgressCB, IntPtr.Zero, freq);

         return ret;
      }

      /// <summary>
      /// Recovers the UserProgressCallBack from clientData and returns its result; no handle gives
      /// 0 and an exception gives 1.
      /// </summary>
      private static int ProgressCB(IntPtr clientData, double total, double now) {
         int ret = 0;
         try {
            if (clientData != IntPtr.Zero) {
               if (((GCHandle)clientData).IsAllocated) {
                  if (((GCHandle)clientData).Target != null) {
                     UserProgressCallBack pFunc = ((GCHandle)clientData).Target as UserProgressCallBack;
                     if (pFunc != null) {
                        ret = pFunc(total, now);
                     }
                  }
               }
            }
         }

         catch {
            ret = 1;
         }
         return ret;
      }


      /// <summary>
      /// Runs once: _disposed is set first so callbacks and wrappers treat the client as closed,
      /// then the native client is destroyed, events and streams disposed, the critical section
      /// disposed if owned, and the held GCHandles freed. Later calls do nothing.
      /// </summary>
      public void Close() {
         if (!_disposed) {
            _disposed = true;
            DestroyClient(_objClient);
            _objClient = IntPtr.Zero;
            dataAccept.Dispose();
            waitOnData.Dispose();
            _responseStream.Dispose();
            _headerStream.Dispose();
            if (_ownCC) {
               _streamThreadCriticalSection.Dispose();
            }
            if (userProgressCB.IsAllocated) {
               userProgressCB.Free();
            }
            if (SslCtxFunctionCB.IsAllocated) {
               SslCtxFunctionCB.Free();
            }
            FreeFunctionPointers();
         // Releases OpenSSL error state on the thread running Close.
         ERR_remove_thread_state(IntPtr.Zero);
      }
      }

      /// <summary>
      /// Suppresses the finalizer, whose only work is Close.
      /// </summary>
      public void Dispose() {
         Close();
         GC.SuppressFinalize(this);
      }

      private void CheckIfDisposed() {
         if (_disposed)
            throw new ObjectDisposedException("CrestronFileTransferClient", "The FTC Client has already been closed or disposed.");
      }

      /// <summary>
      /// Maps a missing native export to NotSupportedException, so callers see one exception type
      /// for an unsupported feature.
      /// </summary>
      private int SetAddressScopeInternal(int scopeId) {
         try {
            return SetAddressScope(_objClient, scopeId);
         } catch (MissingMemberException ex) {
            throw new NotSupportedException("SetAddressScope", ex);
         } catch (EntryPointNotFoundException ex) {
            throw new NotSupportedException("SetAddressScope", ex);
         }
      }
      /// <summary>
      /// Allowed on Mono/.NET from minIPv6LinuxFirmware and on the other runtime from
      /// minIPv6WinCEFirmware; other firmware throws NotSupportedException before the disposal
      /// check.
      /// </summary>
      public int SetAddressScope(int scopeId) {
         if (((InitialParametersClass.IsRunningOnMonoOrDotNet()) && (InitialParametersClass.m_FirmwareVersionAsVersion >= minIPv6LinuxFirmware)) 
          || ((!InitialParametersClass.IsRunningOnMonoOrDotNet()) && (InitialParametersClass.m_FirmwareVersionAsVersion >= minIPv6WinCEFirmware))) {
            CheckIfDisposed();
            return SetAddressScopeInternal(scopeId);
         }
         throw new NotSupportedException("SetAddressScope");
      }


      private int SetAddressScopeInternal(string scopeId) {
         try {
            return SetAddressScopeByName(_objClient, scopeId);
         } catch (MissingMemberException ex) {
            throw new NotSupportedException("SetAddressScope", ex);
         } catch (EntryPointNotFoundException ex) {
            throw new NotSupportedException("SetAddressScope", ex);
         }
      }
      /// <summary>
      /// The by-name form is allowed only on Mono/.NET from minIPv6LinuxFirmware.
      /// </summary>
      public int SetAddressScope(string scopeId) {
         if ((InitialParametersClass.IsRunningOnMonoOrDotNet()) 
          && (InitialParametersClass.m_FirmwareVersionAsVersion >= minIPv6LinuxFirmware)) {
            CheckIfDisposed();
            return SetAddressScopeInternal(scopeId);
         }
         throw new NotSupportedException("SetAddressScopeByName");
      }

      /// <summary>
      /// Passed as int: IPRESOLVE_WHATEVER = 0, IPRESOLVE_V4 = 1, IPRESOLVE_V6 = 2.
      /// </summary>
      public enum IPResolveOpt { IPRESOLVE_WHATEVER = 0, IPRESOLVE_V4,IPRESOLVE_V6 };
      
      private int SetIPResolveInternal(IPResolveOpt ipResolve) {
         try {
            return SetIPResolve(_objClient, (int)ipResolve);
         } catch (MissingMemberException ex) {
            throw new NotSupportedException("SetAddressScope", ex);
         } catch (EntryPointNotFoundException ex) {
            throw new NotSupportedException("SetAddressScope", ex);
         }
      }
      /// <summary>
      /// Same runtime and firmware gate as SetAddressScope(int).
      /// </summary>
      public int SetIPResolve(IPResolveOpt ipResolve) {
         if (((InitialParametersClass.IsRunningOnMonoOrDotNet()) && (InitialParametersClass.m_FirmwareVersionAsVersion >= minIPv6LinuxFirmware)) 
          || ((!InitialParametersClass.IsRunningOnMonoOrDotNet()) && (InitialParametersClass.m_FirmwareVersionAsVersion >= minIPv6WinCEFirmware))) {
            CheckIfDisposed();
            return SetIPResolveInternal(ipResolve);
         }
         throw new NotSupportedException("SetIPResolve");
      }
   }
}
