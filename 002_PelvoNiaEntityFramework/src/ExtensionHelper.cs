using System;
using System.Linq;
using System.Linq.Expressions;

namespace PelvoNia.EntityFramework
{
    /// <summary>
    /// Extension helper class for Extracting field and names from expression 
    /// </summary>
    internal static class ExtensionHelper
    {
        /// <summary>
        /// Gets attribute  or property name  from expression
        /// </summary>
        /// <typeparam name="TIn">The expression is inherited from</typeparam>
        /// <typeparam name="TOut">The expression return type</typeparam>
        /// <param name="expression">The Expression</param>
        /// <exception cref="DatabaseException">returns when an error occurred</exception>
        /// <exception cref="System.InvalidCastException">Returns when the value is not inherited from T</exception>
        /// <returns></returns>
        public static string GetNameFromExpression<TIn, TOut>(this Expression<Func<TIn, TOut>> expression)
        {
            // A new lock object is created on every call, so the lock never excludes another
            // caller.
            Object lockObject = new object();
            lock (lockObject)
            {
                //Check if expression is not null
                if (expression == null)
                    throw new DatabaseException($"The expression can not be null");
                //Check if type can be casted or converted to MemberExpression
                var member = GetMemberExpression(expression);

                // Fails for bodies that are neither a member access nor a unary wrapping one, such
                // as method calls or arithmetic.
                if (member == null)
                    throw new InvalidCastException($"invalid expression can not be cast, the value can only be inherited from {expression.Parameters[0].ToString()} property");

                //returns the name and cast member to null
                var value = member.Member.Name;
                member = null;
                return value;
            }
        }

        /// <summary>
        /// returns member Expression
        /// </summary>
        /// <typeparam name="TIn">The expression is inherited from</typeparam>
        /// <typeparam name="TOut">The expression return type</typeparam>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static MemberExpression? GetMemberExpression<TIn, TOut>(Expression<Func<TIn, TOut>> expression)
        {
            MemberExpression? result = null;
            if (expression.Body is MemberExpression)
            {
                result = (MemberExpression)expression.Body;
                return result;
            }
            else if (expression.Body is UnaryExpression)
            {
                UnaryExpression unaryExpression = (UnaryExpression)expression.Body;

                if (unaryExpression.Operand is MemberExpression)
                {
                    result = (MemberExpression)unaryExpression.Operand;
                    return result;
                }
            }
            return result;
        }

    }
}
