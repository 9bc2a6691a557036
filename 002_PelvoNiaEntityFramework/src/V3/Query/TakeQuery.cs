/*
 * Builds SELECT TOP n statements for a bracketed table name, optionally filtered by a WHERE
 * fragment and ordered by a column and direction. Generic overloads list T's columns through
 * EntityHelper.GetColumnsAsString<T>(true); non-generic ones select every column with *.
 */
namespace PelvoNia.EntityFramework.V3.Query
{

    internal class TakeQuery
    {
        /// <summary>
        /// number goes in unchecked: unlike BetweenQuery, 0 is not read as no limit, and TOP 0
        /// returns no rows.
        /// </summary>
        internal static string Take<T>(string tableName, int number)
        {
            return $"SELECT TOP {number} {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}]";
        }

        internal static string Take(string tableName, int number)
        {
            return $"SELECT TOP {number} * FROM [{tableName}]";
        }

        /// <summary>
        /// orderType is emitted as given, so it must be a direction such as ASC or DESC.
        /// </summary>
        internal static string TakeOrder<T>(string tableName, int number, string orderColumn, string orderType)
        {
            return $"SELECT TOP {number} {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}] ORDER BY {orderColumn}  {orderType}";
        }

        internal static string TakeWhile<T>(string tableName, int number, string whereQuery)
        {
            return $"SELECT TOP {number} {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}] WHERE {whereQuery}";
        }

        internal static string TakeWhile(string tableName, int number, string whereQuery)
        {
            return $"SELECT TOP {number} * FROM [{tableName}] WHERE {whereQuery}";
        }

        internal static string TakeWhileOrder<T>(string tableName, int number, string whereQuery, string orderColumn, string orderType)
        {
            return $"SELECT TOP {number} {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}] WHERE {whereQuery}  ORDER BY {orderColumn}  {orderType}";
        }
    }
}
