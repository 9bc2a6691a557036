/*
 * Tests sending mail through an in-process netDumbster SMTP server, checking recipient, subject,
 * content type and body as the server received them. Each test starts its own server on a free
 * port and points an Email at it through EmailOptions. Further cases cover the completed-handler
 * callback, several sends in a row on one Email, registration through EmailDependancyService, and
 * the SmtpException raised when nothing listens on the port.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Only the port changes between tests; the user name is also the address mail is sent
        /// from, as the From header check below shows.
        /// </summary>
        private static EmailOptions Options(int port) => new() { Host = "127.0.0.1", Port = port, UserName = "office@school.test", Password = "x" };

        private static Email EmailFor(SimpleSmtpServer server) => new(Options(server.Configuration.Port));

        /// <summary>
        /// Asserts that exactly one message arrived, addressed to the one parent, with the content
        /// type in the raw data and the body in its first part.
        /// </summary>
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

        /// <summary>
        /// Mixing awaited and blocking sends on one Email shows that each send can start after the
        /// one before it; all four must arrive.
        /// </summary>
        [Fact]
        public async Task AsyncSendsReleaseTheirClientSoASendRightAfterGoesThrough()
        {
            using var server = SimpleSmtpServer.Start();
            var email = EmailFor(server);

            await email.SendAsync("parent@school.test", "One", "Term one results");
            email.Send("parent@school.test", "Two", "Term one results");
            await email.SendHtmlBodyAsync("parent@school.test", "Three", "<p>Term one</p>");
            email.Send("parent@school.test", "Four", "Term one results");

            // Arrival order is not asserted, so the subjects are sorted before comparing.
            Assert.Equal(new[] { "Four", "One", "Three", "Two" }, server.ReceivedEmail.Select(m => m.Subject).Order());
        }

        [Fact]
        public async Task AsyncSendsHandTheirOutcomeToTheCompletedHandler()
        {
            using var server = SimpleSmtpServer.Start();
            var outcomes = new List<Exception>();
            var email = EmailFor(server);
            // Both the successful send and the failing one below report to this same handler.
            email.SendCompletedEventHandler = (_, e) => outcomes.Add(e.Error);
            await email.SendHtmlBodyAsync("parent@school.test", "Report card", "<p>Term one</p>");

            // Port 0 lets the system pick a free port; stopping the listener leaves that port with
            // nothing behind it, so the connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var failing = new Email(Options(((IPEndPoint)listener.LocalEndpoint).Port)) { SendCompletedEventHandler = email.SendCompletedEventHandler };
            listener.Stop();
            // A failed async send both throws to the caller and hands its error to the handler.
            await Assert.ThrowsAnyAsync<Exception>(() => failing.SendAsync("parent@school.test", "Report card", "Term one results"));

            // The first outcome, from the successful send, has a null Error; the second carries
            // the SmtpException.
            Assert.Equal(2, outcomes.Count);
            Assert.Null(outcomes[0]);
            Assert.IsType<SmtpException>(outcomes[1]);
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
            // The display name is quoted in front of the sending account's address.
            Assert.Equal("\"School Office\" <office@school.test>", server.ReceivedEmail[0].Headers["From"]);
        }

        [Fact]
        public void ConfigureServiceRegistersAnEmailThatSendsThroughTheGivenServer()
        {
            using var server = SimpleSmtpServer.Start();
            var services = new ServiceCollection();
            // ConfigureService registers IEmail in the given collection with these options, so no
            // other registration is needed.
            new EmailDependancyService().ConfigureService(services, Options(server.Configuration.Port));

            using var provider = services.BuildServiceProvider();
            provider.GetRequiredService<IEmail>().Send("parent@school.test", "Report card", "Term one results");

            AssertReceived(server, "Term one results", "text/plain");
        }

        [Fact]
        public void SendThrowsSmtpExceptionWhenNoServerListens()
        {
            // Same free-then-closed port trick as above, for the blocking send.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.Throws<SmtpException>(() => new Email(Options(port)).Send("parent@school.test", "Report card", "Term one results"));
        }
    }
}
