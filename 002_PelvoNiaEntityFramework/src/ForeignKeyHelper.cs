using PelvoNia.EntityFramework.EntityBuilder;
using System.Data;
using System.Data.Common;

namespace PelvoNia.EntityFramework
{
    internal class ForeignKeyHelper
    {
        public static object? GetForeignWithAnonymousObject(string foreignTableName, string foreignColumnName, object? value, DbConnection dbConnection)
        {
            // The reader is returned open and is disposed by the converter's using block, so it is
            // consumed only once.
            DbDataReader reader = GetForeignDataReader(foreignTableName, foreignColumnName, value, dbConnection);

            //this get the foreign data with anonymous object
            dynamic? data = Helper.ConvertDbDataReaderToObject(reader, foreignTableName, null).FirstOrDefault();

            if (data == null)
                throw new DatabaseException("the foreign data is null");
            return data;
        }
        public static T GetForeignWithGenericObject<T>(T item,string foreignTableName, string foreignColumnName, object? value, DbConnection dbConnection) where T : class
        {
            DbDataReader reader = GetForeignDataReader(foreignTableName, foreignColumnName, value, dbConnection);

            //this get the foreign data with generic object
            T? data = Helper.ConvertDbDataReader<T>(item, reader, null).FirstOrDefault();

            if (data == null)
                throw new DatabaseException("the foreign data is null");
            return data;
        }
        /// <summary>
        /// Runs a parameterised select on the foreign table that filters on foreignColumnName. The
        /// caller owns the returned reader.
        /// </summary>
        private static DbDataReader GetForeignDataReader(string foreignTableName, string foreignColumnName, object? value, DbConnection dbConnection)
        {
            string query = SelectQueryBuilder.SelectQuery(foreignTableName, foreignColumnName);

            DbCommand cmd = dbConnection.CreateCommand();
            cmd.CommandText = query;

            //add the parameter
            DbParameter parameter = cmd.CreateParameter();
            // The parameter is named after the filter column with an "@" prefix, so the name the
            // query builder writes must match it.
            parameter.ParameterName = "@" + foreignColumnName;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);

            //initialize reader
            DbDataReader reader = cmd.ExecuteReader();
            return reader;
        }
        /// <summary>
        /// Returns null, not an empty list, when the table has no foreign keys. Callers reach the
        /// result through ?. for this reason.
        /// </summary>
        public static IEnumerable<(string ColumnName, string ForeignTableName, string UniqueColumnName)> GetForeignKeys(string tableName, DbConnection connection)
        {
            string[] restrictions = new string[]
           {
                null,//TABLE_CATALOG
                null,//TABLE_SCHEMA
                tableName,//TABLE_NAME
                null,//CONSTRAINT_NAME
           };

            List<(string ColumnName, string ForeignTableName, string UniqueColumnName)>? foreignItems = null;

            using (DataTable foreignKeyTable = connection.GetSchema("ForeignKeys", restrictions))
            {
                if (foreignKeyTable.Rows.Count > 0)
                {
                    DataTableReader reader = new DataTableReader(foreignKeyTable);

                    if (reader.HasRows)
                    {
                        //create the foreign keys
                        foreignItems = new List<(string ColumnName, string ForeignTableName, string UniqueColumnName)>();

                        using (reader)
                        {
                            while (reader.Read())
                            {
                                //handle fk name
                                //this is the format for foreign key name : FK_Name_ForeignTableName_UniqueColumnName_ColumnName as 
                                //FK_(1) => this indicate an column name has foreign key
                                //Name(2) => this table's name
                                //ForeignTableName(3) => the foreign table name
                                //UniqueColumnName(4) => the Unique column name
                                //ColumnName(5) => name of the table column with foreign key
                                string? fkName = reader[2]?.ToString()?.Trim();

                                if (!string.IsNullOrEmpty(fkName))
                                {
                                    // For example, "FK_Name_Orders_Id_OrderId" splits into [FK,
                                    // Name, Orders, Id, OrderId]. Name is this table's name; the
                                    // parts after it up to the last two are the foreign table, so
                                    // either table name may hold underscores. A key named in
                                    // another form is not read.
                                    string[] splitedFkName = fkName.Split('_',StringSplitOptions.RemoveEmptyEntries);
                                    int nameParts = tableName.Split('_', StringSplitOptions.RemoveEmptyEntries).Length;
                                    if (!fkName.StartsWith("FK_" + tableName + "_", StringComparison.OrdinalIgnoreCase) || splitedFkName.Length < nameParts + 4)
                                        continue;

                                    //get the unique column 
                                    string uniqueColumn = splitedFkName[^2].Trim();

                                    //get the foreign table name
                                    string foreignTableName = string.Join("_", splitedFkName[(1 + nameParts)..^2]).Trim();

                                    //get the column name with the foreign key
                                    string column = splitedFkName[^1].Trim();

                                    //add in the new tuple
                                    (string ColumnName, string ForeignTableName, string UniqueColumnName) item = new(column, foreignTableName, uniqueColumn);
                                    foreignItems.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            return foreignItems;
        }
    }
}
