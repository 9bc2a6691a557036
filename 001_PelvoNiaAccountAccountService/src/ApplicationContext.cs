using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Engine;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq;

namespace PelvoNia.Account
{
    /// <summary>
    /// Identity store on SQL Server. dbEngine runs raw SQL against the same connection string
    /// that the context was configured with.
    /// </summary>
    public class ApplicationContext<TUser> : IdentityDbContext<TUser> where TUser : UserIdentity
    {
        public DbEngine dbEngine { get; }

        public ApplicationContext(DbContextOptions<ApplicationContext<TUser>> options) : base(options)
        {
            dbEngine = new DbEngine(new DatabaseOptions
            {
                ConnectionString = RelationalOptionsExtension.Extract(options).ConnectionString
            });
        }

        /// <summary>
        /// Creates the database and the Identity tables. EnsureCreated does nothing on a database
        /// that already holds tables, so there the tables are created when AspNetUsers is missing.
        /// </summary>
        public void CreateAccountTables()
        {
            if (!Database.EnsureCreated() && Database.SqlQueryRaw<int>(
                    "SELECT COUNT(*) AS [Value] FROM sys.tables WHERE name = 'AspNetUsers'").AsEnumerable().Single() == 0)
            {
                Database.GetService<IRelationalDatabaseCreator>().CreateTables();
            }
        }
    }
}
