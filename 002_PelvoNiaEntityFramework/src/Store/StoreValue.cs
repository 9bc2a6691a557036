/*
 * Holds values for SQL string concatenation. GetValue renders each one and joins them with +,
 * trimming the last +, so Concat("@Users_Name", " x") gives @Users_Name + ' x' with a trailing
 * space.
 */
using System.Text;

using PelvoNia.EntityFramework.EntityConnection;

#nullable disable
namespace PelvoNia.EntityFramework.Store;

public class StoreValue
{
    public object[] _values;
    public StoreValue(object[] values)
    {
        _values = values;
    }

    public static StoreValue Concat( params object[] values)
    {
        return new StoreValue(values);
    }

    internal static string GetValue(params object[] values)
    {
        StringBuilder sb = new StringBuilder();
        foreach (object value in values)
        {
            if (value is string strVal)
            {
                // Only an @ followed by word characters, like @___Users_Id, passes as a variable
                // name; any other string becomes a quoted literal.
                if (!System.Text.RegularExpressions.Regex.IsMatch(strVal, @"^@\w+$")) // meaning it is not a declared variable's name
                {

                    sb.Append("'" + strVal.Replace("'", "''") +"'" + " + ");
                }
                else
                {
                    sb.Append(value!+" + ");
                }
                
            }
            else 
            {
                
                sb.Append(Helper.GetValue(value)+" + ");
            }
        }
        return sb.ToString().Trim().Trim('+');
    }
   
}
