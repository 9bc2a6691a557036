/*
 * Contract for the mail sender: plain and HTML sends, each in blocking and task-returning form,
 * plus SendSimpleMail and a completion handler property.
 */
using System.Net.Mail;
using System.Threading.Tasks;

namespace PelvoNia.Mail
{
    public interface IEmail
    {
        /// <summary>
        /// The implementation invokes this only after task-returning sends.
        /// </summary>
        SendCompletedEventHandler SendCompletedEventHandler { get; set; }        
        void Send(string receiptEmail, string subject, string message, string displayName = null);
        Task SendAsync(string receiptEmail, string subject, string message, string displayName = null);
        void SendHtmlBody(string receiptEmail, string subject, string message, string displayName = null);
        Task SendHtmlBodyAsync(string receiptEmail, string subject, string message, string displayName = null);
        void SendSimpleMail(string recipientMail, string subject, string body, bool isHtmlBoddy = true, string displayName = null);
    }
}
