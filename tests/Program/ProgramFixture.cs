using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Backend.Tests.Program
{
    /// <summary>
    /// The program as its start command runs it: from its own folder, which holds appsettings.json
    /// and wwwroot, with its own assembly as the entry assembly that TELLETIX scans.
    /// </summary>
    public class ProgramFixture : WebApplicationFactory<SchoolAdministrationSystem.Program>
    {
        public ProgramFixture()
        {
            var folder = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "009_SchoolAdministrationSystem"))) folder = Path.GetDirectoryName(folder);
            Directory.SetCurrentDirectory(Path.Combine(folder, "009_SchoolAdministrationSystem"));
            Assembly.SetEntryAssembly(typeof(SchoolAdministrationSystem.Program).Assembly);
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseContentRoot(Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// A client signed in under the program's WebApiTokenScheme cookie, as the sign-in service
        /// signs users in (none when user is null), carrying an antiforgery cookie and header
        /// unless told otherwise.
        /// </summary>
        public HttpClient SignedInClient(string user, string role, bool antiforgery = true)
        {
            var principal = new ClaimsPrincipal(new ClaimsIdentity());
            var cookies = "none=";
            if (user != null)
            {
                principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user), new Claim(ClaimTypes.Role, role) }, "WebApiTokenScheme"));
                var cookieOptions = Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get("WebApiTokenScheme");
                cookies = cookieOptions.Cookie.Name + "=" + cookieOptions.TicketDataFormat.Protect(new AuthenticationTicket(principal, "WebApiTokenScheme"));
            }
            var client = CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false });
            if (antiforgery)
            {
                var context = new DefaultHttpContext { RequestServices = Services, User = principal };
                var tokens = Services.GetRequiredService<IAntiforgery>().GetAndStoreTokens(context);
                cookies += "; " + Services.GetRequiredService<IOptions<AntiforgeryOptions>>().Value.Cookie.Name + "=" + tokens.CookieToken;
                client.DefaultRequestHeaders.Add(tokens.HeaderName, tokens.RequestToken);
            }
            client.DefaultRequestHeaders.Add("Cookie", cookies);
            return client;
        }
    }
}
