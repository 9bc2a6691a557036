/*
 * Reads mapping attributes off a property for a given key type. For FOREIGN it returns a new
 * instance of the KeyAttribute's reference type. For any other key type it returns the
 * RenameColumnAttribute itself. Either branch returns null when the attribute is absent, so
 * callers must check for null and cast the returned object.
 */
using PelvoNia.EntityFramework.Attributes;
using System;
using System.Linq;
using System.Reflection;

namespace PelvoNia.EntityFramework
{
    public class DbTagHelper
    {
        private static Type GetTypeByName(Type type, string typeName)
        {
            // Only simple names are compared across the whole assembly of type, so the first type
            // with a matching name wins whatever its namespace.
            var referenceType = type.Assembly.GetTypes().FirstOrDefault(x => x.Name == typeName);
            if (referenceType == null) throw new DatabaseException("the type " + typeName + " can not be found");
            return referenceType;
        }

        public static object GetTagValue(PropertyInfo propertyInfo, Type type, DbKeyType dbKeyType)
        {
            switch (dbKeyType)
            {
                case DbKeyType.FOREIGN:
                    // This overload looks at inherited attributes too, unlike the rename lookup
                    // below, which passes false.
                    var keyAttribute = propertyInfo.GetCustomAttribute<KeyAttribute>();
                    if (keyAttribute != null)
                    {
                        var referenceType = keyAttribute.ReferenceType;
                        // A KeyAttribute with no reference type is an error, not a null result.
                        if (referenceType == null) throw new DatabaseException("the reference type can not be null for foreign Key (Foreign KeyName)");
                        // The referenced type needs a public parameterless constructor for this to
                        // work.
                        return Activator.CreateInstance(referenceType);
                    }
                    else
                        return null;

                default:
                    var renameColumn = propertyInfo.GetCustomAttribute<RenameColumnAttribute>(false);
                    if (renameColumn != null)
                    {
                        return renameColumn;
                    }
                    else
                        return null;
            }
        }
    }
}
