/*
 * Entity and helper types for RemainingJobsTests. Players, an archive with the same columns, and
 * teams serve filters, copies and joins. RemMigrated and RemMigratedChange are mapped to one table
 * to drive column changes, and RemStock serves the store procedures. Small classes serve
 * ModelValidator, ExcludeProperty and foreign-key tag lookup. RemainingContext has a set for each
 * table type.
 */
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.Attributes;

namespace Backend.Tests.Orm.Remaining
{
    public class RemPlayer
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int PlayerId { get; set; }
        public string Name { get; set; }
        public string Team { get; set; }
        public int Score { get; set; }
        /// <summary>Not a column: receives the joined team's city ("Table_Column" alias) from InnerJoin.</summary>
        [NotMapped] public string RemTeam_City { get; set; }
    }

    /// <summary>Same columns in the same order as RemPlayer, so CopyTo pairs them.</summary>
    public class RemPlayerArchive
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int PlayerId { get; set; }
        public string Name { get; set; }
        public string Team { get; set; }
        public int Score { get; set; }
    }

    public class RemTeam
    {
        /// <summary>
        /// This is a string key; the join in the tests matches players to teams on Team.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.String)] public string Team { get; set; }
        public string City { get; set; }
    }

    public class RemMigrated
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int Id { get; set; }
        /// <summary>
        /// RemMigratedChange renames Old, drops Gone and retypes Kind.
        /// </summary>
        public string Old { get; set; }
        public string Gone { get; set; }
        public string Kind { get; set; }
    }

    /// <summary>The next shape of RemMigrated's table: one column action on each property.</summary>
    [Table("RemMigrated")]
    public class RemMigratedChange
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int Id { get; set; }
        /// <summary>
        /// Maps the existing Old column to Fresh.
        /// </summary>
        [RenameColumn("Old", "Fresh")] public string Fresh { get; set; }
        [DropColumn] public string Gone { get; set; }
        /// <summary>
        /// Kind is a string in RemMigrated and an int here; the test stores "7" and reads it as 7.
        /// </summary>
        [ChangeColumnType] public int Kind { get; set; }
        /// <summary>
        /// Extra is not in RemMigrated; the row that existed before the change reads it as 0.
        /// </summary>
        [AddColumn] public int Extra { get; set; }
    }

    public class RemStock
    {
        [Key(Name = KeyName.Primary, Type = KeyType.Int)] public int StockId { get; set; }
        public string Item { get; set; }
        public int Quantity { get; set; }
    }

    public class RemainingContext : DbContext
    {
        public RemainingContext(DatabaseOptions options) : base(options) { }
        public DbSet<RemPlayer> Players { get; set; }
        public DbSet<RemPlayerArchive> Archive { get; set; }
        public DbSet<RemTeam> Teams { get; set; }
        public DbSet<RemMigrated> Migrated { get; set; }
        /// <summary>
        /// Uses the same table as Migrated through the Table attribute on RemMigratedChange.
        /// </summary>
        public DbSet<RemMigratedChange> MigratedChange { get; set; }
        public DbSet<RemStock> Stock { get; set; }
    }

    // Helpers: AlterValue marks what ModelValidator checks and ExcludeProperty lists.
    public class RemForm
    {
        /// <summary>
        /// Only Title is marked, so an empty Title fails validation and ExcludeProperty lists Title
        /// alone.
        /// </summary>
        [AlterValue] public string Title { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Marked at class level, so Note counts too; a null Note makes validation fail in the test.
    /// </summary>
    [AlterValue]
    public class RemStrictForm
    {
        public string Title { get; set; }
        public string Note { get; set; }
    }

    public class RemLink
    {
        /// <summary>
        /// ReferenceType lets the tag lookup return a RemTeam; Orphan has none, and the lookup on
        /// it throws.
        /// </summary>
        [Key(Name = KeyName.Foreign, ReferenceType = typeof(RemTeam))] public string Team { get; set; }
        [Key(Name = KeyName.Foreign)] public string Orphan { get; set; }
    }
}
