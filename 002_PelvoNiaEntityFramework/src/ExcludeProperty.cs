/*
 * Chooses property names by AlterValueAttribute. If the type itself has the attribute, every
 * public property name is returned; otherwise only the names of properties marked with it are
 * returned. GetFromType and Get<T> apply the same rule to a runtime type and a type parameter.
 * GetFromObject also looks at an instance. Any property named in fileOrImageNames skips the
 * attribute rule and is included only when its current value is an empty string.
 */
using PelvoNia.EntityFramework.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PelvoNia.EntityFramework
{
    public class ExcludeProperty
    {
        public static string[] GetFromType(Type type)
        {
            // The type-level attribute check also finds an AlterValueAttribute declared on a base
            // class.
            var customAttribute = type.GetCustomAttribute<AlterValueAttribute>();
            if (customAttribute == null)
            {
                // GetProperties returns public instance and static properties, so static ones can
                // also appear in the result.
                return type.GetProperties().Where(x => x.GetCustomAttribute<AlterValueAttribute>() != null)
                    .Select(x => x.Name).ToArray();
            }
            else
                return type.GetProperties().Select(x => x.Name).ToArray();
        }

        private static string[] GetFromObject(object obj, params string[] fileOrImageNames)
        {
            var type = obj.GetType();
            var propertyNames = new List<string>();

            var customAttribute = type.GetCustomAttribute<AlterValueAttribute>();
            var properties = type.GetProperties();

            foreach (var property in properties)
            {
                // Names match without regard to case; for example, "photo" matches Photo. A null
                // array means no property gets the value check.
                var fileOrImageName = fileOrImageNames != null ? fileOrImageNames.FirstOrDefault(x => x.Equals(property.Name, StringComparison.OrdinalIgnoreCase)) : null;
                if (fileOrImageName == null)
                {
                    if (customAttribute == null)
                    {
                        var attribute = property.GetCustomAttribute<AlterValueAttribute>();
                        if (attribute != null)
                        {
                            propertyNames.Add(property.Name);
                        }
                    }
                    else
                    {
                        propertyNames.Add(property.Name);
                    }
                }
                else
                {
                    // For example, Photo = "" is included, while Photo = null, Photo = "a.png" or
                    // a value that is not a string is left out.
                    var objectValue = property.GetValue(obj);
                    if (objectValue != null)
                    {
                        if (objectValue is string strValue)
                        {
                            if (String.IsNullOrEmpty(strValue))
                            {
                                propertyNames.Add(property.Name);
                            }
                        }
                    }
                }
            }

            return propertyNames.ToArray();
        }

        public static string[] Get<T>()
        {
            var type = typeof(T);
            // Same rule as GetFromType, applied to the generic type argument.
            var customAttribute = type.GetCustomAttribute<AlterValueAttribute>();
            if (customAttribute == null)
            {
                return type.GetProperties().Where(x => x.GetCustomAttribute<AlterValueAttribute>() != null)
                    .Select(x => x.Name).ToArray();
            }
            else
                return type.GetProperties().Select(x => x.Name).ToArray();
        }
    }
}
