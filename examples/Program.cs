// Short uses of the libraries that the program does not show, run against the stand-ins on
// 127.0.0.1: the SQL Server stand-in on 14330 and the SMTP stand-in on 2525 (examples/run.sh
// starts both, runs this and stops them).
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using PelvoNia.Account;
using PelvoNia.Account.AccountService;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.V3;
using PelvoNia.Mail;
using PelvoNia.Web.Security;
using PelvoNia.Web.TELLETIX.Authorization;
using PelvoNia.Web.TELLETIX.Extension;
using PelvoNia.Web.TELLETIX.Utilities;

// The same settings that examples/appsettings.json gives AddTELLETIX below.
var connectionString = "Server=127.0.0.1,14330;Database=Examples;User Id=sa;Password=stand-in;Encrypt=False";

// 002 EntityFramework: a table from a context's DbSet, a row added, then queried.
using (var db = new ExampleContext(new DatabaseOptions { ConnectionString = connectionString }))
{
    db.EnsureCreateTable();
    db.Pupils.Add(new Pupil { PupilId = Random.Shared.Next(), Name = "Ada", Grade = 5 });
    Console.WriteLine($"002 EntityFramework: {db.Pupils.Count()} pupil(s), Ada in grade {db.Pupils.FirstOrDefault(x => x.Name == "Ada").Grade}");
}

// 003 Mail: a plain-text message to the SMTP server.
new Email(new EmailOptions { Host = "127.0.0.1", Port = 2525, UserName = "office@school.test" })
    .Send("parent@school.test", "Term dates", "Term starts on Monday.");
Console.WriteLine("003 Mail: sent to parent@school.test");

// 001 Account (with 005's AddTELLETIX and 006's identity mode): a user registered in a role.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddTELLETIX<UserIdentity>();
var app = builder.Build();
app.UseTELLETIX<UserIdentity>();
using (var scope = app.Services.CreateScope())
{
    var accounts = scope.ServiceProvider.GetRequiredService<IAccountContext<UserIdentity>>();
    var name = "teacher" + Random.Shared.Next(1000);
    await accounts.Register(new UserIdentity { UserName = name, Email = name + "@school.test", Password = "Secret#1", Role = "Teacher" });
    Console.WriteLine($"001 Account: {name} registered, password verifies: {await accounts.VerifyPassword(name, "Secret#1")}");
}

// 005 Web.TELLETIX utilities: an HTML fragment edited in memory.
var html = HtmlDocument.CreateFromHtmlContent("<div><p id='greeting'>Hello</p></div>", true);
html.ReplaceContentById("greeting", "Welcome back");
Console.WriteLine("005 HtmlDocument: " + html.HtmlString);

// 007 Authorization: the handler checks the endpoint's roles for the user.
var context = new DefaultHttpContext();
context.SetEndpoint(new Endpoint(null, new EndpointMetadataCollection(new DefaultAuthorize { Roles = "Teacher" }), "grades"));
var teacher = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Role, "Teacher") }, "example"));
var evaluation = new AuthorizationHandlerContext(new[] { new DefaultAuthorizationRequirement() }, teacher, context);
await new DefaultAuthorizationHandler().HandleAsync(evaluation);
Console.WriteLine("007 Authorization: a teacher may open the grades endpoint: " + evaluation.HasSucceeded);

// 008 Security: a round trip through encryption, and a signature.
var security = new SecurityUtilities("school-secret", "school-signature");
Console.WriteLine("008 Security: " + security.Decrypt(security.Encrypt("report card")) + ", signature " + security.Signature(new { Pupil = "Ada" })[..12]);

public class Pupil
{
    [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int PupilId { get; set; }
    public string Name { get; set; }
    public int Grade { get; set; }
}

public class ExampleContext : DbContext
{
    public ExampleContext(DatabaseOptions options) : base(options) { }
    public DbSet<Pupil> Pupils { get; set; }
}
