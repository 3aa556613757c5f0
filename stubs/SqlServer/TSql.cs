// Plain stand-in for SQL Server, used to run the product on this machine (SQL Server can't run here).
// TSql.cs: T-SQL tokenizer, statement parser (batches, IF/ELSE, WHILE, BEGIN/END, TRY/CATCH) and translator T-SQL -> SQLite.
using System.Text;

namespace SqlServerStub;

public enum TT { Word, QIdent, Str, Num, Var, Op, Blob }

public class Tok
{
    public TT T; public string S; public bool Sp = true; public int Pos;
    public Tok(TT t, string s, bool sp = true, int pos = 0) { T = t; S = s; Sp = sp; Pos = pos; }
    public bool Is(string kw) => T == TT.Word && S.Equals(kw, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] kws) => T == TT.Word && kws.Any(k => S.Equals(k, StringComparison.OrdinalIgnoreCase));
    public bool IsOp(string o) => T == TT.Op && S == o;
    public bool IsName => T == TT.QIdent || (T == TT.Word && !TSql.Reserved.Contains(S));
    public string Text => T switch
    {
        TT.QIdent => "\"" + S.Replace("\"", "\"\"") + "\"",
        TT.Str => "'" + S.Replace("'", "''") + "'",
        TT.Blob => "X'" + S + "'",
        _ => S
    };
    public override string ToString() => Text;
}

/// <summary>A parsed statement: control flow nodes or a simple statement (its tokens).</summary>
public abstract class St { public int Line; }
public class StSimple : St { public List<Tok> Toks; public string Src; }
public class StBlock : St { public List<St> Body = new(); }
public class StIf : St { public List<Tok> Cond; public St Then, Else; }
public class StWhile : St { public List<Tok> Cond; public St Body; }
public class StTry : St { public StBlock Try, Catch; }

public static class TSql
{
    public static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase) {
        "SELECT","FROM","WHERE","AND","OR","NOT","AS","ON","JOIN","INNER","LEFT","RIGHT","OUTER","FULL","CROSS","GROUP","ORDER","BY",
        "HAVING","UNION","ALL","DISTINCT","TOP","INTO","VALUES","SET","UPDATE","DELETE","INSERT","WHEN","THEN","ELSE","END","IS","IN",
        "LIKE","BETWEEN","EXISTS","ASC","DESC","OVER","PARTITION","WITH","COLLATE","ESCAPE","INTERSECT","EXCEPT","OFFSET","ROWS","FETCH",
        "CASE","APPLY","PERCENT","TIES","OUTPUT","BEGIN","IF","WHILE","RETURN","DECLARE","EXEC","EXECUTE","CREATE","DROP","ALTER","LIMIT" };
    static readonly HashSet<string> StmtStart = new(StringComparer.OrdinalIgnoreCase) {
        "SELECT","INSERT","UPDATE","DELETE","SET","DECLARE","IF","WHILE","BEGIN","END","ELSE","RETURN","PRINT","EXEC","EXECUTE","CREATE",
        "DROP","ALTER","TRUNCATE","COMMIT","ROLLBACK","SAVE","RAISERROR","THROW","BREAK","CONTINUE","WITH","USE","MERGE","OPEN","FETCH",
        "CLOSE","DEALLOCATE","GOTO","GRANT","DENY","REVOKE","WAITFOR" };

    // ---------------------------------------------------------------- tokenizer
    public static List<Tok> Tokenize(string s)
    {
        var r = new List<Tok>(); int i = 0, n = s.Length; bool sp = true;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; sp = true; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; sp = true; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                    else i++;
                }
                sp = true; continue;
            }
            int st = i;
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder(); i++;
                // An unclosed quotation mark takes the rest of the batch into the string and gives
                // no error, unlike SQL Server, which reports an unclosed quotation mark.
                while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                r.Add(new Tok(TT.Str, sb.ToString(), sp, st));
            }
            else if (c == '[' || c == '"')
            {
                // Double quotes always delimit an identifier in this stub, whatever
                // QUOTED_IDENTIFIER says; in SQL Server, with that setting OFF, they delimit a
                // string.
                char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                // An unclosed bracket or double quote likewise runs to the end of the batch
                // without an error, where SQL Server reports one.
                while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                r.Add(new Tok(TT.QIdent, sb.ToString(), sp, st));
            }
            else if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; int b = i; while (i < n && Uri.IsHexDigit(s[i])) i++;
                var hex = s.Substring(b, i - b); if (hex.Length % 2 == 1) hex = "0" + hex;
                r.Add(new Tok(TT.Blob, hex, sp, st));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new Tok(TT.Num, s.Substring(st, i - st), sp, st));
            }
            else if (c == '@')
            {
                i++; if (i < n && s[i] == '@') i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                r.Add(new Tok(TT.Var, s.Substring(st, i - st), sp, st));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                r.Add(new Tok(TT.Word, s.Substring(st, i - st), sp, st));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "%=" or "|=" or "&=")
                { r.Add(new Tok(TT.Op, two, sp, st)); i += 2; }
                else { r.Add(new Tok(TT.Op, c.ToString(), sp, st)); i++; }
            }
            sp = false;
        }
        return r;
    }

    /// <summary>Splits a script into batches at lines that hold only GO.</summary>
    public static List<string> SplitGo(string script)
    {
        var res = new List<string>(); var sb = new StringBuilder();
        foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
        {
            var t = line.Trim().TrimEnd(';');
            // GO n ends the batch just like GO, and the count only lets the line be recognised;
            // the batch is not run n times, unlike the SQL Server client tools, which repeat it.
            if (t.Equals("GO", StringComparison.OrdinalIgnoreCase) || (t.StartsWith("GO ", StringComparison.OrdinalIgnoreCase) && int.TryParse(t.Substring(3), out _)))
            { if (sb.ToString().Trim().Length > 0) res.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(line).Append('\n');
        }
        if (sb.ToString().Trim().Length > 0) res.Add(sb.ToString());
        return res;
    }

    // ---------------------------------------------------------------- statement parser
    public static List<St> Parse(string src)
    {
        var p = new Parser { T = Tokenize(src), Src = src };
        var l = new List<St>();
        while (p.I < p.T.Count) { var s = p.Stmt(); if (s != null) l.Add(s); }
        return l;
    }

    class Parser
    {
        public List<Tok> T; public int I; public string Src;
        Tok At(int k) => I + k < T.Count ? T[I + k] : null;
        Exception Syntax(Tok t) => new TdsException(102, t == null ? "Incorrect syntax near the end of the batch." : $"Incorrect syntax near '{t.S}'.");
        int LineOf(Tok t) => t == null ? 1 : Src.Take(t.Pos).Count(ch => ch == '\n') + 1;

        public St Stmt()
        {
            while (At(0) != null && At(0).IsOp(";")) I++;
            var k = At(0); if (k == null) return null;
            if (k.Is("BEGIN"))
            {
                var nx = At(1);
                if (nx != null && nx.IsAny("TRAN", "TRANSACTION", "DISTRIBUTED")) return Simple();
                if (nx != null && nx.Is("TRY"))
                {
                    I += 2; var tr = Block("TRY");
                    if (!(At(0)?.Is("BEGIN") == true && At(1)?.Is("CATCH") == true)) throw Syntax(At(0));
                    I += 2; var ca = Block("CATCH");
                    return new StTry { Try = tr, Catch = ca };
                }
                I++; return Block(null);
            }
            if (k.Is("IF") || k.Is("WHILE"))
            {
                I++; var cond = Cond(); if (cond.Count == 0) throw Syntax(At(0));
                var body = Stmt() ?? throw Syntax(null);
                if (k.Is("WHILE")) return new StWhile { Cond = cond, Body = body };
                int save = I; while (At(0) != null && At(0).IsOp(";")) I++;
                St els = null;
                if (At(0) != null && At(0).Is("ELSE")) { I++; els = Stmt(); } else I = save;
                return new StIf { Cond = cond, Then = body, Else = els };
            }
            if (k.IsAny("ELSE", "END")) throw Syntax(k);
            if (k.T == TT.Word && At(1) != null && At(1).IsOp(":") && !k.IsAny(StmtStart.ToArray())) { I += 2; return Stmt(); } // label
            return Simple();
        }

        StBlock Block(string kind)
        {
            var b = new StBlock();
            while (true)
            {
                while (At(0) != null && At(0).IsOp(";")) I++;
                if (At(0) == null) throw Syntax(null);
                if (At(0).Is("END")) { I++; if (kind != null) { if (At(0)?.Is(kind) != true) throw Syntax(At(0)); I++; } return b; }
                b.Body.Add(Stmt());
            }
        }

        List<Tok> Cond()
        {
            var l = new List<Tok>(); int depth = 0;
            while (At(0) != null)
            {
                var t = At(0);
                if (depth == 0 && t.T == TT.Word && StmtStart.Contains(t.S) && !(t.Is("SELECT") && l.Count > 0 && l[^1].IsAny("UNION", "ALL"))) break;
                if (t.IsOp("(")) depth++; else if (t.IsOp(")")) depth--;
                l.Add(t); I++;
            }
            return l;
        }

        StSimple Simple()
        {
            int start = I; var first = At(0);
            var l = new List<Tok> { first }; I++;
            var st = new StSimple { Toks = l, Line = LineOf(first) };
            // A CREATE or ALTER of a procedure, function, trigger or type takes every remaining
            // token of the batch and is accepted even after other statements in it; SQL Server
            // requires procedures, functions and triggers to be the first statement of their
            // batch, and lets CREATE TYPE be followed by other statements.
            if (first.IsAny("CREATE", "ALTER") && At(0) != null && (At(0).IsAny("PROC", "PROCEDURE", "FUNCTION", "TRIGGER", "TYPE")
                || (At(0).Is("OR") && At(2) != null && At(2).IsAny("PROC", "PROCEDURE", "FUNCTION", "TRIGGER"))))
            { while (I < T.Count) l.Add(T[I++]); st.Src = Src; return st; }
            string eff = first.S.ToUpperInvariant(); int depth = 0, caseDepth = 0; bool seenSet = false, seenSrc = false, mainSeen = false;
            if (eff == "EXECUTE") eff = "EXEC";
            if (first.IsAny("BEGIN", "COMMIT", "ROLLBACK", "SAVE")) // transaction statements: [TRAN[SACTION]] [name]
            {
                while (At(0) != null && (At(0).IsAny("TRAN", "TRANSACTION", "WORK", "DISTRIBUTED") || (l.Count > 0 && (At(0).T == TT.Var || (At(0).T == TT.Word && !StmtStart.Contains(At(0).S) && l[^1].IsAny("TRAN", "TRANSACTION"))))))
                { l.Add(At(0)); I++; }
                return st;
            }
            if (first.IsAny("BREAK", "CONTINUE")) return st;
            if (first.Is("RETURN") && At(0) != null && At(0).T == TT.Word && StmtStart.Contains(At(0).S)) return st;
            while (At(0) != null)
            {
                var t = At(0);
                if (depth == 0)
                {
                    if (t.IsOp(";")) break;
                    if (t.Is("CASE")) caseDepth++;
                    else if (t.Is("END")) { if (caseDepth == 0) break; caseDepth--; }
                    else if (t.T == TT.Word && StmtStart.Contains(t.S) && caseDepth == 0)
                    {
                        var prev = l[^1]; bool cont = false;
                        string u = t.S.ToUpperInvariant();
                        if (u == "SELECT" && prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT")) cont = true;
                        else if (u == "ELSE") cont = false;
                        else if (eff == "WITH" && !mainSeen && u is "SELECT" or "INSERT" or "UPDATE" or "DELETE" or "MERGE") { cont = true; mainSeen = true; eff = u; }
                        else if (eff == "INSERT" && !seenSrc && u is "SELECT" or "EXEC" or "EXECUTE" or "WITH") { cont = true; seenSrc = true; }
                        else if (eff == "UPDATE" && !seenSet && u == "SET") { cont = true; seenSet = true; }
                        else if ((eff == "CREATE" || eff == "ALTER") && u == "SELECT" && !seenSrc) { cont = true; seenSrc = true; }
                        else if (eff == "DECLARE" && u == "SELECT" && prev.Is("FOR")) cont = true;
                        else if (u == "WITH" && !(At(1) != null && At(1).IsName && At(2) != null && (At(2).Is("AS") || At(2).IsOp("(")))) cont = true;
                        else if (u == "FETCH" && prev.IsAny("ROWS", "ROW")) cont = true;
                        else if (u == "SET" && eff == "ALTER") cont = true;
                        else if (u == "DELETE" && prev.Is("ON")) cont = true;
                        else if (u == "UPDATE" && prev.Is("ON")) cont = true;
                        if (!cont) break;
                    }
                    if (t.Is("VALUES") && eff == "INSERT") seenSrc = true;
                }
                if (t.IsOp("(")) depth++; else if (t.IsOp(")")) depth--;
                l.Add(t); I++;
            }
            return st;
        }
    }

    // ---------------------------------------------------------------- translation helpers
    public static string Emit(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder(); Tok prev = null;
        foreach (var t in toks)
        {
            if (prev != null && (t.Sp || (prev.T != TT.Op && t.T != TT.Op))) sb.Append(' ');
            sb.Append(t.Text); prev = t;
        }
        return sb.ToString();
    }

    /// <summary>Splits a token list at top-level commas.</summary>
    public static List<List<Tok>> SplitTop(List<Tok> l, string sep = ",")
    {
        var r = new List<List<Tok>> { new() }; int d = 0;
        foreach (var t in l)
        {
            if (t.IsOp("(")) d++; else if (t.IsOp(")")) d--;
            if (d == 0 && t.IsOp(sep)) { r.Add(new()); continue; }
            r[^1].Add(t);
        }
        if (r.Count == 1 && r[0].Count == 0) r.Clear();
        return r;
    }

    /// <summary>Index of the matching close paren for the open paren at i.</summary>
    public static int Close(List<Tok> l, int i)
    {
        int d = 0;
        for (int k = i; k < l.Count; k++) { if (l[k].IsOp("(")) d++; else if (l[k].IsOp(")")) { d--; if (d == 0) return k; } }
        return l.Count - 1;
    }

    /// <summary>Reads a multi-part name starting at i ([db].[dbo].[T], dbo.T, T..x); returns its last part and moves i.</summary>
    public static string ReadName(List<Tok> l, ref int i, out string schema)
    {
        var parts = new List<string>(); bool expect = true; schema = null;
        while (i < l.Count)
        {
            if (expect && (l[i].T == TT.Word || l[i].T == TT.QIdent)) { parts.Add(l[i].S); i++; expect = false; }
            else if (l[i].IsOp(".") && i + 1 < l.Count && (l[i + 1].T is TT.Word or TT.QIdent || l[i + 1].IsOp("."))) { if (expect) parts.Add(""); i++; expect = true; }
            else break;
        }
        if (parts.Count >= 2) schema = parts[^2];
        return parts.Count == 0 ? null : parts[^1];
    }

    public static string CleanName(string n)
    {
        if (n == null) return null;
        var l = Tokenize(n); int i = 0;
        return ReadName(l, ref i, out _) ?? n;
    }

    public static List<Tok> Toks(string sql) => Tokenize(sql);
}
