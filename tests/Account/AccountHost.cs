using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using netDumbster.smtp;
using PelvoNia.Account;
using PelvoNia.Account.AccountService;
using PelvoNia.Web.TELLETIX.Extension;
using Stubs.SqlServer;
using Xunit;

namespace Backend.Tests.Account
{
    /// <summary>The caller's user type.</summary>
    public class Pupil : UserIdentity { }

    /// <summary>
    /// Tests within one collection already run one after another; DisableParallelization also keeps
    /// this collection from running alongside any other. Its tests share a single fixture instance.
    /// </summary>
    [CollectionDefinition(nameof(AccountHost), DisableParallelization = true)]
    public class AccountCollection : ICollectionFixture<AccountHost> { }

    /// <summary>
    /// A host built as a caller builds it: AddTELLETIX and UseTELLETIX from a folder whose
    /// appsettings.json points at the SQL Server stand-in and a netDumbster server.
    /// </summary>
    public sealed class AccountHost : IDisposable
    {
        public readonly SqlServerStandIn Sql = SqlServerStandIn.Start();
        public readonly SimpleSmtpServer Smtp = SimpleSmtpServer.Start();
        public readonly WebApplication App;
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public AccountHost()
        {
            File.WriteAllText(Path.Combine(folder, "appsettings.json"), $$"""
                { "ConnectionStrings": { "ConnectionString": "{{Sql.ConnectionString("AccountDb")}}" },
                  "EmailOption": { "Host": "127.0.0.1", "Port": {{Smtp.Configuration.Port}}, "UserName": "office@school.test", "Password": "x" },
                  "Cookies": { "Name": "SchoolAccount" } }
                """);
            // The current directory and entry assembly are swapped only while the app is built, so
            // anything read from them during setup sees the temporary folder and the test
            // assembly. The finally block restores both even when building throws.
            var (directory, entry) = (Directory.GetCurrentDirectory(), Assembly.GetEntryAssembly());
            try
            {
                Directory.SetCurrentDirectory(folder);
                Assembly.SetEntryAssembly(typeof(AccountHost).Assembly);
                var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = folder });
                builder.WebHost.UseTestServer();
                builder.Services.AddTELLETIX<Pupil>();
                App = builder.Build();
                App.UseTELLETIX<Pupil>();
                App.Run(context => ((Func<HttpContext, Task>)context.Items["job"])(context));
                // This blocks because a constructor cannot await, and Request needs the server
                // already started.
                App.StartAsync().Wait();
            }
            finally
            {
                Directory.SetCurrentDirectory(directory);
                Assembly.SetEntryAssembly(entry);
            }
        }

        /// <summary>Runs the job inside a request the host handles, with that request's IAccountContext.</summary>
        public Task<HttpContext> Request(Func<IAccountContext<Pupil>, HttpContext, Task> job) =>
            App.GetTestServer().SendAsync(c => c.Items["job"] = (Func<HttpContext, Task>)(h => job(h.RequestServices.GetRequiredService<IAccountContext<Pupil>>(), h)));

        /// <summary>
        /// Request yields only the HttpContext, so the job's result is carried out through the
        /// captured local.
        /// </summary>
        public async Task<T> Run<T>(Func<IAccountContext<Pupil>, Task<T>> job)
        {
            T result = default;
            await Request(async (account, _) => result = await job(account));
            return result;
        }

        public Task Run(Func<IAccountContext<Pupil>, Task> job) => Request((account, _) => job(account));

        /// <summary>Registers a pupil (Register(TUser)) named name, mailed at name@school.test.</summary>
        public Task<Pupil> Registered(string name, string remarks = null, DateTime registered = default) =>
            Run(async a =>
            {
                var pupil = new Pupil { UserName = name, Password = Password, Email = name + "@school.test", PhoneNumber = "0100", FirstName = "Cy", LastName = "Pupil", Role = "Pupil", Remarks = remarks, RegisteredDate = registered };
                await a.Register(pupil);
                return pupil;
            });

        public const string Password = "Secret#1";

        /// <summary>The body of the one message with this subject mailed to name@school.test.</summary>
        public string Mailed(string name, string subject) =>
            Smtp.ReceivedEmail.Single(m => m.ToAddresses.Single().Address == name + "@school.test" && m.Subject == subject).MessageParts[0].BodyData;

        /// <summary>
        /// Mailed throws unless exactly one mail matches recipient and subject, so each test needs
        /// its own name and subject pair. The code is the first run of six digits in the body, or
        /// an empty string if there is none.
        /// </summary>
        public string MailedCode(string name, string subject) => Regex.Match(Mailed(name, subject), @"\d{6}").Value;

        public void Dispose()
        {
            // The app is disposed before the SMTP and SQL servers it was configured against, and
            // the folder is removed last.
            App.DisposeAsync().AsTask().Wait();
            Smtp.Dispose();
            Sql.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
