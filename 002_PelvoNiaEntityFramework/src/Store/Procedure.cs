using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using PelvoNia.EntityFramework.Helpers;
using PelvoNia.EntityFramework.Store.Functions;
using PelvoNia.EntityFramework.Store.Models;


namespace PelvoNia.EntityFramework.Store;

using System;

/// <summary>
/// Writes stored-procedure statements for table T to the writer, one line per call. Every builder
/// method writes only while ExecuteStore.IsExecuted is true and otherwise returns itself unchanged,
/// so chains stay valid but produce nothing.
/// </summary>
public class Procedure<T> where T : class
{
    private readonly TextWriter _writer;
    private readonly IEnumerable<DataInfo> dataInfos;
    private readonly string tableName;
    private bool isDeclared = false;
    public Procedure(TextWriter writer)
    {

        _writer = writer;
        tableName = DbTableHelper.GetTableName(typeof(T));
        dataInfos = Helper.GetDataInfo<T>(tableName,ExpressionUsedType.Declared);
    }
    /// <summary>
    /// isDeclared is still false when the check below runs, so no table declaration is written
    /// here; the flag is only stored afterwards. Then passes the outer procedure's state, so a
    /// nested block uses the table variables declared outside it.
    /// </summary>
    public Procedure(TextWriter writer, bool _isDeclared)
    {

        _writer = writer;
        tableName = DbTableHelper.GetTableName(typeof(T));
        dataInfos = Helper.GetDataInfo<T>(tableName,ExpressionUsedType.Declared);
        if(isDeclared){
            this.Declare();
        }
        isDeclared = _isDeclared;
    }



    /// <summary>
    /// used for variable declaration
    /// </summary>
    /// <param name="name">variable name</param>
    /// <param name="dataType">variable datatype</param>
    public Procedure<T> Declare(string name,string dataType)
    {
        // Declares this one custom variable only; the table variables still come from Declare().
        if (ExecuteStore.IsExecuted)
        {
    
            string declare =  Declaration.DeclareString(new DataInfo(){ Name = name,Type = dataType});
            _writer.WriteLine(declare);
        }
        return this;
    }
    /// <summary>
    /// assign and declare the variable name
    /// </summary>
    /// <param name="name"></param>
    /// <param name="dataType"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public Procedure<T> Assign(string name,string dataType,object value) 
    {
        if (ExecuteStore.IsExecuted)
        {
    
            string declare =  Declaration.DeclareString(name,dataType,value);
            _writer.WriteLine(declare);
        }
        return this;
    }
    /// <summary>
    /// corresponds to table name and declare each  variable according to a table
    /// </summary>
    public Procedure<T> Declare()
    {
        // Writes the table-wide variable declarations once; later calls do nothing once isDeclared
        // is set.
        if (ExecuteStore.IsExecuted)
        {
            if (!isDeclared)
            {
                string declareString = Declaration.DeclareString(dataInfos);
                _writer.WriteLine(declareString);
                isDeclared = true;
            }
        }
        return this;
    }

    /// <summary>
    /// Declare the type according to it properties name [when using parameter]
    /// </summary>
    /// <typeparam name="TClass">The type source</typeparam>
    /// <returns></returns>
    public Procedure<T> Declare<TClass>() where TClass : class
    {
        // Declares TClass columns under this procedure's table name, and does not set isDeclared.
        if (ExecuteStore.IsExecuted)
        {
            var _dataInfos = Helper.GetDataInfo<TClass>(tableName, ExpressionUsedType.Declared);
            string declareString = Declaration.DeclareString(_dataInfos);
            _writer.WriteLine(declareString);
        }
        return this;
    }

    /// <summary>
    /// sets the given value to a declared variable 
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public Procedure<T> Set(string name, object value)
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set(name, value);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    /// <summary>
    /// used to assign a value to a declared or backed type as parameter
    /// <param name="name">variable name</param>
    /// <param name="value">variable var</param>
    /// </summary>
    public Procedure<T> SetFunction(string name, string value)
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.SetFunction(name, value);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }
    /// <summary>
    /// sets a value according to the table properties values 
    /// </summary>
    public Procedure<T> Set(Expression<Func<T, object>> expression, object value)
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T>(tableName, expression, value, ExpressionUsedType.Declared);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    /// <summary>
    /// consiers the type store value for aplying concat
    /// </summary>
    public Procedure<T> Set(Expression<Func<T, object>> expression, StoreValue value)
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T>(tableName, expression, value, ExpressionUsedType.Declared);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    /// <summary>
    /// sets a value according to the given types properties value
    /// </summary>
    public Procedure<T> Set<TClass>(Expression<Func<TClass, object>> expression, object value) where TClass : class
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<TClass>(tableName, expression, value, ExpressionUsedType.Declared);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    public Procedure<T> Set<TClass>(Expression<Func<TClass, object>> expression, StoreValue value) where TClass : class
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<TClass>(tableName, expression, value, ExpressionUsedType.Declared);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }
    
    /// <summary>
    /// used for arithmethic operations 
    /// </summary>
    /// <param name="arithmeticOperations"></param>
    public Procedure<T> Set(ArithmeticOperations arithmeticOperations)
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString =Assignment.Set<T>(tableName, arithmeticOperations, ExpressionUsedType.Declared);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }
    /// <summary>
    /// sets the parameter using the given type
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public Procedure<T> SetParameter(Expression<Func<T, object>> expression, object value)
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T>(tableName, expression, value, ExpressionUsedType.Parameter);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    public Procedure<T> SetParameter(Expression<Func<T, object>> expression, StoreValue value)
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T>(tableName, expression, value, ExpressionUsedType.Parameter);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    /// <summary>
    /// Sets the given value  from on type with a properties value 
    /// </summary>
    public Procedure<T> Set<T2>(Expression<Func<T, object>> expression, Expression<Func<T2, object>> expression2) where T2 : class
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T, T2>(tableName, expression, expression2, ExpressionUsedType.Declared);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    /// <summary>
    ///  Sets the given value  from one type with a properties value and concatennates an extra string(custom string) after the assignment
    /// </summary>
    public Procedure<T> Set<T2>(Expression<Func<T, object>> expression, Expression<Func<T2, object>> expression2, StoreValue value) where T2 : class
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T, T2>(tableName, expression, expression2, value, ExpressionUsedType.Declared);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    /// <summary>
    /// sets the parameter inside the stored procedure
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="expression2"></param>
    /// <typeparam name="T2"></typeparam>
    public Procedure<T> SetParameter<T2>(Expression<Func<T, object>> expression, Expression<Func<T2, object>> expression2) where T2 : class
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T, T2>(tableName, expression, expression2, ExpressionUsedType.Parameter);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    public Procedure<T> SetParameter<T2>(Expression<Func<T, object>> expression, Expression<Func<T2, object>> expression2, StoreValue value) where T2 : class
    {
        if (ExecuteStore.IsExecuted)
        {
            string assignmentString = Assignment.Set<T, T2>(tableName, expression, expression2, value, ExpressionUsedType.Parameter);
            _writer.WriteLine(assignmentString);
        }
        return this;
    }

    /// <summary>
    /// sets the values from a query results 
    /// </summary>
    public Procedure<T> SetFromQuery(Expression<Func<T, bool>> expression, params string[] excludeProperties)
    {
        if (ExecuteStore.IsExecuted)
        {
            // Uses the declared variables cached at construction. The parameter variant below
            // builds its parameter names on each call instead.
            string query = Assignment.SetFromQuery<T>(tableName, expression, dataInfos, ExpressionUsedType.Declared, excludeProperties);
            _writer.WriteLine(query);
        }

        return this;
    }

    /// <summary>
    /// sets parameters from a query results 
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="excludeProperties"></param>
    public Procedure<T> SetParametersFromQuery(Expression<Func<T, bool>> expression, params string[] excludeProperties)
    {
        if (ExecuteStore.IsExecuted)
        {
        var _dataInfos = Helper.GetDataInfo<T>(tableName,ExpressionUsedType.Parameter);

            string query = Assignment.SetFromQuery<T>(tableName, expression, _dataInfos, ExpressionUsedType.Parameter, excludeProperties);
            _writer.WriteLine(query);
        }

        return this;
    }

    /// <summary>
    /// sets the values inside the stored procedure [it use the type as parameter]
    /// the swap is from the declared(@table_name) to backed type as parameter(@___table_name)
    /// </summary>
    public Procedure<T> SwapToParameter(params string[] excludeProperties)
    {
        // Direction goes by the usage type passed to SwapData: Parameter copies declared values
        // into the parameter variables, Declared does the reverse.
        if (ExecuteStore.IsExecuted)
        {
            string swapString = Assignment.SwapData<T>(tableName, ExpressionUsedType.Parameter, excludeProperties);
            _writer.WriteLine(swapString);
        }
        return this;
    }

    /// <summary>
    /// sets the values inside the stored procedure [it use the type as parameter]
    /// the swap is from the declared(@table_name) to backed type as parameter(@___table_name)
    /// </summary>
    public Procedure<T> SwapToParameter(Type alterValuesType)
    {
        if (ExecuteStore.IsExecuted)
        {
            // Excluded properties come from the given type, so only columns not listed by it are
            // copied.
            string swapString = Assignment.SwapData<T>(tableName, ExpressionUsedType.Parameter, ExcludeProperty.GetFromType(alterValuesType));
            _writer.WriteLine(swapString);
        }
        return this;
    }

    /// <summary>
    /// sets the values inside the stored procedure [it use the declared variable]
    /// the swap is from  backed type as parameter(@___table_name) to  the declared(@table_name)
    /// </summary>
    public Procedure<T> SwapToDeclared(params string[] excludeProperties)
    {
        if (ExecuteStore.IsExecuted)
        {
            string swapString = Assignment.SwapData<T>(tableName, ExpressionUsedType.Declared, excludeProperties);
            _writer.WriteLine(swapString);
        }
        return this;
    }

    /// <summary>
    /// sets the values inside the stored procedure [it use the declared variable]
    /// the swap is from  backed type as parameter(@___table_name) to  the declared(@table_name)
    /// </summary>
    public Procedure<T> SwapToDeclared(Type alterValuesType)
    {
        if (ExecuteStore.IsExecuted)
        {
            string swapString = Assignment.SwapData<T>(tableName, ExpressionUsedType.Declared, ExcludeProperty.GetFromType(alterValuesType));
            _writer.WriteLine(swapString);
        }
        return this;
    }
    /// <summary>
    /// makes the statement for the inside if
    /// (it use declared @(table_name)
    /// </summary>
    public Procedure<T> If(Expression<Func<T, bool>> expression)
    {
        if (ExecuteStore.IsExecuted)
        {

            // Declared-variable conditions require a prior Declare() in this procedure or in the
            // one around its Then block; otherwise DatabaseException is thrown before anything is written.
            // The parameter variants skip this check.
            if(!isDeclared) throw new DatabaseException("the variable must be declared before using condition keyword");
            string ifString = Conditions.IF(tableName, expression, ExpressionUsedType.Declared);
            _writer.WriteLine(ifString);
        }
        return this;
    }
    public Procedure<T> IfParameter(Expression<Func<T, bool>> expression)
    {
        if (ExecuteStore.IsExecuted)
        {
            string ifString = Conditions.IF(tableName, expression, ExpressionUsedType.Parameter);
            _writer.WriteLine(ifString);
        }
        return this;
    }

    /// <summary>
    /// makes the statement for the inside else if
    /// (it use declared @(table_name)
    /// </summary>
    public Procedure<T> ElseIf(Expression<Func<T, bool>> expression)
    {
        if (ExecuteStore.IsExecuted)
        {
            if(!isDeclared) throw new DatabaseException("the variable must be declared before using condition keyword");
            string ifString = Conditions.ElseIf(tableName, expression, ExpressionUsedType.Declared);
            _writer.WriteLine(ifString);
        }
        return this;
    }

    /// <summary>
    /// makes the statement for the inside else if
    /// (it use declared @___(table_name)
    /// </summary>
    public Procedure<T> ElseIfParameter(Expression<Func<T, bool>> expression)
    {
        if (ExecuteStore.IsExecuted)
        {
            string ifString = Conditions.ElseIf(tableName, expression, ExpressionUsedType.Parameter);
            _writer.WriteLine(ifString);
        }
        return this;
    }

    /// <summary>
    /// the else statement
    /// </summary>
    public Procedure<T> Else()
    {
        if (ExecuteStore.IsExecuted)
        {
            string ifString = Conditions.Else();
            _writer.WriteLine(ifString);
        }
        return this;
    }

    /// <summary>
    /// used the continue statement for loops
    /// </summary>
    public Procedure<T> Continue()
    {
        if (ExecuteStore.IsExecuted)
        {
            string loopString = Loop.Continue();
            _writer.WriteLine(loopString);
        }
        return this;
    }

    /// <summary>
    /// used the break statment for a loop
    /// </summary>
    public Procedure<T> Break()
    {
        if (ExecuteStore.IsExecuted)
        {
            string loopString = Loop.Break();
            _writer.WriteLine(loopString);
        }
        return this;

    }

    /// <summary>
    /// raises an error according to the message
    /// </summary>
    /// <param name="message"></param>
    public Procedure<T> Throw(string message)
    {
        if (ExecuteStore.IsExecuted)
        {
            string errorString = ErrorFunction.Error(message);
            _writer.WriteLine(errorString);
        }
        return this;
    }

    public Procedure<T> Throw(string formattedmessage,params string[] args)
    {
        if (ExecuteStore.IsExecuted)
        {
            string errorString = ErrorFunction.Error(formattedmessage,args);
            _writer.WriteLine(errorString);
        }
        return this;
    }


    /// <summary>
    /// inserts a raw query 
    /// </summary>
    public Procedure<T> Query(string query)
    {
        if (ExecuteStore.IsExecuted)
        {
            _writer.WriteLine(query);
        }
        return this;
    }

    /// <summary>
    /// used for grouping the statements together 
    /// BEGIN
    /// END
    /// </summary>
    /// <param name="action"></param>
    public Procedure<T> Then(Action<Procedure<T>> action)
    {
        
        // The block body is built in a separate writer and copied out as one piece after END, so a
        // throw inside the action leaves the outer output untouched. The nested procedure takes
        // this one's declaration state, so If inside it uses the variables declared outside.
        if (ExecuteStore.IsExecuted)
        {
            using (StringWriter writer = new StringWriter())
            {
                writer.WriteLine(value: " -- Then Expression");
                writer.WriteLine(value: " BEGIN");
                action(new Procedure<T>(writer,isDeclared));
                writer.WriteLine(" END");
                writer.Flush();
                _writer.WriteLine(writer.ToString());
            }
        }
    
        return this;
    }

    /// <summary>
    /// as stored procedure is void the Returns emulate e return 
    /// like selecting what you want
    /// </summary>
    public Procedure<T> Returns(params string[] parameters)
    {
        // Wraps the return parameters in "RETURN (...)" across several lines.
        if (ExecuteStore.IsExecuted)
        {
            using (StringWriter writer = new StringWriter())
            {
                writer.WriteLine(" -- RETURN ");
                writer.WriteLine(" RETURN  (");
                writer.WriteLine(FunctionHelper.getReturnParameters(parameters)); // gets the return paramters
                writer.WriteLine(");");
                writer.Flush();
                _writer.WriteLine(writer.ToString());
            }
        }
        return this;
    }
    /// <summary>
    /// starts the while loop process while the condition is meet
    /// </summary>
    public Procedure<T> While(Expression<Func<T, bool>> expression)
    {
        
        if (ExecuteStore.IsExecuted)
        {
            
            _writer.WriteLine(Loop.While<T>(tableName,expression,ExpressionUsedType.Declared));
        }
        return this;

    }

    /// <summary>
    /// starts the while loop process while the condition is meet but for a store as parmeter
    /// </summary>
    public Procedure<T> WhileParameter(Expression<Func<T, bool>> expression,Action<Procedure<T>> action)
    {
        
        // The action writes the loop body as a BEGIN ... END block after the WHILE header.
        if (ExecuteStore.IsExecuted)
        {
            
            _writer.WriteLine(Loop.While<T>(tableName,expression,ExpressionUsedType.Parameter));
            Then(action);
        }
        return this;

    }

}
