/*
 * Integration tests for the rest of the ORM surface against one SqlServerStandIn server. They
 * cover filters, aggregates, ordering, copying rows to another table, joins, and column changes.
 * They also cover raw engine calls, the store DSL that sends procedures and functions, validation
 * and tag helpers, connection strings, engine switching, database creation and the authorization
 * entry context. RemainingFixture creates the player, archive and team tables once and seeds four
 * players and two teams. The read tests expect that data unchanged, so tests that write use other
 * tables or databases, apart from the copy into the archive. ObjectType and Columns check results
 * through plain SqlConnection queries outside the ORM, and the store test sets
 * ExecuteStore.IsExecuted back to false in finally.
 */
using System.Data.SqlClient;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Models;
using PelvoNia.EntityFramework.Store;
using PelvoNia.EntityFramework.V2;
using PelvoNia.Web.TELLETIX.Authentication.Access;
using Stubs.SqlServer;
using Xunit;

namespace Backend.Tests.Orm.Remaining
{
    /// <summary>One stand-in and database for the class; players and teams are added once and only read.</summary>
    public sealed class RemainingFixture : IDisposable
    {
        public readonly SqlServerStandIn Server = SqlServerStandIn.Start();
        /// <summary>
        /// Each read yields the connection string for the OrmRemaining database on the same server.
        /// </summary>
        public string ConnectionString => Server.ConnectionString("OrmRemaining");

        public RemainingFixture()
        {
            using var db = Open();
            // Create builds each table from the type of the empty instance passed.
            db.Players.Create(new RemPlayer());
            db.Archive.Create(new RemPlayerArchive());
            db.Teams.Create(new RemTeam());
            var names = new[] { "Cid", "Bob", "Ann", "Dee" };
            var teams = new[] { "Red", "Red", "Blue", "Green" };
            // Player i+1 gets names[i], teams[i] and score 10*(i+1). Ids 1 and 2 are Red with 10
            // and 20, id 3 is Blue with 30, and id 4 is Green with 40.
            for (int i = 0; i < 4; i++)
                db.Players.Add(new RemPlayer { PlayerId = i + 1, Name = names[i], Team = teams[i], Score = 10 * (i + 1) });
            // No team row is added for Green, so an inner join leaves player 4 out.
            db.Teams.Add(new RemTeam { Team = "Red", City = "Paris" });
            db.Teams.Add(new RemTeam { Team = "Blue", City = "Rome" });
        }

        public RemainingContext Open() => new(new DatabaseOptions { ConnectionString = ConnectionString });

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            Server.Dispose();
        }
    }

    public class RemStoreContext : DbContext
    {
        public RemStoreContext(DatabaseOptions options) : base(options) { }
        public DbSet<RemStock> Stock { get; set; }
    }

    public class RemainingJobsTests : IClassFixture<RemainingFixture>
    {
        readonly RemainingFixture fixture;
        public RemainingJobsTests(RemainingFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Sorted so the assertions do not depend on the order rows come back in.
        /// </summary>
        static int[] Ids(IEnumerable<RemPlayer> players) => players.Select(p => p.PlayerId).OrderBy(i => i).ToArray();

        /// <summary>sys.objects' type for a name, through a plain connection; waits a little for fire-and-forget senders.</summary>
        string ObjectType(string name)
        {
            // Up to 50 attempts, with a 100 ms sleep after each miss, about five seconds in all.
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
            {
                using var connection = new SqlConnection(fixture.ConnectionString);
                connection.Open();
                using var command = new SqlCommand("SELECT name, type FROM sys.objects WHERE name = @n", connection);
                command.Parameters.AddWithValue("@n", name);
                using var reader = command.ExecuteReader();
                // sys.objects.type is a two-character fixed-width column, so a procedure reads as
                // "P " until trimmed.
                if (reader.Read()) return reader.GetString(1).Trim();
            }
            // Null after every attempt misses makes the caller's Assert.Equal report the missing
            // object.
            return null;
        }

        string[] Columns(string table)
        {
            using var connection = new SqlConnection(fixture.ConnectionString);
            connection.Open();
            // SELECT * gives the table's column names from the reader's schema even when the table
            // holds no rows.
            using var reader = new SqlCommand("SELECT * FROM " + table, connection).ExecuteReader();
            return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
        }

        [Fact]
        public void Filters_Where_WhereMultiple_Between_Contains()
        {
            using var db = fixture.Open();
            // Scores above 20 are 30 and 40, so the result is ids 3 and 4.
            Assert.Equal(new[] { 3, 4 }, Ids(db.Players.Where(x => x.Score > 20).ToIEnumerable()));
            Assert.Equal(new[] { 2 }, Ids(db.Players.Where(x => x.Team == "Red" && x.Score > 15).ToIEnumerable()));
            // Both expressions must hold: Red with a score below 15 is only id 1.
            Assert.Equal(new[] { 1 }, Ids(db.Players.WhereMultiple(x => x.Team == "Red", x => x.Score < 15).ToIEnumerable()));
            // Scores 20 and 30 lie between 15 and 35, so ids 2 and 3; the extra filter on the next
            // line keeps only the Red one.
            Assert.Equal(new[] { 2, 3 }, Ids(db.Players.Between(x => x.Score, 15, 35).ToIEnumerable()));
            Assert.Equal(new[] { 2 }, Ids(db.Players.Between(x => x.Score, 15, 35, x => x.Team == "Red").ToIEnumerable()));
            // The equality is read as a containment test; only player 2's name holds that letter,
            // in lower case.
            Assert.Equal(new[] { 2 }, Ids(db.Players.Contains(x => x.Name == "O").ToIEnumerable()));
        }

        [Fact]
        public void Where_RefusedExpressionReachesTheCaller()
        {
            using var db = fixture.Open();
            // StartsWith is a method call, which Where refuses as the filter is built; the test
            // checks the start of the message.
            var refused = Assert.Throws<DatabaseException>(() => db.Players.Where(x => x.Name.StartsWith("A")));
            Assert.StartsWith("the expression does not support method call", refused.Message);
        }

        [Fact]
        public void Aggregates_Count_Max_Min_Avg_Sum()
        {
            using var db = fixture.Open();
            // There are four players, and the next line's Red filter leaves two.
            Assert.Equal(4, db.Players.Count(x => x.PlayerId).ToObject<RemPlayer, int>());
            Assert.Equal(2, db.Players.Count(x => x.PlayerId).Where(x => x.Team == "Red").ToObject<RemPlayer, int>());
            Assert.Equal(40, db.Players.Max(x => x.Score).ToObject<RemPlayer, int>());
            Assert.Equal(10, db.Players.Min(x => x.Score).ToObject<RemPlayer, int>());
            // The average of 10, 20, 30 and 40 is 25, read as a double; the sum below is 100.
            Assert.Equal(25d, db.Players.Avg(x => x.Score).ToObject<RemPlayer, double>());
            Assert.Equal(100, db.Players.Sum(x => x.Score).ToObject<RemPlayer, int>());
        }

        [Fact]
        public void OrderingTake_AndMaterialisers()
        {
            using var db = fixture.Open();
            // Highest scores come first, 40 then 30, so ids 4 and 3.
            Assert.Equal(new[] { 4, 3 }, db.Players.OrderByDescending(x => x.Score).Take(2).ToIEnumerable().Select(p => p.PlayerId));
            // By name ascending, the ids come out as 3, 2, 1, 4.
            Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dee" }, db.Players.OrderBy(x => x.Name).ToIEnumerable().Select(p => p.Name));
            Assert.Equal("Ann", db.Players.Where(x => x.PlayerId == 3).ToObject<RemPlayer, RemPlayer>().Name);
            // Only id 3 is Blue; a team no player has gives null on the next line.
            Assert.Equal(3, db.Players.FirstOrDefault(x => x.Team == "Blue").PlayerId);
            Assert.Null(db.Players.FirstOrDefault(x => x.Team == "None"));
            // Among the Red players, ordering by Score puts id 2, with score 20, last.
            Assert.Equal(2, db.Players.LastOrDefault(x => x.Team == "Red", x => x.Score).PlayerId);
        }

        [Fact]
        public void IncludeCopyTo_AndInnerJoin()
        {
            using var db = fixture.Open();
            var probe = new RemPlayer { Team = "Red" };
            // Include hands probe to the filter so probe.Team can be read. The Red players 1 and 2
            // are copied into the archive, which held no rows before.
            db.Players.Include(probe).CopyTo(typeof(RemPlayerArchive), x => x.Team == probe.Team);
            Assert.Equal(new[] { 1, 2 }, db.Archive.ToIEnumerable().Select(p => p.PlayerId).OrderBy(i => i));

            // Players are matched to teams on Team; player 4's Green has no team row and drops
            // out.
            var joined = db.Players.InnerJoin(typeof(RemTeam), x => x.Team, x => x.Team).OrderBy(p => p.PlayerId).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, joined.Select(p => p.PlayerId));
            // RemTeam_City takes the joined team's City for each player.
            Assert.Equal(new[] { "Paris", "Paris", "Rome" }, joined.Select(p => p.RemTeam_City));
        }

        [Fact]
        public void AlterColumn_AddsDropsRenamesAndRetypes()
        {
            using var db = fixture.Open();
            db.Migrated.Create(new RemMigrated());
            // Kind is a string column at this point, holding "7".
            db.Migrated.Add(new RemMigrated { Id = 1, Old = "o", Gone = "g", Kind = "7" });

            // The four changes run in this order: add Extra, drop Gone, rename Old to Fresh,
            // retype Kind.
            db.MigratedChange.AlterColumn(DbAction.AddColumn);
            db.MigratedChange.AlterColumn(DbAction.DropColumn);
            db.MigratedChange.AlterColumn(DbAction.RenameColumn);
            // The stand-in accepts ALTER COLUMN but keeps the type: the row still reads, "7" as 7.
            db.MigratedChange.AlterColumn(DbAction.ChangeType);

            // __TableKey comes first, Gone is gone, Old is now Fresh, and Extra is appended at the
            // end.
            Assert.Equal(new[] { "__TableKey", "Id", "Fresh", "Kind", "Extra" }, Columns("RemMigrated"));
            var row = db.MigratedChange.ToIEnumerable().Single();
            // Fresh keeps the renamed column's value, Kind reads as 7, and Extra reads as 0 for
            // the row that predates it.
            Assert.Equal(("o", 7, 0), (row.Fresh, row.Kind, row.Extra));
        }

        [Fact]
        public async Task Engine_ScalarNoQueryReaderAndObjects()
        {
            using var db = fixture.Open();
            var engine = db.Database;
            // ExcuteScalar carries DDL here, and its result is ignored.
            await engine.ExcuteScalar("CREATE TABLE RemRaw (Id INT, Name NVARCHAR(50))");
            // Names carry the @ of the placeholders, and each node states its .NET type.
            var values = new[] { new ExpressionNode { Name = "@Id", Value = 1, Type = typeof(int) }, new ExpressionNode { Name = "@Name", Value = "raw", Type = typeof(string) } };

            // The insert affects one row.
            Assert.Equal(1, await engine.ExecuteNoQuery("INSERT INTO RemRaw (Id, Name) VALUES (@Id, @Name)", values));
            // The scalar comes back as object, so it is converted before comparing.
            Assert.Equal(1, Convert.ToInt32(await engine.ExcuteScalar("SELECT COUNT(*) FROM RemRaw")));
            // Only @Id is passed, as this query has no @Name; the reader is disposed before the
            // next query.
            using (var reader = await engine.ExecuteReader("SELECT Name FROM RemRaw WHERE Id = @Id", values.Take(1)))
            {
                Assert.True(reader.Read());
                Assert.Equal("raw", reader.GetString(0));
            }
            Assert.Equal(new[] { "raw" }, engine.ExecuteReaderToObject<string>("SELECT Name FROM RemRaw"));
        }

        [Fact]
        public void StoreDsl_SendsItsProceduresAndFunctions()
        {
            using var db = new RemStoreContext(new DatabaseOptions { ConnectionString = fixture.ConnectionString });
            StoreEngine.Init(db); // creation mode, and the context's tables
            try
            {
                var stock = new RemStock { StockId = 1, Item = "pen", Quantity = 3 };
                // Builds one procedure body: set Quantity to 5, then set the Item parameter if
                // Quantity is above 2, else throw with a message. By the assertion below, the
                // procedure is named after this test's class and method.
                db.Stock.Store.Procedure.Declare().Set(x => x.Quantity, 5).If(x => x.Quantity > 2)
                    .Then(p => p.SetParameter(x => x.Item, "pencil")).Else().Throw("too few");
                db.Stock.Store.Add(stock);
                db.Stock.Store.Update(stock, x => x.StockId == 1);
                db.Stock.Store.Remove(stock, x => x.StockId == 1);
                // Creates a scalar function RemDouble of type int whose body doubles @Quantity.
                db.Stock.Store.Function.Init().CreateScalar(p => p.Query("@Quantity * 2"), "RemDouble", typeof(int));
                // The store's ExecuteReader gives null here, which the test expects.
                Assert.Null(db.Stock.Store.ExecuteReader());

                // These calls go through helpers so the procedures SaveChanges and
                // SaveChangesAsync create get the helpers' names.
                SaveStockAsync(db, stock);
                SaveStock(db, stock);

                // In sys.objects, P marks a stored procedure and FN a scalar function.
                Assert.Equal("P", ObjectType("RemainingJobsTests_StoreDsl_SendsItsProceduresAndFunctions"));
                // convertNumberToString is not requested by name in this test, yet is expected as
                // a scalar function.
                Assert.Equal("FN", ObjectType("convertNumberToString"));
                Assert.Equal("FN", ObjectType("RemDouble"));
                Assert.Equal("P", ObjectType("RemainingJobsTests_SaveStockAsync"));
                Assert.Equal("P", ObjectType("RemainingJobsTests_SaveStock"));
            }
            finally { ExecuteStore.IsExecuted = false; }
        }

        // The procedures SaveChanges and SaveChangesAsync create are named after these callers.
        void SaveStock(DbContext db, RemStock stock)
        {
            ((RemStoreContext)db).Stock.Store.Add(stock);
            // Blocks on the returned Task.
            db.SaveChanges().Wait();
        }

        void SaveStockAsync(DbContext db, RemStock stock)
        {
            ((RemStoreContext)db).Stock.Store.Add(stock);
            // Blocks on the Task, so SaveStockAsync returns only after the save.
            db.SaveChangesAsync().Wait();
        }

        [Fact]
        public async Task Helpers_Validate_ExcludeProperty_Tags_ConnectionStringAndSwitch()
        {
            // A non-empty Title passes; an empty one throws on the next line.
            ModelValidator.Validate(new RemForm { Title = "t" });
            Assert.Throws<DatabaseException>(() => ModelValidator.Validate(new RemForm { Title = "" }));
            // Class-level marking includes Note, which is null here, so validation throws.
            Assert.Throws<DatabaseException>(() => ModelValidator.Validate(new RemStrictForm { Title = "t" }));
            // RemForm lists only its marked property, while the class-level mark lists both
            // properties in declaration order.
            Assert.Equal(new[] { "Title" }, ExcludeProperty.GetFromType(typeof(RemForm)));
            Assert.Equal(new[] { "Title", "Note" }, ExcludeProperty.Get<RemStrictForm>());

            // With ReferenceType set, the foreign tag lookup yields a RemTeam instance; without
            // it, on the next line, the lookup throws.
            Assert.IsType<RemTeam>(DbTagHelper.GetTagValue(typeof(RemLink).GetProperty("Team"), typeof(RemLink), DbKeyType.FOREIGN));
            Assert.Throws<DatabaseException>(() => DbTagHelper.GetTagValue(typeof(RemLink).GetProperty("Orphan"), typeof(RemLink), DbKeyType.FOREIGN));
            // With DbKeyType.NONE, the lookup gives the property's RenameColumnAttribute.
            var rename = DbTagHelper.GetTagValue(typeof(RemMigratedChange).GetProperty("Fresh"), typeof(RemMigratedChange), DbKeyType.NONE);
            Assert.Equal("Fresh", Assert.IsType<RenameColumnAttribute>(rename).NewName);

            // DataSource is host and port joined by a comma, the SQL Server form.
            var built = new ConnectionStringBuilder { DataSource = "127.0.0.1," + fixture.Server.Port, DatabaseName = "OrmRemaining", UserName = "sa", Password = "x", Encrypt = false };
            using var db = new RemainingContext(new DatabaseOptions { ConnectionString = built.BuildConnectionString() });
            // DB_NAME() shows which database the connection actually opened.
            Assert.Equal("OrmRemaining", await db.Database.ExcuteScalar("SELECT DB_NAME()"));
            // The same context is pointed at another database on the same server.
            db.SwitchEngine("OrmRemainingOther");
            Assert.Equal("OrmRemainingOther", await db.Database.ExcuteScalar("SELECT DB_NAME()"));
        }

        [Fact]
        public void EnsureCreateTable_WithNoAssemblyScansTheCallers()
        {
            using var db = new RemStoreContext(new DatabaseOptions { ConnectionString = fixture.Server.ConnectionString("OrmCallerAssembly") });
            // The null is typed as Assembly to pick that parameter. OrmCallerAssembly is used by
            // no other test, so the tables found below come from this call.
            Assert.True(db.EnsureCreateTable((System.Reflection.Assembly)null));
            Assert.NotEmpty(db.Database.ExecuteReaderToObject<string>("SELECT name FROM sys.tables"));
        }

        [Fact]
        public async Task SwitchEngine_KeepsEverySettingForEitherForm()
        {
            var built = new ConnectionStringBuilder { DataSource = "127.0.0.1," + fixture.Server.Port, DatabaseName = "OrmRemaining", UserName = "sa", Password = "x", Encrypt = false };
            // Runs once with the fixture's plain string and once with a builder-made one.
            foreach (var connectionString in new[] { fixture.ConnectionString, built.BuildConnectionString() })
            {
                using var db = new RemainingContext(new DatabaseOptions { ConnectionString = connectionString });
                Assert.Equal("OrmRemaining", await db.Database.ExcuteScalar("SELECT DB_NAME()"));
                db.SwitchEngine("OrmRemainingOther");
                // The password in the switched connection string is still the one first given.
                Assert.Equal("x", new SqlConnectionStringBuilder(db.Database._connection.ConnectionString).Password);
                Assert.Equal("OrmRemainingOther", await db.Database.ExcuteScalar("SELECT DB_NAME()"));
            }
        }

        [Fact]
        public void SwitchEngine_MovesTheSetsToo()
        {
            using var db = new RemStoreContext(new DatabaseOptions { ConnectionString = fixture.Server.ConnectionString("OrmSetsA") });
            // Switching before EnsureCreateTable makes the table in OrmSetsB.
            db.SwitchEngine("OrmSetsB");
            db.EnsureCreateTable();
            db.Stock.Add(new RemStock { StockId = 7, Item = "moved", Quantity = 1 });
            // The Stock set reads back its own row after the switch, and the raw query below finds
            // that row in the same database.
            Assert.Equal("moved", db.Stock.FirstOrDefault(x => x.StockId == 7)?.Item);
            Assert.Equal(new[] { "moved" }, db.Database.ExecuteReaderToObject<string>("SELECT Item FROM RemStock"));
        }

        [Fact]
        public void CreateAndDeleteDatabase()
        {
            using var db = fixture.Open();
            string Databases() => string.Join(",", db.Database.ExecuteReaderToObject<string>("SELECT name FROM sys.databases"));
            // The name holds a closing bracket, which must appear doubled inside a bracket-quoted
            // T-SQL identifier.
            db.CreatDatabase("OrmMade]Db");
            Assert.Contains("OrmMade]Db", Databases());
            db.DeleteDatabase("OrmMade]Db");
            // Checks the prefix, so no database with OrmMade anywhere in its name is left.
            Assert.DoesNotContain("OrmMade", Databases());
        }

        [Fact]
        public async Task DatabaseOptions_ConnectionStringBuilderIsUsed()
        {
            var built = new ConnectionStringBuilder { DataSource = "127.0.0.1," + fixture.Server.Port, DatabaseName = "OrmRemaining", UserName = "sa", Password = "x", Encrypt = false };
            // Only the builder is given, with no connection string.
            using var db = new RemainingContext(new DatabaseOptions { ConnectionStringBuilder = built });
            Assert.Equal("OrmRemaining", await db.Database.ExcuteScalar("SELECT DB_NAME()"));
        }

        [Fact]
        public void AuthorizeEntryContext_CreatesItsTableAndKeepsEntries()
        {
            using var entries = new AuthorizeEntryContext(new DatabaseOptions { ConnectionString = fixture.ConnectionString });
            // EnsureCreateTable returns true, creating the context's table in the fixture
            // database.
            Assert.True(entries.EnsureCreateTable());
            var now = new DateTime(2024, 5, 1, 9, 30, 0);
            // EntryID is not set here.
            entries.Entry.Add(new Entry { PayloadID = "payload-1", Status = "open", Elapsed = now.AddDays(2), ElapsedDay = 2, CreatedAt = now, UpdatedAt = now });

            var entry = entries.Entry.FirstOrDefault(x => x.PayloadID == "payload-1");
            Assert.Equal(("open", 2, now), (entry.Status, entry.ElapsedDay, entry.CreatedAt));
            // Even so, EntryID reads back as a string that parses as a Guid.
            Assert.True(Guid.TryParse(entry.EntryID, out _));
        }
    }
}
