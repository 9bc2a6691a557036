using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using netDumbster.smtp;
using PelvoNia.Mail;
using Xunit;

namespace Backend.Tests.Mail
{
    public class EmailTests
    {
        private static EmailOptions Options(int port) => new() { Host = "127.0.0.1", Port = port, UserName = "office@school.test", Password = "x" };

        private static Email EmailFor(SimpleSmtpServer server) => new(Options(server.Configuration.Port));

        private static void AssertReceived(SimpleSmtpServer server, string body, string contentType)
        {
            var message = Assert.Single(server.ReceivedEmail);
            Assert.Equal("parent@school.test", message.ToAddresses.Single().Address);
            Assert.Contains("Content-Type: " + contentType, message.Data);
            Assert.Contains(body, message.MessageParts[0].BodyData);
        }

        [Fact]
        public void SendDeliversAPlainTextMessageToTheServer()
        {
            using var server = SimpleSmtpServer.Start();

            EmailFor(server).Send("parent@school.test", "Report card", "Term one results");

            Assert.Equal("Report card", Assert.Single(server.ReceivedEmail).Subject);
            AssertReceived(server, "Term one results", "text/plain");
        }

        [Fact]
        public async Task SendAsyncDeliversAPlainTextMessageOnceAwaited()
        {
            using var server = SimpleSmtpServer.Start();

            await EmailFor(server).SendAsync("parent@school.test", "Report card", "Term one results");

            AssertReceived(server, "Term one results", "text/plain");
        }

        [Fact]
        public void SendHtmlBodyDeliversAnHtmlMessage()
        {
            using var server = SimpleSmtpServer.Start();

            EmailFor(server).SendHtmlBody("parent@school.test", "Report card", "<p>Term one</p>");

            AssertReceived(server, "<p>Term one</p>", "text/html");
        }

        [Fact]
        public async Task SendHtmlBodyAsyncDeliversAnHtmlMessageOnceAwaited()
        {
            using var server = SimpleSmtpServer.Start();

            await EmailFor(server).SendHtmlBodyAsync("parent@school.test", "Report card", "<p>Term one</p>");

            AssertReceived(server, "<p>Term one</p>", "text/html");
        }

        [Fact]
        public void SendSimpleMailSendsHtmlByDefaultUnderTheSenderDisplayName()
        {
            using var server = SimpleSmtpServer.Start();

            EmailFor(server).SendSimpleMail("parent@school.test", "Report card", "<b>Term one</b>", displayName: "School Office");

            AssertReceived(server, "<b>Term one</b>", "text/html");
            Assert.Equal("\"School Office\" <office@school.test>", server.ReceivedEmail[0].Headers["From"]);
        }

        [Fact]
        public void ConfigureServiceRegistersAnEmailThatSendsThroughTheGivenServer()
        {
            using var server = SimpleSmtpServer.Start();
            var services = new ServiceCollection();
            new EmailDependancyService().ConfigureService(services, Options(server.Configuration.Port));

            using var provider = services.BuildServiceProvider();
            provider.GetRequiredService<IEmail>().Send("parent@school.test", "Report card", "Term one results");

            AssertReceived(server, "Term one results", "text/plain");
        }

        [Fact]
        public void SendThrowsSmtpExceptionWhenNoServerListens()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.Throws<SmtpException>(() => new Email(Options(port)).Send("parent@school.test", "Report card", "Term one results"));
        }
    }
}
