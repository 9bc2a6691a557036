using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework;

namespace PelvoNia.Web.TELLETIX.Authentication.Access;

/// <summary>
/// Record kept in the "AuthorizeEntries" table, linked to a payload through PayloadID.
/// </summary>
[Table("AuthorizeEntries")]
public class Entry
{
    [Key(Name = KeyName.PrimaryKey, Type = KeyType.ID)]
    public string EntryID { get; set; }
    
    [Key(Name = KeyName.ForeignKey, Type = KeyType.String)]
    public string PayloadID { get; set; }
    
    [Key(Name = KeyName.None, Type = KeyType.String)]
    public string Status { get; set; }
    
    [Key(Name = KeyName.None, Type = KeyType.DateTime)]
    public DateTime Elapsed { get; set; }
    
    [Key(Name = KeyName.None, Type = KeyType.Integer)]
    public int ElapsedDay { get; set; }
    
    [Key(Name = KeyName.None, Type = KeyType.DateTime)]
    public DateTime CreatedAt { get; set; }
    
    [Key(Name = KeyName.None, Type = KeyType.DateTime)]
    public DateTime UpdatedAt { get; set; }
}


/// <summary>
/// Exposes authorization entries through its own context built from DatabaseOptions.
/// </summary>
public class AuthorizeEntryContext : ApplicationContext
{
    public AuthorizeEntryContext(DatabaseOptions dbContextOptions) : base(dbContextOptions)
    {
    }

    public DbSet<Entry> Entry { get; set; }
}
