/*
 * Builds and runs SQL Server paging queries through the injected DbEngine. A COUNT query yields
 * the list of page numbers, and OFFSET/FETCH queries return one page from a single table or from
 * an inner join of two tables. Each query first calls GetNodes, which turns an optional filter
 * expression into a SQL fragment plus parameter nodes. GetNodes also adds an equality or whole-day
 * date filter parsed from a "name:value" string. GetWhereCondition joins these pieces, and the
 * same node list goes to ExecuteReaderToObject as the query parameters, so placeholder names in
 * the SQL must match the node names.
 */
namespace PelvoNia.EntityFramework.Pagination
{
    using PelvoNia.EntityFramework.Engine;
    using PelvoNia.EntityFramework.Helpers;
    using PelvoNia.EntityFramework.Models;
    using PelvoNia.EntityFramework.SQLQuery;
    using PelvoNia.EntityFramework.TableDesign;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;


    public class Paging
    {
        /// <summary>
        /// The engine comes from the caller and is shared by every query this instance runs.
        /// </summary>
        private readonly DbEngine _engine;
        public Paging(DbEngine dbEngine)
        {
            _engine = dbEngine;
        }


        /// <summary>
        /// This method generate pagination number based record perpage given
        /// </summary>
        /// <typeparam name="T">given data type</typeparam>
        /// <param name="recordPerPage">recoord to be return perpage i.e number of recoords per perpage</param>
        /// <param name="expression">the given expressions as Func of T</param>
        public IEnumerable<int> GetPagination<T>(int recordPerPage,
            Expression<Func<T, bool>> expression,
            string extralColumnValue,
            int startIndex = 1)
        {
            string table = DbTableHelper.GetTableName(typeof(T));
            IEnumerable<Decimal> list = null;

            var nodes = GetNodes(expression, extralColumnValue);
            var whereQuery = GetWhereCondition(nodes.Item1, nodes.Item2, String.Empty, nodes.Item3);

            string query = "SELECT COUNT(*) FROM " + table +
                (!String.IsNullOrEmpty(whereQuery) ? " WHERE " + whereQuery : "");

            // The count is read as decimal so the page calculation below divides without integer
            // truncation.
            list = _engine.ExecuteReaderToObject<Decimal>(query, nodes.Item4);
            if (list != null)
            {
                if (list.Any())
                {
                    // For example, 25 rows at 10 per page gives 2.5, which rounds up to 3 pages
                    // and then to [1,2,3] with the default startIndex. A recordPerPage of 0 throws
                    // DivideByZeroException.
                    Decimal pagenumber = Math.Ceiling(list.First() / recordPerPage);
                    return _pagination(startIndex, pagenumber);
                }
            }
            // Returns null, not an empty list, when the count query returns no rows.
            return null;
        }


        #region Calculate Pagination


        /// <summary>
        /// Lists startIndex up to number inclusive, so startIndex 2 with 3 pages gives [2,3]. A
        /// startIndex past the last page gives an empty list, while zero pages gives null.
        /// </summary>
        private IEnumerable<int> _pagination(int startIndex, decimal number)
        {
            List<int> paginationNumber = new List<int>();
            if (number > decimal.Zero)
            {
                for (int i = startIndex; i <= number; i++)
                {
                    paginationNumber.Add(i);
                }

                return paginationNumber;
            }

            return null;
        }

        #endregion

        #region build Query



        /// <summary>
        /// A null expression yields null rather than an empty QueryTable.
        /// </summary>
        private QueryTable GetQueryTable<T>(Expression<Func<T, bool>> columnExpression) where T : class
        {
            if (columnExpression != null)
            {
                var queryTable = DbQueryTable.GetQueryTableFromExpression(columnExpression, null);
                return queryTable;
            }
            else
                return null;
        }
        #endregion


        #region paginationPerPage


        /// <summary>
        /// LeftColumn carries lesserPages under the fixed name LesserPage, and the two given
        /// columns fill RightColumn and AdditionalColumn1.
        /// </summary>
        private QueryTable GetQueryTable<T>(QueryColumn queryColumn, QueryColumn queryColumn2,
            Decimal lesserPages, Decimal greaterPages) where T : class
        {
            QueryTable queryTable = new QueryTable
            {
                LeftColumn = new QueryColumn { Name = "LesserPage", Value = lesserPages },
                RightColumn = queryColumn,
                AdditionalColumn1 = queryColumn2
            };

            return queryTable;
        }

        private string _getConditionalQuery(string columName, string columnName2, string condition)
        {
            if (String.IsNullOrEmpty(columName) && String.IsNullOrEmpty(columnName2))
            {
                return condition;
            }
            else if (!String.IsNullOrEmpty(columName) && String.IsNullOrEmpty(columnName2))
            {
                return (!String.IsNullOrEmpty(condition)) ?
                    $"{condition} AND {columName}=@{columName}" : $" WHERE {columName}=@{columName}";
            }
            else if (!String.IsNullOrEmpty(columName) && !String.IsNullOrEmpty(columnName2))
            {
                return (!String.IsNullOrEmpty(condition)) ?
                    $"{condition} AND ({columName}=@{columName} AND {columnName2}=@{columnName2})" : $" WHERE {columName}=@{columName} AND {columnName2}=@{columnName2}";
            }
            else
                return condition;
        }


        private string GetWhereCondition(string expressionQuery, string extralcolumnName,
            string rowCondition, bool isDate)
        {
            if (String.IsNullOrEmpty(expressionQuery) && String.IsNullOrEmpty(extralcolumnName))
            {
                return rowCondition;
            }
            else if (String.IsNullOrEmpty(expressionQuery) && !String.IsNullOrEmpty(extralcolumnName))
            {
                if (isDate)
                {
                    return $"{(!String.IsNullOrEmpty(rowCondition) ? rowCondition + " AND " : "")}" + $"  ([{extralcolumnName}]  BETWEEN @Date_1 AND @Date_2 )";
                }
                else
                    return "[" + extralcolumnName + "]=@" + extralcolumnName + (!String.IsNullOrEmpty(rowCondition) ? " AND " + rowCondition : "");
            }
            else if (!String.IsNullOrEmpty(expressionQuery) && String.IsNullOrEmpty(extralcolumnName))
            {
                return expressionQuery + (!String.IsNullOrEmpty(rowCondition) ? " AND " + rowCondition : "");
            }
            else if (!String.IsNullOrEmpty(expressionQuery) && !String.IsNullOrEmpty(extralcolumnName))
            {

                if (isDate)
                {
                    return $"({expressionQuery} {(!String.IsNullOrEmpty(rowCondition) ? " AND " + rowCondition : "")})" +
                        $"  AND ([{extralcolumnName}]  BETWEEN @Date_1 AND @Date_2 )";
                }
                else
                    return "(" + expressionQuery + ") AND ([" + extralcolumnName + "]=@" + extralcolumnName +
                (!String.IsNullOrEmpty(rowCondition) ? " AND " + rowCondition + " )" : " )");
            }
            else
                return "";
        }

        /// <summary>
        /// Returns four things: the expression's SQL fragment, the extra column name (or empty),
        /// whether its value parsed as a date, and the parameter list that both parts' placeholders
        /// refer to. Without an expression the list starts empty, so the extra column's parameters
        /// still have a place.
        /// </summary>
        private (string, string, bool, List<ExpressionNode>) GetNodes<T>(Expression<Func<T, bool>> columnExpression, string extralColumnValue)
        {
            List<ExpressionNode> queryExpressionNode;
            var query = "";
            if (columnExpression != null)
            {
                var condition = ExpressionQuery.GetExpressionNode(columnExpression.Body);
                query = condition.Item2;
                queryExpressionNode = condition.Item1;
            }
            else { queryExpressionNode = new List<ExpressionNode>(); }

            var queryColumn = GetQueryColumn(extralColumnValue);

            var isDate = false;
            if (queryColumn != null)
            {
                // Any value DateTime.TryParse accepts switches the filter to a date range instead
                // of an equality.
                isDate = DateTime.TryParse(queryColumn.Value.ToString(), out DateTime createDate);

                if (isDate)
                {
                    // The range spans the whole day from 00:00:00 to 23:59:59, so any time part in
                    // the value is dropped.
                    DateTime firstSearchDate = new DateTime(createDate.Year, createDate.Month, createDate.Day, 0, 0, 0);
                    DateTime secondSearchDate = new DateTime(createDate.Year, createDate.Month, createDate.Day, 23, 59, 59);
                    queryExpressionNode.Add(new ExpressionNode { Name = "@Date_1", Value = firstSearchDate });
                    queryExpressionNode.Add(new ExpressionNode { Name = "@Date_2", Value = secondSearchDate });
                }
                else
                {
                    // The node name carries the @ prefix to match the "@" + name placeholder in
                    // the WHERE text.
                    queryExpressionNode.Add(new ExpressionNode { Name = "@" + queryColumn.Name, Value = queryColumn.Value });
                }
            }

            return (query, queryColumn?.Name ?? String.Empty, isDate, queryExpressionNode);
        }


        public IEnumerable<T> _getPerPage<T>(int recordPerPage, int currentPageNumber,
           Expression<Func<T, bool>> columnExpression, string extralColumnValue,
           bool decendingOrder) where T : class
        {
            // Page numbers start at 1; zero or negative pages throw DatabaseException before any
            // SQL is built.
            if (currentPageNumber < 1) throw new DatabaseException("current PageNumber can not be less than 1");

            // OFFSET skips all earlier pages: 10 per page on page 3 gives an offset of 20 and
            // fetches rows 21 to 30.
            decimal lowerNumber = Math.Abs((decimal)recordPerPage * ((decimal)currentPageNumber - 1));
            decimal upperNumber = Math.Abs((decimal)recordPerPage * currentPageNumber);

            var nodes = GetNodes(columnExpression, extralColumnValue);

            var table = DbTableHelper.GetTableName(typeof(T));



            var whereQuery = GetWhereCondition(nodes.Item1, nodes.Item2, String.Empty, nodes.Item3);
            var columns = EntityHelper.GetColumnsAsString<T>(true);
            // SQL Server requires ORDER BY for OFFSET/FETCH. Ordering here is fixed to CreatedAt
            // DESC, so the table must have a CreatedAt column. OPTION (RECOMPILE) asks SQL Server
            // to compile a new plan on every run.
            var query = $"SELECT {columns} " +
                $" FROM {table}" +
                $" {(!String.IsNullOrEmpty(whereQuery) ? " WHERE " + whereQuery : "")}" +
                $" ORDER BY CreatedAt DESC " +
                $" OFFSET {lowerNumber} ROWS FETCH NEXT {recordPerPage} ROW ONLY " +
                $"OPTION (RECOMPILE)";
            return _engine.ExecuteReaderToObject<T>(query, nodes.Item4, true);
        }

        public IEnumerable<Treturn> _getInnerJoinPerPage<Table1, Table2, Treturn>(int recordPerPage, int currentPageNumber,
           Expression<Func<Table1, bool>> table1Expression, Expression<Func<Table2, bool>> table2Expression, string extralColumnValue,
           bool decendingOrder, List<ReplaceColumnValue> replaceColumnValues = null) where Table1 : class
                                                                          where Table2 : class
        {
            if (currentPageNumber < 1) throw new DatabaseException("current PageNumber can not be less than 1");

            decimal lowerNumber = Math.Abs((decimal)recordPerPage * ((decimal)currentPageNumber - 1));
            decimal upperNumber = Math.Abs((decimal)recordPerPage * currentPageNumber);

            var nodes = GetNodes(table1Expression, extralColumnValue);

            var table = DbTableHelper.GetTableName(typeof(Table1));
            var table2 = DbTableHelper.GetTableName(typeof(Table2));
            var returnTable = DbTableHelper.GetTableName(typeof(Treturn));


            // table2Expression is dereferenced without a null check. It serves as the join
            // condition, which Helper.ConvertToInnerJoinString builds from its nodes and the two
            // aliases.
            var (nodes2, query) = ExpressionQuery.GetExpressionNode(table2Expression.Body);


            var whereQuery = GetWhereCondition(nodes.Item1, nodes.Item2, String.Empty, nodes.Item3);
            // Aliases are an underscore plus the lowercased table name; for example, Orders
            // becomes _orders.
            var tableAliasQuery = "_" + table.ToLower();
            var table2AliasQuery = "_" + table2.ToLower();

            var returnTableAliasQuery = "_" + returnTable.ToLower();

            var columns = EntityHelper.GetColumnsAsString<Treturn>(replaceColumnValues, returnTableAliasQuery, EntityHelper.GetReplacedTableAlias(tableAliasQuery, table2AliasQuery, returnTableAliasQuery));

            // The bracketed column in the WHERE text is rewritten to the first table's alias, so
            // "[Status]=@Status" becomes "_orders.Status=@Status". The first table is bracketed in
            // FROM but the second is not.
            var query2 = $"SELECT {columns} " +
                $" FROM [{table}] {tableAliasQuery} " +
                $"INNER JOIN {table2} {table2AliasQuery} ON {Helper.ConvertToInnerJoinString(nodes2, tableAliasQuery, table2AliasQuery)} " +
                $"{(!String.IsNullOrEmpty(whereQuery) ? " WHERE " + whereQuery.Replace("[", tableAliasQuery + ".").Replace("]", "") : "")}" +
                $" ORDER BY CreatedAt DESC " +
                $" OFFSET {lowerNumber} ROWS FETCH NEXT {recordPerPage} ROW ONLY " +
                $"OPTION (RECOMPILE)";
            return _engine.ExecuteReaderToObject<Treturn>(query2, nodes.Item4, true);
        }
        #endregion



        /// <summary>
        /// With the default empty extralColumnValue, GetQueryColumn returns null and no extra
        /// filter is added.
        /// </summary>
        public IEnumerable<T> GetPerPage<T>(int recordPerPage,
            int currentPageNumber,
            string extralColumnValue = "",
            Expression<Func<T, bool>> columnExpression = null, bool IsDecendingOrder = false) where T : class
        {
            var list = _getPerPage<T>(recordPerPage,
                currentPageNumber, columnExpression, extralColumnValue, IsDecendingOrder);
            return list;
        }

        public (QueryColumn, QueryColumn) GetQueryColumns(string columnValue)
        {
            // Splits on the first comma only and drops empty parts, so "a:1,b:2,c:3" gives column
            // a with "1" and column b with "2,c:3". An empty string gives (null, null); a null
            // string throws from Split.
            string[] queryComponents = columnValue.Split(',', 2,
                                StringSplitOptions.RemoveEmptyEntries);
            if (queryComponents.Length == 1)
            {
                return (GetQueryColumn(queryComponents[0]), null);
            }
            else if (queryComponents.Length == 2)
            {
                return (GetQueryColumn(queryComponents[0]), GetQueryColumn(queryComponents[1]));
            }
            else
                return (null, null);
        }

        private QueryColumn GetQueryColumn(string columnValue)
        {
            if (String.IsNullOrEmpty(columnValue)) return null;

            // Expects "name:value" and splits at the first colon, so the value may itself contain
            // colons: "Time:10:30" gives name Time and value "10:30". A missing name or value, as
            // in "Status:" or ":x", gives null because the empty part is removed.
            string[] queryComponents = columnValue.Split(':', 2,
                                StringSplitOptions.RemoveEmptyEntries);
            if (queryComponents.Length == 2)
            {
                // The name goes into the SQL text as both column and parameter name, so any
                // character other than letters, digits and underscore drops the whole filter; the
                // value goes only into a parameter.
                if (!queryComponents[0].All(c => char.IsLetterOrDigit(c) || c == '_')) return null;
                return new QueryColumn { Name = queryComponents[0], Value = queryComponents[1] };
            }

            return null;
        }
    }
}
