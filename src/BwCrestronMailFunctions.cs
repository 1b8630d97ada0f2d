using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using System.IO;
using Crestron.Infrastructure;


namespace Crestron.SimplSharp
{
    /// <summary>
    /// Stateless apart from the process-wide SmtpDirect server and port fields, which the plain
    /// paths overwrite on every call before sending.
    /// </summary>
    public static class CrestronMailFunctions
    {
        /// <summary>
        /// Default port used by the overloads that take no PortNumber; those overloads pass it to
        /// the port-taking bodies unchanged.
        /// </summary>
        private const ushort SmtpPort = 25;

        /// <summary>
        /// System.Version compares each component as a number, so "1.013.0000" parses as 1.13.0.
        /// For example, firmware 1.8.x is older than this, and the priority overloads return
        /// SMTP_INVALID_FIRMWARE on it without any validation or sending.
        /// </summary>
        private static Version minFirmwareVersionForSendingMailWithPriorityInfo = new Version("1.013.0000");

        /// <summary>
        /// Plain (non-TLS) send through the static SmtpDirect class. Invalid input returns
        /// SMTP_INV_PARAM before anything is set. A SocketException maps to SMTP_ERROR_CONNECT, any
        /// other exception maps to SMTP_SEND_FAILED, and otherwise the int result of
        /// SmtpDirect.Send is cast directly to SendMailErrorCodes.
        /// </summary>
        public static SendMailErrorCodes SendMail(string Server,
                                                  ushort PortNumber,
                                                  string UserLogonName,
                                                  string UserLogonPassword,
                                                  string From,
                                                  string To,
                                                  string CC,
                                                  string Subject,
                                                  string Message,
                                                  ushort NumberOfAttachments,
                                                  string Attachments)
        {
            // Starts as SMTP_OK so that the generic catch can log a defined status even if the
            // failure came before Send assigned one.
            SendMailErrorCodes val = SendMailErrorCodes.SMTP_OK;
            Crestron.Infrastructure.SMTP.MailMessage mail = null;

            // Server, From and To are the only required fields. CC, Subject, Message and the
            // credentials may be null, in which case the matching message property is simply left
            // unset.
            if (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(From) || string.IsNullOrEmpty(To))
            {
                ErrorLog.Error("Bad parameters to SendMail.  Must supply Server, From, & To");
                return SendMailErrorCodes.SMTP_INV_PARAM;
            }

            // Because && binds tighter than ||, this reads as (count > 0 and list null) or (count
            // 0 and list non-empty). A positive count with an empty string passes. The count is
            // never compared with the number of names, so count 1 with "a;b" still attaches two
            // files.
            if ((NumberOfAttachments > 0) && (Attachments == null) ||
                (NumberOfAttachments == 0) && (!string.IsNullOrEmpty(Attachments)))
            {
                ErrorLog.Error("Bad Attachment parameters to SendMail");
                return SendMailErrorCodes.SMTP_INV_PARAM;
            }
            try
            {
                // Sets static fields shared by every caller of SmtpDirect, so they must be written
                // immediately before the Send below.
                SmtpDirect.SmtpServer = Server.ToString();
                SmtpDirect.SmtpPort = PortNumber;

                mail = new Crestron.Infrastructure.SMTP.MailMessage();
                if (UserLogonName != null)
                {
                    mail.UserName = UserLogonName.ToString();
                }
                if (UserLogonPassword != null)
                {
                    mail.Password = UserLogonPassword.ToString();
                }

                mail.From = From.ToString();
                mail.To = To.ToString();
                if (CC != null)
                {
                    mail.Cc = CC.ToString();
                }
                if (Subject != null)
                {
                    mail.Subject = Subject.ToString();
                }
                if (Message != null)
                {
                    mail.Body = Message.ToString();
                }

                // The ';'-separated list decides how many attachments are added.
                // NumberOfAttachments only gates whether the list is read at all.
                if (NumberOfAttachments > 0)
                {
                    string[] attachmentList = Attachments.ToString().Split(';');

                    foreach (string attach in attachmentList)
                    {
                        mail.Attachments.Add(new Crestron.Infrastructure.MailAttachment(attach));
                    }
                }

                // Any exception thrown inside Send falls into the catches below, so the return
                // value is either Send's own code or one of the two mapped error codes.
                val = (SendMailErrorCodes)SmtpDirect.Send(mail);
            }
            catch (SocketException ex)
            {
                // A socket failure is reported as a connection error whatever status came before
                // it.
                val = SendMailErrorCodes.SMTP_ERROR_CONNECT;
                ErrorLog.Error("Socket Error when sending email.  Exception: {0}\r\n", val, ex.ToString());
            }
            catch (Exception e)
            {
                // The logged status is the value from before this failure; it is replaced with
                // SMTP_SEND_FAILED only after logging.
                ErrorLog.Error("Error when sending email.  Status: {0} Exception: {1}\r\n", val, e.ToString());
                val = SendMailErrorCodes.SMTP_SEND_FAILED;
            }

            return val;
        }

        public static SendMailErrorCodes SendMail(string Server,
                                                  ushort PortNumber,
                                                  bool SecureConnection,
                                                  string UserLogonName,
                                                  string UserLogonPassword,
                                                  string From,
                                                  string To,
                                                  string CC,
                                                  string Subject,
                                                  string Message,
                                                  ushort NumberOfAttachments,
                                                  string Attachments)
        {
            SendMailErrorCodes val = SendMailErrorCodes.SMTP_OK;
            // Holds the fallback step across loop iterations. SendWithSecurityFallback advances it
            // on each failure, and the loop exits once it reaches SEND_FAILED.
            eSecurityDegradationStateMachine state = eSecurityDegradationStateMachine.SSL_FORCE_SECURITY_WITH_SECURE_PREFIX;

            if (!CheckParameters(Server, From, To, NumberOfAttachments, Attachments))
            {
                return SendMailErrorCodes.SMTP_INV_PARAM;
            }

            try
            {
                // Trace for a secure send: attempt one fails, so the state becomes
                // NONSECURE_PREFIX and the loop repeats; attempt two fails, so the state becomes
                // SEND_FAILED and the loop exits with that attempt's code. A success on either
                // attempt exits at once. An exception leaves the loop without trying the next
                // step.
                do
                {
                    // A new client and a new message are built on every iteration because
                    // SmtpDirectSecure.Send disposes its transfer client before returning, so one
                    // instance cannot send twice.
                    SmtpDirectSecure smtpSecure = new SmtpDirectSecure();
                    SetServer(smtpSecure, SecureConnection, Server, PortNumber);

                    Crestron.Infrastructure.SMTP.MailMessage mail = new Crestron.Infrastructure.SMTP.MailMessage();
                    if (UserLogonName != null)
                    {
                        mail.UserName = UserLogonName.ToString();
                    }
                    if (UserLogonPassword != null)
                    {
                        mail.Password = UserLogonPassword.ToString();
                    }

                    mail.From = From.ToString();
                    mail.To = To.ToString();
                    if (CC != null)
                    {
                        mail.Cc = CC.ToString();
                    }
                    if (Subject != null)
                    {
                        mail.Subject = Subject.ToString();
                    }
                    if (Message != null)
                    {
                        mail.Body = Message.ToString();
                    }

                    if (NumberOfAttachments > 0)
                    {
                        AddAttachments(mail, Attachments);
                    }

                    if (SecureConnection)
                    {
                        val = SendWithSecurityFallback(smtpSecure, mail, ref state);
                    }
                    else
                    {
                        // The plain path gets exactly one attempt. Marking the state SEND_FAILED
                        // is what ends the do-while even when val is an error.
                        val = (SendMailErrorCodes)SmtpDirect.Send(mail);
                        state = eSecurityDegradationStateMachine.SEND_FAILED;
                    }
                } while (val != SendMailErrorCodes.SMTP_OK && state != eSecurityDegradationStateMachine.SEND_FAILED);
            }
            catch (SocketException ex)
            {
                val = SendMailErrorCodes.SMTP_ERROR_CONNECT;
                ErrorLog.Error("Socket Error when sending email.  Exception: {0}\r\n", val, ex.ToString());
            }
            catch (Exception e)
            {
                ErrorLog.Error("Error when sending email.  Status: {0} Exception: {1}\r\n", val, e.ToString());
                val = SendMailErrorCodes.SMTP_SEND_FAILED;
            }

            return val;
        }

        /// <summary>
        /// Same retry and fallback flow as the secure SendMail, with extra fields. ReplyTo becomes
        /// a Reply-To header, BCC goes into the envelope recipients only, and Priority becomes an
        /// X-Priority header. Those extras are only written by SmtpDirectSecure; with
        /// SecureConnection false the message goes to SmtpDirect.Send instead.
        /// </summary>
        private static SendMailErrorCodes SendMailWithPriorityInfo(string Server,
                                                                   ushort PortNumber,
                                                                   bool SecureConnection,
                                                                   string UserLogonName,
                                                                   string UserLogonPassword,
                                                                   string From,
                                                                   string To,
                                                                   string ReplyTo,
                                                                   string CC,
                                                                   string BCC,
                                                                   string Subject,
                                                                   string Message,
                                                                   eMailPriority Priority,
                                                                   ushort NumberOfAttachments,
                                                                   string Attachments)
        {
            SendMailErrorCodes val = SendMailErrorCodes.SMTP_OK;
            // Same two-step fallback state as the secure SendMail overload.
            eSecurityDegradationStateMachine state = eSecurityDegradationStateMachine.SSL_FORCE_SECURITY_WITH_SECURE_PREFIX;

            if (!CheckParameters(Server, From, To, NumberOfAttachments, Attachments))
            {
                return SendMailErrorCodes.SMTP_INV_PARAM;
            }

            try
            {
                do
                {
                    SmtpDirectSecure smtpSecure = new SmtpDirectSecure();
                    SetServer(smtpSecure, SecureConnection, Server, PortNumber);

                    Crestron.Infrastructure.SMTP.MailMessageWithPriority mail = new Crestron.Infrastructure.SMTP.MailMessageWithPriority();
                    if (UserLogonName != null)
                    {
                        mail.UserName = UserLogonName.ToString();
                    }
                    if (UserLogonPassword != null)
                    {
                        mail.Password = UserLogonPassword.ToString();
                    }

                    mail.From = From.ToString();
                    mail.To = To.ToString();
                    if (ReplyTo != null)
                    {
                        mail.ReplyTo = ReplyTo.ToString();
                    }
                    if (CC != null)
                    {
                        mail.Cc = CC.ToString();
                    }
                    if (BCC != null)
                    {
                        mail.Bcc = BCC.ToString();
                    }
                    if (Subject != null)
                    {
                        mail.Subject = Subject.ToString();
                    }
                    if (Message != null)
                    {
                        mail.Body = Message.ToString();
                    }

                    // Any value outside the three defined members is sent as Normal. For example,
                    // (eMailPriority)7 becomes 0, so no X-Priority header is written.
                    if (Priority != eMailPriority.High && Priority != eMailPriority.Low && Priority != eMailPriority.Normal)
                    {
                        mail.Priority = (ushort)eMailPriority.Normal;
                    }
                    else
                    {
                        mail.Priority = (ushort)Priority;
                    }

                    if (NumberOfAttachments > 0)
                    {
                        AddAttachments(mail, Attachments);
                    }

                    if (SecureConnection)
                    {
                        val = SendWithSecurityFallback(smtpSecure, mail, ref state);
                    }
                    else
                    {
                        val = (SendMailErrorCodes)SmtpDirect.Send(mail);
                        state = eSecurityDegradationStateMachine.SEND_FAILED;
                    }
                } while (val != SendMailErrorCodes.SMTP_OK && state != eSecurityDegradationStateMachine.SEND_FAILED);
            }
            catch (SocketException ex)
            {
                val = SendMailErrorCodes.SMTP_ERROR_CONNECT;
                ErrorLog.Error("Socket Error when sending email.  Exception: {0}\r\n", val, ex.ToString());
            }
            catch (Exception e)
            {
                ErrorLog.Error("Error when sending email.  Status: {0} Exception: {1}\r\n", val, e.ToString());
                val = SendMailErrorCodes.SMTP_SEND_FAILED;
            }

            return val;
        }

        /// <summary>
        /// Public entry for priority mail on a caller-chosen port. It is gated on the running
        /// firmware version; everything else happens in SendMailWithPriorityInfo.
        /// </summary>
        public static SendMailErrorCodes SendMail(string Server,
                                                  ushort PortNumber,
                                                  bool SecureConnection,
                                                  string UserLogonName,
                                                  string UserLogonPassword,
                                                  string From,
                                                  string To,
                                                  string ReplyTo,
                                                  string CC,
                                                  string BCC,
                                                  string Subject,
                                                  string Message,
                                                  eMailPriority Priority,
                                                  ushort NumberOfAttachments,
                                                  string Attachments)
        {
            if (InitialParametersClass.m_FirmwareVersionAsVersion < minFirmwareVersionForSendingMailWithPriorityInfo)
            {
                return SendMailErrorCodes.SMTP_INVALID_FIRMWARE;
            }

            return SendMailWithPriorityInfo(Server, PortNumber, SecureConnection, UserLogonName, UserLogonPassword, From, To,
                                            ReplyTo, CC, BCC, Subject, Message, Priority, NumberOfAttachments, Attachments);
        }

        /// <summary>
        /// Convenience overload: no attachments, default port, plain send. It passes string.Empty
        /// so that a count of 0 passes the attachment check.
        /// </summary>
        public static SendMailErrorCodes SendMail(string Server,
                                                  string UserLogonName,
                                                  string UserLogonPassword,
                                                  string From,
                                                  string To,
                                                  string CC,
                                                  string Subject,
                                                  string Message)
        {
            return SendMail(Server, SmtpPort, UserLogonName, UserLogonPassword, From, To, CC, Subject, Message, 0, string.Empty);
        }

        /// <summary>
        /// Same as the port-taking plain overload but on the default port.
        /// </summary>
        public static SendMailErrorCodes SendMail(string Server,
                                                  string UserLogonName,
                                                  string UserLogonPassword,
                                                  string From,
                                                  string To,
                                                  string CC,
                                                  string Subject,
                                                  string Message,
                                                  ushort NumberOfAttachments,
                                                  string Attachments)
        {
            return SendMail(Server, SmtpPort, UserLogonName, UserLogonPassword, From, To, CC, Subject, Message, NumberOfAttachments, Attachments);
        }

        /// <summary>
        /// Priority mail on the default port, with the same firmware gate as the port-taking
        /// version.
        /// </summary>
        public static SendMailErrorCodes SendMail(string Server,
                                                  bool SecureConnection,
                                                  string UserLogonName,
                                                  string UserLogonPassword,
                                                  string From,
                                                  string To,
                                                  string ReplyTo,
                                                  string CC,
                                                  string BCC,
                                                  string Subject,
                                                  string Message,
                                                  eMailPriority Priority,
                                                  ushort NumberOfAttachments,
                                                  string Attachments)
        {
            if (InitialParametersClass.m_FirmwareVersionAsVersion < minFirmwareVersionForSendingMailWithPriorityInfo)
            {
                return SendMailErrorCodes.SMTP_INVALID_FIRMWARE;
            }

            return SendMailWithPriorityInfo(Server, SmtpPort, SecureConnection, UserLogonName, UserLogonPassword, From, To,
                                            ReplyTo, CC, BCC, Subject, Message, Priority, NumberOfAttachments, Attachments);
        }

        /// <summary>
        /// Shared validation for the secure and priority bodies, with the same rules and log
        /// messages as the inline checks in the plain body. It logs the reason and returns false
        /// rather than an error code.
        /// </summary>
        private static bool CheckParameters(string Server, string From, string To, ushort NumberOfAttachments, string Attachments)
        {
            if (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(From) || string.IsNullOrEmpty(To))
            {
                ErrorLog.Error("Bad parameters to SendMail.  Must supply Server, From, & To");
                return false;
            }

            if ((NumberOfAttachments > 0) && (Attachments == null) ||
                (NumberOfAttachments == 0) && (!string.IsNullOrEmpty(Attachments)))
            {
                ErrorLog.Error("Bad Attachment parameters to SendMail");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Routes the server and port to the per-instance secure client, or, for non-TLS sends, to
        /// the static SmtpDirect fields that SmtpDirect.Send reads.
        /// </summary>
        private static void SetServer(SmtpDirectSecure smtpSecure, bool SecureConnection, string Server, ushort PortNumber)
        {
            if (SecureConnection)
            {
                smtpSecure.SmtpServer = Server.ToString();
                smtpSecure.SmtpPort = PortNumber;
            }
            else
            {
                SmtpDirect.SmtpServer = Server.ToString();
                SmtpDirect.SmtpPort = PortNumber;
            }
        }

        /// <summary>
        /// Splits on ';' and adds one MailAttachment per piece, in order. Files are not opened
        /// here; SmtpDirectSecure.Send reads them when it builds the body.
        /// </summary>
        private static void AddAttachments(Crestron.Infrastructure.SMTP.MailMessage mail, string Attachments)
        {
            string[] attachmentList = Attachments.ToString().Split(';');

            foreach (string attach in attachmentList)
            {
                mail.Attachments.Add(new Crestron.Infrastructure.MailAttachment(attach));
            }
        }

        /// <summary>
        /// One step of the fallback state machine. It sends once using the current state and moves
        /// the state forward on failure only, so a success leaves the state as it was and the
        /// caller's loop exits on val.
        /// </summary>
        private static SendMailErrorCodes SendWithSecurityFallback(SmtpDirectSecure smtpSecure,
                                                                   Crestron.Infrastructure.SMTP.MailMessage mail,
                                                                   ref eSecurityDegradationStateMachine state)
        {
            SendMailErrorCodes result;

            switch (state)
            {
                case eSecurityDegradationStateMachine.SSL_FORCE_SECURITY_WITH_SECURE_PREFIX:
                    result = (SendMailErrorCodes)smtpSecure.Send(mail, eSendMailSecurityLevel.CURLUSESSL_ALL, true);
                    if (result != SendMailErrorCodes.SMTP_OK)
                    {
                        state = eSecurityDegradationStateMachine.SSL_FORCE_SECURITY_WITH_NONSECURE_PREFIX;
                    }
                    break;

                case eSecurityDegradationStateMachine.SSL_FORCE_SECURITY_WITH_NONSECURE_PREFIX:
                    result = (SendMailErrorCodes)smtpSecure.Send(mail, eSendMailSecurityLevel.CURLUSESSL_ALL, false);
                    if (result != SendMailErrorCodes.SMTP_OK)
                    {
                        state = eSecurityDegradationStateMachine.SEND_FAILED;
                    }
                    break;

                // Any other state, including SEND_FAILED, sends nothing and reports
                // SMTP_INV_PARAM.
                default:
                    result = SendMailErrorCodes.SMTP_INV_PARAM;
                    state = eSecurityDegradationStateMachine.SEND_FAILED;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds a complete RFC-style message in memory and hands it to
        /// CrestronFileTransferClient. Each instance is good for one Send, because Send disposes
        /// the client on both its success and failure returns.
        /// </summary>
        internal class SmtpDirectSecure
        {
            private const int CODE_PAGE_TO_USE = 28591;
            public string SmtpServer;
           /// <summary>
           /// 465 is only an initial value; SetServer overwrites it with the caller's port before
           /// Send.
           /// </summary>
           public int SmtpPort = 465;
            /// <summary>
            /// The delegate is kept in a static field so that it stays alive for as long as native
            /// code may call the function pointer made from it.
            /// </summary>
            static readonly CrestronFileTransferClient.StreamCallBack m_putCallBack;
            static readonly System.IntPtr m_putCallBackPtr;

            /// <summary>
            /// Holds the encoded message for the duration of SendMailMessage; the callback reads it
            /// and closes it when it is drained.
            /// </summary>
            private System.IO.MemoryStream m_mailMessageStream;
            CrestronFileTransferClient m_client;

            Version SSLVerifyMinimumFirmwareVersion = new System.Version("1.501.2276");

            /// <summary>
            /// Creates the callback delegate and its function pointer once per process; every
            /// instance passes the same pointer to SendMailMessage.
            /// </summary>
            static SmtpDirectSecure()
            {
                m_putCallBack = new CrestronFileTransferClient.StreamCallBack(cbSendMailMessage);
                m_putCallBackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_putCallBack);
            }

            public SmtpDirectSecure()
            {
                m_client = new CrestronFileTransferClient();
            }

            /// <summary>
            /// Only a result of exactly 1 turns on peer verification in Send; any other value
            /// leaves the client's default in place.
            /// </summary>
            private int CheckForSSLVerify()
            {
                // return a non-zero value to specify that SSLVerify is NOT DISABLED.
                return AuthenticationInterface.GetSSLVerify();
            }

            /// <summary>
            /// Configures the transfer client, builds the headers and body, encodes the text and
            /// sends it. It returns SMTP_OK or SMTP_GENERAL_SENDMAIL_ERROR. Exceptions such as a
            /// missing attachment file propagate to the caller's catch.
            /// </summary>
            public int Send(Crestron.Infrastructure.SMTP.MailMessage message, eSendMailSecurityLevel securityLevel, bool prefixIsSecure)
            {

                // The CA bundle path is set only on the device runtime, not when running on Mono
                // or .NET.
                if (!InitialParametersClass.IsRunningOnMonoOrDotNet())
                {
                    m_client.SetCACertificate(@"\sys\pems\certconv.pem"); 
                }

                // Client tracing follows the global show-extra flag on every send.
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    m_client.SetVerbose(true);
                }
                else
                {
                    m_client.SetVerbose(false);
                }

                // Verification is only considered on firmware at or after the version in
                // SSLVerifyMinimumFirmwareVersion.
                if (InitialParametersClass.m_FirmwareVersionAsVersion >= SSLVerifyMinimumFirmwareVersion)
                 {
                     // check if PeerVerify and HostVerify are DISABLED
                     if (CheckForSSLVerify() == 1)
                     {
                         m_client.SetPeerVerification(true);
                     }
                 }

                m_client.SetUserName(message.UserName);
                m_client.SetPassword(message.Password);

                if (!SmtpServer.Contains("smtps://") && prefixIsSecure != false)
                {
                    m_client.SetUrl("smtps://" + SmtpServer + ":" + (ushort)SmtpPort);
                }
                else if (!SmtpServer.Contains("smtp://") && prefixIsSecure != false)
                {
                    {
                        m_client.SetUrl(SmtpServer + ":" + (ushort)SmtpPort);
                    }
                }
                else if (!prefixIsSecure)
                {
                    m_client.SetUrl("smtp://" + SmtpServer + ":" + (ushort)SmtpPort);
                }

                // Host and port are also set separately from the URL; the TLS level passed on the
                // next line is CURLUSESSL_ALL from both fallback steps.
                m_client.SetHost(SmtpServer); // smtps tls/ssl
                m_client.SetPort((ushort)SmtpPort);
                m_client.UseSslTlsTransfer((ushort)securityLevel); // pass in what level of security we want to use
                m_client.SetMailOptFrom(message.From);
                var withPriority = message as Crestron.Infrastructure.SMTP.MailMessageWithPriority;
                // The envelope recipients include Bcc for priority messages, but no Bcc header is
                // ever written below, so those addresses do not appear in the delivered headers.
                m_client.SetMailRecipientsList(message.To, withPriority == null ? message.Cc : message.Cc + ";" + withPriority.Bcc);

                string strTo = message.To;

                // create mail headers
                StringBuilder strBuilder = new StringBuilder();

                strBuilder.Append("From: " + message.From + "\r\n");

                // Recipient lists arrive ';'-separated and are rewritten with commas for the
                // header, so "a;b" becomes "To: a,b".
                string[] parts = strTo.Split(';');

                strBuilder.Append("To: ");
                for (var p = 0; p < parts.Length; p++)
                {
                    strBuilder.Append((p > 0 ? "," : ""));
                    strBuilder.Append(parts[p]);
                }

                strBuilder.Append("\r\n");

                // The Cc header is written only when Cc has non-blank text.
                if (message.Cc != null && !message.Cc.Trim().Equals(""))
                {
                    parts = message.Cc.Split(';');
                    strBuilder.Append("Cc: ");
                    for (var p = 0; p < parts.Length; p++)
                    {
                        strBuilder.Append((p > 0 ? "," : ""));
                        strBuilder.Append(parts[p]);
                    }
                    strBuilder.Append("\r\n");
                }

                if (withPriority != null && !string.IsNullOrEmpty(withPriority.ReplyTo))
                    strBuilder.Append("Reply-To: " + withPriority.ReplyTo.Replace(';', ',') + "\r\n");
                // Normal priority writes no header; High writes 1 and anything else, which can
                // only be Low after the earlier mapping, writes 5.
                if (withPriority != null && withPriority.Priority != (ushort)eMailPriority.Normal)
                    strBuilder.Append("X-Priority: " + (withPriority.Priority == (ushort)eMailPriority.High ? "1" : "5") + "\r\n");

                DateTime tempDate = CrestronEnvironment.GetLocalTime();
                // The "zzz" offset has its colon removed to give the numeric zone form, so
                // "+05:30" becomes "+0530".
                string rfcTimeZone = tempDate.ToString("zzz");
                rfcTimeZone = rfcTimeZone.Replace(":", "");

                strBuilder.Append("Date: ");
                strBuilder.Append(tempDate.ToString("ddd, d MMM y H:m:s "));
                strBuilder.Append(rfcTimeZone);
                strBuilder.Append("\r\n");

                strBuilder.Append("Subject: " + message.Subject + "\r\n");
                strBuilder.Append("X-Mailer: SMTPDirect v1\r\n"); // mailer name

                // A null body is sent as empty. The body is forced to end in CRLF so that the
                // terminator line below starts on its own line.
                string strBody = message.Body ?? string.Empty;
                if (!strBody.EndsWith("\r\n")) strBody += "\r\n";

                // With attachments, the body becomes multipart/mixed with a fixed boundary. The
                // text is the first part, followed by one base64 part per file, then the closing
                // boundary.
                if (message.Attachments.Count > 0) // attachments check
                {
                    strBuilder.Append("MIME-Version: 1.0\r\n");
                    strBuilder.Append("Content-Type: multipart/mixed; boundary=\"unique-boundary-1\"\r\n");
                    strBuilder.Append("\r\n");
                    strBuilder.Append("This is a multi-part message in MIME format.\r\n");

                    StringBuilder strBodyBuilder = new StringBuilder();
                    strBodyBuilder.Append("--unique-boundary-1\r\n");
                    strBodyBuilder.Append("Content-Type: text/plain\r\n");
                    strBodyBuilder.Append("Content-Transfer-Encoding: 7Bit\r\n");
                    strBodyBuilder.Append("\r\n");
                    strBodyBuilder.Append(strBody + "\r\n");
                    strBodyBuilder.Append("\r\n");


                    foreach (object attObj in message.Attachments)
                    {
                        // Entries that are not MailAttachment are skipped rather than failing the
                        // send.
                        Crestron.Infrastructure.MailAttachment att = attObj as Crestron.Infrastructure.MailAttachment;

                        if (att == null)
                            continue;

                        // Only the file name, without its directory, is put into the part headers.
                        var attr = new FileInfo(att.Filename);
                        strBodyBuilder.Append("--unique-boundary-1\r\n");
                        strBodyBuilder.Append("Content-Type: application/octet-stream; file=" + attr.Name + "\r\n");
                        strBodyBuilder.Append("Content-Transfer-Encoding: base64\r\n");
                        strBodyBuilder.Append("Content-Disposition: attachment; filename=" + attr.Name + "\r\n");
                        strBodyBuilder.Append("\r\n");

                        // The whole file is read into memory before encoding.
                        var fs = attr.OpenRead();
                        var buff = new byte[fs.Length];
                        try
                        {
                            fs.Read(buff, 0, (int)fs.Length);
                        }

                        catch
                        {
                            throw;
                        }

                        finally
                        {
                            fs.Close();
                        }

                        var attachment = System.Convert.ToBase64String(buff, 0, buff.Length);
                        // Splits the base64 text into lines of at most 100 characters. For
                        // example, a 250-character string gives lines of 100, 100 and 50.
                        int j = 0;
                        while (j < attachment.Length)
                        {
                            int lineLength = 100;
                            if (attachment.Length - (j + lineLength) < 0)
                            {
                                lineLength = attachment.Length - j;
                            }
                            strBodyBuilder.Append(attachment.Substring(j, lineLength));
                            strBodyBuilder.Append("\r\n");
                            j += lineLength;
                        }

                        strBodyBuilder.Append("\r\n");
                    }

                    strBodyBuilder.Append("--unique-boundary-1--\r\n");
                    strBody = strBodyBuilder.ToString();
                }

                // The blank line separates the headers from the body.
                strBuilder.Append("\r\n");
                strBuilder.Append(strBody);
                // Appends the CRLF "." CRLF sequence after the body.
                strBuilder.Append("\r\n.\r\n");

                // The whole message is turned into bytes in one pass with the fixed code page; the
                // resulting stream is what the callback reads.
                var bytes = System.Text.Encoding.GetEncoding(CODE_PAGE_TO_USE).GetBytes(strBuilder.ToString());
                m_mailMessageStream = new System.IO.MemoryStream(bytes);


                // A non-zero return from the client is reported as a general send error. The
                // client is disposed on both paths, which ends this instance's use.
                if (m_client.SendMailMessage(m_putCallBackPtr, m_mailMessageStream) != 0)
                {
                    m_client.Dispose();
                    return (int)SendMailErrorCodes.SMTP_GENERAL_SENDMAIL_ERROR;
                }

                m_client.Dispose();

                return (int)SendMailErrorCodes.SMTP_OK;
            }

            /// <summary>
            /// Native read callback. It copies up to size*nmemb bytes from the MemoryStream behind
            /// the response handle into buffer and returns the count copied. A return of 0 tells
            /// the caller the data is finished.
            /// </summary>
            static int cbSendMailMessage(System.IntPtr buffer, int size, int nmemb, System.IntPtr response)
            {
                int bytesRead = 0;
                // For example, size 1 and nmemb 16384 with a 40000-byte message gives reads of
                // 16384, 16384 and 7232, then 0 on the next call.
                int maxReadLength = nmemb * size;
                byte[] message = null;
                System.IO.MemoryStream clientStream = null;

                try
                {
                    // A missing or wrong-typed handle yields 0, which ends the transfer
                    // immediately.
                    if (response == System.IntPtr.Zero)
                    {
                        return bytesRead;
                    }

                    clientStream = System.Runtime.InteropServices.GCHandle.FromIntPtr(response).Target as System.IO.MemoryStream;
                    if (clientStream == null)
                    {
                        return bytesRead;
                    }

                    message = new byte[maxReadLength];

                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Info("Before Read: In cbSendMailMessageCallback: Stream length {0}, Position {1}, nmemb {2}, size {3}, bytesRead {4}, message byte[] size {5}",
                            clientStream.Length, clientStream.Position, nmemb, size, bytesRead, message.Length);
                    }

                    // When the stream is fully read, it is closed here and 0 is returned. This is
                    // the only place the stream is closed on a normal run.
                    if (clientStream.Position == clientStream.Length)
                    {
                        // You have not written any more data so return
                        bytesRead = 0;
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Info("cbSendMailMessageCallback: Closing ClientStream. clientStream.Position == clientStream.Length ");
                        }
                        clientStream.Close();
                    }
                    else
                    {
                        // Read may return fewer bytes than requested; only that many are copied to
                        // the native buffer and reported.
                        bytesRead = clientStream.Read(message, 0, maxReadLength);
                        System.Runtime.InteropServices.Marshal.Copy(message, 0, buffer, bytesRead);

                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Info("After Read: In cbSendMailMessageCallback: Stream length {0}, Position {1}, nmemb {2}, size {3}, bytesRead {4}, message byte[] size {5}",
                                clientStream.Length, clientStream.Position, nmemb, size, bytesRead, message.Length);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure reports 0 bytes so that the transfer stops, and it closes the
                    // stream when one was found.
                    bytesRead = 0;

                    int nMessageSize = message != null ? message.Length : 0;
                    if (clientStream != null)
                    {
                        ErrorLog.Error("In cbSendMailMessageCallback: Stream length {0}, Position {1}, nmemb {2}, size {3}, bytesRead {4}, message byte[] size {5}",
                            clientStream.Length, clientStream.Position, nmemb, size, bytesRead, nMessageSize);
                        clientStream.Close();
                    }
                    else
                    {
                        ErrorLog.Error("In cbSendMailMessageCallback: Stream is NULL, nmemb {0}, size {1}, bytesRead {2}, message byte[] size {3}",
                            nmemb, size, bytesRead, nMessageSize);
                    }

                    Crestron.Infrastructure.Logger.Debug("In cbSendMailMessageCallback: got exception {0}\r\n", e.ToString());
                }
                return bytesRead;
            }
        }

    /// <summary>
    /// The int codes from SmtpDirect.Send and SmtpDirectSecure.Send are cast straight to this enum,
    /// so those numeric values must stay as they are.
    /// </summary>
    public enum SendMailErrorCodes
    {
        SMTP_OK = 0x0,
        SMTP_ERROR_FATAL = -1,
        SMTP_ERROR_ILLEGAL_CMD = -2,
        SMTP_ERROR_CONNECT = -3,
        SMTP_ERROR_SEND = -4,
        SMTP_ERROR_RECV = -5,
        SMTP_ERROR_NU_CONNECT = -6,
        SMTP_ERROR_NU_BUFFERS = -7,
        SMTP_ERROR_AUTHENTICATION = -8,
        SMTP_ERROR_AUTH_LOGIN_UNSUPPORTED = -9,
        SMTP_INV_PARAM = -10,
        SMTP_ETHER_NOT_ENABLED = -11,
        SMTP_NO_SERVER_ADDRESS = -12,
        SMTP_SEND_FAILED = -13,
        SMTP_GENERAL_SENDMAIL_ERROR = -14,
        SMTP_INVALID_FIRMWARE = -15
    }

    /// <summary>
    /// Email Priorities
    /// </summary>
    public enum eMailPriority
    {
        /// <summary>
        /// These numbers are stored into MailMessageWithPriority.Priority, and Send maps High to
        /// X-Priority 1 and Low to 5.
        /// </summary>
        Normal = 0x0000,
        Low = 0x0001,
        High = 0x0002
    }

    /// <summary>
    /// Values 1 and 2 are the two attempt steps; 4 marks that no further attempt is made.
    /// </summary>
    internal enum eSecurityDegradationStateMachine
    {
        SSL_FORCE_SECURITY_WITH_SECURE_PREFIX = 1,
        SSL_FORCE_SECURITY_WITH_NONSECURE_PREFIX = 2,
        SEND_FAILED = 4
    }

    /// <summary>
    /// Numeric TLS levels passed to UseSslTlsTransfer; this file only uses CURLUSESSL_ALL.
    /// </summary>
    internal enum eSendMailSecurityLevel
    {
        CURLUSESSL_NONE = 0,  //  don't attempt to use SSL/TLS
        CURLUSESSL_TRY = 1,  //  try using SSL/TLS, proceed anyway otherwise
        CURLUSESSL_CONTROL = 2,  //  fail if can't be enabled for the control connection
        CURLUSESSL_ALL = 3,  //  fail if can't be enabled for both control and data connection
    }

    }

    /// <summary>
    /// Wraps a standard dictionary so that it is not able to be modified.
    /// </summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    /// <typeparam name="TValue">Value type.</typeparam>
    public class ReadOnlyDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Holds the caller's own dictionary instead of a copy, so later changes the caller makes
        /// to it show through every member here.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _internalDictionary;

        /// <summary>
        /// Creates an instance of <see cref="ReadOnlyDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="dictionaryToWrap">The dictionary to wrap.</param>
        public ReadOnlyDictionary(Dictionary<TKey, TValue> dictionaryToWrap)
        {
            if (dictionaryToWrap == null)
            {
                throw new ArgumentNullException("dictionaryToWrap");
            }

            // The reference is kept as given, with no copy taken.
            _internalDictionary = dictionaryToWrap;
        }

        /// <summary>
        /// Allows enumeration of the contents of the dictionary.
        /// </summary>
        /// <returns>An enumerator where each object is a key-value pair.</returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Enumerates a list snapshot taken when GetEnumerator is called, so changes made to
            // the wrapped dictionary during enumeration do not affect the loop.
            return _internalDictionary.ToList().GetEnumerator();
        }

        /// <summary>
        /// Returns the amount of items in the list.
        /// </summary>
        public int Count
        {
            get { return _internalDictionary.Count; }
        }
        #region Contains Methods

        /// <summary>
        /// Same result as ContainsKey.
        /// </summary>
        [Obsolete("Use ContainsKey method instead.")]
        public bool Contains(TKey paramKey)
        {
            return _internalDictionary.ContainsKey(paramKey);
        }

        public bool ContainsKey(TKey paramKey)
        {
            return _internalDictionary.ContainsKey(paramKey);
        }

        public bool ContainsValue(TValue paramValue)
        {
            return _internalDictionary.ContainsValue(paramValue);
        }

        #endregion

        /// <summary>
        /// Returns the data contain within a given key.
        /// </summary>
        /// <param name="paramKey">Key to search on.</param>
        /// <returns>The data stored under the key.</returns>
        public virtual TValue this[TKey paramKey]
        {
            get { return GetObject(paramKey); }
        }

        /// <summary>
        /// Gets an object from its key.
        /// </summary>
        /// <param name="paramKey">The key to search for.</param>
        /// <returns>
        /// The value of the object associated with the key
        /// </returns>
        /// <exception cref="System.IndexOutOfRangeException"/>
        /// <exception cref="System.ArgumentException"/>
        protected virtual TValue GetObject(TKey paramKey)
        {
            // Missing keys surface as IndexOutOfRangeException rather than KeyNotFoundException.
            // Subclasses can override this method to change lookup for the indexer.
            var val = default(TValue);

            // try get will throw an ArgumentException if key is null
            // need to throw an IndexOutOfRangeException instead for backwards compatibility
            if (!_internalDictionary.TryGetValue(paramKey, out val))
            {
                throw new IndexOutOfRangeException(string.Format("Key {0} not present in dictionary.", paramKey));
            }

            return val;
        }

        /// <summary>
        /// Gets a collection of all values currently in the dictionary.
        /// </summary>
        public Dictionary<TKey, TValue>.ValueCollection Values
        {
            get
            {
                // Returns the wrapped dictionary's live value collection, not a snapshot, so it
                // reflects later changes.
                return _internalDictionary.Values;
            }
        }

        /// <summary>
        /// Gets a collection of all keys currently in the dictionary.
        /// </summary>
        public Dictionary<TKey, TValue>.KeyCollection Keys
        {
            get
            {
                return _internalDictionary.Keys;
            }
        }

        /// <summary>
        /// Loads the value of at the given key, if present.
        /// </summary>
        /// <param name="paramKey">Key to look for.</param>
        /// <param name="paramValue">Value</param>
        /// <returns>True if key is present.</returns>
        public bool TryGetValue(TKey paramKey, out TValue paramValue)
        {
            // Unlike the indexer, this does not throw for a missing key; it returns false and sets
            // paramValue to the type's default.
            return _internalDictionary.TryGetValue(paramKey, out paramValue);
        }

        /// <summary>
        /// The non-generic enumerator reuses the snapshot enumerator above.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
