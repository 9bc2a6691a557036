/*
 * Turns a predicate lambda over an entity into triples of column name, value and SQL comparison
 * operator, plus an AND/OR joiner when two comparisons are combined. GetFromExpressions accepts a
 * single comparison or a single && or || of two comparisons. It passes each comparison to
 * GetFromExpression, which takes the column from the left side and resolves the right side through
 * GetMemberFromExpression. That value is read from a constant, from a captured closure object,
 * from IncludedObject for a nested member, or from the objectValue passed in. Shapes it does not
 * handle raise DatabaseException.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace PelvoNia.EntityFramework
{
    /// <summary>
    /// All members are static, and IncludedObject is the only state kept between calls.
    /// </summary>
    internal class ExpressionHelper
    {
        /// <summary>
        /// Kept per thread, so a parse reads the object set on its own thread; it supplies the owner
        /// object when the right-hand value is read through a nested member such as obj.Prop.
        /// </summary>
        [field: ThreadStatic]
        public static object? IncludedObject { get; set; }
        /// <summary>
        /// For x =&gt; x.Age &gt; 18 &amp;&amp; x.Name == name the result is ("AND", [("Age", 18,
        /// "&gt;"), ("Name", current value of name, "=")]). Only one level is handled: in x.A == 1
        /// &amp;&amp; x.B == 2 || x.C == 3 the inner &amp;&amp; reaches GetFromExpression, whose
        /// operator maps to null, so it throws.
        /// </summary>
        public static(string?, IEnumerable<(string? columnName, object? value, string? Operator)>) GetFromExpressions<T>(Expression<Func<T, bool>> expression,
            object? objectValue = null)
        {

            IEnumerable<(string?, object?, string?)> expressionNodes = new List<(string?, object?, string?)>();
            // Stays null for a single comparison, so callers can tell a lone condition from a
            // joined pair.
            string? operatorType = null;

            if (expression.Body is BinaryExpression expressionBody)
            {
                string? nodeType = GetNodeType(expressionBody.NodeType);
                if (expressionBody.NodeType == ExpressionType.OrElse || expressionBody.NodeType == ExpressionType.AndAlso)
                {

                    (string? memberName, object? value, string? comparisonOperator) left = GetFromExpression<T>(expressionBody.Left, objectValue);
                    (string? memberName, object? value, string? comparisonOperator) right= GetFromExpression<T>(expressionBody.Right, objectValue);
                    operatorType = GetOperatorType(expressionBody.NodeType);
                    ((List<(string?, object?, string?)>)expressionNodes).Add(left);
                    ((List<(string?, object?, string?)>)expressionNodes).Add(right);
                }
                else
                {
                    // A binary body whose operator is not a comparison, such as & or ^ on bool
                    // columns, adds nothing, so the result is an empty list with a null operator.
                    if (nodeType != null)
                    {
                        (string? memberName, object? value, string? comparisonOperator) node = GetFromExpression<T>(expressionBody, objectValue);
                    
                        ((List<(string?, object?, string?)>)expressionNodes).Add(node);
                    }
                }
            }
            else
            {
                // Reached for bodies such as x => x.IsActive or x => x.Name.Contains("a").
                throw new DatabaseException("the expression does not support method call. you can either use  field or property");
            }
            return (operatorType,expressionNodes);
        }

        public static (string? memberName, object? value, string? comparisonOperator) GetFromExpression<T>(Expression expression,
            object? objectValue = null)
        {
            // Reached when one half of && or || is a bare bool member or a negation, as in
            // x.IsActive && x.Age > 18, so such halves have to be written as comparisons like
            // x.IsActive == true.
            if (expression is MemberExpression || expression is UnaryExpression)
            {
                throw new DatabaseException("the expression does not support direct uses of field. the expression uses the propery Name");
            }
            else
            if (expression is BinaryExpression)
            {
                BinaryExpression binaryExpression = (BinaryExpression)expression;
                string? nodeType = GetNodeType(binaryExpression.NodeType);

                if (nodeType != null)
                {
                    // The column must be on the left, e.g. x.Age > 18 works but 18 < x.Age or
                    // name == x.Name throws. An enum column comes wrapped in a conversion.
                    Expression left = binaryExpression.Left;
                    Expression right = binaryExpression.Right;
                    string? name = null;
                    object? value = null;
                    MemberExpression? memberExp = (left is UnaryExpression unaryLeft ? unaryLeft.Operand : left) as MemberExpression;
                    // Only a member read directly from the lambda parameter counts as a column;
                    // x.Address.City has x.Address as its owner, so it falls to the else branch
                    // and throws.
                    if (memberExp?.Expression is ParameterExpression)
                    {
                        name = memberExp.Member.Name;
                    }
                    else
                    {
                        ConstantExpression? constExp = left as ConstantExpression;

                        // Any other left side, for example x.Age + 1, passes both checks, and the
                        // triple is returned with a null column name.
                        if (constExp != null || memberExp != null)
                        {
                            throw new DatabaseException("the parameter name must be from the entity object. e.g x.Name. local variable can not be used as database parameter");
                        }
                        else if (left is MethodCallExpression)
                        {
                            throw new DatabaseException("the expression does not support method compile at the moment. wait for later version");
                        }
                    }
                    (string? nodeTypeExpr, string? nodeType, object? value) rightNode = GetMemberFromExpression(right, objectValue);
                    // Only the value is taken from the right side; its member name and operator
                    // are dropped.
                    value = rightNode.value;
                    return (name, value, nodeType);
                }
                else
                {
                    throw new DatabaseException("the expression does not support arguments. you can either use  field or property");
                }
            }
            else if (expression is MethodCallExpression)
            {
                throw new DatabaseException("the expression does not support method call. you can either use  field or property");

            }
            else
            {
                throw new DatabaseException("the expression does not support arguments. you can either use  field or property");

            }
        }

        /// <summary>
        /// Resolves the right-hand side of a comparison to a value. A constant, also one converted
        /// to a nullable column's type, is returned directly; a member is read by reflection from the object found by GetObjectInstance. If
        /// no object can be found, the value stays null.
        /// </summary>
        private static (string? comparisonOperator, string? nodeTypes, object? value) GetMemberFromExpression(Expression expression, object? objectInstance)
        {
            string? comparisonOperator = null;
            string? nodeTypes = null;
            object? value = null;
            ConstantExpression? constExpression = (expression is UnaryExpression unary ? unary.Operand : expression) as ConstantExpression;
            if (constExpression != null)
            {
                // The caller ignores this tag and keeps only the value.
                nodeTypes = "Null";
                value = constExpression.Value;
                return (comparisonOperator, nodeTypes, value);
            }
            else
            {
                MemberExpression? memberExpression = GetMemberExpression(expression);
                if (memberExpression != null)
                {
                    object? targetObj = GetObjectInstance(memberExpression, objectInstance);
                    if (targetObj != null)
                    {
                        (string nodeTypes, object value)  nodeTypeValue = GetMemberInfo(memberExpression.Member, targetObj);
                        // A member access always has the node type MemberAccess, which GetNodeType
                        // maps to null, so this operator is always null.
                        comparisonOperator = GetNodeType(memberExpression.NodeType);
                        nodeTypes = nodeTypeValue.nodeTypes;
                        value = nodeTypeValue.value;
                    }
                }
                return (comparisonOperator, nodeTypes!, value);
            }
        }

        /// <summary>
        /// Maps the six comparison kinds to SQL operators; any other kind gives null, which callers
        /// treat as unsupported.
        /// </summary>
        private static string? GetNodeType(ExpressionType expressionType)
        {
            switch (expressionType)
            {
                case ExpressionType.Equal:
                    return "=";

                case ExpressionType.NotEqual:
                    return "<>";
                
                case ExpressionType.GreaterThan:
                    return ">";
                case ExpressionType.GreaterThanOrEqual:
                    return ">=";
                case ExpressionType.LessThan:
                    return "<";
                case ExpressionType.LessThanOrEqual:
                    return "<=";
                 
                // These kinds fall through to default and give null like any other unlisted kind.
                case ExpressionType.LeftShift:
                case ExpressionType.ExclusiveOr:
                case ExpressionType.Invoke:
                case ExpressionType.Lambda:
                default:

                    break;
            }
            return null;
        }

        /// <summary>
        /// Maps &amp;&amp; to AND and || to OR; any other kind gives null.
        /// </summary>
        private static string? GetOperatorType(ExpressionType expressionType)
        {
            switch (expressionType)
            {
                case ExpressionType.AndAlso:
                    return "AND";
                case ExpressionType.OrElse:
                    return "OR";
                default:
                    break; 
            }
            return null;
        }

        private static (string nodeTypes, object value) GetMemberInfo(MemberInfo memberInfo, object objectInsatnce)
        {
            object? value = null;
            // Despite its name, this holds the member's name, and an empty name becomes null.
            string nodeTypes = string.IsNullOrEmpty(memberInfo.Name) ? null : memberInfo.Name;
            // Member kinds other than fields and properties leave the value null.
            switch (memberInfo)
            {
                case FieldInfo field:
                    value = field.GetValue(objectInsatnce);
                    break;
                case PropertyInfo prop:
                    value = prop?.GetValue(objectInsatnce);
                    break;
            }
            return (nodeTypes, value);
        }

        private static object? GetObjectInstance(MemberExpression? expression = null, object? targetedObject=null)
        {
            // A captured local, as in x.Name == name, is read as a field of a closure object held
            // in a constant, so that constant's value is the object to read from.
            ConstantExpression? expression1 = expression?.Expression as ConstantExpression; 
            if (expression1!=null)
            {
                return expression1.Value;
            }
            else
            {
                // For obj.Prop with obj captured, the owner is itself a member access; Prop is
                // then read from IncludedObject, so IncludedObject must be obj itself.
                MemberExpression? memberExpression = expression?.Expression as MemberExpression;
                if (memberExpression != null)
                {
                    if(IncludedObject==null)
                    {
                        throw new DatabaseException("The expression does not has sufficient information about the current object " +
                            memberExpression.Member.Name+":"+ memberExpression.Expression?.ToString() + ":"+memberExpression.Member.MemberType.ToString()+"  declare the object as local variable or use Include Extension to include the object");

                    }
                    return IncludedObject;
                }
                else
                {
                    // Otherwise, for example for a static member whose owner expression is null,
                    // the caller's objectValue is used, and it may be null.
                    return targetedObject;
                }

            }
        }

        private static MemberExpression? GetMemberExpression(Expression? expression)
        {
            if (expression is UnaryExpression unaryExpression)
            {
                 // The operand of a conversion is cast directly, so a converted method call on the
                 // right raises InvalidCastException instead of DatabaseException.
                 return (MemberExpression)unaryExpression.Operand;
            }
            if(expression is MemberExpression memberExpression)
            {
                return memberExpression;
            }
            
            // Other right-hand shapes, such as an unconverted method call, give null, and the
            // value then stays null.
            return null;
        }
     
    }
}
