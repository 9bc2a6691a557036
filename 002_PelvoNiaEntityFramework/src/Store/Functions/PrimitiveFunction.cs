/*
 * Supplies the T-SQL text of a function that left-pads numbers to four digits, and the text of a
 * call to that function.
 */
using System.Text;

namespace PelvoNia.EntityFramework.Store.Functions
{
    public class PrimitiveFunction
    {
        public static string ConvertNumberToString(string parameter)
        {
            return $" dbo.convertNumberToString(" + parameter + ");";
        }

        internal static string ConvertNumberToString_Func()
        {
            var sb = new StringBuilder();
            // CREATE OR ALTER lets the script run again. 7 gives "0007", 42 gives "0042" and 123
            // gives "0123", while 1000 or any negative number is converted without padding.
            sb.AppendLine(@"CREATE OR ALTER FUNCTION dbo.convertNumberToString(@number INT)

RETURNS VARCHAR(11)
AS
BEGIN
RETURN (CASE WHEN @number BETWEEN 0 AND 9 THEN  '000' + CONVERT(VARCHAR(11), @number) WHEN @number BETWEEN 10 AND 99 THEN '00'+ CONVERT(VARCHAR(11), @number) WHEN @number BETWEEN 100 AND 999 THEN '0'+CONVERT(VARCHAR(11), @number) ELSE CONVERT(VARCHAR(11), @number) END);

END;");
            sb.AppendLine(" ");
            return sb.ToString();
        }
    }
}
