// Plain stand-in for SQL Server, used to run the product on this machine (SQL Server can't run here).
// Translate.cs: rewrites T-SQL expressions/statements into SQLite SQL (names, hints, TOP, '+', functions, system views, DDL).
using System.Text;

namespace SqlServerStub;

public static class Tr
{
    static Tok W(string s) => new Tok(TT.Word, s);
    static Tok O(string s, bool sp = false) => new Tok(TT.Op, s, sp);
    static Tok S(string s) => new Tok(TT.Str, s);
    public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
    public const string UtcNow = "strftime('%Y-%m-%d %H:%M:%f','now')";
    public const string NewId = "upper(hex(randomblob(4))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(6)))";
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase) { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "READUNCOMMITTED", "READCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "NOWAIT", "INDEX", "FORCESEEK", "NOEXPAND", "," };
    static readonly HashSet<string> LegacySys = new(StringComparer.OrdinalIgnoreCase) { "sysobjects", "sysdatabases", "syscolumns", "sysindexes", "systypes", "sysusers" };

    // System catalog emulation over SQLite's own catalog (results still come from SQLite).
    static string SysSql(string schema, string name, bool temp)
    {
        string m = temp ? "sqlite_temp_master" : "sqlite_master";
        string objs = $"select name, tsql_objid(name) as id, case type when 'table' then 'U' when 'view' then 'V' end as xtype from {m} where type in ('table','view') and name not like 'sqlite%' and name not like '__stub%'"
            + (temp ? "" : " union all select name, tsql_objid(name), 'P' from __stub_procs");
        string cols = $"select tsql_objid(mm.name) as id, mm.name as tname, p.name as name, p.cid + 1 as colid, tsql_typename(p.type) as tname2, tsql_typelen(p.type) as len, case when p.\"notnull\" then 0 else 1 end as isnullable, p.dflt_value as dflt, p.pk as pk from {m} mm join pragma_table_info(mm.name) p where mm.type in ('table','view') and mm.name not like 'sqlite%' and mm.name not like '__stub%'";
        // The database list is fixed in this stub: the current database always has id 5, followed
        // only by master, tempdb, model and msdb. SQL Server reports its real databases and their
        // ids.
        string db = "select @__db as name, 5 as dbid, 5 as database_id union all select 'master', 1, 1 union all select 'tempdb', 2, 2 union all select 'model', 3, 3 union all select 'msdb', 4, 4";
        name = name.ToLowerInvariant(); schema = schema?.ToLowerInvariant();
        // Every object is reported in schema dbo here, whereas SQL Server reports each object's
        // actual schema.
        if (schema == "information_schema")
            return name switch
            {
                "tables" => $"select @__db as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, name as TABLE_NAME, case xtype when 'U' then 'BASE TABLE' else 'VIEW' end as TABLE_TYPE from ({objs}) where xtype in ('U','V')",
                "views" => $"select @__db as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, name as TABLE_NAME from ({objs}) where xtype = 'V'",
                "routines" => "select @__db as ROUTINE_CATALOG, 'dbo' as ROUTINE_SCHEMA, name as ROUTINE_NAME, name as SPECIFIC_NAME, 'PROCEDURE' as ROUTINE_TYPE, body as ROUTINE_DEFINITION from __stub_procs",
                "columns" => $"select @__db as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, tname as TABLE_NAME, name as COLUMN_NAME, colid as ORDINAL_POSITION, dflt as COLUMN_DEFAULT, case isnullable when 1 then 'YES' else 'NO' end as IS_NULLABLE, tname2 as DATA_TYPE, len as CHARACTER_MAXIMUM_LENGTH from ({cols})",
                _ => null
            };
        // Creation dates are a fixed 2000-01-01, is_identity is always 0 and types lists only int.
        // SQL Server reports real creation times, marks identity columns and lists every type.
        return name switch
        {
            "sysobjects" or "objects" or "all_objects" => $"select name, id, id as object_id, xtype, xtype as type, case xtype when 'U' then 'USER_TABLE' when 'V' then 'VIEW' else 'SQL_STORED_PROCEDURE' end as type_desc, 1 as uid, 1 as schema_id, 0 as parent_obj, 0 as parent_object_id, 0 as is_ms_shipped, '2000-01-01 00:00:00.000' as crdate, '2000-01-01 00:00:00.000' as create_date from ({objs})",
            "tables" => $"select name, id as object_id, 'U' as type, 'USER_TABLE' as type_desc, 1 as schema_id, 0 as is_ms_shipped from ({objs}) where xtype = 'U'",
            "views" => $"select name, id as object_id, 'V' as type, 1 as schema_id from ({objs}) where xtype = 'V'",
            "procedures" => $"select name, id as object_id, 'P' as type, 1 as schema_id from ({objs}) where xtype = 'P'",
            "syscolumns" or "columns" or "all_columns" => $"select id, id as object_id, name, colid, colid as column_id, len as length, len as max_length, isnullable, isnullable as is_nullable, 0 as is_identity from ({cols})",
            "sysdatabases" or "databases" => db,
            "schemas" => "select 'dbo' as name, 1 as schema_id",
            "sysindexes" or "indexes" => $"select tsql_objid(tbl_name) as id, tsql_objid(tbl_name) as object_id, name, 1 as indid, 1 as index_id from {m} where type = 'index'",
            "systypes" or "types" => "select 'int' as name, 56 as xtype, 56 as system_type_id",
            "sysusers" or "database_principals" => "select 'dbo' as name, 1 as uid, 1 as principal_id",
            _ => null
        };
    }

    /// <summary>First pass on a statement's tokens: names, #temp, hints, @@vars, COLLATE, system views.</summary>
    public static List<Tok> Names(List<Tok> l, HashSet<string> tableVars = null)
    {
        var o = new List<Tok>();
        for (int i = 0; i < l.Count; i++)
        {
            var t = l[i];
            if (t.T == TT.Var && tableVars != null && tableVars.Contains(t.S)) { o.Add(new Tok(TT.QIdent, t.S, t.Sp)); continue; }
            if (t.T == TT.Var && t.S.StartsWith("@@")) { o.Add(new Tok(TT.Var, "@__" + t.S.Substring(2).ToLowerInvariant(), t.Sp)); continue; }
            if (t.Is("SCOPE_IDENTITY") && i + 2 < l.Count && l[i + 1].IsOp("(") && l[i + 2].IsOp(")")) { o.Add(new Tok(TT.Var, "@__identity", t.Sp)); i += 2; continue; }
            if (t.Is("CURRENT_TIMESTAMP")) { o.AddRange(Mark(TSql.Tokenize(Now), t.Sp)); continue; }
            if (t.Is("COLLATE") && i + 1 < l.Count)
            {
                // Only case sensitivity survives. A collation containing _CS_ or ending in _BIN or
                // _BIN2 becomes BINARY, and any other becomes NOCASE. Accent, width and kana
                // settings that SQL Server honors are lost.
                o.Add(t); var c = l[++i].S; o.Add(W(c.Contains("_CS_", StringComparison.OrdinalIgnoreCase) || c.EndsWith("_BIN") || c.EndsWith("_BIN2") ? "BINARY" : "NOCASE")); continue;
            }
            // table hints: WITH (NOLOCK) / (NOLOCK)
            if (t.IsOp("(") && i + 1 < l.Count && l[i + 1].T == TT.Word && Hints.Contains(l[i + 1].S) && !l[i + 1].IsOp(","))
            {
                int j = TSql.Close(l, i); bool allHints = true;
                for (int k = i + 1; k < j; k++) if (!(l[k].T == TT.Word && Hints.Contains(l[k].S)) && !l[k].IsOp(",") && !(l[k].IsOp("(") || l[k].IsOp(")") || l[k].T == TT.Num || l[k].T == TT.Word)) allHints = false;
                // Locking and index hints are removed and have no effect here, while SQL Server
                // applies them.
                if (allHints && o.Count > 0 && (o[^1].Is("WITH") || o[^1].IsName || o[^1].T == TT.QIdent))
                { if (o[^1].Is("WITH")) o.RemoveAt(o.Count - 1); i = j; continue; }
            }
            if (t.T == TT.Word || t.T == TT.QIdent || (t.IsOp(".") && i + 1 < l.Count && l[i + 1].IsOp(".")))
            {
                if (i > 0 && l[i - 1].IsOp(".") ) { o.Add(t); continue; }
                int j = i; var parts = new List<string>(); bool expect = true; var quoted = new HashSet<int>();
                while (j < l.Count)
                {
                    if (expect && (l[j].T == TT.Word || l[j].T == TT.QIdent)) { if (l[j].T == TT.QIdent) quoted.Add(parts.Count); parts.Add(l[j].S); j++; expect = false; }
                    else if (l[j].IsOp(".") && j + 1 < l.Count && (l[j + 1].T is TT.Word or TT.QIdent || l[j + 1].IsOp("."))) { if (expect) parts.Add(""); j++; expect = true; }
                    else break;
                }
                if (parts.Count == 0) { o.Add(t); continue; }
                bool funcCall = j < l.Count && l[j].IsOp("(");
                string last = parts[^1], schema = parts.Count >= 2 ? parts[^2] : null;
                bool temp = parts.Count >= 3 && parts[0].Equals("tempdb", StringComparison.OrdinalIgnoreCase);
                string sys = null;
                if (!funcCall && (schema != null && (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) || schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))))
                    sys = SysSql(schema, last, temp);
                else if (!funcCall && LegacySys.Contains(last) && (parts.Count == 1 || schema == "" || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase)) && t.T == TT.Word || (!funcCall && parts.Count > 1 && LegacySys.Contains(last)))
                    sys = SysSql(null, last, temp);
                if (sys != null)
                {
                    o.Add(O("(", t.Sp)); o.AddRange(TSql.Tokenize(sys)); o.Add(O(")"));
                    bool hasAlias = j < l.Count && (l[j].Is("AS") || l[j].IsName);
                    if (!hasAlias) o.Add(W(last));
                    i = j - 1; continue;
                }
                List<string> keep; int skip = 0;
                if (parts.Count >= 3 && (parts[0].Equals("dbo", StringComparison.OrdinalIgnoreCase) || parts[0].Equals("sys", StringComparison.OrdinalIgnoreCase))) keep = parts.Skip(1).ToList();
                else if (parts.Count >= 3) keep = parts.Skip(parts.Count - (parts.Count >= 4 ? 2 : 1)).ToList();
                else if (parts.Count == 2 && parts[0].Equals("dbo", StringComparison.OrdinalIgnoreCase)) keep = new() { parts[1] };
                else keep = parts;
                skip = parts.Count - keep.Count;
                bool first = true; int pi = skip;
                foreach (var p in keep)
                {
                    if (!first) o.Add(O("."));
                    var q = p.StartsWith("#") || quoted.Contains(pi) || !IsPlain(p) ? new Tok(TT.QIdent, p) : W(p);
                    pi++;
                    q.Sp = first ? t.Sp : false; o.Add(q); first = false;
                }
                i = j - 1; continue;
            }
            o.Add(t);
        }
        return o;
    }

    static bool IsPlain(string s) => s.Length > 0 && (char.IsLetter(s[0]) || s[0] == '_') && s.All(c => char.IsLetterOrDigit(c) || c == '_');
    static List<Tok> Mark(List<Tok> l, bool sp) { if (l.Count > 0) l[0].Sp = sp; return l; }

    /// <summary>Translates an expression or DML statement (after <see cref="Names"/>).</summary>
    public static List<Tok> Expr(List<Tok> l)
    {
        var o = new List<Tok>();
        for (int i = 0; i < l.Count; i++)
        {
            var t = l[i];
            if (t.T == TT.Word && i + 1 < l.Count && l[i + 1].IsOp("(") && !TSql.Reserved.Contains(t.S) || (t.IsAny("LEFT", "RIGHT") && i + 1 < l.Count && l[i + 1].IsOp("(")))
            {
                int j = TSql.Close(l, i + 1);
                var args = TSql.SplitTop(l.GetRange(i + 2, Math.Max(0, j - i - 2)));
                var f = Func(t.S, args);
                if (f != null) { o.AddRange(Mark(f, t.Sp)); i = j; continue; }
                o.Add(t); o.Add(l[i + 1]); o.AddRange(Expr(l.GetRange(i + 2, Math.Max(0, j - i - 2)))); o.Add(l[j]); i = j; continue;
            }
            if (t.IsOp("("))
            {
                int j = TSql.Close(l, i);
                o.Add(t); o.AddRange(Expr(OuterOrder(l.GetRange(i + 1, Math.Max(0, j - i - 1))))); if (j < l.Count && j > i) o.Add(l[j]); i = j; continue;
            }
            if (t.Is("CASE"))
            {
                int j = CaseEnd(l, i);
                o.Add(t); o.AddRange(Expr(l.GetRange(i + 1, Math.Max(0, j - i - 1)))); if (j < l.Count) o.Add(l[j]); i = j; continue;
            }
            o.Add(t);
        }
        o = Top(o);
        return Plus(o);
    }

    /// <summary>A subquery whose ORDER BY names only outer aliases (v.Col: a constant to T-SQL, unknown to SQLite): that ORDER BY is dropped.</summary>
    static List<Tok> OuterOrder(List<Tok> l)
    {
        if (l.Count == 0 || !l[0].Is("SELECT")) return l;
        int d = 0, ob = -1;
        for (int k = 0; k + 1 < l.Count; k++)
        {
            if (l[k].IsOp("(")) d++; else if (l[k].IsOp(")")) d--;
            else if (d == 0 && l[k].Is("ORDER") && l[k + 1].Is("BY")) ob = k;
        }
        if (ob < 0) return l;
        var bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int k = 0; k < ob; k++) if (l[k].IsName && !(k + 1 < l.Count && l[k + 1].IsOp("."))) bound.Add(l[k].S);
        foreach (var it in TSql.SplitTop(l.GetRange(ob + 2, l.Count - ob - 2)))
            if (it.Count < 3 || !it[1].IsOp(".") || bound.Contains(it[0].S) || it.Count > 4 || (it.Count == 4 && !it[3].IsAny("ASC", "DESC"))) return l;
        return l.GetRange(0, ob);
    }

    static int CaseEnd(List<Tok> l, int i)
    {
        int d = 0, p = 0;
        for (int k = i; k < l.Count; k++)
        {
            if (l[k].IsOp("(")) p++; else if (l[k].IsOp(")")) p--;
            else if (p == 0 && l[k].Is("CASE")) d++;
            else if (p == 0 && l[k].Is("END")) { d--; if (d == 0) return k; }
        }
        return l.Count;
    }

    static List<Tok> Top(List<Tok> o)
    {
        List<Tok> limit = null; int d = 0;
        for (int i = 0; i < o.Count; i++)
        {
            if (o[i].IsOp("(")) d++; else if (o[i].IsOp(")")) d--;
            if (d != 0 || !o[i].IsAny("SELECT", "UPDATE", "DELETE", "INSERT")) continue;
            int k = i + 1; if (k < o.Count && o[k].IsAny("DISTINCT", "ALL")) k++;
            if (k >= o.Count || !o[k].Is("TOP")) continue;
            int e; List<Tok> expr;
            if (o[k + 1].IsOp("(")) { e = TSql.Close(o, k + 1); expr = o.GetRange(k + 1, e - k); }
            else { e = k + 1; expr = new() { o[k + 1] }; }
            e++;
            bool pct = false;
            // TOP ... PERCENT produces no LIMIT, so every row comes back, and WITH TIES is simply
            // dropped. SQL Server returns that share of rows and adds the tied ones.
            if (e < o.Count && o[e].Is("PERCENT")) { pct = true; e++; }
            if (e + 1 < o.Count && o[e].Is("WITH") && o[e + 1].Is("TIES")) e += 2;
            o.RemoveRange(k, e - k);
            // Only SELECT receives a LIMIT. TOP on UPDATE, DELETE or INSERT is removed, so all
            // matching rows are affected, whereas SQL Server caps them.
            if (!pct && o[i].Is("SELECT") && limit == null) limit = expr;
        }
        if (limit != null) { o.Add(W("LIMIT")); o.AddRange(limit.Select(x => new Tok(x.T, x.S, x.Sp))); }
        return o;
    }

    // ---- '+' : string concatenation or addition, decided per value by tsql_add
    static bool TermStart(List<Tok> l, int i)
    {
        if (i >= l.Count) return false;
        var t = l[i];
        if (t.T is TT.Str or TT.Num or TT.Var or TT.Blob or TT.QIdent) return true;
        if (t.IsOp("(")) return true;
        if (t.Is("CASE")) return true;
        if (t.T == TT.Word && !TSql.Reserved.Contains(t.S)) return true;
        if ((t.IsOp("-") || t.IsOp("+") || t.IsOp("~")) && TermStart(l, i + 1)) return true;
        return false;
    }
    static int PrimEnd(List<Tok> l, int i)
    {
        var t = l[i];
        if (t.IsOp("-") || t.IsOp("+") || t.IsOp("~")) return PrimEnd(l, i + 1);
        int k;
        if (t.IsOp("(")) k = TSql.Close(l, i) + 1;
        else if (t.Is("CASE")) k = CaseEnd(l, i) + 1;
        else if (t.T is TT.Word or TT.QIdent)
        {
            k = i + 1;
            while (k + 1 < l.Count && l[k].IsOp(".") && (l[k + 1].T is TT.Word or TT.QIdent || l[k + 1].IsOp("*"))) k += 2;
            if (k < l.Count && l[k].IsOp("(")) k = TSql.Close(l, k) + 1;
            if (k + 1 < l.Count && l[k].Is("OVER") && l[k + 1].IsOp("(")) k = TSql.Close(l, k + 1) + 1;
        }
        else k = i + 1;
        if (k + 1 < l.Count && l[k].Is("COLLATE")) k += 2;
        return Math.Min(k, l.Count);
    }
    static int TermEnd(List<Tok> l, int i)
    {
        int k = PrimEnd(l, i);
        while (k < l.Count && (l[k].IsOp("*") || l[k].IsOp("/") || l[k].IsOp("%")) && TermStart(l, k + 1)) k = PrimEnd(l, k + 1);
        return k;
    }
    static List<Tok> Plus(List<Tok> l)
    {
        if (!l.Any(t => t.IsOp("+"))) return l;
        var o = new List<Tok>(); int i = 0;
        while (i < l.Count)
        {
            if (!TermStart(l, i) || (i > 0 && (l[i].IsOp("-") || l[i].IsOp("+")) && !(l[i - 1].T == TT.Op && l[i - 1].S != ")" ) && !l[i - 1].IsName && false)) { o.Add(l[i]); i++; continue; }
            int e = TermEnd(l, i);
            var chain = new List<List<Tok>> { l.GetRange(i, e - i) }; var ops = new List<string>();
            while (e < l.Count && (l[e].IsOp("+") || l[e].IsOp("-")) && TermStart(l, e + 1))
            {
                int e2 = TermEnd(l, e + 1); ops.Add(l[e].S); chain.Add(l.GetRange(e + 1, e2 - e - 1)); e = e2;
            }
            if (!ops.Contains("+")) { o.AddRange(l.GetRange(i, e - i)); i = e; continue; }
            var acc = chain[0]; bool sp = acc[0].Sp;
            for (int k = 0; k < ops.Count; k++)
            {
                var n = new List<Tok>();
                if (ops[k] == "+") { n.Add(W("tsql_add")); n.Add(O("(")); n.AddRange(acc); n.Add(O(",")); n.AddRange(chain[k + 1]); n.Add(O(")")); }
                else { n.Add(O("(")); n.AddRange(acc); n.Add(O("-", true)); n.AddRange(chain[k + 1]); n.Add(O(")")); }
                acc = n;
            }
            acc[0].Sp = sp; o.AddRange(acc); i = e;
        }
        return o;
    }

    static string TypeText(List<Tok> l) => string.Concat(l.Select(t => t.T == TT.QIdent ? t.S : t.S)).ToLowerInvariant();

    /// <summary>Rewrites a T-SQL function call; null if the name is not one to rewrite.</summary>
    static List<Tok> Func(string name, List<List<Tok>> a)
    {
        string n = name.ToUpperInvariant();
        List<Tok> Call(string f, IEnumerable<List<Tok>> args)
        {
            var r = new List<Tok> { W(f), O("(") }; bool first = true;
            foreach (var x in args) { if (!first) r.Add(O(",")); r.AddRange(x); first = false; }
            r.Add(O(")")); return r;
        }
        List<List<Tok>> E(IEnumerable<List<Tok>> args) => args.Select(Expr).ToList();
        List<Tok> Lit(string s) => new() { S(s) };
        string Part(List<Tok> p) => p.Count == 1 && p[0].T == TT.Str ? p[0].S : TypeText(p);
        switch (n)
        {
            case "ISNULL": return Call("ifnull", E(a));
            // SYSDATETIMEOFFSET gives local time with no zone offset, unlike SQL Server, which
            // includes the offset.
            case "GETDATE": case "SYSDATETIME": case "SYSDATETIMEOFFSET": return TSql.Tokenize(Now);
            case "GETUTCDATE": case "SYSUTCDATETIME": return TSql.Tokenize(UtcNow);
            // NEWSEQUENTIALID gives a random value just like NEWID, not an increasing one as in
            // SQL Server.
            case "NEWID": case "NEWSEQUENTIALID": return TSql.Tokenize(NewId);
            case "LEN": return Call("tsql_len", E(a));
            case "DATALENGTH": return Call("tsql_datalength", E(a));
            case "CHARINDEX": return Call("tsql_charindex", E(a));
            case "PATINDEX": return Call("tsql_patindex", E(a));
            case "SUBSTRING": return Call("tsql_substring", E(a));
            case "LEFT": return Call("tsql_left", E(a));
            case "RIGHT": return Call("tsql_right", E(a));
            case "STUFF": return Call("tsql_stuff", E(a));
            case "REPLICATE": return Call("tsql_replicate", E(a));
            case "SPACE": return Call("tsql_replicate", new[] { Lit(" ") }.Concat(E(a)));
            case "REVERSE": return Call("tsql_reverse", E(a));
            case "STR": return Call("tsql_str", E(a));
            case "ISNUMERIC": return Call("tsql_isnumeric", E(a));
            case "ISDATE": return Call("tsql_isdate", E(a));
            case "FLOOR": return Call("tsql_floor", E(a));
            case "CEILING": return Call("tsql_ceiling", E(a));
            case "POWER": return Call("tsql_power", E(a));
            case "SQRT": return Call("tsql_sqrt", E(a));
            case "ROUND": return Call("tsql_round", E(a));
            case "RAND": return Call("tsql_rand", E(a));
            case "CONCAT": return Call("tsql_concat", E(a));
            case "FORMAT": return Call("tsql_format", E(a));
            case "CHAR": case "NCHAR": return Call("char", E(a));
            case "ASCII": case "UNICODE": return Call("unicode", E(a));
            case "COUNT_BIG": return Call("count", E(a));
            case "LTRIM": case "RTRIM": case "TRIM": case "UPPER": case "LOWER": case "REPLACE": return Call(n.ToLowerInvariant(), E(a));
            case "EOMONTH": return Call("tsql_eomonth", E(a));
            case "DATEFROMPARTS": return Call("tsql_datefromparts", E(a));
            case "CONVERT": case "TRY_CONVERT":
                if (a.Count < 2) return null;
                return Call("tsql_convert", new[] { Lit(TypeText(a[0])), Expr(a[1]), a.Count > 2 ? Expr(a[2]) : new List<Tok> { W("NULL") } });
            case "CAST": case "TRY_CAST":
                {
                    if (a.Count != 1) return null;
                    var x = a[0]; int d = 0, asAt = -1;
                    for (int k = 0; k < x.Count; k++) { if (x[k].IsOp("(")) d++; else if (x[k].IsOp(")")) d--; else if (d == 0 && x[k].Is("AS")) asAt = k; }
                    if (asAt < 0) return null;
                    return Call("tsql_convert", new[] { Lit(TypeText(x.GetRange(asAt + 1, x.Count - asAt - 1))), Expr(x.GetRange(0, asAt)), new List<Tok> { W("NULL") } });
                }
            case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME": case "DATEDIFF_BIG":
                return Call("tsql_" + (n == "DATEDIFF_BIG" ? "datediff" : n.ToLowerInvariant()), new[] { Lit(Part(a[0])) }.Concat(E(a.Skip(1))));
            case "YEAR": case "MONTH": case "DAY": return Call("tsql_datepart", new[] { Lit(n.ToLowerInvariant()) }.Concat(E(a)));
            // Only the first argument is passed. SQL Server also filters by the optional object
            // type given as the second argument.
            case "OBJECT_ID": return Call("tsql_object_id", E(a.Take(1)));
            case "OBJECTPROPERTY": return Call("tsql_objectproperty", E(a));
            case "COL_LENGTH": return Call("tsql_col_length", E(a));
            case "DB_NAME": return new() { new Tok(TT.Var, "@__db") };
            // DB_ID ignores any database name and always gives 5, while SQL Server returns the id
            // of the named or current database.
            case "DB_ID": return TSql.Tokenize("5");
            // SCHEMA_NAME ignores its argument, and the user and login names are fixed. SQL Server
            // reports the actual schema, user and login.
            case "SCHEMA_NAME": return Lit("dbo");
            case "USER_NAME": case "CURRENT_USER": return Lit("dbo");
            case "SUSER_SNAME": case "SUSER_NAME": return Lit("sa");
            case "HOST_NAME": return Lit(Environment.MachineName);
            case "APP_NAME": return Lit("");
            case "SERVERPROPERTY": return Call("tsql_serverproperty", E(a));
            case "SCOPE_IDENTITY": return new() { new Tok(TT.Var, "@__identity") };
            case "IDENT_CURRENT": return Call("tsql_ident_current", E(a));
            case "ERROR_MESSAGE": case "ERROR_NUMBER": case "ERROR_SEVERITY": case "ERROR_STATE": case "ERROR_LINE": case "ERROR_PROCEDURE":
                return new() { new Tok(TT.Var, "@__" + n.ToLowerInvariant()) };
        }
        return null;
    }

    // ---------------------------------------------------------------- DDL: CREATE TABLE
    /// <summary>Turns a T-SQL type (nvarchar(50), decimal(18,2), int) into the declared type kept in SQLite (nvarchar_50, decimal_18_2, int).</summary>
    public static string DeclType(string t)
    {
        t = t.ToLowerInvariant().Replace(" ", "").Replace("[", "").Replace("]", "");
        if (t.StartsWith("dbo.")) t = t.Substring(4);
        return t.Replace("(", "_").Replace(",", "_").Replace(")", "");
    }
    /// <summary>The T-SQL type a stored value is converted to for a column of this declared type (int, bit, date types), or null.</summary>
    public static string StoreType(string decl) { var b = decl.ToLowerInvariant().Split('_')[0]; return b is "int" or "bigint" or "smallint" or "tinyint" or "bit" or "datetime" or "smalldatetime" or "datetime2" or "date" ? b : null; }
    public static bool IsTextType(string decl) { var b = decl.Split('_')[0]; return b is "nvarchar" or "varchar" or "char" or "nchar" or "text" or "ntext" or "sysname" or "xml" or "uniqueidentifier"; }

    /// <summary>Translates CREATE TABLE (tokens after Names) to SQLite; returns the SQL and identity seed (or 0).</summary>
    public static (string sql, long seed, string table) CreateTable(List<Tok> l, bool forceTemp)
    {
        int i = 2; string name = TSql.ReadName(l, ref i, out _);
        bool temp = forceTemp || name.StartsWith("#");
        int open = i; while (open < l.Count && !l[open].IsOp("(")) open++;
        int close = TSql.Close(l, open);
        var items = TSql.SplitTop(l.GetRange(open + 1, close - open - 1));
        var cols = new List<string>(); var cons = new List<string>(); string identCol = null; long seed = 0;
        var pkCols = new List<string>();
        foreach (var it in items)
        {
            if (it.Count == 0) continue;
            int k = 0;
            if (it[0].Is("CONSTRAINT")) k = 2;
            if (it[k].IsAny("PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX"))
            {
                int p = k; while (p < it.Count && !it[p].IsOp("(")) p++;
                if (p >= it.Count) continue;
                int pc = TSql.Close(it, p);
                var names = TSql.SplitTop(it.GetRange(p + 1, pc - p - 1)).Select(x => x.First(z => z.T is TT.Word or TT.QIdent).S).ToList();
                // Only PRIMARY KEY and UNIQUE table constraints are kept. FOREIGN KEY, CHECK and
                // INDEX clauses are skipped, so none of them is enforced as in SQL Server.
                if (it[k].Is("PRIMARY")) pkCols = names;
                else if (it[k].Is("UNIQUE")) cons.Add("UNIQUE (" + string.Join(", ", names.Select(Q)) + ")");
                continue;
            }
            string col = it[0].S; int j = 1;
            if (j < it.Count && it[j].Is("AS")) { cols.Add(Q(col) + " GENERATED ALWAYS AS (" + TSql.Emit(Expr(it.GetRange(j + 1, it.Count - j - 1))) + ") VIRTUAL"); continue; }
            var typeToks = new List<Tok>();
            while (j < it.Count && (it[j].T is TT.Word or TT.QIdent) && !it[j].IsAny("IDENTITY", "NOT", "NULL", "PRIMARY", "UNIQUE", "DEFAULT", "CONSTRAINT", "COLLATE", "CHECK", "REFERENCES", "ROWGUIDCOL", "FOREIGN", "SPARSE", "FILESTREAM") || (j < it.Count && it[j].IsOp(".")))
            { typeToks.Add(it[j]); j++; if (j < it.Count && it[j].IsOp("(")) { int e = TSql.Close(it, j); typeToks.AddRange(it.GetRange(j, e - j + 1)); j = e + 1; } }
            string decl = DeclType(string.Concat(typeToks.Select(t => t.S)));
            if (decl == "") decl = "sql_variant";
            bool notNull = false, ident = false, pk = false, uniq = false; string dflt = null;
            while (j < it.Count)
            {
                var t = it[j];
                // Only the first number in IDENTITY(seed, increment) is read. The increment is
                // ignored, unlike SQL Server, which steps new values by it.
                if (t.Is("IDENTITY")) { ident = true; j++; if (j < it.Count && it[j].IsOp("(")) { int e = TSql.Close(it, j); var s = it.GetRange(j + 1, e - j - 1).Where(x => x.T == TT.Num).ToList(); if (s.Count > 0) long.TryParse(s[0].S, out seed); j = e + 1; } else seed = 1; continue; }
                if (t.Is("NOT") && j + 1 < it.Count && it[j + 1].Is("NULL")) { notNull = true; j += 2; continue; }
                if (t.Is("PRIMARY")) { pk = true; j += 2; continue; }
                if (t.Is("UNIQUE")) { uniq = true; j++; continue; }
                if (t.Is("DEFAULT"))
                {
                    j++; int e;
                    if (it[j].IsOp("(")) e = TSql.Close(it, j) + 1;
                    else { e = j + 1; if (it[j].IsOp("-")) e++; if (e < it.Count && it[e].IsOp("(")) e = TSql.Close(it, e) + 1; }
                    dflt = DefaultExpr(it.GetRange(j, e - j)); j = e; continue;
                }
                // Column-level CHECK and REFERENCES clauses fall through here and are skipped, so
                // they are not enforced as SQL Server would enforce them.
                if (t.IsOp("(")) { j = TSql.Close(it, j) + 1; continue; }
                j++;
            }
            if (pk) pkCols = new() { col };
            if (ident) { identCol = col; cols.Add(Q(col) + " INTEGER PRIMARY KEY AUTOINCREMENT"); continue; }
            var sb = new StringBuilder(Q(col) + " " + decl);
            if (notNull) sb.Append(" NOT NULL");
            if (uniq) sb.Append(" UNIQUE");
            if (dflt != null) sb.Append(" DEFAULT (" + dflt + ")");
            if (IsTextType(decl)) sb.Append(" COLLATE NOCASE");
            else if (StoreType(decl)?.StartsWith("date") == true) sb.Append(" COLLATE TSQLDATE");
            cols.Add(sb.ToString());
        }
        if (pkCols.Count > 0)
        {
            if (identCol != null) { if (!(pkCols.Count == 1 && pkCols[0].Equals(identCol, StringComparison.OrdinalIgnoreCase))) cons.Add("UNIQUE (" + string.Join(", ", pkCols.Select(Q)) + ")"); }
            else cons.Add("PRIMARY KEY (" + string.Join(", ", pkCols.Select(Q)) + ")");
        }
        var sql = "CREATE " + (temp ? "TEMP " : "") + "TABLE " + Q(name) + " (" + string.Join(", ", cols.Concat(cons)) + ")";
        return (sql, identCol != null && seed != 1 ? seed : 0, name);
    }

    /// <summary>A DEFAULT expression in SQLite form (constant expression in parentheses).</summary>
    public static string DefaultExpr(List<Tok> l)
    {
        var x = Expr(Names(l));
        while (x.Count >= 2 && x[0].IsOp("(") && TSql.Close(x, 0) == x.Count - 1) x = x.GetRange(1, x.Count - 2);
        return TSql.Emit(x);
    }

    public static string Q(string n) => "\"" + n.Replace("\"", "\"\"") + "\"";
}
