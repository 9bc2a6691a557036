using PelvoNia.Data.Expression;
using PelvoNia.EntityFramework.Helpers;
using System;
using System.Linq.Expressions;

namespace PelvoNia.EntityFramework.Store
{
    public class ArithmeticOperations
    {
        /// <summary>
        /// This is static and shared by every factory below, so each factory reads whatever table
        /// name was stored last. Assignment.Set only writes it after the operation object already
        /// exists. The value must be set before a factory is called, or the names are built with
        /// the previous or null table name.
        /// </summary>
        public static string _tableName;
        public string Parameter { get; set; }
        public string Operator { get; set; }
        public decimal Value { get; set; }
        /// <summary>
        /// Defaults to empty rather than null so the renderer's IsNullOrEmpty check falls back to
        /// Parameter. A non-empty value makes the result "Parameter = TargetParameter op Value"
        /// instead of updating Parameter in place.
        /// </summary>
        public string TargetParameter { get; set; } = "";

        /// <summary>
        /// Builds "declared = declared * value" for one entity property. The "Parameter" variants
        /// use ExpressionUsedType.Parameter naming for the same shape.
        /// </summary>
        public static ArithmeticOperations Multiply<T>(Expression<Func<T, decimal>> expression, decimal  value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                Value = value,
                Operator="*",
            };
        }    
        
        /// <summary>
        /// Builds "declared = target * value", where the target is another property's declared
        /// name. Both names are resolved with the same static _tableName, even though T and
        /// TargetParameter may be different entity types.
        /// </summary>
        public static ArithmeticOperations Multiply<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal  value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {                
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameterTarget),
                Value = value,
                Operator="*",
            };
        }

        public static ArithmeticOperations MultiplyParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                Value = value,
                Operator="*",

            };
        }

        /// <summary>
        /// Same as the two-expression Multiply, but both names use ExpressionUsedType.Parameter
        /// naming.
        /// </summary>
        public static ArithmeticOperations MultiplyParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal  value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameterTarget),
                Operator="*",
            };
        }


        /// <summary>
        /// Builds "declared = declared + value". Value is emitted through the decimal's default
        /// string conversion when the statement is rendered.
        /// </summary>
        public static ArithmeticOperations Add<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);

            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                Value = value,
                Operator="+",

            };
        }

        /// <summary>
        /// Builds "declared = target + value". Both names resolve against the single static
        /// _tableName.
        /// </summary>
        public static ArithmeticOperations Add<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);

            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameterTarget),
                Value = value,
                Operator="+",
            };
        }

        public static ArithmeticOperations AddParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);

            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                Value = value,
                Operator="+",

            };
        }

        /// <summary>
        /// Parameter-named form of "target + value" assigned to the parameter for the first
        /// expression.
        /// </summary>
        public static ArithmeticOperations AddParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameterTarget),
                Operator="+",
            };
        }

        /// <summary>
        /// Builds "declared = declared - value". A negative Value is rendered as-is, for example
        /// "-" followed by "-5".
        /// </summary>
        public static ArithmeticOperations Subtract<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                Value = value,
                Operator="-",

            };
        }

        public static ArithmeticOperations Subtract<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameterTarget),
                Value = value,
                Operator="-",
            };
        }

        /// <summary>
        /// Parameter-named form of "x = x - value".
        /// </summary>
        public static ArithmeticOperations SubtractParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                Value = value,
                Operator="-",
            };
        }

        public static ArithmeticOperations SubtractParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameterTarget),
                Operator="-",
            };
        }







        /// <summary>
        /// Emits the SQL modulo operator "%" despite the method name. In SQL Server, a Value of 0
        /// makes the statement fail with a divide-by-zero error when it runs.
        /// </summary>
        public static ArithmeticOperations Reminder<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                Value = value,
                Operator="%",

            };
        }

        /// <summary>
        /// Builds "declared = target % value". Both names resolve against the single static
        /// _tableName.
        /// </summary>
        public static ArithmeticOperations Reminder<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, _tableName, parameterTarget),
                Value = value,
                Operator="%",
            };
        }

        /// <summary>
        /// Parameter-named form of "x = x % value".
        /// </summary>
        public static ArithmeticOperations ReminderParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                Value = value,
                Operator="%",

            };
        }

        /// <summary>
        /// Parameter-named form of "target % value" assigned to the first expression's parameter.
        /// </summary>
        public static ArithmeticOperations ReminderParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, _tableName, parameterTarget),
                Operator="%",
            };
        }


        
    }
}
