/*
 * Builds SQL Server text for one DbTable: insert, update, delete, create, drop, index, copy and
 * select-back statements, using bracketed names, sys catalog views and OUTPUT INSERTED. Plain
 * methods write placeholders as "@Column", matching the names DbParameter.SetParameter gives
 * column parameters. The Store variants write "@___Table_Column", so statements for several tables
 * can share one batch without name clashes. The table is fixed at construction, and _table.Columns
 * is read afresh on each call. ColumnAction decides which columns enter SET and VALUES lists.
 * Methods only return strings; binding and execution are left to the caller.
 */
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Store;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PelvoNia.EntityFramework.Query
{
    public class DbQuery
    {
        private readonly DbTable _table;

        public ColumnQuery ColumnQuery { get; set; }

        /// <summary>
        /// ColumnQuery starts over the same table, but its public setter lets it be replaced.
        /// </summary>
        public DbQuery(DbTable table)
        {
            _table = table;
            ColumnQuery = new ColumnQuery(table);
        }

        /// <summary>
        /// Joins bracketed names in column order, e.g. [Id],[Name]. The trailing comma is trimmed,
        /// and an empty list gives an empty string.
        /// </summary>
        private string GetColumnString(IEnumerable<DbColumn> columns)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in columns)
            {
                sb.Append("[" + item.Name + "],");
            }
            return sb.ToString().Trim().Trim(',');
        }

        private string GetStoreColumnString(IEnumerable<DbColumn> columns)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in columns)
            {
                sb.Append("@___"+_table.Name +"_" + item.Name + ",");
            }
            return sb.ToString().Trim().Trim(',');
        }

        private string GetColumnAndAssignString(IEnumerable<DbColumn> columns)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in columns)
            {
                var isInclude= ColumnAction.IgnoreColumnForUpdate(item);
                
                if (isInclude)
                sb.Append("[" + item.Name + "]=@" + item.Name + ",");
            }
            return sb.ToString().Trim().Trim(',');
        }
        private string GetStoreColumnAndAssignString(IEnumerable<DbColumn> columns)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in columns)
            {
                var isInclude = ColumnAction.IgnoreColumnForUpdate(item);

                if (isInclude)
                    sb.Append(item.Name + "=@___"+_table.Name+"_" + item.Name + ",");
            }
            return sb.ToString().Trim().Trim(',');
        }

        private (string column, string value) GetColumnAndValueString(IEnumerable<DbColumn> columns)
        {
            StringBuilder columnAppender = new StringBuilder();
            StringBuilder valueAppender = new StringBuilder();
            if (columns != null || (columns != null && columns.Count() > 0))
            {
                foreach (var member in columns)
                {
                    var isInclude = ColumnAction.IgnoreColumn(member);
                    
                    if (isInclude)
                    {
                        columnAppender.Append("[" + member.Name + "],");
                        valueAppender.Append("@" + member.Name + ",");
                    }
                }

            }
            var _column = columnAppender.ToString().Trim().Trim(',');
            var _value = valueAppender.ToString().Trim().Trim(',');
            return (_column, _value);
        }
        private (string column, string value) GetStoreColumnAndValueString(IEnumerable<DbColumn> columns, IEnumerable<object> parameters)
        {
            StringBuilder columnAppender = new StringBuilder();
            StringBuilder valueAppender = new StringBuilder();
            if (columns != null || (columns != null && columns.Count() > 0))
            {
                foreach (var member in columns)
                {
                    var isInclude = ColumnAction.IgnoreColumn(member);

                    if (isInclude)
                    {
                        if (member.KeyType == DbKeyType.FOREIGN)
                        {
                            var foreignKey = member.PropertyInfo.GetCustomAttribute<Attributes.KeyAttribute>();
                            if (foreignKey != null)
                            {
                                var referenceType = foreignKey.ReferenceType;

                                if (referenceType != null)
                                {
                                    var foreignKeyValue = parameters.FirstOrDefault(x => x?.GetType() == referenceType);
                                    if (foreignKeyValue != null)
                                    {
                                        var tableName = DbTableHelper.GetTableName(referenceType);
                                        columnAppender.Append(member.Name + ",");
                                        valueAppender.Append("@___" + tableName + "_" + member.Name + ",");
                                        continue;
                                    }
                                }
                            }
                        }

                        columnAppender.Append(member.Name + ",");
                        valueAppender.Append("@___" + _table.Name + "_" + member.Name + ",");
                    }
                }

            }
            var _column = columnAppender.ToString().Trim().Trim(',');
            var _value = valueAppender.ToString().Trim().Trim(',');
            return (_column, _value);
        }




        #region Query

        public string InsertSQL()
        {
            var _column_value = GetColumnAndValueString(_table.Columns);
            string insertSQL = $"INSERT INTO {_table.Name} ({_column_value.column}) VALUES ({_column_value.value})";
            return insertSQL;
        }

        /// <summary>
        /// A non-empty guidID adds OUTPUT INSERTED.&lt;guidID&gt; INTO @&lt;Table&gt;__InsertTemp
        /// between the column list and VALUES, where T-SQL places OUTPUT. That table variable must
        /// be declared earlier in the same batch.
        /// </summary>
        public string InsertStoreSQL(IEnumerable<object> parameters,string guidID="")
        {
            var _column_value = GetStoreColumnAndValueString(_table.Columns,parameters);
            string clauseOutput = ""; 
            if (!string.IsNullOrEmpty(guidID))
            {
                clauseOutput = $"OUTPUT INSERTED.{guidID} INTO  @{_table.Name}__InsertTemp ";
            }

            var insertSQL = $"\r\n INSERT INTO {_table.Name} ({_column_value.column}) \r\n {clauseOutput} \r\n VALUES ({_column_value.value});";

            return insertSQL;
        }

        /// <summary>
        /// With isExist, CREATE runs only if sys.objects has no object of that name, of any kind.
        /// The body comes from GenerateCreateTable.GenerateSQL.
        /// </summary>
        public string CreateTableSQL(bool isExist=false)
        {
            var generateCreateTable = new GenerateCreateTable();
            var createTableString = "";
            if(isExist)
            {
                createTableString = "IF NOT EXISTS (SELECT NAME FROM SYS.OBJECTS WHERE NAME='" + _table.Name +"')";
            }

            createTableString += $" CREATE TABLE {_table.Name} ({generateCreateTable.GenerateSQL(_table.Name, _table.Columns)})";

            return createTableString;
        }

        public string UpdateSQL()
        {
            // The WHERE column is the first in _table.Columns with any of these six key kinds, so
            // column order decides between, e.g., a PRIMARY and an INDEX column. No key column
            // throws DatabaseException. The same selection recurs in the update and delete
            // builders below.
            var whereColumn = _table.Columns.FirstOrDefault(x => x.KeyType == DbKeyType.PRIMARY || x.KeyType == DbKeyType.AUTOPRIMARY || x.KeyType == DbKeyType.INDEX || x.KeyType == DbKeyType.FOREIGN  || x.KeyType == DbKeyType.UNIQUE || x.KeyType == DbKeyType.IDENTITY);
            if (whereColumn == null) throw new DatabaseException("no key in the type or object");
            string updateSQL = $"UPDATE {_table.Name}  SET {GetColumnAndAssignString(_table.Columns)} WHERE {whereColumn.Name} =@{whereColumn.Name}";

            return updateSQL;
        }

        public string UpdateStoreSQL(string condition)
        {
            var whereColumn = _table.Columns.FirstOrDefault(x => x.KeyType == DbKeyType.PRIMARY || x.KeyType == DbKeyType.AUTOPRIMARY || x.KeyType == DbKeyType.INDEX || x.KeyType == DbKeyType.FOREIGN || x.KeyType == DbKeyType.UNIQUE || x.KeyType == DbKeyType.IDENTITY);
            if (whereColumn == null) throw new DatabaseException("no key in the type or object");

            // A non-empty condition replaces the default key match entirely. Otherwise rows match
            // on Table.Key = @___Table_Key.
            string updateSQL = $"\r\n UPDATE {_table.Name}  SET {GetStoreColumnAndAssignString(_table.Columns)} \r\n WHERE {(!string.IsNullOrEmpty(condition)? condition : $"{_table.Name}.{whereColumn.Name} = @___{_table.Name}_{whereColumn.Name}")}";

            return updateSQL;
        }

        public string RemoveTableSQL()
        {
            var key = _table.Columns.FirstOrDefault(x => x.KeyType == DbKeyType.PRIMARY || x.KeyType == DbKeyType.AUTOPRIMARY || x.KeyType == DbKeyType.INDEX || x.KeyType == DbKeyType.FOREIGN || x.KeyType == DbKeyType.UNIQUE || x.KeyType == DbKeyType.IDENTITY);
            if (key == null) throw new DatabaseException("no key in the type or object");
            // For example: DELETE FROM Users WHERE [Id] =@Id.
            string removeTable = $"DELETE FROM {_table.Name} WHERE {"[" + key.Name + "]"} =@{key.Name}";
            return removeTable;
        }

        public string RemoveStoreTableSQL(string condition)
        {
            // The key lookup runs before the condition is checked, so a table without a key column
            // throws even when a condition is given.
            var key = _table.Columns.FirstOrDefault(x => x.KeyType == DbKeyType.PRIMARY || x.KeyType == DbKeyType.AUTOPRIMARY || x.KeyType == DbKeyType.INDEX || x.KeyType == DbKeyType.FOREIGN || x.KeyType == DbKeyType.UNIQUE || x.KeyType == DbKeyType.IDENTITY);
            if (key == null) throw new DatabaseException("no key in the type or object");
            string removeTable = $"DELETE FROM {_table.Name} \r\n WHERE " + (!string.IsNullOrEmpty(condition) ? condition : $"{_table.Name}.{key.Name} = @___{_table.Name}_{key.Name}");
            return removeTable;
        }

        public string DropTableSQL()
        {
            // No existence guard is added, so SQL Server raises an error if the table is absent.
            var dropTable = "DROP TABLE " + _table.Name;
            return dropTable;
        }

        private string GetIndexColumnString(IEnumerable<DbColumn> columns)
        {
            StringBuilder indexColumns = new StringBuilder();
            foreach (var item in columns)
            {
                if (item.KeyType == DbKeyType.INDEX)
                {
                    indexColumns.Append("["+item.Name + "],");
                }
            }
            return indexColumns.ToString().Trim().Trim(',');
        }

        /// <summary>
        /// Builds one composite index named &lt;Table&gt;_index over all INDEX columns in column
        /// order. It is guarded by a sys.indexes lookup, so a rerun skips it. A table with no INDEX
        /// column yields an empty string.
        /// </summary>
        public string CreateIndexKey()
        {
            var indexKeys = GetIndexColumnString(_table.Columns).Trim();

            if (!string.IsNullOrEmpty(indexKeys))
            {
                var indexKey = _table.Name + "_index";
                var ifexist = $"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name='{indexKey}' AND object_id = OBJECT_ID('{_table.Name}'))\r\n";
                var indexColumnsStr = "(" + indexKeys + ")";
                var createIndex = "CREATE INDEX " + indexKey + " ON " + _table.Name + indexColumnsStr;
                return ifexist + createIndex;
            }
            return "";
        }

        /// <summary>
        /// Columns pair by position in INSERT ... SELECT, so both tables must list the same number
        /// of columns in a compatible order. Every column is listed, with no ColumnAction filter.
        /// </summary>
        public string CopyTableSQL(DbTable dbTable2)
        {
            var column = GetColumnString(_table.Columns);
            var column2 = GetColumnString(dbTable2.Columns);
            var copyTable = $"INSERT INTO {dbTable2.Name} ({column2}) SELECT {column} FROM {_table.Name}";
            return copyTable;
        }

        public string returnFromStoreSql(ExpressionUsedType expressionUsedType)
        {

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SELECT  ");

            foreach (var dbColumn in _table.Columns)
            {
                switch (expressionUsedType)
                {
                    case ExpressionUsedType.Declared:
                        stringBuilder.Append($"@{_table.Name}_{dbColumn.Name} AS {dbColumn.Name}" + ",");
                        break;
                    case ExpressionUsedType.Parameter:
                        stringBuilder.Append($"@___{_table.Name}_{dbColumn.Name} AS {dbColumn.Name}" + ",");
                        break;
                }
            }

            return stringBuilder.ToString().Trim().Trim(',');

        }


        #endregion


    }
}
