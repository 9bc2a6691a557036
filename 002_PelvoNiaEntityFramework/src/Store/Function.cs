/*
 * Writes SQL Server function definitions and calls to a shared TextWriter through chained methods
 * that return this. Each Create method builds a whole CREATE OR ALTER FUNCTION statement in its
 * own StringWriter. The caller's action writes the body through a Procedure<T> on that buffer, and
 * the text is copied out only when ExecuteStore.IsExecuted is true. Init writes a helper function
 * taken from PrimitiveFunction. GetScalar declares a variable and assigns a function result to it.
 */
using PelvoNia.EntityFramework.Store.Functions;
using PelvoNia.EntityFramework.Store.Models;

namespace PelvoNia.EntityFramework.Store;

public class Function<T> where T : class
{
    private readonly TextWriter _writer;

    private readonly bool isDeclared = false;

    public Function(TextWriter writer)
    {
        _writer = writer;
    }

    /// <summary>
    /// Writes the text from PrimitiveFunction.ConvertNumberToString_Func with no IsExecuted check.
    /// </summary>
    public Function<T> Init()
    {
        _writer.WriteLine(PrimitiveFunction.ConvertNumberToString_Func());
        return this;
    }

    /// <summary>
    /// The parameter list comes from FunctionHelper.createFunction&lt;T&gt;(), built from T. The
    /// body sits inside RETURN ( ... ) and is wrapped in BEGIN and END, as a scalar function needs.
    /// When IsExecuted is false, nothing is written and the action never runs.
    /// </summary>
    public Function<T> CreateScalar(Action<Procedure<T>> action, string functionName, Type returnType)
    {
        if (ExecuteStore.IsExecuted)
        {
            using StringWriter stringWriter = new();
            stringWriter.WriteLine(" -- Create Scalar Function");
            var (_, combine) = FunctionHelper.createFunction<T>();
            stringWriter.WriteLine($"CREATE OR ALTER FUNCTION dbo.{functionName} ({combine})");
            stringWriter.WriteLine("RETURNS  " + Helpers.DbTypeHelper.GetDbTypeString(returnType));
            stringWriter.WriteLine(" AS");
            stringWriter.WriteLine(" BEGIN");
            stringWriter.WriteLine(" RETURN (");
            action.Invoke(new Procedure<T>(stringWriter, false));
            stringWriter.WriteLine(");");
            stringWriter.WriteLine(" END;");
            stringWriter.Flush();
            _writer.WriteLine(stringWriter.ToString());
        }

        return this;
    }

    /// <summary>
    /// Inline table function: RETURNS TABLE followed by RETURN ( ... ), with no BEGIN or END block.
    /// </summary>
    public Function<T> CreateTable(Action<Procedure<T>> action, string functionName, Type returnType)
    {
        if (ExecuteStore.IsExecuted)
        {
            using StringWriter stringWriter = new();
            stringWriter.WriteLine(" -- Create Scalar Function");
            var (_, combine) = FunctionHelper.createFunction<T>();
            stringWriter.WriteLine($"CREATE OR ALTER FUNCTION dbo.{functionName} ({combine})");
            stringWriter.WriteLine("RETURNS  TABLE");
            stringWriter.WriteLine(" AS");
            stringWriter.WriteLine(" RETURN (");
            action.Invoke(new Procedure<T>(stringWriter, false));
            stringWriter.WriteLine(");");
            stringWriter.Flush();
            _writer.WriteLine(stringWriter.ToString());
        }

        return this;
    }

    /// <summary>
    /// Same as the first scalar overload, except the parameter list comes from createFunction with
    /// functionName and functionObject instead of from T.
    /// </summary>
    public Function<T> CreateScalar(Action<Procedure<T>> action, string functionName, object functionObject, Type returnType)
    {
        if (ExecuteStore.IsExecuted)
        {
            using StringWriter stringWriter = new();
            stringWriter.WriteLine(" -- Create Scalar Function");
            var (_, combine) = FunctionHelper.createFunction(functionName, functionObject);
            stringWriter.WriteLine($"CREATE OR ALTER FUNCTION dbo.{functionName} ({combine})");
            stringWriter.WriteLine("RETURNS  " + Helpers.DbTypeHelper.GetDbTypeString(returnType));
            stringWriter.WriteLine(" AS");
            stringWriter.WriteLine(" BEGIN");
            stringWriter.WriteLine(" RETURN (");
            action.Invoke(new Procedure<T>(stringWriter, false));
            stringWriter.WriteLine(" );");
            stringWriter.WriteLine(" END;");
            stringWriter.Flush();
            _writer.WriteLine(stringWriter.ToString());
        }

        return this;
    }

    /// <summary>
    /// Table counterpart of the overload above: parameters come from functionObject, and the body
    /// is again a bare RETURN ( ... ).
    /// </summary>
    public Function<T> CreateTable(Action<Procedure<T>> action, string functionName, object functionObject, Type returnType)
    {
        if (ExecuteStore.IsExecuted)
        {
            using StringWriter stringWriter = new();
            stringWriter.WriteLine(" -- Create Scalar Function");
            var (_, combine) = FunctionHelper.createFunction(functionName, functionObject);
            stringWriter.WriteLine($"CREATE OR ALTER FUNCTION dbo.{functionName} ({combine})");
            stringWriter.WriteLine("RETURNS  TABLE");
            stringWriter.WriteLine(" AS");
            stringWriter.WriteLine(" RETURN (");
            action.Invoke(new Procedure<T>(stringWriter, false));
            stringWriter.WriteLine(" );");
            stringWriter.Flush();
            _writer.WriteLine(stringWriter.ToString());
        }

        return this;
    }

    public string GetScalar(string functionName, string declareName, Type returnType, params string[] parameters)
    {
        _writer.WriteLine(Declaration.DeclareString(new DataInfo()
        {
            Name = declareName,
            Type = Helpers.DbTypeHelper.GetDbTypeString(returnType)
        }));
        _writer.WriteLine($"SET  @{declareName}=dbo.{functionName}({FunctionHelper.getReturnParameters(parameters)});");
        return $"@{declareName}";
    }
}
