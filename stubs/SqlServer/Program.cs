// Stand-in for SQL Server for local runs and tests, not a database server.
// Usage: dotnet run --project stubs/SqlServer -- [port=1433] [folder for NAME.db files; default: in memory]
namespace Stubs.SqlServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 1433;
        string folder = args.Length > 1 ? args[1] : null;
        using var server = SqlServerStandIn.Start(port, folder);
        Console.WriteLine($"SQL Server stand-in (SQLite) listening on 127.0.0.1:{server.Port}" + (folder != null ? $", databases in {folder}" : ", databases in memory"));
        Console.WriteLine("Connection string: " + server.ConnectionString("MyDb"));
        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.Wait();
    }
}
