/*
 * Checks an object before it is written: if its class has AlterValueAttribute every public
 * property is checked, otherwise only the properties marked with it. A null value or an empty
 * string in a checked property throws a DatabaseException that names the property.
 */
using PelvoNia.EntityFramework.Attributes;
using System.Reflection;

namespace PelvoNia.EntityFramework
{
    public class ModelValidator
    {
        public static void Validate(object? model)
        {
            Type currentType = model.GetType();

            var alterValueAttribute = currentType.GetCustomAttribute<AlterValueAttribute>();

            IEnumerable<PropertyInfo> properties = new List<PropertyInfo>();
            if (alterValueAttribute == null)
            {
                properties
                    =
                new List<PropertyInfo>(currentType
                       .GetProperties()
                       .Where(x => x.GetCustomAttribute<AlterValueAttribute>() != null));
            }
            else
            {
                properties = new List<PropertyInfo>(currentType
                       .GetProperties());
            }
            //validate the data
            foreach (PropertyInfo property in properties)
            {
                var value = property.GetValue(model);

                // Value types are never null here, so only reference and nullable properties can
                // fail this check.
                if (value == null)
                    throw new DatabaseException(property.Name + " can not be null");

                if (value is string stringValue)
                {
                    if (string.IsNullOrEmpty(stringValue))
                        throw new DatabaseException(property.Name + " can not be empty string");
                }
            }
        }
    }
}
