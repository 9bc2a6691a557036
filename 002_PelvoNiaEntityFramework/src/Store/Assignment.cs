/*
 * Produces T-SQL statement text for assigning values to variables and names. Each method returns a
 * string that starts with a "-- " comment line and CRLF and ends with ";". The single SETs take
 * their value from a literal, a function text, a StoreValue increment, an ArithmeticOperations
 * object or another entity's name. The SELECT statements assign many names at once, either from a
 * table row or between the Declared and Parameter forms. Names come from lambda expressions and
 * become SQL text through Helper.GetByExpressionUsedType with a table name; only the
 * ArithmeticOperations overload touches shared state, by writing ArithmeticOperations._tableName.
 */
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Store.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace PelvoNia.EntityFramework.Store
{
    public class Assignment
    {
        /// <summary>
        /// eg. // SET @bid = 'Hello'
        /// </summary>
        public static string Set(string name, object value)
        {
            // Strings are quoted, with embedded single quotes doubled and outer whitespace
            // trimmed. Other values are written as Helper.GetValue renders them, and null as NULL.
            var literal=Helper.GetValue(value) ?? "NULL";
            if (value is string text)
            {
                // Example: value " it's " renders as SET @x ='it''s'; trimmed and with the quote
                // doubled.
                literal = $"'{text.Trim().Replace("'", "''")}'";
            }
            // The name is written after a literal @, so callers pass it without one.
            return $"-- SET  @{name} value\r\nSET @{name} ={literal};";
        }
        /// <summary>
        /// eg. // SET @bid = @bid + 100
        /// </summary>
        public static string SetFunction(string name,string function)
        {
            // function is inserted verbatim with no quoting or escaping, so it must already be
            // valid SQL text.
            return $"-- SET  @{name} value\r\nSET @{name} ={function};";
        }

        /// <summary>
        ///  Set value eg. // SET @BalanceBefore=Balance
        /// </summary>
        public static string Set<T1>(string tableName,Expression<Func<T1, object>> expression, object value,ExpressionUsedType expressionUsedType) where T1 : class
        {
            // The comment line shows the bare key, while the SET target is that key resolved
            // against tableName in the requested form.
            var key = expression.GetNameFromExpression();            
            var literal=Helper.GetValue(value) ?? "NULL";
            if (value is string text)
            {
                literal = $"'{text.Trim().Replace("'", "''")}'";
            }
            
            return $"-- SET  {key} value\r\nSET {Helper.GetByExpressionUsedType(expressionUsedType, tableName, key)} ={literal};";
        }

        /// <summary>
        /// Set value eg. // SET @BalanceBefore=@BalanceBefore + @value
        /// </summary>
        public static string Set<T1>(string tableName, Expression<Func<T1, object>> expression, StoreValue value, ExpressionUsedType expressionUsedType) where T1 : class
        {
            var key = expression.GetNameFromExpression();
            // The same resolved name appears on both sides, so this overload only ever adds to the
            // name's current value; StoreValue.GetValue renders the increment from value._values.
            var parameterName= Helper.GetByExpressionUsedType(expressionUsedType, tableName, key);
                
            return $"-- SET  {key} value\r\nSET {parameterName} ={parameterName} +{StoreValue.GetValue(value._values)};";
        }

        /// <summary>
        ///  Set value eg. // SET @BalanceBefore=@Amount + @value
        /// </summary>
        public static string Set<T1>(string tableName, ArithmeticOperations arithmeticOperations, ExpressionUsedType expressionUsedType) where T1 : class
        {
            // The operation already holds its names, built from its own entity types; this only
            // records the table name. The T1 and expressionUsedType arguments are not used in this
            // method.
            ArithmeticOperations._tableName = tableName;
            
            // Example: Add<T>(x => x.Balance, 100) leaves TargetParameter empty and renders "SET B
            // =B +100", while the two-type Add renders "SET B =A +100", where B and A are the
            // names the factory resolved.
            return $"-- SET  For ArithmeticOperations \r\nSET {arithmeticOperations.Parameter} ={(string.IsNullOrEmpty(arithmeticOperations.TargetParameter) ? arithmeticOperations.Parameter : arithmeticOperations.TargetParameter)} {arithmeticOperations.Operator}{arithmeticOperations.Value};";
            
        }


        /// <summary>
        ///  Set value eg. // SET @BalanceBefore=@Balance
        /// </summary>
        public static string Set<T1, T2>(string tableName, Expression<Func<T1, object>> expression, Expression<Func<T2, object>> expression2, ExpressionUsedType expressionUsedType) where T1 : class where T2 : class
        {
            // The source name's table comes from T2's mapping, while the target uses the tableName
            // argument; both names use the one expressionUsedType.
            var tableName2 = DbTableHelper.GetTableName(typeof(T2));

            var key = expression.GetNameFromExpression();
            var key2 = expression2.GetNameFromExpression();

            return $"-- SET  {key} value\r\nSET {Helper.GetByExpressionUsedType(expressionUsedType, tableName, key)} ={Helper.GetByExpressionUsedType(expressionUsedType, tableName2, key2)};";
        }

        /// <summary>
        ///  Set value eg. // SET @BalanceBefore=@Balance + @value
        /// </summary>
        public static string Set<T1, T2>(string tableName, Expression<Func<T1, object>> expression, Expression<Func<T2, object>> expression2, StoreValue value, ExpressionUsedType expressionUsedType) where T1 : class where T2 : class
        {
            var tableName2 = DbTableHelper.GetTableName(typeof(T2));

            var key = expression.GetNameFromExpression();
            var key2 = expression2.GetNameFromExpression();
            var param1 = Helper.GetByExpressionUsedType(expressionUsedType, tableName, key);
            var param2 = Helper.GetByExpressionUsedType(expressionUsedType, tableName2, key2);
            // Renders "SET P1 =P2 + v", with v taken from StoreValue.GetValue.
            return $"-- SET  {key} value\r\nSET {param1} ={param2} + {StoreValue.GetValue(value._values)};";
        }

        /// <summary>
        ///  Set from Query from eg.
        ///  //SELECT
        ///  //@Out_AccountExternID=AccountExternID ,
        ///  //@Out_ToMerchantAccountExternID=AccountExternID ,
        ///  //@Out_AccountProductID=AccountProductID ,
        ///  //@Out_CurrencyID=CurrencyID ,
        ///  //@Out_Amount=Amount ,
        ///  //@Out_Balance=Balance ,
        ///  //@Out_ObjectID=ObjectID
        ///  //FROM dbo.Account WHERE AccountExternID = @AccountExternID;   
        /// </summary>
        public static string SetFromQuery<T>(string tableName, Expression<Func<T, bool>> expression, IEnumerable<DataInfo> dataInfo, ExpressionUsedType expressionUsedType, params string[] excludeProperties) where T : class
        {
            // The lambda body is parsed into condition nodes for tableName. Item1 of the returned
            // tuple holds the nodes, which Helper.GetConditionStringFromParameter turns into the
            // WHERE text.
            var whereExp = ExpressionQuery.GetExpressionNode(tableName,expression.Body, expressionUsedType);
            return $"-- SET  values from query\r\nSELECT  {GetAssignString<T>(tableName, dataInfo, excludeProperties)} FROM {tableName}  WHERE  {Helper.GetConditionStringFromParameter(tableName, whereExp.Item1).Trim()};";
        }


        public static string SwapData<T>(string tableName,  ExpressionUsedType expressionUsedType, params string[] excludeProperties) where T : class
        {
            // This SELECT has no FROM; it only copies values between the two name forms of T's
            // properties.
            return $"-- SwapData  values\r\nSELECT  {GetSwapAssignString<T>(tableName, expressionUsedType, excludeProperties)};";
        }




        /// <summary>
        /// Each kept DataInfo gives "Name=table.column", with column taken from Name by
        /// Helper.extractLastValue; excludeProperties filters by OriginalName.
        /// </summary>
        public static string GetAssignString<T>(string tableName, IEnumerable<DataInfo> dataInfos, params string[] excludeProperties)
        {
            StringBuilder sb = new StringBuilder();
            Helper.validatePropertyName<T>(excludeProperties);
            foreach (var data in dataInfos)
            {
                // Matching against OriginalName is case-insensitive; a null array excludes
                // nothing, and an empty params array also matches none.
                var excluded = excludeProperties != null ? excludeProperties.FirstOrDefault(x => x.Equals(data.OriginalName, StringComparison.OrdinalIgnoreCase)) : null;
                if (excluded is null)
                {
                    sb.Append(data.Name + "=" + tableName + "." + Helper.extractLastValue(data.Name) + " ,");
                }
            }
            // Each item ends with " ,", and Trim then Trim(',') removes only the final separator.
            // If dataInfos is empty or every item is excluded, the result is "", which leaves the
            // SELECT list empty.
            return sb.ToString().Trim().Trim(',');
        }


        public static string GetSwapAssignString<T>(string tableName,ExpressionUsedType expressionUsedType,params string[] excludeProperties)
        {
            StringBuilder sb = new StringBuilder();
            // The list is always fetched in the Parameter form; only OriginalName is read from
            // each entry, and both sides are rebuilt from it below.
            var dataInfos = Helper.GetDataInfo<T>(tableName, ExpressionUsedType.Parameter).ToArray();
            Helper.validatePropertyName<T>(excludeProperties);
            for (int i = 0; i < dataInfos.Length; i++)
            {
                var dataInfo = dataInfos[i];
                var excluded = excludeProperties != null ? excludeProperties.FirstOrDefault(x => x.Equals(dataInfo.OriginalName, StringComparison.OrdinalIgnoreCase)) : null;
                if (excluded is null)
                {
                    // Declared writes "declared = parameter" and Parameter writes "parameter =
                    // declared"; any other value appends nothing for that property.
                    switch (expressionUsedType)
                    {
                        case ExpressionUsedType.Declared:
                            sb.Append(Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, tableName, dataInfo.OriginalName) + "=" + Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, tableName, dataInfo.OriginalName) + " ,");
                            break;
                        case ExpressionUsedType.Parameter:
                            sb.Append(Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, tableName, dataInfo.OriginalName) + "=" + Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, tableName, dataInfo.OriginalName) + " ,");
                            break;

                    }


                }
            }
            return sb.ToString().Trim().Trim(',');
        }

        

    }
}
