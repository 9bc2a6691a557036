/*
 * Emits MAX over one column, for the whole table or only rows matching a WHERE fragment; names go
 * in unbracketed.
 */
namespace PelvoNia.EntityFramework.V3.Query
{

    internal class MaxQuery
    {

        internal static string Max(string tableName, string columnName)
        {
            return $"SELECT MAX({columnName}) FROM {tableName}";
        }

        internal static string MaxWhile(string tableName, string columnName, string whereQuery)
        {
            return $"SELECT MAX({columnName}) FROM {tableName} WHERE {whereQuery}";
        }
    }
}
