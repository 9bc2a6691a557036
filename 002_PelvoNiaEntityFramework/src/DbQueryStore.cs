/*
 * Builds SQL text fragments by joining strings: aggregate wrappers, DISTINCT, TOP, ORDER BY, WHERE
 * clauses, BETWEEN, an inner-join SELECT and LIKE filters. The WHERE and LIKE builders name each
 * parameter "@" plus its column name, so the caller must bind values under exactly those names.
 * BetweenQuery instead always uses the fixed names @value1 and @value2 for its range. Column
 * names, operators and join words are inserted exactly as passed.
 */
using PelvoNia.EntityFramework.Helpers;
using System;

namespace PelvoNia.EntityFramework
{
    internal static class DbQueryStore
    {
        public static string GetCountQuery(string existingFunction, string columnName)
        {
            // The test for "DISTINCT" is case-sensitive. For example, "DISTINCT Name" becomes
            // "COUNT(DISTINCT Name)". Any other existing function is dropped, and the plain column
            // is counted.
            if (!string.IsNullOrEmpty(existingFunction) && existingFunction.Contains("DISTINCT"))
            {
                return "COUNT(" + existingFunction + ")";
            }
            else
            {
                return "COUNT(" + columnName + ")";
            }
        }

        public static string MaxQuery(string columnName)
        {
            return "MAX(" + columnName + ")";
        }

        public static string MinQuery(string columnName)
        {
            return "MIN(" + columnName + ")";
        }

        public static string SumQuery(string columnName)
        {
            return "SUM(" + columnName + ")";
        }

        public static string AvgQuery(string columnName)
        {
            return "AVG(" + columnName + ")";
        }

        public static string DisctintQuery(string columnName)
        {
            return "DISTINCT " + columnName;
        }

        public static string TakeQuery(int number)
        {
            // For example, 5 gives " TOP 5 *". The leading space lets this follow "SELECT"
            // directly.
            var query = $" TOP {number} *";
            return query;
        }

        public static string OrderQuery(string column, string orderType = "DESC")
        {
            // The order defaults to DESC, so a caller wanting ascending order must pass "ASC"
            // explicitly.
            var query = " ORDER BY  " + column + "  " + orderType;
            return query;
        }

        public static string WhereQuery(string column1, string @operator)
        {
            // For example, ("Age", ">") gives "Age > @Age", so the parameter must be named after
            // the column.
            var query = column1 + " " + @operator + " @" + column1;
            return query;
        }

        public static string WhereMultipleQuery(string column1, string @operator, string column2, string operaor2)
        {
            // Both conditions are always joined with AND. For example, "Age > @Age AND City =
            // @City".
            var query = column1 + " " + @operator + " @" + column1 + " AND " + column2 + " " + operaor2 + " @" + column2;
            return query;
        }

        public static string BetweenQuery(string columnName, string column2, string column3)
        {
            // The range bounds always bind to @value1 and @value2, whatever the column is called.
            var queryChild = columnName + " BETWEEN @value1 AND @value2";
            // When column2 is set, an equality filter is put in front. For example, with Price and
            // Shop this gives " Shop=@Shop AND (Price BETWEEN @value1 AND @value2)".
            var queryChild2 = string.IsNullOrEmpty(column2) ? queryChild : " " + column2 + "=@" + column2 + " AND (" + queryChild + ")";
            // When column3 is set, the result is rebuilt from column2 and column3 directly and
            // queryChild2 is discarded. That gives " (Shop=@Shop AND Area=@Area) AND (Price
            // BETWEEN ...)".
            var query = string.IsNullOrEmpty(column3) ? queryChild2 : " (" + column2 + "=@" + column2 + " AND " + column3 + "=@" + column3 + ") AND (" + queryChild + ")";
            return query;
        }

        public static string WhereQuery(string column1, string operator1, string column2, string operator2, string joinCondition)
        {
            // joinCondition is the connective between the two tests, such as "AND" or "OR".
            var query = column1 + " " + operator1 + " @" + column1 +
                        "  " + joinCondition + "  " + column2 + " " + operator2 + " @" + column2;
            return query;
        }

        public static string WhereMultipleQuery(string column1, string operator1, string column2, string operator2, string joinCondition, string joinCondition2, string column3, string operator3)
        {
            // The first two tests are joined by joinCondition and the third by joinCondition2, all
            // without added parentheses, so SQL operator precedence decides the grouping.
            var query = column1 + " " + operator1 + " @" + column1 +
                        "  " + joinCondition + "  " + column2 + " " + operator2 + " @" + column2 + " " + joinCondition2 + " " + column3 + " " + operator3 + " @" + column3 + " ";
            return query;
        }

        public static string WhereMultipleQuery(string column1, string operator1, string column2, string operator2, string joinCondition, string condition2, string joinCondition2, string column3, string operator3, string column4, string operator4)
        {
            // The order is column1, joinCondition, column2, joinCondition2, column3, condition2,
            // column4. The last test is written with no space before its "@".
            var query = column1 + " " + operator1 + " @" + column1 +
                        "  " + joinCondition + "  " + column2 + " " + operator2 + " @" + column2 + " " + joinCondition2 + " " + column3 + " " + operator3 + " @" + column3 + " " + condition2 + " " + column4 + " " + operator4 + "@" + column4;
            return query;
        }

        public static string JoinQuery(DbTable dbTable1, DbTable dbTable2, string conditionName1, string conditionName2)
        {
            var dbTable1ColumnNames = DbTableHelper.GetColumnsStringForQuery(dbTable1, false);
            var dbTable2ColumnNames = DbTableHelper.GetColumnsStringForQuery(dbTable2, true);
            // Each table is aliased as its name plus "A". For example, Users and Orders become
            // UsersA and OrdersA, joined on UsersA.conditionName1 = OrdersA.conditionName2.
            var query = "SELECT " + dbTable1ColumnNames + ", " + dbTable2ColumnNames + " FROM " + dbTable1.Name + " AS " + dbTable1.Name + "A INNER JOIN " + dbTable2.Name +
                        " AS " + dbTable2.Name + "A ON " + dbTable1.Name + "A." + conditionName1 + "=" + dbTable2.Name + "A." + conditionName2;
            return query;
        }

        public static string ContainsQuery(string column1, bool ignoreCase)
        {
            // The fragment holds no % wildcards, so any pattern characters must be in the bound
            // parameter value.
            var query = column1 + "  LIKE   @" + column1;
            if (ignoreCase)
            {
                // UPPER wraps both the column and the parameter, so the match ignores case.
                query = "UPPER(" + column1 + ")  LIKE  UPPER(@" + column1 + ")";
            }
            return query;
        }

        public static string ContainsQuery(string column1, string column2, string joinCondition, bool ignoreCase)
        {
            var query = column1 + "  LIKE   @" + column1 + "  " + joinCondition + " " + column2 + "  LIKE  @" + column2;
            if (ignoreCase)
            {
                // In the case-insensitive form, both LIKE tests are wrapped in UPPER and still
                // joined by joinCondition.
                query = "UPPER(" + column1 + ")  LIKE UPPER(@" + column1 + ") " + joinCondition + "  UPPER(" + column2 + ")  LIKE  UPPER(@" + column2 + ")";
            }
            return query;
        }
    }
}
