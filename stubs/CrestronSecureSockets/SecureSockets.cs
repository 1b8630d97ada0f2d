/*
 * Stand-in for the host's secure sockets: TLS over a TCP connection, over SslStream. A server
 * side uses the program's certificate and private key (ASN.1 PKCS#1 RSA key), else the host's
 * machine certificate and key (security/sys/machine_cert.pem beside the library). A client side
 * offers its certificate if it has one and, unless told to skip, accepts a server whose chain
 * ends in one of the device's trusted CAs (PEM file named by $DEVICE_CA_FILE, else the system CA
 * bundle) and, if a host name is given, whose certificate names it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Crestron.Infrastructure;

namespace Crestron.CrestronSecureSockets
{
    public enum ClientServer
    {
        kCrestronSocketClient,
        kCrestronSocketServer
    }

    public class SecurityOptions
    {
        public SecurityOptions(int allowedProtocols)
        {
            Protocols = (SslProtocols)allowedProtocols;
        }

        public SslProtocols Protocols { get; private set; }

        public ClientServer Entity { get; set; }

        /// <summary>This side's certificate.</summary>
        public X509Certificate CertificatePassedIn { get; set; }

        /// <summary>This side's private key (ASN.1 PKCS#1 RSAPrivateKey).</summary>
        public byte[] PrivateKeyFromUser { get; set; }

        /// <summary>The name the server's certificate must carry; none: not checked.</summary>
        public string RemoteHostName { get; set; }

        /// <summary>This side's certificate with its key; a server without one uses the host's.</summary>
        internal X509Certificate2 OwnCertificate()
        {
            if (CertificatePassedIn != null && PrivateKeyFromUser != null)
                return new X509Certificate2(CertificatePassedIn).CopyWithPrivateKey(RsaKey(PrivateKeyFromUser));
            if (Entity != ClientServer.kCrestronSocketServer)
                return null;
            // The PEM's certificate, then its PKCS#8 key, whose RSA key follows a 26-byte header.
            byte[][] blocks = Pem(Path.Combine(Path.GetDirectoryName(typeof(SecurityOptions).Assembly.Location), "security", "sys", "machine_cert.pem"));
            return new X509Certificate2(blocks[0]).CopyWithPrivateKey(RsaKey(blocks[1].Skip(26).ToArray()));
        }

        /// <summary>The DER contents of each block of a PEM file.</summary>
        internal static byte[][] Pem(string file)
        {
            return Regex.Matches(File.ReadAllText(file), "-----BEGIN [^-]+-----(.*?)-----END", RegexOptions.Singleline)
                .Cast<Match>().Select(each => Convert.FromBase64String(each.Groups[1].Value)).ToArray();
        }

        private static RSA RsaKey(byte[] der)
        {
            int at = 0;
            Element(der, ref at, true);
            Element(der, ref at, false);
            var key = new RSAParameters
            {
                Modulus = Element(der, ref at, false), Exponent = Element(der, ref at, false), D = Element(der, ref at, false),
                P = Element(der, ref at, false), Q = Element(der, ref at, false), DP = Element(der, ref at, false),
                DQ = Element(der, ref at, false), InverseQ = Element(der, ref at, false)
            };
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(key);
            return rsa;
        }

        /// <summary>The next DER element's value (an integer without its sign byte); a container is entered.</summary>
        private static byte[] Element(byte[] der, ref int at, bool enter)
        {
            at++;
            int length = der[at++];
            if (length > 0x80)
            {
                int bytes = length & 0x7F;
                for (length = 0; bytes > 0; bytes--)
                    length = length * 256 + der[at++];
            }
            if (enter)
                return null;
            int start = at;
            at += length;
            while (length > 1 && der[start] == 0) { start++; length--; }
            return der.Skip(start).Take(length).ToArray();
        }
    }

    public class SecureNetworkStream : NetworkStream
    {
        private readonly SslStream _ssl;

        internal SecureNetworkStream(Socket socket, SslStream ssl)
            : base(socket, false)
        {
            _ssl = ssl;
        }

        public override int Read(byte[] buffer, int offset, int size) { return _ssl.Read(buffer, offset, size); }

        public override void Write(byte[] buffer, int offset, int size) { _ssl.Write(buffer, offset, size); }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int size, AsyncCallback callback, object state) { return _ssl.BeginRead(buffer, offset, size, callback, state); }

        public override int EndRead(IAsyncResult asyncResult) { return _ssl.EndRead(asyncResult); }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int size, AsyncCallback callback, object state) { return _ssl.BeginWrite(buffer, offset, size, callback, state); }

        public override void EndWrite(IAsyncResult asyncResult) { _ssl.EndWrite(asyncResult); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _ssl.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SecureTcpClient
    {
        private readonly SecurityOptions _options;
        private SecureNetworkStream _stream;

        public SecureTcpClient(TcpClient client, SecurityOptions options)
        {
            TcpClient = client;
            _options = options;
        }

        public TcpClient TcpClient { get; private set; }

        public Socket Client
        {
            get { return TcpClient.Client; }
        }

        /// <summary>The negotiated stream, the same one each time.</summary>
        public SecureNetworkStream GetStream()
        {
            if (_stream == null)
                throw new InvalidOperationException("TLS not negotiated.");
            return _stream;
        }

        /// <summary>Runs the TLS handshake on the connected socket as the options' side; false if it fails.</summary>
        public bool WaitForNegotiationComplete(bool skipVerification)
        {
            bool server = _options.Entity == ClientServer.kCrestronSocketServer;
            var ssl = new SslStream(new NetworkStream(TcpClient.Client, false), false,
                (sender, certificate, chain, errors) => server || skipVerification || Verified(certificate),
                (sender, host, local, remote, issuers) => local.Count > 0 ? local[0] : null);
            try
            {
                X509Certificate2 own = _options.OwnCertificate();
                if (server)
                    ssl.AuthenticateAsServer(own, false, _options.Protocols, false);
                else
                    ssl.AuthenticateAsClient(_options.RemoteHostName ?? ((IPEndPoint)TcpClient.Client.RemoteEndPoint).Address.ToString(),
                        own == null ? new X509CertificateCollection() : new X509CertificateCollection { own }, _options.Protocols, false);
            }
            catch (Exception e)
            {
                Logger.Error("TLS negotiation failed: " + e.Message);
                ssl.Dispose();
                return false;
            }
            _stream = new SecureNetworkStream(TcpClient.Client, ssl);
            return true;
        }

        private bool Verified(X509Certificate certificate)
        {
            if (certificate == null)
                return false;
            var presented = new X509Certificate2(certificate);
            if (_options.RemoteHostName != null && !Names(presented, _options.RemoteHostName))
                return false;
            string file = Environment.GetEnvironmentVariable("DEVICE_CA_FILE") ?? "/etc/ssl/certs/ca-certificates.crt";
            List<X509Certificate2> trusted = SecurityOptions.Pem(file).Select(each => new X509Certificate2(each)).ToList();
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            chain.ChainPolicy.ExtraStore.AddRange(trusted.ToArray());
            chain.Build(presented);
            X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
            return chain.ChainStatus.All(each => each.Status == X509ChainStatusFlags.NoError || each.Status == X509ChainStatusFlags.UntrustedRoot)
                && trusted.Any(each => each.Thumbprint == root.Thumbprint);
        }

        /// <summary>Whether the certificate is for name: one of its subject alternative names (DNS, IP address), else its CN.</summary>
        private static bool Names(X509Certificate2 certificate, string name)
        {
            X509Extension alternatives = certificate.Extensions["2.5.29.17"];
            if (alternatives == null)
                return string.Equals(certificate.GetNameInfo(X509NameType.SimpleName, false), name, StringComparison.OrdinalIgnoreCase);
            // DER: a SEQUENCE of names, each a tag, a length and a value; dNSName is [2], iPAddress [7].
            byte[] der = alternatives.RawData;
            int at = 1;
            Func<int> length = () =>
            {
                int first = der[at++], value = first & 0x7f;
                if (first >= 0x80)
                    for (int bytes = value, i = value = 0; i < bytes; i++)
                        value = value << 8 | der[at++];
                return value;
            };
            length();
            while (at < der.Length)
            {
                byte tag = der[at++];
                int count = length();
                string value = tag == 0x82 ? System.Text.Encoding.ASCII.GetString(der, at, count)
                    : tag == 0x87 ? new IPAddress(der.Skip(at).Take(count).ToArray()).ToString() : null;
                if (string.Equals(value, name, StringComparison.OrdinalIgnoreCase))
                    return true;
                at += count;
            }
            return false;
        }

        public void Close()
        {
            if (_stream != null)
                _stream.Close();
            TcpClient.Close();
        }
    }

    public class SecureTcpListener
    {
        public SecureTcpListener(IPAddress localaddr, int port, SecurityOptions options)
        {
            Server = new TcpListener(localaddr, port);
            SecurityOptions = options;
        }

        public SecureTcpListener(IPAddress localaddr, int port)
            : this(localaddr, port, new SecurityOptions(AuthenticationInterface.GetTlsSslAllowedProtocols()) { Entity = ClientServer.kCrestronSocketServer })
        {
        }

        public TcpListener Server { get; private set; }

        public SecurityOptions SecurityOptions { get; private set; }

        public void Start() { Server.Start(); }

        public void Stop() { Server.Stop(); }

        public bool Pending() { return Server.Pending(); }

        /// <summary>The next connection, not yet negotiated.</summary>
        public SecureTcpClient AcceptTcpClient()
        {
            return new SecureTcpClient(Server.AcceptTcpClient(), SecurityOptions);
        }
    }
}
