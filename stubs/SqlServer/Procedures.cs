// Plain stand-in for SQL Server, used to run the product on this machine (SQL Server can't run here).
// Procedures.cs: the session interpreter: runs batches and stored procedure bodies (DECLARE/SET/IF/WHILE/EXEC/RETURN,
// transactions, cursors, temp tables) statement by statement on SQLite, and sends results as TDS tokens.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

/// <summary>
/// Runs T-SQL batches and stored procedure bodies one statement at a time on one SQLite connection
/// per session, rewriting each statement into SQLite SQL and writing results, row counts, errors
/// and environment changes as TDS tokens. A batch gets a Frame holding its variables and table
/// variables, and EXEC and sp_executesql build a fresh Frame for the callee, then copy OUTPUT
/// values back to the caller. Procedure definitions are kept in the __stub_procs table behind a
/// shared parse cache. A shared catalog of tables, views and procedures, refreshed after DDL,
/// answers OBJECT_ID, OBJECTPROPERTY and COL_LENGTH, and a per-session catalog does the same for
/// temp tables.
/// </summary>
public class Var { public string Type; public object Value; }
public class Frame
{
    public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public HashSet<string> TableVars = new(StringComparer.OrdinalIgnoreCase);
    public bool InProc, Returned, Break, Continue; public object Return; public string Proc = "";
}
public class ProcDef { public string Name; public List<(string name, string type, List<Tok> dflt, bool output)> Params = new(); public List<St> Body; }
class Cursor { public string Sql; public List<Tok> Toks; public List<object[]> Rows; public int Pos; }

public class Session
{
    public static string ConnStr;
    static long tranSeq = 0, spidSeq = 50;
    static readonly ConcurrentDictionary<string, ProcDef> procCache = new(StringComparer.OrdinalIgnoreCase);
    static volatile Dictionary<string, (string type, Dictionary<string, string> cols)> catalog = new(StringComparer.OrdinalIgnoreCase);
    Dictionary<string, (string type, Dictionary<string, string> cols)> tempCatalog = new(StringComparer.OrdinalIgnoreCase);

    public SqliteConnection Db; public TdsWriter Out = new TdsWriter();
    public string Database = "AXData", LoginDb = "AXData"; public int Spid;
    public int TranCount; long tranId; public bool NoCount, FmtOnly; public object Identity; public long RowCount; int lastError;
    string errMsg; int errNum, errSev, errState, errLine; long fetchStatus = -1;
    readonly Dictionary<string, Cursor> cursors = new(StringComparer.OrdinalIgnoreCase);
    (string table, List<string> cols, bool keepIdentity)? pendingBulk;
    int depth;

    public static void Init(string file)
    {
        ConnStr = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 60 }.ToString();
        using var c = new SqliteConnection(ConnStr); c.Open();
        Run(c, "PRAGMA journal_mode=WAL"); Run(c, "PRAGMA synchronous=NORMAL");
        Run(c, "CREATE TABLE IF NOT EXISTS __stub_procs (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)");
    }
    static void Run(SqliteConnection c, string sql) { using var cmd = c.CreateCommand(); cmd.CommandText = sql; cmd.ExecuteNonQuery(); }

    public Session()
    {
        Db = new SqliteConnection(ConnStr); Db.Open();
        Fn.Register(Db, this);
        Run(Db, "PRAGMA busy_timeout=60000");
        Spid = (int)Interlocked.Increment(ref spidSeq);
        if (catalog.Count == 0) RefreshCatalog(false);
    }

    // ================================================================ entry points
    public void RunBatch(string sql)
    {
        var f = new Frame();
        // Any error ends the whole batch here, so no later statement runs; SQL Server ends only
        // the failing statement for many errors, such as a duplicate key, and goes on with the
        // next one.
        try { ExecList(TSql.Parse(sql), f); }
        catch (TdsException e) { ErrorOut(e, f); }
        finally { DropTableVars(f); }
    }

    void ErrorOut(TdsException e, Frame f)
    {
        // @@ERROR keeps this number until another batch fails, since no statement resets it; in
        // SQL Server every statement sets @@ERROR, to 0 when it succeeds.
        lastError = e.Number;
        Out.Error(e.Number, 1, e.Class, e.Message, f.Proc, errLineCur);
        Out.Done(0xFD, TdsWriter.DONE_ERROR, 0, 0);
    }
    int errLineCur = 1;

    public static TdsException Wrap(Exception e, string sql = null)
    {
        if (e is TdsException te) return te;
        if (e is SqliteException se)
        {
            var m = se.Message; var mm = Regex.Match(m, @"SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline); if (mm.Success) m = mm.Groups[1].Value;
            Match x;
            if ((x = Regex.Match(m, "no such table: (?:\\w+\\.)?(.+)")).Success) return new TdsException(208, $"Invalid object name '{x.Groups[1].Value}'.");
            if ((x = Regex.Match(m, "no such column: (.+)")).Success) return new TdsException(207, $"Invalid column name '{x.Groups[1].Value}'.");
            if ((x = Regex.Match(m, "no such function: (.+)")).Success) return new TdsException(195, $"'{x.Groups[1].Value}' is not a recognized built-in function name.");
            if (m.Contains("UNIQUE constraint failed") || m.Contains("PRIMARY KEY")) return new TdsException(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key. (" + m + ")", 14);
            if ((x = Regex.Match(m, "NOT NULL constraint failed: (\\w+)\\.(\\w+)")).Success) return new TdsException(515, $"Cannot insert the value NULL into column '{x.Groups[2].Value}', table '{x.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
            if ((x = Regex.Match(m, "(?:table|view|index) (\\S+) already exists")).Success) return new TdsException(2714, $"There is already an object named '{x.Groups[1].Value.Trim('"')}' in the database.");
            if (m.Contains("syntax error") || m.Contains("incomplete input") || m.Contains("unrecognized token")) return new TdsException(102, "Incorrect syntax: " + m + (sql != null ? " [" + sql + "]" : ""));
            if (m.Contains("database is locked")) return new TdsException(1205, "Transaction was deadlocked on lock resources with another process (SQLite: database is locked).", 13);
            return new TdsException(50000, m + (sql != null ? " [" + sql + "]" : ""));
        }
        if (e is FormatException || e is InvalidCastException || e is OverflowException) return new TdsException(8114, "Error converting data type: " + e.Message);
        Console.Error.WriteLine("internal error: " + e);
        return new TdsException(50000, e.GetType().Name + ": " + e.Message);
    }

    public void Reset()
    {
        if (TranCount > 0) { try { Run(Db, "ROLLBACK"); } catch { } TranCount = 0; }
        foreach (var t in tempCatalog.Keys.ToList()) { try { Run(Db, "DROP TABLE IF EXISTS temp." + Tr.Q(t)); } catch { } }
        tempCatalog.Clear(); cursors.Clear(); pendingBulk = null;
        NoCount = false; FmtOnly = false; Database = LoginDb; Identity = null;
    }

    // ================================================================ interpreter
    void ExecList(List<St> l, Frame f)
    {
        foreach (var s in l) { Exec(s, f); if (f.Returned || f.Break || f.Continue) break; }
    }

    void Exec(St s, Frame f)
    {
        switch (s)
        {
            case StBlock b: ExecList(b.Body, f); break;
            case StIf i: if (Cond(i.Cond, f)) Exec(i.Then, f); else if (i.Else != null) Exec(i.Else, f); break;
            case StWhile w:
                // The loop quietly stops after ten million passes even if the condition still
                // holds; SQL Server sets no such limit on WHILE.
                for (int guard = 0; guard < 10_000_000 && Cond(w.Cond, f); guard++)
                {
                    Exec(w.Body, f);
                    if (f.Break) { f.Break = false; break; }
                    f.Continue = false; if (f.Returned) break;
                }
                break;
            case StTry t:
                try { Exec(t.Try, f); }
                catch (Exception ex)
                {
                    var e = Wrap(ex); errMsg = e.Message; errNum = e.Number; errSev = e.Class; errState = 1; errLine = s.Line;
                    Exec(t.Catch, f);
                }
                break;
            case StSimple ss:
                errLineCur = ss.Line;
                try { Simple(ss, f); }
                catch (Exception ex) when (ex is not TdsException) { throw Wrap(ex); }
                break;
        }
    }

    bool Cond(List<Tok> cond, Frame f)
    {
        var toks = new List<Tok>(); toks.AddRange(TSql.Tokenize("SELECT CASE WHEN ("));
        toks.AddRange(cond); toks.AddRange(TSql.Tokenize(") THEN 1 ELSE 0 END"));
        var v = Scalar(toks, f);
        return v is long l && l != 0;
    }

    /// <summary>Evaluates a T-SQL expression to a value.</summary>
    object Eval(List<Tok> expr, Frame f)
    {
        if (expr.Count == 1 && expr[0].T == TT.Var && f.Vars.TryGetValue(expr[0].S, out var v)) return v.Value;
        var toks = new List<Tok> { new Tok(TT.Word, "SELECT") }; toks.AddRange(expr);
        return Scalar(toks, f);
    }

    object Scalar(List<Tok> toks, Frame f)
    {
        var sql = TSql.Emit(Tr.Expr(Tr.Names(toks, f.TableVars)));
        using var cmd = Cmd(sql, f);
        try { var r = cmd.ExecuteScalar(); return r is DBNull ? null : r; }
        catch (Exception e) { throw Wrap(e, sql); }
    }

    SqliteCommand Cmd(string sql, Frame f)
    {
        var cmd = Db.CreateCommand(); cmd.CommandText = sql; cmd.CommandTimeout = 60;
        foreach (Match m in Regex.Matches(Regex.Replace(sql, "'(?:[^']|'')*'|\"(?:[^\"]|\"\")*\"", " "), @"(?<![\w@])@[\w#$@]+"))
        {
            if (cmd.Parameters.Contains(m.Value)) continue;
            // skip text inside string literals: cheap check by re-tokenizing only when needed
            cmd.Parameters.AddWithValue(m.Value, Values.ToDb(VarValue(m.Value, f)) ?? DBNull.Value);
        }
        return cmd;
    }

    object VarValue(string name, Frame f)
    {
        if (f.Vars.TryGetValue(name, out var v)) return v.Value;
        // In this stub @@PROCID is always 0, ERROR_PROCEDURE() and @@DBTS are always null, and
        // @@VERSION is a fixed text; SQL Server gives the current module's object id, the name of
        // the procedure that raised the error and the database's current rowversion.
        if (name.StartsWith("@__"))
            return name.Substring(3).ToLowerInvariant() switch
            {
                "identity" => Identity, "rowcount" => RowCount, "trancount" => (long)TranCount, "error" => (long)lastError, "spid" => (long)Spid,
                "version" => "Microsoft SQL Server 2016 (SP1) - 13.0.4001.0 (X64) (plain stand-in on SQLite " + Db.ServerVersion + ")",
                "servername" => Environment.MachineName, "servicename" => "MSSQLSERVER", "db" => Database, "fetch_status" => fetchStatus, "language" => "us_english",
                "datefirst" => 7L, "options" => 0L, "max_precision" => 38L, "textsize" => 2147483647L, "procid" => 0L, "nestlevel" => (long)depth,
                "microsoftversion" => 218108833L, "lock_timeout" => -1L, "langid" => 0L, "dbts" => null, "cpu_busy" => 0L,
                "error_message" => errMsg, "error_number" => (long)errNum, "error_severity" => (long)errSev, "error_state" => (long)errState, "error_line" => (long)errLine, "error_procedure" => null,
                _ => null
            };
        throw new TdsException(137, $"Must declare the scalar variable \"{name}\".", 15);
    }

    static object Coerce(string type, object v)
    {
        v = Values.ToDb(v); if (v is DBNull) v = null;
        if (v == null || type == null) return v;
        var bt = type.ToLowerInvariant().Split('(')[0].Trim();
        if (bt is "nvarchar" or "varchar" or "char" or "nchar" or "text" or "ntext" or "sysname" or "xml")
        {
            var s = Values.ToText(v); var m = Regex.Match(type, @"\((\d+)\)"); if (m.Success && s.Length > int.Parse(m.Groups[1].Value)) s = s.Substring(0, int.Parse(m.Groups[1].Value));
            if (bt == "varchar" && !m.Success && !type.Contains("max", StringComparison.OrdinalIgnoreCase) && s.Length > 1 && type.Trim().Length == bt.Length) s = s.Substring(0, 1);
            return s;
        }
        if (bt is "table" or "cursor" or "sql_variant") return v;
        return Fn.Convert(type, v, null);
    }

    // ---------------------------------------------------------------- simple statements
    void Simple(StSimple st, Frame f)
    {
        var t = st.Toks; var k = t[0].S.ToUpperInvariant();
        switch (k)
        {
            case "SELECT": case "WITH": case "UPDATE": case "DELETE": case "MERGE": Dml(t, f); return;
            case "INSERT":
                if (t.Count > 1 && t[1].Is("BULK")) { InsertBulk(t); return; }
                if (t.Any(x => x.IsAny("EXEC", "EXECUTE"))) { InsertExec(t, f); return; }
                Dml(t, f); return;
            case "SET": SetStmt(t, f); return;
            case "DECLARE": Declare(t, f); return;
            case "RETURN": f.Return = t.Count > 1 ? Eval(t.Skip(1).ToList(), f) : null; f.Returned = true; return;
            // PRINT sends nothing and does not evaluate its argument; SQL Server sends the text to
            // the client as an informational message.
            case "PRINT": return;
            case "EXEC": case "EXECUTE": ExecStmt(t, f); return;
            case "BEGIN": case "COMMIT": case "ROLLBACK": case "SAVE": TranStmt(t); return;
            case "CREATE": case "ALTER": case "DROP": case "TRUNCATE": Ddl(st, f); return;
            case "USE":
                {
                    int i = 1; var n = TSql.ReadName(t, ref i, out _);
                    // USE only records the new name and sends the database-change token, and every
                    // name still resolves in the same SQLite file; SQL Server switches to a
                    // separate database with its own objects.
                    if (n != null && !n.Equals(Database, StringComparison.OrdinalIgnoreCase)) { Out.EnvChangeStr(1, n, Database); Database = n; }
                    Done(f, 0, false); return;
                }
            case "RAISERROR":
                {
                    var args = TSql.SplitTop(t[1].IsOp("(") ? t.GetRange(2, TSql.Close(t, 1) - 2) : t.Skip(1).ToList());
                    var msg = Values.ToText(Eval(args[0], f)) ?? ""; long sev = args.Count > 1 ? Convert.ToInt64(Eval(args[1], f)) : 16;
                    // Each % specifier is replaced by the plain text of the next argument, so
                    // width, precision, flags and the d/x/u form are ignored, and the state
                    // argument is not used; SQL Server formats each value as its specifier says.
                    if (args.Count > 3) { var ps = args.Skip(3).Select(a => Eval(a, f)).ToArray(); int pi = 0; msg = Regex.Replace(msg, @"%[-+ 0#]*\d*(?:\.\d+)?[dsiuxX]", _ => pi < ps.Length ? Values.ToText(ps[pi++]) : ""); }
                    if (sev <= 10) { Out.Error(50000, 1, (byte)sev, msg, f.Proc, st.Line); return; }
                    // Severity 11 or more throws here, which ends the batch unless a TRY block
                    // catches it; in SQL Server, RAISERROR at severities 11 to 18 outside TRY
                    // sends the error and the batch goes on.
                    throw new TdsException(50000, msg, (byte)Math.Min(sev, 25));
                }
            case "THROW":
                {
                    if (t.Count == 1) throw new TdsException(errNum == 0 ? 50000 : errNum, errMsg ?? "", (byte)(errSev == 0 ? 16 : errSev));
                    var args = TSql.SplitTop(t.Skip(1).ToList());
                    throw new TdsException((int)Convert.ToInt64(Eval(args[0], f)), Values.ToText(Eval(args[1], f)), 16);
                }
            case "BREAK": f.Break = true; return;
            case "CONTINUE": f.Continue = true; return;
            case "OPEN": case "FETCH": case "CLOSE": case "DEALLOCATE": CursorStmt(t, f); return;
            // These statements do nothing here: WAITFOR returns at once and GOTO does not jump,
            // where SQL Server waits or moves to the label; GRANT, DBCC, BACKUP, RESTORE, KILL and
            // SHUTDOWN have no effect either.
            case "GRANT": case "DENY": case "REVOKE": case "WAITFOR": case "GOTO": case "CHECKPOINT": case "DBCC": case "DUMP": case "BACKUP": case "RESTORE": case "KILL": case "SHUTDOWN":
                return;
        }
        throw new TdsException(102, $"Incorrect syntax near '{t[0].S}'.");
    }

    void Done(Frame f, long count, bool hasCount, ushort cmd = 0)
        => Out.Done(f.InProc ? (byte)0xFF : (byte)0xFD, TdsWriter.DONE_MORE | (hasCount && !NoCount ? TdsWriter.DONE_COUNT : 0) | (TranCount > 0 ? TdsWriter.DONE_INXACT : 0), cmd, count);

    void SetStmt(List<Tok> t, Frame f)
    {
        if (t.Count > 2 && t[1].T == TT.Var)
        {
            var name = t[1].S; var op = t[2].S;
            if (!f.Vars.TryGetValue(name, out var v)) throw new TdsException(137, $"Must declare the scalar variable \"{name}\".", 15);
            var expr = t.Skip(3).ToList();
            if (v.Type != null && v.Type.StartsWith("cursor", StringComparison.OrdinalIgnoreCase)) return;
            object val = Eval(expr, f);
            if (op.Length == 2 && op[1] == '=')
            {
                var a = v.Value; string o = op.Substring(0, 1);
                // Only +=, -=, *= and /= compute a new value; %=, &=, |= and ^= store the
                // right-hand value unchanged (or null when either side is null), where SQL Server
                // applies the modulo or bitwise operator to the old value.
                val = o == "+" ? Fn.Add(a, val) : a == null || val == null ? null : o switch
                {
                    "-" => Values.Num(Convert.ToDouble(a) - Convert.ToDouble(val)), "*" => Values.Num(Convert.ToDouble(a) * Convert.ToDouble(val)),
                    "/" => a is long la && val is long lb ? la / lb : Convert.ToDouble(a) / Convert.ToDouble(val), _ => val
                };
            }
            v.Value = Coerce(v.Type, val);
            return;
        }
        string opt = t.Count > 1 ? t[1].S.ToUpperInvariant() : "";
        bool on = t.Count > 2 && t[^1].Is("ON");
        if (opt == "NOCOUNT") NoCount = on;
        else if (opt == "FMTONLY") FmtOnly = on;
        // every other SET option (ANSI_NULLS, QUOTED_IDENTIFIER, IDENTITY_INSERT, XACT_ABORT, TRANSACTION ISOLATION LEVEL, ...) is accepted and ignored
    }

    void Declare(List<Tok> t, Frame f)
    {
        if (t.Count > 2 && t[1].T == TT.Word && (t[2].Is("CURSOR") || (t.Count > 3 && t[3].Is("CURSOR"))))
        {
            int forAt = t.FindIndex(x => x.Is("FOR"));
            var sel = t.Skip(forAt + 1).ToList();
            cursors[t[1].S] = new Cursor { Toks = sel };
            return;
        }
        foreach (var item in TSql.SplitTop(t.Skip(1).ToList()))
        {
            if (item.Count == 0 || item[0].T != TT.Var) throw new TdsException(102, "Incorrect syntax near 'DECLARE'.");
            int j = 1; if (j < item.Count && item[j].Is("AS")) j++;
            int eq = item.FindIndex(x => x.IsOp("="));
            if (j < item.Count && item[j].Is("TABLE"))
            {
                var name = item[0].S; var cols = item.Skip(j + 1).ToList();
                var ct = new List<Tok>(TSql.Tokenize("CREATE TABLE")); ct.Add(new Tok(TT.QIdent, name)); ct.AddRange(cols);
                var (sql, _, _) = Tr.CreateTable(Tr.Names(ct), true);
                RunDdl("DROP TABLE IF EXISTS temp." + Tr.Q(name), f); RunDdl(sql, f);
                f.TableVars.Add(name); f.Vars[name] = new Var { Type = "table" };
                continue;
            }
            var type = string.Join("", item.Skip(j).Take((eq < 0 ? item.Count : eq) - j).Select(x => x.S));
            var v = new Var { Type = type };
            if (eq > 0) v.Value = Coerce(type, Eval(item.Skip(eq + 1).ToList(), f));
            f.Vars[item[0].S] = v;
        }
    }

    void DropTableVars(Frame f)
    {
        foreach (var n in f.TableVars) { try { Run(Db, "DROP TABLE IF EXISTS temp." + Tr.Q(n)); tempCatalog.Remove(n); } catch { } }
    }

    // ---------------------------------------------------------------- DML
    static readonly string[] clauseEnd = { "FROM", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "INTO", "OPTION", "FOR" };

    void Dml(List<Tok> raw, Frame f)
    {
        var t = Tr.Names(raw, f.TableVars);
        string first = t[0].S.ToUpperInvariant();
        // SELECT @v = expr, ... : assignment select
        int si = 1; if (first == "SELECT") { if (t.Count > si && t[si].IsAny("DISTINCT", "ALL")) si++; if (t.Count > si && t[si].Is("TOP")) si += t[si + 1].IsOp("(") ? TSql.Close(t, si + 1) - si + 1 : 2; }
        if (first == "SELECT" && t.Count > si + 1 && t[si].T == TT.Var && t[si + 1].T == TT.Op && t[si + 1].S.EndsWith("=") && t[si + 1].S != "<=" && t[si + 1].S != ">=" && t[si + 1].S != "!=")
        { AssignSelect(t, si, f); return; }
        // SELECT ... INTO target FROM ...
        if (first == "SELECT")
        {
            int d = 0;
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--;
                if (d == 0 && t[i].IsAny("FROM", "UNION", "WHERE")) break;
                if (d == 0 && t[i].Is("INTO"))
                {
                    int j = i + 1; var name = TSql.ReadName(t, ref j, out _);
                    var sel = t.Take(i).Concat(t.Skip(j)).ToList();
                    bool temp = name.StartsWith("#") || f.TableVars.Contains(name);
                    var sql = "CREATE " + (temp ? "TEMP " : "") + "TABLE " + Tr.Q(name) + " AS " + TSql.Emit(Tr.Expr(sel));
                    if (FmtOnly) { Done(f, 0, false); return; }
                    long n = RunDdl(sql, f);
                    using (var c = Cmd("SELECT count(*) FROM " + Tr.Q(name), f)) n = (long)c.ExecuteScalar();
                    RowCount = n; Done(f, n, true, 0xC1);
                    return;
                }
            }
        }
        if (first == "INSERT" && t.Count > 1 && !t[1].Is("INTO")) t.Insert(1, new Tok(TT.Word, "INTO"));
        if (first == "WITH" && t.Count > 1 && !t[1].Is("RECURSIVE")) t.Insert(1, new Tok(TT.Word, "RECURSIVE")); // T-SQL CTEs may refer to themselves without the keyword
        if (first == "DELETE") t = RewriteDelete(t);
        if (first == "UPDATE") t = RewriteUpdate(t);
        string[] hints = first == "SELECT" ? Hints(t, f) : null;
        var tr = Tr.Expr(t);
        var sqlText = TSql.Emit(tr);
        if (FmtOnly && first != "SELECT" && first != "WITH") { Done(f, 0, false); return; }
        Query(sqlText, f, hints, send: true, isInsert: first == "INSERT", insertTable: first == "INSERT" ? InsertTarget(t) : null);
    }

    string InsertTarget(List<Tok> t) { int i = 2; return TSql.ReadName(t, ref i, out _); }

    /// <summary>Runs one SQLite statement and sends its rows (or its count) to the client.</summary>
    void Query(string sql, Frame f, string[] hints, bool send, bool isInsert = false, string insertTable = null)
    {
        using var cmd = Cmd(sql, f);
        try
        {
            using var r = cmd.ExecuteReader();
            if (r.FieldCount > 0)
            {
                var (cols, rows) = ReadAll(r, hints);
                if (send)
                {
                    Out.ColMetadata(cols);
                    var types = cols.Select(c => c.type).ToList();
                    if (!FmtOnly) foreach (var row in rows) Out.Row(types, row);
                    Done(f, FmtOnly ? 0 : rows.Count, true, 0xC1);
                }
                RowCount = rows.Count;
                while (r.NextResult()) { }
            }
            else
            {
                while (r.NextResult()) { }
                long n = r.RecordsAffected; RowCount = Math.Max(0, n);
                if (isInsert && n > 0 && insertTable != null && IsIdentityTable(insertTable))
                { using var c2 = Db.CreateCommand(); c2.CommandText = "SELECT last_insert_rowid()"; Identity = c2.ExecuteScalar(); }
                if (send) Done(f, RowCount, true, isInsert ? (ushort)0xC3 : (ushort)0xC5);
            }
        }
        catch (Exception e) { throw Wrap(e, sql); }
    }

    bool IsIdentityTable(string table)
    {
        if (table.StartsWith("#")) return tempCatalog.TryGetValue(table, out var tt) && tt.type == "identity";
        return catalog.TryGetValue(table, out var x) && x.cols.Values.Any(v => v == "IDENTITY");
    }

    /// <summary>Column type hints from the T-SQL select list (CONVERT/CAST targets, COUNT, SCOPE_IDENTITY, typed variables);
    /// "=name" for a plain column, whose result name is as written in the select list, as SQL Server gives it.</summary>
    string[] Hints(List<Tok> t, Frame f)
    {
        int i = 1; if (t.Count > i && t[i].IsAny("DISTINCT", "ALL")) i++;
        if (t.Count > i && t[i].Is("TOP")) i += t[i + 1].IsOp("(") ? TSql.Close(t, i + 1) - i + 1 : 2;
        int d = 0, end = t.Count;
        for (int k = i; k < t.Count; k++) { if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--; else if (d == 0 && t[k].IsAny(clauseEnd)) { end = k; break; } }
        var items = TSql.SplitTop(t.GetRange(i, end - i));
        var res = new string[items.Count];
        for (int k = 0; k < items.Count; k++)
        {
            var it = items[k]; if (it.Count == 0) continue;
            if (it.Any(x => x.IsOp("*")) && it.Count <= 3) return null;
            var h = it[0];
            if (it[^1].T is TT.Word or TT.QIdent && (it.Count == 1 || (it.Count == 3 && it[1].IsOp(".")))) res[k] = "=" + it[^1].S;
            else if (h.T == TT.Var) res[k] = h.S == "@__identity" ? "decimal_38_0" : f.Vars.TryGetValue(h.S, out var v) ? Tr.DeclType(v.Type ?? "") : h.S is "@__rowcount" or "@__trancount" or "@__error" or "@__spid" ? "int" : null;
            else if (h.T == TT.Word && it.Count > 1 && it[1].IsOp("("))
            {
                var n = h.S.ToUpperInvariant();
                if (n is "CONVERT" or "TRY_CONVERT") { int c = TSql.Close(it, 1); var a = TSql.SplitTop(it.GetRange(2, c - 2)); res[k] = Tr.DeclType(string.Concat(a[0].Select(x => x.S))); }
                else if (n is "CAST" or "TRY_CAST") { int c = TSql.Close(it, 1); int asAt = it.FindLastIndex(c, x => x.Is("AS")); if (asAt > 0) res[k] = Tr.DeclType(string.Concat(it.GetRange(asAt + 1, c - asAt - 1).Select(x => x.S))); }
                else if (n is "COUNT" or "LEN" or "CHARINDEX" or "DATEDIFF" or "DATEPART" or "YEAR" or "MONTH" or "DAY" or "ROW_NUMBER" or "RANK" or "DENSE_RANK" or "DATALENGTH" or "PATINDEX" or "ISNUMERIC") res[k] = "int";
                else if (n is "GETDATE" or "DATEADD" or "SYSDATETIME" or "GETUTCDATE") res[k] = "datetime";
                else if (n is "NEWID") res[k] = "uniqueidentifier";
                else if (n is "COUNT_BIG") res[k] = "bigint";
            }
        }
        return res;
    }

    void AssignSelect(List<Tok> t, int si, Frame f)
    {
        int d = 0, end = t.Count;
        for (int k = si; k < t.Count; k++) { if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--; else if (d == 0 && t[k].IsAny(clauseEnd)) { end = k; break; } }
        var items = TSql.SplitTop(t.GetRange(si, end - si));
        var targets = new List<(string v, string op)>(); var sel = t.Take(si).ToList();
        foreach (var it in items)
        {
            if (sel.Count > si) sel.Add(new Tok(TT.Op, ",", false));
            targets.Add((it[0].S, it[1].S)); sel.AddRange(it.Skip(2));
        }
        sel.AddRange(t.Skip(end));
        var sql = TSql.Emit(Tr.Expr(sel));
        if (FmtOnly) return;
        using var cmd = Cmd(sql, f);
        try
        {
            using var r = cmd.ExecuteReader(); long n = 0;
            var selfRef = targets.Select(x => x.op != "=").ToArray();
            while (r.Read())
            {
                n++;
                for (int k = 0; k < targets.Count; k++)
                {
                    if (!f.Vars.TryGetValue(targets[k].v, out var v)) throw new TdsException(137, $"Must declare the scalar variable \"{targets[k].v}\".", 15);
                    var val = r.IsDBNull(k) ? null : r.GetValue(k);
                    if (targets[k].op == "+=") val = Fn.Add(v.Value, val);
                    v.Value = Coerce(v.Type, val);
                }
            }
            RowCount = n;
        }
        catch (Exception e) { throw Wrap(e, sql); }
    }

    /// <summary>DELETE T WHERE.. -> DELETE FROM T WHERE..; DELETE a FROM T a JOIN .. -> DELETE FROM T WHERE rowid IN (SELECT a.rowid FROM ..).</summary>
    List<Tok> RewriteDelete(List<Tok> t)
    {
        int i = 1; if (t.Count > i && t[i].Is("TOP")) t.RemoveRange(i, t[i + 1].IsOp("(") ? TSql.Close(t, i + 1) - i + 1 : 2);
        if (t.Count > 1 && t[1].Is("FROM"))
        {
            int j = 2; TSql.ReadName(t, ref j, out _);
            int fromAt = FindTop(t, "FROM", j);
            if (fromAt < 0) return t;
            t.RemoveAt(1); // DELETE alias FROM ... (written as DELETE FROM alias FROM ...)
        }
        int a = 1; var alias = TSql.ReadName(t, ref a, out _);
        int from2 = FindTop(t, "FROM", a);
        if (from2 < 0) { t.Insert(1, new Tok(TT.Word, "FROM")); return t; }
        var rest = t.Skip(from2 + 1).ToList();
        int p = 0; var tbl = TSql.ReadName(rest, ref p, out _); string al = tbl;
        if (p < rest.Count && rest[p].Is("AS")) p++;
        if (p < rest.Count && rest[p].IsName) al = rest[p].S;
        string target = tbl;
        if (!alias.Equals(al, StringComparison.OrdinalIgnoreCase) && !alias.Equals(tbl, StringComparison.OrdinalIgnoreCase))
        {   // alias of a later joined table
            for (int k = 0; k + 1 < rest.Count; k++)
                if (rest[k].IsName && (rest[k + 1].S.Equals(alias, StringComparison.OrdinalIgnoreCase) || (rest[k + 1].Is("AS") && k + 2 < rest.Count && rest[k + 2].S.Equals(alias, StringComparison.OrdinalIgnoreCase)))) { target = rest[k].S; break; }
        }
        var o = TSql.Tokenize($"DELETE FROM {Tr.Q(target)} WHERE rowid IN (SELECT {Tr.Q(alias)}.rowid FROM");
        o.AddRange(rest); o.Add(new Tok(TT.Op, ")", false));
        return o;
    }

    /// <summary>UPDATE a SET .. FROM T a JOIN .. WHERE .. -> UPDATE T AS __u SET .. FROM T a JOIN .. WHERE __u.rowid = a.rowid AND (..).</summary>
    List<Tok> RewriteUpdate(List<Tok> t)
    {
        if (t.Count > 1 && t[1].Is("TOP")) t.RemoveRange(1, t[2].IsOp("(") ? TSql.Close(t, 2) : 2);
        int setAt = FindTop(t, "SET", 1); if (setAt < 0) return t;
        int fromAt = FindTop(t, "FROM", setAt); if (fromAt < 0) return t;
        int a = 1; var alias = TSql.ReadName(t, ref a, out _);
        int whereAt = FindTop(t, "WHERE", fromAt);
        var fromPart = t.GetRange(fromAt + 1, (whereAt < 0 ? t.Count : whereAt) - fromAt - 1);
        // find the real table of the alias
        string target = alias;
        for (int k = 0; k < fromPart.Count; k++)
        {
            if (!fromPart[k].IsName) continue;
            int n = k + 1; if (n < fromPart.Count && fromPart[n].Is("AS")) n++;
            if (n < fromPart.Count && fromPart[n].S.Equals(alias, StringComparison.OrdinalIgnoreCase) && (k == 0 || !fromPart[k - 1].IsOp("."))) { target = fromPart[k].S; break; }
        }
        var sets = t.GetRange(setAt + 1, fromAt - setAt - 1);
        // strip alias. qualifier on assigned columns
        var items = TSql.SplitTop(sets); var ns = new List<Tok>();
        foreach (var it in items)
        {
            if (ns.Count > 0) ns.Add(new Tok(TT.Op, ",", false));
            var x = it; if (x.Count > 2 && x[1].IsOp(".") && !x[2].IsOp(".")) x = x.Skip(2).ToList();
            ns.AddRange(x);
        }
        var o = TSql.Tokenize($"UPDATE {Tr.Q(target)} AS __u SET"); o.AddRange(ns);
        o.Add(new Tok(TT.Word, "FROM")); o.AddRange(fromPart);
        o.AddRange(TSql.Tokenize($"WHERE __u.rowid = {Tr.Q(alias)}.rowid"));
        if (whereAt >= 0) { o.AddRange(TSql.Tokenize("AND (")); o.AddRange(t.Skip(whereAt + 1)); o.Add(new Tok(TT.Op, ")", false)); }
        return o;
    }

    static int FindTop(List<Tok> t, string kw, int from)
    {
        int d = 0;
        for (int i = from; i < t.Count; i++) { if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--; else if (d == 0 && t[i].Is(kw)) return i; }
        return -1;
    }

    // ---------------------------------------------------------------- result sets: SQLite values -> TDS types
    static (List<(string, ColType type)>, List<object[]>) ReadAll(SqliteDataReader r, string[] hints)
    {
        int n = r.FieldCount;
        var decl = new string[n]; var names = new string[n];
        for (int i = 0; i < n; i++)
        {
            names[i] = r.GetName(i);
            string d = null; try { d = r.GetDataTypeName(i); } catch { }
            decl[i] = d == "BLOB" ? null : d;
        }
        var rows = new List<object[]>();
        while (r.Read()) { var v = new object[n]; r.GetValues(v); for (int i = 0; i < n; i++) if (v[i] is DBNull) v[i] = null; rows.Add(v); }
        var cols = new List<(string, ColType)>();
        for (int i = 0; i < n; i++)
        {
            string h = hints != null && hints.Length == n ? hints[i] : null;
            if (h != null && h.StartsWith('=')) { if (h.Substring(1).Equals(names[i], StringComparison.OrdinalIgnoreCase)) names[i] = h.Substring(1); h = null; }
            var isExpr = Regex.IsMatch(names[i], @"[()'+*/=|@]|^-?\d") ;
            var ct = Choose(decl[i], h, rows, i, isExpr);
            for (int k = 0; k < rows.Count; k++)
            {
                try { rows[k][i] = ct.Convert(rows[k][i]); }
                catch { ct = Text(rows, i); for (int q = 0; q < rows.Count; q++) rows[q][i] = ct.Convert(rows[q][i]); break; }
            }
            if (ct.Kind == TK.Int && ct.Size == 4 && rows.Any(x => x[i] is long l && (l > int.MaxValue || l < int.MinValue))) ct = ColType.Of(TK.Int, 8);
            if (ct.Kind == TK.Int && ct.Size < 4 && rows.Any(x => x[i] is long l && (l > (ct.Size == 1 ? 255 : short.MaxValue) || l < (ct.Size == 1 ? 0 : short.MinValue)))) ct = ColType.Of(TK.Int, 8);
            if (ct.Kind is TK.NVarChar && rows.Any(x => x[i] is string s && s.Length > 4000)) ct.Max = true;
            if (ct.Kind is TK.VarBinary && rows.Any(x => x[i] is byte[] b && b.Length > 8000)) ct.Max = true;
            cols.Add((isExpr && decl[i] == null ? "" : names[i], ct));
        }
        return (cols, rows);
    }

    static ColType Text(List<object[]> rows, int i)
    {
        for (int q = 0; q < rows.Count; q++) if (rows[q][i] != null && rows[q][i] is not string && rows[q][i] is not byte[]) rows[q][i] = Values.ToText(rows[q][i]);
        return rows.Any(x => x[i] is byte[]) ? ColType.Of(TK.VarBinary) : ColType.Of(TK.NVarChar);
    }

    public static ColType FromDecl(string d)
    {
        if (string.IsNullOrEmpty(d)) return null;
        var p = d.ToLowerInvariant().Split('_'); var b = p[0];
        switch (b)
        {
            case "int": case "integer": return ColType.Of(TK.Int, 4);
            case "bigint": return ColType.Of(TK.Int, 8);
            case "smallint": return ColType.Of(TK.Int, 2);
            case "tinyint": return ColType.Of(TK.Int, 1);
            case "bit": return ColType.Of(TK.Bit, 1);
            case "float": case "real": case "double": return ColType.Of(TK.Float, 8);
            case "decimal": case "numeric":
                {
                    byte pr = p.Length > 1 && byte.TryParse(p[1], out var x) ? x : (byte)18, sc = p.Length > 2 && byte.TryParse(p[2], out var y) ? y : (byte)0;
                    return ColType.Dec(pr, sc);
                }
            case "money": case "smallmoney": return ColType.Of(TK.Money, 8);
            case "datetime": case "smalldatetime": case "datetime2": case "datetimeoffset": return ColType.Of(TK.DateTime, 8);
            case "date": return ColType.Of(TK.Date);
            case "time": return ColType.Of(TK.Time);
            case "uniqueidentifier": return ColType.Of(TK.Guid, 16);
            case "varbinary": case "binary": case "image": case "timestamp": case "rowversion": return new ColType { Kind = TK.VarBinary, Max = b == "image" || (p.Length > 1 && p[1] == "max") };
            case "nvarchar": case "varchar": case "char": case "nchar": case "text": case "ntext": case "sysname": case "xml": case "sql":
                return new ColType { Kind = TK.NVarChar, Max = b is "text" or "ntext" or "xml" || (p.Length > 1 && p[1] == "max") };
        }
        return null;
    }

    static ColType Choose(string decl, string hint, List<object[]> rows, int i, bool isExpr)
    {
        var ct = decl is "INTEGER" or "REAL" or "TEXT" or "NUM" or "INT" or "" ? null : FromDecl(decl);
        if (ct == null && decl is "INT" or "INTEGER" && !isExpr) ct = ColType.Of(TK.Int, 4);
        if (ct == null && hint != null) ct = FromDecl(hint);
        if (ct != null) return ct;
        bool anyD = false, anyS = false, anyB = false, anyL = false;
        foreach (var row in rows) { var v = row[i]; if (v is long) anyL = true; else if (v is double) anyD = true; else if (v is string) anyS = true; else if (v is byte[]) anyB = true; }
        if (anyS || (anyB && (anyL || anyD))) return Text(rows, i);
        if (anyB) return ColType.Of(TK.VarBinary);
        if (anyD) return ColType.Of(TK.Float, 8);
        if (anyL) return ColType.Of(TK.Int, 4);
        return ColType.Of(TK.NVarChar);
    }

    // ---------------------------------------------------------------- EXEC and procedures
    void ExecStmt(List<Tok> t, Frame f)
    {
        int i = 1; string retVar = null;
        if (i + 1 < t.Count && t[i].T == TT.Var && t[i + 1].IsOp("=")) { retVar = t[i].S; i += 2; }
        if (i < t.Count && t[i].IsOp("("))
        {   // EXEC ('sql' + @x)
            int c = TSql.Close(t, i); var sql = Values.ToText(Eval(t.GetRange(i + 1, c - i - 1), f));
            var inner = new Frame { InProc = f.InProc, Proc = f.Proc };
            try { ExecList(TSql.Parse(sql), inner); } finally { DropTableVars(inner); }
            return;
        }
        if (i < t.Count && t[i].T == TT.Var && (i + 1 >= t.Count || !t[i + 1].IsOp("=")))
        {   // EXEC @procName
            var pn = Values.ToText(Eval(new List<Tok> { t[i] }, f)); t = t.ToList(); t[i] = new Tok(TT.QIdent, pn);
        }
        var name = TSql.ReadName(t, ref i, out _);
        var args = new List<(string name, object value, bool output, string outVar)>();
        foreach (var a in TSql.SplitTop(t.Skip(i).ToList()))
        {
            if (a.Count == 0) continue;
            string pn = null; var x = a;
            if (x.Count > 2 && x[0].T == TT.Var && x[1].IsOp("=")) { pn = x[0].S; x = x.Skip(2).ToList(); }
            bool output = x.Count > 1 && x[^1].IsAny("OUTPUT", "OUT"); if (output) x = x.Take(x.Count - 1).ToList();
            string outVar = output && x.Count == 1 && x[0].T == TT.Var ? x[0].S : null;
            object v = x.Count == 1 && x[0].Is("DEFAULT") ? Dflt : x.Count == 1 && x[0].T == TT.Word && !x[0].Is("NULL") ? x[0].S : Eval(x, f);
            args.Add((pn, v, output, outVar));
        }
        var (ret, outs) = CallProc(name, args, f);
        foreach (var a in args) if (a.outVar != null && outs.TryGetValue(a.name ?? "", out var ov) && f.Vars.TryGetValue(a.outVar, out var vv)) vv.Value = Coerce(vv.Type, ov);
        // positional output params
        if (retVar != null && f.Vars.TryGetValue(retVar, out var rv)) rv.Value = ret;
    }
    static readonly object Dflt = new();

    /// <summary>Calls a stored procedure (user-defined from __stub_procs, or a system one the client uses).</summary>
    public (long ret, Dictionary<string, object> outs) CallProc(string name, List<(string name, object value, bool output, string outVar)> args, Frame caller, bool fromRpc = false)
    {
        var outs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var ln = name.ToLowerInvariant();
        if (ln == "sp_executesql")
        {
            var sql = Values.ToText(args.Count > 0 ? args[0].value : null) ?? "";
            var decl = args.Count > 1 ? Values.ToText(args[1].value) ?? "" : "";
            var f = new Frame { InProc = true };
            var declared = ParseParamDecl(decl);
            int pos = 2;
            foreach (var d in declared)
            {
                var a = args.Skip(2).FirstOrDefault(x => x.name != null && x.name.Equals(d.name, StringComparison.OrdinalIgnoreCase));
                if (a.name == null && pos < args.Count && args[pos].name == null) a = args[pos];
                pos++;
                f.Vars[d.name] = new Var { Type = d.type, Value = a.value == Dflt ? null : Coerce(d.type, a.value) };
            }
            depth++; bool nc = NoCount;
            try { ExecList(TSql.Parse(sql), f); }
            finally { depth--; NoCount = nc; DropTableVars(f); }
            foreach (var d in declared) if (d.output) outs[d.name] = f.Vars[d.name].Value;
            ProcEnd(0, fromRpc);
            return (0, outs);
        }
        if (ln.StartsWith("sp_tablecollations"))
        {
            var tn = TSql.CleanName(Values.ToText(args[0].value));
            var sch = tn.StartsWith("#") ? "temp." : "";
            // The collation columns are always NULL here; SQL Server reports each column's actual
            // collation.
            Query($"SELECT cid + 1 AS colid, name, CAST(NULL AS BLOB) AS tds_collation_100, CAST(NULL AS TEXT) AS collation_name FROM {sch}pragma_table_info('{tn.Replace("'", "''")}')", new Frame { InProc = true },
                new[] { "int", "nvarchar", "varbinary", "nvarchar" }, true);
            ProcEnd(0, fromRpc); return (0, outs);
        }
        var def = GetProc(name);
        if (def == null)
        {
            if (ln.StartsWith("sp_") || ln.StartsWith("xp_")) { ProcEnd(0, fromRpc); return (0, outs); } // other system procedures: accepted, no effect
            throw new TdsException(2812, $"Could not find stored procedure '{name}'.");
        }
        var pf = new Frame { InProc = true, Proc = def.Name };
        for (int k = 0; k < def.Params.Count; k++)
        {
            var p = def.Params[k];
            var a = args.FirstOrDefault(x => x.name != null && x.name.Equals(p.name, StringComparison.OrdinalIgnoreCase));
            if (a.name == null && k < args.Count && args[k].name == null) a = args[k];
            object v;
            if (a.name == null && !(k < args.Count && args[k].name == null) || a.value == Dflt)
            {
                if (p.dflt == null && !p.output) throw new TdsException(201, $"Procedure or function '{def.Name}' expects parameter '{p.name}', which was not supplied.");
                v = p.dflt == null ? null : Eval(p.dflt, new Frame());
            }
            else v = a.value;
            pf.Vars[p.name] = new Var { Type = p.type, Value = Coerce(p.type, v) };
        }
        depth++;
        if (depth > 32) throw new TdsException(217, "Maximum stored procedure nesting level exceeded (limit 32).");
        bool noCount = NoCount; // SET options made inside a procedure end with it
        try { ExecList(def.Body, pf); }
        finally { depth--; NoCount = noCount; DropTableVars(pf); }
        foreach (var p in def.Params) if (p.output) outs[p.name] = pf.Vars[p.name].Value;
        long ret = pf.Return == null ? 0 : Convert.ToInt64(pf.Return);
        ProcEnd(ret, fromRpc);
        return (ret, outs);
    }

    void ProcEnd(long ret, bool fromRpc)
    {
        if (fromRpc) return; // the RPC caller writes RETURNSTATUS/RETURNVALUE/DONEPROC itself
        Out.ReturnStatus((int)ret);
        Out.Done(0xFE, TdsWriter.DONE_MORE | (TranCount > 0 ? TdsWriter.DONE_INXACT : 0), 0xE0, 0);
    }

    static List<(string name, string type, List<Tok> dflt, bool output)> ParseParamDecl(string decl)
    {
        var r = new List<(string, string, List<Tok>, bool)>();
        foreach (var it in TSql.SplitTop(TSql.Tokenize(decl)))
        {
            if (it.Count == 0 || it[0].T != TT.Var) continue;
            int j = 1; if (j < it.Count && it[j].Is("AS")) j++;
            int eq = it.FindIndex(x => x.IsOp("="));
            int end = it.Count; while (end > j && it[end - 1].IsAny("OUTPUT", "OUT", "READONLY", "VARYING")) end--;
            bool output = it.Skip(end).Any(x => x.IsAny("OUTPUT", "OUT"));
            var type = string.Join("", it.Skip(j).Take((eq < 0 ? end : eq) - j).Select(x => x.S));
            var dflt = eq < 0 ? null : it.Skip(eq + 1).Take(end - eq - 1).ToList();
            r.Add((it[0].S, type, dflt, output));
        }
        return r;
    }

    ProcDef GetProc(string name)
    {
        if (procCache.TryGetValue(name, out var d)) return d;
        using var cmd = Db.CreateCommand(); cmd.CommandText = "SELECT name, params, body FROM __stub_procs WHERE name = $n"; cmd.Parameters.AddWithValue("$n", name);
        using var r = cmd.ExecuteReader();
        if (!r.Read()) return null;
        d = new ProcDef { Name = r.GetString(0), Params = ParseParamDecl(r.GetString(1)), Body = TSql.Parse(r.GetString(2)) };
        procCache[name] = d; return d;
    }

    void InsertExec(List<Tok> t, Frame f)
    {
        int ex = t.FindIndex(x => x.IsAny("EXEC", "EXECUTE"));
        var save = Out; Out = new TdsWriter();
        try { ExecStmt(t.Skip(ex).ToList(), f); }
        finally { var buf = Out; Out = save; InsertFromTokens(t.Take(ex).ToList(), buf, f); }
    }

    void InsertFromTokens(List<Tok> head, TdsWriter captured, Frame f)
    {
        // re-run: simplest is to parse the captured rows back (we wrote them ourselves)
        var r = new TdsReader(captured.M.ToArray()); List<ColType> types = null; var rows = new List<object[]>();
        while (!r.End)
        {
            byte tok = r.U8();
            if (tok == 0x81) { int n = r.U16(); types = new(); for (int i = 0; i < n; i++) { r.U32(); r.U16(); types.Add(ColType.Read(r)); r.BVarChar(); } }
            else if (tok == 0xD1) rows.Add(types.Select(x => x.ReadValue(r)).ToArray());
            else if (tok is 0xFD or 0xFE or 0xFF) r.Bytes(12);
            else if (tok == 0x79) r.U32();
            else break;
        }
        if (rows.Count == 0) { Done(f, 0, true); return; }
        var sql = TSql.Emit(Tr.Expr(Tr.Names(head, f.TableVars))) + " VALUES (" + string.Join(",", Enumerable.Range(0, types.Count).Select(i => "$p" + i)) + ")";
        foreach (var row in rows)
        {
            using var c = Cmd(sql, f);
            for (int i = 0; i < row.Length; i++) c.Parameters.AddWithValue("$p" + i, Values.ToDb(row[i]));
            c.ExecuteNonQuery();
        }
        RowCount = rows.Count; Done(f, rows.Count, true);
    }

    // ---------------------------------------------------------------- cursors
    void CursorStmt(List<Tok> t, Frame f)
    {
        var k = t[0].S.ToUpperInvariant(); int i = 1;
        if (k == "FETCH") { while (i < t.Count && t[i].IsAny("NEXT", "FROM", "GLOBAL")) i++; }
        else if (i < t.Count && t[i].Is("GLOBAL")) i++;
        var name = t[i].S;
        if (!cursors.TryGetValue(name, out var c)) throw new TdsException(16916, $"A cursor with the name '{name}' does not exist.");
        switch (k)
        {
            case "OPEN":
                {
                    // OPEN reads every row at once, so changes made to the tables afterwards never
                    // show in FETCH; in SQL Server only STATIC or INSENSITIVE cursors behave like
                    // that.
                    var sql = TSql.Emit(Tr.Expr(Tr.Names(c.Toks, f.TableVars)));
                    using var cmd = Cmd(sql, f); using var r = cmd.ExecuteReader();
                    c.Rows = new(); while (r.Read()) { var v = new object[r.FieldCount]; r.GetValues(v); c.Rows.Add(v.Select(x => x is DBNull ? null : x).ToArray()); }
                    c.Pos = 0; break;
                }
            case "FETCH":
                {
                    int into = t.FindIndex(x => x.Is("INTO"));
                    var vars = into < 0 ? new List<string>() : TSql.SplitTop(t.Skip(into + 1).ToList()).Select(x => x[0].S).ToList();
                    if (c.Rows == null || c.Pos >= c.Rows.Count) { fetchStatus = -1; break; }
                    var row = c.Rows[c.Pos++]; fetchStatus = 0;
                    for (int q = 0; q < vars.Count && q < row.Length; q++) if (f.Vars.TryGetValue(vars[q], out var v)) v.Value = Coerce(v.Type, row[q]);
                    break;
                }
            case "CLOSE": c.Rows = null; break;
            case "DEALLOCATE": cursors.Remove(name); break;
        }
    }

    // ---------------------------------------------------------------- transactions
    void TranStmt(List<Tok> t)
    {
        var k = t[0].S.ToUpperInvariant();
        string name = t.Count > 2 && !t[^1].IsAny("TRAN", "TRANSACTION", "WORK") ? t[^1].S : null;
        if (k == "BEGIN") BeginTran();
        else if (k == "COMMIT") CommitTran();
        else if (k == "SAVE") { if (name != null) Run(Db, "SAVEPOINT " + Tr.Q(name)); }
        else if (name != null && TranCount > 0 && savepoints.Contains(name)) Run(Db, "ROLLBACK TO " + Tr.Q(name));
        else RollbackTran();
    }
    readonly HashSet<string> savepoints = new(StringComparer.OrdinalIgnoreCase);

    public void BeginTran()
    {
        if (TranCount == 0)
        {
            // BEGIN IMMEDIATE takes SQLite's single write lock for the whole file, so every other
            // session's writes wait until this one commits or rolls back; SQL Server locks only
            // the rows and pages the transaction touches.
            try { Run(Db, "BEGIN IMMEDIATE"); } catch (Exception e) { throw Wrap(e); }
            tranId = Interlocked.Increment(ref tranSeq);
            Out.EnvChange(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
        }
        TranCount++;
    }
    public void CommitTran()
    {
        if (TranCount == 0) throw new TdsException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranCount == 0)
        {
            try { Run(Db, "COMMIT"); } catch (Exception e) { TranCount = 1; throw Wrap(e); }
            Out.EnvChange(9, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
        }
    }
    public void RollbackTran()
    {
        if (TranCount == 0) throw new TdsException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TranCount = 0; try { Run(Db, "ROLLBACK"); } catch { }
        Out.EnvChange(10, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
    }

    // ---------------------------------------------------------------- DDL
    long RunDdl(string sql, Frame f)
    {
        using var cmd = Cmd(sql, f);
        try { var n = cmd.ExecuteNonQuery(); RefreshCatalog(sql.Contains("TEMP ", StringComparison.OrdinalIgnoreCase) || sql.Contains("temp.", StringComparison.OrdinalIgnoreCase) || sql.Contains("\"#") || sql.Contains("\"@")); return n; }
        catch (Exception e) { throw Wrap(e, sql); }
    }

    void Ddl(StSimple st, Frame f)
    {
        var raw = st.Toks; var t = Tr.Names(raw, f.TableVars);
        var k = t[0].S.ToUpperInvariant();
        int i = 1; if (t.Count > i && t[i].Is("OR") && t[i + 1].Is("ALTER")) i += 2;
        var what = t.Count > i ? t[i].S.ToUpperInvariant() : "";
        // TRUNCATE runs as a plain DELETE, so an identity column goes on counting from its last
        // value; SQL Server's TRUNCATE TABLE resets it to the seed.
        if (k == "TRUNCATE") { int j = 2; var n = TSql.ReadName(t, ref j, out _); RunDdl("DELETE FROM " + Tr.Q(n), f); Done(f, 0, false); return; }
        if (what is "PROC" or "PROCEDURE") { if (k == "DROP") DropObjects(t, i + 1, "proc", f); else CreateProc(st, i + 1, f); Done(f, 0, false); return; }
        if (k == "DROP")
        {
            // DROP of a function, trigger, type, schema, statistics, synonym or default succeeds
            // without doing anything, just as the matching CREATE is ignored; SQL Server removes
            // the object, or raises error 3701 if it does not exist.
            string type = what switch { "TABLE" => "TABLE", "VIEW" => "VIEW", "INDEX" => "INDEX", "TRIGGER" or "FUNCTION" or "TYPE" or "SCHEMA" or "STATISTICS" or "SYNONYM" or "DEFAULT" => null, _ => "?" };
            if (type == "?") throw new TdsException(102, $"Incorrect syntax near '{t[i].S}'.");
            if (type != null) DropObjects(t, i + 1, type, f);
            Done(f, 0, false); return;
        }
        switch (what)
        {
            case "TABLE":
                if (k == "CREATE")
                {
                    var (sql, seed, name) = Tr.CreateTable(t, false);
                    RunDdl(sql, f);
                    if (seed > 1) RunDdl($"INSERT INTO sqlite_sequence(name, seq) VALUES ('{name.Replace("'", "''")}', {seed - 1})", f);
                    if (!name.StartsWith("#")) StoreTriggers(name, true);
                }
                else AlterTable(t, f);
                break;
            case "VIEW":
                {
                    int j = i + 1; var name = TSql.ReadName(t, ref j, out _);
                    int asAt = FindTop(t, "AS", j);
                    var body = t.Skip(asAt + 1).ToList();
                    if (k == "ALTER" || (i > 1)) RunDdl("DROP VIEW IF EXISTS " + Tr.Q(name), f);
                    RunDdl("CREATE VIEW " + Tr.Q(name) + " AS " + TSql.Emit(Tr.Expr(body)), f);
                    break;
                }
            case "UNIQUE": case "INDEX": case "CLUSTERED": case "NONCLUSTERED":
                {
                    if (k != "CREATE") break;
                    bool uniq = t.Skip(i).TakeWhile(x => !x.Is("INDEX")).Any(x => x.Is("UNIQUE"));
                    int ix = t.FindIndex(x => x.Is("INDEX")); int j = ix + 1; var iname = TSql.ReadName(t, ref j, out _);
                    j++; var tbl = TSql.ReadName(t, ref j, out _);
                    int c = TSql.Close(t, j);
                    var cols = TSql.SplitTop(t.GetRange(j + 1, c - j - 1)).Select(x => Tr.Q(x[0].S) + (x.Count > 1 && x[1].Is("DESC") ? " DESC" : ""));
                    RunDdl($"CREATE {(uniq ? "UNIQUE " : "")}INDEX IF NOT EXISTS {Tr.Q(tbl + "_" + iname)} ON {Tr.Q(tbl)} ({string.Join(", ", cols)})", f);
                    break;
                }
            default: break; // FUNCTION, TRIGGER, TYPE, SCHEMA, LOGIN, USER, DATABASE, STATISTICS...: accepted, no effect here
        }
        Done(f, 0, false);
    }

    void DropObjects(List<Tok> t, int i, string type, Frame f)
    {
        if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) i += 2;
        foreach (var part in TSql.SplitTop(t.Skip(i).ToList()))
        {
            int j = 0; var name = TSql.ReadName(part, ref j, out _);
            // Dropping a procedure that does not exist is not an error here, with or without IF
            // EXISTS; SQL Server raises error 3701 unless IF EXISTS is given.
            if (type == "proc")
            {
                using var cmd = Db.CreateCommand(); cmd.CommandText = "DELETE FROM __stub_procs WHERE name = $n"; cmd.Parameters.AddWithValue("$n", name); cmd.ExecuteNonQuery();
                procCache.TryRemove(name, out _); RefreshCatalog(false); continue;
            }
            if (type == "INDEX" && j < part.Count && part[j].Is("ON")) { j++; var tbl = TSql.ReadName(part, ref j, out _); name = tbl + "_" + name; }
            else if (type == "INDEX" && part.Count > 2) { name = part[0].S + "_" + name; }
            bool exists = type != "INDEX" && (name.StartsWith("#") || f.TableVars.Contains(name) ? tempCatalog.ContainsKey(name) : catalog.ContainsKey(name));
            if (type != "INDEX" && !exists && !t.Any(x => x.Is("IF"))) throw new TdsException(3701, $"Cannot drop the {type.ToLowerInvariant()} '{name}', because it does not exist or you do not have permission.", 11);
            RunDdl($"DROP {type} IF EXISTS {(name.StartsWith("#") ? "temp." : "")}{Tr.Q(name)}", f);
        }
    }

    void CreateProc(StSimple st, int i, Frame f)
    {
        var t = st.Toks;
        int j = i; var name = TSql.ReadName(t, ref j, out _);
        if (j < t.Count && t[j].IsOp(";")) j += 2;
        int asAt = -1, d = 0;
        for (int q = j; q < t.Count; q++) { if (t[q].IsOp("(")) d++; else if (t[q].IsOp(")")) d--; else if (d == 0 && t[q].Is("AS")) { asAt = q; break; } }
        if (asAt < 0) throw new TdsException(102, "Incorrect syntax near the end of the CREATE PROCEDURE statement.");
        var ps = t.GetRange(j, asAt - j);
        int w = FindTop(ps, "WITH", 0); if (w >= 0) ps = ps.Take(w).ToList();
        if (ps.Count > 1 && ps[0].IsOp("(") && TSql.Close(ps, 0) == ps.Count - 1) ps = ps.GetRange(1, ps.Count - 2);
        var paramText = string.Join(" ", ps.Select(x => x.T == TT.Str ? x.Text : x.T == TT.QIdent ? x.S : x.S)).Replace(" ( ", "(").Replace(" )", ")");
        paramText = ParamText(ps);
        var body = asAt + 1 < t.Count ? st.Src.Substring(t[asAt + 1].Pos) : "";
        TSql.Parse(body); // syntax check now, as SQL Server does
        using var cmd = Db.CreateCommand();
        cmd.CommandText = "INSERT OR REPLACE INTO __stub_procs(name, params, body) VALUES ($n, $p, $b)";
        cmd.Parameters.AddWithValue("$n", name); cmd.Parameters.AddWithValue("$p", paramText); cmd.Parameters.AddWithValue("$b", body);
        cmd.ExecuteNonQuery();
        procCache.TryRemove(name, out _); RefreshCatalog(false);
    }

    static string ParamText(List<Tok> ps)
    {
        var sb = new StringBuilder();
        foreach (var x in ps) { if (sb.Length > 0 && x.Sp) sb.Append(' '); sb.Append(x.T == TT.QIdent ? x.S : x.Text); }
        return sb.ToString();
    }

    void AlterTable(List<Tok> t, Frame f)
    {
        int j = 2; var tbl = TSql.ReadName(t, ref j, out _);
        while (j < t.Count && t[j].IsAny("WITH", "CHECK", "NOCHECK")) j++;
        if (j >= t.Count) return;
        if (t[j].Is("ADD"))
        {
            var rest = t.Skip(j + 1).ToList();
            foreach (var item in TSql.SplitTop(rest))
            {
                int q = 0; if (item[0].Is("CONSTRAINT")) q = 2;
                if (item[q].Is("DEFAULT"))
                {   // ADD CONSTRAINT DF DEFAULT (expr) FOR col: rewrite the stored CREATE TABLE text
                    int forAt = item.FindIndex(x => x.Is("FOR"));
                    var col = item[forAt + 1].S; var dflt = Tr.DefaultExpr(item.GetRange(q + 1, forAt - q - 1));
                    SetDefault(tbl, col, dflt, f);
                    continue;
                }
                // PRIMARY KEY, FOREIGN KEY and CHECK constraints added by ALTER TABLE are skipped
                // and never enforced; SQL Server checks the existing rows and enforces the
                // constraint from then on.
                if (item[q].IsAny("PRIMARY", "FOREIGN", "CHECK")) continue;
                if (item[q].Is("UNIQUE"))
                {
                    int p = item.FindIndex(x => x.IsOp("(")); int c = TSql.Close(item, p);
                    var cols = TSql.SplitTop(item.GetRange(p + 1, c - p - 1)).Select(x => Tr.Q(x[0].S));
                    RunDdl($"CREATE UNIQUE INDEX IF NOT EXISTS {Tr.Q(tbl + "_" + (q == 2 ? item[1].S : "uq"))} ON {Tr.Q(tbl)} ({string.Join(", ", cols)})", f);
                    continue;
                }
                var ct = new List<Tok>(TSql.Tokenize("CREATE TABLE x (")); ct.AddRange(item); ct.Add(new Tok(TT.Op, ")"));
                var (sql, _, _) = Tr.CreateTable(ct, false);
                var coldef = sql.Substring(sql.IndexOf('(') + 1); coldef = coldef.Substring(0, coldef.Length - 1);
                coldef = coldef.Replace(" NOT NULL", coldef.Contains("DEFAULT") ? " NOT NULL" : "");
                RunDdl($"ALTER TABLE {Tr.Q(tbl)} ADD COLUMN {coldef}", f);
            }
            StoreTriggers(tbl, true); return;
        }
        if (t[j].Is("DROP"))
        {
            // DROP CONSTRAINT returns with no effect; SQL Server removes the constraint.
            j++; if (j < t.Count && t[j].Is("CONSTRAINT")) return;
            if (j < t.Count && t[j].Is("COLUMN")) j++;
            StoreTriggers(tbl, false);
            foreach (var item in TSql.SplitTop(t.Skip(j).ToList())) RunDdl($"ALTER TABLE {Tr.Q(tbl)} DROP COLUMN {Tr.Q(item[0].S)}", f);
            StoreTriggers(tbl, true); return;
        }
        // ALTER COLUMN, SET (...), NOCHECK CONSTRAINT ...: accepted, no effect (SQLite keeps values of any type)
    }

    /// <summary>Triggers that convert what insert, update and bulk copy store in int, bit and date columns to the column's type,
    /// as SQL Server does ('' into datetime is 1900-01-01, 'true' into bit is 1, dates in one form).</summary>
    void StoreTriggers(string tbl, bool create)
    {
        foreach (var ev in new[] { "INSERT", "UPDATE" }) Run(Db, $"DROP TRIGGER IF EXISTS {Tr.Q("__stub_" + ev + "_" + tbl)}");
        if (!create || tbl.StartsWith("#")) return;
        var cols = new List<(string name, string type)>();
        using (var c = Db.CreateCommand())
        {
            c.CommandText = "SELECT name, type FROM pragma_table_info($n)"; c.Parameters.AddWithValue("$n", tbl);
            using var r = c.ExecuteReader();
            while (r.Read()) if (Tr.StoreType(r.GetString(1)) is string st) cols.Add((Tr.Q(r.GetString(0)), st));
        }
        if (cols.Count == 0) return;
        var when = string.Join(" OR ", cols.Select(x => $"NEW.{x.name} IS NOT tsql_convert('{x.type}', NEW.{x.name}, NULL) COLLATE BINARY"));
        var set = string.Join(", ", cols.Select(x => $"{x.name} = tsql_convert('{x.type}', {x.name}, NULL)"));
        foreach (var ev in new[] { "INSERT", "UPDATE" })
            Run(Db, $"CREATE TRIGGER {Tr.Q("__stub_" + ev + "_" + tbl)} AFTER {ev} ON {Tr.Q(tbl)} FOR EACH ROW WHEN {when} BEGIN UPDATE {Tr.Q(tbl)} SET {set} WHERE rowid = NEW.rowid; END");
    }

    void SetDefault(string tbl, string col, string dflt, Frame f)
    {
        string sql;
        using (var c = Db.CreateCommand()) { c.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND name = $n"; c.Parameters.AddWithValue("$n", tbl); sql = c.ExecuteScalar() as string; }
        if (sql == null) throw new TdsException(4902, $"Cannot find the object \"{tbl}\" because it does not exist or you do not have permissions.");
        var rx = new Regex("(\"" + Regex.Escape(col.Replace("\"", "\"\"")) + "\" [^ ,)]+)( DEFAULT \\((?:[^()]|\\([^()]*\\))*\\))?", RegexOptions.IgnoreCase);
        var nsql = rx.Replace(sql, m => m.Groups[1].Value + " DEFAULT (" + dflt + ")", 1);
        if (nsql == sql) return;
        bool own = TranCount == 0;
        using var c2 = Db.CreateCommand();
        c2.CommandText = "PRAGMA writable_schema=ON; UPDATE sqlite_master SET sql = $s WHERE type='table' AND name = $n; PRAGMA writable_schema=OFF;";
        c2.Parameters.AddWithValue("$s", nsql); c2.Parameters.AddWithValue("$n", tbl);
        try
        {
            using (var c3 = Db.CreateCommand()) { c3.CommandText = "PRAGMA schema_version"; var v = (long)c3.ExecuteScalar(); c2.ExecuteNonQuery(); c3.CommandText = $"PRAGMA schema_version={v + 1}"; c3.ExecuteNonQuery(); }
        }
        catch (Exception e) { Console.Error.WriteLine($"warning: default for {tbl}.{col} not set: {e.Message}"); }
    }

    // ---------------------------------------------------------------- catalog cache (OBJECT_ID, OBJECTPROPERTY, COL_LENGTH)
    void RefreshCatalog(bool temp)
    {
        var d = new Dictionary<string, (string type, Dictionary<string, string> cols)>(StringComparer.OrdinalIgnoreCase);
        using (var cmd = Db.CreateCommand())
        {
            var m = temp ? "sqlite_temp_master" : "sqlite_master";
            cmd.CommandText = $"SELECT m.name, m.type, p.name, p.type, m.sql FROM {m} m LEFT JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite%' AND m.name NOT LIKE '__stub%'"
                + (temp ? "" : " UNION ALL SELECT name, 'proc', NULL, NULL, NULL FROM __stub_procs");
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var n = r.GetString(0);
                if (!d.TryGetValue(n, out var e)) d[n] = e = (r.GetString(1), new(StringComparer.OrdinalIgnoreCase));
                if (!r.IsDBNull(2)) e.cols[r.GetString(2)] = r.GetString(3) == "INTEGER" && !r.IsDBNull(4) && r.GetString(4).Contains("AUTOINCREMENT") ? "IDENTITY" : r.GetString(3);
            }
        }
        if (temp) tempCatalog = d; else catalog = d;
    }

    public object ObjectId(string name)
    {
        if (name == null) return null;
        var n = TSql.CleanName(name);
        bool ok = n.StartsWith("#") ? tempCatalog.ContainsKey(n) : catalog.ContainsKey(n);
        return ok ? Fn.ObjId(n) : null;
    }
    /// <summary>
    /// Any property name other than IsUserTable, IsTable, IsView and IsProcedure gives 0 for a
    /// known object; SQL Server returns NULL for a property it does not recognise and answers many
    /// more properties.
    /// </summary>
    public object ObjectProperty(object id, string prop)
    {
        if (id == null) return null;
        long v = Convert.ToInt64(id);
        foreach (var c in new[] { catalog, tempCatalog })
            foreach (var kv in c)
                if (Fn.ObjId(kv.Key) == v)
                    return prop?.ToLowerInvariant() switch
                    {
                        "isusertable" or "istable" => kv.Value.type == "table" ? 1L : 0L, "isview" => kv.Value.type == "view" ? 1L : 0L,
                        "isprocedure" => kv.Value.type == "proc" ? 1L : 0L, _ => 0L
                    };
        return null;
    }
    public object ColLength(string table, string col)
    {
        var n = TSql.CleanName(table ?? "");
        var c = n.StartsWith("#") ? tempCatalog : catalog;
        if (!c.TryGetValue(n, out var e) || col == null || !e.cols.TryGetValue(col, out var decl)) return null;
        var p = decl.Split('_'); if (p.Length > 1) return p[1] == "max" ? -1L : long.Parse(p[1]) * (p[0].StartsWith("n") ? 2 : 1);
        return FromDecl(decl)?.Kind switch { TK.Int => 4L, TK.DateTime => 8L, TK.Guid => 16L, TK.Bit => 1L, _ => 8L };
    }
    public object IdentCurrent(string table)
    {
        using var c = new SqliteConnection(ConnStr); c.Open();
        using var cmd = c.CreateCommand(); cmd.CommandText = "SELECT seq FROM sqlite_sequence WHERE name = $n"; cmd.Parameters.AddWithValue("$n", TSql.CleanName(table ?? ""));
        var v = cmd.ExecuteScalar(); return v is DBNull ? null : v;
    }

    // ================================================================ bulk load (SqlBulkCopy)
    void InsertBulk(List<Tok> raw)
    {
        int j = 2; var t = Tr.Names(raw);
        var name = TSql.ReadName(t, ref j, out _);
        var cols = new List<string>();
        if (j < t.Count && t[j].IsOp("("))
        {
            int c = TSql.Close(t, j);
            foreach (var it in TSql.SplitTop(t.GetRange(j + 1, c - j - 1))) cols.Add(it[0].S);
            j = c + 1;
        }
        bool keep = t.Skip(j).Any(x => x.Is("KEEP_IDENTITY"));
        pendingBulk = (name, cols, keep);
        Out.Done(0xFD, 0, 0, 0);
    }

    public void BulkLoad(byte[] payload)
    {
        var f = new Frame();
        if (pendingBulk == null) throw new TdsException(4804, "While reading current row from host, a premature end-of-message was encountered--an incoming data stream was interrupted when the server expected to see more data.");
        var (table, cols, keep) = pendingBulk.Value; pendingBulk = null;
        var r = new TdsReader(payload); List<ColType> types = null; var names = new List<string>(); var rows = new List<object[]>();
        while (!r.End)
        {
            byte tok = r.U8();
            if (tok == 0x81)
            {
                int n = r.U16(); types = new();
                for (int i = 0; i < n; i++)
                {
                    r.U32(); r.U16(); var ct = ColType.Read(r);
                    if (ct.Kind is TK.Text or TK.NText or TK.Image) { int parts = r.U8(); for (int q = 0; q < parts; q++) r.UStr(r.U16()); }
                    types.Add(ct); names.Add(r.BVarChar());
                }
            }
            else if (tok == 0xD1) rows.Add(types.Select(x => x.ReadValue(r, true)).ToArray());
            else if (tok is 0xFD or 0xFE or 0xFF) break; // the client ends bulk data with a short DONE (u32 count)
            else throw new TdsException(4804, $"Unexpected token 0x{tok:X2} in bulk load data.");
        }
        var colNames = cols.Count == types.Count ? cols : names;
        var use = Enumerable.Range(0, colNames.Count).Where(i => keep || !IsIdentityCol(table, colNames[i])).ToList();
        var sql = $"INSERT INTO {Tr.Q(table)} ({string.Join(", ", use.Select(i => Tr.Q(colNames[i])))}) VALUES ({string.Join(", ", use.Select(i => "$p" + i))})";
        bool own = TranCount == 0;
        try
        {
            if (own) Run(Db, "BEGIN IMMEDIATE");
            using var cmd = Db.CreateCommand(); cmd.CommandText = sql;
            foreach (var i in use) cmd.Parameters.Add(new SqliteParameter("$p" + i, null));
            foreach (var row in rows)
            {
                foreach (var i in use) cmd.Parameters["$p" + i].Value = Values.ToDb(row[i]);
                cmd.ExecuteNonQuery();
            }
            if (own) Run(Db, "COMMIT");
        }
        catch (Exception e) { if (own) try { Run(Db, "ROLLBACK"); } catch { } throw Wrap(e, sql); }
        Out.Done(0xFD, TdsWriter.DONE_COUNT, 0, rows.Count);
    }

    bool IsIdentityCol(string table, string col)
    {
        var c = table.StartsWith("#") ? tempCatalog : catalog;
        return c.TryGetValue(table, out var e) && e.cols.TryGetValue(col, out var d) && d == "IDENTITY";
    }
}
