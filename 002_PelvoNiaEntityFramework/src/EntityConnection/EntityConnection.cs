/*
 * Turns an entity object and its Type into a DbTable: a table name from DbTableHelper plus a
 * DbColumn for each public property that passes the mapping checks. Each DbColumn combines the
 * column name, action, database type, key kind, null rule, tag and the property's current value on
 * the instance. Switch with a SwitchType filters columns for that operation, while the overload
 * without one keeps every property that IgnoreNotMappedColumnOnly does not exclude.
 */
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Helpers;

using System.Data.SqlClient;
using System.Reflection;

namespace PelvoNia.EntityFramework.EntityConnection
{
    /// <summary>
    /// the Entity Connection class for switching object to a Database table
    /// </summary>
    public class EntityConnection
    {
        /// <summary>
        /// Switch an object to a database table
        /// </summary>
        /// <param name="type">the type that is been used in switching.</param>
        /// <param name="instance">the object that will be used for switching.</param>
        /// <param name="switchType">the switch type</param>
        /// <returns>a DbTable.</returns>
        public static DbTable Switch(Type type,object instance,SwitchType switchType)
        {
            // A null instance is rejected before any reflection, because every column value is
            // read from it.
            if (instance == null) throw new DatabaseException("instance can not be null");
            DbTable table = new DbTable();

            lock (table)
            {
                table.Name = DbTableHelper.GetTableName(type);
                table.Columns = GetColumns(instance, type, switchType);
                return table;
            }
        }
        /// <summary>
        /// Switch an object to a database table
        /// </summary>
        /// <param name="type">the type that is been used in switching.</param>
        /// <param name="instance">the object that will be used for switching.</param>
        /// <returns>a DbTable.</returns>
        public static DbTable Switch(Type type,object instance)
        {
            if (instance == null) throw new DatabaseException("instance can not be null");
            DbTable table = new DbTable();

            lock (table)
            {
                table.Name = DbTableHelper.GetTableName(type);
                table.Columns = GetColumns(instance, type);
                return table;
            }
        }

        /// <summary>
        /// Each property is turned into a DbColumn, and its value read, before the not-mapped check
        /// decides whether the column is kept.
        /// </summary>
        private static IEnumerable<DbColumn> GetColumns(object instance,Type type, SwitchType switchType)
        {
            var properties = type.GetProperties();
            List<DbColumn> columns = new List<DbColumn>();

            foreach (var property in properties)
            {
                var dbColumn = GetDbColumn(instance, property, type);

                if (!ColumnAction.IgnoreNotMappedColumn(property))
                {
                    switch (switchType)
                    {
                        // For Insert, a column is kept only when ColumnAction.IgnoreColumn returns
                        // true for it; Create, Update and Delete keep every mapped column.
                        case SwitchType.Insert:
                            if (ColumnAction.IgnoreColumn(dbColumn))
                            {
                                columns.Add(dbColumn);
                            }
                            break;
                        case SwitchType.Create:
                        case SwitchType.Update:
                        case SwitchType.Delete:
                            columns.Add(dbColumn);
                            break;
                    }
                }
            }

            return columns;
        }
        /// <summary>
        /// Same as the overload above but without operation filtering; only the not-mapped check
        /// applies.
        /// </summary>
        private static IEnumerable<DbColumn> GetColumns(object instance, Type type)
        {
            var properties = type.GetProperties();
            List<DbColumn> columns = new List<DbColumn>();

            foreach (var property in properties)
            {
                var dbColumn = GetDbColumn(instance, property,type);

                if (!ColumnAction.IgnoreNotMappedColumnOnly(property))
                {
                    columns.Add(dbColumn);
                }
            }

            return columns;
        }
        /// <summary>
        /// Type starts as the mapping of the CLR property type, and GetDbKeyType's actual type
        /// replaces it when the property has a key kind other than NONE.
        /// </summary>
        private static DbColumn GetDbColumn(object instance, PropertyInfo property,Type type)
        {
            DbColumn col = new DbColumn();

            col.PropertyInfo = property;
            col.Name = DbTableHelper.GetColumnName(property);
            col.Action = ColumnAction.GetColumnAction(property);
          

            var dbType = DbTypeHelper.GetDbType(property.PropertyType);

            col.Type = dbType;

            (DbKeyType keyType, DbType actualDbType) tuple = DbTableHelper.GetDbKeyType(property, dbType);
            col.KeyType = tuple.keyType;

            if (tuple.keyType != DbKeyType.NONE)
            {
                col.Type = tuple.actualDbType;
            }
            col.PropertyType = property.PropertyType;
            // Image and File columns always carry byte[] as PropertyType, whatever type the
            // property declares.
            if (col.Type == DbType.Image
                ||
                col.Type == DbType.File
                )
                col.PropertyType = typeof(byte[]);
            // The value is read from instance through ColumnAction.GetValue and passed through
            // Helper.GetObject before it is stored.
            col.Value = Helper.GetObject(ColumnAction.GetValue(property, instance));
            col.DbNull = DbNullHelper.GetDbNull(property);
            // The tag depends on the key kind just resolved, so it must be computed after KeyType
            // is set.
            col.Tag = DbTagHelper.GetTagValue(property,type,col.KeyType);
            return col;
        }
    }
}
