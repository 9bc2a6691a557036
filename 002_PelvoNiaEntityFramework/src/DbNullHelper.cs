/*
 * Returns DbNull.NotNull when the property itself carries a NotNullAttribute, and DbNull.Null
 * otherwise; passing false ignores attributes inherited from overridden properties.
 */
using System.Reflection;

namespace PelvoNia.EntityFramework
{
    public class DbNullHelper
    {
        public static DbNull GetDbNull(PropertyInfo propertyInfo)
        {
            var notNull = propertyInfo.GetCustomAttribute<NotNullAttribute>(false);
            if (notNull != null)
                return DbNull.NotNull;
            else
                return DbNull.Null;
        }
    }
}
