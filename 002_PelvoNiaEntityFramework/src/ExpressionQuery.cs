/*
 * Translates a LINQ predicate expression into a SQL condition string and a list of parameter nodes
 * holding the values it refers to. GetExpression calls GetNode on the root. GetNode walks the tree
 * recursively and appends flat nodes to one shared list as it goes. A comparison adds a column
 * node carrying its operator and a value node carrying a generated parameter name; AND/OR adds a
 * separator node, and nested groups add parentheses. GetExpression then prints the nodes in list
 * order. Captured values are read by compiling the member's target, and Contains, StartsWith and
 * EndsWith calls become LIKE tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace PelvoNia.EntityFramework
{
    public class ExpressionQuery
    {
        /// <summary>
        /// Get expression node and generated create query from Linq where statement 
        /// </summary>
        /// <param name="expression">Linq expression</param>
        /// <returns></returns>
        public static (List<ExpressionNode> paramNodes, string queryString) GetExpressionNode(Expression expression)
        {
            // Each call works on a fresh instance, so the lock taken in GetExpression is never
            // shared between calls made through this method.
            var query = new ExpressionQuery();
            return query.GetExpression(expression);
        }

    /// <summary>
    /// Clone expression nodes, wrapping each value in the wild card
    /// </summary>
    /// <param name="nodes"></param>
    /// <returns></returns>
    public static List<ExpressionNode> CloneForWildCard(List<ExpressionNode> nodes, string wildCard = "%")
        {
            var items = new List<ExpressionNode>();
            // A null or empty list gives an empty list.
            if (nodes != null && nodes.Count > 0)
            {
                foreach (var node in nodes)
                {
                    // Only Name and Value are copied onto the clone. A value "abc" becomes
                    // "%abc%", and a null value becomes "%%".
                    var item = new ExpressionNode()
                    {
                        Name = node.Name,
                        Value = wildCard + node.Value?.ToString() + wildCard
                    };
                    items.Add(item);
                }
            }
            return items;
        }
        /// <summary>
        /// Compiles and runs the member's target, such as a closure or a struct value, boxed. A
        /// static member has no target, so this gives null. This costs a compile on every call.
        /// </summary>
        private static object? GetMemberTarget(MemberExpression memberExpression) =>
            memberExpression.Expression == null ? null : Expression.Lambda<Func<object>>(Expression.Convert(memberExpression.Expression, typeof(object))).Compile()();

        /// <summary>
        /// Removes all non-letter characters from a string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string removeCharacter(string value)
        {
            // Example: "Order2Item" gives "OrderItem". The result is used to build parameter names
            // from declaring type names.
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (Char.IsLetter(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Get node from a linq expression
        /// </summary>
        /// <param name="expression">Linq expression</param>
        /// <param name="nodes">List expression  node</param>
        /// <param name="expressionType">Parent Expression Type</param>
        /// <param name="isLeft">Is left or right expression</param>
        /// <returns></returns>
        public ExpressionNode GetNode(Expression expression, List<ExpressionNode> nodes, ExpressionType? expressionType = null, bool isLeft = true)
        {
            if (expression == null)
                throw new Exception("Expression can not be null");

            // A conversion, such as a nullable column's value or an enum column, stands for its operand.
            if (expression is UnaryExpression { NodeType: ExpressionType.Convert } conversion)
                expression = conversion.Operand;
            var node = new ExpressionNode();
            // Operands is the comparison of the parent expression, so a leaf under Equal gets "=",
            // while a leaf under AND/OR or at the root gets null.
            node.Operands = this.GetNodeType(expressionType);
            if (expression is BinaryExpression)
            {
                BinaryExpression binaryExpression = (BinaryExpression)expression;

                var item = new ExpressionNode();
                // Join is AND or OR for logical nodes and null for comparisons, and that null also
                // keeps a comparison from being treated as a group.
                item.Join = GetOperatorType(binaryExpression.NodeType);
                // An AND/OR group nested in another is wrapped in parentheses: "(" goes before its
                // first node, and ")" is the text of the group node that the parent copies after it.
                bool isGroup = item.Join != null && expressionType is ExpressionType.AndAlso or ExpressionType.OrElse;
                if (isGroup)
                    nodes?.Add(new ExpressionNode() { NameString = "(" });
                item.NameString = isGroup ? ")" : string.Empty;
                // x == null and x != null test for null: the left side carries IS NULL or IS NOT NULL
                // and the null constant is not sent.
                string? nullTest = binaryExpression.Right is ConstantExpression { Value: null } ? binaryExpression.NodeType switch
                {
                    ExpressionType.Equal => " IS NULL",
                    ExpressionType.NotEqual => " IS NOT NULL",
                    _ => null
                } : null;
                // The left side is visited first, with this node's type as its parent, so the
                // nodes it adds land in the list before this node's left fork.
                var leftBranch = this.GetNode(binaryExpression.Left, nodes, expression.NodeType);
                if (leftBranch != null)
                {
                    item.Children.Add(leftBranch);
                    // The fork is a flat copy of the left branch plus this node's join. Under a
                    // comparison it is the column with its operator. Under AND/OR it is an
                    // empty-text separator carrying AND or OR, or ")" when the left side was a
                    // group.
                    var leftFork = new ExpressionNode()
                    {
                        Join = GetOperatorType(binaryExpression.NodeType),
                        Name = leftBranch.Name,
                        Value = leftBranch.Value,
                        Operands = nullTest ?? leftBranch.Operands,
                        NameString = leftBranch.NameString,
                        Type = leftBranch.Type
                    };
                    nodes?.Add(leftFork);
                }

                // The right side is visited with isLeft false, so a member there is read as a
                // value and not as a column. With a null test it is still visited, but nothing
                // from it is added.
                var rightBranch = this.GetNode(binaryExpression.Right, nodes, expression.NodeType, false);
                if (rightBranch != null && nullTest == null)
                {
                    // The right fork has no operator or join. Example: x => x.Age > 5 && x.Name ==
                    // "a" yields [Age] with >, a constant parameter, an AND separator, [Name] with
                    // =, another constant parameter and an empty node, printed as "[Age]>
                    // @constant_N AND [Name]= @constant_M".
                    var rightFork = new ExpressionNode()
                    {
                        Value = rightBranch.Value,
                        NameString = rightBranch.NameString,
                        Name = rightBranch.Name,
                        Type = rightBranch.Type
                    };
                    nodes?.Add(rightFork);
                    item.Children.Add(rightBranch);
                }



                // The returned node has no name or value of its own; a parent copies its Join and
                // its NameString, which is ")" for a group.
                return item;
            }
            else if (expression is MemberExpression)
            {
                MemberExpression memberExpression = (MemberExpression)expression;
                if (isLeft)
                {
                    // On the left, the member is the column: its own name in square brackets, not
                    // any ColumnAttribute name.
                    node.Name = memberExpression.Member.Name;
                    node.NameString = $"[{memberExpression.Member.Name}]";
                }
                else
                {
                    // The closure target is run so the captured field or property can be read.
                    var target = GetMemberTarget(memberExpression);

                    // A captured local variable is read as a field of the closure object that the
                    // target evaluates to.
                    if (memberExpression.Member is FieldInfo)
                    {
                        FieldInfo fieldInfo = (FieldInfo)memberExpression.Member;

                        var value = fieldInfo.GetValue(target);
                        node.Value = Helper.GetObject(value, fieldInfo.FieldType);
                        // The parameter name is "@", the member name, "_" and a random integer,
                        // e.g. "@age_48213". The same text is the SQL placeholder through
                        // NameString.
                        node.Name = "@" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                        node.NameString = node.Name;
                        node.Type = fieldInfo.FieldType;
                    }
                    else if (memberExpression.Member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo = (PropertyInfo)memberExpression.Member;
                        node.Value = Helper.GetObject(propertyInfo.GetValue(target), propertyInfo.PropertyType);
                        // For a property, the letters of the declaring type's name are put first,
                        // so filter.Name on a type Filter2 gives "@Filter_Name_" plus a random
                        // integer.
                        node.Name = "@" + this.removeCharacter(propertyInfo.DeclaringType?.Name) + "_" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                        node.NameString = node.Name;
                        node.Type = propertyInfo.PropertyType;
                    }

                }
            }
            else if (expression is MethodCallExpression)
            {
                MethodCallExpression methodCallExpression = (MethodCallExpression)expression;
                // callerName is the column the method is called on, e.g. Name for
                // x.Name.Contains(...). It is empty when the call's object is not a property
                // access.
                string callerName = GetMethodCallerName(methodCallExpression);
                if (methodCallExpression.Arguments.Count > 0)
                {
                    var methodName = methodCallExpression.Method.Name;
                    // Only the first argument is read, and only a member or a constant argument is
                    // handled. Any other argument kind or method name leaves the node without a
                    // name or value.
                    if (methodName == "Contains")
                    {
                        var argument = methodCallExpression.Arguments[0];
                        switch (argument)
                        {
                            case MemberExpression memberExpression:
                                var target = GetMemberTarget(memberExpression);

                                if (memberExpression.Member is FieldInfo)
                                {
                                    FieldInfo fieldInfo = (FieldInfo)memberExpression.Member;

                                    var value = fieldInfo.GetValue(target);
                                    // Contains wraps the value in % and upper-cases both sides, so
                                    // x.Name.Contains("ab") matches a stored "xABy"; a null value
                                    // gives "%%", which matches any non-null text.
                                    node.Value = $"%{Helper.GetObject(value, fieldInfo.FieldType) ?? ""}%";
                                    node.Name = "@" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                                    node.NameString = " UPPER([" + callerName + "]) LIKE  UPPER(" + node.Name + ")";
                                    node.Type = fieldInfo.FieldType;
                                }
                                else if (memberExpression.Member is PropertyInfo)
                                {
                                    PropertyInfo propertyInfo = (PropertyInfo)memberExpression.Member;
                                    node.Value = $"%{Helper.GetObject(propertyInfo.GetValue(target), propertyInfo.PropertyType) ?? ""}%";
                                    node.Name = "@" + this.removeCharacter(propertyInfo.DeclaringType.Name) + "_" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                                    node.NameString = "UPPER([" + callerName + "]) LIKE  UPPER(" + node.Name + ")";
                                    node.Type = propertyInfo.PropertyType;
                                }

                                break;
                            case ConstantExpression constantExpression:
                                // A literal argument, as in x.Name.Contains("ab"), gets a
                                // parameter name of "@constant_" plus a random integer.
                                node.Name = $"@constant_{new Random().Next().ToString()}";
                                node.Value = $"%{Helper.GetObject(constantExpression.Value, constantExpression.Value?.GetType()) ?? ""}%";
                                node.NameString = " UPPER([" + callerName + "]) LIKE  UPPER(" + node.Name + ")";
                                node.Type = constantExpression.Value?.GetType();
                                break;
                        }

                    }
                    else if (methodName == "StartsWith")
                    {
                        var argument = methodCallExpression.Arguments[0];
                        switch (argument)
                        {
                            case MemberExpression memberExpression:
                                var target = GetMemberTarget(memberExpression);

                                if (memberExpression.Member is FieldInfo)
                                {
                                    FieldInfo fieldInfo = (FieldInfo)memberExpression.Member;

                                    var value = fieldInfo.GetValue(target);
                                    // StartsWith puts % only after the value, so "ab" becomes
                                    // "ab%". No UPPER is applied, so the column's own collation
                                    // decides case matching.
                                    node.Value = $"{Helper.GetObject(value, fieldInfo.FieldType) ?? ""}%";
                                    node.Name = "@" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                                    node.NameString = " [" + callerName + "] LIKE (" + node.Name + ")";
                                    node.Type = fieldInfo.FieldType;
                                }
                                else if (memberExpression.Member is PropertyInfo)
                                {
                                    PropertyInfo propertyInfo = (PropertyInfo)memberExpression.Member;
                                    node.Value = $"{Helper.GetObject(propertyInfo.GetValue(target), propertyInfo.PropertyType) ?? ""}%";
                                    node.Name = "@" + this.removeCharacter(propertyInfo.DeclaringType.Name) + "_" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                                    node.NameString = "[" + callerName + "] LIKE (" + node.Name + ")";
                                    node.Type = propertyInfo.PropertyType;
                                }

                                break;
                            case ConstantExpression constantExpression:
                                node.Name = $"@constant_{new Random().Next().ToString()}";
                                node.Value = $"{Helper.GetObject(constantExpression.Value, constantExpression.Value?.GetType()) ?? ""}%";
                                node.NameString = " [" + callerName + "] LIKE (" + node.Name + ")";
                                node.Type = constantExpression.Value?.GetType();
                                break;
                        }
                    }
                    else if (methodName == "EndsWith")
                    {
                        var argument = methodCallExpression.Arguments[0];
                        switch (argument)
                        {
                            case MemberExpression memberExpression:
                                var target = GetMemberTarget(memberExpression);

                                if (memberExpression.Member is FieldInfo)
                                {
                                    FieldInfo fieldInfo = (FieldInfo)memberExpression.Member;

                                    var value = fieldInfo.GetValue(target);
                                    // EndsWith puts % only before the value, so "ab" becomes
                                    // "%ab".
                                    node.Value = $"%{Helper.GetObject(value, fieldInfo.FieldType) ?? ""}";
                                    node.Name = "@" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                                    node.NameString = " [" + callerName + "] LIKE (" + node.Name + ")";
                                    node.Type = fieldInfo.FieldType;
                                }
                                else if (memberExpression.Member is PropertyInfo)
                                {
                                    PropertyInfo propertyInfo = (PropertyInfo)memberExpression.Member;
                                    node.Value = $"%{Helper.GetObject(propertyInfo.GetValue(target), propertyInfo.PropertyType) ?? ""}";
                                    node.Name = "@" + this.removeCharacter(propertyInfo.DeclaringType.Name) + "_" + memberExpression.Member.Name + "_" + new Random().Next().ToString();
                                    node.NameString = "[" + callerName + "] LIKE (" + node.Name + ")";
                                    node.Type = propertyInfo.PropertyType;
                                }

                                break;
                            case ConstantExpression constantExpression:
                                node.Name = $"@constant_{new Random().Next().ToString()}";
                                node.Value = $"%{Helper.GetObject(constantExpression.Value, constantExpression.Value?.GetType()) ?? ""}";
                                node.NameString = " [" + callerName + "] LIKE (" + node.Name + ")";
                                node.Type = constantExpression.Value?.GetType();
                                break;
                        }

                    }
                }
            }
            else if (expression is ConstantExpression)
            {
                ConstantExpression constantExpression = (ConstantExpression)expression;
                // A bare constant, such as the 5 in x.Age > 5, becomes a parameter named
                // "@constant_" plus a random integer.
                node.Name = $"@constant_{new Random().Next().ToString()}";
                // A null constant becomes an empty string value and its Type stays null; x == null
                // and x != null never send it, since the binary branch writes IS NULL instead.
                node.Value = Helper.GetObject(constantExpression.Value, constantExpression.Value?.GetType()) ?? "";
                node.NameString = node.Name;
                node.Type = constantExpression.Value?.GetType();


            }

            // An unhandled expression kind, or a right-side member that is neither field nor
            // property, returns a node with only Operands set.
            return node;
        }
        /// <summary>
        /// Gets the caller name from linq expression, Only works  for Entitites attributes
        /// </summary>
        /// <param name="methodCallExpression">Linq expression</param>
        /// <returns></returns>
        private string GetMethodCallerName(MethodCallExpression methodCallExpression)
        {
            // Only a property access on the call's object gives a name; a field, a nested call or
            // a static call with no object gives an empty string.
            var methodCallerExpression = methodCallExpression.Object;
            if (methodCallerExpression is MemberExpression)
            {
                MemberExpression member = (MemberExpression)methodCallerExpression;

                if (member.Member is PropertyInfo)
                {
                    return ((PropertyInfo)member.Member).Name;
                }

            }

            return "";
        }// End GetMethodCallerName
        /// <summary>
        /// Gets the node from linq expression
        /// </summary>
        /// <param name="expression">Linq expression</param>
        /// <returns></returns>
        public (List<ExpressionNode> nodes, string query) GetExpression(Expression expression)
        {
            // The lock is on this instance, so it only serializes calls to GetExpression on the
            // same ExpressionQuery object.
            lock (this)
            {
                var nodes = new List<ExpressionNode>();

                // A binary root has pushed its sides onto the list; any other root, such as a lone
                // Contains, is the condition itself.
                var item = this.GetNode(expression, nodes);
                if (!(expression is BinaryExpression))
                    nodes.Add(item);

                StringBuilder builder = new StringBuilder();

                foreach (var node in nodes)
                {
                    // Each node prints its trimmed text, then its operator, then its join, then a
                    // space, and empty separator nodes print only their join. The leading space of
                    // the null test gives "[Name] IS NULL". A lone x.Name.StartsWith("ab") root
                    // prints "[Name] LIKE (@constant_N) ".
                    builder.Append(node.NameString.Trim());
                    builder.Append(node.Operands);
                    builder.Append(node.Join);
                    builder.Append(" ");

                }

                return new(nodes, builder.ToString());
            }
        }
        /// <summary>
        /// Returns the operand type from expression type
        /// </summary>
        /// <param name="expressionType"></param>
        /// <returns></returns>
        private string? GetNodeType(ExpressionType? expressionType)
        {
            // Only the six comparisons map to an operator. Any other type, or no parent at all,
            // gives null, so leaves under AND, OR or the root carry no operator.
            if (expressionType != null)
            {
                switch (expressionType)
                {

                    case ExpressionType.Equal:
                        return "=";
                    case ExpressionType.NotEqual:
                        return "<>";
                    case ExpressionType.GreaterThanOrEqual:
                        return ">=";
                    case ExpressionType.GreaterThan:
                        return ">";
                    case ExpressionType.LessThan:
                        return "<";
                    case ExpressionType.LessThanOrEqual:
                        return "<=";

                }
                return null;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        ///  Gets the seqel operator from expression type
        /// </summary>
        /// <param name="expressionType"></param>
        /// <returns></returns>
        private string? GetOperatorType(ExpressionType expressionType)
        {
            // AndAlso and OrElse give AND and OR; every other type, including the bitwise And and
            // Or, gives null.
            switch (expressionType)
            {
                case ExpressionType.AndAlso:
                    return "AND";
                case ExpressionType.OrElse:
                    return "OR";
            }

            return null;
        }
    }

}
