using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography.X509Certificates;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharpPro;
using System.ComponentModel;

namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>
    /// HttpsClient implementation.
    /// </summary>
    public class HttpsClient : IDisposable
    {
        
        /// <summary>
        /// Identifiers of client certificate types.
        /// </summary>
        public enum ClientCertificateType
        {
            /// <summary>Unknown type</summary>
            UNKNOWN = 0,
            /// <summary>PEM encoded certificate</summary>
            PEM = 1,
            /// <summary>DER encoded certificate</summary>
            DER = 2,
            /// <summary>P12 encoded certificate</summary>
            P12 = 3,
        }

        /// <summary>
        /// Identifiers of client private key types.
        /// </summary>
        public enum ClientKeyType
        {
            /// <summary>Unknown type</summary>
            UNKNOWN = 0,
            /// <summary>PEM encoded key</summary>
            PEM = 1,
            /// <summary>DER encoded key</summary>
            DER = 2,
            /// <summary>P12 encoded key</summary>
            P12 = 3,
        }

        /// <summary>
        /// Native entry point that fills calist with the device's trusted CA list.
        /// SetupDeviceCAStore treats a zero return as success and then reads the first
        /// pointer-sized field of calist as the certificate stack.
        /// </summary>
        [DllImport("libCrestronCert.so", EntryPoint = "GetDeviceCAList")]
        internal static extern int GetDeviceCAList(out IntPtr calist);

        /// <summary>
        /// Releases a list obtained from GetDeviceCAList. SetupDeviceCAStore calls it once it
        /// has finished with the list.
        /// </summary>
        [DllImport("libCrestronCert.so", EntryPoint = "CrestronCertificateSet_Free")]
        internal static extern void CrestronCertificateSet_Free(IntPtr calist);
        
        
        /// <summary>
        /// Identifiers of asynchronous method call errors.
        /// </summary>
        public enum DISPATCHASYNC_ERROR
        {
            /// <summary>The operation is in progress</summary>
            PENDING = 0,
            /// <summary>Callback was not specified</summary>
            NULL_CALLBACK = 1,
            /// <summary>Request object was not specified</summary>
            NULL_REQUEST = 2,
            /// <summary>Thread could not be created</summary>
            THREAD_ERROR = 3, 
            /// <summary>The HttpsClient is busy with another process</summary>
            PROCESS_BUSY = 4,
        }

        private const String DEFAULT_HTTPS_VERSION = "1.1";
        private const String DEFAULT_HTTPS_USERAGENT = "Crestron SimplSharp HTTPS Client";
        private const String DEFAULT_HTTPS_ACCEPT = "text/html, image/gif, image/jpeg, image/png";
        /// <summary>
        /// Timeout value in the units SetTimeout expects. It is sent to the native client only
        /// while TimeoutEnabled is true; otherwise the client keeps its own setting.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 60;
        /// <summary>
        /// Default for MaximumAutomaticRedirections. TryDispatch compares the running count with
        /// &lt;=, so with 20 it follows up to 21 consecutive redirects and throws when a 22nd
        /// redirect response arrives.
        /// </summary>
        private const int MAXIMUM_AUTOMATIC_REDIRECTIONS = 20;
        private const Object DEFAULT_OBJECT_STATE = null;

        /// <summary>
        /// Lock handed to every CrestronFileTransferClient this instance creates, so replacement
        /// clients made by TryDispatch or GetNewHttpConnection share the same lock. Dispose
        /// disposes it last, after the client is gone.
        /// </summary>
        private CCriticalSection clientThreadCriticalSection = new CCriticalSection();

        /// <summary>
        /// Worker threads started by the async dispatch and stream methods. Every change goes
        /// through AddThread or RemoveThread under AddRemoveThreadCriticalSection, and
        /// WaitForRunningThreads joins a snapshot of it.
        /// </summary>
        private List<Thread> asyncList = new List<Thread>();
        /// <summary>
        /// Kept as an int rather than a bool so Dispose can move it from 0 to 1 exactly once with
        /// Interlocked.CompareExchange. A value of 1 makes Abort return early and makes TryDispatch
        /// throw ObjectDisposedException.
        /// </summary>
        private int disposed = 0;

        /// <summary>
        /// Native transfer client that does the actual work. It is replaced per request when
        /// KeepAlive is false, always replaced by GetNewHttpConnection, and set to null by Dispose;
        /// the file transfer methods return -1 once it is null.
        /// </summary>
        internal CrestronFileTransferClient client;

        /// <summary>
        /// An empty string means no credentials. The setters turn null into empty, so the
        /// comparisons with the empty string elsewhere cover both cases.
        /// </summary>
        private String fUserName = "";
        private String fPassword = "";

        // Client Certificate and Key (as byte arrays)
        private byte[] fClientCertASN1 = null;
        /// <summary>
        /// Raw DER buffers kept as given. Each time the certificate callback runs, they are copied
        /// into unmanaged memory and loaded into the SSL context.
        /// </summary>
        private byte[] fClientKeyASN1 = null;

        // Client Certificate and Key (as X509Certificate's)
        private Crestron.SimplSharp.Cryptography.X509Certificates.X509Certificate fClientX509Cert = null;

        // Client P12 certificate and key data
        // WM/CE and Linux no PEM support available for XPanel's.
        // Need P12 file for client certificate and key
        private IntPtr fClientP12KEY = IntPtr.Zero;
        /// <summary>
        /// OpenSSL handles produced by ParseP12File and owned by this instance. They are freed with
        /// EVP_PKEY_free and X509_free when replaced and in Dispose. While either one is non-zero,
        /// SetClientAndDeviceCACertificates installs the certificate callback.
        /// </summary>
        private IntPtr fClientP12CERT = IntPtr.Zero;

        // Client Certificate and Key (from disk)
        private String fClientCertFile = null;
        /// <summary>
        /// The type fields hold the strings PEM, DER or P12 and are passed verbatim to the native
        /// client. A null or empty file, password or type is skipped when the settings are applied.
        /// </summary>
        private String fClientCertPass = null;
        private String fClientCertType = null;
        private String fClientKeyFile = null;
        private String fClientKeyPass = null;
        private String fClientKeyType = null;

        private String fVersion;
        
        private UrlParser fUrl;

        private bool fVerbose;

        /// <summary>
        /// 0 means idle and 1 means busy. It is an int so TryProcessBusy can claim it atomically;
        /// the ProcessBusy setter writes it without interlocking and is used mainly to release it.
        /// </summary>
        private int fProcessBusy;

        private bool fPeerVerification;
        
        private bool fHostVerification;

        private bool fIncludeHeaders;

        private bool fKeepAlive;
        
        private String fUserAgent;

        private String fAccept;

        private int fTimeout;

        private bool fTimeoutEnabled;

        private bool fAllowAutoRedirect;

        private int fMaximumAutomaticRedirections;

        /// <summary>
        /// Counts consecutive redirects across recursive TryDispatch calls. It is instance-wide,
        /// and it returns to 0 when a non-redirect response arrives or when the limit throws.
        /// </summary>
        internal int CurrentNumberOfRedirects = 0; // Current redirects for GET requests

        /// <summary>
        /// Null stands for AuthMethod.NONE, so TryDispatch calls SetHttpAuthMethod only when a real
        /// method was chosen.
        /// </summary>
        private AuthMethod? fAuthMethod = null;

        /// <summary>
        /// Guards asyncList. It is separate from clientThreadCriticalSection, so thread bookkeeping
        /// never waits on the native client's lock.
        /// </summary>
        private CCriticalSection AddRemoveThreadCriticalSection = new CCriticalSection();

        /// <summary>
        /// When null, TryDispatch skips all proxy calls. When set, each nullable proxy field is
        /// pushed only if it has a value.
        /// </summary>
        private ProxySettings fProxy = null;

        /// <summary>
        /// Construct an HTTPS client
        /// </summary>
        public HttpsClient()
        {
            // Defaults applied here: HTTP 1.1, a 60 timeout that is enabled, peer and host
            // verification on, keep-alive on, headers included in content, and auto-redirect on
            // with a limit of 20.
            fVersion = DEFAULT_HTTPS_VERSION;
            fUserAgent = DEFAULT_HTTPS_USERAGENT;
            fAccept = DEFAULT_HTTPS_ACCEPT;
            fTimeout = DEFAULT_TIMEOUT;
            fTimeoutEnabled = true;
            fPeerVerification = true;
            fHostVerification = true;
            fKeepAlive = true;
            fIncludeHeaders = true;
            fVerbose = false;

            // A native client is created at construction, so FgetFile, FputFile and FpostFile work
            // before any dispatch has run.
            client = new CrestronFileTransferClient(clientThreadCriticalSection);
            fProcessBusy = 0;
            fUrl = new UrlParser();

            CurrentNumberOfRedirects = 0;
            fMaximumAutomaticRedirections = MAXIMUM_AUTOMATIC_REDIRECTIONS;
            fAllowAutoRedirect = true;

            fUseDeviceCA = false;
        }

        ~HttpsClient()
        {
            // Finalizer path: passing false makes Dispose skip waiting for worker threads, because
            // joining threads from the finalizer thread is not wanted.
            Dispose(false);
        }
		
        /// <summary>
        /// Get or set the HTTP version
        /// </summary>
        public String Version
        {
            get
            {
                return fVersion;
            }

            set
            {
                fVersion = value;
            }
        }

        /// <summary>
        /// Get or set the request URL
        /// </summary>
        public UrlParser Url
        {
            get
            {
                return fUrl;
            }

            set
            {
                fUrl = value;
            }
        }

        /// <summary>
        /// Get or set verbose logging
        /// </summary>
        public bool Verbose
        {
            get
            {
                return fVerbose;
            }

            set
            {
                fVerbose = value;
            }
        }

        /// <summary>
        /// Get or set the process business status
        /// </summary>
        public bool ProcessBusy
        {
            get
            {
                // Reports true for any non-zero value of the flag. Callers that check it before
                // TryProcessBusy can still lose a race, because only TryProcessBusy claims the
                // flag atomically.
                return (fProcessBusy == 0) ? false : true;
            }

            internal set
            {
                // Plain write with no compare. Dispatch, InternalAbort, EndGetResponseStream and
                // the failed-thread paths use it to release or force the flag whatever another
                // thread holds.
                fProcessBusy = (value) ? 1 : 0;
            }
        }

        /// <summary>
        /// Try to get the process busy status and set it to busy if not busy.
        /// </summary>
        /// <returns>True if, and only if, the process was already busy before setting this attempt.  In other words, true if Dispatch should fail.</returns>
        private bool TryProcessBusy()
        {
            // CompareExchange returns the previous value. If the flag was 0, it stores 1 and
            // returns 0, so this returns false and the caller proceeds. If it was 1, nothing
            // changes and this returns true, so the caller reports busy.
            return Interlocked.CompareExchange(ref fProcessBusy, 1, 0) != 0;
        }

        /// <summary>
        /// Get or set the if the peer is verified
        /// </summary>
        public bool PeerVerification
        {
            get
            {
                return fPeerVerification;
            }

            set
            {
                fPeerVerification = value;
            }
        }

        /// <summary>
        /// Get or set the if the host is verified
        /// </summary>
        public bool HostVerification
        {
            get
            {
                return fHostVerification;
            }

            set
            {
                fHostVerification = value;
            }
        }

        /// <summary>
        /// Get or set if response headers are included or not
        /// </summary>
        public bool IncludeHeaders
        {
            get
            {
                return fIncludeHeaders;
            }

            set
            {
                fIncludeHeaders = value;
            }
        }

        /// <summary>
        /// Get or set if a persistent connection is
        /// maintained or not
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return fKeepAlive;
            }

            set
            {
                fKeepAlive = value;
            }
        }

        /// <summary>
        /// Get or set a user defined object state (passed to async call backs)
        /// </summary>
        [DefaultValue(DEFAULT_OBJECT_STATE), Category("Https")]
        public Object UserObject { get; internal set; } 

        /// <summary>
        /// Get or set the user agent header
        /// </summary>
        public String UserAgent
        {
            get
            {
                return fUserAgent;
            }

            set
            {
                fUserAgent = value;
            }
        }

        /// <summary>
        /// Get or set the accept header
        /// </summary>
        public String Accept
        {
            get
            {
                return fAccept;
            }

            set
            {
                fAccept = value;
            }
        }

        /// <summary>
        /// Get or set the timeout
        /// </summary>
        public int Timeout
        {
            get
            {
                return fTimeout;
            }

            set
            {
                fTimeout = value;
            }
        }

        /// <summary>
        /// Get or set if the connection should timeout
        /// </summary>
        public bool TimeoutEnabled
        {
            get
            {
                return fTimeoutEnabled;
            }

            set
            {
                fTimeoutEnabled = value;
            }
        }

        /// <summary>
        /// Get or set the user name (for basic authentication)
        /// </summary>
        public String UserName
        {
            get
            {
                return fUserName;
            }

            set
            {
                // Null becomes the empty string, so the later checks against the empty string
                // treat a null and a cleared user name the same way.
                fUserName = value == null ? String.Empty : value;
            }
        }

        /// <summary>
        /// Get or set the password (for basic authentication)
        /// </summary>
        public String Password
        {
            get
            {
                return fPassword;
            }

            set
            {
                // Same rule as UserName: null becomes empty, and the password is only sent when
                // the user name is non-empty.
                fPassword = value == null ? String.Empty : value;
            }
        }

        /// <summary>
        /// Defines whether or not the client automatically redirects for GET requests
        /// </summary>
        [DefaultValue(true)]
        public bool AllowAutoRedirect
        {
            get
            {
                return fAllowAutoRedirect;
            }

            set
            {
                fAllowAutoRedirect = value;
            }
        }


        /// <summary>
        /// Defines the maximum amount of automatic redirections the client can do.
        /// Only works if AllowAutoRedirect is true
        /// </summary>
        [DefaultValue(MAXIMUM_AUTOMATIC_REDIRECTIONS)]
        public int MaximumAutomaticRedirections
        {
            get
            {
                return fMaximumAutomaticRedirections;
            }

            set
            {
                fMaximumAutomaticRedirections = value;
            }
        }

        /// <summary>
        /// Gets or sets a container with proxy settings, if any.
        /// </summary>
        /// <seealso cref="Crestron.SimplSharp.Net.Https.ProxySettings"/>
        public ProxySettings Proxy
        {
            get
            {
                return fProxy;
            }
            set
            {
                fProxy = value;
            }
        }

        /// <summary>
        /// Gets or sets the authentication method.
        /// </summary>
        /// <seealso cref="Crestron.SimplSharp.Net.Https.AuthMethod"/>
        public AuthMethod AuthenticationMethod
        {
            get
            {
                // Maps the internal null back to NONE, so callers never see a null value.
                return (fAuthMethod == null) ? AuthMethod.NONE : (AuthMethod)fAuthMethod;
            }
            set
            {
                // Storing NONE as null is what lets TryDispatch skip SetHttpAuthMethod. Any other
                // value is boxed into the nullable field.
                fAuthMethod = (value == AuthMethod.NONE) ? null : value as AuthMethod?;
            }
        }

        /// <summary>
        /// On a device it chooses which CA bundle file SetupCACertificates gives the native client.
        /// On .Net or Mono it forces the certificate callback, which builds an SSL store from the
        /// device CA list instead.
        /// </summary>
        private bool fUseDeviceCA = false;
        /// <summary>
        /// Defines whether the client will use CA certificates from the device truststore, or the default (older) method
        /// 
        /// Only works when using sdk for full .Net or Mono build targets
        /// </summary>
        [DefaultValue(false)]
        public bool UseDeviceCA
        {
            get
            {
                return fUseDeviceCA;
            }

            set
            {
                fUseDeviceCA = value;
            }
        }

        /// <summary>
        /// Set by the verify callback that SetClientAndDeviceCACertificates installs, and cleared
        /// at the start of each callback run. It stays null when that callback is never installed,
        /// that is, when no in-memory client credential exists and the device CA option does not
        /// apply.
        /// </summary>
        private X509Certificate fPeerCertificate = null;
        private CrestronFileTransferClient.SSL_verify_cb fVerifyCallback;

        /// <summary>
        /// The peer certificate for the current HTTPS session.
        ///
        /// This currently only works on full .Net and Mono build targets
        /// </summary>
        public X509Certificate PeerCertificate
        {
            get
            {
                return fPeerCertificate;
            }
        }

        /// <summary>
        /// Set a client's certificate to send to server.
        /// </summary>
        /// <param name="cert">The client's X509Certificate</param>
        public void SetClientCertificate(X509Certificate cert)
        {
            // The server platform rejects in-memory client certificates before any state changes.
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("SetClientCertificate is not supported on this platform.");
            }
            // Only the reference is kept. At each SSL context setup, the callback reads its native
            // handle as a CERT_CONTEXT and decodes the DER bytes into a new OpenSSL certificate.
            fClientX509Cert = cert;
        }

        /// <summary>
        /// Set client certificate to send to server. Certificate should be in ASN1 byte format.
        /// client certificate is used for (mutual) SSL connections.
        /// </summary>
        /// <param name="cert">X509 Cerificate (ASN1 format)</param>
        public void SetClientCertificate(byte[] cert)
        {
            // Kept as given. The callback loads it with SSL_CTX_use_certificate_ASN1, so it must
            // hold a DER-encoded certificate.
            fClientCertASN1 = cert;
        }

        /// <summary>
        /// Set client certificate's private key. Key should be in ASN1 byte format.
        /// client certificate is used for (mutual) SSL connections.
        /// </summary>
        /// <param name="key">Private key (ASN1 format)</param>
        public void SetClientPrivateKey(byte[] key)
        {
            // Loaded by the callback with SSL_CTX_use_RSAPrivateKey_ASN1, which accepts only a
            // DER-encoded RSA private key.
            fClientKeyASN1 = key;
        }

        #region Set Client Certificate/Key from file PEM/DER/P12 (Overloads)
        
        /// <summary>
        /// Get the configured client certificate and type as SSL/TLS engine parameters.
        /// </summary>
        /// <param name="isPEMtype">True for PEM, False for PFX</param>
        /// <returns>Path to the appropriate certificate file.</returns>
        private string GetDefaultClientCertificate(out bool? isPEMtype)
        {
            // The result depends on the platform. Windows CE gets the PFX machine certificate.
            // Other non-PC devices get the PFX file when the device is a Mercury DGE or its
            // firmware is below minPEMCertsFirmware, and the PEM file otherwise. PC targets get an
            // empty path and a null type.
            string certFile = string.Empty;
            isPEMtype = null;
            if (InitialParametersClass.IsPlatformWindowsCe())
            {
                // CE OpenSSL library doesn't support PEM
                certFile = @"\sys\machine_cert.pfx";
                // false tells the callers to treat the file as P12.
                isPEMtype = false;
            }
            else if (!InitialParametersClass.IsPlatformPc())
            {
                if (InitialParametersClass.IsPlatformMercuryDGE() 
                    || InitialParametersClass.m_FirmwareVersionAsVersion < CrestronFileTransferClient.minPEMCertsFirmware)
                {
                    certFile = @"/data/system/security/sys/machine_cert.pfx";
                    isPEMtype = false;
                }
                else
                {
                    certFile = @"/data/system/security/sys/machine_cert.pem";
                    isPEMtype = true;
                }
            }
            // An empty result on PC makes the callers store empty settings, which
            // SetClientAndDeviceCACertificates then skips.
            return certFile;
        }

        /// <summary>
        /// Parse a P12 file to retrieve a certificate and private key pair.
        /// </summary>
        /// <param name="filepath">p12 filepath</param>
        /// <param name="pass">password</param>
        /// <param name="pCert">address containing certificate handle (must free with X509_free)</param>
        /// <param name="pKey">address containing private key handle (must free with EVP_PKEY_free)</param>
        private void ParseP12File(string filepath, string pass, out IntPtr pCert, out IntPtr pKey, out IntPtr pCA)
        {
            // Reads the whole file, decodes it with d2i_PKCS12, then extracts the certificate and
            // key with the password as null-terminated ASCII. A zero result from either step
            // becomes an Exception carrying the last OpenSSL error. A null pass throws from
            // Encoding.GetByteCount before parsing. pCA always comes back Zero, because
            // IntPtr.Zero is passed for the CA output.
            IntPtr pP12 = IntPtr.Zero;
            GCHandle handle = new GCHandle();
            pCert = IntPtr.Zero;
            pKey = IntPtr.Zero;
            pCA = IntPtr.Zero;

            try
            {
                // read p12 file and put in pPkcs12 handle
                using (System.IO.FileStream fs = System.IO.File.OpenRead(filepath))
                using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
                {
                    // The length is cast to int, so the whole file is read into one array.
                    byte[] bytes = br.ReadBytes((int)fs.Length);
                    br.Close();
                    // The array is pinned because the native decoder reads through a raw address,
                    // and the garbage collector could otherwise move the array during the call.
                    handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    IntPtr pBytes = handle.AddrOfPinnedObject();
                    // pBytes is a separate copy of the pinned address passed by ref, because
                    // OpenSSL d2i functions advance the pointer past the bytes they consume.
                    pP12 = CrestronFileTransferClient.d2i_PKCS12(IntPtr.Zero, ref pBytes, (uint)bytes.Length);
                    // The pin is released right after decoding. The decoded PKCS12 object no
                    // longer depends on the managed buffer.
                    handle.Free();

                }

                // parse p12 handle to get cert and key handles
                if (pP12 != IntPtr.Zero)
                {
                    // One extra byte leaves a trailing zero, so the native parser sees a C string.
                    // For example, the password abc gives four bytes, the last one 0.
                    byte[] pass_bytes = new byte[Encoding.ASCII.GetByteCount(pass) + 1];
                    Encoding.ASCII.GetBytes(pass, 0, pass.Length, pass_bytes, 0);
                    handle = GCHandle.Alloc(pass_bytes, GCHandleType.Pinned);
                    IntPtr pPass = handle.AddrOfPinnedObject();

                    int ret = 0;
                    // Firmware below minPEMCertsFirmware uses the plain parser; newer firmware
                    // uses the FIPS variant.
                    if (InitialParametersClass.m_FirmwareVersionAsVersion < CrestronFileTransferClient.minPEMCertsFirmware)
                        ret = CrestronFileTransferClient.PKCS12_parse(pP12, pPass, ref pKey, ref pCert, IntPtr.Zero);
                    else
                        ret = CrestronFileTransferClient.PKCS12_parse_fips(pP12, pPass, ref pKey, ref pCert, IntPtr.Zero);
                    handle.Free();

                    // The parse functions return non-zero on success, so 0 means the password or
                    // container was rejected.
                    if (ret == 0)
                    {
                        string ex_str;
                        uint ex = CrestronFileTransferClient.GetLastOpenSslError(out ex_str);

                        throw new Exception(string.Format("Unable to parse provided certificate. Error ({0}): {1}", ex, ex_str));
                    }
                }
                else
                {
                    string ex_str;
                    uint ex = CrestronFileTransferClient.GetLastOpenSslError(out ex_str);

                    throw new Exception(string.Format("Unable to read provided certificate. Error ({0}): {1}", ex, ex_str));
                }
            }
            finally
            {
                // The container is freed on every path. The certificate and key returned by the
                // parser are separate objects and stay valid for the caller, who must free them.
                if (pP12 != IntPtr.Zero)
                {
                    CrestronFileTransferClient.PKCS12_free(pP12);
                }
                // Covers an exception thrown while a pin is held. After a normal Free, the local
                // handle reports that it is not allocated, so nothing is freed twice.
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Sets the path and password to a file containing a client certificate.
        /// Only works with firmware version 2.8001.xxxx or later.
        /// </summary>
        /// <exception cref="CryptographicException">Thrown if the certificate is not valid or the format is not supported on this platform.</exception>
        /// <param name="filepath">The path to the certificate file to use as a client certificate.</param>
        /// <param name="pass">The passphrase to the client cert.</param>
        /// <param name="type">
        /// The ClientCertificateType enumerator value with the particular certificate type.
        /// 
        /// The compatibility is OpenSSL platform dependent:
        /// Linux and Mono: PEM, P12
        /// WinCe: PEM
        /// OSX: PEM, P12
        /// </param>
        public void SetClientCertificate(string filepath, string pass, ClientCertificateType type)
        {
            // Rejects the server platform, then resolves defaults when no path is given. On PC the
            // defaults are an empty path with type UNKNOWN, which falls to the PEM branch and
            // stores an empty file that is skipped later.
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("SetClientCertificate is not supported on this platform.");
            }
            // Set Default Parameters if none supplied
            if (string.IsNullOrEmpty(filepath))
            {
                bool? isPEM;
                filepath = GetDefaultClientCertificate(out isPEM);
                // A null type becomes UNKNOWN, true becomes PEM and false becomes P12. For
                // example, a CE device gets the PFX path with type P12.
                type = (isPEM == null ? ClientCertificateType.UNKNOWN : ((bool)isPEM ? ClientCertificateType.PEM : ClientCertificateType.P12));
            }

            fClientCertFile = filepath;
            fClientCertPass = pass;
            switch (type)
            {
                case ClientCertificateType.PEM:
                    fClientCertType = "PEM";
                    break;
                case ClientCertificateType.DER:
                    fClientCertType = "DER";
                    break;
                // On older firmware the P12 file is handed to the native client by type. On newer
                // firmware it is parsed here, and all file-based certificate and key settings are
                // cleared, so only the parsed handles are used for the connection.
                case ClientCertificateType.P12:
                    // Linux and OSX only, use ASN1 certificate / private key to set client cert/key
                    if (InitialParametersClass.m_FirmwareVersionAsVersion < CrestronFileTransferClient.minPEMCertsFirmware)
                    {
                        fClientCertType = "P12";
                    }
                    else
                    {
                        // Load Client Certificate and Key into client to use on HTTPS request
                        fClientCertFile = null;
                        fClientCertPass = null;
                        fClientCertType = null;
                        fClientKeyType = null;
                        fClientKeyFile = null;
                        fClientKeyPass = null;

                        // free previous handles
                        if (fClientP12KEY != IntPtr.Zero)
                        {
                            CrestronFileTransferClient.EVP_PKEY_free(fClientP12KEY);
                            fClientP12KEY = IntPtr.Zero;
                        }
                        if (fClientP12CERT != IntPtr.Zero)
                        {
                            CrestronFileTransferClient.X509_free(fClientP12CERT);
                            fClientP12CERT = IntPtr.Zero;
                        }

                        IntPtr pCert = IntPtr.Zero, pKey = IntPtr.Zero, pCA = IntPtr.Zero;
                        try
                        {
                            // The key is taken from the same container as the certificate, so one
                            // call configures both halves of the client identity.
                            ParseP12File(filepath, pass, out pCert, out pKey, out pCA);

                            // Store the certificate and key
                            // Certificate Handle must be freed with X509_free
                            // Key Handle must be freed with EVP_PKEY_free
                            fClientP12CERT = pCert;
                            fClientP12KEY = pKey;

                            if (Verbose)
                            {
                                ErrorLog.Info("SetClientCertificate SUCCESS: " + filepath);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.Info("SetClientCertificate Error: " + ex.ToString());
                            // Every failure, including a missing file or a wrong password, reaches
                            // the caller as a CryptographicException with the original as its
                            // inner exception.
                            throw new CryptographicException("Unable to set client's certificate provided one.", ex);
                        }
                    }
                    break;
                default:
                    // UNKNOWN and any other value are treated as PEM.
                    fClientCertType = "PEM";
                    break;
            }
        }

        /// <summary>
        /// Sets the path and password to a file containing a client certificate and private key.
        /// Only works with firmware version 2.8001.xxxx or later.
        /// </summary>
        /// <exception cref="CryptographicException">Thrown if the certificate/key is not valid or the format is not supported on this platform.</exception>
        /// <param name="filepath">The path to the certificate file.</param>
        /// <param name="pass">The passphrase to the client cert.</param>
        /// <param name="type">
        /// The ClientKeyType enumerator value with the particular certificate type.
        /// 
        /// The compatibility is OpenSSL platform dependent:
        /// Linux and Mono: PEM, P12
        /// WinCe: PEM
        /// OSX: PEM, P12
        /// </param>
        public void SetClientPrivateKey(string filepath, string pass, ClientKeyType type)
        {
            // Works like the certificate overload, but the P12 branch always parses the file,
            // whatever the firmware. Only the key is kept; the file-based certificate settings are
            // left as they were.
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                throw new NotSupportedException("SetClientPrivateKey is not supported on this platform.");
            }
            // Set Default Parameters if none supplied
            if (string.IsNullOrEmpty(filepath))
            {
                bool? isPEM;
                filepath = GetDefaultClientCertificate(out isPEM);
                // The same default mapping as for the certificate, applied to the key type.
                type = (isPEM == null ? ClientKeyType.UNKNOWN : ((bool)isPEM ? ClientKeyType.PEM : ClientKeyType.P12));
            }

            fClientKeyFile = filepath;
            fClientKeyPass = pass;
            switch (type)
            {
                case ClientKeyType.PEM:
                    fClientKeyType = "PEM";
                    break;
                case ClientKeyType.DER:
                    fClientKeyType = "DER";
                    break;
                case ClientKeyType.P12:
                    // Linux and OSX Only
                    // Load Client Certificate and Key into client to use on HTTPS request
                    fClientKeyType = null;
                    fClientKeyFile = null;
                    fClientKeyPass = null;

                    // free previous handle
                    if (fClientP12KEY != IntPtr.Zero)
                    {
                        CrestronFileTransferClient.EVP_PKEY_free(fClientP12KEY);
                        fClientP12KEY = IntPtr.Zero;
                    }
                    IntPtr pCert = IntPtr.Zero, pKey = IntPtr.Zero, pCA = IntPtr.Zero;
                    try
                    {
                        ParseP12File(filepath, pass, out pCert, out pKey, out pCA);

                        // Store the key
                        // Handle must be freed with EVP_PKEY_free
                        fClientP12KEY = pKey;

                        if (Verbose)
                        {
                            ErrorLog.Info("SetClientPrivateKey SUCCESS: " + filepath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Info("SetClientPrivateKey Error: " + ex.ToString());
                        throw new CryptographicException("Unable to set client's private key from provided certificate.", ex);
                    }
                    finally
                    {
                        // The certificate extracted with the key is not needed, so it is freed on
                        // every path. It is still Zero when parsing failed before extraction.
                        if (pCert != IntPtr.Zero)
                        {
                            CrestronFileTransferClient.X509_free(pCert);
                        }
                    }
                    break;
                default:
                    // UNKNOWN and any other value default to PEM.
                    fClientKeyType = "PEM";
                    break;
            }
        }

        #endregion
     
        /// <summary>
        /// Issue a HTTPS GET command to the URL
        /// </summary>
        /// <param name="aUrl">The URL to GET</param>
        /// <returns>The GET response</returns>
        public String Get(String aUrl)
        {
            // A null encoding makes the two-argument Get pick the charset from the response's
            // Content-Type.
            return Get(aUrl, null);
        }

        /// <summary>
        /// Issue an asynchronous HTTPS GET command. Executes a string callback asynchronously.
        /// </summary>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="OnTransferResponse">The callback through which the response will be sent back</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR GetAsync(String aUrl, HTTPSClientStringCallback OnTransferResponse)
        {
            // This early check spares building a request when a call is clearly running. The
            // atomic claim still happens inside DispatchStringAsync.
            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            return GetAsync(aUrl, null, OnTransferResponse);
        }

        /// <summary>
        /// Issue an asynchronous HTTPS GET command. Executes a string callback asynchronously.
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="OnTransferResponse">The callback through which the response will be sent back</param>
        /// <param name="paramUserObject">The user object to be passed to the callback</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR GetAsyncEx(String aUrl, HTTPSClientStringCallbackEx OnTransferResponse, Object paramUserObject)
        {
            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            return GetAsyncEx(aUrl, null, OnTransferResponse, paramUserObject);
        }

        /// <summary>
        /// Removes an asynchronous communication thread from the list.
        /// </summary>
        /// <param name="t">The thread to be removed</param>
        internal void RemoveThread(Thread t)
        {
            // Removing a thread that is no longer listed has no effect. Errors are only logged, so
            // cleanup never throws to the caller.
            try
            {
                AddRemoveThreadCriticalSection.Enter();
                this.asyncList.Remove(t);
            }
            catch (Exception e)
            {
                ErrorLog.Error("RemoveThread: " + e.ToString());
            }
            finally
            {
                AddRemoveThreadCriticalSection.Leave();
            }
        }

        /// <summary>
        /// Adds a new asynchronous communication thread to the list
        /// </summary>
        /// <param name="t">The thread to be added</param>
        internal void AddThread(Thread t)
        {
            try
            {
                AddRemoveThreadCriticalSection.Enter();
                // The async starters call this before Thread.Start, so WaitForRunningThreads
                // cannot miss a thread that is already running.
                this.asyncList.Add(t);
            }
            catch (Exception e)
            {
                ErrorLog.Error("AddThread: " + e.ToString());
            }
            finally
            {
                AddRemoveThreadCriticalSection.Leave();
            }
        }

        /// <summary>
        /// Gets the encoding from content type string.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns>The encoding object.</returns>
        internal static Encoding GetEncodingFromContentType(String contentType)
        {
            // Finds the case-sensitive marker charset= and takes the text up to the next semicolon
            // or the end, trimmed. It compares that text in lower case against four names. For
            // example, text/html; charset=UTF-8; q=1 yields UTF-8, which gives UTF8. A null type,
            // a missing marker or an unlisted charset falls back to ASCII.
            const string CHARSET_STRING = "charset=";

            if (contentType == null)
            {
                return Encoding.ASCII;
            }

            int charSetIndex = contentType.IndexOf(CHARSET_STRING);
            if (-1 != charSetIndex)
            {
                charSetIndex += CHARSET_STRING.Length;
                // Looks for the next parameter separator only after the charset value begins.
                // Without one, the value runs to the end of the string.
                int index = contentType.IndexOf(";", charSetIndex);
                if (-1 == index)
                {
                    index = contentType.Length;
                }

                String charset = contentType.Substring(charSetIndex, index - charSetIndex).Trim();

                if (charset.ToLower().Equals("utf-7"))
                    return Encoding.UTF7;

                if (charset.ToLower().Equals("utf-8"))
                    return Encoding.UTF8;

                if (charset.ToLower().Equals("unicode"))
                    return Encoding.Unicode;

                if (charset.ToLower().Equals("unicodefffe"))
                    return Encoding.BigEndianUnicode;
            }

            return Encoding.ASCII;
        }

        /// <summary>
        /// Issue a HTTPS GET command to the URL
        /// </summary>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="aEncoding">The encoding to use</param>
        /// <returns>The response content</returns>
        public String Get(String aUrl, Encoding aEncoding)
        {
            // A busy client, a null response and a response without Content-Type all give the same
            // empty string, so an empty result does not by itself tell these cases apart.
            if ( ProcessBusy )
            {
                if (Verbose)
                {
                    ErrorLog.Error("Https Get: Process is busy with another command\r\n");
                }
                return "";
            }

            // GetResponse checks busy again, and Dispatch performs the atomic claim.
            HttpsClientResponse res = GetResponse(aUrl);

            if ( res == null || res.Header.ContentType == null )
            {
                return "";
            }
            
            // An explicit encoding wins over the charset in Content-Type. The encoding is set
            // before ContentString is read, which decodes the body with it.
            res.Encoding = (aEncoding != null) ? aEncoding : GetEncodingFromContentType(res.Header.ContentType);
            return res.ContentString;
        }

        /// <summary>
        /// Issue a HTTPS GET command to the URL asynchronously. Executes a string callback asynchronously.
        /// </summary>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="aEncoding">The encoding to use</param>
        /// <param name="OnTransferResponse">Called when the command has finished</param>
        /// <returns>The error code</returns>
        public DISPATCHASYNC_ERROR GetAsync(String aUrl, Encoding aEncoding, HTTPSClientStringCallback OnTransferResponse)
        {
            // TryProcessBusy() is called in the DispatchStringAsync function
            // The application is not set to busy now because the URL is already parsed before the actual asynchronous call

            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            // URL parsing and header setup happen before the flag is claimed, so an invalid URL
            // fails here without touching the busy state.
            HttpsClientRequest aRequest = new HttpsClientRequest();

            aRequest.Url.Parse(aUrl);
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;

            return DispatchStringAsync(aRequest, aEncoding, OnTransferResponse);
        }

        /// <summary>
        /// Issue a HTTPS GET command to the URL asynchronously. Executes a string callback asynchronously.
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="aEncoding">The encoding to use</param>
        /// <param name="OnTransferResponse">Called when the command has finished</param>
        /// <param name="paramUserObject">The user object to be passed along with the call</param>
        /// <returns>The error code</returns>
        public DISPATCHASYNC_ERROR GetAsyncEx(String aUrl, Encoding aEncoding, HTTPSClientStringCallbackEx OnTransferResponse,
            Object paramUserObject)
        {
            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            // Same request build as GetAsync. The difference is the Ex dispatch, which also
            // records paramUserObject as UserObject.
            HttpsClientRequest aRequest = new HttpsClientRequest();

            // TryProcessBusy() is called in the DispatchStringAsync function
            // The application is not set to busy now because the URL is already parsed before the actual asynchronous call
            aRequest.Url.Parse(aUrl);
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;

            return DispatchStringAsyncEx(aRequest, aEncoding, OnTransferResponse, paramUserObject);
        }

        /// <summary>
        /// Issue a HTTPS GET command to the URL
        /// </summary>
        /// <param name="aUrl">The URL to GET</param>
        /// <returns>The response content as bytes</returns>
        public byte[] GetBytes(String aUrl)
        {
            // Returns null both when busy and when no response object came back. Otherwise it
            // returns the raw body without decoding it.
            if (ProcessBusy)
            {
                if (Verbose)
                {
                    ErrorLog.Error("Https GetBytes: Process is busy with another command\r\n");
                }
                return null;
            }

            HttpsClientResponse res = GetResponse(aUrl);

            if (res != null)
            {
                return res.ContentBytes;
            }

            return null;
        }

        /// <summary>
        /// Issue a HTTPS GET command to the URL asynchronously and executes a bytes array callback
        /// </summary>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="OnTransferResponse">The callback used for the response</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR GetBytesAsync(String aUrl, HTTPSClientBytesCallback OnTransferResponse)
        {
            // There is no early busy check here. Busy is reported only by DispatchBytesAsync,
            // after the URL has been parsed.
            HttpsClientRequest aRequest = new HttpsClientRequest();

            aRequest.Url.Parse(aUrl);
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;

            return DispatchBytesAsync(aRequest, OnTransferResponse);
        }

        /// <summary>
        /// Issue a HTTPS GET command asynchronously to the URL and executes a bytes array callback
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="OnTransferResponse">The callback through which the response will be sent back</param>
        /// <param name="paramUserObject">The user object to be passed to the callback</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR GetBytesAsyncEx(string aUrl, HTTPSClientBytesCallbackEx OnTransferResponse,
            object paramUserObject)
        {
            // Same request build as GetBytesAsync, with the user object passed on to the Ex
            // dispatcher.
            HttpsClientRequest aRequest = new HttpsClientRequest();

            aRequest.Url.Parse(aUrl);
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;

            return DispatchBytesAsyncEx(aRequest, OnTransferResponse, paramUserObject);
        }

        /// <summary>
        /// Issue a HTTPS GET command to the URL
        /// </summary>
        /// <param name="aUrl">The URL to GET</param>
        /// <returns>The HttpsClientResponse response</returns>
        public HttpsClientResponse GetResponse(string aUrl)
        {
            // TryProcessBusy() is called in the Dispatch function
            // The application is not set to busy now because the URL is already parsed before the synchronous call
            if (ProcessBusy)
            {
                if(Verbose)
                {
                    ErrorLog.Error("Https GetResponse:Process is busy with another command\r\n");
                }
                return null;
            }

            // The request is given Accept, User-Agent and keep-alive from this client; any other
            // headers come only from the request's own defaults.
            HttpsClientRequest aRequest = new HttpsClientRequest();

            aRequest.Url.Parse(aUrl);
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;

            // Dispatch may throw HttpsException for a non-https URL, an internal transfer error or
            // too many redirects. Other exceptions are swallowed there and give null.
            return Dispatch(aRequest);
        }

        /// <summary>
        /// Issue a asynchronous HTTPS GET command to the URL
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="OnTransferResponse">The callback through which the response will be sent back</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR GetResponseAsync(string aUrl, HTTPSClientResponseCallback OnTransferResponse)
        {
            // TryProcessBusy() is called in the DispatchAsync function
            // The application is not set to busy now because the URL is already parsed before the async call

            HttpsClientRequest aRequest = new HttpsClientRequest();

            // The callback receives the full response object. Busy and null-argument results come
            // from DispatchAsync.
            aRequest.Url.Parse(aUrl);
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;

            return DispatchAsync(aRequest, OnTransferResponse);
        }
        
        /// <summary>
        /// Issue a asynchronous HTTPS GET command to the URL
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to GET</param>
        /// <param name="OnTransferResponse">The callback through which the response will be sent back</param>
        /// <param name="paramUserObject">The user object to be passed to the callback</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR GetResponseAsyncEx(string aUrl
            , HTTPSClientResponseCallbackEx OnTransferResponse, Object paramUserObject)
        {
            // TryProcessBusy() is called in the DispatchAsyncEx function
            // The application is not set to busy now because the URL is already parsed before the async call
            HttpsClientRequest aRequest = new HttpsClientRequest();

            // The Ex variant stores paramUserObject in UserObject before starting the thread.
            aRequest.Url.Parse(aUrl);
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;

            return DispatchAsyncEx(aRequest, OnTransferResponse, paramUserObject);
        }

        /// <summary>
        /// Issue a HTTPS file GET command to the URL and the file saved to path
        /// </summary>
        /// <param name="url">Download URL</param>
        /// <param name="lpath">Path of the file</param>
        /// <returns>Status for the request to get target file</returns>
        public int FgetFile(string url, string lpath)
        {
            // Configures the long-lived client directly instead of going through TryDispatch:
            // credentials, verification flags, CA file, Mono path adjustment and certificate
            // callback. Proxy, timeout and authentication method are not applied here, and the
            // busy flag is neither checked nor set. The native status code is returned unchanged.
            int ret = 0;

            if (client == null)
            {
                // After Dispose the client is null, so the call reports -1 instead of throwing.
                return -1;
            }

            // Credentials are only added. Because the client is reused across calls, a user name
            // set earlier stays on it after UserName is cleared.
            if (fUserName != string.Empty)
            {
                client.SetUserName(fUserName);
                client.SetPassword(fPassword);
            }
            client.SetPeerVerification(fPeerVerification);
            client.SetHostVerification(fHostVerification);
            SetupCACertificates();
            if (InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                // On Mono or .Net the local path is rewritten before the transfer, so the native
                // client writes to the adjusted location.
                Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref lpath);
            }
            // The certificate callback must be installed before GetFile opens the connection, or
            // the client certificate and device CAs would not be used.
            SetClientAndDeviceCACertificates();

            client.SetVerbose(fVerbose); 
            ret = client.GetFile(url, lpath);
            return ret;
        }

        /// <summary>
        /// Issue a HTTPS file PUT command from filepath to the URL
        /// </summary>
        /// <param name="url">The URL to PUT</param>
        /// <param name="lpath">Path to file to put</param>
        /// <returns>Status for the request to put target file</returns>
        public int FputFile(String url, String lpath)
        {
            // Same configuration sequence as FgetFile, ending with an upload of the local file.
            int ret = 0;

            if (client == null)
            {
                return -1;
            }

            if (fUserName != "")
            {
                client.SetUserName(fUserName);
                client.SetPassword(fPassword);
            }
            client.SetPeerVerification(fPeerVerification);
            client.SetHostVerification(fHostVerification);
            SetupCACertificates();
            if (InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                // The path is adjusted before PutFile reads the file.
                Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref lpath);
            }
            SetClientAndDeviceCACertificates();

            client.SetVerbose(fVerbose);
            ret = client.PutFile(url, lpath);
            return ret;
        }

        /// <summary>
        /// Issue a HTTPS file POST command to the URL 
        /// </summary>
        /// <param name="url">The URL to POST</param>
        /// <param name="lpath">The file to post</param>
        /// <returns>Status for the request to post target file</returns>
        public int FpostFile(string url, string lpath)
        {
            // Applies only the credentials and forces keep-alive on. Verification, CA and
            // certificate settings are whatever earlier calls left on the reused client.
            int ret = 0;

            if (client == null)
            {
                return -1;
            }

            if (fUserName != string.Empty)
            {
                client.SetUserName(fUserName);
                client.SetPassword(fPassword);
            }

            client.SetKeepAlive(true);
            ret = client.PostFile(url, lpath);
            return ret;
        }

        /// <summary>
        /// Issue a HTTPS POST command to the URL
        /// </summary>
        /// <param name="aUrl">The URL to POST</param>
        /// <param name="aContent">The content to POST as a byte[]</param>
        /// <returns>The response from the server</returns>
        public String Post(String aUrl, Byte[] aContent)
        {
            // Returns the empty string when busy. A null body is sent as a POST with a post field
            // size of 0, while an empty array makes TryDispatch return without sending.
            if ( ProcessBusy )
            {
                if ( Verbose )
                {
                    ErrorLog.Error("Https Post: Process is busy with another command\r\n");
                }
                return "";

            }
            
            HttpsClientRequest aRequest = new HttpsClientRequest();

            aRequest.Url.Parse(aUrl);
            aRequest.RequestType = RequestType.Post;
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;
            // A null body switches the request to ContentNone, so TryDispatch takes the no-content
            // path instead of rejecting null bytes.
            if (aContent == null)
            {
                aRequest.ContentSource = ContentSource.ContentNone;
            }
            else
            {
                aRequest.ContentBytes = aContent;
            }

            // Dispatch claims the busy flag atomically. The early check above only avoids building
            // the request.
            HttpsClientResponse res = Dispatch(aRequest);

            if (res != null)
            {
                return res.ContentString;
            }

            return "";
        }

        /// <summary>
        /// Issue asynchronously a HTTPS POST command to the URL
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to POST</param>
        /// <param name="aContent">The content to POST as a byte[]</param>
        /// <param name="OnTransferResponse">The callback used for the response</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR PostAsync(string aUrl, Byte[] aContent, HTTPSClientStringCallback OnTransferResponse)
        {
            // Same body rules as the synchronous byte Post. Neither the encoding nor the user
            // object is passed on, so the string callback decodes with the dispatcher's default.
            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            if (Verbose)
            {
                ErrorLog.Info("Using byte [] content\r\n");
            }

            HttpsClientRequest aRequest = new HttpsClientRequest();

            // TryProcessBusy() is called in the DispatchStringAsync function
            // The application is not set to busy now because the URL is already parsed before the async call

            aRequest.Url.Parse(aUrl);
            aRequest.RequestType = RequestType.Post;
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;
            // Null content becomes ContentNone, so the worker thread sends an empty POST instead
            // of failing on a null array.
            if (aContent == null)
            {
                aRequest.ContentSource = ContentSource.ContentNone;
            }
            else
            {
                aRequest.ContentBytes = aContent;
            }

            return DispatchStringAsync(aRequest, null, OnTransferResponse);
        }

        /// <summary>
        /// Issue asynchronously a HTTPS POST command to the URL 
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to POST</param>
        /// <param name="aContent">The content to POST as a byte[]</param>
        /// <param name="OnTransferResponse">The callback used for the response</param>
        /// <param name="paramUserObject">The user object to be passed along with the call</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR PostAsyncEx(string aUrl, Byte[] aContent, HTTPSClientStringCallbackEx OnTransferResponse,
            Object paramUserObject)
        {
            // Identical to the byte PostAsync, except that the Ex dispatcher also stores
            // paramUserObject in UserObject.
            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            if (Verbose)
            {
                ErrorLog.Info("Using byte [] content\r\n");
            }

            HttpsClientRequest aRequest = new HttpsClientRequest();

            // TryProcessBusy() is called in the DispatchStringAsync function
            // The application is not set to busy now because the URL is already parsed before the async call

            aRequest.Url.Parse(aUrl);
            aRequest.RequestType = RequestType.Post;
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;
            if (aContent == null)
            {
                aRequest.ContentSource = ContentSource.ContentNone;
            }
            else
            {
                aRequest.ContentBytes = aContent;
            }

            return DispatchStringAsyncEx(aRequest, null, OnTransferResponse, paramUserObject);
        }

        /// <summary>
        /// Issue a HTTPS POST command to the URL
        /// </summary>
        /// <param name="aUrl">The URL to POST</param>
        /// <param name="aContent">The content to POST as a stream</param>
        /// <returns>The response from the server</returns>
        public String Post(String aUrl, Stream aContent)
        {
            // For a stream body, TryDispatch requires a length from 1 to Int32.MaxValue and
            // disposes the stream after the transfer, so the caller must not reuse it.
            if (ProcessBusy)
            {
                if (Verbose)
                {
                    ErrorLog.Error("Https Post: Process is busy with another command\r\n");
                }
                return "";
            }

            HttpsClientRequest aRequest = new HttpsClientRequest();

            // TryProcessBusy() is called in the Dispatch function
            // The application is not set to busy now because the URL is already parsed before the synchronous call

            aRequest.Url.Parse(aUrl);
            aRequest.RequestType = RequestType.Post;
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;
            if (aContent == null)
            {
                aRequest.ContentSource = ContentSource.ContentNone;
            }
            else
            {
                // Setting ContentStream also decides the content source that TryDispatch switches
                // on.
                aRequest.ContentStream = aContent;
            }

            HttpsClientResponse res = Dispatch(aRequest);

            if (res != null)
            {
                return res.ContentString;
            }

            return "";
        }

        /// <summary>
        /// Issue a asynchronous HTTPS POST command to the URL to be executed on a thread and then callback invoked with string interface
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to POST</param>
        /// <param name="aContent">The content to POST as a stream</param>
        /// <param name="OnTransferResponse">The callback used for the response</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR PostAsync(string aUrl, Stream aContent, HTTPSClientStringCallback OnTransferResponse)
        {
            // The asynchronous stream POST follows the same rules. The stream is disposed on the
            // worker thread once the request completes.
            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            if (Verbose)
            {
                ErrorLog.Info("Using stream content\r\n");
            }

            HttpsClientRequest aRequest = new HttpsClientRequest();

            // TryProcessBusy() is called in the DispatchStringAsync function
            // The application is not set to busy now because the URL is already parsed before the async call

            aRequest.Url.Parse(aUrl);
            aRequest.RequestType = RequestType.Post;
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;
            if (aContent == null)
            {
                aRequest.ContentSource = ContentSource.ContentNone;
            }
            else
            {
                aRequest.ContentStream = aContent;
            }

            return DispatchStringAsync(aRequest, null, OnTransferResponse);
        }

        /// <summary>
        /// Issue a asynchronous HTTPS POST command to the URL to be executed on a thread and then callback invoked with string interface
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <remarks>
        /// The call is considered successful when the return code is 0. The called callback will provide the reason of failure in the 
        /// situation that the response is null.
        /// </remarks>
        /// <param name="aUrl">The URL to POST</param>
        /// <param name="aContent">The content to POST as a stream</param>
        /// <param name="OnTransferResponse">The callback used for the response</param>
        /// <param name="paramUserObject">The object to be passed to the callback</param>
        /// <returns>The enumerator with the error code</returns>
        public DISPATCHASYNC_ERROR PostAsyncEx(string aUrl, Stream aContent,
            HTTPSClientStringCallbackEx OnTransferResponse, Object paramUserObject)
        {
            // The Ex variant differs only in recording paramUserObject for the callback.
            if (ProcessBusy)
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            if (Verbose)
            {
                ErrorLog.Info("Using stream content\r\n");
            }

            HttpsClientRequest aRequest = new HttpsClientRequest();

            // TryProcessBusy() is called in the DispatchStringAsync function
            // The application is not set to busy now because the URL is already parsed before the async call

            aRequest.Url.Parse(aUrl);
            aRequest.RequestType = RequestType.Post;
            aRequest.Header.SetHeaderValue("Accept", Accept);
            aRequest.Header.SetHeaderValue("User-Agent", UserAgent);
            aRequest.KeepAlive = KeepAlive;
            if (aContent == null)
            {
                aRequest.ContentSource = ContentSource.ContentNone;
            }
            else
            {
                aRequest.ContentStream = aContent;
            }

            return DispatchStringAsyncEx(aRequest, null, OnTransferResponse, paramUserObject);
        }
        
        /// <summary>
        /// Abort the current Https command
        /// </summary>
        public void Abort() 
        {
            // Once disposed, Abort does nothing. Otherwise any exception is logged when extra
            // developer output is on and never reaches the caller.
            if(disposed == 1)
                return;
            
            try 
            {
                InternalAbort(false);
            } 
            catch (Exception ex)
            {
                // This function should return control to the user.
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error(string.Format("Exception on abort: {0}", ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Abort all async calls.
        /// </summary>
        /// <param name="waitForThreads">True if, and only if, some thread is supposed to be waiting for all asynchronous calls to finish.</param>
        private void InternalAbort(bool waitForThreads)
        {
            // The flag is forced to busy so no new Dispatch can start while the transfer is torn
            // down. It is then cleared unconditionally, which also releases a flag held by the
            // request that was aborted.
            ProcessBusy = true;
            if (client != null)
            {
                client.Abort();
            }

            if (waitForThreads)
            {
                // Only Dispose(true) waits. A user Abort returns as soon as the native abort call
                // returns.
                WaitForRunningThreads();
            }
            ProcessBusy = false;
        }

        /// <summary>
        /// Waits for all asynchronous communication threads to finish.
        /// </summary>
        private void WaitForRunningThreads()
        {
            // The thread list is copied while the lock is held, and the joins happen after it is
            // released, so a worker calling AddThread or RemoveThread cannot deadlock against this
            // wait.
            Thread[] threads;
            try
            {
                AddRemoveThreadCriticalSection.Enter();
                threads = asyncList.ToArray();
            }
            catch (ObjectDisposedException)
            {
                // Returning on ObjectDisposedException covers a lock already disposed by an
                // earlier Dispose; the finally block then skips Leave.
                return;
            }
            finally
            {
                if (!AddRemoveThreadCriticalSection.Disposed)
                    AddRemoveThreadCriticalSection.Leave();
            }

            //Wait for all running threads
            try
            {
                if (threads != null)
                {
                    foreach (Thread t in threads)
                    {
                        try
                        {
                            // Join has no timeout, so a transfer that never finishes blocks
                            // Dispose. Exceptions from one thread are ignored, so the others are
                            // still joined and removed.
                            t.Join();
                        }
                        catch (Exception) { }
                        finally
                        {
                            RemoveThread(t);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    ErrorLog.Error("Error aborting threads for HttpsClient: {0}", e.ToString());
                }
            }
        }
        
        /// <summary>
        /// On device runtimes the native client gets a CA bundle file, chosen by UseDeviceCA. On
        /// .Net or Mono this method does nothing, and CA handling happens in the certificate
        /// callback.
        /// </summary>
        private void SetupCACertificates()
        {
            if (!InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                if (fUseDeviceCA)
                    client.SetCACertificate(@"\sys\pems\deviceCAs.pem");
                else
                    client.SetCACertificate(@"\sys\pems\certconv.pem");
                return;
            }
            // .Net and Mono CA certificates handled in callback function
        }

        /// <summary>
        /// Fetches the device CA list, copies every certificate in its stack into a fresh X509
        /// store, and attaches that store to the SSL context. Certificates that are null or
        /// rejected are logged and skipped, so the result is still true. For example, with three
        /// CAs and one rejected, the store holds two.
        /// </summary>
        internal bool SetupDeviceCAStore(IntPtr ssl_ctx)
        {
            bool ok = false;
            IntPtr pCAList = IntPtr.Zero;
            int ret;
            if ((ret = HttpsClient.GetDeviceCAList(out pCAList)) == 0)
            {
                // The list returned by the native call is read as a structure whose first
                // pointer-sized field is the OpenSSL certificate stack.
                IntPtr pCAStack = Marshal.ReadIntPtr(pCAList);

                IntPtr pCAStore = CrestronFileTransferClient.X509_STORE_new();

                if (pCAStore != IntPtr.Zero)
                {
                    int len = CrestronFileTransferClient.sk_num(pCAStack);
                    for (int i = 0; i < len; i++)
                    {
                        IntPtr pX509 = CrestronFileTransferClient.sk_value(pCAStack, i);

                        if (pX509 == IntPtr.Zero || CrestronFileTransferClient.X509_STORE_add_cert(pCAStore, pX509) == 0)
                        {
                            string str;
                            uint err = CrestronFileTransferClient.GetLastOpenSslError(out str);

                            ErrorLog.Error("SetupDeviceCAStore Callback Error ({0}):\r\n{1}", err, str);
                        }
                    }

                    // SSL_CTX_set_cert_store replaces the context's existing store with this one,
                    // so only the device CAs verify the server from here on.
                    CrestronFileTransferClient.SSL_CTX_set_cert_store(ssl_ctx, pCAStore);
                    ok = true;
                }
                else
                {
                    ErrorLog.Error("SetupDeviceCAStore ERROR: Unable to create a new X509 Store");
                }

                // The native list is released once its certificates have been added to the
                // store, or when no store could be made.
                HttpsClient.CrestronCertificateSet_Free(pCAList);
            }
            else
            {
                ErrorLog.Error("SetupDeviceCAStore ERROR: Unable to retrieve Device CA list (GetDeviceCAList: Err = {0})", ret);
            }
            return ok;
        }

        /// <summary>
        /// Works in two stages. First the file-based certificate and key settings are pushed to the
        /// native client, each skipped when empty and logged only in Verbose mode on failure. Then,
        /// if any in-memory credential exists or device CAs are needed on .Net or Mono, a callback
        /// is installed that the native client runs with the SSL context. The callback loads the
        /// credentials, optionally the device CA store, and a verify hook that records the peer
        /// certificate.
        /// </summary>
        internal void SetClientAndDeviceCACertificates()
        {
            CrestronFileTransferClient.ClientCertCallback clientCertCallback = null;
            // After Dispose the client is null, so nothing can be configured and the method
            // returns after logging.
            if (client == null)
            {
                ErrorLog.Error("SetClientCertificate: No valid client.");
                return;
            }
            //try to set ssl cert type
            if (!string.IsNullOrEmpty(fClientCertType) && client.SetSslCertType(fClientCertType) != 0)
            {
                if (Verbose)
                    ErrorLog.Info("SetSslCertType ERROR = " + client.GetLastClientError());
            }
            if (!string.IsNullOrEmpty(fClientCertPass) && client.SetSslCertPassWord(fClientCertPass) != 0)
            {
                if (Verbose)
                    ErrorLog.Info("SetSslCertPassWord ERROR = " + client.GetLastClientError());
            }
            if (!string.IsNullOrEmpty(fClientCertFile) && client.SetClientCertificate(fClientCertFile) != 0)
            {
                if (Verbose)
                    ErrorLog.Info("SetClientCertificate ERROR = " + client.GetLastClientError());
            }
            // The key settings follow the same order: type, then password, then file.
            if (!string.IsNullOrEmpty(fClientKeyType) && client.SetSslKeyType(fClientKeyType) != 0)
            {
                if (Verbose)
                    ErrorLog.Info("SetSslKeyType ERROR = " + client.GetLastClientError());
            }
            if (!string.IsNullOrEmpty(fClientKeyPass) && client.SetSslKeyPassWord(fClientKeyPass) != 0)
            {
                if (Verbose)
                    ErrorLog.Info("SetSslKeyPassWord ERROR = " + client.GetLastClientError());
            }
            if (!string.IsNullOrEmpty(fClientKeyFile) && client.SetSslKey(fClientKeyFile) != 0)
            {
                if (Verbose)
                    ErrorLog.Info("SetSslKey ERROR = " + client.GetLastClientError());
            }

            try
            {
                // The callback is installed only when there is something to load into the SSL
                // context. With only file-based settings on a device, the native client's own
                // handling is enough.
                if (fClientX509Cert != null || fClientCertASN1 != null || 
                    fClientKeyASN1 != null || 
                    fClientP12KEY != IntPtr.Zero || fClientP12CERT != IntPtr.Zero ||
                    (fUseDeviceCA && InitialParametersClass.IsRunningOnMonoOrDotNet()))
                {
                    // client verification uses add root to CA so do not specify a filename with direct CA rootcerts
                    if (client.SetClientCertFunction(clientCertCallback = (ssl_ctx) =>
                        {
                            // if passed a X509 client certificate (.Net)
                            int ret = 0;
                            // The callback loads sources in a fixed order: X509Certificate, P12
                            // certificate, P12 key, DER certificate, DER key. A later certificate
                            // replaces an earlier one on the same context. ret ends up holding
                            // only the result of the last step attempted.
                            if (fClientX509Cert != null)
                            {
                                IntPtr pCert = IntPtr.Zero;
                                try
                                {
                                    // The certificate's Handle is read as a CERT_CONTEXT. Its
                                    // encoded bytes are then decoded by d2i_X509 into a fresh
                                    // OpenSSL certificate for this context.
                                    object hCert = Marshal.PtrToStructure(fClientX509Cert.Handle, typeof(CrestronFileTransferClient.CERT_CONTEXT));
                                    if (hCert != null)
                                    {
                                        CrestronFileTransferClient.CERT_CONTEXT cert = (CrestronFileTransferClient.CERT_CONTEXT)hCert;
                                        pCert = CrestronFileTransferClient.d2i_X509(IntPtr.Zero, ref cert.pbCertEncoded, cert.cbCertEncoded);

                                        // SSL_CTX_use_certificate takes its own reference, so the
                                        // temporary certificate can be freed in the finally block
                                        // that follows.
                                        if (pCert != IntPtr.Zero)
                                        {
                                            // returns 1 on success
                                            ret = CrestronFileTransferClient.SSL_CTX_use_certificate(ssl_ctx, pCert);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Info("SslCtxFunction Callback Exception: {0}", ex.ToString());
                                    ret = -1;
                                }
                                finally
                                {
                                    if (pCert != IntPtr.Zero)
                                    {
                                        CrestronFileTransferClient.X509_free(pCert);
                                    }
                                }
                                // A zero result means OpenSSL rejected the certificate, and its
                                // error is fetched for the log. A result of -1 means an exception
                                // that has already been logged.
                                if (ret == 0 && Verbose)
                                {
                                    string str;
                                    uint err = CrestronFileTransferClient.GetLastOpenSslError(out str);

                                    ErrorLog.Info("SslCtxFunction Callback Error ({0}):\r\n{1}", err, str);
                                }
                            }
                            // if passed a p12 X509 handle cert
                            if (fClientP12CERT != IntPtr.Zero)
                            {
                                try
                                {
                                    // The owned P12 handle is passed directly. The context takes
                                    // its own reference, so the handle stays valid for later
                                    // connections and is freed only by this class.
                                    ret = CrestronFileTransferClient.SSL_CTX_use_certificate(ssl_ctx, fClientP12CERT);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Info("SslCtxFunction Callback Exception: {0}", ex.ToString());
                                    ret = -1;
                                }
                                if (ret == 0 && Verbose)
                                {
                                    string str;
                                    uint err = CrestronFileTransferClient.GetLastOpenSslError(out str);

                                    ErrorLog.Info("SslCtxFunction Callback Error ({0}):\r\n{1}", err, str);
                                }
                            }
                            // if passed a p12 handle key
                            if (fClientP12KEY != IntPtr.Zero)
                            {
                                try
                                {
                                    // The private key must match whichever certificate was loaded
                                    // last, or OpenSSL reports an error here.
                                    ret = CrestronFileTransferClient.SSL_CTX_use_PrivateKey(ssl_ctx, fClientP12KEY);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Info("SslCtxFunction Callback Exception: {0}", ex.ToString());
                                    ret = -1;
                                }
                                if (ret == 0 && Verbose)
                                {
                                    string str;
                                    uint err = CrestronFileTransferClient.GetLastOpenSslError(out str);

                                    ErrorLog.Info("SslCtxFunction Callback Error ({0}):\r\n{1}", err, str);
                                }
                            }
                            // if passed a ASN1 byte array certificate
                            if (fClientCertASN1 != null)
                            {
                                IntPtr clientCert = IntPtr.Zero;
                                try
                                {
                                    // The buffer is copied into unmanaged memory because the
                                    // native call needs a fixed address. The memory is freed in
                                    // finally once the call has returned.
                                    clientCert = Marshal.AllocHGlobal(fClientCertASN1.Length);
                                    Marshal.Copy(fClientCertASN1, 0, clientCert, fClientCertASN1.Length);
                                    // This OpenSSL call takes the length before the data pointer.
                                    // The RSA key call below takes the pointer first, matching the
                                    // two OpenSSL signatures.
                                    ret = CrestronFileTransferClient.SSL_CTX_use_certificate_ASN1(ssl_ctx, fClientCertASN1.Length, clientCert);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Info("SslCtxFunction Callback Exception: {0}", ex.ToString());
                                    ret = -1;
                                }
                                finally
                                {
                                    if (!clientCert.Equals(IntPtr.Zero))
                                    {
                                        Marshal.FreeHGlobal(clientCert);
                                    }
                                }
                                // returns 1 on success
                                if (ret == 0 && Verbose)
                                {
                                    string str;
                                    uint err = CrestronFileTransferClient.GetLastOpenSslError(out str);

                                    ErrorLog.Info("SslCtxFunction Callback Error ({0}):\r\n{1}", err, str);
                                }
                            }
                            if (fClientKeyASN1 != null)
                            {
                                IntPtr clientKey = IntPtr.Zero;
                                try
                                {
                                    clientKey = Marshal.AllocHGlobal(fClientKeyASN1.Length);
                                    Marshal.Copy(fClientKeyASN1, 0, clientKey, fClientKeyASN1.Length);
                                    // Only an RSA key in DER form is accepted by this call.
                                    ret = CrestronFileTransferClient.SSL_CTX_use_RSAPrivateKey_ASN1(ssl_ctx, clientKey, fClientKeyASN1.Length);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Info("SslCtxFunction Callback Exception: {0}", ex.ToString());
                                    ret = -1;
                                }
                                finally
                                {
                                    if (!clientKey.Equals(IntPtr.Zero))
                                    {
                                        Marshal.FreeHGlobal(clientKey);
                                    }
                                }
                                if (ret == 0 && Verbose)
                                {
                                    string str;
                                    uint err = CrestronFileTransferClient.GetLastOpenSslError(out str);

                                    ErrorLog.Info("SslCtxFunction Callback Error ({0}):\r\n{1}", err, str);
                                }
                            }

                            // Used for .Net and Mono platform only.
                            // Applies the CA certificates from the device for confirming server certificate authenticity
                            if (fUseDeviceCA && InitialParametersClass.IsRunningOnMonoOrDotNet())
                            {
                                // Runs only on .Net or Mono with UseDeviceCA, because device
                                // runtimes get their CA bundle file from SetupCACertificates
                                // instead.
                                try
                                {
                                    if (!SetupDeviceCAStore(ssl_ctx))
                                        return 35;
                                }
                                catch (Exception ex)
                                {
                                    // A missing native library or entry point means the device
                                    // certificate library is not available on this runtime. The
                                    // message says so instead of printing a stack trace.
                                    if (ex is DllNotFoundException || ex is MissingMethodException)
                                    {
                                        ErrorLog.Info("SslCtxFunction SetupDeviceCAStore requires firmware version 2.8001.xxxx or later.");
                                    }
                                    else
                                    {
                                        ErrorLog.Info("SslCtxFunction Callback Exception at SetupDeviceCAStore: {0}", ex.ToString());
                                    }
                                    return -1;
                                }
                            }

                            // Cleared before each context setup so that a certificate from an
                            // earlier connection is not reported for the new one.
                            fPeerCertificate = null;
                            // The verify callback returns the incoming ok value unchanged, so it
                            // only observes each check and never alters the verification outcome.
                            CrestronFileTransferClient.SSL_CTX_set_verify(ssl_ctx, 0, fVerifyCallback = new CrestronFileTransferClient.SSL_verify_cb((ok, x509_ctx) =>
                            {
                                // X509_STORE_CTX_get1_chain returns its own copy of the chain.
                                // Element 0 is the certificate being verified, which is serialized
                                // with i2d_X509 into a buffer that OpenSSL allocates and
                                // CRYPTO_free releases after the bytes are copied.
                                IntPtr chain = CrestronFileTransferClient.X509_STORE_CTX_get1_chain(x509_ctx);
                                int len = CrestronFileTransferClient.sk_num(chain);
                                if (len > 0)
                                {
                                    IntPtr cert = CrestronFileTransferClient.sk_value(chain, 0);
                                    if (cert != IntPtr.Zero)
                                    {
                                        IntPtr pBytes = IntPtr.Zero;
                                        int size = CrestronFileTransferClient.i2d_X509(cert, ref pBytes);
                                        if (size > 0)
                                        {
                                            byte[] cert_raw = new byte[size];
                                            Marshal.Copy(pBytes, cert_raw, 0, size);
                                            CrestronFileTransferClient.CRYPTO_free(pBytes);
                                            X509Certificate newCert = new X509Certificate(cert_raw);
                                            // The stored certificate is replaced only when the new
                                            // one differs, so repeated callbacks for the same
                                            // chain keep a single object.
                                            if (fPeerCertificate == null || !fPeerCertificate.Equals(newCert))
                                            {
                                                fPeerCertificate = newCert;
                                            }
                                        }
                                        CrestronFileTransferClient.X509_free(cert);
                                    }
                                }
                                else
                                {
                                    // An empty chain leaves no certificate to report, so the
                                    // previous value is cleared.
                                    fPeerCertificate = null;
                                }

                                // The stack returned by get1_chain is released whatever happened
                                // above.
                                CrestronFileTransferClient.sk_free(chain);

                                return ok;
                            }));

                            // Zero is returned after all setup steps ran, including when
                            // individual certificate or key loads only logged an error.
                            return 0;
                        }) != 0 && Verbose)
                    {
                        // A failure to register the callback is logged only in Verbose mode, and
                        // the request continues without the in-memory credentials.
                        ErrorLog.Info("SetClientAndDeviceCACertificates ERROR = " + client.GetLastClientError());
                    }
                }
            }
            catch (MissingMethodException)
            {
                // A missing SetClientCertFunction in the native layer is swallowed, so requests
                // still run without client certificates or device CAs.
                ErrorLog.Info("SetClientAndDeviceCACertificates ERROR: This method requires firmware version 1.011.xxxx or later.");
            }
        }

        /// <summary>
        /// Dispatch the supplied HttpsClientRequest synchronously
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <returns>The HttpsClientResponse object containing the response</returns>
        internal HttpsClientResponse TryDispatch(HttpsClientRequest aRequest)
        {
            // External entry point. Passing false makes a non-https URL report an unsecure URL
            // instead of an invalid redirect.
            return TryDispatch(aRequest, false);
        }

        /// <summary>
        /// Dispatch the supplied HttpsClientRequest synchronously
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <param name="internalDispatch">True when the Request is an internal redirection</param>
        /// <returns>The HttpsClientResponse object containing the response</returns>
        private HttpsClientResponse TryDispatch(HttpsClientRequest aRequest, bool internalDispatch)
        {
            // TryProcessBusy() is called either in the Dispatch function (external call) or TryDispatch (internal call)
            // The application is not set to busy now because the URL is already parsed before the synchronous call

            if (disposed == 1)
                throw new System.ObjectDisposedException("This HttpsClient has been disposed.");

            // Throws if disposed, forces the busy flag, configures the native client, and maps the
            // request type and content source to a native DispatchRequest call. It then reads the
            // response headers and follows redirects by calling itself with internalDispatch set.
            // The flag is not released here; Dispatch or the asynchronous workers own that step.
            int err = 0;
            
            // We are now busy
            ProcessBusy = true;

            HttpsClientResponse res = null;
            
            // Only the https scheme, in any letter case, is sent. Anything else throws
            // HttpsException, and the message depends on whether the URL came from a redirect.
            if (string.Equals(aRequest.Url.Protocol, "https", StringComparison.OrdinalIgnoreCase))
            {
                // Without keep-alive, each request disposes the old native client and creates a
                // new one with the shared lock. With keep-alive, the same client and its
                // connection are reused.
                if (!KeepAlive || client == null) 
                {
                    if (client != null)
                    {
                        client.Dispose();
                        if (Verbose)
                        {
                            ErrorLog.Info("Closed FTC Client\r\n");
                        }
                    }
                    client = new CrestronFileTransferClient(clientThreadCriticalSection);
                    if (Verbose)
                    {
                        ErrorLog.Info("Opened FTC Client\r\n");
                    }
                }

                // Credentials are pushed only when a user name is set, and they stay on a reused
                // client afterwards.
                if (fUserName != "")
                {
                    client.SetUserName(fUserName);
                    client.SetPassword(fPassword);
                    if (Verbose)
                    {
                        ErrorLog.Info("TryDispatch: UserName = " + fUserName.ToString() + "\r\n");
                    }
                }

                // Each proxy field is optional and is applied only when it has a value. The port,
                // type and authentication values are cast to the native client's types.
                if (fProxy != null) 
                {
                    client.SetProxy(fProxy._url);
                    if (fProxy._port != null)
                    {
                        client.SetProxyPort((ushort)fProxy._port);
                    }
                    if (fProxy._type != null)
                    {
                        client.SetProxyType((CrestronFileTransferClient.FTCProxyType)fProxy._type);
                    }
                    if (fProxy._userName != null)
                    {
                        client.SetProxyUserName(fProxy._userName);
                    }
                    if (fProxy._userPass != null)
                    {
                        client.SetProxyPassword(fProxy._userPass);
                    }
                    if (fProxy._authMethod != null)
                    {
                        client.SetProxyAuthMethod((CrestronFileTransferClient.FTCAuthMethod)fProxy._authMethod);
                    }
                }

                if (fAuthMethod != null)
                {
                    client.SetHttpAuthMethod((CrestronFileTransferClient.FTCAuthMethod)fAuthMethod);
                }

                client.SetVerbose(fVerbose);
                client.SetKeepAlive(fKeepAlive);
                // When the timeout is disabled, no timeout call is made, so a reused client keeps
                // any timeout it was given earlier.
                if (TimeoutEnabled)
                {
                    client.SetTimeout(fTimeout);
                }
                client.SetPeerVerification(fPeerVerification);
                client.SetHostVerification(fHostVerification);
                client.SetIncludeHeaders(fIncludeHeaders);

                // CA files and the certificate callback have to be in place before DispatchRequest
                // opens the TLS connection.
                SetupCACertificates();
                SetClientAndDeviceCACertificates();

                if (Verbose)
                {
                    ErrorLog.Info("TryDispatch: PeerV = " + fPeerVerification.ToString() + " KeepAlive = " + fKeepAlive.ToString() + "\r\n");

                    ErrorLog.Info("TryDispatch: " + aRequest.Url.ToString() + "\r\n");
                    ErrorLog.Info("TryDispatch: Request = " + aRequest.RequestType.ToString() + " ContentType = " + aRequest.ContentSource.ToString() + "\r\n");
                    ErrorLog.Info(String.Format("Loading headers {1} {0} \r\n", aRequest.Header.ToString(), aRequest.Header.Count.ToString()));
                }
                // Each header is sent on its own. A rejected header is logged and skipped, and the
                // request still goes out.
                foreach (HttpsHeader entry in aRequest.Header)
                {
                    err = client.SetHeader(entry.ToString());
                    if (err != 0)
                    {
                        ErrorLog.Info(string.Format("Error loading header {0} \r\n", entry.ToString()));
                    }
                }
                // Make sure that we have at least an empty header set...
                if (aRequest.Header.Count == 0)
                {
                    err = client.SetHeader("\r\n");
                }

                // HEAD maps to NONE, the same value used for unlisted request types.
                CrestronFileTransferClient.FTCCmdRequest theType;
                switch (aRequest.RequestType)
                {
                    case RequestType.Delete:
                        theType = CrestronFileTransferClient.FTCCmdRequest.DELETE;
                        break;

                    case RequestType.Get:
                        theType = CrestronFileTransferClient.FTCCmdRequest.GET;
                        break;

                    case RequestType.Head:
                        theType = CrestronFileTransferClient.FTCCmdRequest.NONE;
                        break;

                    case RequestType.Post:
                        theType = CrestronFileTransferClient.FTCCmdRequest.POST;
                        break;

                    case RequestType.Put:
                        theType = CrestronFileTransferClient.FTCCmdRequest.PUT;
                        break;

                    case RequestType.Patch:
                        theType = CrestronFileTransferClient.FTCCmdRequest.PATCH;
                        break;

                    default:
                        theType = CrestronFileTransferClient.FTCCmdRequest.NONE;
                        break;
                }

                Stream src = null;
                try
                {
                    // The response wraps the same native client and writes the body into a memory
                    // stream. dest is the stream DispatchRequest fills.
                    res = new HttpsClientResponse(client, HttpsClientStreamType.MemoryStream);
                    Stream dest = res.ContentStream;

                    switch (aRequest.ContentSource)
                    {
                        case ContentSource.ContentNone:
                            src = new MemoryStream();
                            // Only non-GET requests set a post field size. A GET with no content
                            // sends no size at all.
                            if (theType != CrestronFileTransferClient.FTCCmdRequest.GET)
                            {
                                err = client.SetPostFieldSize(0);
                            }
                            err = client.DispatchRequest(theType, aRequest.Url.Url, src, dest);
                            break;

                        // A null array is always rejected. An empty array is rejected only for
                        // non-GET requests, so a GET with zero bytes is sent, while a POST with
                        // zero bytes returns before any network call.
                        case ContentSource.ContentBytes:
                            byte[] content = aRequest.ContentBytes;
                            if (content == null)
                            {
                                ErrorLog.Error("HTTPSCLIENT: Content to was 0.\r\n");
                                res.SetCode = -1;
                                return res;
                            }
                            if (theType != CrestronFileTransferClient.FTCCmdRequest.GET)
                            {
                                if (content.Length > 0)
                                {
                                    err = client.SetPostFieldSize(content.Length);
                                }
                                else
                                {
                                    ErrorLog.Error("HTTPSCLIENT: Content to Post was 0.\r\n");
                                    res.SetCode = -1;
                                    return res;
                                }
                            }
                            src = new MemoryStream(content);
                            err = client.DispatchRequest(theType, aRequest.Url.Url, src, dest);
                            break;

                        // The caller's stream is sent from its current state. For non-GET requests
                        // its length must be 1 to Int32.MaxValue; a three-gigabyte stream, for
                        // example, is rejected before sending.
                        case ContentSource.ContentStream:
                            src = aRequest.ContentStream;
                            if (src == null)
                            {
                                ErrorLog.Error("HTTPSCLIENT: Invalid content stream\r\n");
                                res.SetCode = -1;
                                return res;
                            }
                            if (theType != CrestronFileTransferClient.FTCCmdRequest.GET)
                            {
                                if (Verbose)
                                {
                                    ErrorLog.Info(aRequest.RequestType.ToString() + " (HTTPS): " + src.Length.ToString() + " bytes at " + src.Position.ToString() + " stream position\r\n");
                                }
                                if (src.Length > 0 && src.Length <= Int32.MaxValue)
                                {
                                    err = client.SetPostFieldSize(Convert.ToInt32(src.Length));
                                }
                                else
                                {
                                    ErrorLog.Error(String.Format("HTTPSCLIENT: Invalid content length ({0})\r\n", src.Length));
                                    res.SetCode = -1;
                                    return res;
                                }
                            }
                            err = client.DispatchRequest(theType, aRequest.Url.Url, src, dest);
                            break;

                        // The string is encoded with the request's Encoding, and the resulting
                        // byte count is the post field size.
                        case ContentSource.ContentString:
                            if (aRequest.ContentString == null)
                            {
                                ErrorLog.Error("HTTPSCLIENT: Invalid content string\r\n");
                                res.SetCode = -1;
                                return res;
                            }
                            byte[] contentArr = aRequest.Encoding.GetBytes(aRequest.ContentString);
                            if (theType != CrestronFileTransferClient.FTCCmdRequest.GET)
                            {
                                err = client.SetPostFieldSize(contentArr.Length);
                            }
                            src = new MemoryStream(contentArr);
                            err = client.DispatchRequest(theType, aRequest.Url.Url, src, dest);
                            break;

                        // Unknown content sources are sent like ContentNone, with an empty body.
                        default:
                            if (theType != CrestronFileTransferClient.FTCCmdRequest.GET)
                            {
                                err = client.SetPostFieldSize(0);
                            }
                            src = new MemoryStream();
                            err = client.DispatchRequest(theType, aRequest.Url.Url, src, dest);
                            break;
                    }
                }
                finally
                {
                    // This also runs on the early-return paths, so the code they set is replaced
                    // by the native client's last error. The source stream is always disposed,
                    // including a stream the caller supplied.
                    if (res != null)
                    {
                        res.SetCode = (int)client.GetLastClientError();
                    }
                    if (src != null)
                    {
                        src.Dispose();
                    }
                }
            }
            else
            {
                if (Verbose)
                {
                    ErrorLog.Error("HTTPSCLIENT: not https url\r\n");
                }
                if(internalDispatch)
                    throw new HttpsException("Invalid redirect to unsecure URL: " + aRequest.Url.ToString(), res);
                else
                    throw new HttpsException("Unsecure URL specified: " + aRequest.Url.ToString(), res);
            }

            // A DispatchRequest result of 1 makes ProcessInternalError throw an HttpsException
            // carrying the response, so headers and redirects are not processed.
            if (err == 1)
            {
                ProcessInternalError( res );
            }
            //point to header stream if we want headers added as well..
            if (fIncludeHeaders)
                res.Header.HeaderStream = res.ContentStream;
            else
                res.Header.HeaderStream = res.HeaderStream;

            // Load response into the header object
            res.Header.ReadHeader(res.Header.HeaderStream);

            // If user want us to handle redirection
            if (AllowAutoRedirect)
            {
                // Only 3xx codes count as redirects. Each level raises the counter while it is at
                // most the limit and then recurses. With the default of 20, the counter reaches 21
                // on the 21st redirect, and the next redirect response throws.
                if (res.Code >= 300 && res.Code < 400) //avoid redirecting among 300-399 status codes
                {
                    if (CurrentNumberOfRedirects <= MaximumAutomaticRedirections) // avoid infinity
                    {
                        CurrentNumberOfRedirects++;

                        // Find where to redirect
                        var newUrl = res.Header.GetHeaderValue("Location");
                        var oldUrl = aRequest.Url.ToString();

                        // Without a Location header, the 3xx response is returned as is and the
                        // counter is left where it stands.
                        if (newUrl != null)
                        {
                            // Not absolute URL
                            if (!newUrl.Contains("https://") && !newUrl.Contains("http://"))
                            {
                                newUrl = aRequest.Url.Protocol + "://" + aRequest.Url.HostnameAndPort + newUrl;
                            }

                            if (Verbose)
                            {
                                CrestronConsole.Print("Response.Code Redirect: newUrl: " + newUrl + "\r\n");
                            }

                            // The request object itself is reused for the hop. When the hop
                            // returns a response, the request is parsed back to oldUrl, so the
                            // caller's request ends with its original URL, and ResponseUrl records
                            // the URL this level redirected to.
                            aRequest.Url.Parse(newUrl);
                            res = TryDispatch(aRequest, true);

                            // If was successful redirect register the Url where is it.
                            if (res != null)
                            {
                                res.ResponseUrl = newUrl;
                                aRequest.Url.Parse(oldUrl);
                            }
                        }
                        else // Redirect but HTTPS client didn't know where to redirect -> means attribution is Url
                        {
                            res.ResponseUrl = aRequest.Url.ToString();
                        }
                    }
                    else // We have done more redirect that allowed
                    {
                        // The counter is reset before throwing, so the next request starts from
                        // zero.
                        CurrentNumberOfRedirects = 0;
                        throw new HttpsException("Maximum Number of Redirects has been reached.", res);
                    }
                }
                else // It is not redirection
                {
                    res.ResponseUrl = aRequest.Url.ToString();
                    // Any non-redirect response ends a chain and resets the counter for the next
                    // request.
                    CurrentNumberOfRedirects = 0;
                }
            }
            else // AllowAutoRedirection is false
            {
                if (res != null)
                {
                    // With auto-redirect off, a 3xx response is returned to the caller as is, with
                    // the request URL recorded.
                    res.ResponseUrl = aRequest.Url.ToString();
                }
            }

            return res; // The response from the server
        }

        /// <summary>
        /// Always replaces the native client, whatever KeepAlive is, and applies verbose,
        /// keep-alive, verification, header, timeout, CA and certificate settings, then opens the
        /// URL. Credentials, proxy, authentication method and headers are not applied here;
        /// BeginGetRequestStream adds credentials as a header itself.
        /// </summary>
        private void GetNewHttpConnection(String url)
        {
            if (null != client)
                client.Dispose();

            client = new CrestronFileTransferClient(clientThreadCriticalSection);

            client.SetVerbose(fVerbose);
            client.SetKeepAlive(fKeepAlive);

            var newUrl = url;

            client.SetPeerVerification(fPeerVerification);
            client.SetHostVerification(fHostVerification);
            client.SetIncludeHeaders(fIncludeHeaders);

            if (TimeoutEnabled)
            {
                client.SetTimeout(fTimeout);
            }

            SetupCACertificates();
            SetClientAndDeviceCACertificates();

            // Open the connection with the host
            int err;
            // A failed SetUrl is printed only in Verbose mode; the stream sequence continues with
            // the new client regardless.
            if ((err = client.SetUrl(newUrl)) != 0 && Verbose)
            {
                CrestronConsole.Print("ClConnect: error: = " + err.ToString() + " " + newUrl + "\r\n");
            }
        }

        /// <summary>
        /// Begin an asynchronous POST and write the contents of a stream to the http request, executing the callback on completion
        /// </summary>
        /// <param name="callback">The HttpsStreamRequestCallback object to execute after the asynchronous endevour</param>
        /// <param name="aRequest">The HttpsClientRequest context to extract the request from</param>
        /// <param name="user">The user object</param>
        /// <returns>PENDING if the asychronous operation was started successfully, otherwise the error code</returns>
        public DISPATCHASYNC_ERROR BeginGetRequestStream(HttpsStreamRequestCallbackEx callback, HttpsClientRequest aRequest, Object user)
        {
            // Starts the stream sequence, which moves a request through Ready, BeginRequest,
            // EndRequest, BeginResponse and EndResponse. A null request or a request not in Ready
            // throws before the busy flag is claimed, so those errors never leave the client busy.
            DISPATCHASYNC_ERROR success = DISPATCHASYNC_ERROR.PENDING;
            if (aRequest == null)
            {
                throw (new System.ArgumentNullException(String.Format("{0} HttpsClientRequest NULL ", this.GetType().FullName)));
            }
            if (aRequest.AsyncState != AsyncStreamStateEnum.Ready)
            {
                throw (new System.InvalidOperationException(String.Format("{0} InvalidOperation ", this.GetType().FullName)));
            }

            // POST (output) Stream called asynchronously.
            if (TryProcessBusy())
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            try
            {
                var altReq = aRequest;

                if (Verbose)
                {
                    ErrorLog.Info("BeginGetRequestStream: start \r\n");
                }

                // Basic credentials are written as a header instead of being passed to the native
                // client. For example, user u and password p give the bytes of u:p, base64 dTpw,
                // so the header is Basic dTpw.
                if (fUserName != "")
                {
                    var auth_bytes = Encoding.UTF8.GetBytes(fUserName + ":" + fPassword);
                    var auth_str = "Basic " + Convert.ToBase64String(auth_bytes, 0, auth_bytes.Length);
                    altReq.Header.SetHeaderValue("Authorization", auth_str);
                }
                

                // A fresh connection is opened for every stream request, so earlier keep-alive
                // state is not reused.
                GetNewHttpConnection( altReq.Url.Url );
                                
                altReq.AsyncState = AsyncStreamStateEnum.BeginRequest;
                // The request keeps a reference to this client, so EndGetResponseStream can
                // release the busy flag through it.
                altReq.ThisClient = this;

                // Create an object that performs the request stream
                var asyncRequestStream = new AsyncRequestStream(altReq, callback, user);
               
                // The request callback runs on a background thread that is tracked for Dispose.
                // The flag claimed above stays set after PENDING is returned.
                Thread t = new Thread(asyncRequestStream.ex);
                t.IsBackground = true;
                AddThread(t);
                t.Start();
                
            }
            catch (Exception e)
            {
                // Any failure while setting up is logged and reported as THREAD_ERROR.
                success = DISPATCHASYNC_ERROR.THREAD_ERROR;
                ProcessBusy = false;
                ErrorLog.Error("BeginGetRequestStreamHttps Error: " + e.ToString());
            }

            return success;
        }

        /// <summary>
        /// Retrieves the asynchronous call write content stream,
        /// </summary>
        /// <param name="aRequest">The active aRequest context</param>
        /// <returns>The async write content stream</returns>
        public Stream EndGetRequestStream(HttpsClientRequest aRequest)
        {
            // Requires the BeginRequest state and a live client. It creates an HttpsOutgoingStream
            // on the client as the request's ContentStream, pushes redirect settings and headers,
            // and starts the transfer on a background thread. It then returns that stream, so the
            // caller writes the body while the transfer runs.
            int contentLength = 0;
            if (aRequest == null)
            {
                throw (new System.ArgumentNullException(String.Format("{0} HttpClientRequest NULL ", this.GetType().FullName)));
            }
            HttpsClientRequest altReq = aRequest;

            if ((altReq.AsyncState == AsyncStreamStateEnum.BeginRequest) && (client != null))
            {
                altReq.ContentStream = new HttpsOutgoingStream(client);
                altReq.AsyncState = AsyncStreamStateEnum.EndRequest;
            }
            else
            {
                throw (new InvalidOperationException(String.Format("{0} InvalidOperation ", this.GetType().FullName)));
            }

            try
            {
                // The stream path does not go through TryDispatch's redirect loop, so redirect
                // following is delegated to the native client with the same limit.
                if(fAllowAutoRedirect)
                {
                    client.SetRedirect(true);
                    client.SetMaxRedirect(fMaximumAutomaticRedirections);
                }
                
                // set result before we start dispatch thread
                if (aRequest.RequestType == RequestType.Post)
                {
                    // For POST, the caller's Content-Length is read before FinalizeHeader and
                    // written back afterwards, so the declared length survives finalization. For
                    // example, 1024 stays 1024, and a missing header becomes 0. A non-numeric
                    // value throws and is only logged below.
                    contentLength = int.Parse(altReq.Header.GetHeaderValue("Content-Length") ?? "0");
                    altReq.FinalizeHeader(); // just sets the content length header if applicable
                    altReq.Header.SetHeaderValue("Content-Length", contentLength.ToString());
                }
                else
                { // only need to finalize the header
                    altReq.FinalizeHeader(); // just sets the content length header if applicable
                }

                foreach (HttpsHeader entry in altReq.Header)
                {
                   var err = client.SetHeader(entry.ToString()); // send to subordinate object
                    
                    if ( err != 0 )
                    {
                        if(Verbose)
                            ErrorLog.Info(string.Format("Error loading header {0} \r\n", entry.ToString()));
                    }
                }

                // An empty line marks the end of the header set for the native client; a failure
                // is logged only in Verbose mode.
                var res = client.SetHeader("\r\n"); // NULL Terminate the array
                if ((res != 0) && Verbose)
                {
                    ErrorLog.Info(string.Format("Error loading null header  \r\n"));
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("EndGetRequestStream Error: " + e.ToString());
            }
            {
                // This block runs even when header setup failed, because the catch above only
                // logs. The transfer thread is therefore started in either case.
                AsyncExecuteStream cc;

                try
                {
                    if (altReq.RequestType.Equals(RequestType.Post))
                    {
                        if (Verbose)
                            ErrorLog.Info(string.Format("POST {0} bytes of {1}\r\n", altReq.Header.GetHeaderValue("Content-Length"),
                                    altReq.Header.GetHeaderValue("Content-Type")));
                        
                        // The length is parsed again from the header. Only a positive value sets
                        // the post field size, and zero or a missing header is logged as an error
                        // while the transfer still starts.
                        if ((contentLength = int.Parse(altReq.Header.GetHeaderValue("Content-Length") ?? "0")) > 0)
                        {
                            client.SetPostFieldSize(contentLength);
                        }
                        else
                        {
                            ErrorLog.Error("Content to Post was 0.\r\n");
                        }
                    }
                    // AsyncExecuteStream performs the transfer on a tracked background thread,
                    // while this method returns the outgoing stream at once.
                    cc = new AsyncExecuteStream(altReq, this);

                    var t = new Thread(cc.ex);
                    t.IsBackground = true;
                    AddThread(t);
                    t.Start();
                }
                catch (Exception e)
                {
                    ErrorLog.Error("EndGetRequestStream Error : " + e.ToString());
                }
                return altReq.ContentStream;
            }
        }

        /// <summary>
        /// EndGetResponseStream returns this value as is, so it must hold the response before that
        /// call.
        /// </summary>
        internal HttpsClientResponse ResponseStream{ set; get; }

        /// <summary>
        /// Begin to perform an asynchronous on the Https stream
        /// </summary>
        /// <param name="callback">The callback to execute</param>
        /// <param name="aRequest">The HttpClientRequest context</param>
        /// <param name="user">The user object</param>
        /// <returns>A reference to the HttpClientRequest context</returns>
        public HttpsClientRequest BeginGetResponseStream(HttpsStreamResponseCallbackEx callback, HttpsClientRequest aRequest, Object user)
        {
            // Requires the EndRequest state and moves the request to BeginResponse before starting
            // the callback thread. If the thread cannot start, null is returned and the request
            // stays in BeginResponse, so a retry throws InvalidOperationException.
            if (aRequest == null)
            {
                throw new System.ArgumentNullException(String.Format("{0} HttpClientRequest NULL ", this.GetType().FullName));
            }

            HttpsClientRequest request = aRequest;
            if (request.AsyncState == AsyncStreamStateEnum.EndRequest)
            {
                try
                {
                    request.AsyncState = AsyncStreamStateEnum.BeginResponse;

                    var asyncResponseStream = new AsyncResponseStream(request, callback, user);
                    
                    // The response callback runs on a tracked background thread, so Dispose(true)
                    // waits for it.
                    Thread t = new Thread(asyncResponseStream.ex);
                    t.IsBackground = true;
                    AddThread(t);
                    t.Start();
                }
                catch (Exception e)
                {
                    ErrorLog.Error("BeginGetResponseStreamHttps Error : " + e.ToString());
                    return null;
                }
            }
            else
            {
                throw new System.InvalidOperationException(String.Format("{0} InvalidOperation ", this.GetType().FullName));
            }
            return aRequest;
        }

        /// <summary>
        /// Complete the asynchronous operation and place it into the resource cache
        /// </summary>
        /// <param name="aRequest">The active HttpClientRequest</param>
        /// <returns>An HttpClientResponse context with the asynchronously retrieved Response</returns>
        public HttpsClientResponse EndGetResponseStream(HttpsClientRequest aRequest)
        {
            // Requires the BeginResponse state, marks the request EndResponse and completed, and
            // returns ResponseStream.
            if (aRequest == null)
            {
                throw new System.ArgumentNullException(String.Format("{0} HttpClientRequest NULL ", this.GetType().FullName));
            } 
            if (aRequest.AsyncState != AsyncStreamStateEnum.BeginResponse)
            {
                throw new System.InvalidOperationException(String.Format("{0} InvalidOperation ", this.GetType().FullName));
            }

            var request = aRequest;
            try
            {
                request.AsyncState = AsyncStreamStateEnum.EndResponse;
                request.IsCompleted = true;
            }
            
            catch (Exception e)
            {
                ErrorLog.Error("EndGetResponseStreamHttps Error: " + e.ToString());
                return null;
            }
            finally
            {
                // This is where the stream sequence releases the busy flag claimed in
                // BeginGetRequestStream, and it happens even when marking the request failed.
                request.ThisClient.ProcessBusy = false;
            }

            return ResponseStream;
        }
        
        /// <summary>
        /// Synchronously process the supplied HttpsClientRequest
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <returns>The HttpsClientResponse object containing the response</returns>
        public HttpsClientResponse Dispatch(HttpsClientRequest aRequest)
        {
            // Claims the busy flag atomically and returns null when it is taken. HttpsException is
            // rethrown to the caller; any other exception is logged in Verbose mode and gives
            // null, because res is never assigned when TryDispatch throws. The finally block
            // always releases the flag.
            HttpsClientResponse res = null;

            if (TryProcessBusy())
            {
                if (Verbose)
                {
                    ErrorLog.Error("Https Dispatch: Process is busy with another command\r\n");
                }
                return res;
            }

            try
            {
                res = TryDispatch(aRequest);

                if (res == null)
                {
                    return res;
                }
            }
            catch (Exception e)
            {
                if (e is HttpsException)
                {
                    throw;
                }
                if (Verbose)
                {
                    ErrorLog.Error("Dispatch: " + e.ToString() + "\r\n");
                }
            }
            finally
            {
                ProcessBusy = false;
            }

            return res;
        }

        /// <summary>
        /// Asynchronously process the supplied HttpsClientRequest
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <param name="OnTransferResponse">callback</param>
        /// <returns>The enumerated value result the error code</returns>
        public DISPATCHASYNC_ERROR DispatchAsync(HttpsClientRequest aRequest, HTTPSClientResponseCallback OnTransferResponse)
        {
            // Checks run in order: null request, null callback, then the atomic claim, so argument
            // errors never leave the client busy. A failure to start the thread releases the flag
            // and returns THREAD_ERROR. On PENDING the flag stays claimed, because this method
            // does not release it.
            if (aRequest == null)
            {
                return DISPATCHASYNC_ERROR.NULL_REQUEST;
            }

            if (OnTransferResponse == null)
            {
                return DISPATCHASYNC_ERROR.NULL_CALLBACK;
            }

            if (TryProcessBusy())
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            try
            {
                var AsyncCall =
                    new AsyncDispatch(aRequest, this, OnTransferResponse);

                // These worker threads keep the default foreground setting, unlike the stream
                // threads, so a running request keeps the process alive until it ends.
                Thread t = new Thread(AsyncCall.ex);
                AddThread(t);
                t.Start();
            }
            catch (Exception e)
            {
                if (Verbose)
                {
                    ErrorLog.Error("AsyncDispatch: failed" + e.ToString() + "\r\n");
                }
                ProcessBusy = false;
                return DISPATCHASYNC_ERROR.THREAD_ERROR;
            }

            return DISPATCHASYNC_ERROR.PENDING;
        }

        /// <summary>
        /// Asynchronously process the supplied HttpsClientRequest
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <param name="OnTransferResponse">callback</param>
        /// <param name="paramUserObject">The User Object to be passed with the call</param>
        /// <returns>The enumerated value result the error code</returns>
        public DISPATCHASYNC_ERROR DispatchAsyncEx(HttpsClientRequest aRequest
            , HTTPSClientResponseCallbackEx OnTransferResponse, Object paramUserObject)
        {
            // Same checks as DispatchAsync. After the claim succeeds, paramUserObject becomes the
            // instance-wide UserObject, which the next Ex call overwrites.
            if (aRequest == null)
            {
                return DISPATCHASYNC_ERROR.NULL_REQUEST;
            }

            if (OnTransferResponse == null)
            {
                return DISPATCHASYNC_ERROR.NULL_CALLBACK;
            }

            if (TryProcessBusy())
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            this.UserObject = paramUserObject;

            try
            {
                var AsyncCall =
                    new AsyncDispatch(aRequest, this, OnTransferResponse, paramUserObject);

                Thread t = new Thread(AsyncCall.ex);
                AddThread(t);
                t.Start();
            }
            catch (Exception e)
            {
                if (Verbose)
                {
                    ErrorLog.Error("AsyncDispatch: failed" + e.ToString() + "\r\n");
                }
                ProcessBusy = false;
                return DISPATCHASYNC_ERROR.THREAD_ERROR;
            }

            return DISPATCHASYNC_ERROR.PENDING;
        }

        /// <summary>
        /// Asynchronously process the supplied HttpsClientRequest (string callback)
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <param name="aEncoding">The encoding to use</param>
        /// <param name="OnTransferResponse">callback when complete</param>
        /// <returns>The enumerated value result</returns>
        public DISPATCHASYNC_ERROR DispatchStringAsync(HttpsClientRequest aRequest,
            Encoding aEncoding, HTTPSClientStringCallback OnTransferResponse)
        {
            // Same order of checks as DispatchAsync. The worker turns the response into a string
            // with aEncoding, and null is passed on when no encoding was chosen.
            if (aRequest == null)
            {
                return DISPATCHASYNC_ERROR.NULL_REQUEST;
            }

            if (OnTransferResponse == null)
            {
                return DISPATCHASYNC_ERROR.NULL_CALLBACK;
            }

            if (TryProcessBusy())
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            try
            {
                var AsyncCall =
                    new AsyncResponseToString(aRequest, this, aEncoding, OnTransferResponse);

                Thread t = new Thread(AsyncCall.ex);
                AddThread(t);
                t.Start();
            }
            catch (Exception e)
            {
                if (Verbose)
                {
                    ErrorLog.Error("DispatchStringAsync: failed" + e.ToString() + "\r\n");
                }
                ProcessBusy = false;
                return DISPATCHASYNC_ERROR.THREAD_ERROR;
            }

            return DISPATCHASYNC_ERROR.PENDING;
        }

        /// <summary>
        /// Asynchronously process the supplied HttpsClientRequest (string callback)
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <param name="aEncoding">The encoding to use</param>
        /// <param name="OnTransferResponse">callback when complete</param>
        /// <param name="paramUserObject">The user object to be passed to the callback</param>
        /// <returns>The enumerated value result</returns>
        public DISPATCHASYNC_ERROR DispatchStringAsyncEx(HttpsClientRequest aRequest,
            Encoding aEncoding, HTTPSClientStringCallbackEx OnTransferResponse, Object paramUserObject)
        {
            // Also records paramUserObject in UserObject, after the busy claim and before the
            // worker starts.
            if (aRequest == null)
            {
                return DISPATCHASYNC_ERROR.NULL_REQUEST;
            }

            if (OnTransferResponse == null)
            {
                return DISPATCHASYNC_ERROR.NULL_CALLBACK;
            }

            if (TryProcessBusy())
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }
            UserObject = paramUserObject;

            try
            {
                var AsyncCall =
                    new AsyncResponseToString(aRequest, this, aEncoding, OnTransferResponse, paramUserObject);

                Thread t = new Thread(AsyncCall.ex);
                AddThread(t);
                t.Start();
            }
            catch (Exception e)
            {
                if (Verbose)
                {
                    ErrorLog.Error("DispatchStringAsync: failed" + e.ToString() + "\r\n");
                }
                ProcessBusy = false;
                return DISPATCHASYNC_ERROR.THREAD_ERROR;
            }

            return DISPATCHASYNC_ERROR.PENDING;
        }

        /// <summary>
        /// Asynchronously process the supplied HttpsClientRequest callback will supply a byte[] interface
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <param name="OnTransferResponse">callback when complete</param>
        /// <returns>The enumerated value result</returns>
        public DISPATCHASYNC_ERROR DispatchBytesAsync(HttpsClientRequest aRequest,
            HTTPSClientBytesCallback OnTransferResponse)
        {
            // Same order of checks and busy handling as the other dispatchers. The worker delivers
            // the response body as a byte array.
            if (aRequest == null)
            {
                return DISPATCHASYNC_ERROR.NULL_REQUEST;
            }

            if (OnTransferResponse == null)
            {
                return DISPATCHASYNC_ERROR.NULL_CALLBACK;
            }

            if (TryProcessBusy())
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            try
            {
                var AsyncCall =
                    new AsyncResponseToBytes(aRequest, this, OnTransferResponse);

                Thread t = new Thread(AsyncCall.ex);
                AddThread(t);
                t.Start();
            }
            catch (Exception e)
            {
                if (Verbose)
                {
                    ErrorLog.Error("DispatchBytesAsync: failed" + e.ToString() + "\r\n");
                }
                ProcessBusy = false;
                return DISPATCHASYNC_ERROR.THREAD_ERROR;
            }

            return DISPATCHASYNC_ERROR.PENDING;
        }

        /// <summary>
        /// Asynchronously process the supplied HttpsClientRequest callback will supply a byte[] interface
        /// Allows a user state object to be set per request.
        /// </summary>
        /// <param name="aRequest">An HttpsClientRequest object containing the request</param>
        /// <param name="OnTransferResponse">callback when complete</param>
        /// <param name="paramUserObject">The user object to be passed to the callback</param>
        /// <returns>The enumerated value result</returns>
        public DISPATCHASYNC_ERROR DispatchBytesAsyncEx(HttpsClientRequest aRequest,
            HTTPSClientBytesCallbackEx OnTransferResponse, Object paramUserObject)
        {
            // The Ex bytes dispatcher also stores paramUserObject in UserObject once the flag is
            // claimed.
            if (aRequest == null)
            {
                return DISPATCHASYNC_ERROR.NULL_REQUEST;
            }

            if (OnTransferResponse == null)
            {
                return DISPATCHASYNC_ERROR.NULL_CALLBACK;
            }

            if (TryProcessBusy())
            {
                return DISPATCHASYNC_ERROR.PROCESS_BUSY;
            }

            UserObject = paramUserObject;

            try
            {
                var AsyncCall =
                    new AsyncResponseToBytes(aRequest, this, OnTransferResponse, paramUserObject);

                Thread t = new Thread(AsyncCall.ex);
                AddThread(t);
                t.Start();
            }
            catch (Exception e)
            {
                if (Verbose)
                {
                    ErrorLog.Error("DispatchBytesAsync: failed" + e.ToString() + "\r\n");
                }
                ProcessBusy = false;
                return DISPATCHASYNC_ERROR.THREAD_ERROR;
            }

            return DISPATCHASYNC_ERROR.PENDING;
        }

        /// <summary>
        /// Always throws. It takes the native client's last error number and message, and for a
        /// fixed set of numbers replaces the message with Internal error followed by the number.
        /// The response is attached to the exception so callers can inspect it.
        /// </summary>
        internal void ProcessInternalError(HttpsClientResponse response)
        {
            if (null == client)
                throw new HttpsException("Client not available.", response);

            int errNum = (int)client.GetLastClientError();
            string newString = client.GetLastClientStrError();
            switch (errNum)
            {
                case 2:
                case 4:
                case 41:
                case 43:
                case 48:
                case 76:
                    newString = "Internal error: " + errNum;
                    break;
            }
            throw new HttpsException(newString, response);
        }

        /// <summary>
        /// Dispose the Https Client.
        /// </summary>
        public void Dispose() 
        {
            // SuppressFinalize stops the finalizer from running Dispose(false) later, after the
            // explicit cleanup is done.
            this.Dispose(true); 
            GC.SuppressFinalize(this); 
        }

        /// <summary>
        /// Releases the client; called from Dispose() and from the finalizer.
        /// </summary>
        /// <param name="aDisposing">True when called from Dispose(); waits for running asynchronous threads.</param>
        protected void Dispose(bool aDisposing)
        {
            // The compare-exchange lets only the first call proceed, so concurrent or repeated
            // Dispose calls and the finalizer cannot free native handles twice.
            if (Interlocked.CompareExchange(ref disposed, 1, 0) == 1)
                return;
            
            if (fClientP12KEY != IntPtr.Zero)
            {
                CrestronFileTransferClient.EVP_PKEY_free(fClientP12KEY);
                fClientP12KEY = IntPtr.Zero;
            }
            if (fClientP12CERT != IntPtr.Zero)
            {
                CrestronFileTransferClient.X509_free(fClientP12CERT);
                fClientP12CERT = IntPtr.Zero;
            }
            // The abort runs before the locks are disposed, because WaitForRunningThreads and
            // RemoveThread still use AddRemoveThreadCriticalSection while joining workers.
            InternalAbort(aDisposing);
            if (client != null)
            {
                // The field is set to null before the old client is disposed, so the methods that
                // check client for null return instead of using a disposed object.
                CrestronFileTransferClient temp = client;
                client = null;
                temp.Dispose();
            }
            // The locks are disposed last. WaitForRunningThreads checks Disposed before calling
            // Leave, so a late call does not fail on a disposed lock.
            clientThreadCriticalSection.Dispose();
            AddRemoveThreadCriticalSection.Dispose();
        }
    }
}
