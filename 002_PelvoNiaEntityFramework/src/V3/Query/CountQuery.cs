/*
 * Produces COUNT statements for a table: all rows, non-null values of one column, distinct values,
 * rows matching a WHERE fragment, or rows whose column falls between @value1 and @value2. Names
 * and fragments are inserted as given.
 */
namespace PelvoNia.EntityFramework.V3.Query
{
    internal class CountQuery
    {
        internal static string Count(string tableName)
        {
            return $"SELECT COUNT(*) FROM {tableName}";
        }

        internal static string Count(string tableName, string columnName)
        {
            return $"SELECT COUNT({columnName}) FROM {tableName}";
        }

        internal static string CountDistinct(string tableName, string columnName)
        {
            return $"SELECT COUNT(DISTINCT {columnName}) FROM {tableName}";
        }

        internal static string CountWhile(string tableName, string whereQuery)
        {
            return $"SELECT COUNT(*) FROM {tableName} WHERE {whereQuery}";
        }

        /// <summary>
        /// Only this method brackets the table name, so the others take it already escaped if
        /// needed. As in BetweenQuery, the WHERE fragment is parenthesized before the BETWEEN test
        /// is ANDed on.
        /// </summary>
        internal static string CountBetween(string tableName, string columnName, string whereQuery)
        {
            string columnBwtweenValue = columnName + " BETWEEN @value1 AND @value2";
            string whereColumnBwtweenValue = "";
            if (!string.IsNullOrEmpty(whereQuery))
            {
                whereColumnBwtweenValue = "(" + whereQuery + ") AND (" + columnBwtweenValue + ")";
            }
            else
            {
                whereColumnBwtweenValue = columnBwtweenValue;
            }
            return $"SELECT COUNT(*) FROM [{tableName}] WHERE {whereColumnBwtweenValue}";
        }
    }
}
