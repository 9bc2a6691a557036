using PelvoNia.EntityFramework.Models;
using PelvoNia.EntityFramework.V3.Query;
using PelvoNia.Web;
using PelvoNia.EntityFramework.Helpers;
using System.Linq.Expressions;
using PelvoNia.Web.Security;
#if DEBUG
#endif
namespace PelvoNia.EntityFramework.V3
{
    public static class InnerJoin
    {


        #region  Take

        public static IEnumerable<Treturn> TakeInnerJoin<TableA, TableB, Treturn>(
            this DbSet<TableA> dbSet, int number,
            Expression<Func<TableA, bool>> tableConditionExpression, Expression<Func<TableB, bool>> joinConditionExpression
            , List<ReplaceColumnValue> replaceColumnValues = null
            ) where TableA : class where TableB : class
        {

            if (tableConditionExpression == null || joinConditionExpression == null) throw new DatabaseException("the expression can not be null");

            string tableName = DbTableHelper.GetTableName(typeof(TableA));
            string tableNameB = DbTableHelper.GetTableName(typeof(TableB));
            string returnTableName = DbTableHelper.GetTableName(typeof(Treturn));

            var joinExpressionQueries = ExpressionQuery.GetExpressionNode(joinConditionExpression.Body);


            var tableExpressionQueries = ExpressionQuery.GetExpressionNode(tableConditionExpression.Body);
            string _tableName = "_" + tableName.ToLower();
            string _tableNameB = "_" + tableNameB.ToLower();
            string _returnTableName = "_" + returnTableName.ToLower();

            string queryString = InnerJoinQuery.Take<Treturn>(number, tableName, _tableName, tableNameB, _tableNameB, Helper.ConvertToInnerJoinString(joinExpressionQueries.paramNodes, _tableName, _tableNameB), tableExpressionQueries.queryString, replaceColumnValues, _returnTableName);

            return dbSet._engine.ExecuteReaderToObject<Treturn>(queryString, tableExpressionQueries.paramNodes, false);

        }
        public static IEnumerable<Treturn> TakeInnerJoinOrderBy<TableA, TableB, Treturn>(
            this DbSet<TableA> dbSet,
            int number, Expression<Func<TableA, bool>> tableConditionExpression, Expression<Func<TableB, bool>> joinConditionExpression, Expression<Func<Treturn, object>> orderByExpression,
            OrderBy orderBy = OrderBy.Descending
            , List<ReplaceColumnValue> replaceColumnValues = null
            ) where TableA : class where TableB : class
        {
             if (tableConditionExpression == null || joinConditionExpression == null) throw new DatabaseException("the expression can not be null");

            string resultOrderBy = orderBy == OrderBy.Ascending ? "ASC" : "DESC";
            string tableName = DbTableHelper.GetTableName(typeof(TableA));
            string tableNameB = DbTableHelper.GetTableName(typeof(TableB));
            string returnTableName = DbTableHelper.GetTableName(typeof(Treturn));
            var joinExpressionQueries = ExpressionQuery.GetExpressionNode(joinConditionExpression.Body);
            var tableExpressionQueries = ExpressionQuery.GetExpressionNode(tableConditionExpression.Body);
            string _tableName = "_" + tableName.ToLower();
            string _tableNameB = "_" + tableNameB.ToLower();
            string _returnTableName = "_" + returnTableName.ToLower();
            string queryString = InnerJoinQuery.TakeOrder<Treturn>(number, tableName, _tableName, tableNameB, _tableNameB, Helper.ConvertToInnerJoinString(joinExpressionQueries.paramNodes, _tableName, _tableNameB), tableExpressionQueries.queryString, orderByExpression.GetNameFromExpression(), resultOrderBy, replaceColumnValues, _returnTableName);

            return dbSet._engine.ExecuteReaderToObject<Treturn>(queryString, tableExpressionQueries.paramNodes, false);
        }
        public static Treturn FirstOrDefaultInnerJoin<TableA, TableB, Treturn>(
            this DbSet<TableA> dbSet,
            Expression<Func<TableA, bool>> tableConditionExpression, Expression<Func<TableB, bool>> joinConditionExpression, List<ReplaceColumnValue> replaceColumnValues = null
            ) where TableA : class where TableB : class
        {
            var result = dbSet.TakeInnerJoin<TableA, TableB, Treturn>(1, tableConditionExpression, joinConditionExpression, replaceColumnValues);
            return result != null ? result.FirstOrDefault() : default(Treturn);
        }
        #endregion
    }
}
