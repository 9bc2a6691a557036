/*
 * Static helpers that turn model types and expression nodes into SQL text. A column's variable
 * name comes from GetByExpressionUsedType. GetDataInfo applies it to every column of a model, and
 * rewriteName and extractLastValue split such a name again at its last underscore. GetValue
 * renders literals, which the condition builder uses to join nodes into a table-qualified
 * condition. GetDbTypeFromStore finds a model type in the entry assembly by reflection to give a
 * property's database type.
 */
using System.Reflection;
using System.Text;
using PelvoNia.EntityFramework.EntityConnection;
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Store.Models;

namespace  PelvoNia.EntityFramework.Store;
public class Helper
{

        public static string GetByExpressionUsedType(ExpressionUsedType expressionUsedType, string tableName, string propertyName)
        {
            switch (expressionUsedType)
            {
                case ExpressionUsedType.Parameter:
                    return "@___" + tableName + "_" + propertyName;
                case ExpressionUsedType.Declared:
                    return "@" + tableName + "_" + propertyName;
            }
            return "";
        }
        /// <summary>
        /// Names are matched against T's public properties ignoring case, and DatabaseException is
        /// thrown at the first one T lacks; a null array and null or empty entries pass, so any
        /// return is true.
        /// </summary>
        public static bool validatePropertyName<T>( params string[] propertyNames)
        {
            Type model = typeof(T);
            PropertyInfo[] storeProperties = model.GetProperties();
    
            if (propertyNames != null)
            {
                foreach (string property in propertyNames)
                {
                    if (!String.IsNullOrEmpty(property))
                    {
                        PropertyInfo propertyInfo = storeProperties.FirstOrDefault(x => x.Name.Equals(property, StringComparison.OrdinalIgnoreCase));
                        if (propertyInfo == null) throw new DatabaseException("property name " + property + " does not exist");
    
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Without obj, a new T is made by Activator.CreateInstance, so T then needs a public
        /// parameterless constructor and the values are that instance's defaults. Each column of
        /// the DbTable from Switch becomes one DataInfo, in column order.
        /// </summary>
        public static IEnumerable<DataInfo> GetDataInfo<T>(string tableName, ExpressionUsedType expressionUsedType, object? obj = null)
        { 
    
    
            List<DataInfo> dataInfo = new List<DataInfo>(); 
            Type model = typeof(T);
            DbTable dbTable = new DbTable();
            if (obj == null)
            {
                dbTable = EntityConnection.EntityConnection.Switch(model, Activator.CreateInstance(model)!, SwitchType.Create);
            }
            else
            {
                dbTable = EntityConnection.EntityConnection.Switch(model, obj, SwitchType.Create);
    
            }
            foreach (var column in dbTable.Columns)
            {
                DataInfo info = new DataInfo();
                info.OriginalName = column.Name;
                info.Name = GetByExpressionUsedType(expressionUsedType, tableName, column.Name);
                info.Type = DbTypeHelper.GetDbTypeString(column.Type);
                info.Value = column.Value;
                dataInfo.Add(info);
            }
            return dataInfo;
        }

        public static string rewriteName(string str)
        {
            string[] parts = str.Trim().Trim('@').Split('_');
            if (parts.Length > 0)
            {
                return string.Join("_", parts, 0, parts.Length - 1);
            }
            return str;
        }

        public static string extractLastValue(string str)
        {
            string[] parts = str.Trim().Trim('@').Split('_');
            if (parts.Length > 0)
            {

                return parts[parts.Length - 1];
            }
            return str;
        }

        /// <summary>
        /// Strings become SQL literals with embedded quotes doubled, so "O'Neil" becomes 'O''Neil'.
        /// Dates become quoted ISO 8601 literals and booleans 1 or 0. Other values are returned
        /// unchanged and rendered later by ToString.
        /// </summary>
        public static object GetValue(object value)
        {
            if (value is string strVal)
            {
                return "'" + strVal.Replace("'", "''") + "'";  // Properly wrap the string in quotes
            }
            // The invariant culture keeps the date's digits and separators independent of the
            // current culture.
            if (value is DateTime date) return FormattableString.Invariant($"'{date:yyyy-MM-ddTHH:mm:ss.fff}'");
            if (value is bool boolean) return boolean ? 1 : 0;
            return value;  // Return any other value as is
        }


        /// <summary>
        /// True for a Contains, StartsWith or EndsWith node: its NameString holds the whole LIKE
        /// condition on the variable, where any other node's holds a name without spaces.
        /// </summary>
        public static bool IsLike(ExpressionNode node) => node.NameString?.Contains(" LIKE ") == true;

        /// <summary>
        /// A LIKE node's condition on the given column and value, with UPPER on both sides where
        /// the node has it (Contains on a string).
        /// </summary>
        public static string GetLikeCondition(ExpressionNode node, string column, object value) =>
            node.NameString!.StartsWith("UPPER(") ? "UPPER(" + column + ") LIKE UPPER(" + value + ")" : column + " LIKE " + value;

        public static string GetConditionStringFromParameter(string tableName, IEnumerable<ExpressionNode> expressionNode)
        {
            StringBuilder conditionString = new StringBuilder(); // @name

            foreach (var expr in expressionNode)
            {
                // check if the values is backing as parameter
                

                if(expr.NameString == "@Constant") {

                    conditionString.Append(Helper.GetValue(expr.Value)?.ToString()+" ");
                    // keep value as it is
                }
                else if (IsLike(expr))
                {
                    conditionString.Append(GetLikeCondition(expr, tableName + "." + expr.Name, GetValue(expr.Value)) + " " + expr.Join + " ");
                }
                else
                {
                    // update the name
                    conditionString.Append((!String.IsNullOrEmpty(expr.Name)? tableName +"."+expr.Name : expr.Name) + " " + expr.Operands + " " + expr.Join + " ");
                }
            }
            return conditionString.ToString();
        }

        /// <summary>
        /// The first type whose TableAttribute name matches typeName ignoring case is returned, or
        /// null; types without the attribute are skipped.
        /// </summary>
        private static Type? GetTableType(IEnumerable<Type> types, string typeName)
        {
            foreach (Type type in types)
            {

                TableAttribute? tableAttribute = type.GetCustomAttribute<TableAttribute>();
                if (tableAttribute != null)
                {
                    if (tableAttribute.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The last dot-separated segment must be Models or Model in any case: App.Data.Models
        /// passes and App.Models.Dto does not. A null or empty namespace gives false.
        /// </summary>
        private static bool IsModelNamespace(string namespaceName)
        {
            if (!String.IsNullOrEmpty(namespaceName))
            {
                string[] parts = namespaceName.Split('.');
                if (parts.Length > 0)
                {
                    string lastPart = parts[parts.Length - 1].Trim(); // take the last
                    if (lastPart.Equals("Models", StringComparison.OrdinalIgnoreCase) || lastPart.Equals("Model", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// The type is searched in three tries, each ignoring case: a same-named type in a Models
        /// or Model namespace, then any same-named type, then a type whose TableAttribute name
        /// matches. With no type or no property found, DbType.FixedString is returned instead of an
        /// error.
        /// </summary>
        public static DbType GetDbTypeFromStore(string typeName, string propertyName)
        {
            Assembly assembly = Assembly.GetEntryAssembly()!;
            
            Type? type = assembly.GetTypes().FirstOrDefault(x => x.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase) && IsModelNamespace(x.Namespace!));
            if (type == null)
            {
                // search it by table name

                type = assembly.GetTypes().FirstOrDefault(x => x.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));
                
                if(type == null){
                    // search by TableName
                    var tableTypes = assembly.GetTypes().Where(x=> x.GetCustomAttribute<TableAttribute>()!=null);
                    type = GetTableType(tableTypes, typeName);
                    if (type == null) return DbType.FixedString; // if not of the table
                }
            }

            // Every _Runtime__ is removed and the name trimmed before matching, so Name_Runtime__
            // looks up the property Name.
            PropertyInfo? propertyInfo = type.GetProperties().FirstOrDefault(x => x.Name.Equals(propertyName.Replace("_Runtime__","").Trim(), StringComparison.OrdinalIgnoreCase));
            if (propertyInfo == null) return DbType.FixedString;  // return default type
            DbType dbType = DbTypeHelper.GetDbType(propertyInfo.PropertyType);
            // When GetDbKeyType reports a key kind other than NONE, the DbType paired with the key
            // replaces the one mapped from the property type.
            var key = DbTableHelper.GetDbKeyType(propertyInfo, dbType);
            if (key.Item1 != DbKeyType.NONE)
            {
                return key.Item2;
            }
            return dbType;
        }

}
