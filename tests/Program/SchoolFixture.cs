using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.EntityFramework;
using SchoolAdministrationSystem.Data;
using Stubs.SqlServer;

namespace Backend.Tests.Program
{
    /// <summary>
    /// The program over its own SQL Server stand-in, started on a free port before the host is
    /// built; each fixture has an empty database.
    /// </summary>
    public class SchoolFixture : ProgramFixture
    {
        public SqlServerStandIn Database { get; } = SqlServerStandIn.Start();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            builder.ConfigureTestServices(services => services.AddTransient(x => new DatabaseOptions { ConnectionString = Database.ConnectionString("School") }));
        }

        /// <summary>
        /// The program's tables, to seed what no screen writes (classes, subjects, teachers).
        /// </summary>
        public SchoolContext Open()
        {
            return SchoolContext.Open(Services.GetRequiredService<DatabaseOptions>());
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing) Database.Dispose();
        }
    }
}
