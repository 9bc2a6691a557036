/*
 * Builds TOP-limited INNER JOIN statements between two aliased tables, taking the select list from
 * EntityHelper with the column replacements and the alias chosen by GetReplacedTableAlias;
 * TakeOrder also appends ORDER BY.
 */
using PelvoNia.EntityFramework.Models;
using System.Collections.Generic;

namespace PelvoNia.EntityFramework.V3.Query
{

    internal class InnerJoinQuery
    {
        internal static string Take<Table>(int number, string tableName1, string table1Alias, string tableName2, string table2Alias, string joinQuery, string whereQuery, List<ReplaceColumnValue> replaceColumnValues, string returnAlias)
        {
            // The WHERE fragment is re-pointed at the first table: each "[" becomes the first
            // alias plus a dot and each "]" is dropped, so "[Id] = @Id" with alias a turns into
            // "a.Id = @Id". The join condition and second table name are inserted as given.
            return $"SELECT TOP {number} {EntityHelper.GetColumnsAsString<Table>(replaceColumnValues, returnAlias, EntityHelper.GetReplacedTableAlias(table1Alias, table2Alias, returnAlias))} FROM [{tableName1}] {table1Alias} INNER JOIN {tableName2}  {table2Alias} ON {joinQuery} WHERE {whereQuery.Replace("[", table1Alias + ".").Replace("]", "")}";
        }

        internal static string TakeOrder<Table>(int number, string tableName1, string table1Alias, string tableName2, string table2Alias, string joinQuery, string whereQuery, string orderColumn, string orderType, List<ReplaceColumnValue> replaceColumnValues, string returnAlias)
        {
            return $"SELECT TOP {number} {EntityHelper.GetColumnsAsString<Table>(replaceColumnValues, returnAlias, EntityHelper.GetReplacedTableAlias(table1Alias, table2Alias, returnAlias))} FROM [{tableName1}] {table1Alias} INNER JOIN {tableName2} {table2Alias} ON {joinQuery} WHERE {whereQuery.Replace("[", table1Alias + ".").Replace("]", "")}  ORDER BY {orderColumn}  {orderType}";
        }
    }
}
