/*
 * Translates a LINQ expression tree, such as the body of x => x.Age > 18 && x.Name.Contains(s),
 * into SQL WHERE text. GetNode walks the tree recursively and appends copies of its nodes to a
 * shared flat list, in the order the SQL text needs. Each AND or OR is carried on the copy made
 * for its left side. GetExpression joins that list into text with @Constant markers for literals.
 * GetObjectFromExpression instead writes a named placeholder for each evaluated value and collects
 * those values into a Property list, from which ClassBuilder makes an object. The two static entry
 * points create a fresh instance for each call.
 */
using PelvoNia.Reflection;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace PelvoNia.EntityFramework.Store
{
    public class ExpressionQuery
    {
        private string parameterName = "";

        public static (List<ExpressionNode> nodes, string query) GetExpressionNode(string tableName, Expression expression,
            ExpressionUsedType expressionUsedType)
        {
            ExpressionQuery expressionQuery = new();
            return expressionQuery.GetExpression(tableName, expression, expressionUsedType);
        }

        /// <summary>
        /// Runs GetObjectFromExpression on a new instance: the first item is the object
        /// ClassBuilder makes from the captured values, and the second is the WHERE text with
        /// placeholders.
        /// </summary>
        public static (object schema, string whereClause) GetObjectFromExpressionNode(string tableName,
            Expression expression, ExpressionUsedType expressionUsedType)
        {
            ExpressionQuery expressionQuery = new();
            return expressionQuery.GetObjectFromExpression(tableName, expression, expressionUsedType);
        }

        /// <summary>
        /// Copies only Name and Value and wraps the value's text in the wild card on both sides, so
        /// abc gives %abc%. A null Value gives %%, because the null-conditional ToString yields
        /// null and null concatenates as empty. Join, Operands, NameString and Type stay unset, and
        /// a null or empty list gives an empty list.
        /// </summary>
        public static List<ExpressionNode> CloneForWildCard(List<ExpressionNode> nodes, string wildCard = "%")
        {
            var newNodes = new List<ExpressionNode>();
            if (nodes != null && nodes.Count > 0)
                foreach (var item in nodes)
                {
                    var newNode = new ExpressionNode()
                    {
                        Name = item.Name,
                        Value = wildCard + item.Value?.ToString() + wildCard
                    };
                    newNodes.Add(newNode);
                }

            return newNodes;
        }

        /// <summary>
        /// Keeps only characters for which char.IsLetter is true, so digits, dots, underscores,
        /// spaces and brackets are dropped: dbo.Order_2 becomes dboOrder. A null value throws when
        /// the foreach reads it.
        /// </summary>
        public static string removeCharacter(string value)
        {
            var builder = new StringBuilder();
            var characters = value;
            foreach (var character in characters)
                if (char.IsLetter(character))
                    builder.Append(character);
            return builder.ToString();
        }

        /// <summary>
        /// expressionType is the parent's node type, and GetNodeType turns it into this node's
        /// comparison sign. isLeft separates a column reference on the left from a value on the
        /// right, which is evaluated at once. Only binary expressions recurse, and only they add
        /// anything to nodes.
        /// </summary>
        public ExpressionNode? GetNode(string tableName, Expression? expression, List<ExpressionNode>? nodes,
            ExpressionUsedType expressionUsedType,
            ExpressionType? expressionType = null, bool isLeft = true)
        {
            if (expression == null)
                throw new Exception("Expression can not be null");
            // This runs on every recursive call as well, and stripping a name that is already
            // stripped gives the same name back.
            tableName = removeCharacter(tableName);
            var expressionNode = new ExpressionNode();

            expressionNode.Operands = GetNodeType(expressionType);
            // The returned currentNode only holds the tree, while the flat list gets clones. For
            // x.A == 5 && x.B > 3 the list ends as [A with =, 5, empty node with AND, B with >, 3,
            // empty node]. Each clone is added right after its side has been walked, so the AND
            // lands between the two comparisons.
            if (expression is BinaryExpression binaryExpression)
            {
                var currentNode = new ExpressionNode();
                currentNode.NameString = string.Empty;
                currentNode.Join = GetOperatorType(binaryExpression.NodeType);
                var leftNode = GetNode(tableName, binaryExpression.Left, nodes, expressionUsedType, expression.NodeType);
                if (leftNode != null)
                {
                    currentNode.Children.Add(leftNode);
                    // The left clone carries the current join, so the connector follows everything
                    // the left side produced. For a comparison node the clone has an empty
                    // NameString and no join, so it adds only a space.
                    var leftClone = new ExpressionNode()
                    {
                        Join = GetOperatorType(binaryExpression.NodeType),
                        Name = leftNode.Name,
                        Value = leftNode.Value,
                        Operands = leftNode.Operands,
                        NameString = leftNode.NameString,
                        Type = leftNode.Type
                    };
                    nodes?.Add(leftClone);
                }

                var rightNode = GetNode(tableName, binaryExpression.Right, nodes, expressionUsedType, expression.NodeType, false);
                if (rightNode != null)
                {
                    // The right clone copies no Operands and no Join, so the comparison sign
                    // appears once, after the left column.
                    var rightClone = new ExpressionNode()
                    {
                        Value = rightNode.Value,
                        NameString = rightNode.NameString,
                        Name = rightNode.Name,
                        Type = rightNode.Type,
                    };
                    nodes?.Add(rightClone);
                    currentNode.Children.Add(rightNode);
                }

                return currentNode;
            }
            else if (expression is MemberExpression memberExpression)
            {
                // A member on the left becomes a column name with no value and no Type.
                // GetObjectFromExpression relies on that null Type to write table.column instead
                // of a placeholder.
                if (isLeft)
                {
                    expressionNode.Name = memberExpression.Member.Name;
                    expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name);
                }
                else
                {
                    // A member on the right, such as a captured local, is read now. Its target is
                    // compiled and run, then the field or property value is taken from it, so the
                    // SQL gets the value that is current at translation time.
                    object memberInstance = GetMemberTarget(memberExpression);
                    if (memberExpression.Member is FieldInfo fieldInfo)
                    {
                        var memberInstanceValue = fieldInfo.GetValue(memberInstance);
                        expressionNode.Value = PelvoNia.EntityFramework.Helper.GetObject(memberInstanceValue, fieldInfo.FieldType);
                        expressionNode.Name = memberExpression.Member.Name;
                        expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name);
                        expressionNode.Type = fieldInfo.FieldType;
                    }
                    else if (memberExpression.Member is PropertyInfo propertyInfo)
                    {
                        expressionNode.Value = PelvoNia.EntityFramework.Helper.GetObject(propertyInfo.GetValue(memberInstance), propertyInfo.PropertyType);
                        expressionNode.Name = memberExpression.Member.Name;
                        expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name);
                        expressionNode.Type = propertyInfo.PropertyType;
                    }
                }
            }
            else if (expression is MethodCallExpression methodCallExpression)
            {
                // The column name is the property the method is called on, as Name in
                // x.Name.Contains(s). Calls without arguments, and method names other than the
                // three below, leave the node with only its Operands set.
                var callerName = GetMethodCallerName(methodCallExpression);
                if (methodCallExpression.Arguments.Count > 0)
                {
                    var methodName = methodCallExpression.Method.Name;
                    // Contains becomes LIKE with a percent sign on each side, and a null value
                    // gives %%. Both sides are wrapped in UPPER, so the match ignores case, for a
                    // string field or property and for every constant argument.
                    if (methodName == "Contains")
                    {
                        var argument = methodCallExpression.Arguments[0];
                        if (argument is MemberExpression argumentMember)
                        {
                            object target = GetMemberTarget(argumentMember);

                            if (argumentMember.Member is FieldInfo fieldInfo)
                            {
                                var value = fieldInfo.GetValue(target);
                                expressionNode.Value = "%" + (PelvoNia.EntityFramework.Helper.GetObject(value, fieldInfo.FieldType) ?? "") + "%";
                                expressionNode.Name = callerName;
                                expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                                expressionNode.Type = fieldInfo.FieldType;
                                if (fieldInfo.FieldType == typeof(string))
                                {
                                    expressionNode.NameString = "UPPER(" + Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + ") LIKE UPPER(" + Helper.GetValue(expressionNode.Value) + ")";
                                }
                            }
                            else if (argumentMember.Member is PropertyInfo propertyInfo)
                            {
                                expressionNode.Value = "%" + (PelvoNia.EntityFramework.Helper.GetObject(propertyInfo.GetValue(target), propertyInfo.PropertyType) ?? "") + "%";
                                expressionNode.Name = callerName;
                                expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                                expressionNode.Type = propertyInfo.PropertyType;
                                if (propertyInfo.PropertyType == typeof(string))
                                {
                                    expressionNode.NameString = "UPPER(" + Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + ") LIKE UPPER(" + Helper.GetValue(expressionNode.Value) + ")";
                                }
                            }
                        }
                        else if (argument is ConstantExpression constant)
                        {
                            expressionNode.Value = "%" + (PelvoNia.EntityFramework.Helper.GetObject(constant.Value, constant.Value?.GetType()) ?? "") + "%";
                            expressionNode.Name = callerName;
                            expressionNode.NameString = "UPPER(" + Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + ") LIKE UPPER(" + Helper.GetValue(expressionNode.Value) + ")";
                            expressionNode.Type = constant.Value?.GetType();
                        }
                    }
                    else if (methodName == "StartsWith")
                    {
                        var argument = methodCallExpression.Arguments[0];
                        if (argument is MemberExpression argumentMember)
                        {
                            object target = GetMemberTarget(argumentMember);

                            if (argumentMember.Member is FieldInfo fieldInfo)
                            {
                                var value = fieldInfo.GetValue(target);
                                expressionNode.Value = (PelvoNia.EntityFramework.Helper.GetObject(value, fieldInfo.FieldType) ?? "") + "%";
                                expressionNode.Name = callerName;
                                expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                                expressionNode.Type = fieldInfo.FieldType;
                            }
                            else if (argumentMember.Member is PropertyInfo propertyInfo)
                            {
                                expressionNode.Value = (PelvoNia.EntityFramework.Helper.GetObject(propertyInfo.GetValue(target), propertyInfo.PropertyType) ?? "") + "%";
                                expressionNode.Name = callerName;
                                expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                                expressionNode.Type = propertyInfo.PropertyType;
                            }
                        }
                        else if (argument is ConstantExpression constant)
                        {
                            expressionNode.Value = (PelvoNia.EntityFramework.Helper.GetObject(constant.Value, constant.Value?.GetType()) ?? "") + "%";
                            expressionNode.Name = callerName;
                            expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                            expressionNode.Type = constant.Value?.GetType();
                        }
                    }
                    else if (methodName == "EndsWith")
                    {
                        var argument = methodCallExpression.Arguments[0];
                        if (argument is MemberExpression argumentMember)
                        {
                            object target = GetMemberTarget(argumentMember);

                            if (argumentMember.Member is FieldInfo fieldInfo)
                            {
                                var value = fieldInfo.GetValue(target);
                                expressionNode.Value = "%" + (PelvoNia.EntityFramework.Helper.GetObject(value, fieldInfo.FieldType) ?? "");
                                expressionNode.Name = callerName;
                                expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                                expressionNode.Type = fieldInfo.FieldType;
                            }
                            else if (argumentMember.Member is PropertyInfo propertyInfo)
                            {
                                expressionNode.Value = "%" + (PelvoNia.EntityFramework.Helper.GetObject(propertyInfo.GetValue(target), propertyInfo.PropertyType) ?? "");
                                expressionNode.Name = callerName;
                                expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                                expressionNode.Type = propertyInfo.PropertyType;
                            }
                        }
                        else if (argument is ConstantExpression constant)
                        {
                            expressionNode.Value = "%" + (PelvoNia.EntityFramework.Helper.GetObject(constant.Value, constant.Value?.GetType()) ?? "");
                            expressionNode.Name = callerName;
                            expressionNode.NameString = Helper.GetByExpressionUsedType(expressionUsedType, tableName, expressionNode.Name) + " LIKE " + Helper.GetValue(expressionNode.Value);
                            expressionNode.Type = constant.Value?.GetType();
                        }
                    }
                }
            }
            else if (expression is ConstantExpression constantExpression)
            {
                // A constant gets the fixed marker @Constant where a column name would go, and
                // GetObjectFromExpression looks for that marker to write the literal instead. Type
                // is the runtime type of the value, or null when the constant is null.
                expressionNode.Value = PelvoNia.EntityFramework.Helper.GetObject(constantExpression.Value, constantExpression.Value?.GetType());
                expressionNode.NameString = "@Constant";
                expressionNode.Type = constantExpression.Value?.GetType();
            }
            return expressionNode;
        }

        /// <summary>
        /// Compiles and runs the member's target, such as a closure. A static member, such as the
        /// current time, has no target, so this gives null.
        /// </summary>
        private static object? GetMemberTarget(MemberExpression memberExpression) =>
            memberExpression.Expression == null ? null : Expression.Lambda<Func<Object>>(memberExpression.Expression).Compile()();

        /// <summary>
        /// Only a property receiver yields a name. A field, a parameter or a static call gives the
        /// empty string, never null.
        /// </summary>
        private string? GetMethodCallerName(MethodCallExpression methodCallExpression)
        {
            var expression = methodCallExpression.Object;
            if (expression is MemberExpression memberExpression)
            {
                if (memberExpression.Member is PropertyInfo propertyInfo)
                {
                    return propertyInfo.Name;
                }
            }
            return "";
        }

        public (List<ExpressionNode> nodes, string query) GetExpression(string tableName, Expression expression, ExpressionUsedType expressionUsedType)
        {
            // Locking the instance keeps two calls on one shared instance from interleaving their
            // work.
            lock (this)
            {
                List<ExpressionNode> nodes = new();
                var expressionNode = GetNode(tableName, expression, nodes, expressionUsedType, null, true);
                if (expression is MethodCallExpression) nodes.Add(expressionNode); // a lone Contains, StartsWith or EndsWith
                StringBuilder builder = new();
                foreach (var node in nodes)
                {
                    builder.Append(node.NameString.Trim());
                    builder.Append(node.Operands);
                    builder.Append(node.Join);
                    builder.Append(" ");
                }
                return (nodes, builder.ToString());
            }
        }

        /// <summary>
        /// Walks the tree the same way as GetExpression, but writes values as named placeholders
        /// instead of markers and collects them for the returned object.
        /// </summary>
        public (object clasInstance, string query) GetObjectFromExpression(string tableName, Expression expression, ExpressionUsedType expressionUsedType)
        {
            lock (this)
            {
                List<ExpressionNode> nodes = new();
                var expressionNode = GetNode(tableName, expression, nodes, expressionUsedType, null, true);
                if (expression is MethodCallExpression) nodes.Add(expressionNode); // a lone Contains, StartsWith or EndsWith
                StringBuilder builder = new();
                List<Property> classPro = new();
                foreach (var node in nodes)
                {
                    // Constants are written inline through Helper.GetValue rather than as
                    // placeholders, with no sign or join after them.
                    if (node.NameString == "@Constant")
                    {
                        builder.Append(Helper.GetValue(node.Value)?.ToString() + " ");
                    }
                    else
                    {
                        // A node with a Type is a value: either an evaluated right-side member or
                        // a LIKE from a method call. A LIKE node is written by
                        // Helper.GetLikeCondition with table.column and the placeholder. Any other
                        // value node writes only @___{table}__Runtime__{name}, and its value goes
                        // into classPro under _Runtime__{name}. Two values read from members with
                        // the same name produce the same placeholder.
                        if (node.Type != null)
                        {
                            builder.Append(Helper.IsLike(node) ? Helper.GetLikeCondition(node, tableName + "." + node.Name, "@___" + tableName + "__Runtime__" + node.Name) + " "
                                : !string.IsNullOrEmpty(node.Name) ? "@___" + tableName + "__Runtime__" + node.Name : "");
                            builder.Append(node.Operands);
                            builder.Append(node.Join);
                            builder.Append(" ");
                            classPro.Add(new Property() { Name = "_Runtime__" + node.Name, Value = node.Value, Type = node.Type });
                        }
                        else
                        {
                            // A node without a Type is either a left-side column, written as
                            // table.column, or a connector clone, whose empty Name leaves only its
                            // join.
                            builder.Append(!string.IsNullOrEmpty(node.Name) ? tableName + "." + node.Name : "");
                            builder.Append(node.Operands);
                            builder.Append(node.Join);
                            builder.Append(" ");
                        }
                    }
                }
                // ClassBuilder gets the table name as passed in, not stripped, together with the
                // collected properties. An expression with no evaluated values gives it an empty
                // list.
                var builderInstance = new ClassBuilder(tableName);
                var instance = builderInstance.CreateObject(classPro);
                return (instance, builder.ToString());
            }
        }

        /// <summary>
        /// Maps the six comparison types to SQL signs. Null and any other type, such as AndAlso,
        /// give null, which appends nothing to the builder.
        /// </summary>
        private string? GetNodeType(ExpressionType? expressionType)
        {
            if (expressionType.HasValue)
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
            }
            return null;
        }

        /// <summary>
        /// Only AndAlso and OrElse map to AND and OR. Comparison types give null, so clones of
        /// comparisons carry no join, and Not, bitwise And and bitwise Or are not mapped.
        /// </summary>
        private string? GetOperatorType(ExpressionType expressionType)
        {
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
