/*
 * Derives table, column and key metadata from entity types by reflection. Names come from Table
 * and Column attributes, with the CLR name as fallback, and the Key attribute decides a property's
 * key kind and database type. The primary-key helpers find the first property whose Key name is
 * Primary or AutoPrimary and report its column name or value, throwing DatabaseException when
 * there is none. GetColumnsStringForQuery builds a select-list fragment, and GetIndexType picks
 * the database type for an indexed property.
 */
using PelvoNia.EntityFramework.Attributes;
using PelvoNia.Web.Security;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace PelvoNia.EntityFramework.Helpers
{
    class DbTableHelper
    {
        public static string GetTableName(Type type)
        {
           
           var  attr = type.GetCustomAttribute<TableAttribute>(false);
            if (attr == null) return type.Name;
            else
                return attr.Name;


        }

        public static string GetColumnName(PropertyInfo property)
        {

            var attr = property.GetCustomAttribute<ColumnAttribute>(false);
            if (attr == null) return property.Name;
            else
                return attr.Name;


        }



        /// <summary>
        /// Without a Key attribute the type is Int. Property and NoType keep the caller's dbType.
        /// String maps to FixedString, which DbTypeHelper renders as NVARCHAR(450) rather than
        /// NVARCHAR(max). Unknown KeyType values also fall back to Int.
        /// </summary>
        internal static DbType GetDbType(KeyAttribute keyAttribute, DbType dbType)
        {
            if (keyAttribute == null) return DbType.Int;
            switch (keyAttribute.Type)
            {
                case KeyType.BigInt:
                    return DbType.Long;
                case KeyType.Int:
                    return DbType.Int;
                case KeyType.Guid:
                    return DbType.Guid;
                case KeyType.String:
                    return DbType.FixedString;
                case KeyType.Image:
                    return DbType.Image;
                case KeyType.File:
                    return DbType.File;

                case KeyType.Property:
                case KeyType.NoType:
                    return dbType;
                default:
                    return DbType.Int;
            }
            
        }

        /// <summary>
        /// NoKey yields a result only for the Image or File types. Any other NoKey, or a missing
        /// attribute, yields (NONE, Int) and discards the dbType argument.
        /// </summary>
        public static (DbKeyType, DbType) GetDbKeyType(PropertyInfo property, DbType dbType)
        {
         
            var attr = property.GetCustomAttribute<KeyAttribute>(false);

            if (attr != null)
            {
                switch (attr.Name)
                {
                    case KeyName.Primary:
                        return (DbKeyType.PRIMARY, GetDbType(attr, dbType));
                    case KeyName.AutoPrimary:
                        return (DbKeyType.AUTOPRIMARY, GetDbType(attr, dbType));
                    case KeyName.Identity:
                        return (DbKeyType.IDENTITY, GetDbType(attr, dbType));
                    case KeyName.Foreign:
                        return (DbKeyType.FOREIGN, GetDbType(attr,dbType));
                    case KeyName.Index:
                        return (DbKeyType.INDEX, GetDbType(attr, dbType));
                    case KeyName.Unique:
                        return (DbKeyType.UNIQUE, GetDbType(attr, dbType));
                    case KeyName.NoKey:
                        if (attr.Type == KeyType.Image)
                        {
                            return (DbKeyType.IMAGE, GetDbType(attr, dbType));
                        }
                        else if (attr.Type == KeyType.File)
                        {
                            return (DbKeyType.FILE, GetDbType(attr, dbType));
                        }
                        break;
                }
            }
            return (DbKeyType.NONE, DbType.Int);


        }


        /// <summary>
        /// Identity keys do not count as primary here; only Primary and AutoPrimary do.
        /// </summary>
        internal static bool IsPrimaryProperty(PropertyInfo propertyInfo)
        {
            var attr = propertyInfo.GetCustomAttribute<KeyAttribute>(false);

            if (attr != null)
            {
                if (attr.Name == KeyName.Primary || attr.Name == KeyName.AutoPrimary)
                {
                    return true;
                }
            }
            return false;
        }

        internal static string GetPrimaryKey(Type type)
        {
            // When several properties qualify, the first one returned by GetProperties is used.
            var propertyInfo = type.GetProperties().FirstOrDefault(x => IsPrimaryProperty(x));
            if (propertyInfo == null) throw new DatabaseException("no primary key on the object type");

            return GetColumnName(propertyInfo);
        }


        /// <summary>
        /// Each column is prefixed with the table name plus "A" as its alias. For table User with
        /// columns Id and Name and ignore set to true, the result is "UserA.Id AS
        /// User_Id,UserA.Name AS User_Name" once the trailing comma is trimmed. An empty column
        /// list gives "".
        /// </summary>
        internal static string GetColumnsStringForQuery(DbTable dbTable, bool ignore = false)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var item in dbTable.Columns)
            {
                var row = dbTable.Name + "A." + item.Name;
                stringBuilder.Append(row + (ignore ? " AS " + dbTable.Name + "_" + item.Name : "") + ",");
            }

            return stringBuilder.ToString().Trim().Trim(',');
        }


        /// <summary>
        /// Works on an instance rather than a type, so it returns that object's current key value.
        /// </summary>
        internal static object GetPrimaryKeyValue(object value)
        {
            if (value == null) throw new DatabaseException("the foreign type is null");
            var type = value.GetType();
            var propertyInfo = type.GetProperties().FirstOrDefault(x => IsPrimaryProperty(x));
            if (propertyInfo == null) throw new DatabaseException("no primary key on the object type");


            return propertyInfo.GetValue(value);
        }



        /// <summary>
        /// Looks up a property with the same name on the referenced type and requires an identical
        /// property type; otherwise it throws DatabaseException naming both full types. It returns
        /// the property name, not a Column attribute name.
        /// </summary>
        public static string GetForeignKey(PropertyInfo propertyInfo, Type type)
        {
            var property = type.GetProperties().FirstOrDefault(x => x.Name == propertyInfo.Name);

            if (property == null) throw new DatabaseException("the specified property name can not be found in the reference type");

            if (property.PropertyType != propertyInfo.PropertyType)
                throw new DatabaseException("the referenced property type must be equal to the property type.\r\n Referenced Type: " + property.PropertyType.FullName + " \r\n " +
                    "CurrentType: " + propertyInfo.PropertyType.FullName);
            return property.Name;

        }



        public static DbType GetIndexType(PropertyInfo propertyInfo)
        {
            // String becomes Index (NVARCHAR(800)); other types keep DbTypeHelper's mapping. A
            // null propertyInfo formats to an empty string, falls to the default String, and so
            // also ends as Index.
            var dbType = DbTypeHelper.GetDbType(propertyInfo?.PropertyType);
            dbType = dbType == DbType.String ? DbType.Index : dbType;
            return dbType;
        }
    }
}
