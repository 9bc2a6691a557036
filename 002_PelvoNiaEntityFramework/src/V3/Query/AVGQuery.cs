/*
 * Builds SQL text for the average of one column, with an optional WHERE condition.
 */
namespace PelvoNia.EntityFramework.V3.Query;
internal class AVGQuery
{
    internal static string AVG(string tableName, string columnName)
    {
        return $"SELECT AVG({columnName}) FROM {tableName}";
    }

    internal static string AVGWhile(string tableName, string columnName, string whereQuery)
    {
        // whereQuery is placed after WHERE exactly as given, so it must already be a complete
        // condition.
        return $"SELECT AVG({columnName}) FROM {tableName} WHERE {whereQuery}";
    }
}
