// Stand-in for the sign-in service, for local runs only: it is not an identity provider and checks
// no password. It signs the given user name and roles in under the program's "WebApiTokenScheme"
// cookie and hands out an antiforgery token. Start it with --contentRoot set to the program's
// folder, so that both read the same appsettings.json (Cookies.Name) and share the default
// data-protection key ring.
using System.Security.Claims;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAuthentication("WebApiTokenScheme")
    .AddCookie("WebApiTokenScheme", options => options.Cookie.Name = builder.Configuration["Cookies:Name"] ?? "TELLETIX_Auth");
builder.Services.AddAntiforgery();
var app = builder.Build();

// GET /signin?user=ada&role=Admin,Teacher sets the sign-in and antiforgery cookies and answers
// the header name and request token to send with each POST.
app.MapGet("/signin", async (HttpContext context, IAntiforgery antiforgery, string user, string role) =>
{
    var claims = new List<Claim> { new Claim(ClaimTypes.Name, user) };
    claims.AddRange((role ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => new Claim(ClaimTypes.Role, r)));
    var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "WebApiTokenScheme"));
    await context.SignInAsync("WebApiTokenScheme", principal);
    context.User = principal;
    var tokens = antiforgery.GetAndStoreTokens(context);
    return Results.Json(new { tokens.HeaderName, tokens.RequestToken });
});
app.Run();
