// Stand-in for SQL Server for local runs and tests, not a database server.
// Listens on 127.0.0.1, speaks enough TDS 7.x for SqlClient and EF Core, and executes every statement in SQLite.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Stubs.SqlServer;

/// <summary>A SQL Server stand-in: one SQLite database per catalog name (in memory, or files in a folder).</summary>
public sealed class SqlServerStandIn : IDisposable
{
    readonly TcpListener listener;
    readonly string folder;
    readonly ConcurrentDictionary<string, Db> dbs = new(StringComparer.OrdinalIgnoreCase);
    readonly CancellationTokenSource stop = new();
    int nextSpid = 50;

    public int Port { get; }

    SqlServerStandIn(int port, string folder)
    {
        this.folder = folder;
        if (folder != null) Directory.CreateDirectory(folder);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptLoop();
    }

    /// <summary>Starts listening on 127.0.0.1:<paramref name="port"/> (0 = a free port). With a folder, databases are files NAME.db there.</summary>
    public static SqlServerStandIn Start(int port = 0, string folder = null) => new(port, folder);

    public string ConnectionString(string database) =>
        $"Server=127.0.0.1,{Port};Database={database};User Id=sa;Password=x;Encrypt=False;TrustServerCertificate=True";

    async Task AcceptLoop()
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(stop.Token); } catch { return; }
            client.NoDelay = true;
            var session = new Session(this, client, Interlocked.Increment(ref nextSpid));
            new Thread(session.Run) { IsBackground = true, Name = "tds-session" }.Start();
        }
    }

    internal Db GetDb(string name) => dbs.GetOrAdd(string.IsNullOrEmpty(name) ? "master" : name, n => new Db(n, folder));
    internal ICollection<string> DbNames => dbs.Keys;
    internal void DropDb(string name) { if (dbs.TryRemove(name, out var db)) { db.Dispose(); if (folder != null) File.Delete(Path.Combine(folder, name + ".db")); } }

    public void Dispose()
    {
        stop.Cancel();
        listener.Stop();
        foreach (var db in dbs.Values) db.Dispose();
    }
}

/// <summary>A thrown SQL Server error (number, class, message) sent back as an ERROR token.</summary>
sealed class SqlError(int number, string message, byte cls = 16) : Exception(message)
{
    public int Number = number; public byte Class = cls;

    public static SqlError FromSqlite(string msg)
    {
        string After(string p) => msg[(msg.IndexOf(p, StringComparison.Ordinal) + p.Length)..].Trim();
        if (msg.Contains("UNIQUE constraint failed"))
        {
            var tc = After("UNIQUE constraint failed:").Split(',')[0].Split('.');
            // Both unique constraints and unique indexes report error 2627 with a constraint name
            // built from the table name, whereas SQL Server reports 2601 for a unique index and
            // names the real constraint or index.
            return new(2627, $"Violation of UNIQUE KEY constraint 'UQ_{tc[0]}'. Cannot insert duplicate key in object 'dbo.{tc[0]}'. ({msg})", 14);
        }
        if (msg.Contains("no such table:")) return new(208, $"Invalid object name '{After("no such table:").Replace("main.", "")}'.");
        if (msg.Contains("no such column:")) return new(207, $"Invalid column name '{After("no such column:")}'.");
        if (msg.Contains("NOT NULL constraint failed:"))
        {
            var tc = After("NOT NULL constraint failed:").Split('.');
            return new(515, $"Cannot insert the value NULL into column '{tc[^1]}', table '{tc[0]}'; column does not allow nulls.");
        }
        if (msg.Contains("FOREIGN KEY constraint failed") || msg.Contains("CHECK constraint failed")) return new(547, $"The statement conflicted with a constraint. ({msg})");
        if (msg.Contains("already exists")) return new(2714, $"There is already an object named '{msg.Split(' ').Skip(1).FirstOrDefault()}' in the database. ({msg})");
        if (msg.Contains("syntax error") || msg.Contains("incomplete input")) return new(102, $"Incorrect syntax: {msg}", 15);
        if (msg.Contains("no such function:")) return new(195, $"'{After("no such function:")}' is not a recognized built-in function name.", 15);
        // Any other SQLite error is sent as user error 50000 carrying SQLite's own text, not a SQL
        // Server error number.
        return new(50000, msg);
    }
}

/// <summary>One catalog: a SQLite connection plus a lock serializing sessions (held for a session's whole transaction).</summary>
sealed class Db : IDisposable
{
    public readonly string Name;
    public readonly SqliteConnection Conn;
    public readonly SemaphoreSlim Lock = new(1, 1);
    readonly Dictionary<string, string> declCache = new(StringComparer.OrdinalIgnoreCase);

    public Db(string name, string folder)
    {
        Name = name;
        // Without a folder each catalog lives only in this process's memory, so its data is gone
        // once the catalog is dropped or the server object is disposed.
        Conn = new SqliteConnection(folder == null ? "Data Source=:memory:" : $"Data Source={Path.Combine(folder, name + ".db")}");
        Conn.Open();
        string Now(DateTime d) => d.ToString(Values.DateFormat, CultureInfo.InvariantCulture);
        Conn.CreateFunction("newid", () => Guid.NewGuid().ToString());
        // NEWSEQUENTIALID gives a random GUID here, so successive values are not ordered as they
        // are in SQL Server.
        Conn.CreateFunction("newsequentialid", () => Guid.NewGuid().ToString());
        // These date functions return formatted text, not a datetime value as in SQL Server.
        foreach (var f in new[] { "getdate", "sysdatetime", "current_timestamp_" }) Conn.CreateFunction(f, () => Now(DateTime.Now));
        foreach (var f in new[] { "getutcdate", "sysutcdatetime" }) Conn.CreateFunction(f, () => Now(DateTime.UtcNow));
        Conn.CreateFunction("sysdatetimeoffset", () => DateTimeOffset.Now.ToString(Values.DateFormat + "zzz", CultureInfo.InvariantCulture));
        Conn.CreateFunction("len", (string s) => s == null ? (long?)null : s.TrimEnd(' ').Length);
        Conn.CreateFunction("isnull", (object a, object b) => a ?? b);
        Exec("PRAGMA foreign_keys = ON;" +
             "CREATE TABLE IF NOT EXISTS __standin_objects (name TEXT PRIMARY KEY COLLATE NOCASE, type TEXT, definition TEXT);" +
             "CREATE TABLE IF NOT EXISTS __standin_identity (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT, PRIMARY KEY (tbl, col));");
    }

    public void Exec(string sql, params (string, object)[] args)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    public object Scalar(string sql, params (string, object)[] args)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        return cmd.ExecuteScalar();
    }

    /// <summary>Declared SQL Server type of table.column (identity columns keep their INT/BIGINT type).</summary>
    public string DeclType(string table, string col)
    {
        var key = table + "." + col;
        if (declCache.TryGetValue(key, out var t)) return t;
        t = Scalar("SELECT type FROM __standin_identity WHERE tbl = $t AND col = $c", ("$t", table), ("$c", col)) as string
            ?? Scalar("SELECT type FROM pragma_table_info($t) WHERE name = $c COLLATE NOCASE", ("$t", table), ("$c", col)) as string;
        return declCache[key] = t;
    }

    public void SchemaChanged() => declCache.Clear();
    public void Dispose() { Conn.Dispose(); Lock.Dispose(); }
}

/// <summary>One client connection: login, then batches, RPCs, transaction-manager requests and attentions.</summary>
sealed class Session(SqlServerStandIn server, TcpClient client, int spid)
{
    const string ServerName = "standin";
    readonly TdsStream io = new(client.GetStream());
    readonly TokenWriter w = new();
    Db db; string loginDb; bool holdsLock, nocount; int tranCount; long tranId;

    public void Run()
    {
        try
        {
            while (true)
            {
                var msg = io.Read();
                if (msg == null) break;
                var (type, status, data) = msg.Value;
                if (Environment.GetEnvironmentVariable("STANDIN_TRACE") == "1") Console.Error.WriteLine($"[standin {spid}] <- type {type} status {status} len {data.Length}");
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(data); break;
                    case 0x06: w.Done(TokenWriter.DONE, TokenWriter.Attn, 0, 0); break;
                    case 0x01: case 0x03: case 0x0E: Request(type, status, data); break;
                    default: w.Message(true, 50000, 16, $"TDS packet type {type} is not supported by the stand-in", ServerName); w.Done(TokenWriter.DONE, TokenWriter.Error, 0, 0); break;
                }
                io.Write(4, w.ToArray());
                w.Clear();
                if (pendingPacketSize > 0) { io.PacketSize = pendingPacketSize; pendingPacketSize = 0; }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("stand-in session error: " + e); }
        finally
        {
            try { if (tranCount > 0) { Acquire(); RollbackAll(); } } catch { }
            Release();
            client.Dispose();
        }
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS (off), terminator
        byte[][] opts = [[16, 0, 0x03, 0xE8, 0, 0], [2], [0], [], [0]];
        int off = opts.Length * 5 + 1;
        var head = new List<byte>(); var body = new List<byte>();
        for (int i = 0; i < opts.Length; i++)
        {
            head.Add((byte)i); head.Add((byte)(off >> 8)); head.Add((byte)off); head.Add(0); head.Add((byte)opts[i].Length);
            body.AddRange(opts[i]); off += opts[i].Length;
        }
        head.Add(0xFF);
        w.Bytes([.. head, .. body]);
    }

    void Login(byte[] d)
    {
        uint tds = Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(4)), 0x74000004u);
        int packet = (int)BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(8));
        packet = packet is >= 512 and <= 32767 ? packet : 4096;
        int ib = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(68)), cch = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(70));
        // Any login name and password are accepted, and a catalog that does not exist yet is
        // created on demand; SQL Server checks credentials and fails the login when the requested
        // database is missing.
        loginDb = cch > 0 ? Encoding.Unicode.GetString(d, ib, cch * 2) : "master";
        db = server.GetDb(loginDb);
        w.EnvChange(1, loginDb, "master");
        w.EnvCollation();
        w.EnvChange(2, "us_english", "");
        w.LoginAck(tds);
        w.EnvChange(4, packet.ToString(), packet.ToString());
        w.Done(TokenWriter.DONE, 0, 0, 0);
        pendingPacketSize = packet;
    }

    int pendingPacketSize;

    void Acquire()
    {
        if (holdsLock) return;
        // One semaphore per catalog serializes every session for the whole of its transaction, and
        // waiting gives up after 30 seconds with error 1222; SQL Server locks rows or pages and by
        // default waits without limit.
        if (!db.Lock.Wait(TimeSpan.FromSeconds(30))) throw new SqlError(1222, "Lock request time out period exceeded.");
        holdsLock = true;
    }

    void Release() { if (holdsLock) { holdsLock = false; try { db.Lock.Release(); } catch (ObjectDisposedException) { } } }

    void Request(byte type, byte status, byte[] data)
    {
        bool rpc = type == 0x03;
        try { Acquire(); }
        catch (SqlError e) { Error(e, rpc ? TokenWriter.DONEPROC : TokenWriter.DONE, false); return; }
        try
        {
            if ((status & 0x18) != 0) ResetConnection();
            if (type == 0x01)
            {
                var r = new PayloadReader(data); r.SkipAllHeaders();
                Batch(r.Rest(), null, false, true);
            }
            else if (type == 0x03) Rpc(data);
            else TransactionManager(data);
        }
        finally { if (tranCount == 0) Release(); }
    }

    void ResetConnection()
    {
        if (tranCount > 0) RollbackAll(false);
        nocount = false;
        if (!db.Name.Equals(loginDb, StringComparison.OrdinalIgnoreCase)) UseDb(loginDb);
        w.EnvChangeBytes(18, [], []);
    }

    void Error(SqlError e, byte doneToken, bool more)
    {
        w.Message(true, e.Number, e.Class, e.Message, ServerName);
        w.Done(doneToken, (ushort)(TokenWriter.Error | (more ? TokenWriter.More : 0)), 0, 0);
    }

    // ------------------------------------------------------------ RPC and transactions

    void Rpc(byte[] data)
    {
        var r = new PayloadReader(data); r.SkipAllHeaders();
        while (!r.End)
        {
            int nameLen = r.U16(); string proc = nameLen == 0xFFFF ? null : r.Chars(nameLen);
            int procId = nameLen == 0xFFFF ? r.U16() : 0;
            r.U16();
            var args = new List<(string Name, object Value)>();
            try
            {
                while (!r.End && data[r.Pos] is not (0x80 or 0xFF)) { var n = r.BVarChar(); r.U8(); args.Add((n, r.TypedValue())); }
            }
            catch (NotSupportedException e) { Error(new SqlError(8016, e.Message), TokenWriter.DONEPROC, false); return; }
            if (!r.End) r.Pos++;
            bool last = r.End;
            proc = proc?.Split('.')[^1].Trim('[', ']').ToLowerInvariant();
            if (procId == 10 || proc == "sp_executesql")
            {
                var prms = args.Skip(2).ToDictionary(a => a.Name, a => Values.ToSqlite(a.Value), StringComparer.OrdinalIgnoreCase);
                Batch(args.Count > 0 ? args[0].Value as string ?? "" : "", prms, true, last);
            }
            else if (proc == "sp_reset_connection") { ResetConnection(); w.Done(TokenWriter.DONEPROC, last ? (ushort)0 : TokenWriter.More, 0, 0); }
            else Error(NoProcs(proc ?? $"procedure id {procId}"), TokenWriter.DONEPROC, !last);
        }
    }

    static SqlError NoProcs(string name) => new(2812, $"Could not run stored procedure '{name}': stored procedures are not supported by the SQL Server stand-in.");

    void TransactionManager(byte[] data)
    {
        var r = new PayloadReader(data); r.SkipAllHeaders();
        int req = r.U16();
        try
        {
            switch (req)
            {
                case 5: r.U8(); r.BVarChar(); Begin(); break;
                case 7: case 8:
                    {
                        string name = r.End ? "" : r.BVarChar(); int flags = r.End ? 0 : r.U8();
                        if (req == 7) Commit(true);
                        else if (name.Length > 0 && tranCount > 0) db.Exec($"ROLLBACK TO \"{name}\"");
                        else RollbackAll();
                        if ((flags & 1) != 0) Begin();
                        break;
                    }
                case 9: db.Exec($"SAVEPOINT \"{r.BVarChar()}\""); break;
                // Only begin, commit, rollback and save-point requests are handled; every other
                // transaction-manager request fails here.
                default: throw new SqlError(8525, "Distributed transactions are not supported by the SQL Server stand-in.");
            }
            w.Done(TokenWriter.DONE, 0, 0, 0);
        }
        catch (SqlError e) { Error(e, TokenWriter.DONE, false); }
        catch (SqliteException e) { Error(SqlError.FromSqlite(e.Message), TokenWriter.DONE, false); }
    }

    byte[] Descriptor => BitConverter.GetBytes(tranId);

    void Begin()
    {
        if (tranCount++ > 0) return;
        db.Exec("BEGIN");
        tranId = Random.Shared.NextInt64(1, long.MaxValue);
        w.EnvChangeBytes(8, Descriptor, []);
    }

    void Commit(bool all)
    {
        if (tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (!all && --tranCount > 0) return;
        tranCount = 0;
        if (raw.sqlite3_get_autocommit(db.Conn.Handle) == 0) db.Exec("COMMIT");
        w.EnvChangeBytes(9, [], Descriptor);
    }

    void RollbackAll(bool notify = true)
    {
        if (tranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        if (raw.sqlite3_get_autocommit(db.Conn.Handle) == 0) db.Exec("ROLLBACK");
        if (notify) w.EnvChangeBytes(10, [], Descriptor);
    }

    void UseDb(string name)
    {
        if (tranCount > 0) throw new SqlError(226, "USE is not allowed within a transaction in the stand-in.");
        var old = db.Name;
        Release(); db = server.GetDb(name); Acquire();
        w.EnvChange(1, db.Name, old);
    }

    // ------------------------------------------------------------ batches

    Dictionary<string, object> prms;
    bool inRpc;

    void Batch(string sql, Dictionary<string, object> parameters, bool rpc, bool last)
    {
        prms = parameters ?? new(StringComparer.OrdinalIgnoreCase); inRpc = rpc;
        bool failed = false;
        try
        {
            foreach (var s in SqlRewriter.Parse(SqlRewriter.Tokenize(sql))) Exec(s);
        }
        catch (SqlError e) { Error(e, rpc ? TokenWriter.DONEINPROC : TokenWriter.DONE, true); failed = true; }
        catch (SqliteException e) { Error(SqlError.FromSqlite(e.Message), rpc ? TokenWriter.DONEINPROC : TokenWriter.DONE, true); failed = true; }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException or NotSupportedException)
        { Error(new SqlError(245, "Conversion failed: " + e.Message), rpc ? TokenWriter.DONEINPROC : TokenWriter.DONE, true); failed = true; }
        ushort st = (ushort)((failed ? TokenWriter.Error : 0) | (last ? 0 : TokenWriter.More));
        if (rpc) { w.ReturnStatus(failed ? -6 : 0); w.Done(TokenWriter.DONEPROC, st, 0, 0); }
        else w.Done(TokenWriter.DONE, st, 0, 0);
    }

    SqlRewriter.Ctx Ctx => new(db.Name, spid, tranCount, server.DbNames);

    void Exec(Stmt s)
    {
        switch (s)
        {
            case BlockStmt b: foreach (var x in b.Body) Exec(x); break;
            case IfStmt i:
                {
                    var cond = SqlRewriter.Rewrite(i.Condition, Ctx);
                    var (_, rows) = Query("SELECT CASE WHEN " + cond.Sql + " THEN 1 ELSE 0 END", null);
                    if (Convert.ToInt64(rows[0][0]) != 0) Exec(i.Then); else if (i.Else != null) Exec(i.Else);
                    break;
                }
            case SimpleStmt x when x.Tokens.Count > 0: Simple(x.Tokens); break;
        }
    }

    void Simple(List<Token> t)
    {
        string W(int i) => i < t.Count ? t[i].Up : "";
        string head = W(0), second = W(1);
        int kw = second == "OR" ? 3 : 1;
        switch (head)
        {
            case "SET":
                if (second == "NOCOUNT") nocount = W(2) == "ON";
                else if (t.Count > 1 && t[1].Kind == Tk.Var) throw new SqlError(50000, "Variables are not supported by the SQL Server stand-in.");
                // SET options other than NOCOUNT have no effect and send no DONE token.
                return;
            case "BEGIN" when second is "TRAN" or "TRANSACTION": Begin(); Done(false, 0); return;
            case "COMMIT": Commit(false); Done(false, 0); return;
            case "ROLLBACK": if (t.Count > 2 && tranCount > 0) db.Exec($"ROLLBACK TO \"{SqlRewriter.Unquote(t[2].Text)}\""); else RollbackAll(); Done(false, 0); return;
            case "SAVE": db.Exec($"SAVEPOINT \"{SqlRewriter.Unquote(t[^1].Text)}\""); return;
            case "USE": UseDb(SqlRewriter.Unquote(t[1].Text)); return;
            // PRINT sends no message to the client, unlike SQL Server, and GRANT and DENY change
            // no permissions; none of them sends a DONE token.
            case "PRINT": case "GRANT": case "DENY": return;
            case "THROW" when t.Count >= 4: throw new SqlError(int.Parse(t[1].Text), t[3].Text.Trim('\'').Replace("''", "'"));
            // RAISERROR always raises at class 16 and ignores the given severity and any format
            // arguments, which SQL Server applies.
            case "RAISERROR" when t.Count >= 3: throw new SqlError(50000, t[2].Text.Trim('\'').Replace("''", "'"));
            case "DECLARE": case "WHILE": case "MERGE": case "RETURN": case "THROW": case "RAISERROR":
                throw new SqlError(50000, $"T-SQL programs ({head}) are not supported by the SQL Server stand-in.");
            case "EXEC": case "EXECUTE": ExecProc(t); return;
            case "TRUNCATE": Run([new(Tk.Word, "DELETE", false), new(Tk.Word, "FROM", true), .. t.Skip(2)]); return;
        }
        // Procedures, functions and triggers are kept only as text: they never run and triggers
        // never fire, unlike SQL Server.
        if ((head is "CREATE" or "ALTER") && W(kw) is "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER") { StoreProgram(t, head == "ALTER" || kw == 3, W(kw)); return; }
        if (head == "DROP" && second is "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER")
        { db.Exec("DELETE FROM __standin_objects WHERE name = $n", ("$n", SqlRewriter.Unquote(t[^1].Text))); Done(false, 0); return; }
        if (second == "DATABASE")
        {
            var name = SqlRewriter.Unquote(t[2].Text);
            if (head == "CREATE") server.GetDb(name);
            else if (head == "DROP") { if (name.Equals(db.Name, StringComparison.OrdinalIgnoreCase)) throw new SqlError(3702, $"Cannot drop database \"{name}\" because it is currently in use."); server.DropDb(name); }
            Done(false, 0); return;
        }
        // Schemas, logins, users and roles are accepted without creating anything.
        if (head is "CREATE" or "ALTER" && second is "SCHEMA" or "LOGIN" or "USER" or "ROLE") { Done(false, 0); return; }
        if (head is "CREATE" or "ALTER" or "DROP") db.SchemaChanged();
        if (head == "CREATE" && second == "TABLE")
        {
            var (tokens, table, idCol, idType) = SqlRewriter.PrepareCreateTable(t);
            Run(tokens);
            if (idCol != null) db.Exec("INSERT OR REPLACE INTO __standin_identity VALUES ($t, $c, $y)", ("$t", table), ("$c", idCol), ("$y", idType));
            return;
        }
        if (head == "DROP" && second == "TABLE")
        {
            Run(t);
            db.Exec("DELETE FROM __standin_identity WHERE tbl = $t", ("$t", SqlRewriter.Unquote(t[^1].Text)));
            return;
        }
        if (head == "ALTER" && second == "TABLE") { AlterTable(t); return; }
        Run(t);
    }

    void StoreProgram(List<Token> t, bool replace, string kind)
    {
        int k = t.FindIndex(x => x.Is(kind));
        int n = k + 1; while (n + 2 < t.Count && t[n + 1].Kind == Tk.Dot) n += 2;
        string name = t[n].Text, type = kind switch { "FUNCTION" => "FN", "TRIGGER" => "TR", _ => "P" };
        if (!replace && db.Scalar("SELECT 1 FROM __standin_objects WHERE name = $n", ("$n", name)) != null)
            throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
        var text = string.Join(" ", t.Select(x => x.Kind == Tk.Quoted ? "[" + x.Text + "]" : x.Text));
        db.Exec("INSERT OR REPLACE INTO __standin_objects VALUES ($n, $t, $d)", ("$n", name), ("$t", type), ("$d", text));
        Done(false, 0);
    }

    void ExecProc(List<Token> t)
    {
        string name = SqlRewriter.Unquote(t.Count > 1 ? t[1].Text : "");
        if (t.Count > 3 && t[2].Kind == Tk.Dot) name = SqlRewriter.Unquote(t[3].Text);
        // Only sp_rename is carried out; every other procedure, including ones stored by CREATE
        // PROCEDURE, fails with error 2812.
        if (!name.Equals("sp_rename", StringComparison.OrdinalIgnoreCase)) throw NoProcs(name);
        var args = t.Where(x => x.Kind == Tk.Str).Select(x => x.Text.Trim('\'')).ToList();
        var from = args[0].Split('.').Select(SqlRewriter.Unquote).Where(p => !p.Equals("dbo", StringComparison.OrdinalIgnoreCase)).ToList();
        if (args.Count > 2 && args[2].Equals("COLUMN", StringComparison.OrdinalIgnoreCase))
        {
            db.Exec($"ALTER TABLE \"{from[0]}\" RENAME COLUMN \"{from[1]}\" TO \"{args[1]}\"");
            db.Exec("UPDATE __standin_identity SET col = $n WHERE tbl = $t AND col = $o", ("$n", args[1]), ("$t", from[0]), ("$o", from[1]));
        }
        else if (args.Count > 2 && args[2].Equals("INDEX", StringComparison.OrdinalIgnoreCase)) { /* index renames are accepted and ignored */ }
        else
        {
            db.Exec($"ALTER TABLE \"{from[0]}\" RENAME TO \"{args[1]}\"");
            db.Exec("UPDATE __standin_identity SET tbl = $n WHERE tbl = $o", ("$n", args[1]), ("$o", from[0]));
        }
        db.SchemaChanged();
        Done(false, 0);
    }

    void AlterTable(List<Token> t)
    {
        int n = 2; while (n + 2 < t.Count && t[n + 1].Kind == Tk.Dot) n += 2;
        var table = t.GetRange(2, n - 1); string action = n + 1 < t.Count ? t[n + 1].Up : "";
        List<Token> Prefix(string verb) => [.. t.Take(2), .. table, .. SqlRewriter.Tokenize(" " + verb)];
        int from = n + 2;
        if (action == "ADD")
        {
            var f = from < t.Count ? t[from] : null;
            // Only a named UNIQUE constraint becomes a unique index; other added constraints, such
            // as primary keys, foreign keys, checks and defaults, are accepted but not enforced.
            if (f != null && (f.Is("CONSTRAINT") || f.Is("PRIMARY") || f.Is("UNIQUE") || f.Is("FOREIGN") || f.Is("CHECK") || f.Is("INDEX") || f.Is("DEFAULT")))
            {
                int u = t.FindIndex(from, x => x.Is("UNIQUE"));
                if (u > 0 && f.Is("CONSTRAINT"))
                {
                    int open = t.FindIndex(u, x => x.Kind == Tk.LParen);
                    Run([.. SqlRewriter.Tokenize("CREATE UNIQUE INDEX"), t[from + 1], new(Tk.Word, "ON", true), .. table, .. t.Skip(open)]);
                }
                else Done(false, 0);
                return;
            }
            foreach (var item in SqlRewriter.SplitCommas(t, from, t.Count))
            {
                var def = SqlRewriter.ColumnDef(item).Def;
                if (!def.Any(x => x.Is("DEFAULT")))
                {
                    // NOT NULL is removed from an added column that has no default, so the column
                    // allows nulls, whereas SQL Server keeps it NOT NULL and rejects the change on
                    // a table that has rows.
                    int nn = def.FindIndex(x => x.Is("NOT")); if (nn > 0 && nn + 1 < def.Count && def[nn + 1].Is("NULL")) def.RemoveRange(nn, 2);
                }
                Run([.. Prefix("ADD COLUMN"), .. def], false);
            }
            Done(false, 0);
            return;
        }
        if (action == "DROP" && from < t.Count && t[from].Is("COLUMN"))
        {
            foreach (var item in SqlRewriter.SplitCommas(t, from + 1, t.Count)) Run([.. Prefix("DROP COLUMN"), .. item], false);
            Done(false, 0);
            return;
        }
        if (action == "DROP" && from < t.Count && t[from].Is("CONSTRAINT"))
        {
            // Dropping a constraint only drops an index of that name, if one exists.
            db.Exec($"DROP INDEX IF EXISTS \"{SqlRewriter.Unquote(t[^1].Text)}\""); Done(false, 0); return;
        }
        if (action == "RENAME") { Run(t); return; }
        Done(false, 0); // ALTER COLUMN, CHECK/NOCHECK CONSTRAINT, SET (...): accepted, schema unchanged
    }

    void Done(bool count, long rows, ushort cmd = 0)
    {
        ushort st = (ushort)(TokenWriter.More | (count && !nocount ? TokenWriter.Count : 0) | (tranCount > 0 ? TokenWriter.InXact : 0));
        w.Done(inRpc ? TokenWriter.DONEINPROC : TokenWriter.DONE, st, cmd, rows);
    }

    /// <summary>Rewrites and runs one statement in SQLite, sending its result set (if any) and a DONE token.</summary>
    void Run(List<Token> t, bool done = true)
    {
        var rw = SqlRewriter.Rewrite(t, Ctx);
        var (cols, rows) = Query(rw.Sql, rw.Hints, rw.NameHints);
        string head = t[0].Up;
        long changes = raw.sqlite3_changes(db.Conn.Handle);
        if (cols.Count > 0)
        {
            w.ColMetadata(cols);
            foreach (var row in rows) w.Row(cols, row);
        }
        if (!done) return;
        if (head is "INSERT" or "UPDATE" or "DELETE") Done(true, changes, (ushort)(head == "INSERT" ? 195 : head == "UPDATE" ? 197 : 196));
        else if (cols.Count > 0) Done(true, rows.Count, 193);
        else Done(false, 0);
    }

    /// <summary>Executes SQLite SQL with the request's parameters; returns typed columns and converted rows.</summary>
    (List<(string Name, ColType Type)> Cols, List<object[]> Rows) Query(string sql, string[] hints, Dictionary<string, string> nameHints = null)
    {
        var h = db.Conn.Handle;
        if (raw.sqlite3_prepare_v2(h, sql, out sqlite3_stmt st) != raw.SQLITE_OK) throw SqlError.FromSqlite(raw.sqlite3_errmsg(h).utf8_to_string());
        using (st)
        {
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
            {
                var name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                if (name == null || !prms.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
                switch (v)
                {
                    case null: raw.sqlite3_bind_null(st, i); break;
                    case long l: raw.sqlite3_bind_int64(st, i, l); break;
                    case double d: raw.sqlite3_bind_double(st, i, d); break;
                    case byte[] b: if (b.Length == 0) raw.sqlite3_bind_zeroblob(st, i, 0); else raw.sqlite3_bind_blob(st, i, b); break;
                    default: raw.sqlite3_bind_text(st, i, v.ToString()); break;
                }
            }
            int n = raw.sqlite3_column_count(st);
            var rawRows = new List<object[]>();
            int rc;
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = raw.sqlite3_column_type(st, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                        _ => null,
                    };
                rawRows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw SqlError.FromSqlite(raw.sqlite3_errmsg(h).utf8_to_string());
            var cols = new List<(string, ColType)>();
            for (int i = 0; i < n; i++)
            {
                ColType ct = null;
                string table = raw.sqlite3_column_table_name(st, i).utf8_to_string(), origin = raw.sqlite3_column_origin_name(st, i).utf8_to_string();
                if (table != null && origin != null) ct = ColType.FromDecl(db.DeclType(table, origin));
                ct ??= ColType.FromDecl(raw.sqlite3_column_decltype(st, i).utf8_to_string());
                var hint = hints != null && i < hints.Length ? hints[i] : null;
                if (ct == null && hint != null)
                    ct = hint.StartsWith('=') ? ColType.FromDecl(db.DeclType(hint[1..hint.IndexOf('.')], hint[(hint.IndexOf('.') + 1)..])) : ColType.FromDecl(hint);
                var name = raw.sqlite3_column_name(st, i).utf8_to_string() ?? "";
                if (ct == null && nameHints != null && nameHints.TryGetValue(name, out var nh)) ct = ColType.FromDecl(nh);
                ct ??= Infer(rawRows.Select(r => r[i]));
                if (ct.Kind == SqlKind.NVarChar && rawRows.Any(r => r[i] is string s && s.Length > 4000)) ct = ct with { Max = true };
                if (ct.Kind == SqlKind.VarBinary && rawRows.Any(r => r[i] is byte[] b && b.Length > 8000)) ct = ct with { Max = true };
                cols.Add((name.Contains('(') || name.Contains(' ') ? "" : name, ct));
            }
            foreach (var row in rawRows)
                for (int i = 0; i < n; i++) row[i] = Values.FromSqlite(row[i], cols[i].Item2.Kind);
            return (cols, rawRows);
        }
    }

    static ColType Infer(IEnumerable<object> values)
    {
        var vs = values.Where(v => v != null).ToList();
        // A column with no declared type or hint whose values are all null, or that returned no
        // rows, is sent as INT.
        if (vs.Count == 0) return new(SqlKind.Int);
        if (vs.Any(v => v is string)) return new(SqlKind.NVarChar);
        if (vs.Any(v => v is byte[])) return new(SqlKind.VarBinary);
        if (vs.Any(v => v is double)) return new(SqlKind.Float);
        return vs.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? new(SqlKind.Int) : new(SqlKind.BigInt);
    }
}
