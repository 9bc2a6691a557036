/*
 * Entry point for one entity type T, covering table and row operations. Each write method turns T,
 * or an instance of it, into a DbTable through EntityConnection.Switch with a SwitchType. It then
 * asks DbQuery for the SQL and runs it on the shared DbEngine. Every engine call is blocked on
 * with Wait, so these methods are synchronous. Paging and inner-join paging are handed to a Paging
 * object on the same engine. The writers and parameter list given to the constructor go to
 * StoreSet.
 */
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Engine;
using PelvoNia.EntityFramework.Models;
using PelvoNia.EntityFramework.Pagination;
using PelvoNia.EntityFramework.Query;
using PelvoNia.EntityFramework.Store;
using PelvoNia.EntityFramework.TableDesign;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;

namespace PelvoNia.EntityFramework
{
    public class DbSet<T> where T : class
    {
        public readonly DbEngine _engine;
        internal readonly Paging paging;
        internal T Entity { get; }
        /// <summary>
        /// The writers and parameter list are passed on to StoreSet and not kept on this object;
        /// the engine is shared with Paging and StoreSet.
        /// </summary>
        internal DbSet(DbEngine dbEngine, StringWriter writer, List<object> parameters, StringWriter _functionWriter)
        {
            _engine = dbEngine;
            paging = new Paging(dbEngine);
            Store = new StoreSet<T>(dbEngine, writer, _functionWriter, parameters);
            
        }

        public StoreSet<T> Store { get; set; }


        internal string _functions = "";
        internal string _where = "";
        internal string _orderBy = "";
        internal object _include = null;
        internal QueryTable? queryTable = null;       

        public T Create(T entity)
        {
            var type = typeof(T);
            // SwitchType.Create makes the mapping describe the whole table for CREATE TABLE.
            var dbTable = EntityConnection.EntityConnection.Switch(type, entity,SwitchType.Create);
            var dbQuery = new DbQuery(dbTable);
            var query = dbQuery.CreateTableSQL(true);
            // Wait blocks until the engine call finishes. A failure surfaces as an
            // AggregateException, and this method does not wrap it.
            _engine.ExcuteScalar(query).Wait();
            return entity;
        }

        public T Add(T entity)
        {
            var type = typeof(T);
            // The same entity instance is returned; this method does not build a new object.
            var dbTable = EntityConnection.EntityConnection.Switch(type, entity,SwitchType.Insert);
            var dbQuery = new DbQuery(dbTable);
            var query = dbQuery.InsertSQL();
            _engine.ExecuteNoQuery(query, dbTable, true).Wait();
            return entity;
        }

        /// <summary>
        /// On an error whose message contains "duplicate", the row already exists and the entity is
        /// returned as it is; any other error is thrown to the caller.
        /// </summary>
        public T AddIfExist(T entity)
        {
            try
            {
                var type = typeof(T);
                var dbTable = EntityConnection.EntityConnection.Switch(type, entity, SwitchType.Insert);
                var dbQuery = new DbQuery(dbTable);
                var query = dbQuery.InsertSQL();
                _engine.ExecuteNoQuery(query, dbTable,true).Wait();
            }
            catch (Exception e)
            {
                // The message is lower-cased, so "Duplicate" and "DUPLICATE" also count as an
                // existing row.
                var message = e.Message.ToLower();
                if (message.Contains("duplicate") || message.Contains("duplicate key"))
                {
                    return entity;
                }
                // A bare throw keeps the original exception and stack trace for errors that are
                // not duplicates.
                throw;
            }
            return entity;
        }
        
        /// <summary>
        /// It will be used for altering the column.
        /// </summary>
        /// <param name="dbAction">
        /// DbAction.DropColumn for dropping column
        /// DbAction.RenameColumn for renaming columnname 
        /// DbAction.AddColumn for adding the column
        /// </param>
        public void AlterColumn(DbAction dbAction)
        {
            try
            {
                var type = typeof(T);
                // A fresh instance is created, so T needs a public parameterless constructor, and
                // no caller values take part in the column change.
                var dbTable = EntityConnection.EntityConnection.Switch(type, Activator.CreateInstance(type),SwitchType.Update);
                var dbQuery = new DbQuery(dbTable);
                string query = "";
                switch (dbAction)
                {
                    case DbAction.DropColumn:
                        query = dbQuery.ColumnQuery.DropColumnSQL();
                        break;
                    case DbAction.RenameColumn:
                        query = dbQuery.ColumnQuery.RenameColumnSQL();
                        break;
                    case DbAction.AddColumn:
                        query = dbQuery.ColumnQuery.AddColumnSQL();
                        break;
                    case DbAction.ChangeType:
                        query = dbQuery.ColumnQuery.ChangeColumnDataType();
                        break;
                    // An unlisted action leaves query as an empty string, and that string is still
                    // passed to ExcuteScalar.
                    default:
                        break;
                }
                _engine.ExcuteScalar(query).Wait();
            }
            catch (Exception ex)
            {
                // Only the message is carried over; the original exception and its stack trace are
                // not attached to the DatabaseException.
                throw new DatabaseException(ex.Message);
            }
        }

        public T Update(T entity)
        {
            try
            {
                var type = typeof(T);
                // SwitchType.Update maps the entity's current values for the UPDATE statement.
                var dbTable = EntityConnection.EntityConnection.Switch(type, entity,SwitchType.Update);
                var dbQuery = new DbQuery(dbTable);
                var query = dbQuery.UpdateSQL();
                _engine.ExecuteNoQuery(query, dbTable,false).Wait();
                return entity;
            }
            catch (Exception ex)
            {
                throw new DatabaseException(ex.Message);
            }
        }

        public T Remove(T entity)
        {
            try
            {
                var type = typeof(T);
                // The entity's values are mapped with SwitchType.Delete so DbQuery can pick the
                // row to delete.
                var dbTable = EntityConnection.EntityConnection.Switch(type, entity,SwitchType.Delete);
                var dbQuery = new DbQuery(dbTable);
                var query = dbQuery.RemoveTableSQL();
                _engine.ExecuteNoQuery(query, dbTable,false).Wait();
                return entity;
            }
            catch (Exception ex)
            {
                throw new DatabaseException(ex.Message);
            }
        }

        public void Drop()
        {
            try
            {
                var type = typeof(T);
                // A default instance is enough here because dropping the table needs only the
                // type's mapping.
                var dbTable = EntityConnection.EntityConnection.Switch(type, Activator.CreateInstance(type),SwitchType.Delete);
                var dbQuery = new DbQuery(dbTable);
                var query = dbQuery.DropTableSQL();
                _engine.ExecuteNoQuery(query, dbTable,false).Wait();
            }
            catch (Exception ex)
            {
                throw new DatabaseException(ex.Message);
            }
        }
        
        public IEnumerable<int> GetPagination(int recordPerPage, Expression<Func<T,bool>> expression=null,string extralColumnValue="")
        {
            // The arguments go in the order recordPerPage, expression, extralColumnValue, then a
            // fixed 1.
            return paging.GetPagination<T>(recordPerPage, expression, extralColumnValue, 1);
        }
        public IEnumerable<T> GetPerPage(int recordPerPage, int currentPageNumber,Expression<Func<T,bool>> columnExpression=null,string extralColumnValue="",bool isDescendingOrder = false)
        {
            // Paging.GetPerPage takes extralColumnValue before the expression, which is not this
            // method's parameter order.
            return paging.GetPerPage<T>(recordPerPage, currentPageNumber, extralColumnValue, columnExpression, isDescendingOrder);
        }

        public IEnumerable<Treturn> GetInnerJoinPerPage<Table1, Table2, Treturn>(int recordPerPage,int currentPageNumber,Expression<Func<Table1,bool>> table1Expression,Expression<Func<Table2,bool>> table2Expression,
            List<ReplaceColumnValue>? replaceColumnValues=null, string extralColumnValue="",bool isDescendingOrder=false)
            where Table1 : class where Table2 : class
        {
            // Paging expects extralColumnValue, isDescendingOrder and replaceColumnValues in that
            // order, which differs from this method's signature.
            var result = this.paging._getInnerJoinPerPage<Table1, Table2, Treturn>(recordPerPage, currentPageNumber,
                table1Expression, table2Expression, extralColumnValue, isDescendingOrder, replaceColumnValues);
            return result;
        }
    }
}
