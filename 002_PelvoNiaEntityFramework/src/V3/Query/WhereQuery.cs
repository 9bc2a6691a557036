/*
 * Builds SELECTs of T's mapped columns from a bracketed table filtered by a caller-built WHERE
 * fragment; WhereOrder appends ORDER BY with the given column and direction.
 */
namespace PelvoNia.EntityFramework.V3.Query
{

    internal class WhereQuery
    {
        internal static string Where<T>(string tableName, string whereQuery)
        {
            return $"SELECT {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}] WHERE {whereQuery}";
        }

        internal static string WhereOrder<T>(string tableName, string whereQuery, string orderColumn, string orderType)
        {
            return $"SELECT {EntityHelper.GetColumnsAsString<T>(true)} FROM [{tableName}] WHERE {whereQuery}  ORDER BY {orderColumn}  {orderType}";
        }
    }
}
