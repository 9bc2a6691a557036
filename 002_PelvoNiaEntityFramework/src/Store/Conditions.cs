using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Store.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Text;

namespace PelvoNia.EntityFramework.Store
{
    public class Conditions
    {
        /// <summary>
        /// Each node is paired with the next node's Value as its right-hand side. Node i supplies
        /// the name, operator and join, and node i+1 supplies the value. The final node only
        /// provides a value. A LIKE node (Contains, StartsWith, EndsWith) is a whole condition:
        /// it is written with its join wherever it stands, and gives no value to the node before.
        /// Any other lone node gives an empty result, which makes "IF " incomplete.
        /// </summary>
        public static string GetConditionString(IEnumerable<ExpressionNode> expressionNodes)
        {
            StringBuilder sb = new StringBuilder();
            var index = 0;
            var length = expressionNodes.Count();
            var nodes = expressionNodes.ToArray();

            foreach (var node in expressionNodes)
            {
                index++;
                if (Helper.IsLike(node))
                {
                    sb.Append($"{node.NameString} {node.Join} ");
                }
                else if (index < length)
                {
                    var value = Helper.IsLike(nodes[index]) ? null : Helper.GetValue(nodes[index].Value);
                    // The "@Constant" marker is removed from the left-hand name. Join, for example
                    // AND or OR, follows each comparison, so the last comparison's Join ends the
                    // string.
                    sb.Append($"{node.NameString.Replace("@Constant", "").Trim()} {GetOperator(node.Operands, value)} {value} {node.Join} ");
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// eg. // IF This col=0
        /// </summary>
        public static string IF<T>(string tableName, Expression<Func<T, bool>> expression, ExpressionUsedType expressionUsedType)
        {

            var sql = "-- IF Condition";
            sql += "\r\nIF  " + Conditions.GetConditionString(ExpressionQuery.GetExpressionNode(tableName,expression.Body,expressionUsedType).Item1);
            return sql;
        }
        /// <summary>
        /// eg. // ELSE IF This col=10
        /// </summary>
        public static string ElseIf<T>(string tableName,Expression<Func<T, bool>> expression, ExpressionUsedType expressionUsedType)
        {
            var sql = "-- Else If Condition";
            sql += "\r\nELSE  IF " + Conditions.GetConditionString(ExpressionQuery.GetExpressionNode(tableName,expression.Body,expressionUsedType).Item1);
            return sql;
        }

        /// <summary>
        /// ELSE 
        /// </summary>
        public static string Else()
        {
            var sql = "-- Else Condition";
            sql += "\r\nELSE ";
            return sql;
        }

        /// <summary>
        /// eg. //  // = or <>; or >= or > or <
        /// </summary>
        public static string GetOperator(string _operator,object value)
        {
            switch (_operator)
            {
                case "=":
                    return value is null ? " IS NULL " : "=";
                case "<>":
                    return value is null ? " IS NOT NULL " : "<>";
                case ">=":
                    return ">=";
                case ">":
                    return ">";
                case "<":
                    return "<";
                case "<=":
                    return "<=";

                default:
                    break;
            }
            return null;
        }
    }
}
