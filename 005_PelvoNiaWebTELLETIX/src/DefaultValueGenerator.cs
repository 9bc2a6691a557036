/*
 * Supplies default values and default checks through reflection. GetDefaultValue closes
 * DefaultGenerator<T> over a runtime type and calls its static GetDefault, so typeof(int) yields a
 * boxed 0 and typeof(string) yields null. ModelActivity.Map uses _checkForDefaultValue to skip
 * values that count as unset.
 */
using System;
using System.Reflection;

namespace PelvoNia.Web.TELLETIX
{
    public class DefaultGenerator<T>
    {
        public static object GetDefault()
        {
            return default(T);
        }
    }
    public class DefaultValue
    {
        /// <summary>
        /// Null, an empty string and any number-like value equal to zero count as unset: 0, 0.0 and
        /// false give true, while 5 and "a" give false.
        /// </summary>
        public static bool _checkForDefaultValue(object value)
        {
            if (value == null)
            {
                return true;
            }

            // DateTime is checked first because Convert.ToDecimal can't convert it, so it never
            // counts as unset, even at DateTime.MinValue.
            if (value is DateTime)
            {
                return false;
            }

            if (value is ValueType)
            {
                decimal number = Convert.ToDecimal(value);
                if (number == 0)
                {
                    return true;
                }
            }
            else if (value is string)
            {
                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return true;
                }
            }
            return false;
        }
        public static object GetDefaultValue(Type type)
        {
            Type specificType = typeof(DefaultGenerator<>).MakeGenericType(type);
            BindingFlags flags = BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static;
            var activatedDefaultGenerator = Activator.CreateInstance(specificType);
            return specificType.InvokeMember("GetDefault", flags, null, activatedDefaultGenerator, null);
        }
    }
}
