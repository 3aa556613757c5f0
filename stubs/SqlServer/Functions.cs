// Plain stand-in for SQL Server, used to run the product on this machine (SQL Server can't run here).
// Functions.cs: value conversions and the T-SQL functions registered in SQLite (CONVERT styles, DATEADD, CHARINDEX, '+', ...).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public static class Values
{
    public const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly string[] Formats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy-M-d", "yyyy-M-d H:m:s", "yyyy/M/d", "yyyy/M/d H:m:s", "yyyy-M-d H:m", "yyyy/M/d H:m", "HH:mm:ss", "HH:mm:ss.fff", "H:m:s", "HH:mm", "yyyy-MM-dd HH:mm:ss.FFFFFFF" };

    public static DateTime? ParseDate(object v)
    {
        if (v == null || v is DBNull) return null;
        if (v is DateTime d) return d;
        if (v is long l) return new DateTime(1900, 1, 1).AddDays(l);
        if (v is double db) return new DateTime(1900, 1, 1).AddDays(db);
        var s = v.ToString().Trim();
        if (DateTime.TryParseExact(s, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out var r))
            return r.Year == 1 && !s.StartsWith("0001") ? new DateTime(1900, 1, 1).Add(r.TimeOfDay) : r;
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out r)) return r;
        return null;
    }
    public static string FmtDate(DateTime d) => d.ToString(DateFmt, CultureInfo.InvariantCulture);
    /// <summary>A date as SQL Server reads text into datetime: blank text is 1900-01-01.</summary>
    public static DateTime? ParseDateOrBlank(object v) => v is string s && s.Trim() == "" ? new DateTime(1900, 1, 1) : ParseDate(v);

    /// <summary>Collation TSQLDATE of datetime columns: text compared as dates ('' is 1900-01-01), as SQL Server compares a datetime with a string.</summary>
    public static int DateCompare(string a, string b)
    {
        if (a == b || (a.Length == 23 && b.Length == 23 && a[10] == ' ' && b[10] == ' ')) return string.CompareOrdinal(a, b);
        DateTime? x = ParseDateOrBlank(a), y = ParseDateOrBlank(b);
        if (x != null && y != null) return x.Value.CompareTo(y.Value);
        return x != null ? -1 : y != null ? 1 : string.CompareOrdinal(a, b);
    }

    /// <summary>Text form of a value as SQL Server's conversion to nvarchar gives it.</summary>
    public static string ToText(object v) => v switch
    {
        null or DBNull => null,
        string s => s,
        long l => l.ToString(CultureInfo.InvariantCulture),
        double d => d.ToString("0.##############", CultureInfo.InvariantCulture),
        decimal m => m.ToString(CultureInfo.InvariantCulture),
        bool b => b ? "1" : "0",
        DateTime dt => FmtDate(dt),
        Guid g => g.ToString().ToUpperInvariant(),
        byte[] bb => "0x" + Convert.ToHexString(bb),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    /// <summary>A client/interpreter value in the form stored in SQLite.</summary>
    public static object ToDb(object v) => v switch
    {
        null or DBNull => DBNull.Value,
        int i => (long)i, short s => (long)s, byte b => (long)b, bool bo => bo ? 1L : 0L,
        decimal m => m == decimal.Truncate(m) && Math.Abs(m) < long.MaxValue ? (object)(double)m : (double)m,
        float f => (double)f,
        DateTime d => FmtDate(d),
        TimeSpan ts => ts.ToString(@"hh\:mm\:ss"),
        Guid g => g.ToString().ToUpperInvariant(),
        _ => v
    };

    public static bool TryNum(object v, out double d)
    {
        d = 0;
        if (v is long l) { d = l; return true; }
        if (v is double x) { d = x; return true; }
        if (v is decimal m) { d = (double)m; return true; }
        if (v is int or short or byte or float) { d = System.Convert.ToDouble(v); return true; }
        if (v is bool b) { d = b ? 1 : 0; return true; }
        return v is string s && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
    }
    public static object Num(double d) => d == Math.Floor(d) && Math.Abs(d) < 9e15 ? (object)(long)d : d;
}

/// <summary>T-SQL functions registered on every SQLite connection.</summary>
public static class Fn
{
    static object N(object o) => o is DBNull ? null : o;
    static string Str(object o) => Values.ToText(N(o));

    public static void Register(SqliteConnection c, Session sess)
    {
        c.CreateCollation("TSQLDATE", Values.DateCompare);
        c.CreateFunction("tsql_add", (object a, object b) => Add(N(a), N(b)), true);
        c.CreateFunction("tsql_convert", (string t, object v, object style) => Convert(t, N(v), N(style)), true);
        c.CreateFunction("tsql_dateadd", (string p, object n, object d) => DateAdd(p, N(n), N(d)), true);
        c.CreateFunction("tsql_datediff", (string p, object a, object b) => DateDiff(p, N(a), N(b)), true);
        c.CreateFunction("tsql_datepart", (string p, object d) => DatePart(p, N(d)), true);
        c.CreateFunction("tsql_datename", (string p, object d) => DateName(p, N(d)), true);
        c.CreateFunction("tsql_len", (object s) => N(s) == null ? null : (object)(long)Str(s).TrimEnd(' ').Length, true);
        // Every text counts two bytes per character, as nvarchar does, even where SQL Server would
        // count varchar at one byte per character. Every number or date gives 8, whereas an int
        // column gives 4 in SQL Server.
        c.CreateFunction("tsql_datalength", (object s) => N(s) switch { null => null, byte[] b => (object)(long)b.Length, string x => (long)x.Length * 2, _ => 8L }, true);
        c.CreateFunction("tsql_charindex", (object f, object s) => CharIndex(N(f), N(s), 1), true);
        c.CreateFunction("tsql_charindex", (object f, object s, object st) => CharIndex(N(f), N(s), N(st) == null ? 1 : System.Convert.ToInt64(N(st))), true);
        c.CreateFunction("tsql_patindex", (object p, object s) => PatIndex(N(p), N(s)), true);
        c.CreateFunction("tsql_substring", (object s, object a, object b) => Substring(N(s), N(a), N(b)), true);
        // A negative length gives empty text here for LEFT and RIGHT, whereas SQL Server rejects
        // it with an invalid length error.
        c.CreateFunction("tsql_left", (object s, object n) => N(s) == null || N(n) == null ? null : Left(Str(s), System.Convert.ToInt32(n)), true);
        c.CreateFunction("tsql_right", (object s, object n) => N(s) == null || N(n) == null ? null : Right(Str(s), System.Convert.ToInt32(n)), true);
        c.CreateFunction("tsql_stuff", (object s, object st, object len, object ins) => Stuff(N(s), N(st), N(len), N(ins)), true);
        // A negative count gives empty text here, whereas REPLICATE returns NULL for it in SQL
        // Server.
        c.CreateFunction("tsql_replicate", (object s, object n) => N(s) == null || N(n) == null ? null : string.Concat(Enumerable.Repeat(Str(s), Math.Max(0, System.Convert.ToInt32(n)))), true);
        c.CreateFunction("tsql_reverse", (object s) => N(s) == null ? null : new string(Str(s).Reverse().ToArray()), true);
        // A number too wide for the length is returned in full rather than as the row of asterisks
        // that SQL Server's STR gives. For example, 12345678901 with the default length 10 comes
        // back as all 11 digits.
        c.CreateFunction("tsql_str", (object v) => N(v) == null ? null : Math.Round(System.Convert.ToDouble(v)).ToString(CultureInfo.InvariantCulture).PadLeft(10), true);
        c.CreateFunction("tsql_str", (object v, object len) => N(v) == null ? null : Math.Round(System.Convert.ToDouble(v)).ToString(CultureInfo.InvariantCulture).PadLeft(System.Convert.ToInt32(len)), true);
        c.CreateFunction("tsql_str", (object v, object len, object dec) => N(v) == null ? null : System.Convert.ToDouble(v).ToString("F" + System.Convert.ToInt32(dec), CultureInfo.InvariantCulture).PadLeft(System.Convert.ToInt32(len)), true);
        c.CreateFunction("tsql_isnumeric", (object v) => N(v) != null && Values.TryNum(N(v), out _) ? 1L : 0L, true);
        c.CreateFunction("tsql_isdate", (object v) => Values.ParseDate(N(v)) != null ? 1L : 0L, true);
        c.CreateFunction("tsql_floor", (object v) => N(v) == null ? null : N(v) is long ? v : Values.Num(Math.Floor(System.Convert.ToDouble(v))), true);
        c.CreateFunction("tsql_ceiling", (object v) => N(v) == null ? null : N(v) is long ? v : Values.Num(Math.Ceiling(System.Convert.ToDouble(v))), true);
        c.CreateFunction("tsql_power", (object v, object p) => N(v) == null || N(p) == null ? null : (object)(N(v) is long && N(p) is long ? (object)(long)Math.Pow(System.Convert.ToDouble(v), System.Convert.ToDouble(p)) : Math.Pow(System.Convert.ToDouble(v), System.Convert.ToDouble(p))), true);
        c.CreateFunction("tsql_sqrt", (object v) => N(v) == null ? null : (object)Math.Sqrt(System.Convert.ToDouble(v)), true);
        c.CreateFunction("tsql_round", (object v, object p) => Round(N(v), N(p)), true);
        // The third argument is ignored, so a nonzero one still rounds, whereas in SQL Server it
        // makes ROUND truncate instead.
        c.CreateFunction("tsql_round", (object v, object p, object f) => Round(N(v), N(p)), true);
        c.CreateFunction("tsql_rand", () => Random.Shared.NextDouble(), false);
        // The seed is ignored and each call gives a new random value, whereas RAND(seed) in SQL
        // Server gives the same value for the same seed.
        c.CreateFunction("tsql_rand", (object s) => Random.Shared.NextDouble(), false);
        c.CreateFunction("tsql_concat", (object[] a) => string.Concat(a.Select(x => Str(x) ?? "")), true);
        c.CreateFunction("tsql_format", (object v, object f) => Format(N(v), Str(f)), true);
        // The culture argument is ignored and the invariant culture is used, whereas SQL Server's
        // FORMAT formats for the culture given.
        c.CreateFunction("tsql_format", (object v, object f, object cu) => Format(N(v), Str(f)), true);
        c.CreateFunction("tsql_eomonth", (object d) => Values.ParseDate(N(d)) is DateTime x ? x.Date.AddDays(1 - x.Day).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd") : null, true);
        c.CreateFunction("tsql_datefromparts", (object y, object m, object d) => N(y) == null ? null : new DateTime(System.Convert.ToInt32(y), System.Convert.ToInt32(m), System.Convert.ToInt32(d)).ToString("yyyy-MM-dd"), true);
        c.CreateFunction("tsql_objid", (string n) => n == null ? null : (object)ObjId(n), true);
        c.CreateFunction("tsql_object_id", (object n) => sess.ObjectId(Str(n)), false);
        c.CreateFunction("tsql_objectproperty", (object id, object p) => sess.ObjectProperty(N(id), Str(p)), false);
        c.CreateFunction("tsql_col_length", (object t, object col) => sess.ColLength(Str(t), Str(col)), false);
        c.CreateFunction("tsql_ident_current", (object t) => sess.IdentCurrent(Str(t)), false);
        c.CreateFunction("tsql_serverproperty", (object p) => ServerProperty(Str(p)), true);
        c.CreateFunction("tsql_typename", (string t) => t == null ? null : t.Split('_')[0].ToLowerInvariant() == "integer" ? "int" : t.Split('_')[0].ToLowerInvariant(), true);
        c.CreateFunction("tsql_typelen", (string t) => { if (t == null) return null; var p = t.Split('_'); return p.Length > 1 ? (p[1] == "max" ? -1L : long.TryParse(p[1], out var x) ? x : null) : (object)null; }, true);
    }

    /// <summary>
    /// An object id here is computed from the lower-cased name, so the same name always gets the
    /// same positive id, even after the object is dropped and created again. SQL Server assigns a
    /// new id at each creation.
    /// </summary>
    public static long ObjId(string name)
    {
        uint h = 2166136261; foreach (var ch in name.ToLowerInvariant()) { h ^= ch; h *= 16777619; }
        return (h & 0x3FFFFFFF) | 0x1000;
    }

    /// <summary>
    /// Server properties are fixed values here, except the machine name, which comes from the host;
    /// unknown names give null, as in SQL Server.
    /// </summary>
    public static object ServerProperty(string p) => p?.ToLowerInvariant() switch
    {
        "productversion" => "13.0.4001.0", "productlevel" => "SP1", "edition" => "Developer Edition (64-bit)", "engineedition" => 3L,
        "machinename" or "servername" => Environment.MachineName, "instancename" => null, "collation" => "SQL_Latin1_General_CP1_CI_AS",
        "isfulltextinstalled" => 0L, "isintegratedsecurityonly" => 0L, "isclustered" => 0L, "productmajorversion" => "13", _ => null
    };

    public static object Add(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
        if (a is string && b is not string) { var t = a; a = b; b = t; }
        // Because dates are kept as text here, a text of 8 or more characters that reads as a
        // date, plus a number, gives that date moved by that many days, as datetime plus a number
        // does in SQL Server. A text that is neither a number nor a date is joined to the other
        // value's text, where SQL Server would fail converting it to the number's type.
        if (b is string s)
        {
            if (Values.TryNum(s, out var d)) return Values.Num(System.Convert.ToDouble(a) + d);
            if (s.Length >= 8 && Values.ParseDate(s) is DateTime dt) return Values.FmtDate(dt.AddDays(System.Convert.ToDouble(a)));
            return Values.ToText(a) + s;
        }
        if (a is long la && b is long lb) return la + lb;
        return System.Convert.ToDouble(a) + System.Convert.ToDouble(b);
    }

    static object Round(object v, object p)
    {
        if (v == null) return null;
        int n = p == null ? 0 : System.Convert.ToInt32(p);
        if (v is long l) { if (n >= 0) return l; var f = (long)Math.Pow(10, -n); return (long)Math.Round((double)l / f, MidpointRounding.AwayFromZero) * f; }
        double d = System.Convert.ToDouble(v is string s ? double.Parse(s, CultureInfo.InvariantCulture) : v);
        if (n >= 0) return Math.Round(d, Math.Min(n, 15), MidpointRounding.AwayFromZero);
        var g = Math.Pow(10, -n); return Math.Round(d / g, MidpointRounding.AwayFromZero) * g;
    }

    static object CharIndex(object f, object s, long start)
    {
        if (f == null || s == null) return null;
        string fs = Str(f), ss = Str(s); int st = (int)Math.Max(0, start - 1);
        if (st > ss.Length) return 0L;
        return (long)(ss.IndexOf(fs, st, StringComparison.OrdinalIgnoreCase) + 1);
    }
    static object PatIndex(object p, object s)
    {
        if (p == null || s == null) return null;
        var rx = "^" + Regex.Escape(Str(p)).Replace("%", ".*").Replace("_", ".").Replace(@"\[", "[").Replace(@"\]", "]") + "$";
        var pat = Str(p); var str = Str(s);
        // Leading and trailing % are stripped and the rest is searched anywhere in the text. So
        // 'abc%' against 'xabc' returns 2, where SQL Server anchors a pattern without a leading %
        // at the start and returns 0.
        string core = pat.Trim('%'); var crx = new Regex(Regex.Escape(core).Replace("_", ".").Replace(@"\[", "[").Replace(@"\]", "]"), RegexOptions.IgnoreCase);
        var m = crx.Match(str); return m.Success ? (long)(m.Index + 1) : 0L;
    }
    static object Substring(object s, object a, object b)
    {
        if (s == null || a == null || b == null) return null;
        long st = System.Convert.ToInt64(a), len = System.Convert.ToInt64(b);
        if (s is byte[] bs) { long from0 = Math.Max(st - 1, 0), end0 = Math.Min(st - 1 + len, bs.Length); return end0 <= from0 ? Array.Empty<byte>() : bs.Skip((int)from0).Take((int)(end0 - from0)).ToArray(); }
        string str = Str(s); long from = Math.Max(st - 1, 0), end = Math.Min(st - 1 + len, str.Length);
        return end <= from ? "" : str.Substring((int)from, (int)(end - from));
    }
    static string Left(string s, int n) => n >= s.Length ? s : s.Substring(0, Math.Max(0, n));
    static string Right(string s, int n) => n >= s.Length ? s : s.Substring(s.Length - Math.Max(0, n));
    static object Stuff(object s, object st, object len, object ins)
    {
        if (s == null || st == null || len == null) return null;
        string str = Str(s); int a = System.Convert.ToInt32(st) - 1, l = System.Convert.ToInt32(len);
        if (a < 0 || a > str.Length) return null;
        l = Math.Min(l, str.Length - a);
        return str.Substring(0, a) + (Str(ins) ?? "") + str.Substring(a + l);
    }
    static object Format(object v, string f)
    {
        if (v == null) return null;
        if (v is string s && Values.ParseDate(s) is DateTime d && s.Length >= 8) return d.ToString(f, CultureInfo.InvariantCulture);
        if (v is long l) return l.ToString(f, CultureInfo.InvariantCulture);
        if (v is double db) return db.ToString(f, CultureInfo.InvariantCulture);
        return Str(v);
    }

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year", "quarter" or "qq" or "q" => "quarter", "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" => "dayofyear", "day" or "dd" or "d" => "day", "week" or "wk" or "ww" => "week", "weekday" or "dw" or "w" => "weekday",
        "hour" or "hh" => "hour", "minute" or "mi" or "n" => "minute", "second" or "ss" or "s" => "second", "millisecond" or "ms" => "millisecond",
        "microsecond" or "mcs" => "microsecond", "nanosecond" or "ns" => "nanosecond", _ => throw new TdsException(155, $"'{p}' is not a recognized datepart option.")
    };

    static object DateAdd(string p, object n, object d)
    {
        var dt = Values.ParseDate(d); if (dt == null || n == null) return null;
        double k = System.Convert.ToDouble(n is string s ? double.Parse(s, CultureInfo.InvariantCulture) : n); int ki = (int)Math.Truncate(k);
        DateTime r = Part(p) switch
        {
            "year" => dt.Value.AddYears(ki), "quarter" => dt.Value.AddMonths(3 * ki), "month" => dt.Value.AddMonths(ki),
            "dayofyear" or "day" or "weekday" => dt.Value.AddDays(ki), "week" => dt.Value.AddDays(7 * ki), "hour" => dt.Value.AddHours(ki),
            "minute" => dt.Value.AddMinutes(ki), "second" => dt.Value.AddSeconds(ki), "millisecond" => dt.Value.AddMilliseconds(ki),
            _ => dt.Value.AddTicks(ki / 100)
        };
        return d is string ds && ds.Trim().Length == 10 && r.TimeOfDay == TimeSpan.Zero ? r.ToString("yyyy-MM-dd") : Values.FmtDate(r);
    }
    static object DateDiff(string p, object a, object b)
    {
        var x = Values.ParseDate(a); var y = Values.ParseDate(b); if (x == null || y == null) return null;
        DateTime s = x.Value, e = y.Value;
        return Part(p) switch
        {
            "year" => (long)(e.Year - s.Year), "quarter" => (long)((e.Year - s.Year) * 4 + (e.Month - 1) / 3 - (s.Month - 1) / 3),
            "month" => (long)((e.Year - s.Year) * 12 + e.Month - s.Month), "dayofyear" or "day" or "weekday" => (long)(e.Date - s.Date).TotalDays,
            "week" => (long)Math.Floor(((e.Date.AddDays(-(int)e.DayOfWeek)) - s.Date.AddDays(-(int)s.DayOfWeek)).TotalDays / 7),
            "hour" => (long)Math.Floor((Trunc(e, TimeSpan.TicksPerHour) - Trunc(s, TimeSpan.TicksPerHour)).TotalHours),
            "minute" => (long)Math.Floor((Trunc(e, TimeSpan.TicksPerMinute) - Trunc(s, TimeSpan.TicksPerMinute)).TotalMinutes),
            "second" => (long)Math.Floor((Trunc(e, TimeSpan.TicksPerSecond) - Trunc(s, TimeSpan.TicksPerSecond)).TotalSeconds),
            "millisecond" => (long)(e - s).TotalMilliseconds, _ => (e - s).Ticks / 10
        };
    }
    static DateTime Trunc(DateTime d, long t) => new DateTime(d.Ticks - d.Ticks % t);
    static object DatePart(string p, object d)
    {
        var x = Values.ParseDate(d); if (x == null) return null; var v = x.Value;
        // Weekday counts Sunday as 1 and week starts on Sunday, whatever the session's SET
        // DATEFIRST, which moves the first day of the week in SQL Server.
        return Part(p) switch
        {
            "year" => (long)v.Year, "quarter" => (long)((v.Month - 1) / 3 + 1), "month" => (long)v.Month, "dayofyear" => (long)v.DayOfYear, "day" => (long)v.Day,
            "week" => (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(v, CalendarWeekRule.FirstDay, DayOfWeek.Sunday), "weekday" => (long)v.DayOfWeek + 1,
            "hour" => (long)v.Hour, "minute" => (long)v.Minute, "second" => (long)v.Second, "millisecond" => (long)v.Millisecond, _ => 0L
        };
    }
    static object DateName(string p, object d)
    {
        var x = Values.ParseDate(d); if (x == null) return null;
        return Part(p) switch { "month" => x.Value.ToString("MMMM", CultureInfo.InvariantCulture), "weekday" => x.Value.DayOfWeek.ToString(), _ => Values.ToText(DatePart(p, d)) };
    }

    /// <summary>CONVERT/CAST to a T-SQL type, with the date styles the product uses.</summary>
    public static object Convert(string type, object v, object style)
    {
        if (v == null) return null;
        type = type.ToLowerInvariant().Replace(" ", "");
        string bt = type.Split('(')[0]; int len = -1;
        var m = Regex.Match(type, @"\((\d+)"); if (m.Success) len = int.Parse(m.Groups[1].Value);
        switch (bt)
        {
            case "int": case "bigint": case "smallint": case "tinyint":
                if (v is long) return v;
                if (v is double d) return (long)Math.Truncate(d);
                if (v is byte[] b) { long r = 0; foreach (var x in b) r = (r << 8) | x; return r; }
                { var s = Str(v).Trim(); if (long.TryParse(s, out var l)) return l; if (s == "") return 0L; if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && s.Contains('.') == false) return (long)d;
                  throw new TdsException(245, $"Conversion failed when converting the varchar value '{s}' to data type int."); }
            case "bit": return Str(v).Trim() == "" ? 0L : Values.TryNum(v, out var bd) ? (bd != 0 ? 1L : 0L) : Str(v).Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : Str(v).Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : throw new TdsException(245, $"Conversion failed when converting the varchar value '{Str(v)}' to data type bit.");
            case "float": case "real":
                if (Values.TryNum(v, out var fd)) return fd; throw new TdsException(8114, "Error converting data type varchar to float.");
            case "decimal": case "numeric": case "money": case "smallmoney":
                {
                    if (!Values.TryNum(v, out var dd)) throw new TdsException(8114, "Error converting data type varchar to numeric.");
                    var sm = Regex.Match(type, @",(\d+)"); int sc = bt.Contains("money") ? 4 : sm.Success ? int.Parse(sm.Groups[1].Value) : 0;
                    var r = Math.Round(dd, sc, MidpointRounding.AwayFromZero); return sc == 0 ? (object)(long)r : r;
                }
            case "datetime": case "smalldatetime": case "datetime2": case "datetimeoffset":
                {
                    // Every datetime type keeps exactly three millisecond digits here. SQL Server
                    // rounds datetime to .000, .003 or .007 and smalldatetime to the minute, and
                    // prints datetime2 with seven fractional digits.
                    var dt = Values.ParseDateOrBlank(v) ?? throw new TdsException(241, "Conversion failed when converting date and/or time from character string.");
                    return Values.FmtDate(dt);
                }
            case "date": { var dt = Values.ParseDateOrBlank(v) ?? throw new TdsException(241, "Conversion failed when converting date and/or time from character string."); return dt.ToString("yyyy-MM-dd"); }
            case "time": { var dt = Values.ParseDate(v) ?? throw new TdsException(241, "Conversion failed when converting date and/or time from character string."); return dt.ToString("HH:mm:ss"); }
            case "uniqueidentifier": return Guid.TryParse(Str(v), out var g) ? g.ToString().ToUpperInvariant() : throw new TdsException(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
            case "varbinary": case "binary": case "image": return v is byte[] ? v : v is string vs ? Encoding.Unicode.GetBytes(vs) : BitConverter.GetBytes(System.Convert.ToInt64(v)).Reverse().ToArray();
            default:
                {
                    string s;
                    int st = style == null ? -1 : System.Convert.ToInt32(style);
                    if (st >= 0 && v is string vs2 && Values.ParseDate(vs2) is DateTime dt && vs2.Length >= 8) s = DateStyle(dt, st);
                    else s = Str(v);
                    if (bt is "varchar" or "nvarchar" or "char" or "nchar" && len < 0 && !type.Contains("max")) len = 30;
                    if (len >= 0 && s.Length > len) s = s.Substring(0, len);
                    if (bt is "char" or "nchar" && len > 0) s = s.PadRight(len);
                    return s;
                }
        }
    }

    static string DateStyle(DateTime d, int st) => st switch
    {
        0 or 100 => d.ToString("MMM dd yyyy hh:mmtt", CultureInfo.InvariantCulture).Replace(" 0", "  "),
        1 => d.ToString("MM/dd/yy"), 101 => d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
        2 => d.ToString("yy.MM.dd"), 102 => d.ToString("yyyy.MM.dd"), 3 => d.ToString("dd/MM/yy", CultureInfo.InvariantCulture), 103 => d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
        4 => d.ToString("dd.MM.yy"), 104 => d.ToString("dd.MM.yyyy"), 5 => d.ToString("dd-MM-yy"), 105 => d.ToString("dd-MM-yyyy"),
        8 or 108 or 24 => d.ToString("HH:mm:ss"), 10 => d.ToString("MM-dd-yy"), 110 => d.ToString("MM-dd-yyyy"),
        11 => d.ToString("yy/MM/dd", CultureInfo.InvariantCulture), 111 => d.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
        12 => d.ToString("yyMMdd"), 112 => d.ToString("yyyyMMdd"), 14 or 114 => d.ToString("HH:mm:ss:fff"),
        20 or 120 => d.ToString("yyyy-MM-dd HH:mm:ss"), 21 or 121 or 25 => d.ToString("yyyy-MM-dd HH:mm:ss.fff"), 23 => d.ToString("yyyy-MM-dd"),
        126 or 127 => d.ToString("yyyy-MM-ddTHH:mm:ss.fff"), _ => Values.FmtDate(d)
    };
}
