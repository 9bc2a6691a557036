using PelvoNia.EntityFramework.Store;
using PelvoNia.Web;
using PelvoNia.Web.Security;
using System.Linq.Expressions;
using PelvoNia.EntityFramework.V3.Query;
using PelvoNia.EntityFramework.Helpers;
using System.Collections.Generic;




#if DEBUG
using System.Data;
#endif
namespace PelvoNia.EntityFramework.V3
{
    public static class DbSetExtension
    {




        #region  Count  
        public static decimal Count<T>(this DbSet<T> dbSet) where T : class
        {
            string queryString = CountQuery.Count(DbTableHelper.GetTableName(typeof(T)));
            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, false);
            return result?.FirstOrDefault() ?? decimal.Zero;
        }
        public static decimal Count<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            if (columnExpression == null) return dbSet.Count<T>();
            string queryString = CountQuery.Count(DbTableHelper.GetTableName(typeof(T)), ExtensionHelper.GetNameFromExpression(columnExpression));
            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, false);
            return result?.FirstOrDefault() ?? decimal.Zero;
        }
        public static decimal DistinctCount<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            string queryString = CountQuery.CountDistinct(DbTableHelper.GetTableName(typeof(T)), ExtensionHelper.GetNameFromExpression(columnExpression));
            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, false);
            return result?.FirstOrDefault() ?? decimal.Zero;
        }
        public static decimal Count<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression) where T : class
        {
            if (columnExpression == null) return dbSet.Count<T>();



            var condition = ExpressionQuery.GetExpressionNode(columnExpression.Body);

            string queryString = CountQuery.CountWhile(DbTableHelper.GetTableName(typeof(T)), condition.queryString);


            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, condition.paramNodes, false);
            return result?.FirstOrDefault() ?? decimal.Zero;
        }

        public static decimal CountBetween<T>(this DbSet<T> dbSet, Expression<Func<T, object>> column, object value1, object value2
            , Expression<Func<T, bool>> columnExpression = null) where T : class
        {
            if (column == null) throw new DatabaseException("the expression can not be null");
            List<ExpressionNode> nodes = new(){
                new ExpressionNode{ Name = "@value1", Value = value1},
                new ExpressionNode{ Name = "@value2", Value = value2}
            };
            string tempQuery = "";
            if (columnExpression != null)
            {
                var queries = ExpressionQuery.GetExpressionNode(columnExpression.Body);
                tempQuery = queries.queryString;
                Helper.CopyNodeTo(queries.paramNodes, nodes);
            }

            string queryString = CountQuery.CountBetween(DbTableHelper.GetTableName(typeof(T)),
                column.GetNameFromExpression(), tempQuery);

            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, nodes, false);
            return result?.FirstOrDefault() ?? decimal.Zero;
        }

        #endregion


        #region  Min

        public static object Min<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {

            string queryString = MinQuery.Min(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression());
            var result = dbSet._engine.ExecuteReaderToObject<object>(queryString, false);
            return result?.FirstOrDefault() ?? default(object);
        }
        public static object Min<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression, Expression<Func<T, bool>> conditonExpression) where T : class
        {
            if (conditonExpression == null) return dbSet.Min<T>(columnExpression);

            var condition = ExpressionQuery.GetExpressionNode(conditonExpression.Body);

            string queryString = MinQuery.MinWhile(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression(), condition.queryString);

            var result = dbSet._engine.ExecuteReaderToObject<object>(queryString, condition.paramNodes, false);
            return result?.FirstOrDefault() ?? default(object);
        }
        #endregion

        #region  Max 
        public static object Max<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            string queryString = MaxQuery.Max(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression());
            var result = dbSet._engine.ExecuteReaderToObject<object>(queryString, false);
            return result?.FirstOrDefault() ?? default(object);
        }
        public static object Max<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression, Expression<Func<T, bool>> conditonExpression) where T : class
        {
            if (conditonExpression == null) return Max<T>(dbSet, columnExpression);

            var condition = ExpressionQuery.GetExpressionNode(conditonExpression.Body);


            string queryString = MaxQuery.MaxWhile(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression(), condition.queryString);

            var result = dbSet._engine.ExecuteReaderToObject<object>(queryString, condition.paramNodes, false);
            return result?.FirstOrDefault() ?? default(object);
        }
        #endregion

        #region  AVG 
        public static decimal Avg<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            string queryString = AVGQuery.AVG(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression());
            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, false);
            return result?.FirstOrDefault() ?? 0M;
        }
        public static decimal Avg<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression, Expression<Func<T, bool>> conditonExpression) where T : class
        {
            if (conditonExpression == null) return Avg(dbSet, columnExpression);
            var condition = ExpressionQuery.GetExpressionNode(conditonExpression.Body);

            string queryString = AVGQuery.AVGWhile(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression(), condition.queryString);
            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, condition.paramNodes, false);
            return result?.FirstOrDefault() ?? 0M;
        }
        #endregion

        #region  Sum
        public static decimal Sum<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression) where T : class
        {
            string queryString = SumQuery.Sum(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression());
            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, false);
            return result?.FirstOrDefault() ?? 0M;
        }
        public static decimal Sum<T>(this DbSet<T> dbSet, Expression<Func<T, object>> columnExpression, Expression<Func<T, bool>> conditonExpression) where T : class
        {
            if (conditonExpression == null) return dbSet.Sum(columnExpression);

            var condition = ExpressionQuery.GetExpressionNode(conditonExpression.Body);

            string queryString = SumQuery.SumWhile(DbTableHelper.GetTableName(typeof(T)), columnExpression.GetNameFromExpression(), condition.queryString);


            var result = dbSet._engine.ExecuteReaderToObject<decimal>(queryString, condition.paramNodes, false);
            return result?.FirstOrDefault() ?? default(decimal);
        }
        #endregion

        #region  Take 

        public static IEnumerable<T> Take<T>(this DbSet<T> dbSet, int number) where T : class
        {
            string queryString = TakeQuery.Take<T>(DbTableHelper.GetTableName(typeof(T)), number);
            return dbSet._engine.ExecuteReaderToObject<T>(queryString, false);
        }
        public static IEnumerable<T> Take<T>(this DbSet<T> dbSet, int number, Expression<Func<T, bool>> columnExpression) where T : class
        {

            if (columnExpression == null) return dbSet.Take(number);
            var condition = ExpressionQuery.GetExpressionNode(columnExpression.Body);

            string queryString = TakeQuery.TakeWhile<T>(DbTableHelper.GetTableName(typeof(T)), number, condition.queryString);


            return dbSet._engine.ExecuteReaderToObject<T>(queryString, condition.paramNodes, false);
        }
        public static IEnumerable<T> TakeOrderBy<T>(this DbSet<T> dbSet, int number, Expression<Func<T, object>> orderByExpression, OrderBy orderBy = OrderBy.Descending) where T : class
        {
            string resultOrderBy = orderBy == OrderBy.Ascending ? "ASC" : "DESC";


            string queryString = TakeQuery.TakeOrder<T>(DbTableHelper.GetTableName(typeof(T)), number, orderByExpression.GetNameFromExpression(), resultOrderBy);

            return dbSet._engine.ExecuteReaderToObject<T>(queryString, false);
        }
        public static IEnumerable<T> TakeOrderBy<T>(this DbSet<T> dbSet, int number, Expression<Func<T, bool>> conditonExpression, Expression<Func<T, object>> orderByExpression, OrderBy orderBy = OrderBy.Descending) where T : class
        {
            if (conditonExpression == null) return dbSet.TakeOrderBy(number, orderByExpression, orderBy);
            string resultOrderBy = orderBy == OrderBy.Ascending ? "ASC" : "DESC";

            var condition = ExpressionQuery.GetExpressionNode(conditonExpression.Body);

            string queryString = TakeQuery.TakeWhileOrder<T>(DbTableHelper.GetTableName(typeof(T)), number, condition.queryString, orderByExpression.GetNameFromExpression(), resultOrderBy);

            return dbSet._engine.ExecuteReaderToObject<T>(queryString, condition.paramNodes, false);
        }
        #endregion

        #region  Where 

        public static IEnumerable<T> Where<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression) where T : class
        {
            var condition = ExpressionQuery.GetExpressionNode(columnExpression.Body);


            string queryString = WhereQuery.Where<T>(DbTableHelper.GetTableName(typeof(T)), condition.queryString);


            return dbSet._engine.ExecuteReaderToObject<T>(queryString, condition.paramNodes, false);

        }

        public static IEnumerable<T> WhereOrderBy<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> conditonExpression, Expression<Func<T, object>> orderByExpression, OrderBy orderBy = OrderBy.Descending) where T : class
        {

            string resultOrderByString = orderBy == OrderBy.Ascending ? "ASC" : "DESC";

            var condition = ExpressionQuery.GetExpressionNode(conditonExpression.Body);
            string whereString = condition.queryString;


            string queryString = WhereQuery.WhereOrder<T>(DbTableHelper.GetTableName(typeof(T)), whereString, orderByExpression.GetNameFromExpression(), resultOrderByString);

            return dbSet._engine.ExecuteReaderToObject<T>(queryString, condition.paramNodes, false);


        }

        #endregion

        #region  FirstOrDefault

        public static T FirstOrDefault<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression) where T : class
        {

            if (columnExpression == null) return dbSet.FirstOrDefault();

            var condition = ExpressionQuery.GetExpressionNode(columnExpression.Body);


            string queryString = TakeQuery.TakeWhile<T>(DbTableHelper.GetTableName(typeof(T)), 1, condition.queryString);


            var result = dbSet._engine.ExecuteReaderToObject<T>(queryString, condition.paramNodes, false);

            return result?.FirstOrDefault() ?? default(T);


        }



        #region use store storeSet
        private static Procedure<T> _firstOrDefault<T>(this StoreSet<T> dbSet, Expression<Func<T, bool>> expression,
           ExpressionUsedType expressionUsedType = ExpressionUsedType.Declared, params string[] excludeProperties) where T : class
        {
            if (expression == null) throw new DatabaseException("expresson can not be null");
            string tableName = DbTableHelper.GetTableName(typeof(T));
            var expressionResult = Store.ExpressionQuery.GetObjectFromExpressionNode(tableName, expression.Body, ExpressionUsedType.Declared);
            string queryStringStore = $"-- SET  values from query\r\nSELECT  {Assignment.GetAssignString<T>(tableName, Store.Helper.GetDataInfo<T>(tableName, expressionUsedType), excludeProperties)} FROM {tableName}  WHERE  {expressionResult.whereClause.Trim()};";


            if (ExecuteStore.IsExecuted)
            {
                dbSet.Procedure.Declare();
                dbSet.Procedure.Query(queryStringStore);
            }

            dbSet._parameters.Add(expressionResult.schema);

            return dbSet.Procedure;
        }
        public static Procedure<T> FirstOrDefault<T>(this StoreSet<T> dbSet, Expression<Func<T, bool>> expression, params string[] excludeProperties) where T : class
        {
            return _firstOrDefault(dbSet, expression, excludeProperties: excludeProperties);
        }
        public static Procedure<T> FirstOrDefaultParameter<T>(this StoreSet<T> dbSet, Expression<Func<T, bool>> expression, params string[] excludeProperties) where T : class
        {
            return _firstOrDefault(dbSet, expression, ExpressionUsedType.Parameter, excludeProperties);
        }

        #endregion
        public static T FirstOrDefault<T>(this DbSet<T> dbSet) where T : class
        {

            string queryString = TakeQuery.Take<T>(DbTableHelper.GetTableName(typeof(T)), 1);
            var result = dbSet._engine.ExecuteReaderToObject<T>(queryString, false);
            return result?.FirstOrDefault() ?? default(T);

        }

        public static T LastOrDefault<T>(this DbSet<T> dbSet, Expression<Func<T, bool>> columnExpression, Expression<Func<T, object>> orderByExpression) where T : class
        {
            if (columnExpression == null)
            {
                var resultDescOrder = dbSet.TakeOrderBy(1, orderByExpression, OrderBy.Descending);

                return resultDescOrder?.FirstOrDefault() ?? default(T);
            }

            var result = dbSet.TakeOrderBy(1, columnExpression, orderByExpression, OrderBy.Descending);

            return result?.FirstOrDefault() ?? default(T);


        }

        public static T LastOrDefault<T>(this DbSet<T> dbSet, Expression<Func<T, object>> orderByExpression) where T : class
        {
            var resultDescOrder = dbSet.TakeOrderBy(1, orderByExpression, OrderBy.Descending);
            return resultDescOrder?.FirstOrDefault() ?? default(T);
        }
        #endregion

        #region  Between

        public static IEnumerable<T> Between<T>(this DbSet<T> dbSet, Expression<Func<T, object>> column,
            object value1, object value2, int take = 0
            , Expression<Func<T, bool>> columnExpression = null) where T : class
        {
            if (column == null) throw new DatabaseException("the expression can not be null");
            List<ExpressionNode> nodes = new(){
                new ExpressionNode{ Name = "@value1", Value = value1},
                new ExpressionNode{ Name = "@value2", Value = value2}
            };
            string tempQuery = "";
            if (columnExpression != null)
            {
                var queries = ExpressionQuery.GetExpressionNode(columnExpression.Body);
                tempQuery = queries.queryString;
                Helper.CopyNodeTo(queries.paramNodes, nodes);
            }

            string queryString = BetweenQuery.Between<T>(DbTableHelper.GetTableName(typeof(T)),
                column.GetNameFromExpression(), tempQuery, take);

            return dbSet._engine.ExecuteReaderToObject<T>(queryString, nodes, false);
        }
        public static IEnumerable<T> BetweenOrderBy<T>(this DbSet<T> dbSet, Expression<Func<T, object>> column,
            object value1, object value2, int take, Expression<Func<T, bool>> columnExpression, Expression<Func<T, object>> orderByExpression, OrderBy orderBy = OrderBy.Descending) where T : class
        {
            if (column == null) throw new DatabaseException("the expression can not be null");
            List<ExpressionNode> nodes = new(){
                new ExpressionNode{ Name = "@value1", Value = value1},
                new ExpressionNode{ Name = "@value2", Value = value2}
            };
            string resultOrderByString = orderBy == OrderBy.Ascending ? "ASC" : "DESC";

            string tempQuery = "";
            if (columnExpression != null)
            {
                var queries = ExpressionQuery.GetExpressionNode(columnExpression.Body);
                tempQuery = queries.queryString;
                Helper.CopyNodeTo(queries.paramNodes, nodes);
            }
            string queryString = BetweenQuery.BetweenOrder<T>(DbTableHelper.GetTableName(typeof(T)),
                column.GetNameFromExpression(), tempQuery, take, orderByExpression.GetNameFromExpression(), resultOrderByString);

            return dbSet._engine.ExecuteReaderToObject<T>(queryString, nodes, false);
        }
        #endregion
        public static IEnumerable<T> ToIEnumerable<T>(this DbSet<T> dbSet) where T : class
        {
            return dbSet._engine.ExecuteReaderToObject<T>($"SELECT * FROM  {DbTableHelper.GetTableName(typeof(T))}", false);
        }
    }
}
