/*
 * Drives the account service end to end through the shared AccountHost, covering table creation,
 * registration, sign-in and sign-out, codes, password changes, lookups, updates, deletes and
 * paging. All tests use one database and mailbox that keep earlier data, so each test gives its
 * users a distinct name prefix and, where it queries by condition, its own Remarks marker. Each
 * host.Run or host.Request call is a separate request, so persisted effects are asserted in a
 * later call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.Account;
using PelvoNia.Account.AccountModels;
using PelvoNia.Account.AccountService;
using Xunit;
using static Backend.Tests.Account.AccountHost;

namespace Backend.Tests.Account
{
    [Collection(nameof(AccountHost))]
    public class AccountTests(AccountHost host)
    {
        /// <summary>
        /// Counts tables whose names begin with AspNet. The count is aliased Value because EF
        /// Core's SqlQueryRaw for a scalar type reads a column of that name.
        /// </summary>
        private static int AccountTables(ApplicationContext<Pupil> context) =>
            context.Database.SqlQueryRaw<int>("SELECT COUNT(*) AS [Value] FROM sys.tables WHERE name LIKE 'AspNet%'").AsEnumerable().Single();

        [Fact]
        public async Task CreateAccountTablesCreatesTheIdentityTables()
        {
            // UseTELLETIX created them in the host's empty database.
            await host.Request((_, http) =>
            {
                // Seven is the table count of the standard Identity schema with roles.
                Assert.Equal(7, AccountTables(http.RequestServices.GetRequiredService<ApplicationContext<Pupil>>()));
                return Task.CompletedTask;
            });

            // A database that already holds other tables gets them too.
            using var school = new ApplicationContext<Pupil>(new DbContextOptionsBuilder<ApplicationContext<Pupil>>().UseSqlServer(host.Sql.ConnectionString("SchoolDb")).Options);
            // SchoolDb is a second database, given an unrelated table first so that
            // CreateAccountTables runs on a database that is not empty. Classes does not match
            // AspNet%, so the count stays seven.
            school.Database.ExecuteSqlRaw("CREATE TABLE Classes (Id int PRIMARY KEY)");
            school.CreateAccountTables();
            Assert.Equal(7, AccountTables(school));
        }

        [Fact]
        public async Task RegisterCreatesTheUserInItsRoleAndMailsACodeWhenAsked()
        {
            var register = new Register { UserName = "reg.ada", Password = Password, Email = "reg.ada@school.test", PhoneNumber = "0101" };
            // The DTO overload with role, subject and template mails a code. The Pupil overload,
            // carrying its role on the object, gets no template, and the check after the request
            // confirms nothing was mailed to reg.bob.
            await host.Run(a => a.Register(register, "Teacher", "Your code", "<p>{code}</p>"));
            await host.Run(a => a.Register(new Pupil { UserName = "reg.bob", Password = Password, Email = "reg.bob@school.test", PhoneNumber = "0102", Role = "Teacher" }));

            await host.Request(async (a, http) =>
            {
                var users = http.RequestServices.GetRequiredService<UserManager<Pupil>>();
                var ada = await a.GetUser("reg.ada");
                Assert.Equal(new[] { "Teacher" }, await users.GetRolesAsync(ada));
                Assert.Equal(new[] { "Teacher" }, await users.GetRolesAsync(await a.GetUser("reg.bob")));
                Assert.True(await a.VerifyCode(new VerificationCode { Id = ada.Id, Code = host.MailedCode("reg.ada", "Your code") }));
            });
            Assert.DoesNotContain(host.Smtp.ReceivedEmail, m => m.ToAddresses.Single().Address == "reg.bob@school.test");
            // Registering the same user again fails. ThrowsAsync<Exception> requires exactly the
            // type Exception, not a subclass, and the message must name the user.
            var taken = await Assert.ThrowsAsync<Exception>(() => host.Run(a => a.Register(register, "Teacher")));
            Assert.Contains("reg.ada", taken.Message);
        }

        [Fact]
        public async Task TheUserTableKeepsNoPlainPassword()
        {
            await host.Registered("plain.pat");

            using var connection = new System.Data.SqlClient.SqlConnection(host.Sql.ConnectionString("AccountDb"));
            connection.Open();
            using var reader = new System.Data.SqlClient.SqlCommand("SELECT * FROM AspNetUsers", connection).ExecuteReader();
            Assert.Contains("PasswordHash", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
            // The columns are read through plain SqlClient, not EF, so the stored column names are
            // what is checked. DoesNotContain compares whole names, so PasswordHash does not trip
            // it; only a column named exactly Password would.
            Assert.DoesNotContain("Password", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
        }

        /// <summary>
        /// Captures the SignInResult from inside the request, requires success and returns that
        /// response's Set-Cookie header. Callers expect the header to begin with SchoolAccount=,
        /// the cookie name set in the host's appsettings.json.
        /// </summary>
        private async Task<string> SignIn(Func<IAccountContext<Pupil>, Task<SignInResult>> login)
        {
            SignInResult result = null;
            var http = await host.Request(async (a, _) => result = await login(a));
            Assert.True(result.Succeeded);
            return http.Response.Headers.SetCookie.ToString();
        }

        [Fact]
        public async Task LoginSignsInByNameIdOrEmailAndLogoutSignsOut()
        {
            var amy = await host.Registered("login.amy");

            Assert.StartsWith("SchoolAccount=", await SignIn(a => a.Login("login.amy", Password, false)));
            Assert.StartsWith("SchoolAccount=", await SignIn(a => a.Login(new Login { UserName = "login.amy", Password = Password })));
            Assert.StartsWith("SchoolAccount=", await SignIn(a => a.Login(new IDLogin { UserId = amy.Id, Password = Password })));
            Assert.StartsWith("SchoolAccount=", await SignIn(a => a.Login(new EmailLogin { Email = "login.amy@school.test", Password = Password })));
            // Failures surface as a plain Exception whose message tells a wrong password apart
            // from an unknown user.
            var wrong = await Assert.ThrowsAsync<Exception>(() => host.Run(a => a.Login("login.amy", "Wrong#1", false)));
            Assert.Contains("password is incorrect", wrong.Message);
            var unknown = await Assert.ThrowsAsync<Exception>(() => host.Run(a => a.Login(new EmailLogin { Email = "nobody@school.test", Password = Password })));
            Assert.Contains("can not be found", unknown.Message);

            var logout = await host.Request((a, _) => a.Logout());
            // Sign-out answers with an empty cookie already expired at the Unix epoch, which makes
            // the client drop it.
            Assert.Contains("SchoolAccount=; expires=Thu, 01 Jan 1970", logout.Response.Headers.SetCookie.ToString());
        }

        [Fact]
        public async Task CodesAreIssuedMailedAndVerifyTheAccount()
        {
            var cy = await host.Registered("code.cy");
            VerificationCode Code(string code) => new() { Id = cy.Id, Code = code };

            await host.Run(async a =>
            {
                // Each GetCode variant returns a tuple whose first item is the code; codes fetched
                // by name, by id and by email all verify.
                Assert.True(await a.VerifyCode(Code((await a.GetCode("code.cy")).Item1)));
                Assert.True(await a.VerifyCode(Code((await a.GetCodeById(cy.Id)).Item1)));
                Assert.True(await a.VerifyCode(Code((await a.GetCodeByEmail("code.cy@school.test")).Item1)));
                // A wrong code gives false here, whereas VerifyAccount with the same code throws.
                Assert.False(await a.VerifyCode(Code("abc")));

                Assert.True(a.SendCode("code.cy", "By name", "<p>{code}</p>"));
                Assert.True(await a.VerifyCode(Code(host.MailedCode("code.cy", "By name"))));
                Assert.True(a.SendCodeByEmail("code.cy@school.test", "By email", "<p>{UserName}: {Code} for {TimeSpan}</p>"));
                // This template uses other placeholders. The whole body must match: {UserName} as
                // the pupil's first and last names, {Code} as six digits and {TimeSpan} as
                // 00:15:00.
                Assert.Matches(@"^<p>Cy Pupil: \d{6} for 00:15:00</p>$", host.Mailed("code.cy", "By email"));

                // Until VerifyAccount succeeds the state is Exist; the next request then sees
                // Verify.
                Assert.Equal(User.Exist, (await a.VerifyUser("code.cy")).Item1);
                await Assert.ThrowsAsync<Exception>(() => a.VerifyAccount(Code("abc")));
                Assert.True(await a.VerifyAccount(Code(host.MailedCode("code.cy", "By email"))));
            });
            await host.Run(async a =>
            {
                var (state, user) = await a.VerifyUser("code.cy");
                Assert.Equal((User.Verify, cy.Id), (state, user.Id));
                Assert.Equal(User.Verify, (await a.VerifyUserById(cy.Id)).Item1);
                Assert.Equal((User.NotExist, null), await a.VerifyUserById("nobody"));
            });
        }

        [Fact]
        public async Task PasswordsChangeWithACodeOrTheOldPassword()
        {
            // The stamp is read from the object Register filled in, for comparison after the
            // reset.
            var stamp = (await host.Registered("pass.dee")).SecurityStamp;

            await host.Run(async a =>
            {
                Assert.True(await a.VerifyPassword("pass.dee", Password));
                await Assert.ThrowsAsync<Exception>(() => a.ChangePassword("pass.dee", Password, "weak"));
                Assert.False(await a.VerifyPassword("pass.dee", "Wrong#1"));

                Assert.True(await a.ResetPassword(new ResetPassword { EmailAddress = "pass.dee@school.test" }, "Reset", "<p>{Code}</p>"));
                await a.ChangePassword(new ChangePassword { EmailAddress = "pass.dee@school.test", Code = host.MailedCode("pass.dee", "Reset"), Password = "Second#2" });
                Assert.True(await a.VerifyPassword("pass.dee", "Second#2"));
                // Changing the password through the mailed reset code also changes the security
                // stamp.
                Assert.NotEqual(stamp, (await a.GetUser("pass.dee")).SecurityStamp);

                var dee = await a.GetUser("pass.dee");
                await Assert.ThrowsAsync<Exception>(() => a.ChangePassword(dee, new ChangePassword { Code = "abc", Password = "Third#3" }));
                // A fresh valid code does not make an empty password acceptable; each attempt
                // fetches its own code.
                await Assert.ThrowsAsync<Exception>(async () => await a.ChangePassword(dee, new ChangePassword { Code = (await a.GetCode(dee)).Item1, Password = "" }));
                await a.ChangePassword(dee, new ChangePassword { Code = (await a.GetCode(dee)).Item1, Password = "Third#3" });

                // Second#2 has already been replaced by Third#3, so changing from it throws.
                await Assert.ThrowsAsync<Exception>(() => a.ChangePassword("pass.dee", "Second#2", "Fourth#4"));
                await a.ChangePassword("pass.dee", "Third#3", "Fourth#4");
            });
            Assert.True(await host.Run(a => a.VerifyPassword("pass.dee", "Fourth#4")));
        }

        [Fact]
        public async Task UsersAreFoundUpdatedDetachedAndDeleted()
        {
            var marker = "found";
            // The shared Remarks marker limits the predicate queries to these two users, and ann
            // is registered before ben.
            var ann = await host.Registered("find.ann", remarks: marker, registered: new DateTime(2021, 1, 1));
            await host.Registered("find.ben", remarks: marker, registered: new DateTime(2021, 2, 1));

            await host.Run(async a =>
            {
                Assert.Equal("find.ann", (await a.GetUserById(ann.Id)).UserName);
                Assert.Equal("find.ann", (await a.GetUserByEmail("find.ann@school.test")).UserName);
                // Both users match, and the test expects the later registration, find.ben, both
                // here and from the one-user GetAllUsers.
                Assert.Equal("find.ben", (await a.GetUser(x => x.Remarks == marker)).UserName);
                Assert.Equal(new[] { "find.ann", "find.ben" }, (await a.SearchBy(x => x.Remarks == marker)).Select(u => u.UserName).Order());
                Assert.Equal(new[] { "find.ben" }, (await a.GetAllUsers(1, x => x.Remarks == marker)).Select(u => u.UserName));
                Assert.Contains(await a.GetAllUsers(), u => u.UserName == "find.ann");
                Assert.Equal(ann.Id, (await a.FirstOrDefault(x => x.Email == "find.ann@school.test")).Id);

                var loaded = await a.GetUser("find.ann");
                loaded.LastName = "Unsaved";
                // The edited entity goes to ChangeState unsaved, and the following GetUser must
                // still see the stored LastName, Pupil.
                Assert.True(a.ChangeState(loaded));
                var fresh = await a.GetUser("find.ann");
                Assert.Equal("Pupil", fresh.LastName);

                fresh.LastName = "Saved";
                Assert.True(await a.Update(fresh));
                Assert.True(await a.Delete("find.ben"));
            });
            await host.Run(async a =>
            {
                // The update and the deletion are checked in a new request; ann is then deleted by
                // entity and is gone by id too.
                Assert.Equal("Saved", (await a.GetUser("find.ann")).LastName);
                Assert.Null(await a.GetUser("find.ben"));
                Assert.True(await a.Delete(await a.GetUser("find.ann")));
                Assert.Null(await a.GetUserById(ann.Id));
            });
        }

        [Fact]
        public async Task PagesCountAndListUsersInRegistrationOrder()
        {
            var marker = "paged";
            await host.Registered("page.zero", registered: new DateTime(2020, 1, 1));
            // page.zero has no marker and the earliest date, so the filtered queries skip it.
            // page.1 to page.3 get consecutive later dates.
            for (int i = 1; i <= 3; i++) await host.Registered("page." + i, remarks: marker, registered: new DateTime(2020, 1, 1 + i));

            await host.Run(a =>
            {
                Assert.Equal(3, a.TotalCount(x => x.Remarks == marker));
                // Three matches at two per page give pages 1 and 2: page 1 holds page.1 and
                // page.2, and page 2 holds page.3, in registration order.
                Assert.Equal(new[] { 1, 2 }, a.Pagination(2, x => x.Remarks == marker));
                Assert.Equal(new[] { "page.1", "page.2" }, a.GetByPage(2, 1, x => x.Remarks == marker).Select(u => u.UserName));
                Assert.Equal(new[] { "page.3" }, a.GetByPage(2, 2, x => x.Remarks == marker).Select(u => u.UserName));

                // Unfiltered counts include every user left by other tests, so the expectations
                // derive from the total. One user per page gives pages 1 to total, a page of total
                // size returns everyone in registration-date order, and page 2 of size 1 is the
                // second of them.
                var total = (int)a.TotalCount();
                Assert.Equal(Enumerable.Range(1, total), a.Pagination(1));
                var all = a.GetByPage(total, 1).ToList();
                Assert.Equal(total, all.Count);
                Assert.Equal(all.OrderBy(u => u.RegisteredDate).Select(u => u.Id), all.Select(u => u.Id));
                Assert.Equal(all[1].Id, a.GetByPage(1, 2).Single().Id);
                return Task.CompletedTask;
            });
        }
    }
}
