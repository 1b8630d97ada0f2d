/*
 * Runs the SIMPL# HTTPS client and file transfer client against real servers on loopback, and
 * checks what each server saw by the text it echoes back. LoopbackServer writes an embedded Python
 * script to the test folder and starts python3 with a mode and the certificate folder. It takes
 * the listening port from the first line the process prints; later lines can be read with Next.
 * Each HttpsTests instance starts its own HTTPS echo server and an HttpsClient with peer and host
 * checks off, and Dispose releases the client before killing the server. Most assertions compare
 * the echo line "METHOD path [body] x=X-Test cert=client CN".
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Https;
using Xunit;

namespace SimplSharpCore.Tests
{
    /// <summary>A server on loopback run by Debian's python3 (the script given, else one where "https" and "http" answer every method with what they got and "ftp" serves a folder).</summary>
    public sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// For http and https every method runs one handler. It reads a chunked or Content-Length
        /// body and records "METHOD body" for the next /last request, which does not overwrite it.
        /// It answers with the echo line and an X-Reply header holding the request path. /redir/n
        /// answers 302 towards /redir/n-1 and finally /echo, so /redir/3 takes three hops. /auth
        /// wants Basic user:pass and /slow waits four seconds. HTTPS asks for an optional client
        /// certificate, checked against ca.pem and the machine certificate. Port 0 lets the OS pick
        /// the port, which is printed first; ftp mode serves the given folder and never reaches the
        /// HTTP part.
        /// </summary>
        const string Script = """
import base64, http.server, ssl, sys, time
mode, certs = sys.argv[1], sys.argv[2]
last = b""
class H(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    def log_message(self, *a): pass
    def body(self):
        if self.headers.get("Transfer-Encoding") == "chunked":
            data = b""
            while True:
                n = int(self.rfile.readline().strip(), 16)
                data += self.rfile.read(n); self.rfile.readline()
                if n == 0: return data
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))
    def reply(self, code, text, *headers):
        data = text.encode()
        self.send_response(code)
        self.send_header("X-Reply", self.path)
        for h in headers: self.send_header(*h)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD": self.wfile.write(data)
    def do_GET(self):
        global last
        p, data = self.path, self.body()
        if p == "/last": return self.reply(200, last.decode())
        last = self.command.encode() + b" " + data
        if p.startswith("/redir/"):
            n = int(p[7:])
            return self.reply(302, "", ("Location", "/redir/%d" % (n - 1) if n > 1 else "/echo"))
        if p == "/auth" and self.headers.get("Authorization") != "Basic " + base64.b64encode(b"user:pass").decode():
            return self.reply(401, "who?", ("WWW-Authenticate", 'Basic realm="t"'))
        if p == "/slow": time.sleep(4)
        cert = self.connection.getpeercert() if mode == "https" else None
        who = dict(x[0] for x in cert["subject"])["commonName"] if cert else "-"
        self.reply(200, "%s %s [%s] x=%s cert=%s" % (self.command, p, data.decode(), self.headers.get("X-Test"), who))
    do_POST = do_PUT = do_DELETE = do_PATCH = do_HEAD = do_GET
if mode == "ftp":
    from pyftpdlib.authorizers import DummyAuthorizer
    from pyftpdlib.handlers import FTPHandler
    from pyftpdlib.servers import FTPServer
    a = DummyAuthorizer(); a.add_user("user", "pass", sys.argv[3], perm="elradfmw")
    FTPHandler.authorizer = a
    srv = FTPServer(("127.0.0.1", 0), FTPHandler)
    print(srv.address[1], flush=True); srv.serve_forever()
srv = http.server.ThreadingHTTPServer(("127.0.0.1", 0), H)
if mode == "https":
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(certs + "/server.pem"); ctx.load_verify_locations(certs + "/ca.pem"); ctx.verify_mode = ssl.CERT_OPTIONAL
    ctx.load_verify_locations(certs + "/../security/sys/machine_cert.pem")
    srv.socket = ctx.wrap_socket(srv.socket, server_side=True)
print(srv.server_address[1], flush=True); srv.serve_forever()
""";
        /// <summary>
        /// Folder next to the test assembly; HTTPS mode loads server.pem and ca.pem from it, and
        /// the machine certificate from ../security/sys relative to it.
        /// </summary>
        public static readonly string Certs = Path.Combine(Path.GetDirectoryName(typeof(LoopbackServer).Assembly.Location), "certs");
        readonly Process _process;
        /// <summary>
        /// Port the script printed on its first output line, set once in the constructor.
        /// </summary>
        public readonly int Port;

        /// <summary>
        /// The file name carries the script's hash in hex, so the default script and a caller's
        /// script (as in the mail tests) go to different files. The folder argument is blank for
        /// http and https. ReadLine blocks until the server prints its port; if python3 exits
        /// without printing, ReadLine gives null and int.Parse throws, failing the test at
        /// construction.
        /// </summary>
        public LoopbackServer(string mode, string folder = "", string script = Script)
        {
            string file = Path.Combine(Directory.CreateDirectory(TestHost.Folder).FullName, $"loopback-server-{script.GetHashCode():x}.py");
            File.WriteAllText(file, script);
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"{file} {mode} {Certs} {folder}") { RedirectStandardOutput = true, UseShellExecute = false });
            Port = int.Parse(_process.StandardOutput.ReadLine());
        }

        /// <summary>The server's next line of output, or null when none comes in time.</summary>
        public string Next(int ms = 5000)
        {
            var line = _process.StandardOutput.ReadLineAsync();
            // Gives the line if the read finishes within ms milliseconds and null otherwise; the
            // mail tests use the null to show that no message arrived.
            return line.Wait(ms) ? line.Result : null;
        }

        public string Url(string path, string scheme = "https") => $"{scheme}://127.0.0.1:{Port}{path}";

        public void Dispose()
        {
            // Kill does not wait for the process to end, so WaitForExit makes Dispose return only
            // after python3 has ended.
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public class HttpsTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the server is already up when
        /// TestHost.Start runs; xUnit builds a new instance for every test, so no two tests share a
        /// server or client.
        /// </summary>
        readonly LoopbackServer _server = new LoopbackServer("https");
        readonly HttpsClient _client;

        public HttpsTests()
        {
            TestHost.Start();
            // Checks are off because the server's certificate only passes once the test CA is
            // supplied, as DeviceCAsVerifyTheServer shows; headers are off unless a test turns
            // them on.
            _client = new HttpsClient { PeerVerification = false, HostVerification = false, IncludeHeaders = false };
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Every request built here carries X-Test: t1, so the echo shows x=t1, while the plain Get
        /// and Post forms, which send no such header, show x=None.
        /// </summary>
        HttpsClientRequest Request(RequestType type, string path = "/echo")
        {
            var request = new HttpsClientRequest { RequestType = type };
            request.Url.Parse(_server.Url(path));
            request.Header.SetHeaderValue("X-Test", "t1");
            return request;
        }

        [Fact]
        public void GetReturnsTheBody()
        {
            // Even with headers included, Get and Post are expected to return only the body text.
            _client.IncludeHeaders = true;
            Assert.Equal("GET /echo [] x=None cert=-", _client.Get(_server.Url("/echo")));
            Assert.Equal("POST /echo [p] x=None cert=-", _client.Post(_server.Url("/echo"), Encoding.ASCII.GetBytes("p")));
        }

        /// <summary>
        /// Each content source carries the same UTF-8 bytes, including a two-byte é, and the server
        /// decodes them back, so the bracketed body must match exactly; Delete with no content
        /// gives []. The expected method is the enum name in capitals, so Patch becomes PATCH.
        /// </summary>
        [Theory]
        [InlineData(RequestType.Post, "bytes")]
        [InlineData(RequestType.Post, "string")]
        [InlineData(RequestType.Post, "stream")]
        [InlineData(RequestType.Put, "string")]
        [InlineData(RequestType.Patch, "bytes")]
        [InlineData(RequestType.Delete, null)]
        public void DispatchSendsTheMethodContentAndHeaders(RequestType type, string source)
        {
            HttpsClientRequest request = Request(type);
            if (source == "bytes") request.ContentBytes = Encoding.UTF8.GetBytes("b\u00e9");
            if (source == "string") request.ContentString = "b\u00e9";
            if (source == "stream") request.ContentStream = new Crestron.SimplSharp.CrestronIO.MemoryStream(Encoding.UTF8.GetBytes("b\u00e9"));
            HttpsClientResponse response = _client.Dispatch(request);
            Assert.Equal(200, response.Code);
            // X-Reply echoes the request path, showing that response headers are parsed into the
            // Header object even with IncludeHeaders off.
            Assert.Equal("/echo", response.Header.GetHeaderValue("X-Reply"));
            Assert.Equal($"{type.ToString().ToUpper()} /echo [{(source == null ? "" : "b\u00e9")}] x=t1 cert=-", response.ContentString);
        }

        [Fact]
        public void HeadGetsTheHeaderOnly()
        {
            // The server sends a Content-Length for the body it leaves out, so the client must end
            // the response after the header instead of waiting for those bytes; the content is the
            // empty string, not null.
            HttpsClientResponse response = _client.Dispatch(Request(RequestType.Head));
            Assert.Equal(200, response.Code);
            Assert.Equal("text/plain; charset=utf-8", response.Header.ContentType);
            Assert.Equal("", response.ContentString);
        }

        [Fact]
        public void AsyncFormsCallBackWithTheAnswer()
        {
            var done = new BlockingCollection<string>();
            // Callbacks run on another thread, so answers go through a BlockingCollection and Take
            // waits for each one in turn; the error printed first reads COMPLETED on success.
            Assert.Equal(HttpsClient.DISPATCHASYNC_ERROR.PENDING, _client.GetAsync(_server.Url("/a"), (text, error) => done.Add(error + " " + text)));
            Assert.Equal("COMPLETED GET /a [] x=None cert=-", Take(done));
            // The Ex forms hand back the user object given last, which is echoed before the text
            // to prove it is passed through.
            _client.PostAsyncEx(_server.Url("/b"), Encoding.ASCII.GetBytes("p"), (text, error, user) => done.Add(user + " " + text), "u");
            Assert.Equal("u POST /b [p] x=None cert=-", Take(done));
            _client.GetBytesAsyncEx(_server.Url("/c"), (bytes, error, user) => done.Add(user + " " + Encoding.ASCII.GetString(bytes)), "v");
            Assert.Equal("v GET /c [] x=None cert=-", Take(done));
            _client.DispatchAsync(Request(RequestType.Put), (response, error) => done.Add(response.Code + " " + response.ContentString));
            Assert.Equal("200 PUT /echo [] x=t1 cert=-", Take(done));
            _client.GetBytesAsync(_server.Url("/d"), (bytes, error) => done.Add(Encoding.ASCII.GetString(bytes)));
            Assert.Equal("GET /d [] x=None cert=-", Take(done));
            _client.GetResponseAsyncEx(_server.Url("/e"), (response, error, user) => done.Add(user + " " + response.ContentString), "w");
            Assert.Equal("w GET /e [] x=None cert=-", Take(done));
        }

        /// <summary>
        /// Waits up to ten seconds for one callback answer and fails the test when none comes.
        /// </summary>
        static string Take(BlockingCollection<string> done)
        {
            string text;
            Assert.True(done.TryTake(out text, 10000));
            return text;
        }

        [Fact]
        public void RedirectsAreFollowedUpToTheLimit()
        {
            // /redir/3 makes three hops before /echo, and the body returned is that of /echo.
            HttpsClientResponse response = _client.GetResponse(_server.Url("/redir/3"));
            Assert.Equal("GET /echo [] x=None cert=-", response.ContentString);
            // ResponseUrl is the URL of the final answer after redirects, not the one requested.
            Assert.Equal(_server.Url("/echo"), _client.GetResponse(_server.Url("/redir/1")).ResponseUrl);
            // With the limit at 2, /redir/5 needs five hops and throws HttpsException, while
            // /redir/2 needs exactly two and succeeds, so the limit counts redirects inclusively.
            _client.MaximumAutomaticRedirections = 2;
            Assert.Throws<HttpsException>(() => _client.GetResponse(_server.Url("/redir/5")));
            Assert.Equal("GET /echo [] x=None cert=-", _client.Get(_server.Url("/redir/2")));
        }

        [Fact]
        public void BasicAuthenticationSendsTheCredentials()
        {
            // Without credentials the server's 401 comes back as a response code, not an
            // exception.
            Assert.Equal(401, _client.GetResponse(_server.Url("/auth")).Code);
            _client.UserName = "user";
            _client.Password = "pass";
            Assert.Equal(200, _client.GetResponse(_server.Url("/auth")).Code);
        }

        [Fact]
        public void EachResponseReadsItsOwnHeaderWhenIncludeHeadersChanges()
        {
            var answers = new StringBuilder();
            // The 401 in the third step arrives with headers off as well, and every response must
            // still show its own path in X-Reply, not a value left from an earlier request.
            foreach (var (include, path) in new[] { (true, "/a"), (false, "/b"), (false, "/auth"), (true, "/d") })
            {
                _client.IncludeHeaders = include;
                HttpsClientResponse response = _client.GetResponse(_server.Url(path));
                answers.Append($"{response.Code} {response.Header.GetHeaderValue("X-Reply")};");
            }
            Assert.Equal("200 /a;200 /b;401 /auth;200 /d;", answers.ToString());
        }

        [Fact]
        public void TimeoutAndAbortEndASlowRequest()
        {
            // The server sleeps four seconds on /slow; with this timeout GetResponse returns code
            // 28 as the response code instead of throwing.
            _client.Timeout = 1;
            Assert.Equal(28, _client.GetResponse(_server.Url("/slow")).Code);
            var done = new BlockingCollection<string>();
            _client.Timeout = 60;
            // A long timeout leaves Abort as the only thing that ends this request.
            _client.GetAsync(_server.Url("/slow"), (text, error) => done.Add(error + " " + text));
            Thread.Sleep(500);
            _client.Abort();
            // An aborted async request still reports COMPLETED, with empty text.
            Assert.Equal("COMPLETED ", Take(done));
        }

        /// <summary>
        /// Drives the two-step streaming API in the order it needs. It waits for the request-stream
        /// callback, takes and writes the stream, and closes it to send the body. It then waits for
        /// the response callback and reads ContentStream to its end. One AutoResetEvent serves both
        /// waits because each WaitOne consumes one Set. error starts at INVALID_PARAM, so a
        /// callback that never ran shows up in the returned text.
        /// </summary>
        string Streamed(HttpsClientRequest request, string body)
        {
            var step = new AutoResetEvent(false);
            Assert.Equal(HttpsClient.DISPATCHASYNC_ERROR.PENDING, _client.BeginGetRequestStream((r, e, u) => step.Set(), request, null));
            Assert.True(step.WaitOne(5000));
            Crestron.SimplSharp.CrestronIO.Stream stream = _client.EndGetRequestStream(request);
            // body.Length works as the byte count only because ASCII gives one byte per character.
            stream.Write(Encoding.ASCII.GetBytes(body), 0, body.Length);
            stream.Close();
            var error = HTTPS_CALLBACK_ERROR.INVALID_PARAM;
            _client.BeginGetResponseStream((r, e, u) => { error = e; step.Set(); }, request, null);
            Assert.True(step.WaitOne(5000));
            HttpsClientResponse response = _client.EndGetResponseStream(request);
            var text = new StringBuilder();
            var buffer = new byte[100];
            for (int n; (n = response.ContentStream.Read(buffer, 0, buffer.Length)) > 0;)
                text.Append(Encoding.ASCII.GetString(buffer, 0, n));
            return error + " " + response.Code + " " + text;
        }

        [Fact]
        public void StreamsWriteTheRequestAndReadTheResponse()
        {
            HttpsClientRequest request = Request(RequestType.Post);
            // The server reads a body only by Content-Length or chunked encoding, so this header,
            // sized to the five bytes of "hello", tells it how much to read.
            request.Header.SetHeaderValue("Content-Length", "5");
            Assert.Equal("COMPLETED 200 POST /echo [hello] x=t1 cert=-", Streamed(request, "hello"));
        }

        [Fact]
        public void StreamedRequestsAreNotCountedAsRedirects()
        {
            // The first request goes through /redir/2 and still echoes x=t1, so the custom header
            // follows the redirect; the 21 plain requests after it must each succeed on the same
            // client.
            for (int i = 0; i < 22; i++)
                Assert.Equal("COMPLETED 200 GET /echo [] x=t1 cert=-", Streamed(Request(RequestType.Get, i == 0 ? "/redir/2" : "/echo"), ""));
        }

        static string Cert(string name) => Path.Combine(LoopbackServer.Certs, name);

        [Fact]
        public void ClientCertificateAndKeyFromBytesReachTheServer()
        {
            // The DER certificate and key are given as bytes; the server reports the certificate's
            // common name, and PeerCertificate is the server's own certificate.
            _client.SetClientCertificate(File.ReadAllBytes(Cert("client.der")));
            _client.SetClientPrivateKey(File.ReadAllBytes(Cert("client.key.der")));
            Assert.Equal("GET /echo [] x=None cert=Test device", _client.Get(_server.Url("/echo")));
            Assert.Equal("CN=localhost", _client.PeerCertificate.GetName());
        }

        [Theory]
        [InlineData(HttpsClient.ClientCertificateType.PEM)]
        [InlineData(HttpsClient.ClientCertificateType.P12)]
        public void ClientCertificateAndKeyFromFilesReachTheServer(HttpsClient.ClientCertificateType type)
        {
            // A P12 file holds both certificate and key behind the password, so no key call
            // follows; PEM needs the key set separately.
            if (type == HttpsClient.ClientCertificateType.P12)
                _client.SetClientCertificate(Cert("client.p12"), "secret", type);
            else
            {
                _client.SetClientCertificate(Cert("client.crt"), null, type);
                _client.SetClientPrivateKey(Cert("client.key"), null, HttpsClient.ClientKeyType.PEM);
            }
            Assert.Equal("GET /echo [] x=None cert=Test device", _client.Get(_server.Url("/echo")));
        }

        [Fact]
        public void MachineCertificateIsTheDefault()
        {
            // Empty paths fall back to the machine certificate, which the server accepts because
            // its script also trusts machine_cert.pem.
            _client.SetClientCertificate("", null, HttpsClient.ClientCertificateType.PEM);
            _client.SetClientPrivateKey("", null, HttpsClient.ClientKeyType.PEM);
            Assert.Equal("GET /echo [] x=None cert=Control processor", _client.Get(_server.Url("/echo")));
        }

        [Fact]
        public void WrongP12PasswordIsRefused()
        {
            // The wrong password fails when the certificate is set, before any request is made.
            Assert.Throws<Crestron.SimplSharp.Cryptography.X509Certificates.CryptographicException>(() => _client.SetClientCertificate(Cert("client.p12"), "wrong", HttpsClient.ClientCertificateType.P12));
        }

        [Fact]
        public void DeviceCAsVerifyTheServer()
        {
            _client.PeerVerification = _client.HostVerification = true;
            // With both checks on and no device CA, the response code is 60 rather than an
            // exception.
            Assert.Equal(60, _client.GetResponse(_server.Url("/echo")).Code);
            // Pointing DEVICE_CA_FILE at the test CA and turning on UseDeviceCA lets the same
            // request pass.
            Environment.SetEnvironmentVariable("DEVICE_CA_FILE", Cert("ca.pem"));
            _client.UseDeviceCA = true;
            Assert.Equal(200, _client.GetResponse(_server.Url("/echo")).Code);
        }

        [Fact]
        public void FilesArePutPostedAndGot()
        {
            string up = Path.Combine(TestHost.Folder, "up.txt"), down = Path.Combine(TestHost.Folder, "down.txt");
            File.WriteAllText(up, "file body");
            // FputFile sends the file with PUT and FpostFile with POST. Fetching /last then writes
            // the server's record of the previous request into down, which must read the method
            // and then the body. Zero means success.
            Assert.Equal(0, _client.FputFile(_server.Url("/f"), up));
            Assert.Equal(0, _client.FgetFile(_server.Url("/last"), down));
            Assert.Equal("PUT file body", File.ReadAllText(down));
            Assert.Equal(0, _client.FpostFile(_server.Url("/f"), up));
            Assert.Equal(0, _client.FgetFile(_server.Url("/last"), down));
            Assert.Equal("POST file body", File.ReadAllText(down));
        }

        [Fact]
        public void TransferClientMovesFilesOverFtpAndHttp()
        {
            // One transfer client handles ftp, http and https URLs in turn; the FTP server stores
            // uploads in root, where the next assertion reads them back.
            string root = Path.Combine(TestHost.Folder, "ftp"), up = Path.Combine(TestHost.Folder, "up.txt"), down = Path.Combine(TestHost.Folder, "down.txt");
            Directory.CreateDirectory(root);
            File.WriteAllText(up, "ftp body");
            using (var ftp = new LoopbackServer("ftp", root))
            using (var http = new LoopbackServer("http"))
            using (var transfer = new CrestronFileTransferClient())
            {
                double now = -1;
                // The callback stores the last done count it was given, starting from -1 so a
                // callback that never ran is caught.
                transfer.SetProgressCallBack((total, done) => { now = done; return 0; }, 0);
                string url = ftp.Url("/a.txt", "ftp");
                transfer.SetUserName("user");
                transfer.SetPassword("pass");
                Assert.Equal(0, transfer.PutFile(url, up));
                Assert.Equal("ftp body", File.ReadAllText(Path.Combine(root, "a.txt")));
                Assert.Equal(0, transfer.GetFile(url, down));
                Assert.Equal("ftp body", File.ReadAllText(down));
                // 8 is the byte length of "ftp body", so the last progress report covered the
                // whole file.
                Assert.Equal(8, now);
                string effective;
                // The effective URL after the get is the FTP URL itself, as no redirect was
                // involved.
                Assert.Equal(0, transfer.GetEffectiveUrl(out effective));
                Assert.Equal(url, effective);
                // A missing file gives 78, and the same code and its message stay readable from
                // the client afterwards.
                Assert.Equal(78, transfer.GetFile(ftp.Url("/missing.txt", "ftp"), down));
                Assert.Equal(78u, transfer.GetLastClientError());
                Assert.Equal("The file does not exist", transfer.GetLastClientStrError());
                // The http server records the PUT, so /last returns PUT followed by the uploaded
                // text.
                Assert.Equal(0, transfer.PutFile(http.Url("/h", "http"), up));
                Assert.Equal(0, transfer.GetFile(http.Url("/last", "http"), down));
                Assert.Equal("PUT ftp body", File.ReadAllText(down));
                // The same client also fetches over https from the test's own server.
                Assert.Equal(0, transfer.GetFile(_server.Url("/last"), down));
            }
        }

        [Fact]
        public void PlainUrlIsRefused()
        {
            // An http URL is refused with HttpsException rather than sent.
            Assert.Throws<HttpsException>(() => _client.Get(_server.Url("/echo", "http")));
        }
    }
}
