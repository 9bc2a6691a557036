/*
 * Runs a real token-authentication pipeline in memory and checks who gets through GET /me.
 * TokenHost builds the web application once per test class: it writes a minimal appsettings.json,
 * registers token authentication with a "Default" policy, creates the account and token tables,
 * and starts a TestServer. Issue registers a user with a chosen role, status and suspension date
 * and issues both a bearer token and a payload token for it. Me sends both ids as headers. The
 * tests then vary one property per case and read the status code: expiry, a disabled or suspended
 * user, or a wrong role.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.Account;
using PelvoNia.Account.AccountService;
using PelvoNia.Configuration;
using PelvoNia.EntityFramework;
using PelvoNia.Web.TELLETIX.Authentication.Extension;
using PelvoNia.Web.TELLETIX.Authentication.Payload;
using PelvoNia.Web.TELLETIX.Authentication.Token;
using PelvoNia.Web.TELLETIX.Authorization;
using PelvoNia.Web.TELLETIX.Http;
using Stubs.SqlServer;
using Xunit;

namespace Backend.Tests.Token
{
    /// <summary>
    /// A caller's host: token authentication over the SQL Server stand-in, the 007 handler behind a
    /// policy, the global token middleware, and GET /me requiring role Teacher.
    /// </summary>
    public sealed class TokenHost : IDisposable
    {
        /// <summary>
        /// Started when the host is built and disposed in Dispose; every scope reaches it through
        /// the TokenDb connection string.
        /// </summary>
        readonly SqlServerStandIn database = SqlServerStandIn.Start();
        readonly WebApplication app;
        /// <summary>
        /// A fresh temporary folder that serves as content root and holds the generated
        /// appsettings.json; Dispose deletes it.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        public HttpClient Client { get; }
        /// <summary>
        /// Counts how often the DatabaseOptions factory runs; RequestsReuseTheHostsDatabaseOptions
        /// compares it before and after requests.
        /// </summary>
        public int DatabaseOptionsBuilt;

        /// <summary>The caller's IRoleToken: names the request's payload role.</summary>
        class RoleToken : IRoleToken
        {
            /// <summary>
            /// Answers the pair ("Role", role) with the role taken from the request's payload
            /// token; the role is null when the request carries none.
            /// </summary>
            public Task<(string, string)> OnExecuting<T>(HttpContext context, IPayloadToken<T> payloadToken) where T : PayloadToken
                => Task.FromResult(("Role", context.GetPayloadToken<T>()?.Role));
        }

        public TokenHost()
        {
            // Configuration reads its settings from this file, so it must exist before the
            // Configuration below is built; the only section written is EmailOption.
            File.WriteAllText(Path.Combine(folder, "appsettings.json"), "{ \"EmailOption\": { \"Host\": \"127.0.0.1\", \"Port\": 25, \"UserName\": \"a@b.c\" } }");
            var configuration = new Configuration(new ConfigurationOption { ConfigurationPath = Path.Combine(folder, "appsettings.json") });

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = "TokenHost", ContentRootPath = folder });
            // Replaces Kestrel with an in-memory server, so Client sends requests without opening
            // a port.
            builder.WebHost.UseTestServer();
            // Registered as a singleton, so the DI container runs this factory at most once and
            // DatabaseOptionsBuilt stays put across later requests.
            builder.Services.AddSingleton(_ => { DatabaseOptionsBuilt++; return new DatabaseOptions { ConnectionString = database.ConnectionString("TokenDb") }; });
            builder.Services.AddDateFormat(configuration);
            builder.Services.AddScoped<IRoleToken, RoleToken>();
            builder.Services.AddSingleton<IAuthorizationHandler, DefaultAuthorizationHandler>();
            // The "Default" policy carries a DefaultAuthorizationRequirement, which the
            // DefaultAuthorizationHandler registered above evaluates.
            builder.Services.AddTokenAuthentication<UserIdentity, PayloadToken>(configuration, null,
                (options, _) => options.AddPolicy("Default", policy => policy.AddRequirements(new DefaultAuthorizationRequirement())));

            app = builder.Build();
            // The account and token tables are created before the host starts, so Issue can
            // register users and store tokens from the first test on.
            using (var scope = app.Services.CreateScope())
            {
                scope.ServiceProvider.GetRequiredService<ApplicationContext<UserIdentity>>().CreateAccountTables();
                scope.ServiceProvider.GetRequiredService<TokenContext<PayloadToken>>().EnsureCreateTable();
            }
            // The global token middleware runs before authentication and authorization; /me reads
            // Items["Token.Value"], which the first test expects to hold the role.
            app.UseGlobalToken<PayloadToken>();
            app.UseAuthentication();
            app.UseAuthorization();
            // The response joins name, role claim and Token.Value with '|'; for a user from
            // Issue("Teacher", "active") it is "Ada Teacher|Teacher|Teacher", the display name
            // being "Ada " + role.
            app.MapGet("/me", [DefaultAuthorize(Policy = "Default", Roles = "Teacher")] (HttpContext c) =>
                $"{c.User.Identity.Name}|{c.User.FindFirst(ClaimTypes.Role)?.Value}|{c.Items["Token.Value"]}");
            // A constructor cannot await, so startup blocks here until the server is ready.
            app.StartAsync().GetAwaiter().GetResult();
            Client = app.GetTestClient();
        }

        /// <summary>Registers a user and issues its token and payload token; returns the ids.</summary>
        public async Task<(string token, string payload)> Issue(string role, string status, DateTime suspension = default, string tokenStatus = "active")
        {
            using var scope = app.Services.CreateScope();
            var services = scope.ServiceProvider;
            var user = new UserIdentity
            {
                UserName = "u" + Guid.NewGuid().ToString("N"), Password = "Passw0rd!", DisplayName = "Ada " + role, Role = role, Status = status, SuspensionDate = suspension
            };
            await services.GetRequiredService<IAccountContext<UserIdentity>>().Register(user);
            var token = services.GetRequiredService<IJwtToken>().GenerateToken(user.Id, "bearer", tokenStatus);
            var payload = services.GetRequiredService<IPayloadToken<PayloadToken>>().GenerateToken(new PayloadToken { Role = role, Status = "active" });
            return (token.TokenID, payload.TokenID);
        }

        public T Run<T>(Func<IServiceProvider, T> job)
        {
            using var scope = app.Services.CreateScope();
            return job(scope.ServiceProvider);
        }

        /// <summary>
        /// Marks the bearer token expired through IJwtToken; the next Me with it is answered 401.
        /// </summary>
        public void Expire(string token)
        {
            using var scope = app.Services.CreateScope();
            scope.ServiceProvider.GetRequiredService<IJwtToken>().EnsureExpire(token);
        }

        /// <summary>
        /// Both headers are needed: Authorization carries the bearer token id and PayloadToken
        /// carries the payload token id.
        /// </summary>
        public Task<HttpResponseMessage> Me((string token, string payload) ids)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/me");
            request.Headers.Add("Authorization", "Bearer " + ids.token);
            request.Headers.Add("PayloadToken", ids.payload);
            return Client.SendAsync(request);
        }

        /// <summary>
        /// Stops the app first, then disposes the database, then deletes the content folder.
        /// </summary>
        public void Dispose()
        {
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            database.Dispose();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// All tests share one TokenHost; each issues its own user, so no test depends on another's
    /// tokens.
    /// </summary>
    public class TokenAuthenticationTests : IClassFixture<TokenHost>
    {
        readonly TokenHost host;
        public TokenAuthenticationTests(TokenHost host) => this.host = host;

        [Fact]
        public async Task AnIssuedTokenAuthenticatesWithTheUsersNameAndRole()
        {
            var response = await host.Me(await host.Issue("Teacher", "active"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Ada Teacher|Teacher|Teacher", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnExpiredTokenIsRefused()
        {
            var ids = await host.Issue("Teacher", "active");
            host.Expire(ids.token);
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Me(ids)).StatusCode);
        }

        [Fact]
        public async Task ADisabledUserIsRefused()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Me(await host.Issue("Teacher", "disabled"))).StatusCode);
            // A disabled user is refused whether the bearer token is issued as "active" or as
            // "Test".
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Me(await host.Issue("Teacher", "disabled", tokenStatus: "Test"))).StatusCode);
        }

        [Fact]
        public void GenerateTokenReturnsThePayloadItAdded()
        {
            var payload = host.Run(services =>
            {
                // A second payload row is added first, dated a minute in the future, and
                // GenerateToken must still answer the Student payload it was given.
                services.GetRequiredService<TokenContext<PayloadToken>>().Payload.Add(new PayloadToken { Role = "Admin", Status = "active", CreatedAt = DateTime.Now.AddMinutes(1), UpdatedAt = DateTime.Now });
                return services.GetRequiredService<IPayloadToken<PayloadToken>>().GenerateToken(new PayloadToken { Role = "Student", Status = "active" });
            });
            Assert.Equal("Student", payload.Role);
        }

        [Fact]
        public async Task RequestsReuseTheHostsDatabaseOptions()
        {
            var ids = await host.Issue("Teacher", "active");
            // Read after Issue, so only the two requests below could change the count.
            var built = host.DatabaseOptionsBuilt;
            await host.Me(ids);
            await host.Me(ids);
            Assert.Equal(built, host.DatabaseOptionsBuilt);
        }

        [Fact]
        public async Task AUserSuspendedTillLaterIsRefused()
        {
            // Status "suspended" with a suspension date a day ahead is answered 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Me(await host.Issue("Teacher", "suspended", DateTime.Now.AddDays(1)))).StatusCode);
        }

        [Fact]
        public async Task AnotherRoleIsForbidden()
        {
            // A Student authenticates but fails the Teacher role on /me, so the answer is 403
            // rather than 401.
            Assert.Equal(HttpStatusCode.Forbidden, (await host.Me(await host.Issue("Student", "active"))).StatusCode);
        }
    }
}
