/*
 * Builds SQL text fragments from entity types through reflection, and reads or writes entity
 * properties by name. Table and column names come from TableAttribute and ColumnAttribute when
 * present, and otherwise from the type or property name. The column-list builders skip properties
 * marked NotMapped. They append each piece with a trailing comma and then trim the last comma. The
 * alias-aware overload uses GetColumnName and a list of ReplaceColumnValue pairs to read some
 * columns from a second table under the first table's names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Models;


namespace PelvoNia.EntityFramework
{
    /// <summary>
    /// This class provide an extension utilit for entity framework 
    /// </summary>
    internal class EntityHelper
    {

        /// <summary>
        /// Get Data Columns as string 
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <returns></returns>
        internal static string GetColumnsAsString<T>()
        {

            StringBuilder item = new StringBuilder();
            Type type = typeof(T);
            // Properties carrying NotMappedAttribute have no column and are left out of the list.
            var properties = type.GetProperties().Where(x => x.GetCustomAttribute<NotMappedAttribute>() == null);
            
          
                foreach (var property in properties)
                {
                    var columnName = GetColumnName(property);
                    item.Append(columnName + ",");
                }
        

            // Example: Id and Name, with Name carrying a Column named full_name, build
            // "Id,full_name," and are trimmed to "Id,full_name"; a type with no mapped properties
            // gives an empty string.
            return item.ToString().Trim().TrimEnd(',');
        }// End GetColumnsAsString
        /// <summary>
        /// Get Data Columns as string 
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="excludeFile">Should return * for exclude files</param>
        /// <returns></returns>
        internal static string GetColumnsAsString<T>(bool excludeFile)
        {

            StringBuilder item = new StringBuilder();
            Type type = typeof(T);
            var properties = type.GetProperties().Where(x => x.GetCustomAttribute<NotMappedAttribute>() == null);

            // Set once any File or Image key is seen, and it decides between the explicit list and
            // "*".
            bool isFileExist = false;
            
                foreach (var property in properties)
                {

                    var keyAttribute = property.GetCustomAttribute<KeyAttribute>();
                    if (keyAttribute != null)
                    {
                        // File and Image key columns are not written into the list, and they make
                        // the explicit list the result.
                        if (keyAttribute.Type == KeyType.File || keyAttribute.Type == KeyType.Image)
                        {
                            isFileExist = true;
                            continue;
                        }
                    }

                    var columnName = GetColumnName(property);
                    // Each name is wrapped in square brackets, so a column name holding spaces or
                    // a reserved word stays one identifier.
                    item.Append("["+ columnName + "],");
                }
           
            
            // Example: Id, Name and a File key Photo give "[Id],[Name]". With no File or Image
            // key, the list would name every mapped column, so "*" is returned instead.
            return isFileExist ? item.ToString().Trim().TrimEnd(',') : "*";
        } // End GetColumnsAsString
        /// <summary>
        /// Get Data Columns as string 
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="table1Alias">Table 1 alias</param>
        /// <param name="table2Alias">Table 2 alias</param>
        /// <returns></returns>
        internal static string GetColumnsAsString<T>(List<ReplaceColumnValue> replaceColumnValues,string table1Alias, string table2Alias)
        {

            StringBuilder item = new StringBuilder();
            Type type = typeof(T);
            var properties = type.GetProperties().Where(x => x.GetCustomAttribute<NotMappedAttribute>() == null);
           
            foreach (var property in properties)
            {
                // The pair whose Property1 matches the property name, ignoring case, supplies in
                // Property2 the column to read from the second table. A null list or no match
                // leaves replaceColumn null, and the column is then read from the first table.
                var replaceColumn = replaceColumnValues?.Find(x => x.Property1.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
                var columnName = GetColumnName(property, table1Alias, table2Alias,replaceColumn?.Property2);
                item.Append(columnName + ",");
            }
            

            return item.ToString().Trim().TrimEnd(',');
        } // End GetColumnsAsString
        /// <summary>
        /// Looks up the property on the runtime type by exact, case-sensitive name and returns its
        /// value. It returns null when no property has that name, so a missing name and a null
        /// value look the same to the caller.
        /// </summary>
        public static object? GetValue(object entity, string propertyName)
        {
            Type type = entity.GetType();
            PropertyInfo? propertyInfo = type.GetProperties().FirstOrDefault(x => x.Name == propertyName);
            object? value = null;
            if (propertyInfo != null)
            {
                value = propertyInfo.GetValue(entity);
            }
            return value;

        }

        public static PropertyInfo? GetPropertyInfo<T>(string propertyName)
        {
            Type type = typeof(T);
            // Unlike GetValue and SetValue, this match ignores case, so "name" finds a property
            // called Name; it returns null when nothing matches.
            PropertyInfo? propertyInfo = type.GetProperties().FirstOrDefault(x => x.Name.Equals(propertyName,StringComparison.OrdinalIgnoreCase));
            
            return propertyInfo;

        }
        public static void SetValue(object entity, string propertyName, object? propertyValue)
        {
            Type type = entity.GetType();
            PropertyInfo? propertyInfo = type.GetProperties().FirstOrDefault(x => x.Name == propertyName);
            // The property is matched by exact name, and an unknown name is ignored without any
            // error.
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(entity, propertyValue);
            }

        }
        /// <summary>
        /// Get table name from Enttity
        /// </summary>
        /// <param name="type">Entity Type</param>
        /// <returns></returns>
        public static string GetTableName(Type type)
        {
            // Without a TableAttribute the CLR type name is the table name, e.g. a class Order
            // maps to table Order.
            TableAttribute? tableAttribute = type.GetCustomAttribute<TableAttribute>();
            if (tableAttribute == null)
            {
                return type.Name;
            }
            else
                return tableAttribute.Name;
        }
        /// <summary>
        /// Get Coumn name from property
        /// </summary>
        /// <param name="propertyInfo">Type Properrty Info</param>
        /// <returns></returns>
        internal static string GetColumnName(PropertyInfo propertyInfo)
        {
            // Without a ColumnAttribute the property name is the column name.
            ColumnAttribute? tableAttribute = propertyInfo.GetCustomAttribute<ColumnAttribute>();
            if (tableAttribute == null)
            {
                return propertyInfo.Name;
            }
            else
                return tableAttribute.Name;
        }

        /// <summary>
        /// Swaps the two aliases: ("a", "b", "a") gives "b", ("a", "b", "b") gives "a", and any
        /// other alias comes back unchanged.
        /// </summary>
        internal static string GetReplacedTableAlias(string table1Alias, string table2Alias,string returnAlias)
        {
            if (table1Alias == returnAlias)
            {
                return table2Alias;
            }
            else if (table2Alias == returnAlias)
            {
                return table1Alias;
            }
            return returnAlias;
        }

        internal static string GetColumnName(PropertyInfo propertyInfo,string table1Alias, string table2Alias, string? replaceColumn)
        {
            ColumnAttribute? tableAttribute = propertyInfo.GetCustomAttribute<ColumnAttribute>();
            if(tableAttribute == null)
            {
                // Example: aliases t1 and t2, property Title and replacement Heading give
                // "t2.Heading AS Title"; with no replacement the result is "t1.Title AS Title".
                if (!string.IsNullOrEmpty(replaceColumn))
                {
                    return $"{table2Alias}.{replaceColumn} AS {propertyInfo.Name}";
                }
                return $"{table1Alias}.{propertyInfo.Name} AS {propertyInfo.Name}";
            }
            // With a ColumnAttribute, the mapped name is used both as the column read from the
            // first table and as the result name, or only as the result name when a replacement
            // column is read from the second table.
            if (!string.IsNullOrEmpty(replaceColumn))
            {
                return $"{table2Alias}.{replaceColumn} AS {tableAttribute.Name}";
            }
            return $"{table1Alias}.{tableAttribute.Name} AS {tableAttribute.Name}";
        }

        public static void AddDictionary<T>(Dictionary<string, (string, object?)> dictionary, string key, string query, T? value)
        {
            
            // TryAdd keeps the first entry for a key, so a duplicate key leaves the earlier query
            // and value in place.
            dictionary.TryAdd(key, (query, value));
        }

        public static string GetColumns(IEnumerable<string> values)
        {
            StringBuilder column = new StringBuilder();
            foreach (string columnValue in values)
            {
                // AppendLine puts each name on its own line, and Trim must remove the final line
                // break before TrimEnd can reach the last comma. Example: Id and Name give "Id,"
                // then a new line, then "Name".
                column.AppendLine(columnValue + ",");
            }
            return column.ToString().Trim().TrimEnd(',');
        }

        public static string GetValues(IEnumerable<string> values)
        {
            StringBuilder param = new StringBuilder();
            foreach (string columnValue in values)
            {
                // Each column becomes a parameter placeholder in the same order as GetColumns, so
                // Id and Name give "@Id," then a new line, then "@Name".
                param.AppendLine("@" + columnValue + ",");
            }
            return param.ToString().Trim().TrimEnd(',');
        }

        public static string GetQueryFromFramework(string query)
        {
            StringBuilder queryBuilder = new StringBuilder();

            var queries = query.Split(' ');
            foreach (var item in queries)
            {
                // A word is dropped only when it holds both "{" and "}". The words that are kept
                // are joined with no space between them, so "SELECT {x} FROM t" becomes
                // "SELECTFROMt".
                if (!item.Contains("}") || !item.Contains("{"))
                {
                    queryBuilder.Append(item);
                }
            }
            return queryBuilder.ToString();
        }
    }
}
