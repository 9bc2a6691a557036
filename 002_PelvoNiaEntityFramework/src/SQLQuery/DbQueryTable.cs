/*
 * Turns lambda expressions over an entity type into a QueryTable that holds the table name and up
 * to two column comparisons. Each method does its work on a new thread that it starts and joins at
 * once, so the caller blocks just as with a direct call. The lambda fills only the local
 * QueryTable and the captured exception slot, and both are read after Join. GetTable keeps just a
 * column name, while GetQueryTableFromExpression also carries operators, values and the operand
 * that joins two comparisons.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Threading;
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.TableDesign;

namespace PelvoNia.EntityFramework.SQLQuery
{
    public static class DbQueryTable
    {
        /// <summary>
        /// The table name comes from T. A null columnExpression leaves LeftColumn unset; a given
        /// one yields its column name with an empty Condition and Value.
        /// </summary>
        public static QueryTable GetTable<T>(this Expression<Func<T, object>> columnExpression) where T : class
        {
            var queryTable = new QueryTable();
            lock (queryTable)
            {
                ExceptionDispatchInfo thrown = null;
                var myThread = new Thread(() =>
                {
                    try
                    {
                        string tableName = DbTableHelper.GetTableName(typeof(T));
                        queryTable.Name = tableName;
                        if (columnExpression != null)
                        {

                            string columnName = ExtensionHelper.GetNameFromExpression(columnExpression);
                            queryTable.LeftColumn = new QueryColumn()
                            {
                                Name = columnName,
                                Condition = "",
                                Value = ""
                            };
                        }
                    }
                    // What the thread throws is kept and thrown again on the caller's thread after Join.
                    catch (Exception e) { thrown = ExceptionDispatchInfo.Capture(e); }
                });
                myThread.Start(); // start the thread  
                myThread.Join(); // wait for the thread to finish  
                // Throw keeps the original stack trace, so a parser error surfaces here as if it
                // had been thrown directly.
                thrown?.Throw();
                return queryTable;
            }
        }

        /// <summary>
        /// IncludeObject is handed to ExpressionHelper before parsing. With isWildCardEnble set,
        /// each value is wrapped in percent signs: "ann" becomes "%ann%", and a null value becomes
        /// "%%".
        /// </summary>
        public static QueryTable GetQueryTableFromExpression<T>(this Expression<Func<T, bool>> expression, Object IncludeObject, bool isWildCardEnble = false)
         where T : class
        {
            var queryTable = new QueryTable();
            lock (queryTable)
            {
                ExceptionDispatchInfo thrown = null;
                var myThread = new Thread(() =>
                {
                    try
                    {
                        // A fresh T is created to pass to the parser, so T needs a constructor
                        // that Activator can call without arguments; if it has none, the exception
                        // is rethrown on the caller.
                        var obj = Activator.CreateInstance(typeof(T));
                        // IncludedObject is kept per thread, and this thread is the one that parses.
                        ExpressionHelper.IncludedObject = IncludeObject;
                        var (operand, builders) = ExpressionHelper.GetFromExpressions(expression, obj);
                        string callOperand = operand;
                        var columns = builders.ToArray();
                        queryTable.Name = DbTableHelper.GetTableName(typeof(T));
                        // GetFromExpressions gives at most two comparisons; a third is refused there.
                        if (columns.Length == 1)
                        {
                            // One comparison fills only LeftColumn and leaves Operand unset. With
                            // no comparisons, only the table name is filled.
                            queryTable.LeftColumn = new QueryColumn()
                            {
                                Name = columns[0].columnName,
                                Condition = columns[0].Operator,
                                Value = isWildCardEnble ? "%" + columns[0].value?.ToString() + "%" : columns[0].value
                            };

                        }
                        else if (columns.Length > 1)
                        {
                            queryTable.LeftColumn = new QueryColumn()
                            {
                                Name = columns[0].columnName,
                                Condition = columns[0].Operator,
                                Value = isWildCardEnble ? "%" + columns[0].value?.ToString() + "%" : columns[0].value,
                            };
                            // With two comparisons the second becomes RightColumn, and Operand is
                            // set only in this branch.
                            queryTable.RightColumn = new QueryColumn()
                            {
                                Name = columns[1].columnName,
                                Condition = columns[1].Operator,
                                Value = isWildCardEnble ? "%" + columns[1].value?.ToString() + "%" : columns[1].value,
                            };
                            queryTable.Operand = callOperand;
                        }
                    }
                    // What the thread throws is kept and thrown again on the caller's thread after Join.
                    catch (Exception e) { thrown = ExceptionDispatchInfo.Capture(e); }
                });
                myThread.Start(); // start the thread  
                myThread.Join(); // wait for the thread to finish  
                thrown?.Throw();
                return queryTable;
            }
        }
    }
}
