/*
 * Stand-in for the host's plain SMTP client and its mail message types: SmtpDirect sends a
 * message to the server set in SmtpServer/SmtpPort through System.Net.Mail and answers with the
 * library's SendMailErrorCodes value. Addresses are lists separated by ';'.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using Crestron.SimplSharp;

namespace Crestron.Infrastructure
{
    public class MailAttachment
    {
        public string Filename;

        public MailAttachment(string filename)
        {
            Filename = filename;
        }
    }

    public static class SmtpDirect
    {
        public static string SmtpServer;
        public static int SmtpPort = 25;

        /// <summary>Sends the message; an attachment that can't be read throws before anything is sent.</summary>
        public static int Send(SMTP.MailMessage message)
        {
            using (var mail = new System.Net.Mail.MailMessage())
            using (var client = new SmtpClient(SmtpServer, SmtpPort))
            {
                mail.From = new MailAddress(message.From);
                Add(mail.To, message.To);
                Add(mail.CC, message.Cc);
                mail.Subject = message.Subject ?? string.Empty;
                mail.Body = message.Body ?? string.Empty;
                foreach (MailAttachment attachment in message.Attachments)
                    mail.Attachments.Add(new Attachment(new MemoryStream(File.ReadAllBytes(attachment.Filename)), Path.GetFileName(attachment.Filename)));
                var withPriority = message as SMTP.MailMessageWithPriority;
                if (withPriority != null)
                {
                    Add(mail.Bcc, withPriority.Bcc);
                    Add(mail.ReplyToList, withPriority.ReplyTo);
                    mail.Priority = (MailPriority)withPriority.Priority;
                }
                if (!string.IsNullOrEmpty(message.UserName))
                    client.Credentials = new NetworkCredential(message.UserName, message.Password);
                try
                {
                    client.Send(mail);
                }
                catch (SmtpException e)
                {
                    if (e.StatusCode == SmtpStatusCode.ClientNotPermitted || (int)e.StatusCode == 535)
                        return (int)CrestronMailFunctions.SendMailErrorCodes.SMTP_ERROR_AUTHENTICATION;
                    return (int)(e.InnerException is WebException || e.InnerException is IOException || e.InnerException is SocketException
                        ? CrestronMailFunctions.SendMailErrorCodes.SMTP_ERROR_CONNECT
                        : CrestronMailFunctions.SendMailErrorCodes.SMTP_ERROR_SEND);
                }
            }
            return (int)CrestronMailFunctions.SendMailErrorCodes.SMTP_OK;
        }

        static void Add(MailAddressCollection list, string addresses)
        {
            foreach (string address in (addresses ?? string.Empty).Split(';'))
                if (address.Trim().Length > 0)
                    list.Add(address.Trim());
        }
    }
}

namespace Crestron.Infrastructure.SMTP
{
    public class MailMessage
    {
        public string UserName;
        public string Password;
        public string From;
        public string To;
        public string Cc;
        public string Subject;
        public string Body;
        public ArrayList Attachments = new ArrayList();
    }

    public class MailMessageWithPriority : MailMessage
    {
        public string ReplyTo;
        public string Bcc;
        public ushort Priority;
    }
}
