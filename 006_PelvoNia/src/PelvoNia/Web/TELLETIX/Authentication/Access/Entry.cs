/*
 * Describes rows of the "AuthorizeEntries" table, each holding a payload id, a status string,
 * elapsed time and day count, and creation and update times, and exposes them as a DbSet on a
 * context built from DatabaseOptions.
 */
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework;

namespace PelvoNia.Web.TELLETIX.Authentication.Access;

[Table("AuthorizeEntries")]
public class Entry
{
    /// <summary>
    /// EntryID is the only property marked primary and uses the Guid key type, yet it is held as a
    /// string.
    /// </summary>
    [Key(Name = KeyName.Primary, Type = KeyType.Guid)]
    public string EntryID { get; set; }
    
    [Key(Name = KeyName.NoKey, Type = KeyType.String)]
    public string PayloadID { get; set; }
    
    [Key(Name = KeyName.NoKey, Type = KeyType.String)]
    public string Status { get; set; }
    
    [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
    public DateTime Elapsed { get; set; }
    
    [Key(Name = KeyName.NoKey, Type = KeyType.Int)]
    public int ElapsedDay { get; set; }
    
    [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
    public DateTime CreatedAt { get; set; }
    
    [Key(Name = KeyName.NoKey, Type = KeyType.NoType)]
    public DateTime UpdatedAt { get; set; }
}


public class AuthorizeEntryContext : ApplicationContext
{
    public AuthorizeEntryContext(DatabaseOptions dbContextOptions) : base(dbContextOptions)
    {
    }

    public DbSet<Entry> Entry { get; set; }
}
