namespace PelvoNia.EntityFramework
{
    public enum AddOperation
    {
        Record,
        CreateIfNotExistAndAdd,
        CreateAndAdd,
        PrimaryKey,
        UniqueKey,
        Column
    }
    public enum DbKeyType
    {
        /// <summary>
        /// NONE is the only value for which EntityConnection keeps the column type derived from the
        /// property.
        /// </summary>
        NONE,
        PRIMARY,
        AUTOPRIMARY,
        UNIQUE,
        FOREIGN,
        QUERY,
        INDEX,
        IDENTITY,
        IMAGE,
        FILE
    }
    public enum DbNull
    {
        Null,
        NotNull,
        Defualt
    }
    /// <summary>
    /// use to specify the column datatype of a property. if not specified the column type will be get from the
    /// property datatype. 
    /// Image is the same as FILE
    /// </summary>
    public enum DbType
    {
        String,
        Char,
        Binary,
        Boolean,
        DateTime,
        Timespan,
        Cursor,
        Table,
        Money,
        Int,
        Long,
        Short,
        Guid,
        Xml,
        Double,
        Float,
        FixedString,
        Index,
        /// <summary>
        /// File and Image both make the column's property type byte[] in EntityConnection.
        /// </summary>
        File,
        Image
    }

    public delegate bool HandlingDatabaseProcess(object items);

    public enum OrderBy
    {
        Ascending,
        Descending
    }
    public enum RemoveOperation
    {
        Record,
        DropTable,
        AllRows,
        PrimaryKey,
        UniqueKey,
        Column
    }
    public enum UpdateOperation
    {
        Column,
        Record,
        RenameColumn
    }
}
