/*
 * Builds SQL Server SELECT text that keeps rows whose column lies BETWEEN the parameters @value1
 * and @value2, optionally ANDed with a WHERE fragment, with an optional TOP limit and, in
 * BetweenOrder, a trailing ORDER BY. The bounds are never embedded, so the query needs parameters
 * with exactly those names.
 */
using PelvoNia.EntityFramework;

namespace PelvoNia.EntityFramework.V3.Query
{
    internal class BetweenQuery
    {
        public static string Between<T>(string tableName, string columnName, string whereQuery, int take)
        {
            string columnBwtweenValue = columnName + " BETWEEN @value1 AND @value2";
            string whereColumnBwtweenValue = "";
            if (!string.IsNullOrEmpty(whereQuery))
            {
                // The parentheses keep an OR in whereQuery grouped: "a = 1 OR b = 2" becomes "(a =
                // 1 OR b = 2) AND (Price BETWEEN @value1 AND @value2)".
                whereColumnBwtweenValue = "(" + whereQuery + ") AND (" + columnBwtweenValue + ")";
            }
            else
            {
                whereColumnBwtweenValue = columnBwtweenValue;
            }
            // A take of 0 leaves out TOP entirely; take 5 gives " TOP(5)".
            return $"SELECT {(take == 0 ? "" : " TOP(" + take + ")")} {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}] WHERE {whereColumnBwtweenValue}";
        }

        public static string BetweenOrder<T>(string tableName, string columnName, string whereQuery, int take, string orderColumn, string orderType)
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
            return $"SELECT {(take == 0 ? "" : " TOP(" + take + ")")} {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}] WHERE {whereColumnBwtweenValue}  ORDER BY {orderColumn}  {orderType}";

        }
    }
}
