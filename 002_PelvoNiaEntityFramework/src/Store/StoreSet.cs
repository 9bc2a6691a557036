/*
 * Records and runs stored procedures for entity type T over a shared writer and parameter list.
 * While ExecuteStore.IsExecuted is true, Add, Update and Remove append T-SQL statements to the
 * writer. ExecuteReader then turns the recorded text into a procedure named after the method that
 * called it and creates it on the server. Otherwise those calls only collect entities, and
 * ExecuteReader runs the existing procedure of that name with parameter values built from them.
 * Create and Drop run table statements at once, and the paging methods pass straight through to
 * Paging.
 */
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Engine;
using PelvoNia.EntityFramework.Models;
using PelvoNia.EntityFramework.Pagination;
using PelvoNia.EntityFramework.Query;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PelvoNia.EntityFramework.Store
{
    public class StoreSet<T> where T : class
    {
        public readonly DbEngine _engine;
        internal readonly Paging paging;
        /// <summary>
        /// Add, Update and Remove each append their entity here. The list is cleared only when
        /// ExecuteReader builds or runs a procedure, and the entities supply the procedure's
        /// parameters in order.
        /// </summary>
        internal List<object> _parameters;
        public Procedure<T> Procedure;
        public Function<T> Function;
        internal T Entity { get; }
        internal StringWriter _writer, _function;
       
        internal StoreSet(DbEngine dbEngine, StringWriter writer, StringWriter function, List<object> parameters)
        {
            this._engine = dbEngine;
            paging = new Paging(dbEngine);
            _writer = writer;
            _function = function;
            _parameters = parameters;
            Procedure = new Procedure<T>(_writer);
            Function = new Function<T>(function);
        }

        public T Create(T entity)
        {
            var type = typeof(T);
            var properties = EntityConnection.EntityConnection.Switch(type, entity, SwitchType.Create);
            var Query = new DbQuery(properties);
            var sql = Query.CreateTableSQL(true);
            // Blocks until the statement has run; the entity is returned unchanged.
            _engine.ExcuteScalar(sql).Wait();
            return entity;
        }
        public T Add(T entity)
        {
            // The entity is added in both modes. While recording it feeds the declarations;
            // otherwise it supplies values when the procedure runs.
            this._parameters.Add(entity);
            if (ExecuteStore.IsExecuted)
            {

                var type = typeof(T);
                var properties = EntityConnection.EntityConnection.Switch(type, entity, SwitchType.Insert);
                var Query = new DbQuery(properties);
                // The Guid primary key is looked up on the Create view of the table, while the
                // Insert view is used for the statement itself.
                var identityColumn = EntityConnection.EntityConnection.Switch(type, entity, SwitchType.Create).Columns.FirstOrDefault(x => x.KeyType == DbKeyType.PRIMARY && x.Type == DbType.Guid);
                _writer.WriteLine("-- Insert " + properties.Name + " ");
                if (identityColumn != null)
                {
                    var query = Query.InsertStoreSQL(_parameters, identityColumn.Name);
                    // With a Guid key, a table variable holding that column is declared, e.g.
                    // "@Users__InsertTemp". The key is then copied into "@___Users_Id", the same
                    // name shape StoreParameters declares, so later statements in the body can use
                    // the new key.
                    _writer.WriteLine($"DECLARE @{properties.Name}__InsertTemp TABLE ({identityColumn.Name} UNIQUEIDENTIFIER);");
                    _writer.WriteLine(query);
                    _writer.WriteLine("");
                    _writer.WriteLine($"SELECT @___{properties.Name}_{identityColumn.Name} ={identityColumn.Name} FROM @{properties.Name}__InsertTemp;");
                }
                else
                {
                    var query = Query.InsertStoreSQL(_parameters, "");
                    _writer.WriteLine(query);
                }
                _writer.WriteLine("");
            }
            return entity;
        }
        public T Update(T entity, Expression<Func<T, bool>> expression = null)
        {
            try
            {
                this._parameters.Add(entity);
                if (ExecuteStore.IsExecuted)
                {
                    var type = typeof(T);
                    var properties = EntityConnection.EntityConnection.Switch(type, entity, SwitchType.Update);
                    var Query = new DbQuery(properties);
                    string conditionString = "";
                    if (expression != null)
                    {
                        // The filter is turned into condition text in Declared mode; with no
                        // filter an empty condition is passed.
                        var (expressionNode, _) = ExpressionQuery.GetExpressionNode(properties.Name, expression.Body, ExpressionUsedType.Declared);
                        conditionString = Helper.GetConditionStringFromParameter(properties.Name, expressionNode);
                    }
                    var query = Query.UpdateStoreSQL(conditionString);
                    _writer.WriteLine("-- Update " + type.Name + " ");
                    _writer.WriteLine(query);
                }
                return entity;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as DatabaseException carrying only the message.
                throw new DatabaseException($"{e.Message}");
            }
        }

        private void _execute(ExpressionUsedType expressionUsedType)
        {
            try
            {
                // The return statement goes after every insert, update and remove already recorded
                // in the body.
                _writer.WriteLine("-- Return Declared ");
                var type = typeof(T);
                var properties = EntityConnection.EntityConnection.Switch(type, Activator.CreateInstance(type));
                var Query = new DbQuery(properties);
                _writer.WriteLine(Query.returnFromStoreSql(expressionUsedType));

                
                var st = new StackTrace();
                // Frame 0 is this method and frame 1 is ExecuteReader, so frame 2 is the method
                // that called ExecuteReader. _execute must be reached only through ExecuteReader,
                // or the name is taken from the wrong frame.
                var callingMethod = st.GetFrame(2)?.GetMethod();
                if (callingMethod != null)
                {
                    if (callingMethod.DeclaringType != null)
                        {
                        // E.g. method GetUser on a type whose name removeCharacter leaves as
                        // UserStore gives procedure UserStore_GetUser. _executeReader builds the
                        // same name, so one calling method both creates its procedure and later
                        // runs it.
                        string storeName = ExpressionQuery.removeCharacter(callingMethod.DeclaringType.Name) + "_" + callingMethod.Name;
                        Console.WriteLine(storeName);
                        if (ExecuteStore.IsExecuted)
                        {
                            // Each function is sent alone, cut where the next one starts, since an
                            // inline table function ends without END; text before the first one
                            // is a comment only and is left out.
                            var sqlCommands = Regex.Split(StoreProcedure.Reader(_function), "(?=CREATE OR ALTER FUNCTION)").Where(x => x.Contains("CREATE OR ALTER FUNCTION"));
                            foreach (var sqlCommand in sqlCommands)
                            {
                                _engine.ExecuteNoQuery(sqlCommand, new List<ExpressionNode>()).Wait();
                            }
                        }
                        var storeProcedure = new StoreProcedure(storeName, _writer, _parameters);
                        var (query, expressionNodes) = storeProcedure.Generate();
                        // Cleared only after Generate, which has already read the entities into
                        // parameter nodes; clearing earlier would leave the procedure with no
                        // parameters.
                        _parameters.Clear();                        

                        // The CREATE OR ALTER text is sent with the nodes as parameter values, and
                        // the call blocks until it is done.
                        _engine.ExecuteNoQuery(query, expressionNodes).Wait();
                    }
                }

            }
            catch (Exception e)
            {
                throw new DatabaseException($"{e.Message}");
            }
        }
        private T _executeReader(ExpressionUsedType expressionUsedType)
        {
            try
            {
                var st = new StackTrace();
                // This is the same frame 2 lookup as in _execute, with frame 1 here being
                // ExecuteReader.
                var callingMethod = st.GetFrame(2)?.GetMethod();
                if (callingMethod != null)
                {
                    if (callingMethod.DeclaringType != null)
                    {
                        string storeName = ExpressionQuery.removeCharacter(callingMethod.DeclaringType.Name) + "_" + callingMethod.Name;
                        // Outside recording mode StoreParameters yields only nodes, and their
                        // names must match those declared when the procedure was created.
                        var expressionNodes = StoreParameters.GetParameters(_parameters);
                        _parameters.Clear();
                        // Rows are mapped to T and only the first is returned, or default when
                        // there are none. Default is also returned when the caller cannot be
                        // resolved.
                        return _engine.ExecuteStoreProcedureReaderToObject<T>(storeName, expressionNodes, false)?.FirstOrDefault();
                    }
                }

            }
            catch (Exception e)
            {
                throw new DatabaseException($"{e.Message}");
            }
            return default;
        }
        public T ExecuteReader(ExpressionUsedType expressionUsedType = ExpressionUsedType.Parameter)
        {
            // While recording, the procedure is created and nothing is read, so the result is
            // default(T).
            if (ExecuteStore.IsExecuted)
            {
                _execute(expressionUsedType);
                return default(T);
            }
            else
            {
                return _executeReader(expressionUsedType);
            }
        }


        public T Remove(T entity, Expression<Func<T, bool>> expression = null)
        {
            try
            {
                _parameters.Add(entity);
                if (ExecuteStore.IsExecuted)
                {
                    var type = typeof(T);
                    var properties = EntityConnection.EntityConnection.Switch(type, entity, SwitchType.Delete);
                    var Query = new DbQuery(properties);
                    string conditionString = "";
                    if (expression != null)
                    {
                        var (expressionNode, _) = ExpressionQuery.GetExpressionNode(properties.Name, expression.Body, ExpressionUsedType.Declared);
                        conditionString = Helper.GetConditionStringFromParameter(properties.Name, expressionNode);
                    }
                    // Uses the Delete view of the table, with the condition built as in Update.
                    var query = Query.RemoveStoreTableSQL(conditionString);
                    _writer.WriteLine("--Remove " + type.Name + " ");
                    _writer.WriteLine(query);

                }
                return entity;
            }
            catch (Exception e)
            {
                throw new DatabaseException($"{e.Message}");
            }
        }
        public void Drop()
        {
            try
            {
                var type = typeof(T);
                // A fresh T is created only to read the table shape, so T needs a parameterless
                // constructor.
                var properties = EntityConnection.EntityConnection.Switch(type, Activator.CreateInstance(type), SwitchType.Delete);
                var Query = new DbQuery(properties);
                var sql = Query.DropTableSQL();
                _engine.ExecuteNoQuery(sql, properties).Wait();
            }
            catch (Exception e)
            {
                throw new DatabaseException($"{e.Message}");
            }
        }
        public IEnumerable<int> GetPagination(int recordPerPage, Expression<Func<T, bool>> expression = null, string extralColumnValue = "")
        {
            return paging.GetPagination(recordPerPage, expression, extralColumnValue);
        }
        public IEnumerable<T> GetPerPage(int recordPerPage, int currentPageNumber, Expression<Func<T, bool>> columnExpression = null, string extralColumnValue = "", bool isDescendingOrder = false)
        {
            // Paging takes the extra column value before the filter, so the arguments are
            // reordered here.
            return paging.GetPerPage(recordPerPage, currentPageNumber, extralColumnValue, columnExpression, isDescendingOrder);
        }
        public IEnumerable<Treturn> GetInnerJoinPerPage<Table1, Table2, Treturn>(int recordPerPage, int currentPageNumber,
            Expression<Func<Table1, bool>> table1Expression, Expression<Func<Table2, bool>> table2Expression, List<ReplaceColumnValue> replaceColumnValues = null,
            string extralColumnValue = "", bool isDescendingOrder = false) where Table1 : class where Table2 : class
        {
            // replaceColumnValues moves to the last position in Paging's signature.
            return paging._getInnerJoinPerPage<Table1, Table2, Treturn>(recordPerPage, currentPageNumber, table1Expression, table2Expression, extralColumnValue, isDescendingOrder, replaceColumnValues);
        }
    }
}
