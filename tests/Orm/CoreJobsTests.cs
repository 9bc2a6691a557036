/*
 * Runs the ORM's table, row and query methods against one SqlServerStandIn database shared by the
 * whole test class. CoreFixture starts the server, creates the CoreContext tables and seeds five
 * customers and four orders; tests open their own contexts through Open and read or add rows. The
 * seeded values are chosen so that each count, aggregate, filter, join and page has one expected
 * answer traced from them.
 */
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Models;
using PelvoNia.EntityFramework.V3;
using Stubs.SqlServer;
using System.Text;
using Xunit;

namespace Backend.Tests.Orm.Core
{
    /// <summary>
    /// One stand-in and database for the class; the customers and orders the queries read are added once.
    /// </summary>
    public sealed class CoreFixture : IDisposable
    {
        /// <summary>
        /// One server for the class, disposed with the fixture.
        /// </summary>
        readonly SqlServerStandIn server = SqlServerStandIn.Start();

        /// <summary>
        /// Seeds customers 1 to 5: Ann (Paris, 10, 1 Mar 08:00), Bob (Paris, 20, 2 Mar 09:00), Cid
        /// (Rome, 30, 2 Mar 10:00), Dee (Rome, 40, 3 Mar 11:00), Eve (no city, 50, 4 Mar 12:00).
        /// Orders: 10 for Ann at 5.5, 11 and 12 for Bob at 7.25 and 3, 13 for Dee at 10; Cid and
        /// Eve have none.
        /// </summary>
        public CoreFixture()
        {
            using var db = Open<CoreContext>();
            db.EnsureCreateTable();
            var names = new[] { "Ann", "Bob", "Cid", "Dee", "Eve" };
            var cities = new[] { "Paris", "Paris", "Rome", "Rome", null };
            var days = new[] { 1, 2, 2, 3, 4 };
            for (int i = 0; i < 5; i++)
                db.Customers.Add(new CoreCustomer { CustomerId = i + 1, Name = names[i], City = cities[i], Score = 10 * (i + 1), CreatedAt = new DateTime(2024, 3, days[i], 8 + i, 0, 0) });
            db.Orders.Add(new CoreOrder { OrderId = 10, CustomerId = 1, Amount = 5.5m, CreatedAt = new DateTime(2024, 3, 5) });
            db.Orders.Add(new CoreOrder { OrderId = 11, CustomerId = 2, Amount = 7.25m, CreatedAt = new DateTime(2024, 3, 6) });
            db.Orders.Add(new CoreOrder { OrderId = 12, CustomerId = 2, Amount = 3m, CreatedAt = new DateTime(2024, 3, 7) });
            db.Orders.Add(new CoreOrder { OrderId = 13, CustomerId = 4, Amount = 10m, CreatedAt = new DateTime(2024, 3, 8) });
        }

        /// <summary>
        /// Every context built here points at the same "OrmCore" database, so all tests see the
        /// seeded rows.
        /// </summary>
        public T Open<T>() where T : DbContext =>
            (T)Activator.CreateInstance(typeof(T), new DatabaseOptions { ConnectionString = server.ConnectionString("OrmCore") });

        public void Dispose() => server.Dispose();
    }

    public class CoreJobsTests : IClassFixture<CoreFixture>
    {
        readonly CoreFixture fixture;
        /// <summary>
        /// Maps the joined Amount to the order's Amount column; used by every join call.
        /// </summary>
        static readonly List<ReplaceColumnValue> orderAmount = new() { new ReplaceColumnValue { Property1 = "Amount", Property2 = "Amount" } };

        public CoreJobsTests(CoreFixture fixture) => this.fixture = fixture;

        [Fact]
        public void CreateTables_KeysHold_DropAndCreate()
        {
            using var db = fixture.Open<CoreKeysContext>();
            // EnsureCreateTable reports success with true once both tables exist.
            Assert.True(db.EnsureCreateTable());

            db.Parents.Add(new CoreParent { ParentId = 1, Code = "A", City = "Paris" });
            // The duplicate ParentId breaks the primary key; the next add breaks the unique Code.
            Assert.ThrowsAny<Exception>(() => db.Parents.Add(new CoreParent { ParentId = 1, Code = "B" }));
            Assert.ThrowsAny<Exception>(() => db.Parents.Add(new CoreParent { ParentId = 2, Code = "A" }));
            Assert.Contains("CoreParent_index", db.Database.ExecuteReaderToObject<string>("SELECT name FROM sys.indexes WHERE object_id = OBJECT_ID('CoreParent')"));

            db.Children.Add(new CoreChild { ParentId = 1 });
            // No parent has key 9, so the foreign key rejects it.
            Assert.ThrowsAny<Exception>(() => db.Children.Add(new CoreChild { ParentId = 9 }));
            // Count returns a decimal, hence 1m.
            Assert.Equal(1m, db.Children.Count());

            // After Drop the table is gone, so Count throws; Create with an empty entity rebuilds
            // it with no rows.
            db.Children.Drop();
            Assert.ThrowsAny<Exception>(() => db.Children.Count());
            db.Children.Create(new CoreChild());
            Assert.Equal(0m, db.Children.Count());
        }

        [Fact]
        public void AddUpdateRemove_AddIfExist_FilesStoredCompressed()
        {
            using var db = fixture.Open<CoreContext>();
            var photo = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
            // The photo is given as plain base64 with no prefix.
            var doc = new CoreDocument { DocumentId = 1, Title = "draft", Photo = Convert.ToBase64String(photo), Attachment = Encoding.UTF8.GetBytes("hello") };
            db.Documents.Add(doc);
            doc.Title = "final";
            db.Documents.Update(doc);
            db.Documents.Add(new CoreDocument { DocumentId = 2, Title = "gone" });
            // Remove finds the row by its key alone; the other fields are left unset.
            db.Documents.Remove(new CoreDocument { DocumentId = 2 });

            var stored = Assert.Single(db.Documents.ToIEnumerable());
            Assert.Equal("final", stored.Title);
            // The photo comes back with an image/png data URI prefix added.
            Assert.Equal("data:image/png;base64," + Convert.ToBase64String(photo), stored.Photo);
            Assert.Equal("hello", Encoding.UTF8.GetString(stored.Attachment));
            // The raw column holds compressed bytes, so only DbFileCompressor turns them back into
            // the text.
            var raw = db.Database.ExecuteReaderToObject<byte[]>("SELECT Attachment FROM CoreDocument").Single();
            Assert.Equal("hello", DbFileCompressor.DecompressToString(raw));

            // Each add draws a new automatic key, so the same entity goes in twice.
            var ticket = new CoreTicket { Note = "call back" };
            db.Tickets.AddIfExist(ticket);
            db.Tickets.AddIfExist(ticket);
            Assert.Equal(2m, db.Tickets.DistinctCount(x => x.TicketId));
        }

        [Fact]
        public void Image_AnyDataUriPrefixIsStripped()
        {
            using var db = fixture.Open<CoreContext>();
            // Given here with an image/jpeg prefix, which must not reach the stored bytes.
            var jpeg = new byte[] { 255, 216, 255, 224, 1, 2 };
            db.Documents.Add(new CoreDocument { DocumentId = 3, Title = "jpeg", Photo = "data:image/jpeg;base64," + Convert.ToBase64String(jpeg) });
            var raw = db.Database.ExecuteReaderToObject<byte[]>("SELECT Photo FROM CoreDocument WHERE DocumentId = 3").Single();
            Assert.Equal(jpeg, DbFileCompressor.Decompress(raw));
        }

        [Fact]
        public void Counts_And_Aggregates()
        {
            using var db = fixture.Open<CoreContext>();
            Assert.Equal(5m, db.Customers.Count());
            // A count by column skips nulls: four cities, Eve's being null; distinct cities are
            // Paris and Rome, so 2.
            Assert.Equal(4m, db.Customers.Count(x => x.City));
            Assert.Equal(2m, db.Customers.DistinctCount(x => x.City));
            // Scores above 15 are 20, 30, 40 and 50; between 20 and 40 counts both ends, so 20, 30
            // and 40 make 3.
            Assert.Equal(4m, db.Customers.Count(x => x.Score > 15));
            Assert.Equal(3m, db.Customers.CountBetween(x => x.Score, 20, 40));
            Assert.Equal(10L, Convert.ToInt64(db.Customers.Min(x => x.Score)));
            // Rome holds 30 and 40, so its minimum is 30, average 35 and sum 70; Paris holds 10
            // and 20, so its maximum is 20.
            Assert.Equal(30L, Convert.ToInt64(db.Customers.Min(x => x.Score, x => x.City == "Rome")));
            Assert.Equal(50L, Convert.ToInt64(db.Customers.Max(x => x.Score)));
            Assert.Equal(20L, Convert.ToInt64(db.Customers.Max(x => x.Score, x => x.City == "Paris")));
            Assert.Equal(30m, db.Customers.Avg(x => x.Score));
            Assert.Equal(35m, db.Customers.Avg(x => x.Score, x => x.City == "Rome"));
            Assert.Equal(150m, db.Customers.Sum(x => x.Score));
            Assert.Equal(70m, db.Customers.Sum(x => x.Score, x => x.City == "Rome"));
        }

        [Fact]
        public void Take_Where_FirstLast_Between()
        {
            using var db = fixture.Open<CoreContext>();
            Assert.Equal(2, db.Customers.Take(2).Count());
            // Scores 30 and 40 pass the filter, both Rome, so one distinct city.
            Assert.Equal("Rome", db.Customers.Take(5, x => x.Score > 25 && x.Score < 45).Select(x => x.City).Distinct().Single());
            // With no direction given the order is descending: 50 then 40.
            Assert.Equal(new[] { 50, 40 }, db.Customers.TakeOrderBy(2, x => x.Score).Select(x => x.Score));
            Assert.Equal("Ann", db.Customers.TakeOrderBy(1, x => x.City == "Paris", x => x.Score, OrderBy.Ascending).Single().Name);
            // A captured local must be read by value into the query, not treated as a column name.
            var city = "Rome";
            Assert.Equal(new[] { "Cid", "Dee" }, db.Customers.Where(x => x.City == city).Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(new[] { 20, 30, 40, 50 }, db.Customers.WhereOrderBy(x => x.Score >= 20, x => x.Score, OrderBy.Ascending).Select(x => x.Score));
            Assert.Equal(3, db.Customers.FirstOrDefault(x => x.Name == "Cid").CustomerId);
            Assert.NotNull(db.Customers.FirstOrDefault());
            // LastOrDefault by Score takes the highest, 50, Eve; within Paris it is Bob with 20.
            Assert.Equal("Eve", db.Customers.LastOrDefault(x => x.Score).Name);
            Assert.Equal("Bob", db.Customers.LastOrDefault(x => x.City == "Paris", x => x.Score).Name);
            Assert.Equal(new[] { 2, 3, 4 }, db.Customers.Between(x => x.Score, 20, 40).Select(x => x.CustomerId).OrderBy(x => x));
            // Rome rows scoring 20 to 40 are Cid (30) and Dee (40), highest first, so 4 then 3.
            Assert.Equal(new[] { 4, 3 }, db.Customers.BetweenOrderBy(x => x.Score, 20, 40, 2, x => x.City == "Rome", x => x.Score).Select(x => x.CustomerId));
        }

        [Fact]
        public void Where_LoneContainsIsTheCondition()
        {
            using var db = fixture.Open<CoreContext>();
            // Only Dee and Eve have a lowercase "e"; a bare Contains is the whole condition.
            Assert.Equal(new[] { "Dee", "Eve" }, db.Customers.Where(x => x.Name.Contains("e")).Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void Where_NestedGroupKeepsItsParentheses()
        {
            using var db = fixture.Open<CoreContext>();
            // Without the parentheses the condition would read Paris or (Rome and above 25),
            // letting Ann and Bob in too.
            Assert.Equal(new[] { "Cid", "Dee" }, db.Customers.Where(x => (x.City == "Paris" || x.City == "Rome") && x.Score > 25).Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void Where_NullIsTestedWithIs()
        {
            using var db = fixture.Open<CoreContext>();
            // Comparing with null must become IS NULL, since an equality test against NULL matches
            // no row in SQL; the other four have a city.
            Assert.Equal("Eve", db.Customers.Where(x => x.City == null).Single().Name);
            Assert.Equal(4, db.Customers.Where(x => x.City != null).Count());
        }

        [Fact]
        public void InnerJoins()
        {
            using var db = fixture.Open<CoreContext>();
            // Customers of Paris joined with their orders on CustomerId (the join expression names the
            // column; its right side is not read); Amount is read from the order.
            var rows = db.Customers.TakeInnerJoin<CoreCustomer, CoreOrder, CoreCustomerOrder>(10, c => c.City == "Paris", o => o.CustomerId > 0, orderAmount);
            // Paris is Ann and Bob; Ann has one order at 5.5, Bob two at 7.25 and 3, giving three
            // rows.
            Assert.Equal(new[] { ("Ann", 5.5m), ("Bob", 3m), ("Bob", 7.25m) }, rows.Select(x => (x.Name, x.Amount)).OrderBy(x => x));
            var top = db.Customers.TakeInnerJoinOrderBy<CoreCustomer, CoreOrder, CoreCustomerOrder>(1, c => c.City == "Paris", o => o.CustomerId > 0, x => x.Amount, OrderBy.Descending, orderAmount);
            // Ordered by Amount descending and taking one leaves Bob's 7.25.
            Assert.Equal(7.25m, top.Single().Amount);
            // Cid has no orders, so the first Rome row is Dee's order at 10.
            Assert.Equal(10m, db.Customers.FirstOrDefaultInnerJoin<CoreCustomer, CoreOrder, CoreCustomerOrder>(c => c.City == "Rome", o => o.CustomerId > 0, orderAmount).Amount);
        }

        [Fact]
        public void Pagination_PerPage_Filters_JoinPerPage()
        {
            using var db = fixture.Open<CoreContext>();
            // Five rows at two per page make pages 1 to 3; four rows scoring above 15 make 2;
            // "City:Rome" at one per page matches Cid and Dee, making 2.
            Assert.Equal(new[] { 1, 2, 3 }, db.Customers.GetPagination(2));
            Assert.Equal(new[] { 1, 2 }, db.Customers.GetPagination(2, x => x.Score > 15));
            Assert.Equal(new[] { 1, 2 }, db.Customers.GetPagination(1, null, "City:Rome"));

            // Newest first.
            Assert.Equal(new[] { "Eve", "Dee" }, db.Customers.GetPerPage(2, 1).Select(x => x.Name));
            // Page 3 at two per page is the fifth newest, Ann.
            Assert.Equal(new[] { "Ann" }, db.Customers.GetPerPage(2, 3).Select(x => x.Name));
            Assert.Equal(new[] { "Bob", "Ann" }, db.Customers.GetPerPage(10, 1, null, "City:Paris").Select(x => x.Name));
            Assert.Equal(new[] { "Dee" }, db.Customers.GetPerPage(10, 1, x => x.Score > 35, "City:Rome").Select(x => x.Name));
            // The date filter matches the whole day, so Bob at 09:00 and Cid at 10:00 both pass,
            // Cid first as newer; adding score above 25 leaves Cid.
            Assert.Equal(new[] { "Cid", "Bob" }, db.Customers.GetPerPage(10, 1, null, "CreatedAt:2024-03-02").Select(x => x.Name));
            Assert.Equal(new[] { "Cid" }, db.Customers.GetPerPage(10, 1, x => x.Score > 25, "CreatedAt:2024-03-02").Select(x => x.Name));

            // The three joined Paris rows at two per page leave one row on page two, Ann's, whose
            // customer row is the oldest.
            var joined = db.Customers.GetInnerJoinPerPage<CoreCustomer, CoreOrder, CoreCustomerOrder>(2, 2, c => c.City == "Paris", o => o.CustomerId > 0, orderAmount);
            Assert.Equal(("Ann", 5.5m), joined.Select(x => (x.Name, x.Amount)).Single());
            // A null customer filter adds no condition; on 2 March only Bob has orders, 3 and
            // 7.25, while Cid has none.
            var ofDay = db.Customers.GetInnerJoinPerPage<CoreCustomer, CoreOrder, CoreCustomerOrder>(10, 1, null, o => o.CustomerId > 0, orderAmount, "CreatedAt:2024-03-02");
            Assert.Equal(new[] { 3m, 7.25m }, ofDay.Select(x => x.Amount).OrderBy(x => x));
        }
    }
}
