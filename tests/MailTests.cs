/*
 * Tests CrestronMailFunctions.SendMail against an aiosmtpd server started through LoopbackServer
 * with the mail script, in plain, implicit TLS or STARTTLS mode. Each received message comes out
 * as one JSON line of sender, recipients, whether the session signed in, and raw content, which
 * Received parses. The calls use forms with and without a secure flag, and a longer one that adds
 * Reply-To, Bcc and priority. Failure cases check the returned error code and, where nothing
 * should arrive, that no line comes within half a second.
 */
using System.IO;
using Crestron.SimplSharp;
using Newtonsoft.Json.Linq;
using SimplSharpExample;
using Xunit;
using Codes = Crestron.SimplSharp.CrestronMailFunctions.SendMailErrorCodes;

namespace SimplSharpCore.Tests
{
    public class MailTests
    {
        /// <summary>An SMTP server (aiosmtpd) that prints each message it gets as [from, recipients, authenticated, content]; "tls" is implicit TLS, "starttls" requires STARTTLS.</summary>
        const string Script = """
import json, socket, ssl, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult
mode, certs = sys.argv[1], sys.argv[2]
class Handler:
    async def handle_DATA(self, server, session, envelope):
        print(json.dumps([envelope.mail_from, envelope.rcpt_tos, bool(session.authenticated), envelope.content.decode("latin-1")]), flush=True)
        return "250 OK"
s = socket.socket(); s.bind(("127.0.0.1", 0)); port = s.getsockname()[1]; s.close()
ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER); ctx.load_cert_chain(certs + "/server.pem")
kw = dict(hostname="127.0.0.1", port=port, auth_require_tls=False, authenticator=lambda server, session, envelope, mechanism, data: AuthResult(success=(data.login, data.password) == (b"user", b"pass")))
if mode == "tls": kw["ssl_context"] = ctx
if mode == "starttls": kw.update(tls_context=ctx, require_starttls=True, auth_require_tls=True)
Controller(Handler(), **kw).start()
print(port, flush=True)
while True: time.sleep(60)
""";

        /// <summary>
        /// Two attachments, one text and one of raw bytes, written afresh for each test.
        /// </summary>
        readonly string _a = Path.Combine(TestHost.Folder, "a.txt"), _b = Path.Combine(TestHost.Folder, "b.bin");

        public MailTests()
        {
            TestHost.Start();
            File.WriteAllText(_a, "first attachment");
            File.WriteAllBytes(_b, new byte[] { 0, 1, 2, 250 });
        }

        /// <summary>
        /// Waits the default five seconds for the server's line and fails the test when none comes.
        /// </summary>
        static JArray Received(LoopbackServer server)
        {
            string line = server.Next();
            Assert.NotNull(line);
            return JArray.Parse(line);
        }

        [Fact]
        public void PlainMailCarriesCopiesAndAttachments()
        {
            using (var server = new LoopbackServer("plain", script: Script))
            {
                // The to list is split on semicolons, and the cc joins the envelope recipients
                // after it; the count of 2 matches the two semicolon-joined attachment paths.
                Assert.Equal(Codes.SMTP_OK, CrestronMailFunctions.SendMail("127.0.0.1", (ushort)server.Port, null, null, "me@x.test", "you@x.test;him@x.test", "cc@x.test",
                    "Hello", "Body text", 2, _a + ";" + _b));
                JArray mail = Received(server);
                Assert.Equal("me@x.test", (string)mail[0]);
                Assert.Equal(new[] { "you@x.test", "him@x.test", "cc@x.test" }, mail[1].ToObject<string[]>());
                string content = (string)mail[3];
                Assert.Contains("Subject: Hello", content);
                // Attachments make the message multipart/mixed; the checks below look for fixed
                // encoded strings and the binary file's name in the content.
                Assert.Contains("multipart/mixed", content);
                Assert.Contains("Body text", content);
                Assert.Contains("Zmlyc3QgYXR0YWNobWVudA==", content);
                Assert.Contains("AAEC+g==", content);
                Assert.Contains("b.bin", content);
            }
        }

        [Theory]
        [InlineData("plain", false)]
        [InlineData("tls", true)]
        public void PriorityMailCarriesBccReplyToAndPriority(string mode, bool secure)
        {
            using (var server = new LoopbackServer(mode, script: Script))
            {
                // The long form takes the secure flag, no credentials, Reply-To, no cc, a Bcc,
                // high priority and no attachments; the same call works on a plain and an
                // implicit-TLS server.
                Assert.Equal(Codes.SMTP_OK, CrestronMailFunctions.SendMail("127.0.0.1", (ushort)server.Port, secure, null, null, "me@x.test", "you@x.test", "back@x.test",
                    null, "hidden@x.test", "Urgent", "Now", CrestronMailFunctions.eMailPriority.High, 0, null));
                JArray mail = Received(server);
                // The Bcc address is an envelope recipient but must not appear in the headers.
                Assert.Equal(new[] { "you@x.test", "hidden@x.test" }, mail[1].ToObject<string[]>());
                string content = (string)mail[3];
                Assert.Contains("Reply-To: back@x.test", content);
                // High priority appears as X-Priority: 1.
                Assert.Contains("X-Priority: 1", content);
                Assert.DoesNotContain("hidden@x.test", content);
            }
        }

        [Theory]
        [InlineData("tls", "127.0.0.1")]
        [InlineData("tls", "smtps://127.0.0.1")]
        [InlineData("starttls", "127.0.0.1")]
        public void SecureMailSignsInOverTls(string mode, string host)
        {
            using (var server = new LoopbackServer(mode, script: Script))
            {
                Assert.Equal(Codes.SMTP_OK, CrestronMailFunctions.SendMail(host, (ushort)server.Port, true, "user", "pass", "me@x.test", "you@x.test", "cc@x.test",
                    "Secret", "Body", 1, _a));
                JArray mail = Received(server);
                // The session signed in with user and pass.
                Assert.True((bool)mail[2]);
                Assert.Equal(new[] { "you@x.test", "cc@x.test" }, mail[1].ToObject<string[]>());
                Assert.Contains("Zmlyc3QgYXR0YWNobWVudA==", (string)mail[3]);
            }
        }

        [Fact]
        public void SecureMailWithoutABodyIsSent()
        {
            using (var server = new LoopbackServer("tls", script: Script))
            {
                // A null body and no cc still send.
                Assert.Equal(Codes.SMTP_OK, CrestronMailFunctions.SendMail("127.0.0.1", (ushort)server.Port, true, null, null, "me@x.test", "you@x.test", null,
                    "Empty", null, 0, null));
                Assert.Contains("Subject: Empty", (string)Received(server)[3]);
            }
        }

        [Fact]
        public void PlainMailToAClosedPortIsAConnectError()
        {
            // A port from SocketTests.FreePort, where no server was started here, gives
            // SMTP_ERROR_CONNECT.
            Assert.Equal(Codes.SMTP_ERROR_CONNECT, CrestronMailFunctions.SendMail("127.0.0.1", (ushort)SocketTests.FreePort(), null, null, "me@x.test", "you@x.test", null,
                "s", "b", 0, null));
        }

        [Fact]
        public void SecureMailVerifiesTheServerWhenTheHostSaysSo()
        {
            using (var server = new LoopbackServer("starttls", script: Script))
            {
                // The host setting turns on server verification, and the send then fails with a
                // general error; finally restores 0 even when the assertion fails.
                Host.Set(@"Crestron\System\SSLVerify", 1);
                try
                {
                    Assert.Equal(Codes.SMTP_GENERAL_SENDMAIL_ERROR, CrestronMailFunctions.SendMail("127.0.0.1", (ushort)server.Port, true, "user", "pass", "me@x.test", "you@x.test", null,
                        "Secret", "Body", 0, null));
                }
                finally { Host.Set(@"Crestron\System\SSLVerify", 0); }
            }
        }

        [Fact]
        public void SecureMailIsNotSentToAServerWithoutTls()
        {
            using (var server = new LoopbackServer("plain", script: Script))
            {
                // Asking for security from a server that offers none must fail, and no message may
                // reach the server.
                Assert.NotEqual(Codes.SMTP_OK, CrestronMailFunctions.SendMail("127.0.0.1", (ushort)server.Port, true, "user", "pass", "me@x.test", "you@x.test", null,
                    "Secret", "Body", 0, null));
                Assert.Null(server.Next(500));
            }
        }

        [Fact]
        public void BadInputIsRefusedBeforeSending()
        {
            using (var server = new LoopbackServer("plain", script: Script))
            {
                ushort port = (ushort)server.Port;
                // An empty host or an empty recipient list is refused as an invalid parameter. A
                // missing attachment fails with SMTP_SEND_FAILED on both the plain and the secure
                // path, and the server receives nothing.
                Assert.Equal(Codes.SMTP_INV_PARAM, CrestronMailFunctions.SendMail("", port, null, null, "me@x.test", "you@x.test", null, "s", "b", 0, null));
                Assert.Equal(Codes.SMTP_INV_PARAM, CrestronMailFunctions.SendMail("127.0.0.1", port, null, null, "me@x.test", "", null, "s", "b", 0, null));
                Assert.Equal(Codes.SMTP_SEND_FAILED, CrestronMailFunctions.SendMail("127.0.0.1", port, null, null, "me@x.test", "you@x.test", null, "s", "b", 1, _a + ".missing"));
                Assert.Equal(Codes.SMTP_SEND_FAILED, CrestronMailFunctions.SendMail("127.0.0.1", port, true, null, null, "me@x.test", "you@x.test", null, "s", "b", 1, _a + ".missing"));
                Assert.Null(server.Next(500));
            }
        }
    }
}
