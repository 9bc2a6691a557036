/*
 * Groups small SQL helpers. Declare.Variable and Parameter.Variable check that T has a public
 * property of the given name and resolve it to a SQL name for T's table. ErrorFunction writes a
 * BEGIN...END block that raises an error, rolls back the transaction and returns, and ExecuteStore
 * holds one static flag. The second Error overload turns {...} placeholders into %s and builds the
 * message with FORMATMESSAGE.
 */
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Store.Models;
using System.Linq;
using System.Reflection;

namespace PelvoNia.EntityFramework.Store
{
    
    public class Declare
    {
        public static string Variable<T>(string propertyName)
        {
            var type = typeof(T);            
            var tableName = DbTableHelper.GetTableName(type);
            // The match is exact and case-sensitive over public properties; a missing property
            // throws DatabaseException instead of producing a name.
            var prop=type.GetProperties().FirstOrDefault(x=>x.Name== propertyName);
            if (prop == null)
                throw new DatabaseException($"property name {propertyName} does not exist");
            return Helper.GetByExpressionUsedType(ExpressionUsedType.Declared,tableName, propertyName);
        }
    }

    public class Parameter
    {
        public static string Variable<T>(string propertyName)
        {
            var type = typeof(T);
            var tableName = DbTableHelper.GetTableName(type);
            var prop = type.GetProperties().FirstOrDefault(x => x.Name == propertyName);
            if (prop == null)
                throw new DatabaseException($"property name {propertyName} does not exist");
            return Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, tableName, propertyName);
        }
    }

    

    public class ErrorFunction
    {
        public static string Error(string message)
        {
            var sql = "-- Throw error";
            sql += "\r\n  BEGIN ";                 
            // Single quotes in message are doubled, and a null message gives an empty string
            // literal; severity 16 and state 1 are passed to RAISERROR.
            sql += $"\r\n  RAISERROR('{message?.Replace("'", "''")}',16,1); ROLLBACK TRANSACTION; RETURN;";                
            sql += "\r\n  END ";
            return sql;
        }
        public static string Error(string message,params string[] args)
        {
            var sql = "-- Throw error";
            sql += "\r\n  BEGIN ";
            sql += "\r\n  DECLARE @ErrorMsg NVARCHAR(4000); ";

            // Example: message "Account {id} not found" with arg "@Id" gives
            // FORMATMESSAGE('Account %s not found',@Id).
            sql += $"\r\n  SET  @ErrorMsg={formatString(message,args)};";
            sql += "\r\n  RAISERROR(@ErrorMsg,16,1); ROLLBACK TRANSACTION; RETURN;";
            sql += "\r\n  END ";
            return sql;
        }

        #region Helper Methods

        private static string formatString(string message, params string[] args)
        {
            return $"FORMATMESSAGE('{rewriteString(message).Replace("'", "''")}',{convertValue(args)})";
        }
        private static string convertValue(params string[] args)
        {
            System.Text.StringBuilder sbEval = new System.Text.StringBuilder();

            if (args != null)
            {
                foreach (var arg in args)
                {
                    if (!string.IsNullOrEmpty(arg))
                    {
                        // Null or empty args are skipped; the rest are written verbatim as SQL
                        // expressions, separated by commas.
                        sbEval.Append(arg + ",");
                    }
                }
            }

            return sbEval.ToString().Trim().Trim(',');
        }

        /// <summary>
        /// Each {...} becomes %s and its contents are dropped; a stray } is dropped, and all text
        /// after an unclosed { is lost.
        /// </summary>
        private static string rewriteString(string text)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            bool insideBraces = false;
            foreach (var character in text)
            {
                switch (character)
                {
                    case '{':
                        insideBraces = true;
                        builder.Append("%s");
                        break;
                    case '}':
                        insideBraces = false;
                        break;

                    default:
                        if (!insideBraces)
                            builder.Append(character);
                        break;
                }
            }
            return builder.ToString();
        }

        #endregion Helper Methods
    }

    public class ExecuteStore
    {
        /// <summary>
        /// Static, so one value is shared across the whole application domain.
        /// </summary>
        public static bool IsExecuted { get; set; }
    }
}
