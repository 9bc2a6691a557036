/*
 * Emits MIN over one column, across all rows or only those a supplied WHERE fragment keeps; names
 * are used verbatim.
 */
namespace PelvoNia.EntityFramework.V3.Query
{

    internal class MinQuery
    {

        internal static string Min(string tableName, string columnName)
        {
            return $"SELECT MIN({columnName}) FROM {tableName}";
        }

        internal static string MinWhile(string tableName, string columnName, string whereQuery)
        {
            return $"SELECT MIN({columnName}) FROM {tableName} WHERE {whereQuery}";
        }
    }
}
