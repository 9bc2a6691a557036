using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Helpers;
using System.Collections.Generic;
using System.Text;


namespace PelvoNia.EntityFramework.Query
{
    /// <summary>
    /// Produces the column and constraint body of CREATE TABLE. Every table gets a hidden BIGINT
    /// identity column, __TableKey, as its real primary key, unless the entity has an IDENTITY
    /// column of its own, which then takes that place: a table holds one identity column.
    /// </summary>
    class GenerateCreateTable
    {
        /// <summary>
        /// Method to get datatype string
        /// </summary>
        /// <param name="dbColumn"></param>
        /// <param name="dbColumns"></param>
        /// <returns></returns>
        private string GetDataTypeString(DbColumn dbColumn, List<DbColumn> dbColumns)
        {
            // A Guid column gets a sequential default and returns early, so its key type is never
            // checked. It is still added to the key list.
            switch (dbColumn.Type)
            {
                case DbType.Guid:
                    {
                        dbColumns.Add(dbColumn);
                        return "  DEFAULT (NEWSEQUENTIALID())";
                    }
            }

            switch (dbColumn.KeyType)
            {
                case DbKeyType.PRIMARY:
                    dbColumns.Add(dbColumn);
                    return "";
                case DbKeyType.AUTOPRIMARY:
                    dbColumns.Add(dbColumn);
                    return "";
                case DbKeyType.UNIQUE:
                    dbColumns.Add(dbColumn);
                    return "";
                case DbKeyType.FOREIGN:
                    dbColumns.Add(dbColumn);
                    return "";
                case DbKeyType.INDEX:
                    dbColumns.Add(dbColumn);
                    return "";
                case DbKeyType.IDENTITY:
                    dbColumns.Add(dbColumn);
                    // This is the only key type that emits text; the others are only collected for
                    // constraint generation.
                    return " IDENTITY(1,1)";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Method to get NOT NULL String if is true or Skip
        /// </summary>
        /// <param name="dbNull"></param>
        /// <returns></returns>
        private string GetNull(DbNull dbNull)
        {
            switch (dbNull)
            {
                case DbNull.NotNull:
                    return " NOT NULL";
            }

            return "";
        }

        /// <summary>
        /// Method to get Unique String
        /// </summary>
        /// <param name="keyColumns"></param>
        /// <returns></returns>
        private string GetUniqueConstraint(string tableName, List<DbColumn> keyColumns)
        {
            StringBuilder uniqueColumns = new StringBuilder();
            foreach (var item in keyColumns)
            {
                if (item.KeyType == DbKeyType.UNIQUE || item.KeyType == DbKeyType.PRIMARY)
                {
                    uniqueColumns.Append(item.Name + ",");
                }
            }
            var columnList = uniqueColumns.ToString().Trim().Trim(',');
            if (!string.IsNullOrEmpty(columnList))
            {
                // One composite UNIQUE constraint spans all UNIQUE and PRIMARY columns together,
                // on top of the per-column UNIQUE that GetUnique emits.
                return "CONSTRAINT UQ_" + tableName + " UNIQUE (" + columnList + "),";
            }
            else
            {
                return "";
            }
        }

        private string GetUnique(string tableName, DbColumn dbColumn)
        {
            if (dbColumn.KeyType == DbKeyType.UNIQUE || dbColumn.KeyType == DbKeyType.PRIMARY)
            {
                return " UNIQUE ";
            }

            return "";
        }

        private string GetCONSTRAINT(string tableName, List<DbColumn> keyColumns)
        {
            StringBuilder constraintBuilder = new StringBuilder();
            // The primary key is __TableKey, or the entity's own IDENTITY column. PRIMARY, AUTOPRIMARY
            // and IDENTITY columns are therefore skipped below.
            constraintBuilder.AppendLine("CONSTRAINT PK_" + tableName + "_Table_Key PRIMARY KEY(" + (keyColumns.FirstOrDefault(x => x.KeyType == DbKeyType.IDENTITY)?.Name ?? "__TableKey") + "),");
            foreach (var item in keyColumns)
            {
                if (item.KeyType == DbKeyType.PRIMARY || item.KeyType == DbKeyType.AUTOPRIMARY || item.KeyType == DbKeyType.IDENTITY)
                {
                    continue;
                }
                if (item.KeyType == DbKeyType.FOREIGN)
                {
                    // The referenced table comes from the runtime type of Tag, so Tag must be
                    // non-null for every FOREIGN column.
                    var type = item.Tag.GetType();
                    var _tableName = DbTableHelper.GetTableName(type);
                    var primaryKeyName = DbTableHelper.GetForeignKey(item.PropertyInfo,type);
                    // Named FK_Name_ForeignTableName_UniqueColumnName_ColumnName, the form
                    // ForeignKeyHelper reads; the column keeps two keys to one table apart.
                    constraintBuilder.AppendLine("CONSTRAINT FK_" + tableName + "_" + _tableName + "_" + primaryKeyName + "_" + item.Name + " FOREIGN KEY  (" + item.Name + ")  REFERENCES " + _tableName + "(" + primaryKeyName + "),");
                }
            }
            return constraintBuilder.ToString().Trim().Trim(',');
        }

        public string GenerateSQL(string tableName, IEnumerable<DbColumn> dbColumns)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            List<DbColumn> keyColumns = new List<DbColumn>();
            if (!dbColumns.Any(x => x.KeyType == DbKeyType.IDENTITY))
                sqlBuilder.Append(" [__TableKey] BIGINT  IDENTITY(1,1),");
            /* SET NAMES */
            foreach (var item in dbColumns)
            {
                sqlBuilder.Append(" [" + item.Name + "] ");
                /* DATATYPE */
                sqlBuilder.Append(" " + DbTypeHelper.GetDbTypeString(item.Type));
                sqlBuilder.Append(" " + GetDataTypeString(item, keyColumns));
                sqlBuilder.Append(" " + GetUnique(tableName, item));
                /* NOT NULL */
                sqlBuilder.Append(" " + GetNull(item.DbNull) + ",");
            }
            // Keeps the comma after the last column, because the primary key constraint always follows.
            var columnLines = sqlBuilder.ToString().Trim();
            sqlBuilder.Clear();
            sqlBuilder.AppendLine(columnLines);
            sqlBuilder.AppendLine(GetCONSTRAINT(tableName, keyColumns));
            return sqlBuilder.ToString();
        }
    }
}
