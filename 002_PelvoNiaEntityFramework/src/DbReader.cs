/*
 * Turns DbDataReader rows into objects. GetReader<T> fills a new T per row by matching column
 * names to property names or ColumnAttribute names, and the non-generic GetReader builds an
 * ExpandoObject per row keyed by column name. A row with one column is taken as a plain value and
 * converted to the element type. Values pass through ConvertDBNull, which maps database nulls and
 * Guids, and ChangeType, which converts to the target type; byte-array columns go to
 * DbFileCompressor. Both readers dispose the reader and pass each multi-column row object to an
 * optional callback before listing it.
 */
using System.Data.Common;
using System.Dynamic;
using System.Reflection;
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Models;
using PelvoNia.Reflection;

namespace PelvoNia.EntityFramework
{
    /// <summary>
    /// Gets a reader from the database
    /// </summary>
    internal class DbReader
    {
        public static IEnumerable<T?> GetReader<T>(DbDataReader reader, HandlingDatabaseProcess? handlingDatabaseProcess)
        {
            var list = new List<T?>();
            var tableName = DbTableHelper.GetTableName(typeof(T));
            // rowCount starts at 1, so the check after the loop never returns null. An empty
            // result set gives an empty list.
            int rowCount = 1;
            // The reader is disposed on every exit, including the early null return and
            // exceptions.
            using (reader)
            {
                while (reader.Read())
                {
                    var totalColumn = reader.FieldCount;
                    // A row reporting no columns ends the read and returns null, discarding rows
                    // already mapped.
                    if (totalColumn == 0)
                        return null;

                    if (totalColumn > 1)
                    {
                        var instance = Activator.CreateInstance(typeof(T));
                        if (instance == null)
                            throw new DatabaseException("the object instance can not be created. the type must be parameterless");
                        // Rebuilt for each row, because MapToObject removes names as it fills
                        // them.
                        var propertiesDictionary = ResolveTypeToDictionary(instance.GetType());
                        for (int i = 0; i < totalColumn; i++)
                        {
                            var propertyName = reader.GetName(i);
                            var propertyValue = reader.GetValue(i);
                            var propertyType = reader.GetFieldType(i);
                            bool breakLoop = MapToObject<T>(propertiesDictionary, instance, tableName, propertyName, propertyType, propertyValue);
                            // MapToObject returns true once the name map is empty, and the rest of
                            // the row's columns are skipped.
                            if (breakLoop) { break; }
                        }
                        // The callback sees the filled instance before it joins the list.
                        handlingDatabaseProcess?.Invoke(instance);
                        list.Add((T?)instance);
                    }
                    else if (totalColumn == 1)
                    {
                        object propertyValue = reader.GetValue(0);
                        var propertyType = reader.GetFieldType(0);
                        // Single-column rows, such as a scalar query, convert their one value
                        // straight to T. A database null gives default(T) for int or string
                        // columns, 0 for float, double or decimal columns, and the current time
                        // for DateTime columns.
                        object? value = ConvertDBNull<T>(propertyValue, propertyType, false);
                        if(value is Guid)
                        {
                            value = ((Guid)value).ToString();
                        }
                        // ChangeType does the conversion, e.g. a long 42 read for T = int gives
                        // 42.
                        var instanceCast = value == null ? default : (T)ChangeType(value, typeof(T))!;
                        list.Add(instanceCast);
                    }

                    rowCount++;
                }
                if (rowCount == 0) return null;
                return list;
            }
        }
        public static IEnumerable<dynamic?> GetReader(string tableName, DbDataReader reader, HandlingDatabaseProcess? handlingDatabaseProcess)
        {
            List<dynamic?> list = new List<dynamic?>();
            // Unlike GetReader<T>, the count starts at 0, so a result with no rows returns null
            // rather than an empty list.
            int rowCount = 0;
            using (reader)
            {

                while (reader.Read())
                {
                    var totalColumn = reader.FieldCount;
                    // As in GetReader<T>, a row with no columns returns null and drops earlier
                    // rows.
                    if (totalColumn == 0)
                        return null;
                    if (totalColumn > 1)
                    {
                        Dictionary<string, object?> dict = new Dictionary<string, object?>();
                        for (int i = 0; i < totalColumn; i++)
                        {
                            var propertyName = reader.GetName(i).Trim();
                            var propertyValue = reader.GetValue(i);
                            // Names are trimmed, and for a repeated name the first column wins,
                            // e.g. two Id columns keep the first value.
                            dict.TryAdd(propertyName, propertyValue);
                        }

                        ExpandoObject dyn = ExpandoConverter.ToExpandoobject(dict);
                        handlingDatabaseProcess?.Invoke(dyn);
                        list.Add(dyn);
                    }
                    else if (totalColumn == 1)
                    {
                        var firstValue = reader.GetValue(0);
                        // Converting to object keeps the value as read, so only DBNull (to null)
                        // and Guid (to its text) change.
                        var value = ConvertDBNull<object>(reader.GetValue(0), firstValue.GetType(), true);
                        list.Add(value);
                    }

                    rowCount++;
                }
            }

            if (rowCount == 0) return null;
            return list;
        }

        /// <summary>
        /// Adds each named nested object to the main expando; a key already present keeps its
        /// existing value.
        /// </summary>
        private static ExpandoObject AddDictionaryToExpando(ExpandoObject mainObject, Dictionary<string, ExpandoObject> expandoDictionary)
        {
            if (expandoDictionary.Count > 0)
            {
                foreach (var item in expandoDictionary)
                {
                    mainObject.TryAdd(item.Key, item.Value);
                }
            }
            return mainObject;
        }

        /// <summary>
        /// Keys are the ColumnAttribute name when present, otherwise the property name, trimmed.
        /// Each list holds the single (type, property) pair, and a later property with a key
        /// already used is ignored.
        /// </summary>
        private static IDictionary<string, List<(Type, PropertyInfo)>> ResolveTypeToDictionary(Type type)
        {
            var propertiesByName = new Dictionary<string, List<(Type, PropertyInfo)>>();
            var properties = type.GetProperties();
            foreach (var property in properties)
            {
                var list = new List<(Type, PropertyInfo)>();
                var name = property.Name;
                list.Add((type, property));
                var colAttr = property.GetCustomAttribute<ColumnAttribute>();
                if (colAttr != null)
                    name = colAttr.Name;
                propertiesByName.TryAdd(name.Trim(), list);
            }
            return propertiesByName;
        }

        private static bool MapToObject<T>(IDictionary<string, List<(Type, PropertyInfo)>> propertiesDictionary, object? mainInstance, string mainTableName, string propertyName, Type? propertyType, object? propertyValue)
        {
            // Returns true only when the name map is empty, which tells GetReader<T> to stop. A
            // column with no matching key returns false and is skipped.
            if (propertiesDictionary.Count > 0)
            {
                var name = propertyName.Trim();
                var childPropertyName = string.Empty;
                if (propertiesDictionary.TryGetValue(name, out var tuples) && tuples != null)
                {
                    // A key without a dot names a direct property; the first pair in its list is
                    // the target.
                    if (!name.Contains("."))
                    {
                        var item = tuples.First();
                        var value = ConvertDBNull<T>(propertyValue, propertyType, false);
                        if (value != null)
                        {
                            // Byte arrays may be compressed file or image data, so
                            // DbFileCompressor decides by the property's KeyAttribute.
                            if (value.GetType() == typeof(byte[]))
                            {
                                value = DbFileCompressor.DecompressIfDbFileExist(item.Item2, mainInstance, value);
                            }
                            else if (value.GetType() == typeof(DateTime))
                            {
                                var dateTime = (DateTime)value;
                                // Rebuilt from whole fields, so fractional seconds are dropped
                                // while Kind is kept, e.g. 10:15:30.750 becomes 10:15:30.
                                value = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
                            }
                            else
                            {
                                // Other values convert to the property type, e.g. the int 0 that
                                // ConvertDBNull gives for a null double column becomes 0.0.
                                value = ChangeType(value, item.Item2.PropertyType);
                            }

                        }
                        else
                        {
                            // A null in a string column is stored as an empty string.
                            if (propertyType == typeof(string))
                            {
                                value = string.Empty;
                            }
                        }


                        item.Item2.SetValue(mainInstance, value);
                        // Removing the name means a later column with the same name finds no entry
                        // and is skipped.
                        propertiesDictionary.Remove(name);
                    }
                    else
                    {
                        // A dotted key comes from a ColumnAttribute name such as Customer.Name,
                        // and pairs are matched on the part after the last dot.
                        childPropertyName = propertyName.Split('.').Last();
                        foreach (var item in tuples.ToList())
                        {
                            var propName = item.Item2.Name.Trim();
                            var propColAttr = item.Item2.GetCustomAttribute<ColumnAttribute>();
                            if (propColAttr != null) propName = propColAttr.Name.Trim();
                            if (propName.Split('.').Last() == childPropertyName)
                            {
                                if (mainInstance == null) throw new DatabaseException("the inner object with virtual keyword must be a parameterless object");
                                var value = ConvertDBNull<T>(propertyValue, propertyValue.GetType(), false);
                                value = ChangeType(value, item.Item2.PropertyType);
                                item.Item2.SetValue(mainInstance, value);
                                // The matched pair leaves the list, while the key stays in the map
                                // holding that list.
                                propertiesDictionary[name].Remove(item);
                            }
                        }
                    }
                    return false;
                }
                else
                {
                    return false; //navigation keyword
                }
            }
            else
            {
                return true;
            }
        }

        public static object? ConvertDBNull<T>(object? propertyValue, Type propertyType, bool convertType = false)
        {
            // Guids become their string form; other non-null values change only when convertType
            // asks for conversion to T.
            if (propertyValue != null)
            {
                var type = propertyValue.GetType();
                if (type == typeof(DBNull))
                {
                    if (propertyType == typeof(ValueType))
                    {
                        propertyValue = null;
                    }
                    // A DBNull becomes boxed int 0 for float, double or decimal types, the current
                    // local time for DateTime, and null for every other type.
                    if ((propertyType == typeof(double))
                             || (propertyType == typeof(float))
                                  || (propertyType == typeof(decimal)))
                    {
                        propertyValue = 0;
                    }
                    else if (propertyType == typeof(DateTime))
                    {
                        propertyValue = DateTime.Now;
                    }
                    else
                    {
                        propertyValue = null;
                    }
                }
                else if (type == typeof(Guid))
                {
                    propertyValue = ((Guid)propertyValue).ToString();
                }
                else
                {
                    if (convertType)
                    {
                        propertyValue = ChangeType(propertyValue, typeof(T));
                    }
                }
            }
            else
            {
                // A null value follows the same rules as DBNull.
                if (propertyType == typeof(ValueType))
                {
                    propertyValue = null;
                }
                if ((propertyType == typeof(double))
                         || (propertyType == typeof(float))
                              || (propertyType == typeof(decimal)))
                {
                    propertyValue = 0;
                }
                else if (propertyType == typeof(DateTime))
                {
                    propertyValue = DateTime.Now;
                }
                else
                {
                    propertyValue = null;
                }
            }
            return propertyValue;
        }

        /// <summary>
        /// Convert.ChangeType for the target type: a value already of that type stays as it is, a
        /// nullable takes its underlying type, an enum its number and a Guid its text.
        /// </summary>
        internal static object? ChangeType(object? value, Type type)
        {
            // E.g. a long 7 for an int? property becomes int 7, and 2 for an enum type becomes
            // that enum's value 2.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (type == typeof(Guid)) return Guid.Parse(value.ToString()!);
            // Other targets go through Convert.ChangeType, which throws for values it cannot
            // convert, e.g. text abc to int.
            return Convert.ChangeType(value, type);
        }

        private static void MapToDynamic(ExpandoObject mainObject, string tableName, Dictionary<string, ExpandoObject> foreignDico, string propertyName, object propertyValue)
        {
            var name = propertyName.Trim();
            var childName = string.Empty;
            // Only a two-part name splits, e.g. Customer.Name gives name Customer and child Name.
            // When the first part equals tableName, the child name is used on the main object.
            if (propertyName.Contains("."))
            {
                var splitted = propertyName.Split('.');
                if (splitted.Length == 2)
                {
                    name = splitted[0].Trim();
                    childName = splitted[1].Trim();
                }

                if (tableName.Equals(name))
                {
                    name = childName;
                }
            }

            // Plain names and names prefixed with tableName go on the main object, where an
            // existing key keeps its value.
            if (string.IsNullOrEmpty(childName) || name == childName)
            {
                var objvalue = ConvertDBNull<object>(propertyValue, propertyValue.GetType(), false);
                mainObject.TryAdd(name, objvalue);
                return;
            }
            else if (!string.IsNullOrEmpty(childName) && name != childName)
            {
                // Other prefixes gather into one expando per prefix in foreignDico, e.g.
                // Customer.Name and Customer.City both fill the Customer entry.
                if (foreignDico.TryGetValue(name, out var resultObj) && resultObj != null)
                {
                    var objvalue = ConvertDBNull<object>(propertyValue, propertyValue.GetType(), false);
                    resultObj.TryAdd(childName, objvalue);
                    foreignDico.Remove(name);
                    foreignDico.Add(name, resultObj);
                }
                else
                {
                    ExpandoObject dyn = new ExpandoObject();
                    var objvalue = ConvertDBNull<object>(propertyValue, propertyValue.GetType(), false);
                    dyn.TryAdd(childName, objvalue);
                    foreignDico.Add(name, dyn);
                }
            }
        }
    }
}
