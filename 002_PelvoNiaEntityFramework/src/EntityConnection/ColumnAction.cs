/*
 * Answers per-column questions for the mapping code. It decides whether a column's key kind and
 * type make the check return true, in general or for updates. It checks whether a property carries
 * NotMapped or ReturnColumn attributes, finds which schema change a ColumnAction attribute asks
 * for, and reads a property's value. Every method is static and keeps no state, so they can be
 * called in any order.
 */
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.EntityFramework.Models;
using System.Reflection;

namespace PelvoNia.EntityFramework.EntityConnection
{
    class ColumnAction
    {
        /// <summary>
        /// Returns false only for identity columns and for primary keys typed Guid; every other key
        /// kind, including AUTOPRIMARY and NONE, returns true.
        /// </summary>
        public static bool IgnoreColumn(DbColumn dbColumn)
        {
            if (dbColumn.KeyType == DbKeyType.IDENTITY) return false;
            else if (dbColumn.KeyType == DbKeyType.PRIMARY && dbColumn.Type == DbType.Guid)
            {
                return false;
            }
            else return true;
            
        }
        /// <summary>
        /// Same rule as IgnoreColumn except that AUTOPRIMARY columns also return false.
        /// </summary>
        public static bool IgnoreColumnForUpdate(DbColumn dbColumn)
        {
            if (dbColumn.KeyType == DbKeyType.AUTOPRIMARY || dbColumn.KeyType == DbKeyType.IDENTITY) return false;
            else if (dbColumn.KeyType == DbKeyType.PRIMARY && dbColumn.Type == DbType.Guid) return false;
            else return true;

        }

        /// <summary>
        /// True when the property has either NotMapped or ReturnColumn; the two methods below each
        /// test one of these attributes alone.
        /// </summary>
        public static bool IgnoreNotMappedColumn(PropertyInfo propertyInfo)
        {

            var notMapped = propertyInfo.GetCustomAttribute<NotMappedAttribute>(false);

            if (notMapped != null) return true;

            var returnColumn = propertyInfo.GetCustomAttribute<ReturnColumnAttribute>(false);
            if (returnColumn != null) return true;

            return false;
        }


        public static bool IgnoreNotMappedColumnOnly(PropertyInfo propertyInfo)
        {

            var notMapped = propertyInfo.GetCustomAttribute<NotMappedAttribute>(false);
            if (notMapped != null) return true;

            return false;
        }
        public static bool IgnoreNotReturnMappedColumn(PropertyInfo propertyInfo)
        {
            var returnColumn = propertyInfo.GetCustomAttribute<ReturnColumnAttribute>(false);
            if (returnColumn != null) return true;

            return false;
        }

        /// <summary>
        /// ChangeDataType and ChangeColumnType both map to ChangeType. A ColumnAction attribute of
        /// any other subclass, or no attribute at all, gives NoAction.
        /// </summary>
        public static DbAction GetColumnAction(PropertyInfo propertyInfo)
        {
            var actionAttribute = propertyInfo.GetCustomAttribute<ColumnActionAttribute>(false);

            if (actionAttribute != null)
            {
                switch (actionAttribute)
                {
                    case RenameColumnAttribute _:
                        return DbAction.RenameColumn;
                    case ChangeDataTypeAttribute _:
                    case ChangeColumnTypeAttribute _:
                        return DbAction.ChangeType;
                    case DropColumnAttribute _:
                        return DbAction.DropColumn;
                    case AddColumnAttribute _:
                        return DbAction.AddColumn;

                }
            }

            return DbAction.NoAction;
        }



        public static object GetValue(PropertyInfo propertyInfo, object instance)
        {
            // The value is read through DbFileCompressor rather than directly from the property.
            return DbFileCompressor.CompressIfDbFileExist(propertyInfo, instance);
        }
    }
}
