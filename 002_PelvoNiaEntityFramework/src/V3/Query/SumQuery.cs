/*
 * Emits SUM of one column, either for every row or for rows matching a given WHERE fragment,
 * inserting names unbracketed.
 */
namespace PelvoNia.EntityFramework.V3.Query
{

    internal class SumQuery
    {
        internal static string Sum(string tableName, string columnName)
        {
            return $"SELECT SUM({columnName}) FROM {tableName}";
        }

        internal static string SumWhile(string tableName, string columnName, string whereQuery)
        {
            return $"SELECT SUM({columnName}) FROM {tableName} WHERE {whereQuery}";
        }
    }
}
