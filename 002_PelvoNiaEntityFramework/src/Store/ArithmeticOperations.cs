/*
 * Builds value objects that each describe one arithmetic SET. Each holds a left-hand name, an
 * operator (*, +, -, %), a decimal operand and an optional source name, and Assignment.Set renders
 * it as "SET Parameter =(TargetParameter, or Parameter when that is empty) OperatorValue". Every
 * factory reads property names from lambda expressions, finds each entity type's table through
 * DbTableHelper.GetTableName and turns each name into SQL text with
 * Helper.GetByExpressionUsedType. The plain factories resolve names in the Declared form and the
 * ...Parameter factories in the Parameter form, and a two-type factory uses one form for both
 * names. Single-type factories leave TargetParameter empty, so the name operates on itself.
 */
using PelvoNia.EntityFramework.Helpers;
using System;
using System.Linq.Expressions;

namespace PelvoNia.EntityFramework.Store
{
    public class ArithmeticOperations
    {
        /// <summary>
        /// The last table name Assignment.Set wrote. The factories below take each name's table
        /// from its own entity type instead.
        /// </summary>
        public static string _tableName;
        /// <summary>
        /// Resolved name that Assignment.Set writes on the left of the SET, and also on the right
        /// when TargetParameter is empty.
        /// </summary>
        public string Parameter { get; set; }
        /// <summary>
        /// One of "*", "+", "-" or "%", as the factories set it; Assignment.Set writes it straight
        /// before Value with no space between them.
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// Right-hand constant operand; Assignment.Set appends it by string interpolation, so
        /// Add&lt;T&gt;(..., 100) yields "+100".
        /// </summary>
        public decimal Value { get; set; }
        /// <summary>
        /// Defaults to the empty string rather than null, and Assignment.Set tests it with
        /// string.IsNullOrEmpty. A factory that leaves it unset therefore makes the left name its
        /// own source, e.g. "SET P =P +100".
        /// </summary>
        public string TargetParameter { get; set; } = "";

        /// <summary>
        /// Declared-form, self-referencing multiply: with value 2 the rendered statement is "SET P
        /// =P *2", where P is the name resolved below.
        /// </summary>
        public static ArithmeticOperations Multiply<T>(Expression<Func<T, decimal>> expression, decimal  value)
        {
            // The name read from the lambda is combined with T's table name below; the table comes
            // from typeof(T), not from the static _tableName.
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            // Only three members are set here, so TargetParameter keeps its "" default.
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="*",
            };
        }    
        
        /// <summary>
        /// Builds "declared = target * value", where the target is another property's declared
        /// name. Each name is resolved with its own entity type's table, T or TargetParameter.
        /// </summary>
        public static ArithmeticOperations Multiply<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal  value)
        {
            // The first expression gives the left-hand name and the second gives the source name;
            // they may belong to different entity types and so to different tables.
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            // Both names are resolved with the same ExpressionUsedType; only the table differs,
            // taken from each name's own entity type.
            return new ArithmeticOperations
            {                
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Value = value,
                Operator="*",
            };
        }

        /// <summary>
        /// Same as Multiply&lt;T&gt;, but the name is resolved in the Parameter form, giving "SET P
        /// =P *value" with P in that form.
        /// </summary>
        public static ArithmeticOperations MultiplyParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="*",

            };
        }

        /// <summary>
        /// Parameter-form counterpart of Multiply&lt;T, TargetParameter&gt;: the left name from T
        /// and the source name from TargetParameter are both resolved as parameters, never mixed
        /// with the Declared form.
        /// </summary>
        public static ArithmeticOperations MultiplyParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal  value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Operator="*",
            };
        }


        /// <summary>
        /// Declared-form increment of a name by a constant: value 100 renders as "SET P =P +100".
        /// </summary>
        public static ArithmeticOperations Add<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);

            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="+",

            };
        }

        /// <summary>
        /// Builds "declared = target + value". Each name resolves against its own entity's table.
        /// </summary>
        public static ArithmeticOperations Add<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);

            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Value = value,
                Operator="+",
            };
        }

        /// <summary>
        /// Parameter-form version of Add&lt;T&gt;; the left name is also the source because
        /// TargetParameter stays empty.
        /// </summary>
        public static ArithmeticOperations AddParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);

            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="+",

            };
        }

        /// <summary>
        /// Adds value to the TargetParameter-type name and stores the result in the T-type name,
        /// both in the Parameter form: "SET P =S +value".
        /// </summary>
        public static ArithmeticOperations AddParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Operator="+",
            };
        }

        /// <summary>
        /// Declared-form decrement: value 5 renders as "SET P =P -5".
        /// </summary>
        public static ArithmeticOperations Subtract<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="-",

            };
        }

        /// <summary>
        /// Declared-form "SET P =S -value", with P resolved from T's table and S from
        /// TargetParameter's table.
        /// </summary>
        public static ArithmeticOperations Subtract<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Value = value,
                Operator="-",
            };
        }

        /// <summary>
        /// Parameter-form version of Subtract&lt;T&gt;; the name is reduced by value in place.
        /// </summary>
        public static ArithmeticOperations SubtractParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="-",
            };
        }

        /// <summary>
        /// Parameter-form "SET P =S -value"; both names use the Parameter form.
        /// </summary>
        public static ArithmeticOperations SubtractParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Operator="-",
            };
        }







        /// <summary>
        /// Declared-form remainder: the operator is "%", so value 3 renders as "SET P =P %3".
        /// </summary>
        public static ArithmeticOperations Reminder<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="%",

            };
        }

        /// <summary>
        /// Builds "declared = target % value". Each name resolves against its own entity's table.
        /// </summary>
        public static ArithmeticOperations Reminder<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Declared, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Value = value,
                Operator="%",
            };
        }

        /// <summary>
        /// Parameter-form remainder of the name by value, in place, because TargetParameter stays
        /// empty.
        /// </summary>
        public static ArithmeticOperations ReminderParameter<T>(Expression<Func<T, decimal>> expression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            return new ArithmeticOperations
            {
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                Value = value,
                Operator="%",

            };
        }

        /// <summary>
        /// Parameter-form "SET P =S %value", with S resolved from TargetParameter's table.
        /// </summary>
        public static ArithmeticOperations ReminderParameter<T, TargetParameter>(Expression<Func<T, decimal>> expression, Expression<Func<TargetParameter, decimal>> targetExpression, decimal value)
        {
            var parameter = ExtensionHelper.GetNameFromExpression(expression);
            var parameterTarget = ExtensionHelper.GetNameFromExpression(targetExpression);
            return new ArithmeticOperations
            {
                Value = value,
                Parameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(T)), parameter),
                TargetParameter = Helper.GetByExpressionUsedType(ExpressionUsedType.Parameter, DbTableHelper.GetTableName(typeof(TargetParameter)), parameterTarget),
                Operator="%",
            };
        }


        
    }
}
