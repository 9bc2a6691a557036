/*
 * Reads rows back into .NET values: ExecuteReaderToObject into an entity and into single-column
 * types, the internal DbReader.GetReader and DynamicMapper, the internal connection-string parser
 * in Helper, and a DbFileCompressor round trip. ReaderFixture creates RdrItem with plain SQL and
 * inserts two rows through named parameters, the second with a NULL Rank. Internal types are found
 * by full name in the assembly holding DbContext and are called by reflection. A rename or changed
 * signature there breaks these tests at lookup or Invoke rather than at compile time.
 */
using System.Data;
using System.Reflection;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;
using Stubs.SqlServer;
using Xunit;

namespace Backend.Tests.Orm.Reader
{
    /// <summary>
    /// The values are explicit: row 1 stores 2 and reads as High, and row 2 stores 1 and reads as
    /// Low.
    /// </summary>
    public enum RdrLevel { Low = 1, High = 2 }

    /// <summary>A row of RdrItem; Owner is read under the dotted name "Owner.Name".</summary>
    public class RdrItem
    {
        public int ItemId { get; set; }
        public Guid Code { get; set; }
        public RdrLevel Level { get; set; }
        public int? Rank { get; set; }
        [Column("Owner.Name")] public string OwnerName { get; set; }
    }

    public class RdrParty { public string Name { get; set; } }

    public class RdrDeal
    {
        public int DealId { get; set; }
        public Guid Code { get; set; }
        /// <summary>
        /// These are two foreign properties of one type; the mapper test checks that Buyer_Name and
        /// Seller_Name each land in their own object.
        /// </summary>
        [Key(Name = KeyName.Foreign)] public RdrParty Buyer { get; set; }
        [Key(Name = KeyName.Foreign)] public RdrParty Seller { get; set; }
    }

    public class RdrContext : DbContext
    {
        public RdrContext(DatabaseOptions options) : base(options) { }
    }

    /// <summary>
    /// One stand-in and database for the class. RdrItem is made with plain SQL, so its Guid, enum,
    /// nullable and binary columns do not depend on how the ORM creates tables.
    /// </summary>
    public sealed class ReaderFixture : IDisposable
    {
        readonly SqlServerStandIn server = SqlServerStandIn.Start();
        /// <summary>
        /// Both inserted rows carry this same value.
        /// </summary>
        public static readonly Guid Code = Guid.Parse("6f9619ff-8b86-d011-b42d-00c04fc964ff");

        public ReaderFixture()
        {
            using var db = Open();
            // The parameter list is null, typed as IEnumerable<ExpressionNode>; the CREATE
            // statement takes no parameters.
            db.Database.ExecuteNoQuery("CREATE TABLE RdrItem (ItemId INT, Code UNIQUEIDENTIFIER, Level INT, Rank INT NULL, Owner NVARCHAR(50), Data VARBINARY(MAX))", (IEnumerable<ExpressionNode>)null).Wait();
            const string insert = "INSERT INTO RdrItem (ItemId, Code, Level, Rank, Owner, Data) VALUES (@ItemId, @Code, @Level, @Rank, @Owner, @Data)";
            // The anonymous object's property names are those of the @ placeholders in insert.
            db.Database.ExecuteNoQuery(insert, ExpressionNode.ConvertToNode(new { ItemId = 1, Code, Level = 2, Rank = 7, Owner = "Ann", Data = new byte[] { 1, 2 } })).Wait();
            // DBNull.Value stores a database NULL in Rank, which the nullable reads in the tests
            // rely on.
            db.Database.ExecuteNoQuery(insert, ExpressionNode.ConvertToNode(new { ItemId = 2, Code, Level = 1, Rank = DBNull.Value, Owner = "Bob", Data = new byte[] { 3 } })).Wait();
        }

        public RdrContext Open() => new RdrContext(new DatabaseOptions { ConnectionString = server.ConnectionString("OrmReader") });

        public void Dispose() => server.Dispose();
    }

    public class ReaderTests : IClassFixture<ReaderFixture>
    {
        readonly ReaderFixture fixture;
        static readonly Assembly orm = typeof(DbContext).Assembly;

        public ReaderTests(ReaderFixture fixture) => this.fixture = fixture;

        [Fact]
        public void Entity_GuidEnumNullableAndDottedColumns_AreRead()
        {
            using var db = fixture.Open();
            // The alias makes the reader's column name equal the Column attribute on OwnerName.
            var items = db.Database.ExecuteReaderToObject<RdrItem>("SELECT ItemId, Code, Level, Rank, Owner AS [Owner.Name] FROM RdrItem ORDER BY ItemId").ToList();
            Assert.Equal(new[] { (1, ReaderFixture.Code, RdrLevel.High, (int?)7, "Ann"), (2, ReaderFixture.Code, RdrLevel.Low, null, "Bob") },
                items.Select(x => (x.ItemId, x.Code, x.Level, x.Rank, x.OwnerName)));
        }

        [Fact]
        public void SingleColumn_NullableGuidNullAndBinary_AreRead()
        {
            using var db = fixture.Open();
            // Read as int?, the NULL rank stays null; read as int on the next line, it becomes 0.
            Assert.Equal(new int?[] { 7, null }, db.Database.ExecuteReaderToObject<int?>("SELECT Rank FROM RdrItem ORDER BY ItemId"));
            Assert.Equal(new[] { 7, 0 }, db.Database.ExecuteReaderToObject<int>("SELECT Rank FROM RdrItem ORDER BY ItemId"));
            Assert.Equal(ReaderFixture.Code, db.Database.ExecuteReaderToObject<Guid>("SELECT Code FROM RdrItem WHERE ItemId = 1").Single());
            // Read as object, the VARBINARY value comes back as the stored byte array.
            Assert.Equal(new byte[] { 3 }, db.Database.ExecuteReaderToObject<object>("SELECT Data FROM RdrItem WHERE ItemId = 2").Single());

            // The dynamic read of one binary column.
            var table = new DataTable();
            // The in-memory table gives a data reader with one binary column and no database
            // behind it.
            table.Columns.Add("Data", typeof(byte[]));
            table.Rows.Add(new byte[] { 4, 5 });
            // Picks the only non-generic GetReader.
            var getReader = orm.GetType("PelvoNia.EntityFramework.DbReader").GetMethods().Single(m => m.Name == "GetReader" && !m.IsGenericMethod);
            // Calls it as a static method with a table name, the reader and a null third argument.
            var read = (IEnumerable<object>)getReader.Invoke(null, new object[] { "RdrItem", table.CreateDataReader(), null });
            Assert.Equal(new byte[] { 4, 5 }, read.Single());
        }

        [Fact]
        public void DynamicMapper_EachGroupFillsItsOwnForeignProperty()
        {
            var type = orm.GetType("PelvoNia.EntityFramework.DynamicMapper");
            // nonPublic: true lets Activator use a parameterless constructor that is not public.
            var mapper = Activator.CreateInstance(type, nonPublic: true);
            // Init is called once per field and value, in this order; the Buyer_ and Seller_
            // prefixes group the last two.
            foreach (var (field, value) in new[] { ("DealId", (object)1), ("Code", ReaderFixture.Code), ("Buyer_Name", "Ann"), ("Seller_Name", "Bob") })
                type.GetMethod("Init").Invoke(mapper, new[] { field, value });
            // ToObject is generic, so it is closed over RdrDeal before being invoked with no
            // arguments.
            var deal = (RdrDeal)type.GetMethod("ToObject").MakeGenericMethod(typeof(RdrDeal)).Invoke(mapper, null);
            Assert.Equal((1, ReaderFixture.Code, "Ann", "Bob"), (deal.DealId, deal.Code, deal.Buyer?.Name, deal.Seller?.Name));
        }

        [Fact]
        public void ConnectionString_ValueKeepsItsEquals()
        {
            var parse = orm.GetType("PelvoNia.EntityFramework.Helper").GetMethod("GetDataConnectionString");
            // The value a=b holds an equals sign, and the second key follows "; " with a space.
            // The expected pairs split at the first equals only and drop that space.
            var pairs = (IEnumerable<(string, string)>)parse.Invoke(null, new object[] { "Server=x; Password=a=b" });
            Assert.Equal(new[] { ("Server", "x"), ("Password", "a=b") }, pairs);
        }

        [Fact]
        public void CompressToString_DecompressesBack()
        {
            // The check is only that decompressing the string gives the same array back.
            var bytes = new byte[] { 0, 255, 128, 7, 200, 31 };
            Assert.Equal(bytes, DbFileCompressor.DecompressFromBase64String(DbFileCompressor.CompressToString(bytes)));
        }
    }
}
