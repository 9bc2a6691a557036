/*
 * Builds comma-separated text from the public properties of a type or object, or from an argument
 * array, in the "@name TYPE" or plain-name shape of SQL parameter lists. Each builder appends a
 * comma after every item and trims the commas off the ends, so empty input gives an empty string.
 */
using System;
using System.Text;

namespace PelvoNia.EntityFramework.Store.Functions
{
    internal class FunctionHelper
    {
        public static (string, string) createFunction<T>()
        {
            var type = typeof(T);
            var sb = new StringBuilder();
            var properties = type.GetProperties();
            foreach (var item in properties)
            {
                // Each property becomes "@Name TYPE" with the type text from DbTypeHelper; e.g.
                // properties Id and Name give "@Id <type>,@Name <type>", returned together with
                // the type's own name.
                sb.Append("@"+item.Name + " " + Helpers.DbTypeHelper.GetDbTypeString(item.PropertyType) + ",");
            }
            return (type.Name, sb.ToString().Trim().Trim(','));
        }
        public static (string, string) createFunction(string name,object obj)
        {
            var type = obj.GetType();
            var sb = new StringBuilder();
            var properties = type.GetProperties();
            foreach (var item in properties)
            {
                sb.Append("@" + item.Name + " " + Helpers.DbTypeHelper.GetDbTypeString(item.PropertyType) + ",");
            }
            return (name, sb.ToString().Trim().Trim(','));
        }
        public static string GetProperties(object obj, ExpressionUsedType expressionUsedType)
        {
            var type = obj.GetType();
            
            var sb = new StringBuilder();
            var properties = type.GetProperties();
            foreach (var item in properties)
            {
                // Only parameter names are written, without types; e.g. "@Id,@Name".
                sb.Append("@" + item.Name + ",");
            }
            return sb.ToString().Trim().Trim(',');
        }
        public static string getReturnParameters(object[] args)
        {
            var sb = new StringBuilder();
            if (args != null)
            {
                foreach (var item in args)
                {
                    // Null items and items whose text is empty are skipped; e.g. {"a", null, 5}
                    // gives "a,5".
                    if (!string.IsNullOrEmpty(item?.ToString()))
                    {
                        sb.Append(item?.ToString() + ",");
                    }
                }
            }
            return sb.ToString().Trim().Trim(',');
        }
    }

}
