/*
 * Tests how the ORM creates tables and saves rows against a SqlServerStandIn server. SchemaFixture
 * starts one server per test class and creates every SchemaContext table once in its constructor,
 * and each test opens its own context on that shared database through Open. Some tests call the
 * ORM's internal type-mapping and foreign-key-reading helpers by reflection. The last test hands
 * the context another provider's connection object and then a server that is not listening, and
 * expects the failures to reach the caller.
 */
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Query;
using PelvoNia.EntityFramework.Store;
using PelvoNia.EntityFramework.V3;
using Stubs.SqlServer;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace Backend.Tests.Orm.Schema
{
    /// <summary>
    /// Entity for the column-type check: a caller-supplied int primary key plus a double and a
    /// TimeSpan column that must read back unchanged.
    /// </summary>
    public class SchemaMeasure
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int MeasureId { get; set; }
        public double Reading { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class SchemaTicket
    {
        /// <summary>
        /// The test adds tickets without setting TicketId and expects the database to number them 1
        /// and 2, so only that test may add tickets.
        /// </summary>
        [Key(Name = KeyName.Identity, Type = KeyType.Int)] public int TicketId { get; set; }
        public string Note { get; set; }
    }

    // The key's column type comes from the property.
    public class SchemaBadge
    {
        /// <summary>
        /// The badges test never sets BadgeId, yet expects two distinct non-empty Guids in the
        /// table, so the database fills this key.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.Property)] public Guid BadgeId { get; set; }
        public string Holder { get; set; }
    }

    public class SchemaTeam
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int HomeId { get; set; }
        /// <summary>
        /// AwayId carries a unique key alongside the primary key on HomeId.
        /// </summary>
        [Key(Name = KeyName.Unique, Type = KeyType.Int)] public int AwayId { get; set; }
    }

    // Two foreign keys to one table.
    public class SchemaMatch
    {
        /// <summary>
        /// Both foreign keys reference SchemaTeam, so the generated constraint names must differ by
        /// column for the CREATE TABLE to be valid.
        /// </summary>
        [Key(Name = KeyName.Foreign, ReferenceType = typeof(SchemaTeam))] public int HomeId { get; set; }
        [Key(Name = KeyName.Foreign, ReferenceType = typeof(SchemaTeam))] public int AwayId { get; set; }
    }

    public class SchemaContext : DbContext
    {
        public SchemaContext(DatabaseOptions options) : base(options) { }
        public DbSet<SchemaMeasure> Measures { get; set; }
        public DbSet<SchemaTicket> Tickets { get; set; }
        public DbSet<SchemaBadge> Badges { get; set; }
        public DbSet<SchemaTeam> Teams { get; set; }
        public DbSet<SchemaMatch> Matches { get; set; }
    }

    public sealed class SchemaFixture : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the server is up before
        /// EnsureCreateTable connects.
        /// </summary>
        public readonly SqlServerStandIn Server = SqlServerStandIn.Start();
        public string ConnectionString => Server.ConnectionString("OrmSchema");

        public SchemaFixture()
        {
            using var db = new SchemaContext(new DatabaseOptions { ConnectionString = ConnectionString });
            // Tables are created once per test class and rows persist between its tests, so each
            // test uses its own key values (MeasureId 1, 7 and 8).
            db.EnsureCreateTable();
        }

        public void Dispose() => Server.Dispose();
    }

    [Collection("StoreDsl")] // it sets ExecuteStore.IsExecuted too
    public class SchemaAndSaveTests : IClassFixture<SchemaFixture>
    {
        readonly SchemaFixture fixture;
        public SchemaAndSaveTests(SchemaFixture fixture) => this.fixture = fixture;
        /// <summary>
        /// Each call returns a new context on the shared database, and the caller disposes it.
        /// </summary>
        SchemaContext Open() => new SchemaContext(new DatabaseOptions { ConnectionString = fixture.ConnectionString });

        [Fact]
        public void ColumnTypes_KeepDoublesDurationsAndGuidKeys()
        {
            using var db = Open();
            db.Measures.Add(new SchemaMeasure { MeasureId = 1, Reading = 0.1, Duration = new TimeSpan(1, 2, 3) });
            // Reading back the row just added shows the value 0.1 survives the round trip exactly,
            // as FLOAT storage allows.
            var measure = db.Measures.FirstOrDefault(x => x.MeasureId == 1);
            Assert.Equal(0.1, measure.Reading);
            Assert.Equal(new TimeSpan(1, 2, 3), measure.Duration);
            var helper = typeof(DbContext).Assembly.GetType("PelvoNia.EntityFramework.Helpers.DbTypeHelper").GetMethod("GetDbTypeString", new[] { typeof(Type) });
            // The internal helper is static, hence the null target. It must map double to FLOAT
            // and TimeSpan to TIME.
            Assert.Equal(new object[] { "FLOAT", "TIME" }, new[] { typeof(double), typeof(TimeSpan) }.Select(x => helper.Invoke(null, new object[] { x })));

            // Each badge's key is drawn by the database.
            db.Badges.Add(new SchemaBadge { Holder = "Ann" });
            db.Badges.Add(new SchemaBadge { Holder = "Bob" });
            // The keys come back as text and are parsed, so a malformed value would throw here.
            var keys = db.Database.ExecuteReaderToObject<string>("SELECT BadgeId FROM SchemaBadge").Select(Guid.Parse).ToList();
            Assert.Equal(2, keys.Distinct().Count());
            Assert.DoesNotContain(Guid.Empty, keys);
        }

        [Fact]
        public void IdentityColumn_TakesTheHiddenKeysPlace_ForeignKeysNamedApart()
        {
            using var db = Open();
            db.Tickets.Add(new SchemaTicket { Note = "a" });
            db.Tickets.Add(new SchemaTicket { Note = "b" });
            // Identity numbering starts at 1 and steps by 1. The values are sorted because the
            // read order is not fixed.
            Assert.Equal(new[] { 1, 2 }, db.Tickets.ToIEnumerable().Select(x => x.TicketId).OrderBy(x => x));

            // Builds the CREATE TABLE text for SchemaMatch without running it.
            var sql = new DbQuery(EntityConnection.Switch(typeof(SchemaMatch), new SchemaMatch(), SwitchType.Create)).CreateTableSQL();
            // Constraint names follow FK_table_referencedTable_column_referencedColumn, so the
            // column part keeps the two keys apart.
            Assert.Contains("CONSTRAINT FK_SchemaMatch_SchemaTeam_HomeId_HomeId FOREIGN KEY", sql);
            Assert.Contains("CONSTRAINT FK_SchemaMatch_SchemaTeam_AwayId_AwayId FOREIGN KEY", sql);
            db.Teams.Add(new SchemaTeam { HomeId = 1, AwayId = 2 });
            db.Matches.Add(new SchemaMatch { HomeId = 1, AwayId = 2 });
            // The first match has team values that exist. This one has an AwayId with no team, so
            // the constraint rejects it and the error surfaces from Add.
            Assert.ThrowsAny<Exception>(() => db.Matches.Add(new SchemaMatch { HomeId = 1, AwayId = 9 }));
        }

        [Fact]
        public void ForeignKeyNames_ReadWithUnderscoresAndOtherFormsPassedOver()
        {
            var read = typeof(DbContext).Assembly.GetType("PelvoNia.EntityFramework.ForeignKeyHelper").GetMethod("GetForeignKeys")
                .Invoke(null, new object[] { "Order_Line", new SchemaConnection("FK_Order_Line_Stock_Item_ItemId_ItemId", "FK_Order_Line_Stock") });
            // Table names contain underscores, yet "Stock_Item" is read as the referenced table.
            // The short name "FK_Order_Line_Stock" has no column parts and yields no tuple.
            Assert.Equal(new[] { ("ItemId", "Stock_Item", "ItemId") }, (IEnumerable<(string, string, string)>)read);
        }

        [Fact]
        public async Task AnotherProvidersConnection_IsUsed_AndFailuresReachTheCaller()
        {
            using var other = new SchemaContext(new DatabaseOptions { Connection = new Microsoft.Data.SqlClient.SqlConnection(fixture.ConnectionString) });
            // DB_NAME returns the database of the connection that was handed in, which shows the
            // context used it.
            Assert.Equal("OrmSchema", await other.Database.ExcuteScalar("SELECT DB_NAME()"));

            // A duplicate row is already there; a lost server is an error.
            using var db = Open();
            db.Measures.Add(new SchemaMeasure { MeasureId = 7 });
            // AddIfExist finds key 7 already stored and adds nothing, so the count, returned as a
            // decimal, stays 1.
            db.Measures.AddIfExist(new SchemaMeasure { MeasureId = 7 });
            Assert.Equal(1m, db.Measures.Count(x => x.MeasureId == 7));

            // Binding to port 0 lets the OS pick a free port. Stopping the listener leaves nothing
            // there, so connecting fails fast, and Connect Timeout=1 bounds the wait.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            using var lost = new SchemaContext(new DatabaseOptions { ConnectionString = $"Server=127.0.0.1,{port};Database=OrmSchema;User Id=sa;Password=x;Encrypt=False;Connect Timeout=1" });
            Assert.ThrowsAny<Exception>(() => lost.Measures.AddIfExist(new SchemaMeasure { MeasureId = 8 }));
            // SaveChanges is also tried in creation mode. The finally block restores the shared
            // static so other tests in the collection see its earlier value.
            bool was = ExecuteStore.IsExecuted;
            ExecuteStore.IsExecuted = true;
            try { await Assert.ThrowsAnyAsync<Exception>(() => lost.SaveChanges()); }
            finally { ExecuteStore.IsExecuted = was; }
        }

        /// <summary>Answers the schema query for foreign keys with the given constraint names.</summary>
        sealed class SchemaConnection(params string[] names) : DbConnection
        {
            /// <summary>
            /// Ignores the collection name and restrictions and returns one constraint row per
            /// given name, enough for the foreign-key reader.
            /// </summary>
            public override DataTable GetSchema(string collectionName, string[] restrictionValues)
            {
                var table = new DataTable();
                foreach (var column in new[] { "CONSTRAINT_CATALOG", "CONSTRAINT_SCHEMA", "CONSTRAINT_NAME" }) table.Columns.Add(column);
                foreach (var name in names) table.Rows.Add("db", "dbo", name);
                return table;
            }
            public override string ConnectionString { get; set; } = "";
            public override string Database => "";
            public override string DataSource => "";
            public override string ServerVersion => "";
            /// <summary>
            /// Reports itself as already open, so callers have no reason to call Open.
            /// </summary>
            public override ConnectionState State => ConnectionState.Open;
            public override void ChangeDatabase(string databaseName) { }
            public override void Close() { }
            public override void Open() { }
            /// <summary>
            /// Only the schema query is answered. Any command or transaction throws.
            /// </summary>
            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
            protected override DbCommand CreateDbCommand() => throw new NotSupportedException();
        }
    }
}
