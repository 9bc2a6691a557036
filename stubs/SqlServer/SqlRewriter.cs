// Stand-in for SQL Server for local runs and tests, not a database server.
// Splits a T-SQL batch into statements and rewrites the T-SQL this project and EF Core send into SQLite SQL.
using System.Text;

namespace Stubs.SqlServer;

/// <summary>
/// Tokenizes a T-SQL batch, then Parse groups the tokens into plain, IF/ELSE and BEGIN...END
/// statements, and Rewrite turns one plain statement into SQLite text with column type hints.
/// PrepareCreateTable and ColumnDef rewrite CREATE TABLE column lists. Rewriting edits a copy of
/// the token list and puts finished SQLite text into single Op tokens. Quoted names are rendered
/// with double quotes. Many T-SQL functions, catalog views and clauses get fixed values here or are
/// dropped, as noted where they differ from SQL Server.
/// </summary>
public enum Tk { Word, Quoted, Str, Num, Var, Op, LParen, RParen, Comma, Semi, Dot }

public sealed record Token(Tk Kind, string Text, bool Space)
{
    public string Up => Text.ToUpperInvariant();
    public bool Is(string word) => (Kind == Tk.Word) && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool IsName => Kind is Tk.Word or Tk.Quoted;
    public override string ToString() => Text;
}

public abstract record Stmt;
public sealed record SimpleStmt(List<Token> Tokens) : Stmt;
public sealed record IfStmt(List<Token> Condition, Stmt Then, Stmt Else) : Stmt;
public sealed record BlockStmt(List<Stmt> Body) : Stmt;

/// <summary>A rewritten statement: SQLite text plus per-column type hints (declared type, or "=table.column" to look up).</summary>
public sealed record Rewritten(string Sql, string[] Hints, Dictionary<string, string> NameHints);

public static class SqlRewriter
{
    public static List<Token> Tokenize(string sql)
    {
        var list = new List<Token>(); int i = 0, n = sql.Length; bool space = false;
        while (i < n)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; space = true; continue; }
            if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; space = true; continue; }
            if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; space = true; continue; }
            int s = i; Tk kind;
            if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; c = '\''; s = i; }
            if (c == '\'')
            {
                var sb = new StringBuilder("'"); i++;
                while (i < n) { if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') { sb.Append("''"); i += 2; continue; } i++; break; } sb.Append(sql[i++]); }
                list.Add(new(Tk.Str, sb.Append('\'').ToString(), space)); space = false; continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                while (i < n) { if (sql[i] == close) { if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; } sb.Append(sql[i++]); }
                list.Add(new(Tk.Quoted, sb.ToString(), space)); space = false; continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                i++; while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] is '_' or '@' or '#' or '$')) i++;
                kind = c == '@' ? Tk.Var : Tk.Word;
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                i++; while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.' || ((sql[i] is '+' or '-') && (sql[i - 1] is 'e' or 'E')))) i++;
                kind = Tk.Num;
            }
            else
            {
                i++;
                kind = c switch { '(' => Tk.LParen, ')' => Tk.RParen, ',' => Tk.Comma, ';' => Tk.Semi, '.' => Tk.Dot, _ => Tk.Op };
                if (kind == Tk.Op && i < n && "=<>!|".Contains(sql[i]) && "<>!=|".Contains(c)) i++;
            }
            list.Add(new(kind, sql[s..i], space)); space = false;
        }
        return list;
    }

    static readonly HashSet<string> StartWords = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "DECLARE", "EXEC", "EXECUTE", "IF", "BEGIN", "COMMIT",
      "ROLLBACK", "PRINT", "SET", "MERGE", "TRUNCATE", "WHILE", "RETURN", "USE", "RAISERROR", "THROW", "SAVE", "GRANT" };

    /// <summary>Splits a batch into statements, with IF/ELSE and BEGIN...END structure.</summary>
    public static List<Stmt> Parse(List<Token> t)
    {
        int pos = 0; var list = new List<Stmt>();
        while (pos < t.Count)
        {
            if (t[pos].Kind == Tk.Semi || t[pos].Is("GO")) { pos++; continue; }
            if (t[pos].Is("END") || t[pos].Is("ELSE")) { pos++; continue; }
            list.Add(ParseStmt(t, ref pos));
        }
        return list;
    }

    static Stmt ParseStmt(List<Token> t, ref int pos)
    {
        while (pos < t.Count && t[pos].Kind == Tk.Semi) pos++;
        if (pos >= t.Count) return new BlockStmt([]);
        var first = t[pos];
        if (first.Is("IF"))
        {
            int start = ++pos, depth = 0;
            while (pos < t.Count)
            {
                if (t[pos].Kind == Tk.LParen) depth++; else if (t[pos].Kind == Tk.RParen) depth--;
                else if (depth == 0 && t[pos].Kind == Tk.Word && StartWords.Contains(t[pos].Text) && pos > start) break;
                pos++;
            }
            var cond = t.GetRange(start, pos - start);
            var then = ParseStmt(t, ref pos);
            while (pos < t.Count && t[pos].Kind == Tk.Semi) pos++;
            Stmt els = null;
            if (pos < t.Count && t[pos].Is("ELSE")) { pos++; els = ParseStmt(t, ref pos); }
            return new IfStmt(cond, then, els);
        }
        if (first.Is("BEGIN") && !(pos + 1 < t.Count && (t[pos + 1].Is("TRAN") || t[pos + 1].Is("TRANSACTION"))))
        {
            pos++; var body = new List<Stmt>();
            while (pos < t.Count && !t[pos].Is("END")) { if (t[pos].Kind == Tk.Semi) { pos++; continue; } body.Add(ParseStmt(t, ref pos)); }
            pos++;
            return new BlockStmt(body);
        }
        // CREATE/ALTER PROCEDURE, FUNCTION, TRIGGER: the rest of the batch is its body.
        int k = pos + 1; if (k + 1 < t.Count && t[k].Is("OR") && t[k + 1].Is("ALTER")) k += 2;
        if ((first.Is("CREATE") || first.Is("ALTER")) && k < t.Count && (t[k].Is("PROC") || t[k].Is("PROCEDURE") || t[k].Is("FUNCTION") || t[k].Is("TRIGGER")))
        {
            var all = t.GetRange(pos, t.Count - pos); pos = t.Count; return new SimpleStmt(all);
        }
        int begin = pos, d = 0, caseDepth = 0; string head = first.Up; bool values = false;
        pos++;
        while (pos < t.Count)
        {
            var x = t[pos];
            if (x.Kind == Tk.LParen) d++;
            else if (x.Kind == Tk.RParen) d--;
            else if (d == 0)
            {
                if (x.Kind == Tk.Semi) break;
                if (x.Is("CASE")) caseDepth++;
                else if (x.Is("END")) { if (caseDepth == 0) break; caseDepth--; }
                else if (x.Is("ELSE") && caseDepth == 0) break;
                else if (x.Is("VALUES")) values = true;
                else if (x.Kind == Tk.Word && StartWords.Contains(x.Text) && NewStatement(head, x.Up, t[pos - 1], values)) break;
            }
            pos++;
        }
        var toks = t.GetRange(begin, pos - begin);
        if (pos < t.Count && t[pos].Kind == Tk.Semi) pos++;
        return new SimpleStmt(toks);
    }

    static bool NewStatement(string head, string word, Token prev, bool values)
    {
        string p = prev.Kind == Tk.Word ? prev.Up : prev.Kind == Tk.LParen ? "(" : "";
        if (p is "ON" or "OR" or "FOR" or "INSTEAD" or "AFTER" or "NOT" or "(") return false;
        if (head is "MERGE" or "GRANT" or "DECLARE" && word != "SELECT") return false;
        return word switch
        {
            "SELECT" => p is not ("UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS") && (head is not ("INSERT" or "WITH" or "CREATE") || values),
            "SET" => head is not ("UPDATE" or "ALTER"),
            "ALTER" or "DROP" => head != "ALTER",
            _ => true,
        };
    }

    // ---------------------------------------------------------------- rewriting

    static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    public static string Unquote(string s) => s.Trim().Trim('[', ']', '"');

    /// <summary>Strips N'', brackets and a schema from an object name given as a literal, e.g. N'[dbo].[T]' → T.</summary>
    public static string ObjectName(string literal)
    {
        var s = literal.Trim('\'');
        var parts = s.Split('.');
        return Unquote(parts[^1]);
    }

    const string Mine = "substr(name,1,9) <> '__standin' AND name NOT LIKE 'sqlite%'";
    static string Objects => "(SELECT name, rowid AS object_id, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, CASE type WHEN 'table' THEN 'USER_TABLE' ELSE 'VIEW' END AS type_desc, " +
        "1 AS schema_id, 0 AS parent_object_id, 0 AS is_ms_shipped FROM sqlite_master WHERE type IN ('table','view') AND " + Mine +
        " UNION ALL SELECT name, 1000000 + rowid, type, CASE type WHEN 'P' THEN 'SQL_STORED_PROCEDURE' ELSE 'SQL_SCALAR_FUNCTION' END, 1, 0, 0 FROM __standin_objects)";

    /// <summary>
    /// Catalog views here have fixed or fewer rows than in SQL Server. sys.indexes reports every
    /// index as type 2 with is_primary_key 0, sys.extended_properties is always empty, sys.schemas
    /// holds only dbo, and object_id values come from SQLite rowids. Any other view name gives null
    /// and is left as written.
    /// </summary>
    static string SysView(string schema, string name, string db, IEnumerable<string> dbs) => (schema + "." + name).ToLowerInvariant() switch
    {
        "sys.databases" => "(" + string.Join(" UNION ALL ", dbs.Select(n => $"SELECT '{n.Replace("'", "''")}' AS name")) + ")",
        "sys.objects" or "sys.all_objects" => Objects,
        "sys.tables" => $"(SELECT * FROM {Objects} WHERE type = 'U')",
        "sys.views" => $"(SELECT * FROM {Objects} WHERE type = 'V')",
        "sys.procedures" => $"(SELECT * FROM {Objects} WHERE type = 'P')",
        "sys.indexes" => "(SELECT i.name AS name, t.rowid AS object_id, i.rowid AS index_id, 2 AS type, 0 AS is_primary_key, " +
            "CASE WHEN i.sql LIKE 'CREATE UNIQUE%' THEN 1 ELSE 0 END AS is_unique FROM sqlite_master i JOIN sqlite_master t ON t.type = 'table' AND t.name = i.tbl_name WHERE i.type = 'index')",
        "sys.extended_properties" => "(SELECT 0 AS major_id, 0 AS minor_id, 0 AS class, '' AS name, NULL AS value WHERE 0)",
        "sys.schemas" => "(SELECT 'dbo' AS name, 1 AS schema_id)",
        "information_schema.tables" => $"(SELECT '{db}' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table','view') AND {Mine})",
        _ => null,
    };

    static readonly HashSet<string> NotAlias = new(StringComparer.OrdinalIgnoreCase)
    { "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "ON", "ORDER", "GROUP", "HAVING", "UNION", "EXCEPT", "INTERSECT", "WITH", "OPTION", "AS", "SET", "LIMIT", "OFFSET", "FOR", "ELSE", "END", "WHEN", "THEN", "AND", "OR" };

    static readonly HashSet<string> TableHints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "READCOMMITTED", "READUNCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "PAGLOCK", "INDEX", "NOEXPAND", "FORCESEEK", "SNAPSHOT",
      "ONLINE", "PAD_INDEX", "FILLFACTOR", "SORT_IN_TEMPDB", "IGNORE_DUP_KEY", "STATISTICS_NORECOMPUTE", "DROP_EXISTING", "ALLOW_ROW_LOCKS", "ALLOW_PAGE_LOCKS", "DATA_COMPRESSION" };

    /// <summary>Context for rewriting: current database, all database names, session values for @@ functions.</summary>
    public sealed record Ctx(string Db, int Spid, int TranCount, IEnumerable<string> Dbs);

    static int Match(List<Token> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Kind == Tk.LParen) d++;
            else if (t[i].Kind == Tk.RParen && --d == 0) return i;
        }
        return t.Count - 1;
    }

    /// <summary>Rewrites one simple statement (or an expression) to SQLite.</summary>
    public static Rewritten Rewrite(List<Token> src, Ctx ctx)
    {
        var t = new List<Token>(src);
        var hints = SelectHints(t);
        // ROW_NUMBER()/RANK()/COUNT_BIG() ... AS alias anywhere (e.g. in a derived table) is bigint.
        var nameHints = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 2 < t.Count; i++)
            if ((t[i].Is("ROW_NUMBER") || t[i].Is("RANK") || t[i].Is("DENSE_RANK") || t[i].Is("COUNT_BIG")) && t[i + 1].Kind == Tk.LParen)
            {
                int e = Match(t, i + 1);
                if (e + 2 < t.Count && t[e + 1].Is("OVER") && t[e + 2].Kind == Tk.LParen) e = Match(t, e + 2);
                if (e + 2 < t.Count && t[e + 1].Is("AS") && t[e + 2].IsName) nameHints[t[e + 2].Text] = "BIGINT";
            }
        // Insert points for LIMIT clauses (TOP): index of token before which to insert, and text.
        string returning = null;
        var outSb = new StringBuilder();
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            // schema prefixes: dbo.X, [dbo].[X], db.dbo.X
            if (x.IsName && i + 2 < t.Count && t[i + 1].Kind == Tk.Dot)
            {
                string schema = x.Text;
                if (i + 4 < t.Count && t[i + 3].Kind == Tk.Dot && t[i + 2].IsName && t[i + 2].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                { t.RemoveRange(i, 4); i--; continue; }
                if (schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[i + 2].IsName) { t.RemoveRange(i, 2); i--; continue; }
                var view = t[i + 2].IsName ? SysView(schema, t[i + 2].Text, ctx.Db, ctx.Dbs) : null;
                if (view != null)
                {
                    bool alias = i + 3 < t.Count && t[i + 3].IsName && (t[i + 3].Is("AS") || !NotAlias.Contains(t[i + 3].Text));
                    var viewName = t[i + 2].Text;
                    t.RemoveRange(i, 3);
                    t.Insert(i, new(Tk.Op, view + (alias ? "" : " AS " + Q(viewName)), x.Space));
                    continue;
                }
            }
            if (x.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
            {
                List<Token> count; int end;
                if (t[i + 1].Kind == Tk.LParen) { end = Match(t, i + 1); count = t.GetRange(i + 2, end - i - 2); }
                else { end = i + 1; count = [t[i + 1]]; }
                // PERCENT and WITH TIES are removed along with TOP, so TOP (10) PERCENT limits the
                // result to 10 rows and tied rows past the limit are not returned, unlike SQL
                // Server.
                if (end + 1 < t.Count && t[end + 1].Is("PERCENT")) end++;
                if (end + 2 < t.Count && t[end + 1].Is("WITH") && t[end + 2].Is("TIES")) end += 2;
                t.RemoveRange(i, end - i + 1);
                // LIMIT goes at the end of this SELECT's scope: its enclosing parenthesis or the statement end.
                int depth = 0, at = t.Count;
                for (int j = i; j < t.Count; j++)
                {
                    if (t[j].Kind == Tk.LParen) depth++;
                    else if (t[j].Kind == Tk.RParen && --depth < 0) { at = j; break; }
                    else if (depth == 0 && (t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT"))) { at = j; break; }
                }
                t.Insert(at, new(Tk.Op, "LIMIT " + string.Join(" ", count.Select(c => Render(c))), true));
                i--; continue;
            }
            if (x.Is("OFFSET") && i + 2 < t.Count)
            {
                int rows = t.FindIndex(i + 1, c => c.Is("ROWS") || c.Is("ROW"));
                if (rows > i)
                {
                    var off = string.Join(" ", t.GetRange(i + 1, rows - i - 1).Select(Render));
                    string lim = "-1"; int end = rows;
                    if (rows + 2 < t.Count && t[rows + 1].Is("FETCH"))
                    {
                        int only = t.FindIndex(rows + 2, c => c.Is("ONLY"));
                        var mid = t.GetRange(rows + 3, only - rows - 3).Where(c => !c.Is("ROWS") && !c.Is("ROW"));
                        lim = string.Join(" ", mid.Select(Render)); end = only;
                    }
                    t.RemoveRange(i, end - i + 1);
                    t.Insert(i, new(Tk.Op, $"LIMIT {lim} OFFSET {off}", true));
                    continue;
                }
            }
            if (x.Is("OPTION") && i + 1 < t.Count && t[i + 1].Kind == Tk.LParen) { t.RemoveRange(i, Match(t, i + 1) - i + 1); i--; continue; }
            if (x.Is("WITH") && i + 2 < t.Count && t[i + 1].Kind == Tk.LParen && TableHints.Contains(t[i + 2].Text)) { t.RemoveRange(i, Match(t, i + 1) - i + 1); i--; continue; }
            if (x.Kind == Tk.LParen && i + 2 < t.Count && TableHints.Contains(t[i + 1].Text) && t[i + 2].Kind == Tk.RParen && i > 0 && t[i - 1].IsName) { t.RemoveRange(i, 3); i--; continue; }
            if (x.Is("ON") && i + 1 == t.Count - 1 && t[i + 1].Text.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) { t.RemoveRange(i, 2); i--; continue; }
            if (x.Kind == Tk.Word && x.Text.StartsWith('#')) { t[i] = new(Tk.Quoted, x.Text, x.Space); continue; }
            if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED")) { t.RemoveAt(i); i--; continue; }
            if (x.Is("INCLUDE") && i + 1 < t.Count && t[i + 1].Kind == Tk.LParen) { t.RemoveRange(i, Match(t, i + 1) - i + 1); i--; continue; }
            if (x.Is("OUTPUT") && i + 1 < t.Count)
            {
                int end = i + 1, d = 0; var cols = new List<string>(); var cur = new StringBuilder(); bool into = false;
                for (; end < t.Count; end++)
                {
                    var c = t[end];
                    if (c.Kind == Tk.LParen) d++; else if (c.Kind == Tk.RParen) d--;
                    if (d == 0 && (c.Is("VALUES") || c.Is("SELECT") || c.Is("WHERE") || c.Is("FROM") || c.Is("DEFAULT") || c.Kind == Tk.Semi)) break;
                    if (d == 0 && c.Is("INTO")) { into = true; end = c.Kind == Tk.Semi ? end : end + 2; if (end < t.Count && t[end].Kind == Tk.LParen) end = Match(t, end) + 1; break; }
                    if ((c.Is("INSERTED") || c.Is("DELETED")) && end + 1 < t.Count && t[end + 1].Kind == Tk.Dot) { end++; continue; }
                    if (d == 0 && c.Kind == Tk.Comma) { cols.Add(cur.ToString()); cur.Clear(); continue; }
                    cur.Append(cur.Length > 0 && c.Space ? " " : "").Append(Render(c));
                }
                if (cur.Length > 0) cols.Add(cur.ToString());
                t.RemoveRange(i, end - i);
                // With OUTPUT ... INTO, the clause and its target are removed and no rows are
                // written to that target, unlike SQL Server.
                if (!into) { returning = "RETURNING " + string.Join(", ", cols); hints = ReturningHints(src, cols); }
                i--; continue;
            }
            if (x.Kind == Tk.LParen && i + 2 < t.Count && t[i + 1].Is("max") && t[i + 2].Kind == Tk.RParen) { t[i + 1] = new(Tk.Num, "-1", false); continue; }
            // Any collation name containing _CS or BIN becomes BINARY and every other one becomes
            // NOCASE, so the accent, width and kana settings of a SQL Server collation are not
            // kept.
            if (x.Is("COLLATE") && i + 1 < t.Count)
            { t[i + 1] = new(Tk.Word, t[i + 1].Text.Contains("_CS", StringComparison.OrdinalIgnoreCase) || t[i + 1].Text.Contains("BIN", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "NOCASE", true); i++; continue; }
            if (x.Kind == Tk.Var && x.Text.StartsWith("@@"))
            {
                // @@ROWCOUNT maps to changes(), which counts only rows changed by the last INSERT,
                // UPDATE or DELETE. After a SELECT it does not give the number of rows read, as
                // SQL Server does. @@ERROR is always 0.
                string r = x.Up switch
                {
                    "@@ROWCOUNT" => "changes()", "@@IDENTITY" => "last_insert_rowid()", "@@TRANCOUNT" => ctx.TranCount.ToString(),
                    "@@SPID" => ctx.Spid.ToString(), "@@VERSION" => "'Microsoft SQL Server 2022 (stand-in over SQLite ' || sqlite_version() || ')'",
                    "@@SERVERNAME" => "'standin'", "@@ERROR" => "0", "@@LANGID" => "0", "@@LANGUAGE" => "'us_english'", _ => null,
                };
                if (r != null) { t[i] = new(Tk.Op, r, x.Space); continue; }
            }
            if (x.Kind == Tk.Word && i + 1 < t.Count && t[i + 1].Kind == Tk.LParen)
            {
                int close = Match(t, i + 1);
                var args = t.GetRange(i + 2, close - i - 2);
                string lit = args.Count == 1 && args[0].Kind == Tk.Str ? args[0].Text : null;
                // SCOPE_IDENTITY and IDENT_CURRENT both give the connection's last inserted rowid,
                // so IDENT_CURRENT ignores its table name, unlike SQL Server. DB_ID gives 1 and
                // SCHEMA_NAME gives 'dbo' whatever their arguments.
                string repl = x.Up switch
                {
                    "SCOPE_IDENTITY" or "IDENT_CURRENT" => "last_insert_rowid()",
                    "SERVERPROPERTY" => lit?.Trim('\'').ToUpperInvariant() switch
                    {
                        "ENGINEEDITION" => "3", "EDITION" => "'Developer Edition (64-bit)'", "PRODUCTVERSION" => "'16.0.1000.6'",
                        "PRODUCTLEVEL" => "'RTM'", "ISHADRENABLED" => "0", "ISFULLTEXTINSTALLED" => "0", "SERVERNAME" or "MACHINENAME" => "'standin'", _ => "NULL",
                    },
                    "DB_NAME" => $"'{ctx.Db.Replace("'", "''")}'",
                    "DB_ID" => "1",
                    "SCHEMA_NAME" => "'dbo'",
                    "SCHEMA_ID" => "1",
                    "SUSER_SNAME" or "SUSER_NAME" or "USER_NAME" or "CURRENT_USER" => "'dbo'",
                    "OBJECT_ID" => args.Count >= 1 && args[0].Kind == Tk.Str ? $"(SELECT object_id FROM {Objects} WHERE name = '{ObjectName(args[0].Text).Replace("'", "''")}' COLLATE NOCASE)" : null,
                    _ => null,
                };
                if (repl != null) { t.RemoveRange(i, close - i + 1); t.Insert(i, new(Tk.Op, repl, x.Space)); continue; }
                if (x.Is("CONVERT") || x.Is("TRY_CONVERT"))
                {
                    int comma = FindComma(t, i + 2, close);
                    if (comma > 0)
                    {
                        int comma2 = FindComma(t, comma + 1, close);
                        var type = t.GetRange(i + 2, comma - i - 2);
                        // The optional third style argument of CONVERT is dropped, so date and
                        // number styles have no effect, unlike SQL Server.
                        var expr = t.GetRange(comma + 1, (comma2 > 0 ? comma2 : close) - comma - 1);
                        var repl2 = new List<Token> { new(Tk.Word, "CAST", x.Space), new(Tk.LParen, "(", false) };
                        repl2.AddRange(expr); repl2.Add(new(Tk.Word, "AS", true)); repl2.AddRange(type); repl2.Add(new(Tk.RParen, ")", false));
                        t.RemoveRange(i, close - i + 1); t.InsertRange(i, repl2); i--; continue;
                    }
                }
                if (x.Is("ISNULL")) { t[i] = new(Tk.Word, "ifnull", x.Space); continue; }
                // TRY_CAST, and TRY_CONVERT above, become plain CAST. A value that cannot be
                // converted gets SQLite's CAST result (text with no leading digits cast to INTEGER
                // gives 0) instead of NULL as in SQL Server.
                if (x.Is("TRY_CAST")) { t[i] = new(Tk.Word, "CAST", x.Space); continue; }
            }
        }
        var sb = new StringBuilder();
        foreach (var x in t) { if (sb.Length > 0 && x.Space) sb.Append(' '); sb.Append(Render(x)); }
        var sql = sb.ToString().Trim();
        if (returning != null) sql += " " + returning;
        return new Rewritten(sql, hints, nameHints);
    }

    static int FindComma(List<Token> t, int from, int to)
    {
        int d = 0;
        for (int j = from; j < to; j++)
        {
            if (t[j].Kind == Tk.LParen) d++; else if (t[j].Kind == Tk.RParen) d--;
            else if (d == 0 && t[j].Kind == Tk.Comma) return j;
        }
        return -1;
    }

    static string Render(Token x) => x.Kind == Tk.Quoted ? Q(x.Text) : x.Text;

    /// <summary>Type hints for top-level select items of the form CAST(.. AS type), CASE .. CAST(.. AS type), COUNT(..).</summary>
    static string[] SelectHints(List<Token> t)
    {
        int s = t.FindIndex(x => x.Is("SELECT"));
        if (s < 0 || t.Take(s).Any(x => x.Kind == Tk.LParen)) return null;
        var hints = new List<string>(); int i = s + 1, d = 0, itemStart = i;
        if (i < t.Count && t[i].Is("DISTINCT")) itemStart = ++i;
        for (; i <= t.Count; i++)
        {
            bool end = i == t.Count || (d == 0 && (t[i].Is("FROM") || t[i].Is("INTO") || t[i].Kind == Tk.Semi || t[i].Is("UNION") || t[i].Is("WHERE")));
            if (!end)
            {
                if (t[i].Kind == Tk.LParen) d++; else if (t[i].Kind == Tk.RParen) d--;
                if (!(d == 0 && t[i].Kind == Tk.Comma)) continue;
            }
            var item = t.GetRange(itemStart, i - itemStart);
            if (item.Count > 0 && item[0].Is("TOP")) { int skip = item[1].Kind == Tk.LParen ? Match(item, 1) + 1 : 2; item = item.Skip(skip).ToList(); }
            if (item.Any(x => x.Text == "*" && x.Kind == Tk.Op) && !item.Any(x => x.Is("COUNT"))) return null;
            string h = null;
            if (item.Count > 0 && (item[0].Is("CAST") || item[0].Is("CONVERT") || item[0].Is("CASE") || item[0].Is("TRY_CAST") || item[0].Is("ISNULL") || item[0].Is("COALESCE")))
            {
                int c = item.FindIndex(x => x.Is("CAST") || x.Is("CONVERT") || x.Is("TRY_CAST"));
                if (c >= 0 && c + 1 < item.Count)
                {
                    int close = Match(item, c + 1);
                    if (item[c].Is("CONVERT")) { int comma = FindComma(item, c + 2, close); if (comma > 0) h = string.Concat(item.GetRange(c + 2, comma - c - 2).Select(x => x.Text)); }
                    else { int a = item.FindLastIndex(close, x => x.Is("AS")); if (a > c) h = string.Concat(item.GetRange(a + 1, close - a - 1).Select(x => x.Text)); }
                }
            }
            else if (item.Count >= 4 && (item[0].Is("MIN") || item[0].Is("MAX")) && item[2].IsName && item[3].Kind == Tk.RParen && FromTable(t) is string ft) h = "=" + ft + "." + item[2].Text;
            else if (item.Count > 0 && item[0].Is("COUNT")) h = "INT";
            else if (item.Count > 0 && item[0].Is("COUNT_BIG")) h = "BIGINT";
            hints.Add(h);
            if (end) break;
            itemStart = i + 1;
        }
        return hints.Any(h => h != null) ? hints.ToArray() : null;
    }

    static string FromTable(List<Token> t)
    {
        int d = 0;
        for (int i = 0; i + 1 < t.Count; i++)
        {
            if (t[i].Kind == Tk.LParen) d++; else if (t[i].Kind == Tk.RParen) d--;
            else if (d == 0 && t[i].Is("FROM"))
            {
                int n = i + 1; while (n + 2 < t.Count && t[n + 1].Kind == Tk.Dot) n += 2;
                return t[n].IsName ? t[n].Text : null;
            }
        }
        return null;
    }

    /// <summary>RETURNING columns map to the INSERT/UPDATE/DELETE target table's declared types.</summary>
    static string[] ReturningHints(List<Token> t, List<string> cols)
    {
        int k = t.FindIndex(x => x.Is("INTO") || x.Is("UPDATE") || x.Is("FROM"));
        if (k < 0 || k + 1 >= t.Count) return null;
        int n = k + 1; if (n + 2 < t.Count && t[n + 1].Kind == Tk.Dot) n += 2;
        string table = t[n].Text;
        return cols.Select(c => "=" + table + "." + Unquote(c.Trim())).ToArray();
    }

    // ---------------------------------------------------------------- DDL

    static readonly HashSet<string> TextTypes = new(StringComparer.OrdinalIgnoreCase) { "NVARCHAR", "VARCHAR", "NCHAR", "CHAR", "TEXT", "NTEXT", "SYSNAME" };

    /// <summary>Splits tokens[from..to) at depth-0 commas.</summary>
    public static List<List<Token>> SplitCommas(List<Token> t, int from, int to)
    {
        var items = new List<List<Token>>(); int start = from;
        while (start < to)
        {
            int c = FindComma(t, start, to); int end = c < 0 ? to : c;
            if (end > start) items.Add(t.GetRange(start, end - start));
            start = end + 1;
        }
        return items;
    }

    /// <summary>Rewrites a column definition: drops IDENTITY (returned as true), adds COLLATE NOCASE to text types.</summary>
    public static (List<Token> Def, bool Identity, string Type) ColumnDef(List<Token> item)
    {
        var d = new List<Token>(item); bool identity = false;
        int id = d.FindIndex(x => x.Is("IDENTITY"));
        // IDENTITY(seed, increment) is removed whole, so a seed or increment other than 1 is
        // ignored, unlike SQL Server.
        if (id >= 0) { identity = true; int end = id + 1 < d.Count && d[id + 1].Kind == Tk.LParen ? Match(d, id + 1) : id; d.RemoveRange(id, end - id + 1); }
        int typeEnd = d.Count > 2 && d[2].Kind == Tk.LParen ? Match(d, 2) : 1;
        string type = string.Concat(d.Skip(1).Take(typeEnd).Select(x => x.Text));
        if (d.Count > 1 && TextTypes.Contains(d[1].Text) && !d.Any(x => x.Is("COLLATE")))
            d.InsertRange(typeEnd + 1, [new(Tk.Word, "COLLATE", true), new(Tk.Word, "NOCASE", true)]);
        return (d, identity, type);
    }

    /// <summary>CREATE TABLE: IDENTITY primary key → INTEGER PRIMARY KEY AUTOINCREMENT; returns identity column and its declared type.</summary>
    public static (List<Token> Tokens, string Table, string IdentityCol, string IdentityType) PrepareCreateTable(List<Token> t)
    {
        int open = t.FindIndex(x => x.Kind == Tk.LParen);
        if (open < 0) return (t, null, null, null);
        string table = t[open - 1].Text;
        int close = Match(t, open);
        var items = SplitCommas(t, open + 1, close);
        var outItems = new List<List<Token>>(); string idCol = null, idType = null; int idIndex = -1;
        List<Token> pkItem = null; string pkCol = null;
        foreach (var item in items)
        {
            var f = item[0];
            bool constraint = f.Is("CONSTRAINT") || f.Is("PRIMARY") || f.Is("UNIQUE") || f.Is("FOREIGN") || f.Is("CHECK") || f.Is("INDEX");
            if (f.Is("INDEX")) continue;
            if (constraint)
            {
                int pk = item.FindIndex(x => x.Is("PRIMARY"));
                if (pk >= 0 && pk + 2 < item.Count)
                {
                    int po = item.FindIndex(pk, x => x.Kind == Tk.LParen);
                    var cols = SplitCommas(item, po + 1, Match(item, po));
                    if (cols.Count == 1) { pkItem = item; pkCol = cols[0][0].Text; }
                }
                outItems.Add(item); continue;
            }
            var (def, identity, type) = ColumnDef(item);
            if (identity && idCol == null) { idCol = def[0].Text; idType = type; idIndex = outItems.Count; }
            outItems.Add(def);
        }
        if (idCol != null)
        {
            var def = outItems[idIndex];
            int colPk = def.FindIndex(x => x.Is("PRIMARY"));
            // An IDENTITY column that is not the table's single-column primary key loses IDENTITY
            // and gets no generated values, unlike SQL Server. When the table declares no primary
            // key at all, the identity column is made the primary key, which SQL Server does not
            // do.
            bool isPk = colPk >= 0 || (pkCol != null && pkCol.Equals(idCol, StringComparison.OrdinalIgnoreCase)) || pkItem == null && !outItems.Any(i => i.Any(x => x.Is("PRIMARY")));
            if (isPk)
            {
                if (colPk >= 0) def.RemoveRange(colPk, colPk + 1 < def.Count && def[colPk + 1].Is("KEY") ? 2 : 1);
                if (pkItem != null && pkCol.Equals(idCol, StringComparison.OrdinalIgnoreCase)) outItems.Remove(pkItem);
                int typeEnd = def.Count > 2 && def[2].Kind == Tk.LParen ? Match(def, 2) : 1;
                def.RemoveRange(1, typeEnd);
                def.InsertRange(1, Tokenize(" INTEGER PRIMARY KEY AUTOINCREMENT"));
            }
            else idCol = null;
        }
        var res = t.Take(open + 1).ToList();
        if (table.StartsWith('#')) res.Insert(1, new(Tk.Word, "TEMP", true));
        for (int i = 0; i < outItems.Count; i++) { if (i > 0) res.Add(new(Tk.Comma, ",", false)); res.AddRange(outItems[i]); }
        res.AddRange(t.Skip(close));
        return (res, table, idCol, idType);
    }
}
