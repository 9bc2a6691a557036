using System.Linq;
using netDumbster.smtp;
using PelvoNia.Mail;
using Xunit;

namespace Backend.Tests.Mail
{
    public class EmailTests
    {
        [Fact]
        public void SendDeliversAPlainTextMessageToTheServer()
        {
            using var server = SimpleSmtpServer.Start();
            var email = new Email(new EmailOptions { Host = "127.0.0.1", Port = server.Configuration.Port, UserName = "office@school.test", Password = "x" });

            email.Send("parent@school.test", "Report card", "Term one results");

            var message = Assert.Single(server.ReceivedEmail);
            Assert.Equal("parent@school.test", message.ToAddresses.Single().Address);
            Assert.Equal("Report card", message.Subject);
            Assert.Contains("Term one results", message.MessageParts[0].BodyData);
        }
    }
}
