using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Models;
using PelvoNia.EntityFramework.Query;
using PelvoNia.EntityFramework.SQLQuery;
using PelvoNia.EntityFramework.TableDesign;
using PelvoNia.EntityFramework.V3.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PelvoNia.EntityFramework.V2
{
    public static class DbSetExtension
    {
        /// <summary>
        /// Include the foreign property data, passing the instance types of the foreign table and an instance
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="data">instance types of the foreign table</param>
        /// <returns></returns>
        public static DbSet<T> Include<T>(this DbSet<T> dbSet, object data) where T : class
        {
            // Stored on the set and read by later expression parsing, so Include must come before
            // Where, Between or Contains.
            dbSet._include = data;
            return dbSet;
        }

        /// <summary>
        /// Count data
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Expression column</param>
        /// <returns></returns>
        public static DbSet<T> Count<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            var queryTable = columnExpression.GetTable<T>();
            if (queryTable.LeftColumn != null)
            {
                // A null LeftColumn means the expression named no column, so the count falls back
                // to COUNT(*).
                dbSet._functions = DbQueryStore.GetCountQuery(dbSet._functions, queryTable.LeftColumn.Name);
            }
            else
            {
                dbSet._functions = DbQueryStore.GetCountQuery(dbSet._functions, "*");
            }
            return dbSet;
        }

        /// <summary>
        /// to retrieve the maximum value for the dbset
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Expression column</param>
        /// <returns></returns>
        public static DbSet<T> Max<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            var queryTable = columnExpression.GetTable<T>();
            if (queryTable.LeftColumn != null)
            {
                // Replaces any function chosen earlier rather than combining with it; only the
                // last aggregate or Take is kept.
                dbSet._functions = DbQueryStore.MaxQuery(queryTable.LeftColumn.Name);
            }
            return dbSet;
        }

        /// <summary>
        /// to retrieve the minimum value for the dbset
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Expression column</param>
        /// <returns></returns>
        public static DbSet<T> Min<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            var queryTable = columnExpression.GetTable<T>();
            if (queryTable.LeftColumn != null)
            {
                dbSet._functions = DbQueryStore.MinQuery(queryTable.LeftColumn.Name);
            }
            return dbSet;
        }

        /// <summary>
        /// to retrieve the average value for the dbset
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Expression column</param>
        /// <returns></returns>
        public static DbSet<T> Avg<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            var queryTable = columnExpression.GetTable<T>();
            if (queryTable.LeftColumn != null)
            {

                dbSet._functions = DbQueryStore.AvgQuery(queryTable.LeftColumn.Name);
            }
            return dbSet;
        }

        /// <summary>
        /// Retrieve the total sum for the dbset
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Expression column</param>
        /// <returns></returns>
        public static DbSet<T> Sum<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            var queryTable = columnExpression.GetTable<T>();
            if (queryTable.LeftColumn != null)
            {
                dbSet._functions = DbQueryStore.SumQuery(queryTable.LeftColumn.Name);
            }
            return dbSet;
        }

        /// <summary>
        /// Select the taget dbset and take the number of rows
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="number">Number of rows</param>
        /// <returns></returns>
        public static DbSet<T> Take<T>(this DbSet<T> dbSet, int number) where T : class
        {
            dbSet._functions = DbQueryStore.TakeQuery(number);
            return dbSet;
        }

        /// <summary>
        /// Query condition columns equal to value
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Expression column</param>
        /// <returns></returns>
        public static DbSet<T> Where<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression) where T : class
        {
            if (columnExpression == null) throw new DatabaseException("the expression can not be null");
            dbSet.queryTable = columnExpression.GetQueryTableFromExpression<T>(dbSet._include, false);

            if (dbSet.queryTable.RightColumn == null)
            {
                // A single comparison; a two-part expression takes the other branch with its
                // joining operand.
                dbSet._where = DbQueryStore.WhereQuery(dbSet.queryTable.LeftColumn.Name, dbSet.queryTable.LeftColumn.Condition);

            }
            else
            {
                dbSet._where = DbQueryStore.WhereQuery(dbSet.queryTable.LeftColumn.Name, dbSet.queryTable.LeftColumn.Condition, dbSet.queryTable.RightColumn.Name, dbSet.queryTable.RightColumn.Condition, dbSet.queryTable.Operand);
            }
            return dbSet;
        }

        /// <summary>
        /// Query BETWEEN next to the two values 
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="column">Column between value</param>
        /// <param name="value1">value 1</param>
        /// <param name="value2">value 2</param>
        /// <returns></returns>
        public static DbSet<T> Between<T>(this DbSet<T> dbSet, Expression<Func<T, object>> column, object value1, object value2, Expression<Func<T, bool>> columnExpression = null) where T : class
        {
            if (column == null) throw new DatabaseException("the expression can not be null");
            var queryTable = column.GetTable<T>();
            // The column name is kept before LeftColumn is overwritten, because LeftColumn and
            // RightColumn are reused to carry the two range values.
            var columnName = queryTable.LeftColumn.Name;
            // Names "value1" and "value2" match the @value1 and @value2 placeholders in the
            // BETWEEN text.
            queryTable.LeftColumn = new QueryColumn()
            {
                Name = "value1",
                Value = value1
            };
            queryTable.RightColumn = new QueryColumn()
            {
                Name = "value2",
                Value = value2
            };

            var columnName1 = "";
            var columnName2 = "";

            if (columnExpression != null)
            {
                var query = columnExpression.GetQueryTableFromExpression<T>(dbSet._include, false);
                // The extra filter's columns travel in the additional slots so their values are
                // bound alongside the range values.
                queryTable.AdditionalColumn1 = query.LeftColumn;
                queryTable.AdditionalColumn2 = query.RightColumn;
                columnName1 = query?.LeftColumn?.Name ?? "";
                columnName2 = query?.RightColumn?.Name ?? "";
            }

            dbSet.queryTable = queryTable;
            // A leading space is prepended to the BETWEEN text before it is stored as the filter.
            dbSet._where = " " + DbQueryStore.BetweenQuery(columnName, columnName1, columnName2);

            return dbSet;
        }

        /// <summary>
        /// Query multiple expression
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Column exception</param>
        /// <param name="additionalExpression">Additinal column exception</param>
        /// <returns></returns>
        public static DbSet<T> WhereMultiple<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression, Expression<Func<T, bool>> additionalExpression) where T : class
        {
            if (columnExpression == null) throw new DatabaseException("the expression can not be null");
            dbSet.queryTable = columnExpression.GetQueryTableFromExpression<T>(dbSet._include, false);
            var queryTable2 = additionalExpression.GetQueryTableFromExpression<T>(dbSet._include, false);

            if (dbSet.queryTable.RightColumn == null)
            {
                // Three shapes: single first condition, compound first with single second, or both
                // compound; the second expression is always joined with AND.
                dbSet._where = DbQueryStore.WhereMultipleQuery(dbSet.queryTable.LeftColumn.Name, dbSet.queryTable.LeftColumn.Condition, queryTable2.LeftColumn.Name, queryTable2.LeftColumn.Condition);
            }
            else if (queryTable2.RightColumn == null)
            {
                dbSet._where = DbQueryStore.WhereMultipleQuery(dbSet.queryTable.LeftColumn.Name, dbSet.queryTable.LeftColumn.Condition, dbSet.queryTable.RightColumn.Name, dbSet.queryTable.RightColumn.Condition, dbSet.queryTable.Operand, "AND", queryTable2.LeftColumn.Name, queryTable2.LeftColumn.Condition);
            }
            else
            {
                dbSet._where = DbQueryStore.WhereMultipleQuery(dbSet.queryTable.LeftColumn.Name, dbSet.queryTable.LeftColumn.Condition, dbSet.queryTable.RightColumn.Name, dbSet.queryTable.RightColumn.Condition, dbSet.queryTable.Operand, "AND", queryTable2.Operand, queryTable2.LeftColumn.Name, queryTable2.LeftColumn.Condition, queryTable2.RightColumn.Name, queryTable2.RightColumn.Condition);
            }

            // Stored after the filter text so the second expression's values are bound with the
            // first.
            dbSet.queryTable.AdditionalColumn1 = queryTable2.LeftColumn;
            dbSet.queryTable.AdditionalColumn2 = queryTable2.RightColumn;

            return dbSet;
        }

        /// <summary>
        /// Query string LIKE '%%'
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Column expression</param>
        /// <param name="stringComparison">if ignore = 'StringComparison.OrdinalIgnoreCase', if not = 'StringComparison.Ordinal'</param>
        /// <returns></returns>
        public static DbSet<T> Contains<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase) where T : class
        {
            if (columnExpression == null) throw new DatabaseException("the expression can not be null");
            dbSet.queryTable = columnExpression.GetQueryTableFromExpression<T>(dbSet._include, true);
            // Only OrdinalIgnoreCase selects case-insensitive matching; every other comparison
            // value is treated as case-sensitive.
            var ignoreCase = stringComparison == StringComparison.OrdinalIgnoreCase;

            if (dbSet.queryTable.RightColumn == null)
            {
                dbSet._where = DbQueryStore.ContainsQuery(dbSet.queryTable.LeftColumn.Name, ignoreCase);

            }
            else
            {
                dbSet._where = DbQueryStore.ContainsQuery(dbSet.queryTable.LeftColumn.Name, dbSet.queryTable.RightColumn.Name, dbSet.queryTable.Operand, ignoreCase);
            }

            return dbSet;
        }

        /// <summary>
        /// Copy the matching data into another table
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="type">to table class type</param>
        /// <param name="columnExpression">query expression</param>
        /// <returns></returns>
        public static DbSet<T> CopyTo<T>(this DbSet<T> dbSet, Type type, Expression<Func<T, bool>> columnExpression) where T : class
        {
            if (columnExpression == null) throw new DatabaseException("the expression can not be null");
            dbSet.queryTable = columnExpression.GetQueryTableFromExpression<T>(dbSet._include, false);
            // Column lists for both tables come from fresh default instances, so each type needs a
            // public parameterless constructor.
            var fromColumns = (DbTable)EntityConnection.EntityConnection.Switch(typeof(T), Activator.CreateInstance(typeof(T)), EntityConnection.SwitchType.Insert);
            var toTable = (DbTable)EntityConnection.EntityConnection.Switch(type, Activator.CreateInstance(type), EntityConnection.SwitchType.Insert);
            var sqlQuery = new DbQuery(fromColumns);
            // Where reparses the expression and overwrites queryTable and _where on this same set;
            // its values are what get bound.
            var dbSetQuery = dbSet.Where(columnExpression);
            var sqlQueryCopy = sqlQuery.CopyTableSQL(toTable) + " WHERE " + dbSetQuery._where;
            // Runs immediately rather than on a later ToIEnumerable, and leaves _where set on the
            // set afterwards.
            dbSet._engine.ExecuteNoQuery(sqlQueryCopy, dbSetQuery.queryTable).Wait();

            return dbSet;
        }

        /// <summary>
        /// Inner join target dbset with another table
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="type">to table class type</param>
        /// <param name="columnName1">join column on target table</param>
        /// <param name="columnName2">join column on inner to table</param>
        /// <returns></returns>
        public static IEnumerable<T> InnerJoin<T>(this DbSet<T> dbSet, Type type, Expression<Func<T, object>> columnName1, Expression<Func<T, object>> columnName2) where T : class
        {
            if (columnName1 == null || columnName2 == null) throw new DatabaseException("the expression can not be null");
            var queryTable1 = columnName1.GetTable<T>();
            var queryTable2 = columnName2.GetTable<T>();
            var fromTable = (DbTable)EntityConnection.EntityConnection.Switch(typeof(T), Activator.CreateInstance(typeof(T)), EntityConnection.SwitchType.Insert);
            var joinTable = (DbTable)EntityConnection.EntityConnection.Switch(type, Activator.CreateInstance(type), EntityConnection.SwitchType.Insert);
            // Only the first named column of each expression is used as a join key.
            var sqlQueryCopy = DbQueryStore.JoinQuery(fromTable, joinTable, queryTable1.LeftColumn.Name, queryTable2.LeftColumn.Name);
            // An empty QueryTable is passed because the join has no filter parameters to bind.
            return dbSet._engine.ExecuteReaderToObject<T>(sqlQueryCopy, new QueryTable(), false);
        }

        /// <summary>
        /// Query in order
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Order column expression</param>
        /// <param name="orderBy">order list type</param>
        /// <returns></returns>
        public static DbSet<T> OrderBy<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression, PelvoNia.EntityFramework.OrderBy orderBy = PelvoNia.EntityFramework.OrderBy.Ascending) where T : class
        {
            if (columnExpression == null) throw new DatabaseException("the expression can not be null");
            var queryTable = columnExpression.GetTable<T>();
            var orderType = orderBy == PelvoNia.EntityFramework.OrderBy.Ascending ? "ASC" : "DESC";
            // Only the last OrderBy call is kept; it replaces earlier ordering.
            dbSet._orderBy = DbQueryStore.OrderQuery(queryTable.LeftColumn.Name, orderType);
            return dbSet;
        }

        /// <summary>
        /// Query in order descending
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <param name="columnExpression">Order column expression</param>
        /// <returns></returns>
        public static DbSet<T> OrderByDescending<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            return OrderBy(dbSet, columnExpression, PelvoNia.EntityFramework.OrderBy.Descending);
        }

        private static string querySQL<T>(DbSet<T> dbSet) where T : class
        {
            // With no prior Where or Between, the table name is taken from the type so a bare
            // query still has a FROM target.
            dbSet.queryTable ??= new QueryTable
            {
                Name = DbTableHelper.GetTableName(typeof(T))
            };
            // _orderBy is appended with no separating space, so the stored order text must begin
            // with its own space.
            var sqlQuery = "SELECT " + (!string.IsNullOrEmpty(dbSet._functions) ? dbSet._functions : "*") + " FROM " + dbSet.queryTable.Name + (!string.IsNullOrEmpty(dbSet._where) ? " WHERE " + dbSet._where : string.Empty) + (!string.IsNullOrEmpty(dbSet._orderBy) ? dbSet._orderBy : string.Empty);
            return sqlQuery;
        }

        /// <summary>
        /// Convert target dbset to object type table
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <typeparam name="TOut">to convert table type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <returns></returns>
        public static TOut ToObject<T, TOut>(this DbSet<T> dbSet) where T : class
        {
            // The work runs on another task but .Result blocks the caller, so the call is still
            // synchronous.
            var newTask = Task.Factory.StartNew<TOut>(() =>
            {
                var sqlQuery = querySQL(dbSet);
                var data = dbSet._engine.ExecuteReaderToObject<TOut>(sqlQuery, dbSet.queryTable, false);
                // Builder state is cleared after each run so the next chain on this set starts
                // empty.
                dbSet._functions = string.Empty;
                dbSet._where = string.Empty;
                dbSet._orderBy = string.Empty;
                dbSet.queryTable = null;
                // No row, or a null result, maps to default.
                return data == null ? default : data.FirstOrDefault();
            });
            return newTask.Result;
        }

        /// <summary>
        /// Convert target dbset to a IEnumerable table
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <returns></returns>
        public static IEnumerable<T> ToIEnumerable<T>(this DbSet<T> dbSet) where T : class
        {
            var newTask = Task.Factory.StartNew<IEnumerable<T>>(() =>
            {
                var sqlQuery = querySQL(dbSet);
                var data = dbSet._engine.ExecuteReaderToObject<T>(sqlQuery, dbSet.queryTable, false);
                dbSet._functions = string.Empty;
                dbSet._where = string.Empty;
                dbSet._orderBy = string.Empty;
                dbSet.queryTable = null;
                return data;
            });
            return newTask.Result;
        }

        /// <summary>
        /// Enumerates the Dbset, returning the first element.
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <returns></returns>
        public static T FirstOrDefault<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression) where T : class
        {
            var newTask = Task.Factory.StartNew<T>(() =>
            {
                var dbRes = dbSet.Where(columnExpression);
                // TOP 1 with no ORDER BY returns any one matching row, not a fixed one.
                var sqlQuery = "SELECT TOP 1 * FROM " + dbRes.queryTable.Name + " WHERE " + dbRes._where;
                var data = dbSet._engine.ExecuteReaderToObject<T>(sqlQuery, dbRes.queryTable, false);
                dbSet._functions = string.Empty;
                dbSet._where = string.Empty;
                dbSet._orderBy = string.Empty;
                dbSet.queryTable = null;
                return data == null ? default : data.FirstOrDefault();
            });
            return newTask.Result;
        }

        /// <summary>
        /// Enumerates the Dbset, returning the last element.
        /// </summary>
        /// <typeparam name="T">Target dbset type</typeparam>
        /// <param name="dbSet">Target dbset</param>
        /// <returns></returns>
        public static T LastOrDefault<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression, Expression<Func<T, object>> orerByColumnExpression) where T : class
        {
            var newTask = Task.Factory.StartNew<T>(() =>
            {
                var dbRes = dbSet.Where(columnExpression);
                // Descending order plus TOP 1 makes the last row by that column come out first.
                var dbOrderBy = dbSet.OrderByDescending(orerByColumnExpression);
                var sqlQuery = "SELECT TOP 1 * FROM " + dbRes.queryTable.Name + " WHERE " + dbRes._where + " " + dbOrderBy._orderBy;
                var data = dbSet._engine.ExecuteReaderToObject<T>(sqlQuery, dbRes.queryTable, false);
                dbSet._functions = string.Empty;
                dbSet._where = string.Empty;
                dbSet._orderBy = string.Empty;
                dbSet.queryTable = null;
                return data == null ? default : data.FirstOrDefault();
            });
            return newTask.Result;
        }
    }
}
