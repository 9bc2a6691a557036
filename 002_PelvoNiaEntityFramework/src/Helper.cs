/*
 * Turns DbDataReader rows into objects in two ways: as dynamic objects built by ClassBuilder from
 * each row's column names and values, or as instances of an entity type whose properties are set
 * by reflection. The "WithForeign" converters first read the table's foreign keys through
 * ForeignKeyHelper and, for each key column, replace the raw key with the row it refers to in the
 * foreign table. Each converter disposes the reader it is given and passes every built object
 * through the optional HandlingDatabaseProcess filter before keeping it. Small helpers build join
 * conditions, split connection strings, map DBNull and defaults, and give sort keywords.
 */
using PelvoNia.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Reflection;
using System.Text;
using System.Collections;

namespace PelvoNia.EntityFramework
{
    internal class Helper
    {
        //this help to copy forign keys to the confinate foreign keys
        public static void CopyNodeTo(IList<ExpressionNode> source,IList<ExpressionNode> to)
        {
            // Source nodes are added by reference, in source order, and only when their Name is
            // non-empty and no node in the target already has that Name.
            foreach (ExpressionNode node in source)
            {
                // Because added nodes become part of the target, a later source node repeating a
                // name that was just added is skipped, so only the first of the duplicates is
                // kept.
                ExpressionNode? exist = to.FirstOrDefault(x => x.Name == node.Name);

                if (exist == null)
                {
                    if (!string.IsNullOrEmpty(node.Name))
                    {
                        to.Add(node);
                    }
                }
            }           
        }
        /// <summary>
        /// Builds an equality condition joining the two aliases on every named node, with the
        /// conditions joined by AND; an empty list or one with no usable names gives an empty
        /// string.
        /// </summary>
        public static string ConvertToInnerJoinString(IList<ExpressionNode> nodes, string table1Alias, string table2Alias)
        {
            //convert [FK_1] and [FK_2] to [table1alias].[FK_1]=[table2alias].[FK_2] and [table1alias].[FK_2]=[table2alias].[FK_2]

            var sb = new StringBuilder();//build string

            foreach (ExpressionNode node in nodes)
            {
                // Names that contain "@" are query parameters, not columns, so they cannot be
                // joined on and are left out.
                if (!string.IsNullOrEmpty(node.Name) && ! node.Name.Contains("@"))
                {
                    sb.Append(table1Alias + "." + node.Name + "=" + table2Alias + "." + node.Name + " $");
                }
            }
            //remove last $ and replace it with and if any
            string confirmedString = sb.ToString().Trim().TrimEnd('$').Replace("$", " AND ");

            // For example, nodes A and B with aliases t1 and t2 build "t1.A=t2.A $t1.B=t2.B $";
            // trimming the last "$" and replacing the rest gives "t1.A=t2.A  AND t1.B=t2.B ", with
            // extra spaces that SQL ignores.
            return confirmedString;
        }
        /// <summary>
        /// Builds dynamic objects for the rows of TableName; columns listed as foreign keys get the
        /// referenced foreign row as their value instead of the key, which needs the open
        /// connection for one extra query per key value.
        /// </summary>
        public static IEnumerable<dynamic> ConvertDbDataReaderToObjectWithForeign(DbConnection? connection, DbDataReader? reader, string TableName, HandlingDatabaseProcess? handlingDatabaseProcess)
        {
            var items = new List<dynamic>();

            // A null reader gives an empty list, not an exception.
            if (reader == null)
                return items;

            // list to record each property
            var propertyItemList = new List<Property>();

            // generate foreign table
            var foreignKeysItems = ForeignKeyHelper.GetForeignKeys(TableName, connection);

            // One ClassBuilder for the table serves every row, and each row gets its own object.
            var classBuilder = new ClassBuilder(TableName);

            using (reader)
            {
                while (reader.Read())
                {
                    int fieldCount = reader.FieldCount;

                    // Only rows with two or more columns become objects; a single-column row falls
                    // through to the branch below and adds its raw value.
                    if (fieldCount > 1)
                    {
                        // The property list is shared by all rows, so it is emptied before the
                        // current row's columns are added.
                        propertyItemList.Clear();
                        for (int index = 0; index < fieldCount; index++)
                        {
                            object lockObject = new object();

                            lock (lockObject)
                            {
                                // get the field name or table column
                                string fieldName = reader.GetName(index);

                                // get the value of the field
                                object value = reader.GetValue(index);

                                // check if exit the required field
                                var exist = foreignKeysItems?.FirstOrDefault(x => x.ColumnName.Equals(fieldName, StringComparison.OrdinalIgnoreCase));   // this help to compare the name with out case sensetive

                                // convert DbNull
                                value = ConvertDBNull(value, value.GetType());

                                // GetForeignKeys returns null when the table has no parsable
                                // foreign keys, so the null-conditional checks keep every column
                                // on the plain path in that case.
                                if (!string.IsNullOrEmpty(exist?.ColumnName))
                                {
                                    // get the foreign class
                                    dynamic? foreignKeyInstance = ForeignKeyHelper.GetForeignWithAnonymousObject(exist?.ForeignTableName, exist?.UniqueColumnName, value, connection);

                                    // create the property
                                    var prop = new Property()
                                    {
                                        Name = fieldName,
                                        Value = foreignKeyInstance,
                                        Type = typeof(object)
                                    };
                                    // The foreign row is stored with type object, because its
                                    // dynamic class is built at run time and has no static type.
                                    propertyItemList.Add(prop);
                                }
                                else
                                {
                                    // create the property
                                    var prop = new Property()
                                    {
                                        Name = fieldName,
                                        Type = value?.GetType() ?? typeof(object),
                                        Value = value
                                    };
                                    propertyItemList.Add(prop);
                                }
                            }
                        }

                        // build the object from class builder
                        var newInstance = classBuilder.CreateObject(propertyItemList);

                        // invoke delegate
                        InvokeDelegateIfNotNull(items, newInstance, handlingDatabaseProcess);
                    }
                    else
                    {
                        // For a one-column result such as a count, the plain value is added with
                        // no object and no filter.
                        var value = reader.GetValue(0);
                        items.Add(value);
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Same as the foreign-key version but with no foreign lookups; it also serves
        /// ForeignKeyHelper for loading the referenced row, and there any filter is null.
        /// </summary>
        public static IEnumerable<dynamic> ConvertDbDataReaderToObject(DbDataReader? reader, string TableName, HandlingDatabaseProcess? handlingDatabaseProcess)
        {
            var items = new List<dynamic>();

            if (reader == null)
                return items;

            //list to record each property
            var PropertyItemList = new List<Property>();

            var classBuilder = new ClassBuilder(TableName);

            using (reader)
            {
                while (reader.Read())
                {
                    int fieldCount = reader.FieldCount;

                    // Unlike the foreign-key version, a single-column row is also built into an
                    // object here.
                    if (fieldCount >= 1)
                    {
                        PropertyItemList.Clear();
                        for (int index = 0; index < fieldCount; index++)
                        {
                            object lockObject = new object();

                            lock (lockObject)
                            {
                                //get the field name or table Column
                                string fieldName = reader.GetName(index);

                                //get the value of the field
                                object value = reader.GetValue(index);

                                //convert Db null
                                value = ConvertDBNull(value, value.GetType());

                                //create the property
                                var prop = new Property()
                                {
                                    Name = fieldName,
                                    Type = value?.GetType() ?? typeof(object),
                                    Value = value
                                };
                                // Each property's type is the runtime type of its value after
                                // DBNull is mapped; a DBNull column becomes null with type object.
                                PropertyItemList.Add(prop);
                            }
                        }

                        //build the object from class builder
                        var newInstance = classBuilder.CreateObject(PropertyItemList);

                        //invoke delegate
                        InvokeDelegateIfNotNull(items, newInstance, handlingDatabaseProcess);
                    }
                    else
                    {
                        var value = reader.GetValue(0);
                        items.Add(value);
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Fills new instances of T, whose table name comes from EntityHelper, and loads each
        /// foreign key column into the matching property as an instance of that property's type. T
        /// must have a public parameterless constructor because Activator.CreateInstance is used.
        /// </summary>
        public static IEnumerable<T> ConvertDbDataReaderWithForeign<T>(DbConnection? connection, DbDataReader reader, HandlingDatabaseProcess? handlingDatabaseProcess)
        {
            var items = new List<T>();

            // A null reader gives an empty list.
            if (reader == null)
                return items;

            //get the table name
            string TableName = EntityHelper.GetTableName(typeof(T));

            //generate foreign table
            var foreignKeysItems = ForeignKeyHelper.GetForeignKeys(TableName, connection);

            using (reader)
            {
                while (reader.Read())
                {
                    int fieldCount = reader.FieldCount;

                    if (fieldCount >= 1)
                    {
                        //create a new instance
                        var instance = Activator.CreateInstance(typeof(T));

                        for (int index = 0; index < fieldCount; index++)
                        {
                            object lockObject = new object();

                            lock (lockObject)
                            {
                                //get the field name or table Column
                                string fieldName = reader.GetName(index);

                                //get the value of the field
                                object value = reader.GetValue(index);

                                //check if exit the required field
                                var exist = foreignKeysItems?.FirstOrDefault(x => x.ColumnName.Equals(fieldName,StringComparison.OrdinalIgnoreCase));   //this help to compare the name with out case sensetive

                                // Key columns are matched to column names without regard to case,
                                // but the property lookup below uses the column name as read.
                                if (!string.IsNullOrEmpty(exist?.ColumnName))
                                {
                                    //get the property inforamtion
                                    PropertyInfo? propertyInfo = EntityHelper.GetPropertyInfo<T>(fieldName);

                                    // The property's declared type decides which class the foreign
                                    // row is read into, so it must also be creatable by Activator.
                                    if (propertyInfo != null)
                                    {
                                        //get the property type
                                        Type foreignKeyType = propertyInfo.PropertyType;

                                        //create the forgein kew document
                                        var foreignKeyInstance = Activator.CreateInstance(foreignKeyType);

                                        //get the foreign class
                                        var foreignKeyComponent = ForeignKeyHelper.GetForeignWithGenericObject(foreignKeyInstance,exist?.ForeignTableName, exist?.UniqueColumnName, value, connection);

                                        //map to object
                                        MapToObject(typeof(T), instance, fieldName, foreignKeyComponent);
                                    }
                                    else
                                    {
                                        // A key column with no property found for it stops the
                                        // whole conversion rather than skipping the column.
                                        throw new DatabaseException($"the property name {fieldName} of the foreign type has been modified or changed. change the property name  on {typeof(T).Name} to the initial name ({fieldName}) to rectify the error");
                                    }
                                }
                                else
                                {
                                    // Non-key columns are set directly; MapToObject also maps
                                    // DBNull for the property's type.
                                    MapToObject(typeof(T), instance, fieldName, value);
                                }
                            }
                        }
                        // The filled instance is kept only if the filter, when there is one,
                        // accepts it.
                        InvokeDelegateIfNotNull(items, instance, handlingDatabaseProcess);

                    }
                    else
                    {
                        // Reached only when the row reports no columns; the value is cast straight
                        // to T.
                        var value = reader.GetValue(0);
                        items.Add((T)value);
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Adds the instance to the list, cast to T, unless a filter is given and returns false for
        /// it; a null instance throws, since it comes from a failed Activator call.
        /// </summary>
        private static void InvokeDelegateIfNotNull<T>(List<T> items, object? instance, HandlingDatabaseProcess? handlingDatabaseProcess)
        {

            if (instance == null)
                throw new DatabaseException("the object must be parameterless");

            if (handlingDatabaseProcess != null)
            {
                // The delegate gets the instance already cast to T, and its bool result decides
                // whether the row is kept.
                bool keep = handlingDatabaseProcess((T)instance); //cast the instance to Type object into the type

                if (keep)
                {
                    items.Add((T)instance);
                }
            }
            else
            {
                items.Add((T)instance); //cast the instance to Type object into the type
            }
        }
        /// <summary>
        /// Same rule as the generic overload, for dynamic lists that need no cast.
        /// </summary>
        private static void InvokeDelegateIfNotNull(List<dynamic> items,object? instance, HandlingDatabaseProcess? handlingDatabaseProcess)
        {

            if (instance == null)
                throw new DatabaseException("the object must be parameterless");

            if (handlingDatabaseProcess != null)
            {
                bool keep = handlingDatabaseProcess(instance);

                if (keep)
                {
                    items.Add(instance);
                }
            }
            else
            {
                items.Add(instance);
            }
        }
        /// <summary>
        /// Creates one instance of currentType for each row, sets a property for every column by
        /// name and keeps it through the filter; currentType can be a runtime type more specific
        /// than T.
        /// </summary>
        public static IEnumerable<T> ConvertDbDataReaderType<T>(Type currentType, DbDataReader? reader, HandlingDatabaseProcess? handlingDatabaseProcess) where T : class
        {
            List<T> items = new List<T>();

            if (reader == null)
                return items;

            using (reader)
            {
                while (reader.Read())
                {
                    int fieldCount = reader.FieldCount;

                    // Every column must match a property of currentType, or MapToObject throws and
                    // the rest of the rows are not read.
                    if (fieldCount >= 1)
                    {
                        //create new instance of type
                        var instance = Activator.CreateInstance(currentType);

                        for (int index = 0; index < fieldCount; index++)
                        {
                            object lockObject = new object();

                            lock (lockObject)
                            {
                                //get the field name or table Column
                                string fieldName = reader.GetName(index);

                                //get the value of the field
                                object value = reader.GetValue(index);

                                //map to object
                                MapToObject(currentType, instance, fieldName, value);
                            }
                        }

                        // The instance is cast to T, so currentType must be T or derive from it.
                        InvokeDelegateIfNotNull<T>(items, instance, handlingDatabaseProcess);
                    }
                    else
                    {
                        var value = reader.GetValue(0);
                        items.Add((T)value);
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// The runtime type of the given object, not T, decides which class is created, so a
        /// subclass passed as a base type is filled as that subclass.
        /// </summary>
        public static IEnumerable<T> ConvertDbDataReader<T>(T type,DbDataReader? reader, HandlingDatabaseProcess? handlingDatabaseProcess) where T : class
        {
            Type currentType = type!.GetType();

            return ConvertDbDataReaderType<T>(currentType,reader,handlingDatabaseProcess);
        }
        /// <summary>
        /// Uses T itself as the class to create for each row.
        /// </summary>
        public static IEnumerable<T> ConvertDbDataReader<T>(DbDataReader? reader, HandlingDatabaseProcess? handlingDatabaseProcess) where T : class
        {
            Type currentType = typeof(T);

            return ConvertDbDataReaderType<T>(currentType, reader, handlingDatabaseProcess);
        }
        //this method help to convert row value into the classes
        private static void MapToObject(Type type, object? instance, string propertyName,object? propertyValue)
        {
            // The instance comes from Activator.CreateInstance, so a null here means no object
            // could be made.
            if (instance == null)
                throw new DatabaseException("the object must be parameterless");

            //get all properties

            PropertyInfo[]? properties = type.GetProperties();

            PropertyInfo? propertyInfo = null;

            // A property with a ColumnAttribute matches only by the attribute's Name, never by its
            // own name; the match is case-sensitive and, when several properties match, the last
            // one found wins.
            foreach (PropertyInfo info in properties)
            {
                var columnAttribute = info.GetCustomAttribute<ColumnAttribute>();

                if (columnAttribute != null)
                {
                    if (columnAttribute.Name == propertyName)
                    {
                        propertyInfo = info;
                    }
                }
                else
                {
                    if (info.Name == propertyName)
                    {
                        propertyInfo = info;
                    }
                }
            }

            // Every column the query returns must have a matching property; an extra column fails
            // the whole mapping.
            if (propertyInfo == null)
                throw new DatabaseException("the table Column(" + propertyName + ") does not exist in the entity. unable to bind the property");

            //check for database nullu value
            propertyValue = ConvertDBNull(propertyValue!, propertyInfo.PropertyType);

            //set the value(property)
            propertyInfo.SetValue(instance, propertyValue);
        }
        /// <summary>
        /// Maps DBNull to null, or to the int 0 when the given type is exactly ValueType; a null or
        /// non-DBNull value is returned as it is.
        /// </summary>
        private static object? ConvertDBNull(object propertyValue,Type propertyType)
        {
            if (propertyValue != null)
            {
                Type type = propertyValue.GetType();
                //convert DBNull to null
                if (type == typeof(DBNull))
                {
                    // A concrete type such as int is not equal to typeof(ValueType), so for it
                    // DBNull still becomes null.
                    if (propertyType == typeof(ValueType))
                    {
                        propertyValue = 0;
                    }
                    else
                    {
                        propertyValue = null;
                    }
                }
            }
            return propertyValue;
        }
        /// <summary>
        /// Returns the public properties of type that carry AttributeType, in reflection order, and
        /// throws a DatabaseException when none do.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetColumnsAtrribute<AttributeType>(Type type) where AttributeType : Attribute
        {
            var properties = type.GetProperties().Where(x => x.GetCustomAttribute<AttributeType>() != null);

            List<PropertyInfo> propertyInfos = new List<PropertyInfo>();

            if (properties != null)
            {
                if (properties.Any())
                {
                    foreach (PropertyInfo propertyInfo in properties)
                    {
                        propertyInfos.Add(propertyInfo);
                    }
                }
                else
                {
                    throw new DatabaseException("the entity doesnot not contain " + typeof(AttributeType).FullName);
                }
            }
            else
            {
                throw new DatabaseException("the entity doesnot not contain " + typeof(AttributeType).FullName);
            }
            return propertyInfos;
        }
        /// <summary>
        /// For example, "Server=x; Database=y" gives (Server, x) and (Database, y). A segment
        /// without "=" is dropped; a value keeps any further "=", so "Password=a=b" gives
        /// (Password, a=b). Duplicate keys are all kept, in order.
        /// </summary>
        public static IEnumerable<(string key, string value)> GetDataConnectionString(string connectionString)
        {
            // this splits the connection strings [key]=[value]
            string[] splitedConnectionString = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries);

            List<(string key, string value)> keyValues = new List<(string key, string value)>();

            foreach (string segment in splitedConnectionString)
            {
                // Splitting with a limit of two keeps any "=" inside the value, and TrimEntries
                // removes spaces on both sides of the key and the value.
                string[] splitedValue = segment.Split('=', 2, StringSplitOptions.TrimEntries);
                if (splitedValue.Length == 2)
                {
                    string key = splitedValue[0].Trim();
                    string value = splitedValue[1].Trim();
                    keyValues.Add(new(key, value));
                }
            }
            return keyValues;
        }
        /// <summary>
        /// Gives an empty string for string, the current time for DateTime and DateTime?, null for
        /// other nullable types, the zero value for other value types and "" for anything else.
        /// </summary>
        private static dynamic? getDefault(Type type)
        {
            if (type == typeof(string))
                return string.Empty;
            if (type == typeof(DateTime))
                return DateTime.Now;
            if (Nullable.GetUnderlyingType(type) == typeof(DateTime))
                return DateTime.Now;
            if (Nullable.GetUnderlyingType(type) != null)
                return null;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            return "";
        }
        /// <summary>
        /// Returns a non-empty string trimmed and any other value, null included, as it is; the
        /// type argument is not used.
        /// </summary>
        public static dynamic? GetObject(object? value, Type type)
        {
            if (value != null)
            {
                // value is string
                if (value is string stringValue)
                {
                    if (!string.IsNullOrEmpty(stringValue))
                    {
                        return stringValue.Trim();
                    }
                }
                return value;
            }
            else return value;
        }
        /// <summary>
        /// Trims non-empty strings; an empty string, null and non-string values are returned
        /// unchanged.
        /// </summary>
        public static dynamic? GetObject(object? value)
        {
            if (value != null)
            {
                // value is string
                if (value is string stringValue)
                {
                    if (!string.IsNullOrEmpty(stringValue))
                    {
                        return stringValue.Trim();
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// A null value gets a default chosen by type: "" for string, the current time for
        /// DateTime, false for bool and the int 0 for double, decimal, float or exactly ValueType;
        /// other nulls stay null and non-empty strings are trimmed.
        /// </summary>
        public static dynamic? GetObject(Type type, object? value)
        {
            if (type == typeof(string) && value == null)
            {
                return "";
            }
            if (type == typeof(DateTime) && value == null)
            {
                return DateTime.Now;
            }
            if (type == typeof(ValueType) && value == null)
            {
                return 0;
            }
            if (type == typeof(double) && value == null)
            {
                return 0;
            }
            if (type == typeof(decimal) && value == null)
            {
                return 0;
            }
            if (type == typeof(float) && value == null)
            {
                return 0;
            }
            if (type == typeof(bool) && value == null)
            {
                return false;
            }
            if (value != null)
            {
                // value is string
                if (value is string stringValue)
                {
                    if (!string.IsNullOrEmpty(stringValue))
                    {
                        return stringValue.Trim();
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Gives the SQL sort keyword for the two known orders.
        /// </summary>
        public static string? GetOrder(OrderBy orderBy)
        {

            switch (orderBy)
            {
                case OrderBy.Ascending:
                    return "ASC";

                case OrderBy.Descending:
                    return "DESC";
            }
            // Any other OrderBy value gives null, so the caller gets no keyword.
            return null;
        }
    }
}
