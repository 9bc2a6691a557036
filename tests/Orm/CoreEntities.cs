/*
 * Entity classes and contexts that drive the ORM tests, with attributes that declare the table
 * structure. CoreKeysContext pairs a parent table carrying primary, unique and index keys with a
 * child holding a foreign key to it. CoreContext holds customers and their orders for queries,
 * joins and paging, documents with image and file columns, and tickets keyed by an automatic
 * primary key. CoreCustomerOrder is read from the CoreCustomer table as a join result.
 */
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;

namespace Backend.Tests.Orm.Core
{
    // Keys: primary, unique and index on one table, and a child referencing it.
    public class CoreParent
    {
        /// <summary>
        /// The primary key rejects a second row with ParentId 1.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int ParentId { get; set; }
        /// <summary>
        /// A unique key, so two parents may not share a Code.
        /// </summary>
        [Key(Name = KeyName.Unique, Type = KeyType.String)] public string Code { get; set; }
        /// <summary>
        /// An index key, which shows up in sys.indexes as CoreParent_index.
        /// </summary>
        [Key(Name = KeyName.Index, Type = KeyType.String)] public string City { get; set; }
    }

    public class CoreChild
    {
        /// <summary>
        /// Each child's ParentId must match an existing CoreParent row.
        /// </summary>
        [Key(Name = KeyName.Foreign, ReferenceType = typeof(CoreParent))] public int ParentId { get; set; }
        public string Note { get; set; }
    }

    public class CoreKeysContext : DbContext
    {
        public CoreKeysContext(DatabaseOptions options) : base(options) { }
        public DbSet<CoreParent> Parents { get; set; }
        public DbSet<CoreChild> Children { get; set; }
    }

    // Rows, queries and paging.
    public class CoreCustomer
    {
        /// <summary>
        /// Customers are seeded with keys 1 to 5 by the fixture.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int CustomerId { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public int Score { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class CoreOrder
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int OrderId { get; set; }
        /// <summary>
        /// The column used to join orders to customers.
        /// </summary>
        [Key(Name = KeyName.Foreign, ReferenceType = typeof(CoreCustomer))] public int CustomerId { get; set; }
        public decimal Amount { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>A customer's row joined with one of its orders: Amount comes from the order.</summary>
    [Table("CoreCustomer")]
    public class CoreCustomerOrder
    {
        /// <summary>
        /// Only Amount is replaced from the order; the other columns come from the customer row.
        /// </summary>
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class CoreDocument
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int DocumentId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Stored compressed as raw bytes, with any data URI prefix removed; read back with a data
        /// URI prefix.
        /// </summary>
        [Key(Type = KeyType.Image)] public string Photo { get; set; }
        /// <summary>
        /// Stored compressed and returned decompressed.
        /// </summary>
        [Key(Type = KeyType.File)] public byte[] Attachment { get; set; }
    }

    public class CoreTicket
    {
        /// <summary>
        /// The key is drawn by the database on each add, so it need not be set.
        /// </summary>
        [Key(Name = KeyName.AutoPrimary, Type = KeyType.BigInt)] public long TicketId { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Table for each set is made by EnsureCreateTable in the fixture.
    /// </summary>
    public class CoreContext : DbContext
    {
        public CoreContext(DatabaseOptions options) : base(options) { }
        public DbSet<CoreCustomer> Customers { get; set; }
        public DbSet<CoreOrder> Orders { get; set; }
        public DbSet<CoreDocument> Documents { get; set; }
        public DbSet<CoreTicket> Tickets { get; set; }
    }
}
