/*
 * Builds and runs one CREATE INDEX statement per table, covering every property whose Key
 * attribute is named Index. GetColumnNames collects the column names, CreateQuery wraps them into
 * the statement, and CreateIndex runs it only when at least one column was found.
 */
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Engine;
using System;
using System.Reflection;
using System.Text;

namespace PelvoNia.EntityFramework.Helpers
{
    class IndexKeyHelper
    {


        /// <summary>
        /// The statement is written to the console before ExcuteScalar runs it. When the type has
        /// no Index keys, nothing is printed or executed.
        /// </summary>
        public static void CreateIndex(Type type, DbEngine databaseEngine, string tableNames)
        {
            string query = CreateQuery(type, tableNames);

            if (!String.IsNullOrEmpty(query))
            {
                Console.WriteLine(query);
                databaseEngine.ExcuteScalar(query);
            }
        }

        private static string GetColumnNames(Type type, string tableName)
        {
            var stringBuilder = new StringBuilder();

            var properties = type.GetProperties();
            foreach (var property in properties)
            {

                var keyAttribute = property.GetCustomAttribute<KeyAttribute>();
                if (keyAttribute != null)
                {
                    if (keyAttribute.Name == KeyName.Index)
                    {
                        var col = DbTableHelper.GetColumnName(property);
                        stringBuilder.Append(col + ",");
                    }
                }

            }

            return stringBuilder.ToString().Trim().Trim(',');
        }


        /// <summary>
        /// All Index columns go into one composite index named after the table, in GetProperties
        /// order. For example, table Users with Email and Name gives "CREATE INDEX Users_index ON
        /// Users(Email,Name)".
        /// </summary>
        private static string CreateQuery(Type type, string tableName)
        {
            var columns = GetColumnNames(type, tableName);
            if (!String.IsNullOrEmpty(columns))
            {
                var command = "(" + columns + ")";

                var indexQuery = "CREATE INDEX " + tableName + "_index" + " ON " + tableName + command;

                return indexQuery;
            }
            else
            {
                return String.Empty;
            }
        }
    }
}
