/*
 * Checks how lambda filters over ExprRow are turned into SQL and run against a SqlServerStandIn
 * server. ExpressionFixture creates the table and fills it once per test class with three rows by
 * raw SQL. Each test takes a new context from Open and disposes it, so only the table and its rows
 * are shared. The tests cover nullable and enum comparisons, values read from locals and static
 * members, a filter refused with the local on the left, and an empty result. The last test is a
 * parse that starts a second parse while reading its included object.
 */
using System.Data.SqlClient;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.SQLQuery;
using PelvoNia.EntityFramework.V2;
using Stubs.SqlServer;
using Xunit;
using V3 = PelvoNia.EntityFramework.V3.DbSetExtension;

namespace Backend.Tests.Orm.Expressions
{
    /// <summary>
    /// Plain is 0 and Gold is 1, matching the Kind integers inserted by the fixture.
    /// </summary>
    public enum ExprKind { Plain, Gold }

    /// <summary>A nullable and an enum column: the table is made by hand, and rows are only counted.</summary>
    public class ExprRow
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? Age { get; set; }
        public ExprKind Kind { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>An included object whose Code is loaded when read, here by another query.</summary>
    public class ExprLazy
    {
        public int Id { get; set; }
        public Func<string> Load { get; set; }
        /// <summary>
        /// Load runs on every read, so in the last test the nested parse happens while the outer
        /// parse reads Code.
        /// </summary>
        public string Code => Load();
    }

    public class ExprContext : DbContext
    {
        public ExprContext(DatabaseOptions options) : base(options) { }
        public DbSet<ExprRow> Rows { get; set; }
    }

    public sealed class ExpressionFixture : IDisposable
    {
        readonly SqlServerStandIn server = SqlServerStandIn.Start();

        public ExpressionFixture()
        {
            using var db = Open();
            // The Task is waited on so the table exists before the insert runs.
            db.Database.ExcuteScalar("CREATE TABLE ExprRow (Id INT, Name NVARCHAR(50), Age INT NULL, Kind INT, CreatedAt DATETIME)").Wait();
            // Ages are 30, NULL and 40, only row 1 has Kind 1, and only row 3 is dated in the
            // future.
            db.Database.ExcuteScalar("INSERT INTO ExprRow VALUES (1, 'Ann', 30, 1, '2024-03-01'), (2, 'Bob', NULL, 0, '2024-03-02'), (3, 'Cid', 40, 0, '2999-01-01')").Wait();
        }

        public ExprContext Open() => new(new DatabaseOptions { ConnectionString = server.ConnectionString("OrmExpr") });

        public void Dispose()
        {
            // Empties the SqlClient connection pools before the server is disposed, so no pooled
            // connection to it is kept.
            SqlConnection.ClearAllPools();
            server.Dispose();
        }
    }

    public class ExpressionTests : IClassFixture<ExpressionFixture>
    {
        readonly ExpressionFixture fixture;
        public ExpressionTests(ExpressionFixture fixture) => this.fixture = fixture;

        [Fact]
        public void Filter_ConvertedAndStaticValues()
        {
            using var db = fixture.Open();
            var day = new DateTime(2024, 3, 2);
            // V3.Count returns a decimal; Age 30 matches row 1 only, and the NULL of row 2 does
            // not match.
            Assert.Equal(1m, V3.Count(db.Rows, x => x.Age == 30));
            Assert.Equal(1m, V3.Count(db.Rows, x => x.Kind == ExprKind.Gold));
            // DateTime.Now is read as a value; rows 1 and 2 are earlier and row 3 is not, so the
            // count is 2.
            Assert.Equal(2m, V3.Count(db.Rows, x => x.CreatedAt < DateTime.Now));
            // day.Day is 2, read from a captured local, so only Id 2 matches.
            Assert.Equal(1m, V3.Count(db.Rows, x => x.Id == day.Day));
        }

        [Fact]
        public void Where_NullableEnumLocalOnTheLeft_NoRow()
        {
            using var db = fixture.Open();
            Assert.Equal(1, db.Rows.Count(x => x.Id).Where(x => x.Age == 30).ToObject<ExprRow, int>());
            Assert.Equal(1, db.Rows.Count(x => x.Id).Where(x => x.Kind == ExprKind.Gold).ToObject<ExprRow, int>());
            var name = "Ann";
            // The throw comes from Where itself, before any row is read.
            Assert.Throws<DatabaseException>(() => db.Rows.Where(x => name == x.Name));
            // No row has Id 9, and the result is null rather than an exception.
            Assert.Null(db.Rows.Where(x => x.Id == 9).ToObject<ExprRow, ExprRow>());
        }

        [Fact]
        public void IncludedObject_IsNotSharedWithAnotherParse()
        {
            var other = new ExprLazy { Id = 2, Load = () => "b" };
            var mine = new ExprLazy { Id = 1, Load = () => (string)DbQueryTable.GetQueryTableFromExpression<ExprRow>(x => x.Name == other.Code, other).LeftColumn.Value };
            var table = DbQueryTable.GetQueryTableFromExpression<ExprRow>(x => x.Name == mine.Code && x.Id == mine.Id, mine);
            // The value "b" comes from the nested parse over other. The 1 is mine's Id, not
            // other's 2, so the nested parse did not replace the object the outer parse reads.
            Assert.Equal(("b", 1), ((string)table.LeftColumn.Value, (int)table.RightColumn.Value));
        }
    }
}
