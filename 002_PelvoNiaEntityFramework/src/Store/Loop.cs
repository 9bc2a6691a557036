using System.Linq.Expressions;

namespace PelvoNia.EntityFramework.Store;
public class Loop
    {

        /// <summary>
        /// used for continuing flow the while
        /// </summary>
        public static string Continue()
        {
            return " CONTINUE ";
        }

        /// <summary>
        /// breaking the flow 
        /// </summary>
        public static string Break()
        {
            return " BREAK ";

        }

        /// <summary>
        /// Emits a comment line and a WHILE header only; the loop body has to be written by the
        /// caller after it.
        /// </summary>
        public static string While<T>(string tableName,Expression<Func<T, bool >> expression,ExpressionUsedType expressionUsedType)
        {
            string @while = "-- WHILE LOOP"; 
            // if condition start withs the declaration
             @while += "\r\nWHILE  "+Conditions.GetConditionString(ExpressionQuery.GetExpressionNode(tableName, expression.Body, expressionUsedType).Item1);
            return @while;
        }

        public static string Print()
        {
            return "PRINT ";
        }
}
