/*
 * Checks that the report card page renders for a signed-in user with its layout, anti-forgery
 * token and chart script, and that a client with no user does not get it. It also fetches the two
 * client scripts directly to confirm they are served as static files.
 */
using System.Net;
using System.Threading.Tasks;
using Backend.Tests.Program;
using Xunit;

namespace Backend.Tests.Screens
{
    /// <summary>
    /// One ProgramFixture is shared by both tests.
    /// </summary>
    public class ReportCardScreenTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public ReportCardScreenTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task TheScreenRendersForASignedInUserWithItsLayoutAndScripts()
        {
            var response = await program.SignedInClient("ada", "Principal").GetAsync("/ReportCard");
            var html = await response.Content.ReadAsStringAsync();
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("ACADEMIC PERFORMANCE", html);
            Assert.Contains("(@95% Level of Confidence)", html);
            Assert.Contains("/js/site.js", html);
            Assert.Contains("__RequestVerificationToken", html);
            Assert.Contains("/chart/graphchart.js", html);
            // Only "not OK" is asserted, so either a redirect or a refusal passes for the
            // anonymous client.
            Assert.NotEqual(HttpStatusCode.OK, (await program.SignedInClient(null, null).GetAsync("/ReportCard")).StatusCode);
        }

        [Fact]
        public async Task TheClientScriptsAreServed()
        {
            var client = program.SignedInClient(null, null);
            // Fetched with the anonymous client, so these scripts load without signing in.
            Assert.Contains("function elementButtonRequest", await client.GetStringAsync("/js/site.js"));
            Assert.Contains("onclickInt", await client.GetStringAsync("/chart/graphchart.js"));
        }
    }
}
