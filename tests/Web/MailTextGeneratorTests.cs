/*
 * Checks that generated mail HTML carries the sender name, greeting, purpose label and code, that
 * such a body is delivered through the email client to a local test SMTP server, and that the
 * generic template embeds the supplied markup unescaped beside a fixed warning.
 */
using System.Linq;
using netDumbster.smtp;
using PelvoNia.Mail;
using PelvoNia.Web.TELLETIX;
using Xunit;

namespace Backend.Tests.Web
{
    public class MailTextGeneratorTests
    {
        [Fact]
        public void VerificationMailCarriesSenderNameAndCodeAndIsDelivered()
        {
            var body = MailTextGenerator.GenerateVerificationString("Hill School", "Ann Lee", "482913", "Password reset");

            Assert.Contains(">Hill School</h6>", body);
            Assert.Contains("<p>Dear Ann Lee,</p>", body);
            Assert.Contains("<p>Password reset Code:</p>", body);
            Assert.Contains(">482913</h6>", body);

            using var server = SimpleSmtpServer.Start();
            // The port comes from the started test server, so delivery stays inside the process.
            new Email(new EmailOptions { Host = "127.0.0.1", Port = server.Configuration.Port, UserName = "office@school.test", Password = "x" })
                .SendHtmlBody("ann@school.test", "Code", body);
            Assert.Contains("482913", Assert.Single(server.ReceivedEmail).MessageParts[0].BodyData);
        }

        [Fact]
        public void MailTextEmbedsTheTextAsMarkup()
        {
            var body = MailTextGenerator.GetMailText("Hill School", "<p>Fees are due</p>");

            Assert.Contains(">Hill School</h6>", body);
            Assert.Contains("   <p>Fees are due</p>", body);
            Assert.Contains("Do not provide this information to anyone", body);
        }
    }
}
