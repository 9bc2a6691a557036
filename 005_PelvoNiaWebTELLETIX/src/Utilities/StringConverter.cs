/*
 * Turns strings into values of a requested runtime type, and formats byte arrays and argument
 * lists as strings.
 */
using System;
using System.Text;

namespace PelvoNia.Web.TELLETIX.Utilities
{
    public class StringConverter
    {
        /// <summary>
        /// Maps each listed numeric, string and DateTime target to its System.Convert call, which
        /// uses the current culture; byte[] and Stream yield null, and any other type falls back to
        /// Convert.ChangeType. Example: ("42", typeof(int)) gives a boxed 42.
        /// </summary>
        public static object Convert(string value,Type targetType)
        {
            if (targetType==typeof(long))
            {
                return System.Convert.ToInt64(value);
            }else if (targetType==typeof(int))
            {
                return System.Convert.ToInt32(value);
            }else if (targetType==typeof(short))
            {
                return System.Convert.ToInt16(value);
            }else if (targetType==typeof(decimal))
            {
                return  System.Convert.ToDecimal(value);
            }else if (targetType==typeof(string))
            {
                return System.Convert.ToString(value);
            }else if (targetType==typeof(DateTime))
            {
                return System.Convert.ToDateTime(value);
            }
            else if (targetType == typeof(double))
            {
                return System.Convert.ToDouble(value);
            }
            else if (targetType == typeof(float))
            {
                return System.Convert.ToSingle(value);
            }else if (targetType==typeof(byte[])|| targetType==typeof(System.IO.Stream))
            {
                return null;
            }
            return System.Convert.ChangeType(value,targetType);
        }
        /// <summary>
        /// A null array gives an empty string rather than an exception.
        /// </summary>
        public static string ConverToBase64String(byte[] value)
        {
            if (value!=null)
            {
                return System.Convert.ToBase64String(value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins the values with commas, with a null becoming an empty field; the trim strips
        /// commas at both ends, so ("a", null, "b") gives "a,,b" but (null, "a") gives "a".
        /// </summary>
        public static string ConvertToString(params object[] values)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var value in values)
            {
                builder.Append(value?.ToString() + ",");
            }
            return builder.ToString().Trim(',');
        }
    }
}
