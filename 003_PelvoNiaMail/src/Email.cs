/*
 * Sends plain-text or HTML mail over SMTP using the host, port, credentials and sender address
 * from one EmailOptions object fixed at construction. Each public send builds a MailMessage,
 * through GetMailMessage except in SendSimpleMail, and sends it with a fresh SmtpClient that is
 * disposed afterwards. Synchronous sends return once the client's Send call returns. Asynchronous
 * sends go through SendWithNewClientAsync, which passes the outcome to the
 * SendCompletedEventHandler property and then faults the returned task on failure. The private
 * fields hold whatever the most recent call built and are overwritten by the next.
 */
using System;
using System.Threading.Tasks;

namespace PelvoNia.Mail
{
    public class Email : IEmail
    {
        private EmailOptions options;
        /// <summary>
        /// Overwritten on every message build or client read, so they keep only the latest sender,
        /// recipient, message, client and credential.
        /// </summary>
        private System.Net.Mail.MailAddress from;
        private System.Net.Mail.MailAddress to;
        private System.Net.Mail.MailMessage _message;
        private System.Net.Mail.SmtpClient client;
        private System.Net.NetworkCredential credential;
        /// <summary>
        /// Invoked only on the asynchronous paths, once each send finishes, whether it succeeded or
        /// failed; synchronous sends never call it.
        /// </summary>
        public System.Net.Mail.SendCompletedEventHandler SendCompletedEventHandler { get; set; }
        /// <summary>
        /// Builds a new client on every read, so each send gets its own client configured from the
        /// options, and the caller must dispose what it receives.
        /// </summary>
        private System.Net.Mail.SmtpClient SmtpClient
        {
            get
            {
                client = new System.Net.Mail.SmtpClient();
                credential = new System.Net.NetworkCredential
                {
                    Password = options.Password,
                    UserName = options.UserName
                };
                client.Port = options.Port;
                client.Host = options.Host;
                client.Credentials = credential;
                client.EnableSsl = options.EnableSSL;
                client.UseDefaultCredentials = options.UseDefaultCredentials;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                return client;
            }
        }

        /// <summary>
        /// Only null is rejected here; bad host, port or address values surface later, when a
        /// message is built or sent.
        /// </summary>
        public Email(EmailOptions emailOptions)
        {
            if (emailOptions == null) throw new Exception("emailOption can not be null");
            options = emailOptions;
        }

        /// <summary>
        /// The sender address is options.UserName, so that name must be a valid mail address or
        /// MailAddress throws; a null displayName yields the bare address. Every message built here
        /// is UTF-8 encoded, high priority and asks for a delivery notification on success.
        /// </summary>
        private System.Net.Mail.MailMessage GetMailMessage(string receiptEmail, string subject, string message, bool isHtmlBody, string displayName = null)
        {
            from = displayName == null ? new System.Net.Mail.MailAddress(options.UserName) : new System.Net.Mail.MailAddress(options.UserName, displayName);
            to = new System.Net.Mail.MailAddress(receiptEmail);
            _message = new System.Net.Mail.MailMessage(from, to)
            {
                Body = message,
                IsBodyHtml = isHtmlBody,
                Subject = subject,
                DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnSuccess,
                BodyEncoding = System.Text.Encoding.UTF8,
                SubjectEncoding = System.Text.Encoding.UTF8,
                Priority = System.Net.Mail.MailPriority.High
            };
            return _message;
        }

        /// <summary>
        /// Identical to SendHtmlBody except that the body is sent as plain text; any exception
        /// reaches the caller unchanged.
        /// </summary>
        public void Send(string receiptEmail, string subject, string message, string displayName = null)
        {
            try
            {
                _message = GetMailMessage(receiptEmail, subject, message, false, displayName);

                using (var smtp = SmtpClient)
                {
                    smtp.Send(_message);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Not async itself, so a malformed recipient or sender address throws here synchronously,
        /// while SMTP failures surface only in the returned task.
        /// </summary>
        public Task SendAsync(string receiptEmail, string subject, string message, string displayName = null)
        {
            try
            {
                _message = GetMailMessage(receiptEmail, subject, message, false, displayName);

                return SendWithNewClientAsync(_message);
            }
            catch
            {
                throw;
            }
        }

        public void SendHtmlBody(string receiptEmail, string subject, string message, string displayName = null)
        {
            try
            {
                _message = GetMailMessage(receiptEmail, subject, message, true, displayName);

                using (var smtp = SmtpClient)
                {
                    smtp.Send(_message);
                }
            }
            catch
            {
                throw;
            }
        }

       
        /// <summary>
        /// HTML counterpart of SendAsync, with the same split between synchronous address errors
        /// and faults in the returned task.
        /// </summary>
        public Task SendHtmlBodyAsync(string receiptEmail, string subject, string message, string displayName = null)
        {
            try
            {
                _message = GetMailMessage(receiptEmail, subject, message, true, displayName);

                return SendWithNewClientAsync(_message);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Sends with one new client, disposes it once the send has completed, and hands the
        /// outcome to Client_SendCompleted, since SendMailAsync raises no SendCompleted event.
        /// </summary>
        private async Task SendWithNewClientAsync(System.Net.Mail.MailMessage mailMessage)
        {
            using (var smtp = SmtpClient)
            {
                // Captured rather than propagated so the completion handler runs for failures as
                // well as successes, before the client is disposed.
                Exception error = null;
                try
                {
                    await smtp.SendMailAsync(mailMessage);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                Client_SendCompleted(smtp, new System.ComponentModel.AsyncCompletedEventArgs(error, false, mailMessage));
            }
        }

        /// <summary>
        /// The handler sees the SmtpClient as sender and the MailMessage as user state. Afterwards
        /// a failure is raised again as a new Exception carrying only the original message text,
        /// which faults the task returned by SendWithNewClientAsync.
        /// </summary>
        private void Client_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            SendCompletedEventHandler?.Invoke(sender, e);
            if (e.Error != null)
            {
                throw new Exception(e.Error.Message);
            }

        }

        /// <summary>
        /// Builds its message and client directly instead of using GetMailMessage and the
        /// SmtpClient property, so no encoding, priority or notification settings are applied. With
        /// displayName null the sender's display name is its own address, and the recipient always
        /// shows its address as its name. The body is treated as HTML unless isHtmlBoddy is false.
        /// </summary>
        public void SendSimpleMail(string recipientMail, string subject, string body, bool isHtmlBoddy = true, string displayName = null)
        {
            try
            {
                var sender = new System.Net.Mail.MailAddress(options.UserName, displayName ?? options.UserName);
                var reciever = new System.Net.Mail.MailAddress(recipientMail, recipientMail);
                var message = new System.Net.Mail.MailMessage(sender, reciever);
                message.IsBodyHtml = isHtmlBoddy;
                message.Subject = subject;
                message.Body = body;
                using (var client = new System.Net.Mail.SmtpClient(options.Host, options.Port))
                {
                    client.UseDefaultCredentials = options.UseDefaultCredentials;
                    client.Credentials = new System.Net.NetworkCredential(options.UserName, options.Password);
                    client.EnableSsl = options.EnableSSL;

                    client.Send(message);
                }
            }
            catch
            {
                throw;
            }

        }
    }
}
